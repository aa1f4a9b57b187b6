/*
 * Web Forms page that hosts the receipt user control; its Page_Load does nothing, so all rendering
 * happens in PaymentReceiptControl.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SolsaRa
{
    public class PaymentReceipt : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected PaymentReceiptControl PaymentReceiptControl;

        protected void Page_Load(object sender, EventArgs e)
        {
          
        }
    }
}
