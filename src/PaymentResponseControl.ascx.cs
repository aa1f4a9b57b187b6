/*
 * Shows the result of a card payment and records it. On a first load OnInit calls BindResponse,
 * which reads the gateway response from Session["respValues"]. SUCCESS is recorded through
 * InserTransactionDetails and gets a receipt table from SetPrint; any other result is logged,
 * recorded and explained by BuildUserErrorMessage. With no response it shows the
 * SystemErrorMessage left by an earlier step. InserTransactionDetails fills payLogDTO and
 * cardValid for SetPrint, so it runs first. Afterwards PageRefresh is NOTALLOWED and the payment
 * keys are cleared, so a refresh records nothing again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ServiceModel;
using System.Web.SessionState;
using System.Web.Security;
using SolsaRa.DTO_s;
using DUC.Utilities.CryptoEngine;

namespace SolsaRa
{
    public class PaymentResponseControl : BaseControl
    {
        /// <summary>
        /// These are declared for the markup; pnlReceiptCard is made visible only after a
        /// successful payment that was also recorded.
        /// </summary>
        protected Panel pnlReceipt;
        protected UpdatePanel UpdatePanel1;
        protected Panel pnlReceiptCard;
        protected PaymentReceiptControl PaymentReceiptControl;

        /// <summary>
        /// Filled by InserTransactionDetails during BindResponse and read by SetPrint; each request
        /// gets a new control instance, so nothing carries over between loads.
        /// </summary>
        private PaymentLogDTO2 payLogDTO = new PaymentLogDTO2();
        /// <summary>
        /// Card expiry as month-hyphen-year text for the receipt, set in InserTransactionDetails;
        /// when both parts are missing it is a lone hyphen.
        /// </summary>
        private string cardValid = string.Empty;

        /// <summary>
        /// The condition lets a first load bind when PageRefresh is unset, or when it is NOTALLOWED
        /// but a SystemErrorMessage is still waiting, as after Check3DS2's catch; once BindResponse
        /// has set NOTALLOWED and cleared the message, a refresh binds nothing.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Logger.WriteLog("\n\n -------------- Begins Payment Response Processing --------------");

            // an error caught on the way here blocks a refresh, yet its message is still to be shown
            if (!IsPostBack && (Session["PageRefresh"] == null || Session["SystemErrorMessage"] != null))
            {
                BindResponse();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack && Session["PageRefresh"] == null)
                {
                    Logger.WriteLog("\nMethod : PaymentResponse:Page_Load -->  Session[PageRefresh] is null");
                }
            }
            catch (Exception)
            {
            }
        }

        #region Method
        /// <summary>
        /// This method to bind the response to the Form
        /// </summary>
        private void BindResponse()
        {
            // There are three outcomes: a SUCCESS response, any other response, or no response at
            // all; each ends by blocking refresh and clearing the payment session keys.
            try
            {
                Logger.WriteLog("\nMethod : BindResponse");

                // respValues holds the gateway response as a NameValueCollection; Check3DS2 clears
                // it when it fails, which leads to the else branch below.
                if (Session["respValues"] != null)
                {
                    NameValueCollection objResponse = (NameValueCollection)Session["respValues"];
                    // The result is upper-cased so that success in any letter case counts; a
                    // missing result key leaves null, which takes the failure branch.
                    string response = objResponse["result"] != null ? objResponse["result"].ToString().ToUpper() : null;
                    if (response != null)
                        Logger.WriteLog("\nMethod : BindResponse -->result = " + response);
                    else
                        Logger.WriteLog("\nMethod : BindResponse -->result = null");

                    // Clears the receipt values of any earlier payment before this one sets them.
                    Session["PaidAmt"] = Session["ReferenceNo"] = Session["Receipt"] = null;

                    if (response != null && response.Equals("SUCCESS"))
                    {
                        // The payment is recorded first because SetPrint relies on payLogDTO being
                        // filled here.
                        bool resp = InserTransactionDetails(objResponse);
                        if (resp)
                        {
                            Session["__HasToppedUp__"] = 1;
                            SetPrint();
                            ShowSuccess("Thank you, your payment was successful", 2000);

                            // The receipt panel is shown only when the payment was both successful
                            // at the gateway and recorded.
                            pnlReceiptCard.Visible = true;
                        }
                        else
                        {
                            // Reached when recording threw, or when AddPayment2 or the CRM update
                            // made the result false, while the gateway result was still SUCCESS.
                            Logger.WriteLog("\nMethod : BindResponse -->  Payment insert to DB failed for SUCCESS payment");
                            // Payment is successful at the gateway, but internal processing failed
                            ShowWarning("Your payment was captured successfully, and will be credited to your Wallet balance within the coming 24 hours", -1);
                        }
                    }
                    else
                    {
                        // ---- Log the fields the gateway returns on a payment failure ----
                        LogPaymentFailureDetails(objResponse);

                        // Failed payments are recorded too; a false result is only logged and does
                        // not change the message the user sees.
                        bool resp = InserTransactionDetails(objResponse);
                        if (!resp)
                        {
                            Logger.WriteLog("\nMethod : BindResponse -->  Payment insert to DB failed for unsuccessful payment");
                        }
                        // This runs after InserTransactionDetails, so it replaces any
                        // transaction.amount stored there.
                        Session["PaidAmt"] = "0";

                        string friendlyError = BuildUserErrorMessage(objResponse);
                        Logger.WriteLog("\nMethod : BindResponse --> User message: " + friendlyError);
                        ShowError(friendlyError, -1);
                    }

                    Logger.WriteLog("\nxxxxxxxxxxxxxx Ends Payment Response Processing xxxxxxxxxxxxxx");
                }
                else
                {
                    Logger.WriteLog("\nxxxxxxxxxxxxxx Ends Payment Response Processing - Session[respValues] is null xxxxxxxxxxxxxx");

                    // Payment never reached the gateway - check for a captured system/validation error
                    string systemError = Session["SystemErrorMessage"] as string;

                    // ---- Log the session error for developer debugging ----
                    Logger.WriteLog("\n========== Pre-Payment / System Error ==========");
                    Logger.WriteLog("SystemErrorMessage: " + (systemError ?? "(none)"));
                    Logger.WriteLog("================================================");

                    // A stored message gets a fixed sentence in front of it; without one the
                    // generic text is shown.
                    if (!string.IsNullOrEmpty(systemError))
                        ShowError("The payment could not be completed. " + systemError, -1);
                    else
                        ShowError("The payment could not be completed due to a system error. Please try again later or contact customer care.", -1);

                    // Clear the session error so it does not persist
                    Session["SystemErrorMessage"] = null;
                }

                // Set on every path, the catch included; with respValues cleared and OnInit no
                // longer binding, a refresh cannot record the same response a second time.
                Session["PageRefresh"] = "NOTALLOWED";
                // ClearSessions leaves PayDetails, Receipt and PaidAmt in place, so the receipt
                // data is still available after this point.
                ClearSessions();
            }
            catch (Exception ex)
            {
                // An exception anywhere above still blocks refresh and clears the payment keys,
                // and the user gets a generic message.
                Session["PageRefresh"] = "NOTALLOWED";
                Logger.WriteLog("Method : BindResponse --> Exception Details: " + ex);
                ShowError("Sorry, an error occurred while processing the operation", -1);
                ClearSessions();
            }
        }

        /// <summary>
        /// Logs the gateway response fields when a payment fails — for developer debugging.
        /// </summary>
        private void LogPaymentFailureDetails(NameValueCollection r)
        {
            // Writes a fixed list of gateway fields, each as its value or (null), then every fired
            // risk rule key; a null collection writes nothing, and an exception while logging is
            // itself logged.
            try
            {
                if (r == null) return;
                Logger.WriteLog("\n========== Payment Failure Details ==========");
                Logger.WriteLog("result                       : " + (r["result"] ?? "(null)"));
                Logger.WriteLog("response.gatewayCode         : " + (r["response.gatewayCode"] ?? "(null)"));
                Logger.WriteLog("response.gatewayRecommendation: " + (r["response.gatewayRecommendation"] ?? "(null)"));
                Logger.WriteLog("response.acquirerCode        : " + (r["response.acquirerCode"] ?? "(null)"));
                Logger.WriteLog("response.acquirerMessage     : " + (r["response.acquirerMessage"] ?? "(null)"));
                Logger.WriteLog("error.cause                  : " + (r["error.cause"] ?? "(null)"));
                Logger.WriteLog("error.explanation            : " + (r["error.explanation"] ?? "(null)"));
                Logger.WriteLog("error.field                  : " + (r["error.field"] ?? "(null)"));
                Logger.WriteLog("error.validationType         : " + (r["error.validationType"] ?? "(null)"));
                Logger.WriteLog("risk.response.gatewayCode    : " + (r["risk.response.gatewayCode"] ?? "(null)"));
                Logger.WriteLog("risk.response.review.decision: " + (r["risk.response.review.decision"] ?? "(null)"));
                Logger.WriteLog("risk.response.totalScore     : " + (r["risk.response.totalScore"] ?? "(null)"));
                // Log any fired risk rules
                foreach (string key in r.Keys)
                {
                    // Every key under the risk.response.rules. prefix is written, whatever rule
                    // names follow it.
                    if (key != null && key.StartsWith("risk.response.rules."))
                        Logger.WriteLog("  " + key + " = " + r[key]);
                }
                Logger.WriteLog("order.id                     : " + (r["order.id"] ?? "(null)"));
                Logger.WriteLog("order.status                 : " + (r["order.status"] ?? "(null)"));
                Logger.WriteLog("order.amount                 : " + (r["order.amount"] ?? "(null)"));
                Logger.WriteLog("order.currency               : " + (r["order.currency"] ?? "(null)"));
                Logger.WriteLog("transaction.id               : " + (r["transaction.id"] ?? "(null)"));
                Logger.WriteLog("transaction.type             : " + (r["transaction.type"] ?? "(null)"));
                Logger.WriteLog("sourceOfFunds.provided.card.number: " + (r["sourceOfFunds.provided.card.number"] ?? "(null)"));
                Logger.WriteLog("sourceOfFunds.provided.card.brand : " + (r["sourceOfFunds.provided.card.brand"] ?? "(null)"));
                Logger.WriteLog("==============================================");
            }
            catch (Exception ex)
            {
                Logger.WriteLog("LogPaymentFailureDetails failed: " + ex);
            }
        }

        /// <summary>
        /// Builds a friendly, user-facing failure message from the gateway response without jargon.
        /// </summary>
        private string BuildUserErrorMessage(NameValueCollection r)
        {
            // A null response still yields a message, with neither detail nor reference.
            if (r == null)
                return "The payment could not be completed. Please try again or contact customer care.";

            string gatewayCode = r["response.gatewayCode"];
            string riskGatewayCode = r["risk.response.gatewayCode"];
            string riskDecision = r["risk.response.review.decision"];

            // Friendly condition text
            string main;
            // The first match picks the main sentence: a RISK_REJECTED risk code, then a gateway
            // code of BLOCKED, DECLINED, AUTHENTICATION_FAILED, EXPIRED_CARD or
            // INSUFFICIENT_FUNDS, then an InternalError key, else a generic sentence; all
            // comparisons ignore case.
            if (!string.IsNullOrEmpty(riskGatewayCode) && riskGatewayCode.Equals("RISK_REJECTED", StringComparison.OrdinalIgnoreCase))
                main = "Your payment was blocked by the bank's risk system.";
            else if (!string.IsNullOrEmpty(gatewayCode) && gatewayCode.Equals("BLOCKED", StringComparison.OrdinalIgnoreCase))
                main = "Your payment was blocked.";
            else if (!string.IsNullOrEmpty(gatewayCode) && gatewayCode.Equals("DECLINED", StringComparison.OrdinalIgnoreCase))
                main = "Your payment was declined by the issuing bank.";
            else if (!string.IsNullOrEmpty(gatewayCode) && gatewayCode.Equals("AUTHENTICATION_FAILED", StringComparison.OrdinalIgnoreCase))
                main = "3D Secure authentication failed.";
            else if (!string.IsNullOrEmpty(gatewayCode) && gatewayCode.Equals("EXPIRED_CARD", StringComparison.OrdinalIgnoreCase))
                main = "The card has expired.";
            else if (!string.IsNullOrEmpty(gatewayCode) && gatewayCode.Equals("INSUFFICIENT_FUNDS", StringComparison.OrdinalIgnoreCase))
                main = "Insufficient funds on the card.";
            else if (r["InternalError"] != null)
                main = "An internal error occurred while processing your payment.";
            else
                main = "The payment could not be completed.";

            // Detail: the specific reason from the gateway where available (no error codes)
            string detail = null;

            // Collect only the risk rules whose outcome was REJECT or is missing (the actual blockers),
            // otherwise every rule's description is appended and the message becomes very long.
            List<string> rejectedRules = new List<string>();
            // For a key risk.response.rules.r1.description, the outcome is read from
            // risk.response.rules.r1.outcome. If r1 rejects with description Velocity and r2
            // accepts, only Velocity is kept, and detail becomes Reason: Velocity.
            foreach (string key in r.Keys)
            {
                if (key == null) continue;
                if (key.StartsWith("risk.response.rules.") && key.EndsWith(".description"))
                {
                    // Removing the .description suffix gives the rule's base key, under which its
                    // outcome sits.
                    string baseKey = key.Substring(0, key.Length - ".description".Length);
                    string outcome = r[baseKey + ".outcome"];
                    if (string.IsNullOrEmpty(outcome) || outcome.Equals("REJECT", StringComparison.OrdinalIgnoreCase))
                    {
                        string desc = r[key];
                        if (!string.IsNullOrEmpty(desc)) rejectedRules.Add(desc);
                    }
                }
            }
            // Detail comes from the first source present: rejected rule descriptions,
            // error.explanation, response.acquirerMessage, the gateway code, then error.cause;
            // with none of them the message is the main sentence alone.
            if (rejectedRules.Count > 0)
                detail = "Reason: " + string.Join("; ", rejectedRules);
            else if (!string.IsNullOrEmpty(r["error.explanation"])) detail = r["error.explanation"];
            else if (!string.IsNullOrEmpty(r["response.acquirerMessage"])) detail = r["response.acquirerMessage"];
            else if (!string.IsNullOrEmpty(gatewayCode)) detail = "Gateway code: " + gatewayCode;
            else if (!string.IsNullOrEmpty(r["error.cause"])) detail = "Cause: " + r["error.cause"];

            // For gatewayCode DECLINED, with no rules, explanation or acquirer message and an
            // order.id of A1, the result is: Your payment was declined by the issuing bank.
            // Gateway code: DECLINED. (Reference: A1)
            StringBuilder msg = new StringBuilder(main);
            if (!string.IsNullOrEmpty(detail)) msg.Append(" ").Append(detail).Append(".");

            // Transaction reference (customer-friendly, not an error code)
            string reference = r["order.id"];
            // Without an order.id in the response, the reference falls back to reference_number in
            // PayDetails; an empty table or a missing column is caught and leaves no reference.
            if (string.IsNullOrEmpty(reference) && Session["PayDetails"] != null)
            {
                try
                {
                    DataTable dt = (DataTable)Session["PayDetails"];
                    if (dt.Rows.Count > 0)
                        reference = dt.Rows[0]["reference_number"].ToString();
                }
                catch { }
            }
            if (!string.IsNullOrEmpty(reference))
                msg.Append(" (Reference: ").Append(reference).Append(")");

            return msg.ToString();
        }

        /// <summary>
        /// This method to clear all the sessions related to the Payment
        /// </summary>
        private void ClearSessions()
        {
            // Clears only the gateway-session, response and payment-mode keys; PayDetails,
            // Receipt, PaidAmt and SystemErrorMessage are not touched here.
            Session["SessionId"] = Session["3DSecureId"] = Session["respValues"] = Session["PAY"] = Session["Tokenization"] = null;
        }


        /// <summary>
        /// Returns true without posting anything when Session["PAY"] is null. Otherwise it maps the
        /// response into payLogDTO: a missing or empty key gives null for text fields, 0 for
        /// amounts and 1 for expiry parts. The record goes out through AddPayment2, and on SUCCESS
        /// the CRM invoice is updated. Any exception, a malformed number or date included, returns
        /// false.
        /// </summary>
        private bool InserTransactionDetails(NameValueCollection objResponse)
        {
            bool isSuccess = false;

            if (Session["PAY"] == null)
            {
                isSuccess = true;
                return isSuccess;
            }
            try
            {
                // A null or empty response records nothing and returns false.
                if (objResponse != null && objResponse.Keys.Count > 0)
                {
                    Logger.WriteLog("Method : InserTransactionDetails --> Begin inserting Payment Response to the database");

                    //store amount to print on receipt
                    if (objResponse["transaction.amount"] != null)
                        Session["PaidAmt"] = objResponse["transaction.amount"].ToString();


                    // Ids come from the response only when order.id is present, otherwise from
                    // PayDetails; both are overwritten from PayDetails further down whenever that
                    // table is in the session.
                    if (objResponse["order.id"] != null)
                    {
                        payLogDTO.TransactionId = objResponse["transaction.id"] != null && objResponse["transaction.id"] != "" ? objResponse["transaction.id"].ToString() : null;
                        payLogDTO.OrderId = objResponse["order.id"] != null && objResponse["order.id"] != "" ? objResponse["order.id"].ToString() : null;
                    }
                    else
                    {
                        if (Session["PayDetails"] != null)
                        {
                            DataTable dt = (DataTable)Session["PayDetails"];
                            payLogDTO.OrderId = dt.Rows[0]["reference_number"].ToString();
                            payLogDTO.TransactionId = dt.Rows[0]["transaction_uuid"].ToString();
                        }
                    }
                    payLogDTO.OnlinePaymentLogID = -1;
                    payLogDTO.TransactionAuthorizationCode = objResponse["transaction.authorizationCode"] != null && objResponse["transaction.authorizationCode"] != "" ? objResponse["transaction.authorizationCode"].ToString() : null;
                    // Convert.ToDecimal uses the current culture, and text it cannot parse throws
                    // FormatException, which the catch below turns into false.
                    payLogDTO.TransactionAmount = objResponse["transaction.amount"] != null && objResponse["transaction.amount"] != "" ? Convert.ToDecimal(objResponse["transaction.amount"].ToString()) : 0;
                    // A missing creationTime stamps the record with the server's local time
                    // instead; SetPrint prints this date.
                    payLogDTO.PaymentDate = objResponse["order.creationTime"] != null && objResponse["order.creationTime"] != "" ? Convert.ToDateTime(objResponse["order.creationTime"]) : DateTime.Now;
                    payLogDTO.ResponseGatewayCode = objResponse["response.gatewayCode"] != null && objResponse["response.gatewayCode"] != "" ? objResponse["response.gatewayCode"].ToString() : null;
                    payLogDTO.TransactionReceipt = objResponse["transaction.receipt"] != null && objResponse["transaction.receipt"] != "" ? objResponse["transaction.receipt"].ToString() : null;
                    payLogDTO.Result = objResponse["result"] != null && objResponse["result"] != "" ? objResponse["result"].ToString() : null;

                    // 3-D Secure values are read under both the authentication.3ds.* and the
                    // 3DSecure.* names, each into its own property.
                    payLogDTO.TDS_acsEci = objResponse["authentication.3ds.acsEci"] != null && objResponse["authentication.3ds.acsEci"] != "" ? objResponse["authentication.3ds.acsEci"].ToString() : null;
                    payLogDTO.TDSAuthenticationStatus = objResponse["3DSecure.authenticationStatus"] != null && objResponse["3DSecure.authenticationStatus"] != "" ? objResponse["3DSecure.authenticationStatus"].ToString() : null;
                    payLogDTO.TDSAuthenticationToken = objResponse["authentication.3ds.authenticationToken"] != null && objResponse["authentication.3ds.authenticationToken"] != "" ? objResponse["authentication.3ds.authenticationToken"].ToString() : null;
                    payLogDTO.TDSEnrollmentStatus = objResponse["3DSecure.enrollmentStatus"] != null && objResponse["3DSecure.enrollmentStatus"] != "" ? objResponse["3DSecure.enrollmentStatus"].ToString() : null;
                    payLogDTO.TDSXid = objResponse["authentication.3ds.transactionId"] != null && objResponse["authentication.3ds.transactionId"] != "" ? objResponse["authentication.3ds.transactionId"].ToString() : null;
                    payLogDTO.TDSSecureId = objResponse["3DSecureId"] != null && objResponse["3DSecureId"] != "" ? objResponse["3DSecureId"].ToString() : null;


                    payLogDTO.ArCardSecurityCodeError = objResponse["authorizationResponse.cardSecurityCodeError"] != null && objResponse["authorizationResponse.cardSecurityCodeError"] != "" ? objResponse["authorizationResponse.cardSecurityCodeError"].ToString() : null;
                    payLogDTO.ArCommercialCardIndicator = objResponse["authorizationResponse.commercialCardIndicator"] != null && objResponse["authorizationResponse.commercialCardIndicator"] != "" ? objResponse["authorizationResponse.commercialCardIndicator"].ToString() : null;
                    payLogDTO.ArDate = objResponse["authorizationResponse.date"] != null && objResponse["authorizationResponse.date"] != "" ? objResponse["authorizationResponse.date"].ToString() : null;
                    payLogDTO.ArFinancialNetworkCode = objResponse["authorizationResponse.financialNetworkCode"] != null && objResponse["authorizationResponse.financialNetworkCode"] != "" ? objResponse["authorizationResponse.financialNetworkCode"].ToString() : null;
                    payLogDTO.ArFinancialNetworkDate = objResponse["authorizationResponse.financialNetworkDate"] != null && objResponse["authorizationResponse.financialNetworkDate"] != "" ? objResponse["authorizationResponse.financialNetworkDate"].ToString() : null;
                    payLogDTO.ArProcessingCode = objResponse["authorizationResponse.processingCode"] != null && objResponse["authorizationResponse.processingCode"] != "" ? objResponse["authorizationResponse.processingCode"].ToString() : null;
                    payLogDTO.ArResponseCode = objResponse["authorizationResponse.responseCode"] != null && objResponse["authorizationResponse.responseCode"] != "" ? objResponse["authorizationResponse.responseCode"].ToString() : null;
                    payLogDTO.ArStan = objResponse["authorizationResponse.stan"] != null && objResponse["authorizationResponse.stan"] != "" ? objResponse["authorizationResponse.stan"].ToString() : null;
                    payLogDTO.ArTime = objResponse["authorizationResponse.time"] != null && objResponse["authorizationResponse.time"] != "" ? objResponse["authorizationResponse.time"].ToString() : null;
                    payLogDTO.ArTransactionIdentifier = objResponse["authorizationResponse.transactionIdentifier"] != null && objResponse["authorizationResponse.transactionIdentifier"] != "" ? objResponse["authorizationResponse.transactionIdentifier"].ToString() : null;

                    // The device and merchant fields come from the response keys, not from the
                    // current request.
                    payLogDTO.Browser = objResponse["device.browser"] != null && objResponse["device.browser"] != "" ? objResponse["device.browser"].ToString() : null;
                    payLogDTO.GatewayEntryPoint = objResponse["gatewayEntryPoint"] != null && objResponse["gatewayEntryPoint"] != "" ? objResponse["gatewayEntryPoint"].ToString() : null;
                    payLogDTO.IpAddress = objResponse["device.ipAddress"] != null && objResponse["device.ipAddress"] != "" ? objResponse["device.ipAddress"].ToString() : null;
                    payLogDTO.Merchant = objResponse["merchant"] != null && objResponse["merchant"] != "" ? objResponse["merchant"].ToString() : null;

                    payLogDTO.OrderAmount = objResponse["order.amount"] != null && objResponse["order.amount"] != "" ? Convert.ToDecimal(objResponse["order.amount"].ToString()) : 0;
                    payLogDTO.OrderCreationTime = objResponse["order.creationTime"] != null && objResponse["order.creationTime"] != "" ? objResponse["order.creationTime"].ToString() : null;
                    payLogDTO.OrderCurrency = objResponse["order.currency"] != null && objResponse["order.currency"] != "" ? objResponse["order.currency"].ToString() : null;
                    payLogDTO.OrderStatus = objResponse["order.status"] != null && objResponse["order.status"] != "" ? objResponse["order.status"].ToString() : null;
                    payLogDTO.OrderTotalAuthorizedAmount = objResponse["order.totalAuthorizedAmount"] != null && objResponse["order.totalAuthorizedAmount"] != "" ? Convert.ToDecimal(objResponse["order.totalAuthorizedAmount"].ToString()) : 0;
                    payLogDTO.OrderTotalCapturedAmount = objResponse["order.totalCapturedAmount"] != null && objResponse["order.totalCapturedAmount"] != "" ? Convert.ToDecimal(objResponse["order.totalCapturedAmount"].ToString()) : 0;
                    payLogDTO.OrderTotalRefundedAmount = objResponse["order.totalRefundedAmount"] != null && objResponse["order.totalRefundedAmount"] != "" ? Convert.ToDecimal(objResponse["order.totalRefundedAmount"].ToString()) : 0;

                    payLogDTO.ResponseAcquirerCode = objResponse["response.acquirerCode"] != null && objResponse["response.acquirerCode"] != "" ? objResponse["response.acquirerCode"].ToString() : null;
                    payLogDTO.ResponseAcquirerMessage = objResponse["response.acquirerMessage"] != null && objResponse["response.acquirerMessage"] != "" ? objResponse["response.acquirerMessage"].ToString() : null;
                    payLogDTO.ResponseCscAcquirerCode = objResponse["response.cardSecurityCode.acquirerCode"] != null && objResponse["response.cardSecurityCode.acquirerCode"] != "" ? objResponse["response.cardSecurityCode.acquirerCode"].ToString() : null;
                    payLogDTO.ResponseCscGatewayCode = objResponse["response.cardSecurityCode.gatewayCode"] != null && objResponse["response.cardSecurityCode.gatewayCode"] != "" ? objResponse["response.cardSecurityCode.gatewayCode"].ToString() : null;
                    payLogDTO.Result = objResponse["result"] != null && objResponse["result"] != "" ? objResponse["result"].ToString() : null;

                    payLogDTO.RRGatewayCode = objResponse["risk.response.gatewayCode"] != null && objResponse["risk.response.gatewayCode"] != "" ? objResponse["risk.response.gatewayCode"].ToString() : null;
                    payLogDTO.RrReviewDecision = objResponse["risk.response.review.decision"] != null && objResponse["risk.response.review.decision"] != "" ? objResponse["risk.response.review.decision"].ToString() : null;

                    payLogDTO.SofPCardBrand = objResponse["sourceOfFunds.provided.card.brand"] != null && objResponse["sourceOfFunds.provided.card.brand"] != "" ? objResponse["sourceOfFunds.provided.card.brand"].ToString() : null;
                    // Int32.Parse needs a plain integer, so a non-numeric month or year throws and
                    // the whole record fails.
                    payLogDTO.SofPCardExpiryMonth = objResponse["sourceOfFunds.provided.card.expiry.month"] != null && objResponse["sourceOfFunds.provided.card.expiry.month"] != "" ? Int32.Parse(objResponse["sourceOfFunds.provided.card.expiry.month"].ToString()) : 1;
                    payLogDTO.SofPCardExpiryYear = objResponse["sourceOfFunds.provided.card.expiry.year"] != null && objResponse["sourceOfFunds.provided.card.expiry.year"] != "" ? Int32.Parse(objResponse["sourceOfFunds.provided.card.expiry.year"].ToString()) : 1;
                    payLogDTO.SofPCardFundingMethod = objResponse["sourceOfFunds.provided.card.fundingMethod"] != null && objResponse["sourceOfFunds.provided.card.fundingMethod"] != "" ? objResponse["sourceOfFunds.provided.card.fundingMethod"].ToString() : null;
                    payLogDTO.SofPCardIssuer = objResponse["sourceOfFunds.provided.card.issuer"] != null && objResponse["sourceOfFunds.provided.card.issuer"] != "" ? objResponse["sourceOfFunds.provided.card.issuer"].ToString() : null;
                    payLogDTO.SofPCardNumber = objResponse["sourceOfFunds.provided.card.number"] != null && objResponse["sourceOfFunds.provided.card.number"] != "" ? objResponse["sourceOfFunds.provided.card.number"].ToString() : null;
                    payLogDTO.SofPCardScheme = objResponse["sourceOfFunds.provided.card.scheme"] != null && objResponse["sourceOfFunds.provided.card.scheme"] != "" ? objResponse["sourceOfFunds.provided.card.scheme"].ToString() : null;
                    payLogDTO.SofType = objResponse["sourceOfFunds.type"] != null && objResponse["sourceOfFunds.type"] != "" ? objResponse["sourceOfFunds.type"].ToString() : null;

                    payLogDTO.TimeOfRecord = objResponse["timeOfRecord"] != null && objResponse["timeOfRecord"] != "" ? objResponse["timeOfRecord"].ToString() : null;
                    payLogDTO.TransactionCurrency = objResponse["transaction.currency"] != null && objResponse["transaction.currency"] != "" ? objResponse["transaction.currency"].ToString() : null;
                    payLogDTO.TransactionFrequency = objResponse["transaction.frequency"] != null && objResponse["transaction.frequency"] != "" ? objResponse["transaction.frequency"].ToString() : null;
                    payLogDTO.TransactionSource = objResponse["transaction.source"] != null && objResponse["transaction.source"] != "" ? objResponse["transaction.source"].ToString() : null;
                    payLogDTO.TransactionTerminal = objResponse["transaction.terminal"] != null && objResponse["transaction.terminal"] != "" ? objResponse["transaction.terminal"].ToString() : null;
                    payLogDTO.TransactionType = objResponse["transaction.type"] != null && objResponse["transaction.type"] != "" ? objResponse["transaction.type"].ToString() : null;

                    payLogDTO.TxnAcquirerBatch = objResponse["transaction.acquirer.batch"] != null && objResponse["transaction.acquirer.batch"] != "" ? objResponse["transaction.acquirer.batch"].ToString() : null;
                    payLogDTO.TxnAcquirerDate = objResponse["transaction.acquirer.date"] != null && objResponse["transaction.acquirer.date"] != "" ? objResponse["transaction.acquirer.date"].ToString() : null;
                    payLogDTO.TxnAcquirerId = objResponse["transaction.acquirer.id"] != null && objResponse["transaction.acquirer.id"] != "" ? objResponse["transaction.acquirer.id"].ToString() : null;
                    payLogDTO.TxnAcquirerMerchantid = objResponse["transaction.acquirer.merchantId"] != null && objResponse["transaction.acquirer.merchantId"] != "" ? objResponse["transaction.acquirer.merchantId"].ToString() : null;
                    payLogDTO.TxnAcquirerTransactionid = objResponse["transaction.acquirer.transactionId"] != null && objResponse["transaction.acquirer.transactionId"] != "" ? objResponse["transaction.acquirer.transactionId"].ToString() : null;

                    payLogDTO.Version = objResponse["version"] != null && objResponse["version"] != "" ? objResponse["version"].ToString() : null;

                    //post processing
                    if (Session["PayDetails"] != null)
                    {
                        // PayDetails sets the ids, customer and invoice number last, so its values
                        // win over the response; Rows[0] must exist.
                        DataTable dt = (DataTable)Session["PayDetails"];
                        payLogDTO.OrderId = dt.Rows[0]["reference_number"].ToString();
                        payLogDTO.TransactionId = dt.Rows[0]["transaction_uuid"].ToString();
                        // CustomerID fills both the customer and the last-updated user.
                        payLogDTO.CustomerID = dt.Rows[0]["CustomerID"].ToString();
                        payLogDTO.LastUpdatedUserId = dt.Rows[0]["CustomerID"].ToString();
                        payLogDTO.InvoiceNo = dt.Rows[0]["InvoiceNo"].ToString();
                    }
                    payLogDTO.LastUpdatedDate = DateTime.Now;
                    // The expiry parts are kept as sent: a month of 05 and a year of 29 give
                    // 05-29, and a missing part is an empty string on its side of the hyphen.
                    cardValid = (objResponse["sourceOfFunds.provided.card.expiry.month"] != null && objResponse["sourceOfFunds.provided.card.expiry.month"] != "" ? objResponse["sourceOfFunds.provided.card.expiry.month"].ToString() : null)
                        + "-" + (objResponse["sourceOfFunds.provided.card.expiry.year"] != null && objResponse["sourceOfFunds.provided.card.expiry.year"] != "" ? objResponse["sourceOfFunds.provided.card.expiry.year"].ToString() : null);

                    // The gateway code wins whenever its key exists; an empty gateway code gives
                    // null without falling back to error.cause.
                    if (objResponse["response.gatewayCode"] != null)
                        payLogDTO.ErrorCause = objResponse["response.gatewayCode"] != null && objResponse["response.gatewayCode"] != "" ? objResponse["response.gatewayCode"].ToString() : null;
                    else
                        payLogDTO.ErrorCause = objResponse["error.cause"] != null && objResponse["error.cause"] != "" ? objResponse["error.cause"].ToString() : null;
                    payLogDTO.ErrorExplanation = objResponse["error.explanation"] != null && objResponse["error.explanation"] != "" ? objResponse["error.explanation"].ToString() : null;

                    // The token is stored only in encrypted form, and the log line below records
                    // only whether one arrived.
                    payLogDTO.Token = objResponse["sourceOfFunds.token"] != null && objResponse["sourceOfFunds.token"] != "" ? CryptoEngine.Encrypt(objResponse["sourceOfFunds.token"].ToString(), true) : null;

                    Logger.WriteLog("Gateway response encrypted token --> " + (payLogDTO.Token != null ? "(received)" : "(none)"));

                    // The API's boolean reply becomes the result; a reply of null deserializes to
                    // default, which is false.
                    isSuccess = ConsumeWebAPI.PaymentGateway.AddPayment2(payLogDTO);

                    // Update the CRM invoice status for successful payments
                    if (payLogDTO.Result != null && payLogDTO.Result.ToUpper() == "SUCCESS")
                    {
                        // Runs only for SUCCESS, and its reply is ignored. An exception from it is
                        // caught below and turns the result false even after AddPayment2 returned
                        // true, and BindResponse then shows its warning.
                        SolsaRa.ConsumeWebAPI.PaymentGateway.UpdateCrmInvoiceStatus(payLogDTO.InvoiceNo, payLogDTO.TransactionId, 2, 100001);
                    }

                    Logger.WriteLog("Method : InserTransactionDetails --> Inserted Payment Response details to the database. DB Response = " + isSuccess.ToString());
                }
                else
                    Logger.WriteLog("Method : InserTransactionDetails --> Cyber source response value is null or Namevalue collection is empty");
            }
            catch (FaultException ex)
            {
                Logger.WriteLog("Method : InserTransactionDetails --> Fault Exception Details: " + ex);
                isSuccess = false;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Method : InserTransactionDetails --> Exception Details: " + ex);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// This method to set the data source for the printing
        /// </summary>
        private void SetPrint()
        {
            // Builds a one-row PaymentReceipt table in Session["Receipt"] only when
            // payLogDTO.Result is SUCCESS; a null Result throws, the exception is logged, and no
            // receipt is made.
            try
            {
                if (payLogDTO.Result.ToUpper() == "SUCCESS")
                {
                    DataTable dt = new DataTable();
                    dt.TableName = "PaymentReceipt";

                    dt.Columns.Add(new DataColumn("Date", typeof(string)));
                    dt.Columns.Add(new DataColumn("OrderNumber", typeof(string)));
                    dt.Columns.Add(new DataColumn("CustomerNumber", typeof(string)));

                    dt.Columns.Add(new DataColumn("FirstName", typeof(string)));
                    dt.Columns.Add(new DataColumn("LastName", typeof(string)));
                    dt.Columns.Add(new DataColumn("Address1", typeof(string)));
                    dt.Columns.Add(new DataColumn("State", typeof(string)));
                    dt.Columns.Add(new DataColumn("PostalCode", typeof(string)));
                    dt.Columns.Add(new DataColumn("City", typeof(string)));
                    dt.Columns.Add(new DataColumn("Country", typeof(string)));
                    dt.Columns.Add(new DataColumn("Email", typeof(string)));

                    dt.Columns.Add(new DataColumn("Amount", typeof(string)));
                    dt.Columns.Add(new DataColumn("CardType", typeof(string)));
                    dt.Columns.Add(new DataColumn("CardNumber", typeof(string)));
                    dt.Columns.Add(new DataColumn("CardValidity", typeof(string)));
                    dt.Columns.Add(new DataColumn("AuthCode", typeof(string)));

                    dt.Columns.Add(new DataColumn("InvoiceNo", typeof(string)));
                    dt.Columns.Add(new DataColumn("DeclarationNumber", typeof(string)));
                    dt.Columns.Add(new DataColumn("Importer", typeof(string)));
                    dt.Columns.Add(new DataColumn("WaybillNo", typeof(string)));

                    DataRow dr = dt.NewRow();

                    // Day/month/year followed by 12-hour time and an AM/PM designator, taken from
                    // the PaymentDate set in InserTransactionDetails.
                    dr["Date"] = payLogDTO.PaymentDate.ToString("dd/MM/yyyy hh:mm tt");
                    dr["OrderNumber"] = payLogDTO.OrderId;
                    // Customer and invoice columns come from PayDetails; LastName, Address1,
                    // State, PostalCode, City and Country are never set and stay empty.
                    if (Session["PayDetails"] != null)
                    {
                        DataTable dtPayDetails = (DataTable)Session["PayDetails"];
                        dr["Email"] = dtPayDetails.Rows[0]["Email"].ToString();
                        dr["CustomerNumber"] = dtPayDetails.Rows[0]["CustomerReference"].ToString();
                        dr["FirstName"] = dtPayDetails.Rows[0]["RequestorName"].ToString();
                        dr["InvoiceNo"] = dtPayDetails.Rows[0]["InvoiceNo"].ToString();
                        dr["DeclarationNumber"] = dtPayDetails.Rows[0]["DeclarationNumber"].ToString();
                        dr["Importer"] = dtPayDetails.Rows[0]["Importer"].ToString();
                        dr["WaybillNo"] = dtPayDetails.Rows[0]["WaybillNo"].ToString();
                    }

                    // OrderAmount, not transaction.amount, is printed; it is 0 when order.amount
                    // was missing.
                    dr["Amount"] = payLogDTO.OrderAmount.ToString();
                    dr["CardType"] = payLogDTO.SofPCardBrand;
                    // Keeps the last four characters and pads on the left with asterisks to the
                    // full length: a 16-character number ending 0008 becomes twelve asterisks
                    // followed by 0008. A null number stays null; one shorter than four characters
                    // throws and is logged by the catch below.
                    dr["CardNumber"] = payLogDTO.SofPCardNumber?.Substring(payLogDTO.SofPCardNumber.Length - 4).PadLeft(payLogDTO.SofPCardNumber.Length, '*');
                    dr["CardValidity"] = cardValid;
                    dr["AuthCode"] = payLogDTO.TransactionAuthorizationCode;

                    dt.Rows.Add(dr);
                    // Replaces any earlier receipt; BindResponse clears this key at the start of
                    // each binding.
                    Session["Receipt"] = dt;
                    Logger.WriteLog("Method : SetPrint --> Data source set for report");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Method : SetPrint-->" + ex);
            }
        }
        #endregion
    }
}
