/*
 * The master page's message box: one message at a time, success, error, info or warning. A
 * positive time-out hides it after that many milliseconds; 0 or -1 keeps it shown.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SolsaRa.WebUserControls
{
    public class MessageBox : UserControl
    {
        protected Literal ltMessage;

        public void ShowSuccess(string msg, int timeOut = 0)
        {
            Show("success", msg, timeOut);
        }

        public void ShowError(string msg, int timeOut = 0)
        {
            Show("danger", msg, timeOut);
        }

        public void ShowInfo(string msg, int timeOut = 0)
        {
            Show("info", msg, timeOut);
        }

        public void ShowWarning(string msg, int timeOut = 0)
        {
            Show("warning", msg, timeOut);
        }

        private void Show(string kind, string msg, int timeOut)
        {
            string id = ClientID + "_msg";
            ltMessage.Text = "<div id='" + id + "' class='alert alert-" + kind + "' role='alert'>" + HttpUtility.HtmlEncode(msg) + "</div>";
            if (timeOut > 0)
                ltMessage.Text += "<script type='text/javascript'>setTimeout(function(){ var m = document.getElementById('" + id + "'); if (m) m.style.display = 'none'; }, " + timeOut + ");</script>";
        }
    }
}
