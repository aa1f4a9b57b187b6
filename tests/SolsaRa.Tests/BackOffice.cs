/*
 * Gives the tests two ways into the back office: JSON posts to its payment Web API, whose base URL
 * comes from the site settings, and single SQL statements on its SQLite file under .run, run
 * through a python3 child process.
 */
using System.Diagnostics;
using System.IO;
using System.Net;

namespace SolsaRa.Tests
{
    /// <summary>The back-office stand-in that start.sh runs: its Web API and its SQLite database.</summary>
    public static class BackOffice
    {
        public const string Contact = "3f2b8c1e-6a4d-4b7e-9c21-5d8e7f6a1b20";
        public const string Invoice = "100234";

        public static string Call(string call, string json)
        {
            string baseUrl = SiteFixture.Setting("PaymentWebAPIUrl");
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The call name is appended straight after api/Payment/, so the configured base
                // URL must end with a slash.
                return client.UploadString(baseUrl + "api/Payment/" + call, json);
            }
        }

        /// <summary>Runs one SQL statement on the stand-in's database; the first row's values, joined by '|'.</summary>
        public static string Sql(string sql, params string[] values)
        {
            ProcessStartInfo start = new ProcessStartInfo("python3") { UseShellExecute = false, RedirectStandardOutput = true };
            // The trailing values are bound to the statement's ? placeholders, the commit keeps
            // writes, and no matching row prints an empty line, so the method returns an empty
            // string.
            start.Arguments = "-c \"import sqlite3, sys; db = sqlite3.connect(sys.argv[1]); row = db.execute(sys.argv[2], sys.argv[3:]).fetchone(); db.commit(); print('|'.join(map(str, row or ())))\" "
                + Path.Combine(SiteFixture.Root, ".run", "backoffice.db") + " \"" + sql + "\" " + string.Join(" ", values);
            using (Process python = Process.Start(start))
            {
                string output = python.StandardOutput.ReadToEnd().Trim();
                python.WaitForExit();
                return output;
            }
        }
    }
}
