/*
 * Client of the back-office Web API (appSetting PaymentWebAPIUrl): contacts, the customs details of
 * a service request, prepayments, payment logs and the CRM invoice status. Requests go out as JSON
 * through JsonConvert; replies are read with JavaScriptSerializer, as Json.cs does, so the
 * JsonIgnore marks of the DTOs keep fields out of log lines only.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using SolsaRa.DTO_s;

namespace SolsaRa.ConsumeWebAPI
{
    public class ContactDTO
    {
        public string ContactId { get; set; }
        public string ServiceRequestID { get; set; }
        public bool IsArabic { get; set; }
    }

    public class RequestDetails
    {
        public string DecNumber { get; set; }
        public string ImporterName { get; set; }
        public string WaybillNo { get; set; }
    }

    public static class PaymentGateway
    {
        public static PaymentContactDTO GetContact(ContactDTO contact)
        {
            return Post<PaymentContactDTO>("GetContact", contact);
        }

        public static List<RequestDetails> getCustomRequestDetails(ContactDTO contact)
        {
            return Post<List<RequestDetails>>("GetCustomRequestDetails", contact);
        }

        public static bool AddPrePayment2(PrepaymentDTO2 prepayment)
        {
            return Post<bool>("AddPrePayment2", prepayment);
        }

        public static bool UpdateProcessACSStatus(PrepaymentStatusDTO2 status)
        {
            return Post<bool>("UpdateProcessACSStatus", status);
        }

        public static bool AddPayment2(PaymentLogDTO2 payment)
        {
            return Post<bool>("AddPayment2", payment);
        }

        public static bool UpdateCrmInvoiceStatus(string invoiceNo, string transactionId, int state, int status)
        {
            return Post<bool>("UpdateCrmInvoiceStatus", new { InvoiceNo = invoiceNo, TransactionId = transactionId, State = state, Status = status });
        }

        private static T Post<T>(string action, object body)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                string reply = client.UploadString(ConfigurationManager.AppSettings["PaymentWebAPIUrl"] + "api/Payment/" + action, JsonConvert.SerializeObject(body));
                // Mono's JavaScriptSerializer refuses a bare null, the reply for no contact
                return reply == "null" ? default(T) : new JavaScriptSerializer().Deserialize<T>(reply);
            }
        }
    }
}
