/*
 * Reports an IP address, either the client host address of a given HTTP request or, with no
 * request, one from the local machine's own DNS host entry.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;
using System.Web;


using System.Web.SessionState;
using System.Security.Cryptography;
using SolsaRa.DTO_s;
using SolsaRa.ConsumeWebAPI;

namespace SolsaRa
{
    /// <summary>
    /// Set of methods that retrieve system and network configurations 
    /// </summary>
    public static class SystemSettingsInfo
    {
        public static string GetIpAddress(HttpRequest request)
        {
            return request.UserHostAddress;
        }


        public static string GetIpAddress()
        {
            if (!NetworkInterface.GetIsNetworkAvailable()) return null;

            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Only an IPv4 address is taken, the first in the list; with none, or with no network,
            // the result is null.
            var ip = host.AddressList.FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork);
            if (ip != null) return ip.ToString();

            return null;
        }


    }
}
