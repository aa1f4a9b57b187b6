/*
 * Describes one prepayment row in the shape AddPrepayment sends to PaymentGateway.AddPrePayment2.
 * That insert fills the ids, customer, amount, dates, invoice number and IS_ACTIVE, and leaves the
 * TDS, ACS, SECURE_ID and VAT members unset.
 */
using System;

namespace SolsaRa.DTO_s
{
    public class PrepaymentDTO2
    {
        /// <summary>
        /// PREPAYMENT_ID and IS_ACTIVE are decimals; the insert passes -1 and 1.
        /// </summary>
        public decimal PREPAYMENT_ID { get; set; }

        public string ORDER_ID { get; set; }

        public string TRANSACTION_ID { get; set; }

        public string CUSTOMER_ID { get; set; }

        public DateTime? PREPAYMENT_DATE { get; set; }

        public decimal AMOUNT { get; set; }

        public string PAYMENT_RESULT { get; set; }

        public DateTime? LAST_UPDATED_DATE { get; set; }

        public string LAST_UPDATED_USER_ID { get; set; }

        public decimal IS_ACTIVE { get; set; }

        public string TDS_SUMMARY_STATUS { get; set; }

        public string TDS_GATEWAY_CODE { get; set; }

        public string SECURE_ID { get; set; }

        public DateTime? TDS_UPDATED_DATE { get; set; }

        public string ACS_GATEWAY_CODE { get; set; }

        public string ACS_SUMMARY_STATUS { get; set; }

        public DateTime? ACS_UPDATED_DATE { get; set; }

        public string VAT_INVOICE_NO { get; set; }

        public string INVOICE_NO { get; set; }
    }
}
