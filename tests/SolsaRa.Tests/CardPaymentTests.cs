/*
 * Drives the card-payment pages end to end with a Browser and the test gateway, then checks the
 * result page against the rows the back office logged. Pay walks one payment through confirmation,
 * gateway session, prepayment, the 3-D Secure check, the issuer page and the ACS return. The
 * approved and expired cases each read the newest logged payment to compare with the page. Other
 * tests drive the gateway Connection directly, against refused credentials and against a listener
 * that closes without replying, and parse a reply holding a JSON null.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace SolsaRa.Tests
{
    /// <summary>
    /// In the Site collection xUnit runs these tests one at a time with that collection's other
    /// classes, which matters because the payment tests read the newest logged row.
    /// </summary>
    [Collection("Site")]
    public class CardPaymentTests
    {
        private const string Pages = "/Modules/AccountManagment/";
        private const string Form = "application/x-www-form-urlencoded";

        /// <summary>What the browser does from the confirmation page to the result page; returns the result page.</summary>
        private static string Pay(Browser browser, string card, string month, string year)
        {
            string gateway = SiteFixture.Setting("GatewayHost");
            browser.Get(Pages + "PaymentConfirmation.aspx?Amount=25.5&ContactID=" + BackOffice.Contact + "&InvoiceNo=" + BackOffice.Invoice);
            // The card details are posted to the gateway's form session endpoint, and the session
            // id is cut from its JSON reply; with no match the id is empty.
            string session = Regex.Match(browser.Post(gateway + "/form/session", "number=" + card + "&expiryMonth=" + month + "&expiryYear=" + year + "&securityCode=123", Form).Body, "\"id\": \"(\\w+)\"").Groups[1].Value;
            string prepayment = "{\"session\":\"" + session + "\",\"contactID\":\"" + BackOffice.Contact + "\",\"invoiceNo\":\"" + BackOffice.Invoice + "\",\"topupAmount\":\"25.5\"}";
            // InsertPrepayment is called as a page method, whose JSON reply wraps the return value
            // in a d property, here the string true.
            Assert.Equal("{\"d\":\"true\"}", browser.Post(Pages + "PaymentConfirmation.aspx/InsertPrepayment", prepayment, "application/json").Body);

            Assert.Contains("Check3DS2.aspx", browser.Post(Pages + "Check3DS.aspx", "session.id=" + session + "&device.browserDetails.screenWidth=1280", Form).Body);
            // The issuer's address is scraped from the form action on Check3DS2 and posted to with
            // an empty body.
            string issuer = Regex.Match(browser.Get(Pages + "Check3DS2.aspx").Body, "action='([^']+)'").Groups[1].Value;
            string authenticated = browser.Post(issuer, "", Form).Body;
            Assert.Contains("action='" + SiteFixture.BaseUrl + Pages + "ProcessACS.aspx'", authenticated);
            // Each name and value pair in the issuer reply's form is rejoined, unencoded, into the
            // body posted to ProcessACS.
            string fields = string.Join("&", Regex.Matches(authenticated, "name='([^']+)' value='([^']*)'").Cast<Match>().Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value));
            Assert.Contains("PaymentResponse.aspx", browser.Post(Pages + "ProcessACS.aspx", fields, Form).Body);
            return browser.Get(Pages + "PaymentResponse.aspx").Body;
        }

        [Fact]
        public void ApprovedCardEndsInTheReceiptAndIsLogged()
        {
            Browser browser = new Browser();
            string result = Pay(browser, "4111111111111111", "12", "30");
            // The newest row by log id is taken as this payment; its columns come back joined by a
            // pipe, so payment[0] is the order id, payment[1] the transaction id and payment[4]
            // the token.
            string[] payment = BackOffice.Sql("SELECT ORDER_ID, TRANSACTION_ID, RESULT, AMOUNT, TOKEN FROM BRALENEX_ONLINE_PAYMENT_MPGS ORDER BY ONLINE_PAYMENT_LOG_ID DESC").Split('|');
            Assert.Contains("Thank you, your payment was successful", result);
            // Each value must be a whole table cell, among them the logged order id, the card
            // masked to its last four digits 1111 and the expiry written as 12-30.
            foreach (string shown in new[] { payment[0], BackOffice.Invoice, "ACC-100245", "Fatima", "fatima.alsabah@example.com", "25.5", "************1111", "12-30", "DEC-2026-55871", "Gulf Trading Co.", "WB-7781203" })
                Assert.Contains("<td>" + shown + "</td>", result);
            Assert.Matches("Auth Code</td><td>\\d{6}</td>", result);
            Assert.Equal(new[] { "SUCCESS", "25.5" }, new[] { payment[2], payment[3] });
            // The stored token must look like Base64 of at least 40 characters.
            Assert.Matches("^[A-Za-z0-9+/]{40,}=*$", payment[4]);
            // The invoice row is found by the logged transaction id and must show state 2 and
            // status 100001.
            Assert.Equal(BackOffice.Invoice + "|2|100001", BackOffice.Sql("SELECT INVOICE_NO, STATE, STATUS FROM CRM_INVOICE_STATUS WHERE TRANSACTION_ID = ?", payment[1]));

            // The receipt page, fetched afterwards with the same Browser, must still show the
            // masked card.
            Assert.Contains("<td>************1111</td>", browser.Get(Pages + "PaymentReceipt.aspx").Body);
        }

        [Fact]
        public void ExpiredCardShowsTheReasonWithTheOrderReference()
        {
            // An expiry already past must make the page show the gateway's reason, its code and
            // the logged order id, with no receipt card.
            string result = Pay(new Browser(), "4111111111111111", "01", "21");
            string[] payment = BackOffice.Sql("SELECT ORDER_ID, RESULT, RESPONSE_GATEWAY_CODE FROM BRALENEX_ONLINE_PAYMENT_MPGS ORDER BY ONLINE_PAYMENT_LOG_ID DESC").Split('|');
            Assert.Contains("The card has expired. Gateway code: EXPIRED_CARD. (Reference: " + payment[0] + ")", result);
            Assert.Equal(new[] { "FAILURE", "EXPIRED_CARD" }, new[] { payment[1], payment[2] });
            Assert.DoesNotContain("receipt-card", result);
        }

        [Fact]
        public void CheckWithoutPayDetailsEndsInTheError()
        {
            Browser browser = new Browser();
            // A fresh Browser posts to Check3DS with no prepayment, so the page must answer 302
            // Found to PaymentResponse, whose message names the failed prepayment.
            Browser.Reply check = browser.Post(Pages + "Check3DS.aspx", "session.id=SESSION1", Form);
            Assert.Equal(HttpStatusCode.Found, check.Status);
            Assert.Equal(Pages + "PaymentResponse.aspx", check.Location);
            Assert.Contains("The payment could not be completed. Custom error - Prepayment failed", browser.Get(check.Location).Body);
        }

        [Fact]
        public void ConnectionThrowsOnAnErrorReplyButAuthenticationReturnsItsBody()
        {
            Merchant merchant = new Merchant { GatewayUrl = SiteFixture.Setting("GatewayHost") + "/api/rest/version/61/merchant/" + SiteFixture.Setting("MerchantId") + "/order/1/transaction/1", Username = "merchant.other", Password = "wrong" };
            Connection connection = new Connection(merchant);
            // SendTransaction surfaces the 401 reply as a WebException carrying the response,
            // while SendAuthenticationPayerTransaction returns the error body with its
            // explanation.
            WebException refused = Assert.Throws<WebException>(() => connection.SendTransaction("{\"apiOperation\":\"PAY\"}"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
            Assert.Contains("\"explanation\": \"Invalid credentials.\"", connection.SendAuthenticationPayerTransaction("{\"apiOperation\":\"AUTHENTICATE_PAYER\"}"));
        }

        [Fact]
        public void ConnectionPassesOnAClosedConnectionAndKeepsOneCertificateCheck()
        {
            // Port 0 lets the system pick a free loopback port, read back from LocalEndpoint to
            // build the gateway URL.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            Task.Run(() =>
            {
                // three requests, each read whole, then the connection closes with no reply
                for (int i = 0; i < 3; i++)
                    using (TcpClient client = silent.AcceptTcpClient())
                    {
                        StreamReader request = new StreamReader(client.GetStream());
                        int length = 0;
                        // Header lines are read up to the blank line and then the body by its
                        // Content-Length, so each socket closes only after the client has sent its
                        // whole request.
                        for (string line = request.ReadLine(); line != ""; line = request.ReadLine())
                            if (line.StartsWith("Content-Length:")) length = int.Parse(line.Substring(15));
                        request.ReadBlock(new char[length], 0, length);
                    }
            });
            Connection connection = new Connection(new Merchant { GatewayUrl = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/api" });
            WebException closed = Assert.Throws<WebException>(() => connection.SendTransaction("{}"));
            // Unlike an error status, a connection closed with no reply makes the authentication
            // call throw as well.
            Assert.Throws<WebException>(() => connection.SendAuthenticationPayerTransaction("{}"));
            // GetTransaction must then return text that starts with the first failure's exception
            // message.
            Assert.StartsWith(closed.Message, connection.GetTransaction());
            // ServerCertificateValidationCallback is process-wide, and after the Connection
            // objects built in this class it must still hold a single delegate.
            Assert.Single(ServicePointManager.ServerCertificateValidationCallback.GetInvocationList());
            silent.Stop();
        }

        [Fact]
        public void GatewayReplyWithANullValueIsRead()
        {
            // A JSON null must give a null entry rather than an error, and nested keys are
            // flattened with a dot, as order.id shows.
            NameValueCollection reply = Json.BuildNVCFromJson("{\"result\":\"FAILURE\",\"order\":{\"id\":\"7\",\"description\":null}}");
            Assert.Equal("7", reply["order.id"]);
            Assert.Null(reply["order.description"]);
        }
    }
}
