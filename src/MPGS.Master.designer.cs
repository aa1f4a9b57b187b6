namespace SolsaRa
{
    public partial class Master
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead HeadSection;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder Head;

        protected global::System.Web.UI.ScriptManager ScriptManager;

        protected global::SolsaRa.WebUserControls.MessageBox messageBox;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
    }
}
