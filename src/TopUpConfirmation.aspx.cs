/*
 * Prepares a card top-up: a page method called from client script looks up the contact, builds a
 * one-row PayDetails table with a new order number and transaction id, stores it in the session
 * and inserts a prepayment record. The static InsertPrepayment creates a page instance and hands
 * off to the private overload, which fills the table and then calls AddPrepayment. AddPrepayment
 * reads the table back from the session, so the table must be stored first. ProcessACS later reads
 * the same session table to send the payment and update its status, and the client gets the string
 * "true" or "false".
 */
using SolsaRa.ConsumeWebAPI;
using SolsaRa.DTO_s;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SolsaRa
{
    public partial class TopUpConfirmation : System.Web.UI.Page
    {
        #region "web methods"

        /// <summary>
        /// EnableSession gives this static method access to the caller's session state, which is
        /// where the PayDetails table is kept.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string InsertPrepayment(string session, string contactID, string invoiceNo, string topupAmount)
        {
            bool isSuccess = false;
            try
            {
                Logger.WriteLog(string.Empty);
                Logger.WriteLog(string.Empty);
                Logger.WriteLog("===================== Begins Prepayment Request Processing (Update) =====================");

                // A new page object is created only to reach the instance methods; it does not
                // take part in a page lifecycle.
                TopUpConfirmation topup = new TopUpConfirmation();
                isSuccess = topup.InsertPrepayment(contactID, invoiceNo, topupAmount);

                Logger.WriteLog("---------------  Ends Prepayment Request Processing (Update)----------------------------  \n");
                // bool.ToString gives "True" or "False", lowered here so the client receives
                // "true" or "false".
                return isSuccess.ToString().ToLower();

            }
            catch (Exception ex)
            {
                Logger.WriteLog("Method : InsertPrepayment --> Exception Details: " + ex);
                return false.ToString().ToLower();

            }
        }


        #endregion

        #region "top up transactions"

        private bool InsertPrepayment(string contactID, string invoiceNo, string topupAmount)
        {
            bool isSuccess = false;
            try
            {
                ConsumeWebAPI.ContactDTO info = new ConsumeWebAPI.ContactDTO();
                info.ContactId = contactID;
                info.IsArabic = true;

                // If no contact is returned, reading its fields below throws, and the catch clears
                // PayDetails and returns false.
                DTO_s.PaymentContactDTO contact = PaymentGateway.GetContact(info);

                #region "insert payment details to table"

                // The later steps read this row by column name: ProcessACS uses Email, Amount,
                // reference_number, transaction_uuid, RequestorName and CustomerReference, and
                // AddPrepayment also uses CustomerID and InvoiceNo.
                DataTable dt = new DataTable();
                dt.TableName = "PayDetails";
                dt.Columns.Clear();
                dt.Columns.Add(new DataColumn("Email", typeof(string)));
                dt.Columns.Add(new DataColumn("Amount", typeof(string)));
                dt.Columns.Add(new DataColumn("reference_number", typeof(string)));
                dt.Columns.Add(new DataColumn("transaction_uuid", typeof(string)));
                dt.Columns.Add(new DataColumn("CustomerID", typeof(string)));
                dt.Columns.Add(new DataColumn("InvoiceNo", typeof(string)));
                dt.Columns.Add(new DataColumn("RequestorName", typeof(string)));    //RequestorName  ContactId
                dt.Columns.Add(new DataColumn("CustomerReference", typeof(string)));    //CustomerReference   AccountId
                dt.Columns.Add(new DataColumn("DeclarationNumber", typeof(string)));    //DeclarationNumber   DeclarationNumber
                dt.Columns.Add(new DataColumn("Importer", typeof(string)));    //Importer   ImporterName
                dt.Columns.Add(new DataColumn("WaybillNo", typeof(string)));    //WaybillNo   WaybillNo




                DataRow dr = dt.NewRow();

                // The invoice number arrives URL-encoded from the client. UrlDecode returns null
                // for a null argument, so Trim would then throw and the catch would handle it.
                string decodedInvoiceNo = HttpUtility.UrlDecode(invoiceNo).Trim();

                // Placeholders replace empty contact fields, so a contact with no email gets
                // "Not@Specified", and an empty name or account number gets "-NA-".
                dr["Email"] = String.IsNullOrEmpty(contact.Contact_Email)
                                                ? "Not@Specified"
                                                : contact.Contact_Email;
                // Removes thousands separators before the value is parsed and sent; "1,250.50"
                // becomes "1250.50".
                dr["Amount"] = topupAmount.Replace(",", "");
                dr["reference_number"] = SetRandomNumber();
                dr["transaction_uuid"] = Guid.NewGuid().ToString();
                dr["CustomerID"] = contactID;
                dr["InvoiceNo"] = decodedInvoiceNo;
                dr["RequestorName"] = String.IsNullOrEmpty(contact.Contact_FirstName) ? "-NA-" : contact.Contact_FirstName;
                dr["CustomerReference"] = String.IsNullOrEmpty(contact.Account_No) ? "-NA-" : contact.Account_No;

                // The request lookup runs only for a non-empty invoice number. Without one, or
                // when the lookup finds nothing, DeclarationNumber, Importer and WaybillNo stay
                // DBNull.
                if (!String.IsNullOrEmpty(decodedInvoiceNo))
                {
                    ConsumeWebAPI.ContactDTO inv = new ConsumeWebAPI.ContactDTO();
                    inv.ServiceRequestID = decodedInvoiceNo;
                    inv.IsArabic = true;

                    List<RequestDetails> reqDetails = PaymentGateway.getCustomRequestDetails(inv);

                    if (reqDetails.Count > 0)
                    {
                        // Several matching requests are joined in list order; declaration numbers
                        // D1 and D2 give "D1,D2".
                        dr["DeclarationNumber"] = string.Join(",", reqDetails.Select(p => p.DecNumber));
                        dr["Importer"] = string.Join(",", reqDetails.Select(p => p.ImporterName));
                        dr["WaybillNo"] = string.Join(",", reqDetails.Select(p => p.WaybillNo));
                    }


                }
                dt.Rows.Add(dr);

                if (dt != null && dt.Rows.Count > 0)
                    Session["PayDetails"] = dt;

                #endregion

                // AddPrepayment reads the table back from the session, so it has to run after the
                // assignment above.
                isSuccess = AddPrepayment();
                return isSuccess;
            }
            catch (Exception ex)
            {
                // Clearing the table keeps a half-built order from reaching ProcessACS.
                Session["PayDetails"] = null;
                Logger.WriteLog("Method : InsertPrepayment --> Exception Details: " + ex);
                ShowError("Sorry, an error occurred while processing the operation");
                return false;
            }
        }

        public void ShowError(string msg)
        {
            Master masterObj = this.Page.Master as Master;
            if (masterObj != null)
                masterObj.MessageBoxControl.ShowError(msg);
        }


        /// <summary>
        /// O/P ex : 1641756413236
        /// </summary>
        /// <returns></returns>
        private string SetRandomNumber()
        {
            // Whole seconds since the Unix epoch by the local clock, followed by three random
            // digits; 1641756413.7 seconds plus a draw of 512 gives "1641756413512".
            DateTime baseDate = new DateTime(1970, 1, 1);
            DateTime currentDate = DateTime.Now;
            // TotalSeconds has a fractional part, which the next step cuts at the first ".".
            string epocDate = (currentDate - baseDate).TotalSeconds.ToString();

            if (epocDate.IndexOf(".") >= 0)
                epocDate = epocDate.Substring(0, epocDate.IndexOf("."));

            // Seeding from a Guid hash gives each call its own sequence, even for calls made in
            // quick succession.
            Random randomObj = new Random(Guid.NewGuid().GetHashCode());
            // Next(100, 999) excludes its upper bound, so the suffix runs from 100 to 998 and is
            // always three digits.
            string generatedRandomId = (epocDate + randomObj.Next(100, 999).ToString()).Trim();
            Logger.WriteLog("\nMethod : SetRandomNumber --> Generated order ID = " + generatedRandomId);

            return generatedRandomId;
        }

        /// <summary>
        /// Get IP Address
        /// </summary>
        /// <returns></returns>
        private string GetIPAddress()
        {
            // Returns the last IPv4 address listed for this machine's host name, or an empty
            // string when there is none or the lookup throws.
            string ip = string.Empty;
            try
            {

                System.Net.IPAddress[] host = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());

                foreach (System.Net.IPAddress _ip in host)
                {
                    if (_ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        ip = _ip.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Method : GetIPAddress --> Exception Details: " + ex);
            }

            return ip.Trim();
        }


        /// <summary>
        /// Add prepayment record
        /// </summary>
        /// <returns></returns>
        public bool AddPrepayment()
        {
            // Returns true only when PaymentGateway.AddPrePayment2 reports success. A false status
            // is turned into an exception, so the catch logs it, shows the error and returns
            // false.
            bool status = false;
            try
            {
                // A missing CURRENCY setting throws here and ends in the catch; the value is used
                // only for logging in this method.
                string currency = ConfigurationManager.AppSettings["CURRENCY"].ToString().Trim();

                if (Session["PayDetails"] != null)
                {
                    DataTable dt = (DataTable)Session["PayDetails"];
                    DTO_s.PrepaymentDTO2 prepaymentDTO = new DTO_s.PrepaymentDTO2();


                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Clears the refresh flag that ProcessACS sets to "NOTALLOWED" on errors,
                        // as a new order begins.
                        Session["PageRefresh"] = null;


                        prepaymentDTO.TRANSACTION_ID = dt.Rows[0]["transaction_uuid"].ToString();
                        prepaymentDTO.ORDER_ID = dt.Rows[0]["reference_number"].ToString();

                        prepaymentDTO.CUSTOMER_ID = dt.Rows[0]["CustomerID"].ToString();

                        // Amount holds the comma-free text written in InsertPrepayment, so
                        // "1250.50" becomes 1250.50m; text that is not a number throws and ends in
                        // the catch.
                        prepaymentDTO.AMOUNT = Convert.ToDecimal(dt.Rows[0]["Amount"].ToString());
                        prepaymentDTO.PREPAYMENT_DATE = DateTime.Now;
                        // PREPAYMENT_ID is sent as -1 and PAYMENT_RESULT as null. ProcessACS
                        // writes the gateway outcome later through UpdateProcessACSStatus, keyed
                        // by order and transaction id.
                        prepaymentDTO.PREPAYMENT_ID = -1;
                        prepaymentDTO.LAST_UPDATED_USER_ID = dt.Rows[0]["CustomerID"].ToString();
                        prepaymentDTO.LAST_UPDATED_DATE = DateTime.Now;
                        prepaymentDTO.IS_ACTIVE = 1;
                        prepaymentDTO.INVOICE_NO = dt.Rows[0]["InvoiceNo"].ToString();
                        prepaymentDTO.PAYMENT_RESULT = null;
                    }

                    Logger.WriteLog("\nMethod : AddPrepayment --> Begin inserting PrePayment details to the database");

                    status = PaymentGateway.AddPrePayment2(prepaymentDTO);

                    if (!status)
                    {
                        Logger.WriteLog("\nMethod : AddPrepayment -->  Prepayment Insert failed,Plese check exception_log for more details");
                        status = false;
                    }
                    else
                    {
                        Logger.WriteLog("\nMethod : AddPrepayment -->  Successfully inserted Prepayment details");
                        Logger.WriteLog("\nIIS SessionID :" + HttpContext.Current.Session.SessionID);
                        Logger.WriteLog("\nTransactionID :" + dt.Rows[0]["transaction_uuid"].ToString());
                        Logger.WriteLog("\nOrderID :" + dt.Rows[0]["reference_number"].ToString());
                        Logger.WriteLog("\namount :" + dt.Rows[0]["Amount"].ToString());
                        Logger.WriteLog("\ncurrency :" + currency);
                        status = true;
                    }

                }
                else
                {
                    // Without a session table no record is inserted; status stays false, which
                    // triggers the "Prepayment Error" exception below.
                    ShowError("Sorry, an error occurred while processing the operation");
                    status = false;
                    Logger.WriteLog("\nMethod : AddPrepayment -->  Error : Paydetails is null");
                }

                if (!status) throw new Exception("Prepayment Error");
                return status;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Method : AddPrepayment --> Exception Details: " + ex);
                ShowError("Sorry, an error occurred while processing the operation");
                return status;
            }
        }



        #endregion

    }
}
