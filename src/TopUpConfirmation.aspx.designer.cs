namespace SolsaRa
{
    public partial class TopUpConfirmation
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
    }
}
