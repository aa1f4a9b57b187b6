/*
 * The gateway merchant's settings, read from web.config. GatewayUrl is set by each caller to the
 * order and transaction address it sends to.
 */
using System.Configuration;

namespace SolsaRa
{
    /// <summary>
    /// The verb handed to Connection with a request; Check3DS2 uses PUT for AUTHENTICATE_PAYER.
    /// </summary>
    public enum HTTPMethods
    {
        GET,
        PUT,
        POST
    }

    public class Merchant
    {
        public string GatewayHost { get; set; }
        public string Version { get; set; }
        public string MerchantId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string GatewayUrl { get; set; }
        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxyDomain { get; set; }

        /// <summary>
        /// Reads the settings afresh each time a Merchant is built, and a missing key leaves its
        /// property null. GatewayUrl is not set here; the caller fills it in.
        /// </summary>
        public Merchant()
        {
            GatewayHost = ConfigurationManager.AppSettings["GatewayHost"];
            Version = ConfigurationManager.AppSettings["GatewayVersion"];
            MerchantId = ConfigurationManager.AppSettings["MerchantId"];
            Username = ConfigurationManager.AppSettings["MerchantUsername"];
            Password = ConfigurationManager.AppSettings["MerchantPassword"];
            // Only the exact lowercase string true turns the proxy on; True, or a missing key,
            // gives false.
            UseProxy = ConfigurationManager.AppSettings["UseProxy"] == "true";
            ProxyHost = ConfigurationManager.AppSettings["ProxyHost"];
            ProxyUser = ConfigurationManager.AppSettings["ProxyUser"];
            ProxyPassword = ConfigurationManager.AppSettings["ProxyPassword"];
            ProxyDomain = ConfigurationManager.AppSettings["ProxyDomain"];
        }
    }
}
