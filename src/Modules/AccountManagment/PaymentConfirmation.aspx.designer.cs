namespace SolsaRa.Modules.AccountManagment
{
    public partial class PaymentConfirmation
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvPayment;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvpayDetails;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvOneTimeTopUpAmount;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvNewCard;

        protected global::System.Web.UI.WebControls.Label Label2;

        protected global::System.Web.UI.WebControls.Label lblExpiry;

        protected global::System.Web.UI.WebControls.Label lblCVC;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvPayButton;

        protected global::System.Web.UI.WebControls.Button btnPayNow;

        protected global::System.Web.UI.WebControls.Panel pnlFeeBreakdown;

        protected global::System.Web.UI.WebControls.Label lblEnteredAmount;

        protected global::System.Web.UI.WebControls.Label lblFeeAmount;

        protected global::System.Web.UI.WebControls.Label lblTotalAmount;

        protected global::System.Web.UI.WebControls.Label lblFeePercent;

        protected global::System.Web.UI.WebControls.HiddenField hdEnteredAmount;

        protected global::System.Web.UI.WebControls.HiddenField hdChargedAmount;

        protected global::System.Web.UI.WebControls.HiddenField hdFeeApplied;
    }
}
