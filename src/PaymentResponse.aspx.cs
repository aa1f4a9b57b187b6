/*
 * Web Forms page holding an UpdatePanel and the payment response control; its load, cancel and
 * print handlers are empty, so nothing happens in this class when they fire.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SolsaRa
{
    public class PaymentResponse : System.Web.UI.Page
    {
        protected UpdatePanel UpdatePanel1;
        protected PaymentResponseControl PaymentControl;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {

        }

        protected void btnPrint_Click(object sender, EventArgs e)
        {
            
        }
    }
}
