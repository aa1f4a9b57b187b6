/*
 * Sends JSON to the merchant's configured gateway URL with basic authentication and TLS 1.2
 * selected, and returns the reply body as text. Each public method builds its own HttpWebRequest
 * from the Merchant given to the constructor. Before that, it sets static ServicePointManager
 * options and, when configured, the process-wide default proxy, so these settings also reach every
 * other request in the process. Bodies are sent and replies read as ISO-8859-1. The methods differ
 * in how they handle an HTTP error reply: SendTransaction logs and rethrows,
 * SendAuthenticationPayerTransaction returns the error body, and GetTransaction returns either the
 * error body or an error-details text.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace SolsaRa
{
    public class Connection
    {
        /// <summary>
        /// Supplies the gateway URL, credentials and proxy settings; it is read again on every
        /// call, so changes to the merchant object apply to the next request.
        /// </summary>
        Merchant _merchant;

        public Connection(Merchant merchant)
        {
            _merchant = merchant;
        }

        /// <summary>
        /// Writes data as the request body, using PUT unless POST is asked for, and returns the
        /// reply body. An HTTP error reply is logged with its body and the exception is rethrown,
        /// so the caller gets no response string in that case.
        /// </summary>
        public string SendTransaction(string data, HTTPMethods httpMethod = HTTPMethods.PUT)
        {
            String response = string.Empty;

            ServicePointManager.Expect100Continue = true;
            // These ServicePointManager properties are static, so they change behaviour for all
            // later connections in the application domain, not just this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Accepts the server certificate only when no SslPolicyErrors flag is set, that is,
            // when chain, name and availability checks all passed.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };

            if (_merchant.UseProxy)
            {
                // The second argument bypasses the proxy for local addresses.
                WebProxy proxy = new WebProxy(_merchant.ProxyHost, true);
                // Without a proxy user the proxy is used with no credentials; a domain is added
                // only when one is configured.
                if (!String.IsNullOrEmpty(_merchant.ProxyUser))
                {
                    if (String.IsNullOrEmpty(_merchant.ProxyDomain))
                    {
                        proxy.Credentials = new NetworkCredential(_merchant.ProxyUser, _merchant.ProxyPassword);
                    }
                    else
                    {
                        proxy.Credentials = new NetworkCredential(_merchant.ProxyUser, _merchant.ProxyPassword, _merchant.ProxyDomain);
                    }
                }
                // DefaultWebProxy is process-wide and stays in effect for later requests made by
                // any code in the process, including calls where UseProxy is false.
                WebRequest.DefaultWebProxy = proxy;
            }

            // The request always targets GatewayUrl itself; no path or query is added here.
            HttpWebRequest httpWebRequest = WebRequest.Create(_merchant.GatewayUrl) as HttpWebRequest;
            // Parsing the data here means malformed JSON throws before any connection is opened
            // and outside the try block, so this method does not log it.
            Json.BuildNVCFromJson(data);

            // Any value other than POST, including GET, is sent as PUT.
            switch (httpMethod)
            {
                case HTTPMethods.POST:
                    httpWebRequest.Method = "POST";
                    break;
                default:
                    httpWebRequest.Method = "PUT";
                    break;
            }
            httpWebRequest.ContentType = "application/json; charset=iso-8859-1";
            // The credentials are Base64 of "username:password" in ASCII, with non-ASCII
            // characters turned into '?'; for example, user "a" and password "b" give "YTpi".
            string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes(_merchant.Username + ":" + _merchant.Password));
            httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);

            byte[] encodedData = Encoding.UTF8.GetBytes(data);
            // This array holds ISO-8859-1 bytes, matching the declared charset;
            // characters outside that code page are replaced by the encoding's fallback character.
            byte[] isoEncodedData = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding("iso-8859-1"), encodedData);
            // ContentLength must equal the converted byte count written below, not the UTF-8
            // count; for "é" these are 1 and 2.
            httpWebRequest.ContentLength = isoEncodedData.Length;
            // This per-host setting overrides the global true set above, so the body goes out
            // without waiting for a 100 Continue reply.
            httpWebRequest.ServicePoint.Expect100Continue = false;

            try
            {
                // The body must be written and its stream closed before GetResponse is called.
                using (Stream dataStream = httpWebRequest.GetRequestStream())
                {
                    dataStream.Write(isoEncodedData, 0, isoEncodedData.Length);
                }

                try
                {
                    using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                    {
                        // The reply is decoded as ISO-8859-1 whatever charset the server declares.
                        StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("iso-8859-1"));
                        response = reader.ReadToEnd();
                    }
                }
                catch (WebException wex) when (wex.Response != null)
                {
                    Logger.WriteLog("Method : SendTransaction --> Web Exception Details: " + wex);
                    // GetResponse raises WebException for HTTP error statuses too; its Response
                    // carries the server's error body, which is read here for the log.
                    using (var stream = new StreamReader(wex.Response.GetResponseStream(), Encoding.GetEncoding("iso-8859-1")))
                    {
                        response = stream.ReadToEnd();
                    }
                    Logger.WriteLog("Method : SendTransaction --> Web Exception Body: " + response);
                    // Rethrowing here passes the exception to the outer catch. An HTTP error is
                    // therefore logged twice: once with its body, and once with address, headers
                    // and submitted data.
                    throw wex;
                }

                return response;
            }
            catch (Exception ex)
            {
                // Headers go through LoggableHeaders, so the Authorization value stays out of the
                // log; the submitted data is logged in full.
                string errdetails = ex.Message + "\n\naddress:\n" + httpWebRequest.Address.ToString() + "\n\nheader:\n" + LoggableHeaders(httpWebRequest) + "data submitted:\n" + data;
                Logger.WriteLog("Method : SendTransaction --> Exception Details: " + ex);
                Logger.WriteLog("Method : SendTransaction --> Exception Additional Details: " + errdetails);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same request as SendTransaction, but an HTTP error reply is logged and its
        /// body returned as if it were a normal reply. Callers must inspect the returned JSON to
        /// tell success from failure; only other failures are rethrown.
        /// </summary>
        public string SendAuthenticationPayerTransaction(string data, HTTPMethods httpMethod = HTTPMethods.PUT)
        {
            String response = string.Empty;

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };

            if (_merchant.UseProxy)
            {
                WebProxy proxy = new WebProxy(_merchant.ProxyHost, true);
                if (!String.IsNullOrEmpty(_merchant.ProxyUser))
                {
                    if (String.IsNullOrEmpty(_merchant.ProxyDomain))
                    {
                        proxy.Credentials = new NetworkCredential(_merchant.ProxyUser, _merchant.ProxyPassword);
                    }
                    else
                    {
                        proxy.Credentials = new NetworkCredential(_merchant.ProxyUser, _merchant.ProxyPassword, _merchant.ProxyDomain);
                    }
                }
                WebRequest.DefaultWebProxy = proxy;
            }

            HttpWebRequest httpWebRequest = WebRequest.Create(_merchant.GatewayUrl) as HttpWebRequest;
            Json.BuildNVCFromJson(data);

            switch (httpMethod)
            {
                case HTTPMethods.POST:
                    httpWebRequest.Method = "POST";
                    break;
                default:
                    httpWebRequest.Method = "PUT";
                    break;
            }
            httpWebRequest.ContentType = "application/json; charset=iso-8859-1";
            string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes(_merchant.Username + ":" + _merchant.Password));
            httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);

            byte[] encodedData = Encoding.UTF8.GetBytes(data);
            byte[] isoEncodedData = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding("iso-8859-1"), encodedData);
            httpWebRequest.ContentLength = isoEncodedData.Length;
            httpWebRequest.ServicePoint.Expect100Continue = false;

            try
            {
                using (Stream dataStream = httpWebRequest.GetRequestStream())
                {
                    dataStream.Write(isoEncodedData, 0, isoEncodedData.Length);
                }

                try
                {
                    using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                    {
                        StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("iso-8859-1"));
                        response = reader.ReadToEnd();
                    }
                }
                catch (WebException wex) when (wex.Response != null)
                {
                    Logger.WriteLog("Method : SendAuthenticationPayerTransaction --> Web Exception Details: " + wex);
                    using (var stream = new StreamReader(wex.Response.GetResponseStream(), Encoding.GetEncoding("iso-8859-1")))
                    {
                        response = stream.ReadToEnd();
                    }
                    Logger.WriteLog("Method : SendAuthenticationPayerTransaction --> Web Exception Body: " + response);
                    return response;
                }

                return response;
            }
            catch (Exception ex)
            {
                string errdetails = ex.Message + "\n\naddress:\n" + httpWebRequest.Address.ToString() + "\n\nheader:\n" + LoggableHeaders(httpWebRequest) + "data submitted:\n" + data;
                Logger.WriteLog("Method : SendAuthenticationPayerTransaction --> Exception Details: " + ex);
                Logger.WriteLog("Method : SendAuthenticationPayerTransaction --> Exception Additional Details: " + errdetails);
                throw ex;
            }
        }

        /// <summary>
        /// Issues a GET to GatewayUrl with no body and does not rethrow. An HTTP error returns the
        /// error body, and any other failure inside the try returns the error-details text built
        /// below. The caller therefore receives either the server's text or a plain-text error.
        /// </summary>
        public string GetTransaction()
        {
            String response = string.Empty;

            // Unlike the send methods, this leaves SecurityProtocol and the global
            // Expect100Continue as earlier calls in the process set them.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };

            if (_merchant.UseProxy)
            {
                WebProxy proxy = new WebProxy(_merchant.ProxyHost, true);
                if (!String.IsNullOrEmpty(_merchant.ProxyUser))
                {
                    if (String.IsNullOrEmpty(_merchant.ProxyDomain))
                    {
                        proxy.Credentials = new NetworkCredential(_merchant.ProxyUser, _merchant.ProxyPassword);
                    }
                    else
                    {
                        proxy.Credentials = new NetworkCredential(_merchant.ProxyUser, _merchant.ProxyPassword, _merchant.ProxyDomain);
                    }
                }
                WebRequest.DefaultWebProxy = proxy;
            }

            HttpWebRequest httpWebRequest = WebRequest.Create(_merchant.GatewayUrl) as HttpWebRequest;

            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = "application/json; charset=iso-8859-1";
            string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes(_merchant.Username + ":" + _merchant.Password));
            httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);
            httpWebRequest.ServicePoint.Expect100Continue = false;

            try
            {
                try
                {
                    using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                    {
                        StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("iso-8859-1"));
                        response = reader.ReadToEnd();
                    }
                }
                catch (WebException wex) when (wex.Response != null)
                {
                    using (var stream = new StreamReader(wex.Response.GetResponseStream(), Encoding.GetEncoding("iso-8859-1")))
                    {
                        response = stream.ReadToEnd();
                    }
                    Logger.WriteLog("Method : GetTransaction --> Web Exception Details: " + wex);
                    Logger.WriteLog("Method : GetTransaction --> Web Exception Body: " + response);
                }

                return response;
            }
            catch (Exception ex)
            {
                // No data is included because a GET sends none; this text becomes the return
                // value.
                string errdetails = ex.Message + "\n\naddress:\n" + httpWebRequest.Address.ToString() + "\n\nheader:\n" + LoggableHeaders(httpWebRequest);
                Logger.WriteLog("Method : GetTransaction --> Web Exception Details: " + ex);
                Logger.WriteLog("Method : GetTransaction --> Web Exception Body: " + errdetails);
                return errdetails;
            }
        }

        /// <summary>
        /// Joins each header as "Name: value" with CRLF and ends with a blank line, e.g.
        /// "Content-Type: application/json; charset=iso-8859-1\r\n\r\n". Authorization is dropped
        /// using a case-insensitive match.
        /// </summary>
        private static string LoggableHeaders(HttpWebRequest request)
        {
            return string.Join("\r\n", request.Headers.AllKeys
                .Where(key => !string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase))
                .Select(key => key + ": " + request.Headers[key])) + "\r\n\r\n";
        }
    }
}
