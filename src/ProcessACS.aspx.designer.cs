namespace SolsaRa
{
    public partial class ProcessACS
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
