/*
 * Runs the payer-authentication request for the order in Session["PayDetails"] and sends the
 * gateway's redirect HTML to the browser instead of the page's own markup. Render first builds the
 * order and transaction URL from the Merchant settings. It then gathers the request fields from
 * the session, the current request headers and the device.* fields of the earlier card form. These
 * go out as JSON with PUT through Connection. On a usable reply Render writes the HTML; otherwise,
 * or on any exception, it redirects to PaymentResponse.aspx.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;

namespace SolsaRa
{
    /// <summary>
    /// Step 2 of 3-D Secure: AUTHENTICATE_PAYER for the order and transaction of PayDetails; the
    /// gateway's redirect HTML takes the browser to the issuer, which returns it to ProcessACS.aspx.
    /// </summary>
    public class Check3DS2 : System.Web.UI.Page
    {
        /// <summary>
        /// This is read when the page object is built, before Render's try, so a missing CURRENCY
        /// setting throws on the null ToString there and the catch below never sees it.
        /// </summary>
        string Currency = ConfigurationManager.AppSettings["CURRENCY"].ToString().Trim();

        /// <summary>
        /// Render is overridden without calling base.Render, so the .aspx markup is never written
        /// and the response body is only what this method writes.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            Logger.WriteLog("-------------- (Step 2) Begins Authenticate Payer --------------");
            try
            {
                if (Session["PayDetails"] == null)
                {
                    Logger.WriteLog("\nMethod : Render (Check3DS2) --> Error : Session[PayDetails] = NULL");
                    throw new Exception("Custom error - Prepayment failed");
                }
                DataTable dt = (DataTable)Session["PayDetails"];
                Merchant merchant = new Merchant();

                StringBuilder strBuilder = new StringBuilder();
                if (!merchant.GatewayHost.StartsWith("http")) strBuilder.Append("https://");
                strBuilder.Append(merchant.GatewayHost);
                strBuilder.Append("/api/rest/version/");
                strBuilder.Append(merchant.Version);
                strBuilder.Append("/merchant/");
                strBuilder.Append(merchant.MerchantId);
                strBuilder.Append("/order/");
                // Rows[0] needs at least one row; these are the same reference_number and
                // transaction_uuid columns that PaymentResponseControl falls back to.
                strBuilder.Append(dt.Rows[0]["reference_number"].ToString());
                strBuilder.Append("/transaction/");
                strBuilder.Append(dt.Rows[0]["transaction_uuid"].ToString());
                merchant.GatewayUrl = strBuilder.ToString();
                Logger.WriteLog("\nmerchant.GatewayUrl = " + strBuilder.ToString());

                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("apiOperation", "AUTHENTICATE_PAYER");
                // A missing SessionId here, or a missing __formData__ in the loop below, throws a
                // NullReferenceException, which the catch turns into the error redirect.
                nvc.Add("session.id", Session["SessionId"].ToString());
                nvc.Add("order.amount", dt.Rows[0]["Amount"].ToString());
                nvc.Add("order.currency", Currency);
                // The address is resolved against this page's URL, so the browser comes back to
                // ProcessACS.aspx in the same folder, with the same scheme, host and port.
                nvc.Add("authentication.redirectResponseUrl", new Uri(Request.Url, "ProcessACS.aspx").ToString());
                nvc.Add("device.browser", Request.UserAgent ?? string.Empty);
                nvc.Add("device.ipAddress", SystemSettingsInfo.GetIpAddress(Request));
                nvc.Add("device.browserDetails.acceptHeaders", Request.Headers["Accept"] ?? string.Empty);
                // the browser's own details came with the card form's post to Check3DS
                NameValueCollection formData = (NameValueCollection)Session["__formData__"];
                foreach (string key in formData)
                {
                    // Only device.* keys are copied, so the card form's other fields stay out of
                    // the request.
                    if (key.StartsWith("device.")) nvc.Add(key, formData[key]);
                }

                string gatewayJsonRequest = Json.BuildJsonFromNVC(nvc);
                Connection conn = new Connection(merchant);
                string responsedData = conn.SendAuthenticationPayerTransaction(gatewayJsonRequest, HTTPMethods.PUT);
                Logger.WriteLog("\nMethod : Render (Check3DS2) ---> Request" + gatewayJsonRequest);

                NameValueCollection gatewayResp = Json.BuildNVCFromJson(responsedData);
                Logger.WriteLog("\nMethod : Render (Check3DS2) --> Response data:");
                foreach (string key in gatewayResp)
                {
                    // The redirect HTML is kept out of the log; every other value is URL-decoded
                    // for the log line only, and gatewayResp itself is unchanged.
                    if (key == "authentication.redirectHtml")
                        Logger.WriteLog("\n" + key + " = [Excluded from logging]");
                    else
                        Logger.WriteLog("\n" + key + " = " + HttpUtility.UrlDecode(gatewayResp[key]));
                }
                Logger.WriteLog("-------------- (Step 2) Ends Authenticate Payer --------------");

                // Both conditions must hold: a result other than ERROR that has no redirect HTML
                // still falls through to the failure redirect.
                if (gatewayResp["result"] != "ERROR" && gatewayResp["authentication.redirectHtml"] != null)
                {
                    writer.Write(gatewayResp["authentication.redirectHtml"]);
                    return;
                }
                Logger.WriteLog("\n --------------(Step 2)  Authenticate Payer fails  --------------");
                // Passing false lets Render return normally instead of aborting the thread, and
                // nothing else is written.
                Response.Redirect(@"~\Modules\AccountManagment\PaymentResponse.aspx", false);
            }
            catch (Exception ex)
            {
                // NOTALLOWED together with a SystemErrorMessage still lets PaymentResponseControl
                // bind once, because its OnInit binds while an error message is waiting; clearing
                // respValues sends it down the system-error branch.
                Session["PageRefresh"] = "NOTALLOWED";
                Logger.WriteLog("Method : Render (Check3DS2) --> Exception Details: " + ex);
                Session["SessionId"] = Session["3DSecureId"] = Session["respValues"] = null;
                Session["SystemErrorMessage"] = ex.Message;
                Response.Redirect(@"~\Modules\AccountManagment\PaymentResponse.aspx", false);
            }
        }
    }
}
