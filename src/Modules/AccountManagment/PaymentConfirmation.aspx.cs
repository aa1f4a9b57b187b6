/*
 * Backs the payment confirmation page. On the first request it stores the description and payment
 * method from the query string in session and previews the card fee through FeeRule. The static
 * page method InsertPrepayment reruns FeeRule on the submitted amount and builds a one-row
 * PayDetails table in session. AddPrepayment then reads that table back and inserts a
 * PrepaymentDTO2 through PaymentGateway. Session is the only link between these steps, so the page
 * must load in the same session before the web method runs if its log context is to carry method
 * and description.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using SolsaRa.ConsumeWebAPI;
using System.Net.NetworkInformation;
using System.Web.UI.WebControls;
using SolsaRa.DTO_s;

namespace SolsaRa.Modules.AccountManagment
{
    public partial class PaymentConfirmation : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           

            // The preview and session values are set only on the initial GET; postbacks keep what
            // the first render produced.
            if (!IsPostBack)
            {
                // Reset correlation IDs for each new customer redirect
                Logger.ResetTransactionContext();

                // The static web method has no query string of its own, so these values are parked
                // in session and read back into the transaction log context.
                Session["UrlDescription"] = Request.QueryString["Description"];
                Session["UrlPaymentMethod"] = Request.QueryString["PaymentMethod"];

                #region FR#201 — Show base amount / merchant fee / total on payment confirmation page
                string strAmount = Request.QueryString["Amount"];
                if (!string.IsNullOrEmpty(strAmount))
                {
                    double enteredAmount;
                    // An unparseable amount becomes 0, and 0 or a negative amount skips the fee
                    // preview entirely.
                    if (!double.TryParse(strAmount, out enteredAmount)) enteredAmount = 0.0;
                    if (enteredAmount > 0)
                    {
                        try
                        {
                            FeeDecision feePreview = FeeRule.Decide(enteredAmount);
                            // Amounts are formatted to three decimals, for example 10 becomes
                            // "10.000".
                            hdEnteredAmount.Value = feePreview.EnteredAmount.ToString("F3");
                            hdChargedAmount.Value = feePreview.ChargedAmount.ToString("F3");
                            hdFeeApplied.Value = feePreview.FeeApplied ? "1" : "0";
                            if (feePreview.FeeApplied)
                            {
                                pnlFeeBreakdown.Visible = true;
                                lblEnteredAmount.Text = feePreview.EnteredAmount.ToString("F3");
                                lblFeeAmount.Text = feePreview.FeeAmount.ToString("F3");
                                lblTotalAmount.Text = feePreview.ChargedAmount.ToString("F3");
                                // The percentage comes from the divisor, for example a divisor of
                                // 0.98 gives (1/0.98 − 1) × 100 ≈ 2.04, shown as "2.04"; a divisor
                                // of zero or less shows 0.
                                double feePct = feePreview.Divisor > 0 ? (1.0 / feePreview.Divisor - 1.0) * 100.0 : 0.0;
                                lblFeePercent.Text = feePct.ToString("F2");
                                btnPayNow.Text = "Pay " + feePreview.ChargedAmount.ToString("F3") + " KWD";
                            }
                            else
                            {
                                btnPayNow.Text = "Pay " + feePreview.EnteredAmount.ToString("F3") + " KWD";
                            }
                        }
                        catch (Exception fx)
                        {
                            // A failed preview is only logged, and the page still renders without
                            // the preview values.
                            Logger.WriteLog("PaymentConfirmation.Page_Load fee preview failed: " + fx);
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// EnableSession is needed because the call chain reads the Url* keys and writes and reads
        /// PayDetails in session. The result is the string "true" or "false".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string InsertPrepayment(string session, string contactID, string invoiceNo, string topupAmount)
        {
            bool Flag = false;

            try
            {
                Logger.WriteLog(string.Empty);
                Logger.WriteLog(string.Empty);
                Logger.WriteLog("===================== Begins Prepayment Request Processing (Update) =====================");

                // The instance overload, which does the contact lookup and session work, is
                // reached through a page object built directly instead of through a request.
                PaymentConfirmation Obj = new PaymentConfirmation();

                // FR#201: re-run FeeRule at submit so hand-crafted POSTs cannot bypass the fee.
                FeeDecision fee = FeeRule.Decide(Convert.ToDouble(topupAmount));
                // Every field of the fee decision is logged so the charged amount can be matched
                // to its inputs later.
                Logger.WriteLog(string.Format("FeeRule decision: entered={0} charged={1} feeApplied={2} ytdBefore={3} threshold={4} divisor={5} ruleEnabled={6}",
                    fee.EnteredAmount, fee.ChargedAmount, fee.FeeApplied, fee.YtdTotalBefore, fee.Threshold, fee.Divisor, fee.RuleEnabled));
                // The client's amount feeds only FeeRule; the decision's charged amount, rounded
                // to three places (10.20408 becomes "10.204"), is what reaches the prepayment row.
                string topupAmountServer = Math.Round(fee.ChargedAmount, 3).ToString();

                Flag = Obj.InsertPrepayment(contactID, invoiceNo, topupAmountServer, fee);

                Logger.WriteLog("---------------  Ends Prepayment Request Processing (Update)----------------------------  \n");
                return Flag.ToString().ToLower();
            }
            catch (Exception ex)
            {
                // Any exception, including a FormatException when topupAmount is not numeric, ends
                // here, and the caller gets "false".
                Logger.WriteLog("Method : InsertPrepayment --> Exception Details: " + ex);
                return false.ToString().ToLower();
            }
        }

        /// <summary>
        /// When fee is null, topupAmount stands in for both the entered and the charged amount in
        /// the log context.
        /// </summary>
        private bool InsertPrepayment(string contactID, string invoiceNo, string topupAmount, FeeDecision fee = null)
        {
            bool Flag = false;
            try
            {
                ContactDTO objContact = new ContactDTO();
                objContact.ContactId = contactID;
                objContact.IsArabic = true;
                var reqContact = PaymentGateway.GetContact(objContact);

                Logger.WriteLog("\nMethod : InsertPrepayment ---> " + JsonConvert.SerializeObject(reqContact));

                // This single-row table is the hand-off to AddPrepayment, which reads row 0 by
                // these column names, so the names must match there.
                DataTable dtPaymentDetails = new DataTable();
                dtPaymentDetails.TableName = "PayDetails";
                dtPaymentDetails.Columns.Clear();
                dtPaymentDetails.Columns.Add("Email", typeof(string));
                dtPaymentDetails.Columns.Add("Amount", typeof(string));
                dtPaymentDetails.Columns.Add("reference_number", typeof(string));
                dtPaymentDetails.Columns.Add("transaction_uuid", typeof(string));
                dtPaymentDetails.Columns.Add("CustomerID", typeof(string));
                dtPaymentDetails.Columns.Add("InvoiceNo", typeof(string));
                dtPaymentDetails.Columns.Add("RequestorName", typeof(string));
                dtPaymentDetails.Columns.Add("CustomerReference", typeof(string));
                dtPaymentDetails.Columns.Add("DeclarationNumber", typeof(string));
                dtPaymentDetails.Columns.Add("Importer", typeof(string));
                dtPaymentDetails.Columns.Add("WaybillNo", typeof(string));

                DataRow dataRow = dtPaymentDetails.NewRow();
                // The invoice number is URL-decoded and trimmed, so "SR%2D1%20" becomes "SR-1".
                string inpInvoiceNo = HttpUtility.UrlDecode(invoiceNo).Trim();
                // One generated order id serves as both reference_number and the log context's
                // OrderId.
                string strRandomNo = SetRandomNumber();
                string DeclarationNumber = "";
                string Importer = "";
                string WaybillNo = "";

                if (!string.IsNullOrEmpty(inpInvoiceNo))
                {
                    ContactDTO objContact1 = new ContactDTO();
                    objContact1.ServiceRequestID = inpInvoiceNo;
                    objContact1.IsArabic = true;
                    var objRequest = PaymentGateway.getCustomRequestDetails(objContact1);

                    if (objRequest != null && objRequest.Count > 0)
                    {
                        // Values from several custom-request records are joined with commas in
                        // record order; two records with DecNumber "A" and "B" give "A,B". All
                        // three values stay empty when there is no invoice number or no records.
                        DeclarationNumber = string.Join(",", objRequest.Select(p => p.DecNumber)); // As per bug# 25
                        Importer = string.Join(",", objRequest.Select(p => p.ImporterName));
                        WaybillNo = string.Join(",", objRequest.Select(p => p.WaybillNo));
                    }
                }

                #region FR#192 — Open transaction correlation context
                var txnContext = new TxnLogContext
                {
                    OrderId = strRandomNo,
                    InvoiceOrSr = inpInvoiceNo,
                    ContactId = contactID,
                    EnteredAmount = fee != null ? fee.EnteredAmount.ToString("F3") : topupAmount,
                    ChargedAmount = fee != null ? fee.ChargedAmount.ToString("F3") : topupAmount,
                    FeeApplied = fee != null && fee.FeeApplied,
                    PaymentMethod = HttpContext.Current?.Session?["UrlPaymentMethod"] as string,
                    Description = HttpContext.Current?.Session?["UrlDescription"] as string,
                    CustomerFirstName = reqContact?.Contact_FirstName,
                    CustomerLastName = reqContact?.Contact_LastName,
                    CustomerEmail = reqContact?.Contact_Email,
                    CustomerMobile = reqContact?.Contact_MobilePhone,
                    CustomerCivilId = reqContact?.Contact_CivilID,
                    AccountNumber = reqContact?.Account_No,
                    DeclarationNumber = DeclarationNumber,
                    Importer = Importer,
                    WaybillNo = WaybillNo
                };
                // The context is opened only after the order id, contact and request details are
                // known, so it carries all of them.
                Logger.BeginTransactionLog(txnContext);
                #endregion

                // Missing email, first name and account number are replaced with placeholder text
                // rather than left empty.
                dataRow["Email"] = string.IsNullOrEmpty(reqContact.Contact_Email) ? "Not@Specified" : reqContact.Contact_Email;
                // Commas are stripped so that "1,234.500" becomes "1234.500" before AddPrepayment
                // converts it to decimal.
                dataRow["Amount"] = topupAmount.Replace(",", "");
                dataRow["reference_number"] = strRandomNo;
                // Each call gets a fresh GUID as its transaction id, separate from the order id.
                dataRow["transaction_uuid"] = Guid.NewGuid().ToString();
                dataRow["CustomerID"] = contactID;
                dataRow["InvoiceNo"] = inpInvoiceNo;
                dataRow["RequestorName"] = string.IsNullOrEmpty(reqContact.Contact_FirstName) ? "-NA-" : reqContact.Contact_FirstName;
                dataRow["CustomerReference"] = string.IsNullOrEmpty(reqContact.Account_No) ? "-NA-" : reqContact.Account_No;
                dataRow["DeclarationNumber"] = DeclarationNumber;
                dataRow["Importer"] = Importer;
                dataRow["WaybillNo"] = WaybillNo;

                dtPaymentDetails.Rows.Add(dataRow);
                if (dtPaymentDetails != null && dtPaymentDetails.Rows.Count > 0)
                    Session["PayDetails"] = dtPaymentDetails;

                // AddPrepayment takes no arguments and reads the PayDetails just stored, so the
                // session write must come first.
                Flag = AddPrepayment();
                return Flag;
            }
            catch (Exception ex)
            {
                // PayDetails is cleared so no row from this failed attempt is left in session.
                Session["PayDetails"] = null;
                Logger.WriteLog("Method : InsertPrepayment --> Exception Details: " + ex);
                ShowError("Sorry, an error occurred while processing the operation");
                return false;
            }
        }

        /// <summary>
        /// Shows nothing when the page has no master page of type Master.
        /// </summary>
        public void ShowError(string msg)
        {
            Master objMaster = Page.Master as Master;
            if (objMaster != null)
                objMaster.MessageBoxControl.ShowError(msg);
        }

        /// <summary>
        /// Builds an order id from whole seconds since the Unix epoch plus a three-digit random
        /// suffix, for example 1700000000.75 seconds and 482 give "1700000000482". Next(100, 999)
        /// excludes 999, so the suffix runs from 100 to 998.
        /// </summary>
        private string SetRandomNumber()
        {
            DateTime epochDateTime = new DateTime(1970, 1, 1);
            DateTime currentDateTime = System.DateTime.Now;

            // Subtructing
            TimeSpan timeDiff = currentDateTime - epochDateTime;

            string epochSeconds = timeDiff.TotalSeconds.ToString();
            if (epochSeconds.IndexOf('.') >= 0) epochSeconds = epochSeconds.Substring(0, epochSeconds.IndexOf('.'));

            // Seeding from a new GUID's hash keeps two Random instances created in the same tick
            // from producing the same suffix.
            Random random = new Random(Guid.NewGuid().GetHashCode());
            string strValue = (epochSeconds + random.Next(100, 999).ToString()).Trim();

            Logger.WriteLog("\nMethod : SetRandomNumber --> Generated order ID = " + strValue);
            return strValue;
        }

        /// <summary>
        /// Returns the last IPv4 address of the local host in DNS order, or an empty string when
        /// there is none or the lookup throws.
        /// </summary>
        private string GetIPAddress()
        {
            string strIP = string.Empty;
            try
            {
                IPAddress[] host = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (IPAddress ip in host)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        strIP = ip.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Method : GetIPAddress --> Exception Details: " + ex);
            }
            return strIP.Trim();
        }

        /// <summary>
        /// Turns the PayDetails session row into a PrepaymentDTO2 and inserts it. It returns true
        /// only when AddPrePayment2 reports success; every other path logs, shows an error and
        /// returns false.
        /// </summary>
        public bool AddPrepayment()
        {
            bool Flag = false;
            try
            {
                // CURRENCY is used only for logging, but a missing setting throws here and fails
                // the whole insert.
                string Currency = System.Configuration.ConfigurationManager.AppSettings["CURRENCY"].ToString().Trim();

                if (Session["PayDetails"] != null)
                {
                    DataTable dtPayDetails = (DataTable)Session["PayDetails"];
                    PrepaymentDTO2 prePayment = new PrepaymentDTO2();
                    if (dtPayDetails != null && dtPayDetails.Rows.Count > 0)
                    {
                        Session["PageRefresh"] = null;
                        prePayment.TRANSACTION_ID = dtPayDetails.Rows[0]["transaction_uuid"].ToString();
                        prePayment.ORDER_ID = dtPayDetails.Rows[0]["reference_number"].ToString();
                        prePayment.CUSTOMER_ID = dtPayDetails.Rows[0]["CustomerID"].ToString();
                        // The amount string, already stripped of commas, is parsed with the
                        // current culture.
                        prePayment.AMOUNT = Convert.ToDecimal(dtPayDetails.Rows[0]["Amount"].ToString());
                        prePayment.PREPAYMENT_DATE = DateTime.Now;
                        // Every insert sends PREPAYMENT_ID as -1, IS_ACTIVE as 1 and no payment
                        // result.
                        prePayment.PREPAYMENT_ID = -1;
                        prePayment.LAST_UPDATED_USER_ID = dtPayDetails.Rows[0]["CustomerID"].ToString();
                        prePayment.LAST_UPDATED_DATE = DateTime.Now;
                        prePayment.IS_ACTIVE = 1;
                        prePayment.INVOICE_NO = dtPayDetails.Rows[0]["InvoiceNo"].ToString();
                        prePayment.PAYMENT_RESULT = null;
                    }

                    Logger.WriteLog("\nMethod : AddPrepayment --> Begin inserting PrePayment details to the database");

                    var IsAdded = PaymentGateway.AddPrePayment2(prePayment);
                    if (!IsAdded)
                    {
                        Logger.WriteLog("\nMethod : AddPrepayment -->  Prepayment Insert failed,Plese check exception_log for more details");
                        Flag = false;
                    }
                    else
                    {
                        Logger.WriteLog("\nMethod : AddPrepayment -->  Successfully inserted Prepayment details");
                        Logger.WriteLog("\nTransactionID :" + dtPayDetails.Rows[0]["transaction_uuid"].ToString());
                        Logger.WriteLog("\nOrderID :" + dtPayDetails.Rows[0]["reference_number"].ToString());
                        Logger.WriteLog("\namount :" + dtPayDetails.Rows[0]["Amount"].ToString());
                        Logger.WriteLog("\ncurrency :" + Currency);

                        Flag = true;
                    }
                }
                else
                {
                    ShowError("Sorry, an error occurred while processing the operation");
                    Flag = false;
                    Logger.WriteLog("\nMethod : AddPrepayment -->  Error : Paydetails is null");
                }

                // Throwing routes both failure paths into the catch, which logs and shows the
                // error; Flag is still false there, so the return value stays false.
                if (!Flag)
                    throw new Exception("Prepayment Error");

                return Flag;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Method : AddPrepayment --> Exception Details: " + ex);
                ShowError("Sorry, an error occurred while processing the operation");
                return Flag;
            }
        }


    }
}
