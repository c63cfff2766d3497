/*
 * Posts JSON to the collector with HttpClient and parses the reply into an object. Failures are
 * turned into NoConnectionException or StatusCodeException, which HttpResponseManager later maps
 * to response codes. GetWebProxy builds the proxy that callers pass to SendData as wp.
 * GetAgentBuilder picks the protocol, host and port for the collector URL from the current agent
 * config.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Util;
using DotNetAgent.BasicTypes;
using System.Security.Cryptography;

using WelreRel.DotNetAgent.Logging;


namespace DotNetAgent.Communication
{
    public class HttpSendData
    {

        private const string METHOD = "POST";
        /// <summary>
        /// Fallback collector host, used only on the license-key path of GetAgentBuilder when no
        /// ApmHost is configured.
        /// </summary>
        private const string HOST = "collector.apm.example";

        /// <summary>
        /// Sends data.ToString() as a UTF-8 JSON body and blocks until the reply arrives, with a
        /// one-minute timeout. It returns the parsed JSON only for 200 OK and returns null for any
        /// other status; it throws for failures instead of returning a code.
        /// </summary>
        public static object SendData(string url, object data, bool isHttps, IWebProxy wp)
        {
            object obj = null;             
            // Declared outside the try so that the catch blocks can tell whether a reply was
            // received and the finally block can dispose it.
            HttpResponseMessage response = null;
            try
            {
                var httpClientHandler = new HttpClientHandler();
                if (isHttps)
                {
                    // ServicePointManager.SecurityProtocol is a process-wide static setting, so
                    // this assignment also affects other connections in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; // TLS1.1 and  TLS1.2
                    // The callback accepts a server certificate only when the platform reported no
                    // SSL policy errors.
                    httpClientHandler.ServerCertificateCustomValidationCallback += (message, certificate2, chain, sslPolicyErrors) =>
                    {
                        return ValidateCertificate(message, certificate2, chain, sslPolicyErrors);
                    };
                }
                if (wp != null)
                {
                    httpClientHandler.UseProxy = true;
                    httpClientHandler.Proxy = wp;
                    // The custom WebProxy below returns the same URI for every destination, so
                    // this logs the configured proxy address.
                    AgentLogger.Instance.Log.DebugFormat("Behind proxy.. {0}", wp.GetProxy(new Uri(url)).ToString());
                }
                var client = new HttpClient(httpClientHandler);
                client.Timeout = System.TimeSpan.FromMinutes(1);
                
                // A null data throws a NullReferenceException here; no response exists yet, so the
                // general catch turns it into a NoConnectionException.
                HttpContent content = new StringContent(data.ToString(), Encoding.UTF8, "application/json");
                DateTime dt1 = DateTime.Now;

                // The call blocks the calling thread. If the timeout elapses, HttpClient throws,
                // and the general catch handles it with response still null.
                response = client.PostAsync(url, content).GetAwaiter().GetResult();
                
                DateTime dt2 = DateTime.Now;
                // Wall-clock time from DateTime.Now, used only for the debug log.
                TimeSpan ts = dt2 - dt1;
                AgentLogger.Instance.Log.DebugFormat("Time taken to get response is {0}", ts.TotalMilliseconds.ToString());
                // A non-OK status does not throw; obj stays null and the response is still
                // disposed in finally.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseMessage= response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    AgentLogger.Instance.Log.DebugFormat("Agent received response from server {0}", responseMessage);
                    obj = JSONAdaptor.JSONFormatter.Instance.ToObject(responseMessage);
                }

            }
            catch (WebException wEx)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("WebException while sending data to server. {0}", wEx.Message);
                // Passes false for the flag that the general catch sets from whether a proxy is in
                // use.
                throw new NoConnectionException(false, "WebException thrown, but response in webexception is null. Message: "+ wEx.Message);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in Response {0}", ex.GetType().ToString());
                // A non-null response means the request completed and the failure came later, for
                // example while reading or parsing the body. In that case the HTTP status travels
                // in a StatusCodeException, which CheckStatusCodeException maps to AgentShutdown
                // for any status except 504.
                if (response != null)
                {
                    
                    AgentLogger.Instance.Log.ErrorFormat("Response is HttpWebResponse. {0}-{1}",ex.Message, response.StatusCode.ToString());
                    throw new StatusCodeException(response.StatusCode, ex.Message);              
                }
                if (wp != null)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Response is null. Proxy may not be reachable, please check proxy connectivity.. {0}", ex.Message);
                }
                else
                {
                    AgentLogger.Instance.Log.ErrorFormat("Response is null. {0}", ex.Message);
                }
                // The flag is true exactly when a proxy was supplied, matching the two log
                // messages above.
                throw new NoConnectionException(wp != null ? true : false, ex.Message);
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                }
            }
            return obj;
        }

        private static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns a proxy for host:port, adding credentials only when both user and password are
        /// non-empty. If construction throws, the exception is logged and the method returns null,
        /// or a proxy without credentials if the failure came later.
        /// </summary>
        public static IWebProxy GetWebProxy(string host, int port, string user, string password,string licenseKey)
        {
            IWebProxy wp = null;
            try
            {
                AgentLogger.Instance.Log.DebugFormat("host: {0}, port:{1}, ", host, port);
                wp = new WebProxy (host, port);

                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password))
                {
                    string decryptpwd;
                    try
                    {
                        // The stored password is decrypted with AES, using the license key as an
                        // input.
                        decryptpwd = PasswordConverter.DecryptPasswordAES(password, licenseKey, "");
                    }
                    catch (Exception)
                    {
                        // If decryption throws, the value is used as given, so a plain-text
                        // password still works.
                        decryptpwd = password;
                    }
                    wp.Credentials= new NetworkCredential(user, decryptpwd);
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while creating WebProxy. {0}", e.Message);
                AgentLogger.Instance.Log.CriticalErrorFormat("st: {0}", e.StackTrace.ToString());
            }

            return wp;
        }

        /// <summary>
        /// Returns null on the no-license path when the APM host or port is missing, so callers
        /// must handle a null builder.
        /// </summary>
        public static AgentUrlBuilder GetAgentBuilder(StringBuilder uri, IConfigurationManager configManager)
        {

            AgentUrlBuilder builder = null;

            IAgentConfig agentConfig = configManager.GetCurrentConfig<IAgentConfig>();
            ICollectorInfo collectorInfo = agentConfig.CollectorInfo;

            // If no protocol is configured the result is https; otherwise HttpsProtocol chooses.
            // For example, IsProtocolAvailable=true with HttpsProtocol=false gives "http".
            string protocol = configManager.GetCurrentConfig<IAgentConfig>().IsProtocolAvailable? configManager.GetCurrentConfig<IAgentConfig>().HttpsProtocol ? "https" : "http" : "https";

            if (!configManager.GetCurrentConfig<IAgentConfig>().IsLicenseKeyAvailable)
            {
                if (configManager.GetCurrentConfig<IAgentConfig>().IsApmHostAvailable && configManager.GetCurrentConfig<IAgentConfig>().IsApmPortAvailable)
                {
                    builder = new AgentUrlBuilder(protocol, collectorInfo.ApmHost, collectorInfo.ApmPort, uri.ToString());
                }
                else
                {
                    AgentLogger.Instance.Log.CriticalError("Apm host or port is not available.Please specify the Apm host and port for agent to connect.");
                }
            }
            else
            {
                // An empty license key is only logged; a builder is still created below.
                if (string.IsNullOrEmpty(collectorInfo.LicenseKey))
                {
                    AgentLogger.Instance.Log.CriticalError("license key is empty. Please specify the license key.");
                }

                string ApmHost = collectorInfo.ApmHost;
                if (string.IsNullOrEmpty(ApmHost))
                {
                    ApmHost = HOST;
                }
                // This path passes no port to the builder, unlike the host-and-port path above.
                builder = new AgentUrlBuilder(protocol, ApmHost, uri.ToString());
            }
            return builder;
        }
    }

    /// <summary>
    /// Routes every destination through one fixed proxy URI and never bypasses it. Inside this
    /// namespace the name WebProxy resolves to this class rather than System.Net.WebProxy, so the
    /// call in GetWebProxy uses it.
    /// </summary>
    public class WebProxy : IWebProxy
    {
        public WebProxy(string host, int port) : this(new Uri("http://" + host + ":" + port.ToString(CultureInfo.InvariantCulture)))
        {
            this.host = host;
            this.port = port;
        } 

        /// <summary>
        /// Only the URI built from these values is used by GetProxy.
        /// </summary>
        string host;
        int port;
       
        public WebProxy(Uri proxyUri)
        {
            this.ProxyUri = proxyUri;
        }
        public Uri ProxyUri { get; private set; }
        public ICredentials Credentials { get; set; }
        public Uri GetProxy(Uri destination)
        {
            return ProxyUri;
        }

        public bool IsBypassed(Uri host)
        {
            return false;
        }
    }
}
