/*
 * Writes the payment log: one file a day in the folder that Global.EnsurePaymentLogFolder
 * prepares (PaymentLogPath, else App_Data/PaymentLogs). FR#192: while a transaction context is
 * open for the user's session, every line carries its order id.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace SolsaRa
{
    public static class Logger
    {
        /// <summary>
        /// Session key under which BeginTransactionLog stores the TxnLogContext;
        /// ResetTransactionContext sets it to null, which ends the order prefix on later lines.
        /// </summary>
        private const string ContextKey = "__TxnLogContext__";
        /// <summary>
        /// One lock for the whole process, so appends from concurrent requests are serialized
        /// whichever day file they target.
        /// </summary>
        private static readonly object fileLock = new object();

        /// <summary>
        /// Evaluated on every write: the configured path is used only if it exists at that moment,
        /// otherwise App_Data/PaymentLogs under the application folder.
        /// </summary>
        private static string LogFolder
        {
            get
            {
                string configPath = ConfigurationManager.AppSettings["PaymentLogPath"];
                if (!string.IsNullOrEmpty(configPath) && Directory.Exists(configPath)) return configPath;
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "PaymentLogs");
            }
        }

        public static void WriteLog(string message)
        {
            try
            {
                TxnLogContext txn = CurrentContext;
                // With a context whose OrderId is A1, the prefix is the timestamp plus " [Order
                // A1] "; without a context it is the timestamp plus one space.
                string prefix = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + (txn != null ? " [Order " + txn.OrderId + "] " : " ");
                // The name uses the local date at write time, so lines written after midnight go
                // to the next day's file.
                string file = Path.Combine(LogFolder, "PaymentLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                lock (fileLock)
                {
                    File.AppendAllText(file, prefix + message + Environment.NewLine);
                }
            }
            catch
            {
                // logging never breaks a payment
            }
        }

        /// <summary>FR#192: opens the context for this user session and writes its fields once.</summary>
        public static void BeginTransactionLog(TxnLogContext context)
        {
            // Outside a request, or on a page without session state, the context is not stored and
            // the line below is written without an order prefix; with a session, that line already
            // carries the prefix.
            HttpSessionState session = Session;
            if (session != null) session[ContextKey] = context;
            WriteLog("Transaction context: " + context);
        }

        public static void ResetTransactionContext()
        {
            HttpSessionState session = Session;
            if (session != null) session[ContextKey] = null;
        }

        private static TxnLogContext CurrentContext
        {
            get
            {
                HttpSessionState session = Session;
                return session != null ? session[ContextKey] as TxnLogContext : null;
            }
        }

        /// <summary>
        /// Null when there is no current request or the handler has no session state, and every
        /// caller here checks for that.
        /// </summary>
        private static HttpSessionState Session
        {
            get { return HttpContext.Current != null ? HttpContext.Current.Session : null; }
        }
    }

    [Serializable]
    public class TxnLogContext
    {
        public string OrderId { get; set; }
        public string InvoiceOrSr { get; set; }
        public string ContactId { get; set; }
        public string EnteredAmount { get; set; }
        public string ChargedAmount { get; set; }
        public bool FeeApplied { get; set; }
        public string PaymentMethod { get; set; }
        public string Description { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerMobile { get; set; }
        public string CustomerCivilId { get; set; }
        public string AccountNumber { get; set; }
        public string DeclarationNumber { get; set; }
        public string Importer { get; set; }
        public string WaybillNo { get; set; }

        /// <summary>
        /// Puts every field on one line, the customer's name, email, mobile and civil id included.
        /// </summary>
        public override string ToString()
        {
            return string.Format("OrderId={0} InvoiceOrSr={1} ContactId={2} EnteredAmount={3} ChargedAmount={4} FeeApplied={5} PaymentMethod={6} Description={7} Customer={8} {9} Email={10} Mobile={11} CivilId={12} Account={13} Declaration={14} Importer={15} Waybill={16}",
                OrderId, InvoiceOrSr, ContactId, EnteredAmount, ChargedAmount, FeeApplied, PaymentMethod, Description, CustomerFirstName, CustomerLastName,
                CustomerEmail, CustomerMobile, CustomerCivilId, AccountNumber, DeclarationNumber, Importer, WaybillNo);
        }
    }
}
