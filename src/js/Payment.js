// Pay button of the confirmation pages: the gateway's hosted session takes the card fields, the
// page's InsertPrepayment records the prepayment, then session.id goes to Check3DS.aspx.
function showPayMessage(text) {
    var box = document.getElementById('payMessage');
    box.textContent = text;
    box.style.display = 'block';
}

function postToCheck3DS(sessionId) {
    var fields = {
        'session.id': sessionId,
        'device.browserDetails.javaEnabled': 'false',
        'device.browserDetails.language': navigator.language,
        'device.browserDetails.screenHeight': String(screen.height),
        'device.browserDetails.screenWidth': String(screen.width),
        'device.browserDetails.colorDepth': String(screen.colorDepth),
        'device.browserDetails.timeZone': String(new Date().getTimezoneOffset()),
        'device.browserDetails.3DSecureChallengeWindowSize': 'FULL_SCREEN'
    };
    var form = document.createElement('form');
    form.method = 'POST';
    form.action = 'Check3DS.aspx';
    Object.keys(fields).forEach(function (name) {
        var input = document.createElement('input');
        input.type = 'hidden';
        input.name = name;
        input.value = fields[name];
        form.appendChild(input);
    });
    document.body.appendChild(form);
    form.submit();
}

PaymentSession.configure({
    fields: { card: { number: '#card-number', expiryMonth: '#expiry-month', expiryYear: '#expiry-year', securityCode: '#security-code' } },
    callbacks: {
        formSessionUpdate: function (response) {
            if (response.status !== 'ok') {
                var names = { cardNumber: 'The card number is invalid.', expiry: 'The expiry date is invalid.', securityCode: 'The security code is invalid.' };
                showPayMessage(Object.keys(response.errors).map(function (field) { return names[field]; }).join(' '));
                return;
            }
            var query = new URLSearchParams(window.location.search);
            PageMethods.InsertPrepayment(response.session.id, query.get('ContactID'), query.get('InvoiceNo') || '', query.get('Amount'), function (result) {
                if (result === 'true') postToCheck3DS(response.session.id);
                else showPayMessage('Sorry, an error occurred while processing the operation');
            }, function () {
                showPayMessage('Sorry, an error occurred while processing the operation');
            });
        }
    }
});

function pay() {
    document.getElementById('payMessage').style.display = 'none';
    PaymentSession.updateSessionFromForm('card');
    return false;
}
