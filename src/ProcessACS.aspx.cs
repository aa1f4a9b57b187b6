/*
 * Sends the card PAY operation to the payment gateway for the order that the top-up step stored in
 * Session["PayDetails"], then records the gateway result and moves the outer window to
 * PaymentResponse.aspx. Page_Load reads the first row of that table and the gateway session id
 * from Session["SessionId"], builds a flat name/value request, converts it to JSON and PUTs it to
 * a URL built from Merchant settings. The parsed reply is kept in Session["respValues"] and passed
 * to UpdatePrePayment, which writes the status through PaymentGateway.UpdateProcessACSStatus.
 * Caught exceptions clear the gateway session entries and redirect to a result page.
 */
using SolsaRa;
using SolsaRa.DTO_s;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SolsaRa.ConsumeWebAPI;

namespace SolsaRa
{
    public partial class ProcessACS : System.Web.UI.Page
    {
        #region "Page events"
        /// <summary>
        /// Runs the payment only on the first GET, while a postback just logs. The user reaches the
        /// result page through a script that replaces the parent window's location, or through a
        /// server-side redirect when an exception is caught.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {


            try
            {
                if (!Page.IsPostBack)
                {
                    if (Session["PayDetails"] != null)
                    {
                        Logger.WriteLog("\nMethod : Page_Load (ProcessACS) --->Session[PayDetails] is not null");
                        Logger.WriteLog("-------------- (Step 3) Begins Authorize and Payment --------------");
                        if (Session["PayDetails"] != null)
                        {
                            Logger.WriteLog("\nMethod : Page_Load (ProcessACS) ---> Begins Pay api transaction ---------");
                            DataTable dt = (DataTable)Session["PayDetails"];

                            string response = null;

                            NameValueCollection formValues = new NameValueCollection();

                            // Session["SessionId"] must already hold the gateway session; if it is
                            // absent, ToString throws and the catch block below redirects to the
                            // response page.
                            formValues.Add("session.id", System.Web.HttpContext.Current.Session["SessionId"].ToString());
                            formValues.Add("apiOperation", "PAY");
                            formValues.Add("sourceOfFunds.type", "CARD");
                            // The amount is sent as stored, with commas already removed by
                            // TopUpConfirmation, so "1,250.50" arrives here as "1250.50".
                            formValues.Add("order.amount", dt.Rows[0]["Amount"].ToString());
                            formValues.Add("order.currency", ConfigurationManager.AppSettings["CURRENCY"].ToString().Trim());
                            formValues.Add("order.customerNote", dt.Rows[0]["Email"].ToString());
                            formValues.Add("order.customerReference", dt.Rows[0]["CustomerReference"].ToString());
                            formValues.Add("order.requestorName", dt.Rows[0]["RequestorName"].ToString());
                            formValues.Add("customer.email", dt.Rows[0]["Email"].ToString());

                            // Reuses the transaction_uuid that TopUpConfirmation created together
                            // with the order number, so this payment carries that same transaction
                            // id.
                            formValues.Add("authentication.transactionId", dt.Rows[0]["transaction_uuid"].ToString());

                            // The Guid in the body reference and the Guid in the URL's transaction
                            // segment come from two separate NewGuid calls, so the two values
                            // differ.
                            formValues.Add("transaction.reference", Guid.NewGuid().ToString());
                            formValues.Add("order.reference", dt.Rows[0]["reference_number"].ToString());
                            Merchant merchant = new Merchant();
                            StringBuilder builder = new StringBuilder();

                            // Adds an https scheme only when the configured host has none; a host
                            // starting with "http" or "https" is used unchanged.
                            if (!merchant.GatewayHost.StartsWith("http")) builder.Append("https://");

                            // The URL becomes host +
                            // "/api/rest/version/{Version}/merchant/{MerchantId}/order/{reference_number}/transaction/{new
                            // Guid}", so the order and the transaction are addressed by path.
                            builder.Append(merchant.GatewayHost);
                            builder.Append("/api/rest/version/");
                            builder.Append(merchant.Version);
                            builder.Append("/merchant/");
                            builder.Append(merchant.MerchantId);
                            builder.Append("/order/");
                            builder.Append(dt.Rows[0]["reference_number"].ToString());
                            builder.Append("/transaction/");
                            builder.Append(Guid.NewGuid().ToString());

                            merchant.GatewayUrl = builder.ToString();

                            // NameValueCollection.Remove does nothing for an absent key; the order
                            // and transaction identifiers travel in the URL path built above.
                            formValues.Remove("order.id");
                            formValues.Remove("transaction.id");

                            Logger.WriteLog("\nMethod : Page_Load (ProcessACS)-->  Logging form data:");
                            foreach (string key in formValues)
                            {
                                // Values are URL-decoded only for the log line; the collection
                                // itself is not changed.
                                Logger.WriteLog("\n" + key + " = " + HttpUtility.UrlDecode(formValues[key]));
                            }

                            Logger.WriteLog("\nmerchant.GatewayUrl = " + builder.ToString());
                            Logger.WriteLog("\nMethod : Page_Load (ProcessACS) ---> Send Transaction");
                            String requestJSON = Json.BuildJsonFromNVC(formValues);       // builds a JSON string  from name value collection to send to gateway
                            Connection connection = new Connection(merchant);

                            // The reply string is parsed below into dotted keys such as "result"
                            // and "response.gatewayCode", which UpdatePrePayment reads.
                            response = connection.SendTransaction(requestJSON, HTTPMethods.PUT);     // make a put request to the gateway

                            Logger.WriteLog("\nMethod : Page_Load (ProcessACS) ---> Process Transaction Response");

                            NameValueCollection respValues = Json.BuildNVCFromJson(response);           // gets a name value collection from the response JSON string
                            Logger.WriteLog("\nMethod : Page_Load (ProcessACS)-->  Logging response values:");
                            foreach (string key in respValues)
                            {
                                Logger.WriteLog("\n" + key + " = " + HttpUtility.UrlDecode(respValues[key]));
                            }

                            // Stored before UpdatePrePayment runs; that method may add an
                            // "InternalError" key to this same collection object, and the session
                            // entry then holds that key as well.
                            Session["respValues"] = respValues;
                            Session["PAY"] = "PAY";

                            // result is null when the reply has no such key; only the exact text
                            // "ERROR" takes the branch below.
                            string result = respValues["result"];
                            Logger.WriteLog("\nMethod : Page_Load (ProcessACS) ---> Ends Pay api transaction ---------");

                            // The database update is attempted whatever the gateway result is, so
                            // declined or failed payments are recorded too.
                            if (UpdatePrePayment(respValues))
                            {
                                if (result != null && result.Equals("ERROR"))
                                {
                                    Logger.WriteLog("\nMethod : Page_Load (ProcessACS) ERROR from gateway");
                                    Logger.WriteLog("\nMethod : Page_Load (ProcessACS)--> Redirecting to Payment response page...");
                                    Logger.WriteLog("-------------- (Step 3) ends Authorize and DoPayment --------------");
                                    // window.parent is used so that, when this page is shown
                                    // inside a frame, the whole outer page moves to
                                    // PaymentResponse.aspx after 100 ms.
                                    Response.Write("<script type = 'text/javascript'>setTimeout(function(){ window.parent.location.href = 'PaymentResponse.aspx'; }, 100);</script>");
                                }
                            }
                            else
                            {
                                // A failed update has already issued a non-ending redirect inside
                                // UpdatePrePayment; execution still continues to the script below.
                                Logger.WriteLog("\nMethod : Page_Load (ProcessACS) UpdatePrePayment fails");
                            }
                            Logger.WriteLog("-------------- (Step 3) ends Authorize and DoPayment --------------");
                            Logger.WriteLog("\n Page_Load (ProcessACS) --> Redirecting to Payment response page...");
                            // Written on every path that got a reply from the gateway, whether the
                            // database update succeeded or not.
                            Response.Write("<script type = 'text/javascript'>setTimeout(function(){ window.parent.location.href = 'PaymentResponse.aspx'; }, 100);</script>");
                        }
                        else

                            Logger.WriteLog("\nMethod : Page_Load (ProcessACS) --> Error : Session[PayDetails] = NULL");
                    }
                    else
                    {
                        Logger.WriteLog("\nMethod : Page_Load (ProcessACS) --> Error : Session[PayDetails] = NULL");

                    }


                }
                else
                    Logger.WriteLog("\nMethod : Page_Load ---> Process ACS Page Postback");
            }
            catch (Exception ex)
            {
                // Response.Redirect with its default endResponse aborts the request thread, for
                // example the redirect in UpdatePrePayment's catch; this message check keeps that
                // abort from being handled as a failure.
                if (ex.Message != "Thread was being aborted.")
                {
                    // Sets the refresh flag that AddPrepayment in TopUpConfirmation clears to null
                    // when it starts a new prepayment.
                    Session["PageRefresh"] = "NOTALLOWED";
                    Logger.WriteLog("Method : Page_Load --> Exception Details: " + ex);
                    ShowError("Sorry, an error occurred while processing the operation", -1);
                    // The chained assignment clears the gateway session id, the 3-D Secure id and
                    // any parsed reply in one statement, so later requests in this session find
                    // none of them.
                    Session["SessionId"] = Session["3DSecureId"] = Session["respValues"] = null;
                    Session["SystemErrorMessage"] = ex.Message;
                    HttpContext.Current.Response.Redirect("~\\Modules\\AccountManagment\\PaymentResponse.aspx");
                }
            }
        }
        #endregion

        #region "user interfaces: notifications and alerts"
        /// <summary>
        /// Shows the message through the master page's message box when the page uses that master
        /// type; the -1 timeOut from the error handlers is passed on unchanged. Only on a postback
        /// does it also register the scroll-to-top script.
        /// </summary>
        public void ShowError(string msg, int timeOut = 0)
        {
            Master masterObj = this.Page.Master as Master;
            if (masterObj != null)
                masterObj.MessageBoxControl.ShowError(msg, timeOut);

            if (IsPostBack)
            {
                ScrollPageUp();
            }
        }
        public void ScrollPageUp()
        {
            // A new Guid as the script key keeps each registration distinct, so repeated calls in
            // one request each emit ScrollUp().
            ScriptManager.RegisterStartupScript(this, this.GetType(), Guid.NewGuid().ToString(), "ScrollUp();", true);
        }
        #endregion

        #region "transaction"
        /// <summary>
        /// Record the transaction result in the database
        /// </summary>
        /// <param name="respValues">name value collection from the JSON get from the model </param>
        /// <returns>true if record insertion has been successful, false otherwise</returns>
        private bool UpdatePrePayment(NameValueCollection respValues)
        {
            // Returns the result of PaymentGateway.UpdateProcessACSStatus. The catch path never
            // returns to Page_Load, because its redirect ends the response.
            bool status = false;
            try
            {
                Logger.WriteLog("-------------- (Step 3) Begins Update Prepayment authorize and Payment results --------------");
                DataTable dt = (DataTable)Session["PayDetails"];

                DTO_s.PrepaymentStatusDTO2 payment = new DTO_s.PrepaymentStatusDTO2();
                // The status fields come from the parsed gateway reply, while OrderID and
                // TransactionID come from PayDetails, so the record is matched by the ids that
                // TopUpConfirmation created.
                payment.GatewayCode = respValues["response.gatewayCode"];

                payment.OrderID = dt.Rows[0]["reference_number"].ToString();
                payment.TransactionID = dt.Rows[0]["transaction_uuid"].ToString();
                payment.SummaryStatus = respValues["order.authenticationStatus"];
                // Empty strings become null for these three fields; a successful reply with no
                // error.cause key stores ErrorCause as null.
                payment.ErrorResult = respValues["result"] != null && respValues["result"] != "" ? respValues["result"].ToString() : null;
                payment.ErrorCause = respValues["error.cause"] != null && respValues["error.cause"] != "" ? respValues["error.cause"].ToString() : null;
                payment.ErrorExplanation = respValues["error.explanation"] != null && respValues["error.explanation"] != "" ? respValues["error.explanation"].ToString() : null;

                bool isSuccess = PaymentGateway.UpdateProcessACSStatus(payment);

                if (!isSuccess)
                {
                    Logger.WriteLog("\nMethod : Page_Load -->  Update 3DS Authentication Results failed");

                    // Adds a marker to the caller's collection, which is the object already stored
                    // in Session["respValues"].
                    respValues.Add("InternalError", "Error");
                    Logger.WriteLog("\nMethod : Page_Load --> Redirecting to Payment response page...");

                    // endResponse false lets the method return false instead of aborting, so
                    // Page_Load still logs the failure and writes its own redirect script.
                    HttpContext.Current.Response.Redirect("~\\Modules\\AccountManagment\\PaymentResponse.aspx", false);

                }
                status = isSuccess;
                Logger.WriteLog("-------------- (Step 3)Ends Update Prepayment authorize and Payment results --------------");
            }
            catch (Exception ex)
            {
                // Any exception here, including a missing PayDetails table, clears the gateway
                // entries and sends the user to PaymentConfirmation.aspx rather than
                // PaymentResponse.aspx.
                Session["PageRefresh"] = "NOTALLOWED";
                Logger.WriteLog("Method : DoPayment --> Exception Details: " + ex);
                ShowError("Sorry, an error occurred while processing the operation", -1);
                Session["SessionId"] = Session["3DSecureId"] = Session["respValues"] = null;
                HttpContext.Current.Response.Redirect("~\\Modules\\AccountManagment\\PaymentConfirmation.aspx");
            }

            return status;
        }
        #endregion

    }
}
