/*
 * Checks site-wide behaviour over HTTP: the legacy-prefix redirect, pages opened without session
 * or query data, and logging of unhandled errors.
 */
using System;
using System.Net;
using Xunit;

namespace SolsaRa.Tests
{
    [Collection("Site")]
    public class SiteTests
    {
        private const string Pages = "/Modules/AccountManagment/";

        [Fact]
        public void LegacyAddressRedirectsToThePathWithoutMpgsnew()
        {
            // Because Browser does not follow redirects, the 302 and its Location are visible. The
            // query string must survive the rewrite.
            Browser.Reply reply = new Browser().Get("/MPGSNEW" + Pages + "PaymentReceipt.aspx?x=1");
            Assert.Equal(HttpStatusCode.Found, reply.Status);
            Assert.Equal(Pages + "PaymentReceipt.aspx?x=1", reply.Location);
        }

        [Fact]
        public void ReceiptPageOpensWithNoReceiptInTheSession()
        {
            Browser.Reply reply = new Browser().Get(Pages + "PaymentReceipt.aspx");
            Assert.Equal(HttpStatusCode.OK, reply.Status);
            // A new Browser has an empty session, so no receipt card is rendered.
            Assert.DoesNotContain("receipt-card", reply.Body);
        }

        [Fact]
        public void ConfirmationWithoutAnAmountOpensWithNoPreview()
        {
            Browser.Reply reply = new Browser().Get(Pages + "PaymentConfirmation.aspx");
            Assert.Equal(HttpStatusCode.OK, reply.Status);
            // Without an amount the button reads just "Pay".
            Assert.Contains("value=\"Pay\"", reply.Body);
            Assert.DoesNotContain("pnlFeeBreakdown", reply.Body);
        }

        [Fact]
        public void ResultPageWithNoGatewayReplyShowsTheSystemError()
        {
            Browser.Reply reply = new Browser().Get(Pages + "PaymentResponse.aspx");
            Assert.Contains("The payment could not be completed due to a system error.", reply.Body);
        }

        [Fact]
        public void UnhandledErrorIsWrittenToThePaymentLogWithItsUrl()
        {
            // A random page name both guarantees a 404 and makes the logged URL unique, so an
            // entry from an earlier run that day cannot satisfy the check.
            string page = Pages + "Missing" + Guid.NewGuid().ToString("N") + ".aspx";
            Assert.Equal(HttpStatusCode.NotFound, new Browser().Get(page).Status);
            Assert.Contains("URL: " + page, SiteFixture.PaymentLog());
        }
    }
}
