/*
 * Master page exposing its message box control, so pages and controls can reach it by casting
 * Page.Master to Master.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;
using System.Net.NetworkInformation;
using SolsaRa.WebUserControls;

namespace SolsaRa
{
    public partial class Master : System.Web.UI.MasterPage
    {
        public MessageBox MessageBoxControl
        {
            get
            {
                return messageBox;
            }
        }
    }
}
