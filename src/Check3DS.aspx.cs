/*
 * Starts 3-D Secure payer authentication for a payment whose details are already in session. On a
 * non-postback request, Render takes the PayDetails row and the posted gateway session id and
 * sends an INITIATE_AUTHENTICATION PUT to the gateway's REST API. When the gateway recommends
 * PROCEED, it writes the gateway's redirect HTML plus a timed hop to Check3DS2.aspx straight into
 * the response. Render never calls the base Render, so only HTML written here reaches the browser.
 * Postbacks clear the 3DS session keys, set PageRefresh to NOTALLOWED and redirect away. Failures
 * redirect to PaymentResponse.aspx with the error text in SystemErrorMessage.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SolsaRa;
using System.Collections.Specialized;

namespace SolsaRa
{
    public partial class Check3DS : System.Web.UI.Page
    {
        /// <summary>
        /// Read each time a page instance is created; a missing CURRENCY setting makes ToString
        /// throw during construction.
        /// </summary>
        string Currency = ConfigurationManager.AppSettings["CURRENCY"].ToString().Trim();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (this.Page.IsPostBack)
            {
                var ctx = System.Web.HttpContext.Current;
                Session["PageRefresh"] = "NOTALLOWED";
                // Chained assignment sets all three session entries to null.
                Session["SessionId"] = Session["3DSecureId"] = Session["respValues"] = null;
                ctx.Response.Redirect(@"~\Modules\AccountManagment\PaymentConfirmation.aspx");
            }
        }

        /// <summary>
        /// All first-request work runs here, during rendering, so the writer can be used to emit
        /// the gateway HTML in place of the page markup.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            Logger.WriteLog("-------------- Begins 3DS Enrollment Check --------------");
            try
            {
                Logger.WriteLog("\nMethod : Render ---> URL Referrer = " + (Request.UrlReferrer?.ToString()));
            }
            catch (Exception ex)
            {
                Logger.WriteLog("\nMethod : Render ---> Error when getting URL Referrer" + ex.ToString());
            }
            if (this.Page.IsPostBack == false)
            {
                try
                {
                    if (Session["PayDetails"] != null)
                    {
                        Logger.WriteLog("\nMethod : Render ---> Build 3DS Check Request");
                        var ctx = System.Web.HttpContext.Current;
                        string ipAddress = SystemSettingsInfo.GetIpAddress(Request);
                        Logger.WriteLog("\nMethod : Render --->ipAddress-->" + ipAddress);
                        if (ipAddress.Length <= 7)
                        {
                            Logger.WriteLog("\nMethod : Render --->ipAddress length is less than 7 get from DNS");
                            ipAddress = SystemSettingsInfo.GetIpAddress();
                            Logger.WriteLog("\nMethod : Render --->ipAddress -->" + ipAddress);
                        }
                        NameValueCollection formData = new NameValueCollection();
                        // Every posted field is copied into a collection stored in session under
                        // __formData__, so the values outlive this request.
                        foreach (string key in Request.Form)
                        {
                            formData.Add(key, Request.Form[key]);
                        }
                        Session["__formData__"] = formData;

                        // Requires a DataTable with at least one row holding reference_number,
                        // transaction_uuid and Amount; an empty table or missing column throws and
                        // lands in the catch below.
                        DataTable dt = (DataTable)Session["PayDetails"];
                        // If the post had no session.id field, the stored value is null and
                        // ToString in the initializer throws, again reaching the catch.
                        System.Web.HttpContext.Current.Session["SessionId"] = formData["session.id"];
                        var initiateAuthnRequest = new InitiateAuthenticationRequest
                        {
                            SessionId = System.Web.HttpContext.Current.Session["SessionId"].ToString(),
                            AuthenticationChannel = "PAYER_BROWSER",
                            OrderCurrency = Currency,
                            OrderId = dt.Rows[0]["reference_number"].ToString(),
                            TransactionId = dt.Rows[0]["transaction_uuid"].ToString(),
                            Amount = dt.Rows[0]["Amount"].ToString()
                        };
                        Logger.WriteLog("\n --------------(Step 1) Begins InitiateAuthentication  --------------");

                        bool success = InitiateAuthentication(initiateAuthnRequest, writer);
                        Logger.WriteLog("\n --------------(Step 1) Ends InitiateAuthentication  --------------");
                        // On success the method returns at once, leaving the writer output as the
                        // entire response body.
                        if (success)
                        {
                            return;
                        }
                        Logger.WriteLog("\n --------------(Step 1)  InitiateAuthentication fails  --------------");
                        // endResponse false avoids a ThreadAbortException; Render then ends having
                        // written nothing.
                        ctx.Response.Redirect(@"~\Modules\AccountManagment\PaymentResponse.aspx", false);
                    }
                    else
                    {
                        Logger.WriteLog("\nMethod : Render (Check3DS) --> Error : Session[PayDetails] = NULL");
                        // This message becomes SystemErrorMessage in the catch.
                        throw new Exception("Custom error - Prepayment failed");
                    }
                }
                catch (Exception ex)
                {
                    // Response.Redirect with the default endResponse ends the request by throwing
                    // ThreadAbortException with this message, including the redirect from
                    // InitiateAuthentication's catch, and the filter keeps such redirects from
                    // being handled as errors.
                    if (ex.Message != "Thread was being aborted.")
                    {
                        Session["PageRefresh"] = "NOTALLOWED";
                        Logger.WriteLog("Method : Render --> Exception Details: " + ex);
                        ShowError("Sorry, an error occurred while processing the operation", -1);
                        Session["SessionId"] = Session["3DSecureId"] = Session["respValues"] = null;
                        Session["SystemErrorMessage"] = ex.Message;
                        System.Web.HttpContext.Current.Response.Redirect(@"~\Modules\AccountManagment\PaymentResponse.aspx");
                    }
                }
            }
            else
            {
                Logger.WriteLog("\nMethod : Render ---> Check 3DS Page Postback");
                HttpContext ctx = System.Web.HttpContext.Current;
                Session["PageRefresh"] = "NOTALLOWED";
                Session["SessionId"] = Session["3DSecureId"] = Session["respValues"] = null;
                ctx.Response.Redirect(@"~\Modules\IndividualAccount.aspx");
            }
        }
        /// <summary>
        /// Returns true only when the gateway recommends PROCEED and the redirect HTML has been
        /// written to writer.
        /// </summary>
        private bool InitiateAuthentication(InitiateAuthenticationRequest request, HtmlTextWriter writer)
        {
            bool success = false;
            try
            {
                Logger.WriteLog("\n---------Method : InitiateAuthentication ---> Begins");
                Merchant merchant = new Merchant();

                StringBuilder strBuilder = new StringBuilder();
                // A host that already starts with http, including https, is used as is. For
                // OrderId R7 and TransactionId T9 the path ends in /order/R7/transaction/T9.
                if (!merchant.GatewayHost.StartsWith("http")) strBuilder.Append("https://");
                strBuilder.Append(merchant.GatewayHost);
                strBuilder.Append("/api/rest/version/");
                strBuilder.Append(merchant.Version);
                strBuilder.Append("/merchant/");
                strBuilder.Append(merchant.MerchantId);
                strBuilder.Append("/order/");
                strBuilder.Append(request.OrderId);
                strBuilder.Append("/transaction/");
                strBuilder.Append(request.TransactionId);
                merchant.GatewayUrl = strBuilder.ToString();
                Logger.WriteLog("\nmerchant.GatewayUrl = " + strBuilder.ToString());

                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("session.id", request.SessionId);
                nvc.Add("order.currency", Currency);
                // Only 3-D Secure version 2 is offered to the gateway.
                nvc.Add("authentication.acceptVersions", "3DS2");
                nvc.Add("authentication.channel", request.AuthenticationChannel);
                nvc.Add("apiOperation", request.APIOperation);
                nvc.Add("sourceOfFunds.type", "CARD");

                string gatewayJsonRequest = Json.BuildJsonFromNVC(nvc);
                Connection conn = new Connection(merchant);
                // The JSON built from the collection is sent with PUT to the transaction URL
                // assembled above.
                string responsedData = conn.SendTransaction(gatewayJsonRequest, HTTPMethods.PUT);
                Logger.WriteLog("\nMethod : InitiateAuthentication ---> Request" + gatewayJsonRequest);

                NameValueCollection gatewayResp = Json.BuildNVCFromJson(responsedData);
                Logger.WriteLog("\nMethod : InitiateAuthentication --> Response data:");
                foreach (string key in gatewayResp)
                {
                    // These two keys carry authentication HTML and payer response data, which are
                    // left out of the log; other values are URL-decoded before logging.
                    if (key == "3DSecure.authenticationRedirect.simple.htmlBodyContent" || key == "3DSecure.paRes")
                        Logger.WriteLog("\n" + key + " = [Excluded from logging]");
                    else
                        Logger.WriteLog("\n" + key + " = " + HttpUtility.UrlDecode(gatewayResp[key]));
                }
                if (gatewayResp != null && gatewayResp["response.gatewayRecommendation"] != null)
                {

                    //check response for PROCEED , if so then proceed to authenticate payer
                    //if not then we don't proceed
                    if (gatewayResp["response.gatewayRecommendation"].ToString().ToUpper().Trim() == "PROCEED")
                    {
                        Logger.WriteLog("\nMethod : proceed to authenticate the payer");
                        // The gateway's redirectHtml is placed in a hidden div, and a script moves
                        // the browser to Check3DS2.aspx after 5000 ms, i.e. five seconds.
                        writer.Write("<div style='display: none' >" + gatewayResp["authentication.redirectHtml"] + "</div><br /><br /><br /><br /><br /> <div style='text-align:center;font-size:large;'><h1> Please wait... </h1> </div><script type = 'text/javascript'>setTimeout(function(){ window.location.href = 'Check3DS2.aspx'; }, 5000);</script>");
                        success = true;
                    }
                }

                Logger.WriteLog("\nMethod : InitiateAuthentication ---> Ends");

                return success;
            }
            catch (Exception ex)
            {
                Session["PageRefresh"] = "NOTALLOWED";
                Logger.WriteLog("Method : InitiateAuthentication --> Exception Details: " + ex);
                ShowError("Sorry, an error occurred while processing the operation", -1);
                Session["SessionId"] = Session["3DSecureId"] = Session["respValues"] = null;
                Session["SystemErrorMessage"] = ex.Message;
                // This redirect throws ThreadAbortException, which propagates to Render's catch
                // and is passed over there by its message check.
                System.Web.HttpContext.Current.Response.Redirect(@"~\Modules\AccountManagment\PaymentResponse.aspx");
                return false;
            }
        }
        /// <summary>
        /// The page derives from Page, not BaseControl, so it carries its own copy of the master
        /// message-box helper.
        /// </summary>
        public void ShowError(string msg, int timeOut = 0)
        {
            var m = this.Page.Master as Master;
            if (m != null) m.MessageBoxControl.ShowError(msg, timeOut);
            if (IsPostBack)
            {
                ScrollPageUp();
            }
        }
        public void ScrollPageUp()
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), Guid.NewGuid().ToString(), "ScrollUp();", true);
        }
        protected void btnContinuew_Click(object sender, EventArgs e)
        {
            // endResponse false lets the current request finish instead of aborting the thread.
            HttpContext.Current.Response.Redirect(@"~\Modules\AccountManagment\Check3DS2.aspx", false);
        }
    }
}
