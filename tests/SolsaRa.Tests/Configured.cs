/*
 * Runs FeeRule and PaymentDb in a fresh application domain whose configuration file is written
 * from the given XML, so each test sees only the settings it passes. With returns a proxy, and
 * Decide and YearToDate execute inside that domain.
 */
using System;
using System.Globalization;
using System.IO;

namespace SolsaRa.Tests
{
    /// <summary>FeeRule and PaymentDb in an application domain of their own, read from the given configuration.</summary>
    public class Configured : MarshalByRefObject
    {
        public static Configured With(string configuration)
        {
            // The random file name keeps configurations apart and also serves as the new domain's
            // friendly name.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(file, "<configuration>" + configuration + "</configuration>");
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file };
            AppDomain domain = AppDomain.CreateDomain(file, null, setup);
            // Because the class derives from MarshalByRefObject, the caller receives a proxy and
            // every later call runs in the new domain.
            return (Configured)domain.CreateInstanceAndUnwrap(typeof(Configured).Assembly.FullName, typeof(Configured).FullName);
        }

        public string Decide(double amount, string culture = "")
        {
            // The default empty name gives the invariant culture, so a plain Decide(100) runs with
            // a dot as decimal separator.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            FeeDecision decision = FeeRule.Decide(amount);
            // Gives, for example, "True 101.781": the flag, then the charged amount with three
            // decimals and a dot under any culture.
            return decision.FeeApplied + " " + decision.ChargedAmount.ToString("F3", CultureInfo.InvariantCulture);
        }

        public decimal YearToDate()
        {
            return PaymentDb.GetYearToDateChargedAmount(new DateTime(2026, 5, 1));
        }
    }
}
