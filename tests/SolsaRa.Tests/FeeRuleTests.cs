/*
 * Checks the fee decision and the year-to-date total through Configured, with each test building
 * its own domain from appSettings and connection strings. No database is needed.
 */
using Xunit;

namespace SolsaRa.Tests
{
    public class FeeRuleTests
    {
        // with no connection string the year's total is 0, here equal to the threshold
        private const string NoDatabase = "<appSettings><add key='FeeYearlyFreeThreshold' value='0' /><add key='FeeDivisor' value='0.9825' />";

        [Fact]
        public void TotalEqualToTheThresholdAppliesTheFee()
        {
            Configured rule = Configured.With(NoDatabase + "<add key='FeeRuleEnabled' value='true' /></appSettings>");
            // 100 / 0.9825 = 101.78117…, which F3 rounds to 101.781, and the fee applies.
            Assert.Equal("True 101.781", rule.Decide(100));
        }

        [Fact]
        public void DivisorWrittenWithADotHoldsUnderACommaCulture()
        {
            Configured rule = Configured.With(NoDatabase + "<add key='FeeRuleEnabled' value='true' /></appSettings>");
            // de-DE uses a comma as decimal separator, so the same 101.781 shows the divisor
            // "0.9825" is read without the current culture.
            Assert.Equal("True 101.781", rule.Decide(100, "de-DE"));
        }

        [Fact]
        public void RuleOffChargesTheEnteredAmount()
        {
            Configured rule = Configured.With(NoDatabase + "<add key='FeeRuleEnabled' value='false' /></appSettings>");
            // With the rule off, the entered 100 comes back unchanged.
            Assert.Equal("False 100.000", rule.Decide(100));
        }

        [Fact]
        public void YearToDateIsZeroWithoutConnectionStringOrServer()
        {
            Assert.Equal(0m, Configured.With("").YearToDate());
            // Loopback port 9 with a 3-second timeout gives a connection that fails quickly. The
            // expected total is still 0.
            Configured noServer = Configured.With("<connectionStrings><add name='SolsaRaDb' connectionString='Data Source=127.0.0.1,9;Initial Catalog=SolsaRa;User ID=a;Password=b;Encrypt=false;Connect Timeout=3' /></connectionStrings>");
            Assert.Equal(0m, noServer.YearToDate());
        }
    }
}
