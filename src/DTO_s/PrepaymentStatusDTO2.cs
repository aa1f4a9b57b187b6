/*
 * Holds an order's and transaction's gateway code, summary status and error fields, the body
 * PaymentGateway.UpdateProcessACSStatus posts as JSON.
 */
namespace SolsaRa.DTO_s
{
    public class PrepaymentStatusDTO2
    {
        public string OrderID { get; set; }

        public string TransactionID { get; set; }

        public string GatewayCode { get; set; }

        public string SummaryStatus { get; set; }

        public string ErrorResult { get; set; }

        public string ErrorCause { get; set; }

        public string ErrorExplanation { get; set; }
    }
}
