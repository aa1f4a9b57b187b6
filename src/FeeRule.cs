/*
 * Decides, for each payment, whether to gross up the amount. Every property read fetches
 * AppSettings anew. Decide reads enablement, threshold and divisor, asks PaymentDb for the
 * approved total since QueryStartDate, and returns a FeeDecision holding both the inputs and the
 * outcome.
 */
using System;
using System.Configuration;
using System.Globalization;

namespace SolsaRa
{
    /// <summary>
    /// Implementation of the yearly-transaction fee rule.
    ///
    /// Rule (configured via AppSettings):
    ///   FeeRuleEnabled                 = "true"  -> rule is active; otherwise charge
    ///                                    exactly what the caller entered.
    ///   FeeYearlyFreeThreshold         = 200000  -> sum of charged amounts that is free of fee.
    ///   FeeDivisor                     = 0.9825  -> formula is  charged = amount / divisor.
    ///   FeeRuleStartDate               = 2026-05-01 -> the threshold counts only
    ///                                    transactions from this date onward.
    ///
    /// Decision logic:
    ///   1. enteredAmount = caller-supplied Amount.
    ///   2. ytd           = SUM(PAYMENT_DATE >= QueryStartDate, RESULT = 'SUCCESS')
    ///   3. if ytd >= threshold -> feeApplied = true,  charged = enteredAmount / divisor
    ///      else                -> feeApplied = false, charged = enteredAmount
    /// </summary>
    public static class FeeRule
    {
        public static bool IsEnabled
        {
            get
            {
                string s = ConfigurationManager.AppSettings["FeeRuleEnabled"];
                bool enabled;
                // Missing or unparseable text counts as disabled; bool.TryParse ignores case and
                // surrounding white space, so " TRUE " enables the rule.
                return !string.IsNullOrEmpty(s) && bool.TryParse(s, out enabled) && enabled;
            }
        }

        /// <summary>
        /// Yearly free threshold (YTD charged amount), read from the configuration.
        /// </summary>
        public static decimal YearlyFreeThreshold
        {
            get
            {
                string s = ConfigurationManager.AppSettings["FeeYearlyFreeThreshold"];
                decimal value;
                // Parsed with the current culture; a missing or unparseable value falls back to
                // 200000.
                return decimal.TryParse(s, out value) ? value : 200000m;
            }
        }

        /// <summary>
        /// Kept as a double to divide the double amounts; it uses the same fallback pattern as the
        /// threshold.
        /// </summary>
        public static double Divisor
        {
            get
            {
                string s = ConfigurationManager.AppSettings["FeeDivisor"];
                double value;
                return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.9825;
            }
        }

        /// <summary>
        /// Date from which transactions count toward the threshold, read from the
        /// configuration.
        /// </summary>
        public static DateTime RuleStartDate
        {
            get
            {
                string s = ConfigurationManager.AppSettings["FeeRuleStartDate"];
                DateTime v;
                // Parsed with the current culture; missing or unparseable text uses the built-in
                // default.
                return DateTime.TryParse(s, out v) ? v : new DateTime(2026, 5, 1);
            }
        }

        /// <summary>
        /// Lower bound passed to the DB query: max(Jan 1 of current year, RuleStartDate).
        /// </summary>
        public static DateTime QueryStartDate
        {
            get
            {
                DateTime janFirst = new DateTime(DateTime.Now.Year, 1, 1);
                // In the start date's own year, the start date is later than January 1 and wins.
                // In any later year January 1 wins, so the total restarts each calendar year.
                // DateTime.Now gives local time.
                return janFirst > RuleStartDate ? janFirst : RuleStartDate;
            }
        }

        /// <summary>
        /// Decide the amount to bill and record the decision.
        ///
        /// <paramref name="enteredAmount"/> is the value sent by the client,
        /// before any fee adjustment is applied by this gateway.
        /// </summary>
        public static FeeDecision Decide(double enteredAmount)
        {
            // The defaults describe the no-fee outcome, so the early return below already hands
            // back a complete decision.
            FeeDecision decision = new FeeDecision
            {
                EnteredAmount = enteredAmount,
                ChargedAmount = enteredAmount,
                FeeApplied    = false,
                YtdTotalBefore = 0m,
                Threshold      = YearlyFreeThreshold,
                Divisor        = Divisor,
                RuleEnabled    = IsEnabled
            };

            // Rule administratively disabled -> always charge the entered amount.
            if (!decision.RuleEnabled) return decision;

            // Calendar-year window, plus the configured start date floor.
            decision.YtdTotalBefore = PaymentDb.GetYearToDateChargedAmount(QueryStartDate);

            // The comparison is inclusive: a total exactly equal to the threshold already triggers
            // the fee.
            if (decision.YtdTotalBefore >= decision.Threshold)
            {
                decision.FeeApplied   = true;
                // Grosses up by division, e.g. 100 / 0.9825 ≈ 101.7812, giving a FeeAmount of
                // about 1.7812; the result is not rounded here.
                decision.ChargedAmount = enteredAmount / Divisor;
            }

            return decision;
        }
    }

    /// <summary>
    /// Records one decision: the settings read at decision time plus the outcome. YtdTotalBefore
    /// stays 0 when the rule is disabled.
    /// </summary>
    public class FeeDecision
    {
        public double  EnteredAmount  { get; set; }
        public double  ChargedAmount  { get; set; }
        public bool    FeeApplied     { get; set; }
        public decimal YtdTotalBefore { get; set; }
        public decimal Threshold      { get; set; }
        public double  Divisor        { get; set; }
        public bool    RuleEnabled    { get; set; }

        public double FeeAmount
        {
            // Zero when no fee was applied, since both amounts are then equal.
            get { return ChargedAmount - EnteredAmount; }
        }
    }
}
