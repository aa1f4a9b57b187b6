namespace SolsaRa
{
    public partial class Check3DS
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Button btnContinuew;
    }
}
