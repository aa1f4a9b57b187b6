/*
 * Gives user controls helpers that show status messages. The plain Show* methods go through the
 * master page's message box on the server. The ShowClientSide*, HideClientSide* and ScrollPageUp
 * helpers instead register JavaScript calls to page-level functions of those names. Messages are
 * escaped for a single-quoted JavaScript string before being spliced into the script. Most
 * client-side helpers also hide the waiting indicator, and most helpers queue a ScrollUp() call on
 * postbacks. ScriptManager keeps only the first script registered for a given type and key in a
 * request, so helpers sharing the key "alert" under the same type can drop later messages.
 */
using System;
using System.Web.UI;

namespace SolsaRa
{
    /// <summary>
    /// Base for user controls. The server-side message helpers only act when the page's master is
    /// of type Master; otherwise the cast yields null and only the scroll step runs.
    /// </summary>
    public class BaseControl : System.Web.UI.UserControl
    {
        public void ShowSuccess(string msg)
        {
            // "as" gives null when the page has no master or its master is another type, and the
            // message is then skipped silently.
            var m = this.Page.Master as Master;
            if (m != null) m.MessageBoxControl.ShowSuccess(msg);
            if (IsPostBack)
            {
                ScrollPageUp();
            }
        }
        /// <summary>
        /// A call with only a message binds to the one-parameter overload above, because C# prefers
        /// the candidate that needs no default filled in, so this overload is reached only when a
        /// timeout is passed.
        /// </summary>
        public void ShowSuccess(string msg, int timeOut = 0)
        {
            var m = this.Page.Master as Master;
            if (m != null) m.MessageBoxControl.ShowSuccess(msg, timeOut);
            if (IsPostBack)
            {
                ScrollPageUp();
            }
        }
        public void ShowError(string msg, int timeOut = 0)
        {
            var m = this.Page.Master as Master;
            if (m != null) m.MessageBoxControl.ShowError(msg, timeOut);
            if (IsPostBack)
            {
                ScrollPageUp();
            }
        }
        public void ShowInfo(string msg)
        {
            var m = this.Page.Master as Master;
            if (m != null) m.MessageBoxControl.ShowInfo(msg);
            if (IsPostBack)
            {
                ScrollPageUp();
            }
        }
        public void ShowWarning(string msg, int timeOut = 0)
        {
            var m = this.Page.Master as Master;
            if (m != null) m.MessageBoxControl.ShowWarning(msg, timeOut);
            if (IsPostBack)
            {
                ScrollPageUp();
            }
        }
        public void ResetFormDirtyClass()
        {
            var scriptString = "ResetFormDirtyClass();";
            // The fixed key "reset" with this control's type means repeated calls in one request
            // emit the script once.
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "reset", scriptString, true);
        }
        public void ResetFormDirtyClassForPage()
        {
            var scriptString = "ResetFormDirtyClass();";
            // Registering against the page type keeps this "reset" key separate from the
            // control-level one, so both can be emitted.
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "reset", scriptString, true);
        }
        /// <summary>
        /// ctrl chooses the control the script is registered with. During an asynchronous postback
        /// ScriptManager sends the script only if that control sits inside an UpdatePanel being
        /// refreshed.
        /// </summary>
        public void ShowClientSideError(string msg, System.Web.UI.Control ctrl = null, bool hideMessage = true)
        {
            // Escaping keeps the text inside the single-quoted JavaScript literal, e.g. It's
            // followed by a newline and ok becomes It\'s<br />ok. A null msg throws
            // NullReferenceException here.
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            if (ctrl == null) ctrl = this;
            var scriptString = "ShowClientSideError('" + msg + "');";
            // A client script block is emitted near the start of the form, before later page
            // elements exist in the browser.
            ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), "alert", scriptString, true);

            if (hideMessage)
            {
                // Passing hideMessage as false leaves the waiting indicator visible.
                HideClientSideWaiting();
            }

            if (IsPostBack)
            {
                ScrollPageUp();
            }

        }
        public void ShowClientSideError2(string msg, System.Web.UI.Control ctrl = null, bool hideMessage = true)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            var scriptString = "ShowClientSideErrorNew2('" + msg + "');";
            // A startup script runs after the form's elements are rendered, and a new GUID key per
            // call means every call is emitted instead of being merged with the shared "alert"
            // key.
            ScriptManager.RegisterStartupScript(this, this.GetType(), Guid.NewGuid().ToString(), scriptString, true);
            if (hideMessage)
            {
                HideClientSideWaiting();
            }
            if (IsPostBack)
            {
                ScrollPageUp();
            }
        }
        public void ShowClientSideSucess2(string msg, System.Web.UI.Control ctrl = null, bool hideMessage = true)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            var scriptString = "ShowClientSideSuccessNew2('" + msg + "');";
            // Like ShowClientSideError2: a GUID-keyed startup script, so each success message is
            // emitted.
            ScriptManager.RegisterStartupScript(this, this.GetType(), Guid.NewGuid().ToString(), scriptString, true);
            if (hideMessage)
            {
                HideClientSideWaiting();
            }
            if (IsPostBack)
            {
                ScrollPageUp();
            }
        }
        /// <summary>
        /// Each call uses a fresh GUID key, so several helpers in one request each add their own
        /// ScrollUp() call.
        /// </summary>
        public void ScrollPageUp()
        {
             ScriptManager.RegisterStartupScript(this, this.GetType(), Guid.NewGuid().ToString(), "ScrollUp();", true);            
        }
        public void ShowClientSideErrorOnReady(string msg, System.Web.UI.Control ctrl = null, bool hideMessage = true)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            if (ctrl == null) ctrl = this;
            // Wrapping in $(document).ready defers the call until the DOM is loaded even though
            // the block is emitted early, which requires jQuery to be present before this block.
            var scriptString = "$(document).ready(function(){ShowClientSideError('" + msg + "');});";
            ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), "alert", scriptString, true);

            if (hideMessage)
            {
                HideClientSideWaiting();
            }

            if (IsPostBack)
            {
                ScrollPageUp();
            }

        }
        public void ShowClientSideErrorOnReady(string msg, int timeout)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            // The timeout is concatenated as an integer, e.g. msg Bad and 5000 give
            // ShowClientSideError2('Bad',5000) inside the ready handler.
            var scriptString = "$(document).ready(function(){ShowClientSideError2('" + msg + "'," + timeout + ");});";
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alert", scriptString, true);
            HideClientSideWaiting();

            if (IsPostBack)
            {
                ScrollPageUp();
            }

        }
        public void ShowClientSideError(string msg, int timeout)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            // Same call as above without the ready wrapper, so it runs as soon as the block is
            // reached.
            var scriptString = "ShowClientSideError2('" + msg + "'," + timeout + ");";
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "alert", scriptString, true);
            HideClientSideWaiting();

            if (IsPostBack)
            {
                ScrollPageUp();
            }

        }
        /// <summary>
        /// Page-level variant: both the message and the hide-waiting script are registered under
        /// the page's type.
        /// </summary>
        public void ShowClientSideErrorForPage(string msg)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            var scriptString = "ShowClientSideError('" + msg + "');";
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "alert", scriptString, true);
            HideClientSideWaitingForPage();

            if (IsPostBack)
            {
                ScrollPageUp();
            }

        }
        public void RemoveDirtyClass(System.Web.UI.Control ctrl = null)
        {
            // Removes the class dirty from every form element via jQuery; the key removeClass on
            // the page type emits it once per request.
            var scriptString = "$('form').removeClass('dirty');";
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "removeClass", scriptString, true);
        }
        public void ShowClientSideSuccess(string msg, int timeout = 10000, System.Web.UI.Control ctrl = null)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            if (ctrl == null) ctrl = this;
            var scriptString = "ShowClientSideSuccess('" + msg + "'," + timeout + ");";
            // The registration pairs the chosen ctrl with this control's type, not ctrl's own
            // type. The timeout defaults to 10000 when omitted.
            ScriptManager.RegisterClientScriptBlock(ctrl, this.GetType(), "alert", scriptString, true);
            HideClientSideWaiting();

            if (IsPostBack)
            {
                ScrollPageUp();
            }

        }
        public void ShowClientSideSuccessForPage(string msg, int timeout = 10000)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            var scriptString = "ShowClientSideSuccess('" + msg + "'," + timeout + ");";
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "alert", scriptString, true);
            HideClientSideWaitingForPage();

            if (IsPostBack)
            {
                ScrollPageUp();
            }

        }
        public void ShowClientSideWarningForPage(string msg)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            var scriptString = "ShowClientSideWarning('" + msg + "');";
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "alert", scriptString, true);

            // The same warning call is also registered as a startup script under a fresh key, so
            // it is emitted again at the end of the form.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), Guid.NewGuid().ToString(), scriptString, true);

            if (IsPostBack)
            {
                ScrollPageUp();
            }

        }
        public void ShowClientSideWarning(string msg, System.Web.UI.Control ctrl = null, bool hideMessage = true)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            if (ctrl == null) ctrl = this;
            var scriptString = "ShowClientSideWarning('" + msg + "');";
            ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), "alert", scriptString, true);

            // As in the page variant, the warning is registered both as a block and as a
            // GUID-keyed startup script.
            ScriptManager.RegisterStartupScript(this, this.GetType(), Guid.NewGuid().ToString(), scriptString, true);

            if (hideMessage)
            {
                HideClientSideWaiting();

            }

            if (IsPostBack)
            {
                ScrollPageUp();
            }

        }
        public void HideClientSideMessage(System.Web.UI.Control ctrl = null)
        {
            if (ctrl == null) ctrl = this;
            var scriptString = "HideClientSideMessage();";
            // This shares the key "alert" with the message helpers, so in one request whichever of
            // them registers first for the same type is the one emitted.
            ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), "alert", scriptString, true);
            HideClientSideWaiting();
        }
        public void HideClientSideMessageForPage(System.Web.UI.Control ctrl = null)
        {
            var scriptString = "HideClientSideMessage();";
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "alert", scriptString, true);
            // The waiting indicator is hidden through the control-level registration.
            HideClientSideWaiting();
        }
        public void ShowClientSideInfoForPage(string msg, System.Web.UI.Control ctrl = null)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            var scriptString = "ShowClientSideInfo('" + msg + "');";
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "alert", scriptString, true);
            HideClientSideWaiting();
            // The info variants queue ScrollUp() on every request, not just on postbacks.
            ScrollPageUp();
        }
        public void ShowClientSideInfo(string msg, System.Web.UI.Control ctrl = null)
        {
            msg = msg.Replace("'", @"\'").Replace("\n", "<br />");
            if (ctrl == null) ctrl = this;
            var scriptString = "ShowClientSideInfo('" + msg + "');";
            ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), "alert", scriptString, true);
            HideClientSideWaiting();
            ScrollPageUp();
        }
        public void HideClientSideWaiting(System.Web.UI.Control ctrl = null)
        {
            if (ctrl == null) ctrl = this;
            // The key "hideWaititng" makes the many helpers that call this emit the hide script
            // once per type per request.
            ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), "hideWaititng", "HideClientSideWaititng();", true);
        }
        public void HideClientSideWaitingForPage()
        {
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "hideWaititng", "HideClientSideWaititng();", true);
        }
    }
}
