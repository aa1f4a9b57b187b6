/*
 * Drives the payment confirmation pages of the running site over HTTP and checks the fee preview,
 * the InsertPrepayment call, and the rows and log lines it leaves behind, using BackOffice for
 * direct database access. Joining the "Site" collection shares one SiteFixture and keeps these
 * tests from running in parallel with the other site tests, since they all read the newest
 * PREPAYMENT row.
 */
using System;
using System.Net;
using Xunit;

namespace SolsaRa.Tests
{
    [Collection("Site")]
    public class PaymentStartTests
    {
        private const string Pages = "/Modules/AccountManagment/";

        private static string Prepay(string page, string contact, string amount)
        {
            // Every field, the amount included, is sent as a JSON string, and the session is left
            // empty.
            string body = "{\"session\":\"\",\"contactID\":\"" + contact + "\",\"invoiceNo\":\"" + BackOffice.Invoice + "\",\"topupAmount\":\"" + amount + "\"}";
            // Only the body is returned; the tests compare it with {"d":"true"} or {"d":"false"}.
            return new Browser().Post(Pages + page + "/InsertPrepayment", body, "application/json").Body;
        }

        [Fact]
        public void UnderTheThresholdThePreviewShowsNoFee()
        {
            // A fresh Browser carries no session, so only the Amount query value drives the
            // preview.
            string body = new Browser().Get(Pages + "PaymentConfirmation.aspx?Amount=100").Body;
            Assert.Contains("value=\"Pay 100.000 KWD\"", body);
            Assert.DoesNotContain("pnlFeeBreakdown", body);
        }

        [Fact]
        public void AtTheThresholdThePreviewAndThePrepaymentCarryTheFee()
        {
            // A unique order id lets the finally block delete exactly the row this test adds.
            string order = "threshold-" + Guid.NewGuid().ToString("N");
            string today = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // Brings the sum of successful payments to exactly 200000. For example, with 150000
            // already recorded, the test adds 50000.
            decimal missing = 200000m - decimal.Parse(BackOffice.Sql("SELECT SUM(AMOUNT) FROM BRALENEX_ONLINE_PAYMENT_MPGS WHERE RESULT = 'SUCCESS'"));
            BackOffice.Call("AddPayment2", "{\"OrderId\":\"" + order + "\",\"Result\":\"SUCCESS\",\"OrderAmount\":" + missing + ",\"PaymentDate\":\"" + today + "\"}");
            try
            {
                string body = new Browser().Get(Pages + "PaymentConfirmation.aspx?Amount=100").Body;
                // Fee 1.781 is 101.781 − 100, and 1.78 is that fee as a percent of 100, rounded to
                // two places.
                foreach (string shown in new[] { "lblEnteredAmount\">100.000<", "lblFeeAmount\">1.781<", "lblTotalAmount\">101.781<", "lblFeePercent\">1.78<" })
                    Assert.Contains(shown, body);
                Assert.Contains("value=\"Pay 101.781 KWD\"", body);

                Assert.Equal("{\"d\":\"true\"}", Prepay("PaymentConfirmation.aspx", BackOffice.Contact, "100"));
                // The newest prepayment stores the total with the fee, not the entered 100.
                Assert.Equal("101.781", BackOffice.Sql("SELECT AMOUNT FROM PREPAYMENT ORDER BY PREPAYMENT_ID DESC"));
            }
            finally
            {
                // Removes the added payment even on failure, so the total drops back below the
                // threshold for other tests.
                BackOffice.Sql("DELETE FROM BRALENEX_ONLINE_PAYMENT_MPGS WHERE ORDER_ID = ?", order);
            }
        }

        [Fact]
        public void PrepaymentIsRecordedAndLoggedUnderItsOrder()
        {
            Assert.Equal("{\"d\":\"true\"}", Prepay("PaymentConfirmation.aspx", BackOffice.Contact, "40"));
            // The columns come back joined by '|'. Index 0 is the order id that the log lines are
            // checked against.
            string[] prepayment = BackOffice.Sql("SELECT ORDER_ID, CUSTOMER_ID, INVOICE_NO, AMOUNT FROM PREPAYMENT ORDER BY PREPAYMENT_ID DESC").Split('|');
            // The amount reads back as "40.0", not in the three-decimal form the page shows.
            Assert.Equal(new[] { BackOffice.Contact, BackOffice.Invoice, "40.0" }, new[] { prepayment[1], prepayment[2], prepayment[3] });
            string log = SiteFixture.PaymentLog();
            Assert.Contains("Transaction context: OrderId=" + prepayment[0] + " InvoiceOrSr=" + BackOffice.Invoice, log);
            Assert.Contains("Declaration=DEC-2026-55871 Importer=Gulf Trading Co. Waybill=WB-7781203", log);
            // The log entry breaks the line between the order tag and the method name.
            Assert.Contains("[Order " + prepayment[0] + "] \nMethod : AddPrepayment -->  Successfully inserted", log);
        }

        [Fact]
        public void UnknownContactGetsFalse()
        {
            // A random GUID matches no contact, so the insert is refused.
            Assert.Equal("{\"d\":\"false\"}", Prepay("PaymentConfirmation.aspx", Guid.NewGuid().ToString(), "100"));
        }

        [Fact]
        public void TopUpPrepaymentIsRecorded()
        {
            Assert.Equal("{\"d\":\"true\"}", Prepay("TopUpConfirmation.aspx", BackOffice.Contact, "10"));
            Assert.Equal("10.0", BackOffice.Sql("SELECT AMOUNT FROM PREPAYMENT ORDER BY PREPAYMENT_ID DESC"));
        }
    }
}
