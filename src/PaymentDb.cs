/*
 * Reads the total of approved payment amounts since a given date from one SQL Server table.
 * FeeRule.Decide calls it to compare that total against the yearly threshold.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace SolsaRa
{
    /// <summary>
    /// Data-access helpers that query the SolsaRa payment database. Connection is
    /// obtained from the "SolsaRaDb" connection string in the configuration.
    /// </summary>
    public static class PaymentDb
    {
        /// <summary>
        /// Sum of successfully charged amounts for payments dated on or after
        /// <paramref name="since"/>. Only approved transactions are counted
        /// (RESULT = 'SUCCESS').
        /// Returns 0 if the sum cannot be obtained, so the gateway falls back to
        /// "no fee" instead of throwing.
        /// </summary>
        public static decimal GetYearToDateChargedAmount(DateTime since)
        {
            try
            {
                ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["SolsaRaDb"];
                // A missing or empty connection string is logged and treated as a zero total
                // rather than as an error.
                if (cs == null || string.IsNullOrEmpty(cs.ConnectionString))
                {
                    Logger.WriteLog("PaymentDb.GetYearToDateChargedAmount: connection string 'SolsaRaDb' is not configured. Returning 0 (no fee applied).");
                    return 0m;
                }

                using (SqlConnection conn = new SqlConnection(cs.ConnectionString))
                using (SqlCommand cmd = new SqlCommand(
                    @"
SELECT ISNULL(SUM(AMOUNT), 0)
FROM [dbo].[BRALENEX_ONLINE_PAYMENT_MPGS]
WHERE PAYMENT_DATE >= @StartDate
  AND RESULT       = 'SUCCESS'", conn))
                {
                    // The date is passed as a typed parameter, so its time part is kept and the
                    // lower bound includes that exact instant.
                    cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = since;
                    // Fifteen-second limit; a timeout raises an exception, which the catch below
                    // turns into 0.
                    cmd.CommandTimeout = 15;

                    conn.Open();
                    object result = cmd.ExecuteScalar();
                    // ISNULL already turns an empty match into 0; the DBNull check also covers a
                    // null scalar.
                    decimal total = (result == null || result == DBNull.Value) ? 0m : Convert.ToDecimal(result);
                    Logger.WriteLog(string.Format(
                        "PaymentDb.GetYearToDateChargedAmount: since={0:yyyy-MM-dd} total={1}",
                        since, total));
                    return total;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("PaymentDb.GetYearToDateChargedAmount FAILED (returning 0): " + ex);
                return 0m;
            }
        }
    }
}
