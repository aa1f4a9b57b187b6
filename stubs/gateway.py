#!/usr/bin/env python3
"""Stand-in for the card payment gateway (GatewayHost in web.config).

- GET  /form/version/<v>/merchant/<id>/session.js: the hosted-session script that the confirmation
  pages load; it sends the card fields here and hands the page a session id, or the fields in error.
- POST /form/session: keeps the card of a new session; a Luhn-invalid number, a bad expiry or
  security code is refused.
- PUT  /api/rest/version/<v>/merchant/<id>/order/<order>/transaction/<transaction>, with Basic
  credentials checked against MerchantUsername / MerchantPassword: INITIATE_AUTHENTICATION,
  AUTHENTICATE_PAYER and PAY.
- POST /acs/<order>/<transaction>: the issuer's authentication page; it authenticates the payer
  and posts the browser back to the redirectResponseUrl of AUTHENTICATE_PAYER.

PAY approves an unexpired card of an authenticated transaction, and fails an expired card with
EXPIRED_CARD. All state is kept in memory.

usage: gateway.py WEB_CONFIG
"""
import base64
import datetime
import html
import json
import random
import re
import sys
import urllib.parse
import uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SESSIONS = {}         # session id -> card fields
AUTHENTICATIONS = {}  # (order, transaction) -> {"status", "card", "redirect"}

SESSION_JS = """// Hosted-session script of the gateway stand-in (stubs/gateway.py).
var PaymentSession = (function () {
    var config = null;
    return {
        configure: function (settings) { config = settings; },
        updateSessionFromForm: function () {
            var card = config.fields.card, body = new URLSearchParams();
            Object.keys(card).forEach(function (field) { body.append(field, document.querySelector(card[field]).value); });
            fetch('%s/form/session', { method: 'POST', body: body })
                .then(function (reply) { return reply.json(); })
                .then(config.callbacks.formSessionUpdate);
        }
    };
})();
"""


def luhn(number):
    digits = [int(d) for d in reversed(number)]
    return (sum(digits[0::2]) + sum(sum(divmod(2 * d, 10)) for d in digits[1::2])) % 10 == 0


def new_session(form):
    errors = {}
    number = form.get("number", "").replace(" ", "")
    if not (number.isdigit() and 12 <= len(number) <= 19 and luhn(number)):
        errors["cardNumber"] = "invalid"
    if not (form.get("expiryMonth", "").isdigit() and 1 <= int(form["expiryMonth"]) <= 12) or not re.fullmatch(r"\d\d", form.get("expiryYear", "")):
        errors["expiry"] = "invalid"
    if not re.fullmatch(r"\d{3,4}", form.get("securityCode", "")):
        errors["securityCode"] = "invalid"
    if errors:
        return {"status": "fields_in_error", "errors": errors}
    session = "SESSION" + uuid.uuid4().hex.upper()
    SESSIONS[session] = {"number": number, "month": int(form["expiryMonth"]), "year": int(form["expiryYear"])}
    return {"status": "ok", "session": {"id": session}}


def error(explanation, status=400):
    return status, {"result": "ERROR", "error": {"cause": "INVALID_REQUEST", "explanation": explanation}}


def operation(host, order, transaction, request):
    session = request.get("session", {}).get("id")
    card = SESSIONS.get(session)
    if card is None:
        return error("Session not found or expired.")
    kind = request.get("apiOperation")
    if kind == "INITIATE_AUTHENTICATION":
        AUTHENTICATIONS[(order, transaction)] = {"status": "AUTHENTICATION_AVAILABLE", "card": session}
        return 200, {"result": "SUCCESS", "order": {"id": order, "currency": request["order"]["currency"], "authenticationStatus": "AUTHENTICATION_AVAILABLE"},
                     "transaction": {"id": transaction, "type": "AUTHENTICATION"}, "response": {"gatewayCode": "PENDING", "gatewayRecommendation": "PROCEED"},
                     "authentication": {"version": "3DS2", "redirectHtml": "<div id='initiate3dsSimpleRedirect'></div>"}}
    authentication = AUTHENTICATIONS.get((order, transaction if kind == "AUTHENTICATE_PAYER" else request.get("authentication", {}).get("transactionId")))
    if authentication is None or authentication["card"] != session:
        return error("Authentication not found for this order and transaction.")
    if kind == "AUTHENTICATE_PAYER":
        authentication["status"] = "AUTHENTICATION_PENDING"
        authentication["redirect"] = request["authentication"]["redirectResponseUrl"]
        form = "<form id='threedsChallengeRedirectForm' method='POST' action='http://%s/acs/%s/%s'></form>" % (host, order, transaction)
        return 200, {"result": "PENDING", "order": {"id": order, "amount": request["order"]["amount"], "currency": request["order"]["currency"], "authenticationStatus": "AUTHENTICATION_PENDING"},
                     "transaction": {"id": transaction, "type": "AUTHENTICATION"}, "response": {"gatewayCode": "PENDING", "gatewayRecommendation": "PROCEED"},
                     "authentication": {"version": "3DS2", "redirectHtml": form + "<script>document.getElementById('threedsChallengeRedirectForm').submit();</script>"}}
    if kind != "PAY":
        return error("Unsupported apiOperation.")
    today = datetime.date.today()
    expired = (2000 + card["year"], card["month"]) < (today.year, today.month)
    approved = authentication["status"] == "AUTHENTICATION_SUCCESSFUL" and not expired
    code = "APPROVED" if approved else "EXPIRED_CARD" if expired else "AUTHENTICATION_FAILED"
    now = datetime.datetime.utcnow().strftime("%Y-%m-%dT%H:%M:%S.%f")[:23] + "Z"
    reply = {"result": "SUCCESS" if approved else "FAILURE", "merchant": MERCHANT_ID, "version": VERSION, "timeOfRecord": now, "gatewayEntryPoint": "WEB_SERVICES_API",
             "order": {"id": order, "amount": request["order"]["amount"], "currency": request["order"]["currency"], "creationTime": now,
                       "status": "CAPTURED" if approved else "FAILED", "totalAuthorizedAmount": request["order"]["amount"] if approved else "0",
                       "totalCapturedAmount": request["order"]["amount"] if approved else "0", "totalRefundedAmount": "0",
                       "authenticationStatus": authentication["status"], "reference": request["order"].get("reference", "")},
             "transaction": {"id": transaction, "type": "PAYMENT", "amount": request["order"]["amount"], "currency": request["order"]["currency"],
                             "source": "INTERNET", "frequency": "SINGLE", "receipt": str(random.randint(10 ** 11, 10 ** 12 - 1))},
             "response": {"gatewayCode": code, "acquirerCode": "00" if approved else "54" if expired else "05"},
             "sourceOfFunds": {"type": "CARD", "provided": {"card": {"number": card["number"][:6] + "x" * (len(card["number"]) - 10) + card["number"][-4:],
                                                                     "brand": "VISA" if card["number"][0] == "4" else "MASTERCARD", "fundingMethod": "CREDIT",
                                                                     "expiry": {"month": "%02d" % card["month"], "year": "%02d" % card["year"]}}}}}
    if approved:
        reply["transaction"]["authorizationCode"] = "%06d" % random.randint(0, 999999)
        reply["sourceOfFunds"]["token"] = "9" + "".join(random.choice("0123456789") for _ in range(15))
    return 200, reply


class Gateway(BaseHTTPRequestHandler):
    def reply(self, status, body, content_type="application/json"):
        data = (json.dumps(body) if content_type == "application/json" else body).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Access-Control-Allow-Origin", "*")
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("iso-8859-1")

    def do_GET(self):
        if re.fullmatch(r"/form/version/\d+/merchant/[^/]+/session\.js", self.path):
            self.reply(200, SESSION_JS % ("http://" + self.headers["Host"]), "application/javascript")
        else:
            self.send_error(404)

    def do_POST(self):
        if self.path == "/form/session":
            form = {k: v[0] for k, v in urllib.parse.parse_qs(self.body()).items()}
            self.reply(200, new_session(form))
            return
        match = re.fullmatch(r"/acs/([^/]+)/([^/]+)", self.path)
        authentication = match and AUTHENTICATIONS.get(match.groups())
        if not authentication or "redirect" not in authentication:
            self.send_error(404)
            return
        authentication["status"] = "AUTHENTICATION_SUCCESSFUL"
        fields = {"order.id": match.group(1), "transaction.id": match.group(2), "result": "SUCCESS", "response.gatewayRecommendation": "PROCEED"}
        inputs = "".join("<input type='hidden' name='%s' value='%s' />" % (k, html.escape(v)) for k, v in fields.items())
        self.reply(200, "<html><body onload='document.forms[0].submit()'><p>Authenticating with your bank...</p>"
                        "<form method='POST' action='%s'>%s</form></body></html>" % (html.escape(authentication["redirect"]), inputs), "text/html")

    def do_PUT(self):
        match = re.fullmatch(r"/api/rest/version/\d+/merchant/([^/]+)/order/([^/]+)/transaction/([^/]+)", self.path)
        if not match or match.group(1) != MERCHANT_ID:
            self.reply(*error("Unknown resource.", 404))
        elif self.headers.get("Authorization") != "Basic " + CREDENTIALS:
            self.reply(*error("Invalid credentials.", 401))
        else:
            self.reply(*operation(self.headers["Host"], match.group(2), match.group(3), json.loads(self.body())))


if __name__ == "__main__":
    settings = {add.get("key"): add.get("value") for add in ET.parse(sys.argv[1]).findall("appSettings/add")}
    MERCHANT_ID, VERSION = settings["MerchantId"], settings["GatewayVersion"]
    CREDENTIALS = base64.b64encode((settings["MerchantUsername"] + ":" + settings["MerchantPassword"]).encode()).decode()
    address = urllib.parse.urlparse(settings["GatewayHost"])
    ThreadingHTTPServer((address.hostname, address.port), Gateway).serve_forever()
