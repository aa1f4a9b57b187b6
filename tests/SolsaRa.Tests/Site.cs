/*
 * SiteFixture makes sure the site answers at BaseUrl before the "Site" collection runs. It starts
 * start.sh only when the site does not answer and stops only a process it started itself. Browser
 * stands for one user: it keeps its own cookies and does not follow redirects, so tests can read
 * the status and Location. Root, Setting and PaymentLog give tests the repository's web.config and
 * the day's payment log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using Xunit;

namespace SolsaRa.Tests
{
    /// <summary>The running site: the one start.sh serves, started here when it does not answer.</summary>
    public sealed class SiteFixture : IDisposable
    {
        /// <summary>
        /// Found by walking up from the test binaries to the directory that holds start.sh.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// SITE_PORT overrides the default port 8080.
        /// </summary>
        public static readonly string BaseUrl = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("SITE_PORT") ?? "8080");
        /// <summary>
        /// Stays null when the site was already running, and Dispose then leaves it alone.
        /// </summary>
        private readonly Process site;

        public SiteFixture()
        {
            if (Answers()) return;
            site = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "start.sh")) { UseShellExecute = false });
            // Polls once a second for up to 240 tries, about four minutes. If the site still does
            // not answer, the tests fail on their own requests.
            for (int i = 0; i < 240 && !Answers(); i++) Thread.Sleep(1000);
        }

        public void Dispose()
        {
            if (site == null) return;
            // Sends SIGTERM through kill, then waits up to 30 seconds for the script to exit.
            Process.Start("kill", "-TERM " + site.Id).WaitForExit();
            site.WaitForExit(30000);
        }

        private static bool Answers()
        {
            // Only a 200 from the receipt page counts. Refused connections and timeouts throw and
            // count as not answering.
            try { return new Browser().Get("/Modules/AccountManagment/PaymentReceipt.aspx").Status == HttpStatusCode.OK; }
            catch (Exception) { return false; }
        }

        private static string FindRoot()
        {
            // TrimEnd('/') makes GetDirectoryName drop the last directory instead of only a
            // trailing slash.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static string Setting(string key)
        {
            // The key goes into the XPath as is. A key not present gives no element, and reading
            // its attribute throws.
            return XDocument.Load(Path.Combine(Root, "src", "web.config"))
                .XPathSelectElement("configuration/appSettings/add[@key='" + key + "']").Attribute("value").Value;
        }

        public static string PaymentLog()
        {
            // The log file is named from today's local date, for example PaymentLog_20260501.txt.
            return File.ReadAllText(Path.Combine(Root, "src", "App_Data", "PaymentLogs", "PaymentLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
        }
    }

    /// <summary>
    /// Creates one SiteFixture for all classes marked [Collection("Site")] and disposes it after
    /// the last of them.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }

    /// <summary>One user's browser: its own session cookie, redirects not followed.</summary>
    public class Browser
    {
        public class Reply
        {
            public HttpStatusCode Status;
            public string Body;
            /// <summary>
            /// Null when the response has no Location header.
            /// </summary>
            public string Location;
        }

        /// <summary>
        /// One client per Browser gives each its own cookie container, and thus its own session.
        /// The 120-second timeout leaves room for slow first page compiles.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromSeconds(120) };

        public Reply Get(string path)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, Address(path)));
        }

        public Reply Post(string path, string body, string contentType)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, Address(path)) { Content = new StringContent(body, Encoding.UTF8, contentType) });
        }

        /// <summary>A path of the site, or a whole address elsewhere, such as the gateway's.</summary>
        private static string Address(string path)
        {
            // Anything starting with "http" is taken as a full address; everything else is
            // appended to BaseUrl.
            return path.StartsWith("http") ? path : SiteFixture.BaseUrl + path;
        }

        private Reply Send(HttpRequestMessage request)
        {
            // Blocks until the reply arrives. Error statuses such as 404 are returned, not thrown,
            // so tests can assert on them.
            HttpResponseMessage response = client.SendAsync(request).Result;
            return new Reply
            {
                Status = response.StatusCode,
                Body = response.Content.ReadAsStringAsync().Result,
                Location = response.Headers.Location != null ? response.Headers.Location.OriginalString : null
            };
        }
    }
}
