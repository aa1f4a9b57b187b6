/*
 * Holds plain data types for the gateway's initiate-authentication call. Only the request type is
 * [Serializable], so it can go through binary serialization.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace SolsaRa
{
    [Serializable]
    public class InitiateAuthenticationRequest
    {
        /// <summary>
        /// Public field whose default is sent as apiOperation in the request body.
        /// </summary>
        public String APIOperation = "INITIATE_AUTHENTICATION";
        public String SessionId { get; set; }
        public string OrderCurrency { get; set; }
        public string TransactionId { get; set; }
        public string OrderId { get; set; }
        public string AuthenticationChannel { get; set; }
        public string Amount { get; set; }
    }

    public class InitiateAuthenticationResponse
    {
        public string AuthenticationVersion { get; set; }
        public string Authentication3DS2MethodSupported { get; set; }
        public string TransactionAuthenticationStatus { get; set; }
        public string ResponseGatewayRecommendation { get; set; }
    }
}
