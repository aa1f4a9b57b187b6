/*
 * Application-wide hooks for the payment site. At start-up they make sure a writable payment log
 * folder exists and register the ScriptManager mappings. A request whose path begins with
 * /MPGSNEW/ is redirected to the same path without that segment. Unhandled errors go to the
 * payment log. Just before headers go out, every cookie is forced to Secure and SameSite=None,
 * first through Response.Cookies and then by rewriting the raw Set-Cookie headers. Each of these
 * steps catches its own exceptions, so a failure in them does not stop start-up or a request.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.Routing;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;

namespace SolsaRa
{
    public class Global : System.Web.HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {
            // Try to ensure payment log folder exists
            EnsurePaymentLogFolder();

            // Mono lacks ScriptResourceDefinition: its JIT fails at the call, which is held here
            try
            {
                RegisterScriptMappings();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Application_Start: script mappings not registered: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the names jquery and ControlsAffects for ScriptManager; one local path serves both
        /// debug and release, and the CdnPath values apply only when a ScriptManager has EnableCdn
        /// switched on.
        /// </summary>
        private static void RegisterScriptMappings()
        {
            // Register JQuery Service
            ScriptResourceDefinition myScriptResDef = new ScriptResourceDefinition
            {
                Path = "~/js/jquery-1.11.1.min.js",
                DebugPath = "~/js/jquery-1.11.1.min.js",
                CdnPath = "http://ajax.aspnetcdn.com/ajax/jQuery/jquery-1.10.2.min.js",
                CdnDebugPath = "http://ajax.aspnetcdn.com/ajax/jQuery/jquery-1.10.2.js"
            };
            ScriptManager.ScriptResourceMapping.AddDefinition("jquery", myScriptResDef);


            ScriptResourceDefinition myScriptVldResDef = new ScriptResourceDefinition
            {
                Path = "~/js/ControlsAffects.js",
                DebugPath = "~/js/ControlsAffects.js",
            };
            ScriptManager.ScriptResourceMapping.AddDefinition("ControlsAffects", myScriptVldResDef);
        }

        /// <summary>
        /// Tries the configured PaymentLogPath first, creating it if needed, and proves it writable
        /// by writing and then deleting an empty file. Any failure there falls through to
        /// App_Data/PaymentLogs under the application folder. Logger.LogFolder makes its choice by
        /// existence alone, and the outer catch lets start-up continue even when neither folder can
        /// be made.
        /// </summary>
        private static void EnsurePaymentLogFolder()
        {
            try
            {
                string configPath = System.Configuration.ConfigurationManager.AppSettings["PaymentLogPath"];
                // If configured path exists and is writable, nothing to do
                if (!string.IsNullOrEmpty(configPath))
                {
                    try
                    {
                        if (!System.IO.Directory.Exists(configPath)) System.IO.Directory.CreateDirectory(configPath);
                        // quick write test
                        var test = System.IO.Path.Combine(configPath, ".write_test_" + System.Guid.NewGuid().ToString("N") + ".tmp");
                        // The GUID in the name keeps this probe file from clashing with a real log
                        // file or with another worker's probe.
                        System.IO.File.WriteAllText(test, "");
                        System.IO.File.Delete(test);
                        // Success returns before the fallback, so App_Data/PaymentLogs is only
                        // created when the configured path is absent or unusable.
                        return;
                    }
                    catch { }
                }

                // Fallback path inside app folder
                String fallback = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "App_Data", "PaymentLogs");
                if (!System.IO.Directory.Exists(fallback)) System.IO.Directory.CreateDirectory(fallback);
            }
            catch { }
        }

        protected void Session_Start(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs before any handler; only a raw URL starting with /MPGSNEW/ is acted on, and every
        /// other request passes through untouched.
        /// </summary>
        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            try
            {
                var ctx = HttpContext.Current;
                if (ctx == null || ctx.Request == null) return;
                var raw = ctx.Request.RawUrl;
                if (string.IsNullOrEmpty(raw)) return;

                // If the request path begins with /MPGSNEW/ strip that segment and redirect to the new path
                if (raw.StartsWith("/MPGSNEW/", StringComparison.OrdinalIgnoreCase))
                {
                    // For /MPGSNEW/Pay/Check3DS2.aspx?a=1, Substring(8) leaves
                    // /Pay/Check3DS2.aspx?a=1, query string kept. The match ignores case, so
                    // /mpgsnew/x becomes /x in the same way.
                    var newPath = raw.Substring("/MPGSNEW".Length); // leaves leading slash
                    // keep the target a local path: a single leading slash, never "//" or "/\"
                    newPath = "/" + newPath.TrimStart('/', '\\');
                    if (string.IsNullOrEmpty(newPath)) newPath = "/";
                    // Redirect with false does not end the thread, so CompleteRequest is what
                    // skips the rest of the pipeline and keeps any handler for the old path from
                    // running.
                    ctx.Response.Redirect(newPath, false);
                    ctx.ApplicationInstance.CompleteRequest();
                }
            }
            catch
            {
                // best-effort only - don't break requests for unexpected errors
            }
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Writes the last error and the requested URL to the payment log but leaves the error
        /// uncleared, so ASP.NET's own error handling still runs afterwards.
        /// </summary>
        protected void Application_Error(object sender, EventArgs e)
        {
            try
            {
                var ex = Server.GetLastError();
                if (ex == null) return;

                var raw = "(unknown)";
                // The Request property throws instead of returning null when no request is
                // available, which is why it has its own try.
                try { raw = Request != null ? Request.RawUrl : "(no request)"; } catch { }

                Logger.WriteLog("\n========== Unhandled Application_Error ==========");
                Logger.WriteLog("URL: " + raw);
                Logger.WriteLog("Exception: " + ex);
                Logger.WriteLog("=================================================");
            }
            catch
            {
                // don't allow logging to throw
            }
        }

        protected void Session_End(object sender, EventArgs e)
        {
        }

        protected void Application_End(object sender, EventArgs e) { }

        /// <summary>
        /// Runs for each response just before its headers are sent, after page code has added its
        /// cookies, so the attributes set here are applied last.
        /// </summary>
        protected void Application_PreSendRequestHeaders(Object sender, EventArgs e)
        {
            try
            {
                var ctx = System.Web.HttpContext.Current;
                if (ctx == null || ctx.Response == null) return;

                // 1) Try updating Response.Cookies (preferred API)
                try
                {
                    // If SetCrossSiteCookieFlags cannot run, the raw header pass below still adds
                    // the attributes.
                    SetCrossSiteCookieFlags(ctx.Response);
                }
                catch { }

                // 2) Fallback: modify raw Set-Cookie headers
                try
                {
                    var headers = ctx.Response.Headers;
                    if (headers != null)
                    {
                        // All Set-Cookie values are taken and the header removed, then each value
                        // is re-added after passing through FixSameSiteCookie, keeping their order
                        // and count.
                        var setCookieValues = headers.GetValues("Set-Cookie");
                        if (setCookieValues != null && setCookieValues.Length > 0)
                        {
                            headers.Remove("Set-Cookie");
                            foreach (var val in setCookieValues)
                            {
                                var fixedVal = FixSameSiteCookie(val);
                                headers.Add("Set-Cookie", fixedVal);
                            }
                        }
                    }
                }
                catch { }
            }
            catch { }
        }

        // Mono lacks SameSiteMode: its JIT fails at the call into this method, inside the try above
        private static void SetCrossSiteCookieFlags(HttpResponse response)
        {
            // SameSite=None lets browsers send these cookies on requests that start on another
            // site, such as the issuer's return to ProcessACS.aspx, and browsers accept None only
            // together with Secure; every non-null cookie gets both.
            int count = response.Cookies.Count;
            for (int i = 0; i < count; i++)
            {
                var c = response.Cookies[i];
                if (c == null) continue;
                // Force flags that matter for cross-site cookies
                c.Secure = true;
                c.SameSite = System.Web.SameSiteMode.None;
            }
        }

        /// <summary>
        /// Works on one Set-Cookie string: an existing SameSite value is replaced or one is
        /// appended, then Secure is appended if absent. For example, id=1; path=/ becomes id=1;
        /// path=/; SameSite=None; Secure, and id=1; SameSite=Lax; Secure becomes id=1;
        /// SameSite=None; Secure. Null or empty input is returned unchanged.
        /// </summary>
        private static string FixSameSiteCookie(string cookie)
        {
            if (string.IsNullOrEmpty(cookie)) return cookie;

            string updated;
            if (System.Text.RegularExpressions.Regex.IsMatch(cookie, "SameSite=", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                // [^;]* takes the value up to the next semicolon, so every SameSite attribute in
                // the string is rewritten.
                updated = System.Text.RegularExpressions.Regex.Replace(cookie, "SameSite=[^;]*", "SameSite=None", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            else
            {
                updated = cookie + "; SameSite=None";
            }

            // Ensure Secure attribute is present; if not, append
            if (!System.Text.RegularExpressions.Regex.IsMatch(updated, "(^|;\\s*)Secure(\\s*;|\\s*$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                // The check above needs Secure as an attribute of its own, at the start or after a
                // semicolon and followed by a semicolon or the end, in any letter case.
                updated = updated + "; Secure";
            }

            return updated;
        }
    }
}
