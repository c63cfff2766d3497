/*
 * Sends agent data to the collector over HTTP or HTTPS. Each request goes to "/arh/<operation>",
 * and its query string carries the license key and the instance id. Connect posts agent,
 * environment and configuration details; Send posts payloads built by the base CreateData and then
 * moves the reporting window forward; SendConfiguration posts configuration changes. Responses and
 * the three known transport exceptions are turned into response codes by the HttpResponseManager.
 * Host details and the send.config and source.iis flags are read from, and written to, property
 * files found through AgentUtility paths.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.Communication.Response;
using DotNetAgent.Util;
using DotNetAgent.Util.Cloud;
using JSONAdaptor;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using DotNetAgent.BasicTypes.Exceptions;
using System.Net;
using System.IO;
using DotNetAgent;

namespace DotNetAgent.Communication
{
    public class HttpCommunicationProtocol : CommunicationProtocol, IHttpCommunicationProtocol
    {
        /// <summary>
        /// Every service URL starts with this prefix followed by the operation name, for example
        /// "/arh/connect" or "/arh/data".
        /// </summary>
        const string ARH = "/arh/";
        public HttpCommunicationProtocol(IConfigurationManager configManager) : base(configManager)
        {
            ConfigManager = configManager;
            // The response manager gets this instance; it is also cast to
            // IExceptionResponseManager wherever a transport exception is mapped to a response
            // code.
            ResponseManager = new HttpResponseManager(this);
        }

        public string Protocol
        {
            get
            {
                // Defaults to "https" when the config has no protocol setting. Otherwise
                // HttpsProtocol picks "https" (true) or "http" (false).
                return ConfigManager.GetCurrentConfig<IAgentConfig>().IsProtocolAvailable ? ConfigManager.GetCurrentConfig<IAgentConfig>().HttpsProtocol ? "https" : "http" : "https";
            }
        }

        public bool IsHttpsProtocol
        {
            get
            {
                // Same decision as Protocol, but as the flag passed to HttpSendData.SendData.
                return ConfigManager.GetCurrentConfig<IAgentConfig>().IsProtocolAvailable ? ConfigManager.GetCurrentConfig<IAgentConfig>().HttpsProtocol : true;
            }
        }
        public override IResponseManager ResponseManager
        {
            get;
            protected set;
        }

        public IConfigurationManager ConfigManager
        {
            get;
            protected set;
        }

        

        /// <summary>
        /// When true, a non-empty license key must go into every query string, or GetArhQueryString
        /// throws.
        /// </summary>
        public bool IsLicenseKeyAvailable
        {
            get
            {
                return ConfigManager.GetCurrentConfig<IAgentConfig>().IsLicenseKeyAvailable;
            }
        }

        /// <summary>
        /// Must run before Send or SendConfiguration. Without AgentInstanceInfo no instance id is
        /// available, and GetArhQueryString(true) then throws, so those calls fail and log instead
        /// of sending.
        /// </summary>
        public override void Initialize(string instanceName)
        {
            StringBuilder instanceInfoFile = new StringBuilder();
            // AgentInstanceInfo reads the instance id from this file.
            instanceInfoFile.Append(AgentUtility.GetDotNetAgentPath()).Append(AgentUtility.PATHSEPERATOR).Append("apminsight.net.info");
            AgentInstanceInfo = new AgentInstanceInfo(string.Empty, instanceInfoFile.ToString());
        }

        /// <summary>
        /// Posts connection info to "/arh/connect" and returns the mapped response code together
        /// with the raw result. The code can be null when a failure happens outside the three
        /// handled transport exceptions and outside the query-string step.
        /// </summary>
        public override ICommunicationStatus Connect(object param)
        {
            IResponseCode resCode = null;
            object connectResult = null;
            DateTime startTime = DateTime.Now;
            try
            {
                IAPMApplicationConfig appServerConfig = ConfigManager.GetCurrentConfig<IAPMApplicationConfig>();
                IAgentConfig agentConfig = ConfigManager.GetCurrentConfig<IAgentConfig>();
                ICollectorInfo collectorInfo = agentConfig.CollectorInfo;

                StringBuilder serviceUrl = new StringBuilder(ARH).Append("connect");

                try
                {
                    // Connect passes false because it does not need an instance id, so only a
                    // missing license key can fail here.
                    serviceUrl.AppendFormat("{0}", GetArhQueryString(false));
                }
                catch (Exception)
                {
                    // Records a no-connection response code and then rethrows; the outer handler
                    // logs the error, and the returned status still carries this code.
                    resCode = (ResponseManager as IExceptionResponseManager).CheckNoConnection(new NoConnectionException(false, "License key not found"));
                    throw;
                }

                AgentUrlBuilder agentBuilder = HttpSendData.GetAgentBuilder(serviceUrl, ConfigManager);

                string appName = appServerConfig.ApplicationName;
                ApplicationType appType = ApplicationType.DOTNET;
                // An IAgent parameter overrides the configured application name and the default
                // DOTNET type.
                if (param is IAgent)
                {
                    appName = (param as IAgent).ApplicationName;
                    appType = (param as IAgent).ApplicationType;
                }
                object dataToSend = GetConnectionInfo(appName, appType);

                string jsonDataToSend = JSONFormatter.Instance.ToJSON(dataToSend);
                AgentLogger.Instance.Log.Info("Connecting to " + agentBuilder.Url);
                // The full payload is logged only when debug logging and ProtectedDebugMode are
                // both on.
                if (AgentLogger.Instance.Log.IsDebugEnabled && ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().ProtectedDebugMode)
                	AgentLogger.Instance.Log.DebugFormat("Data to send: {0}", jsonDataToSend.ToString());
                IWebProxy proxy = null;
                if (collectorInfo.IsBehindProxy)
                {
                    proxy = HttpSendData.GetWebProxy(collectorInfo.ProxyServerHost, collectorInfo.ProxyServerPort, collectorInfo.ProxyAuthUser, collectorInfo.ProxyAuthPassword, collectorInfo.LicenseKey);
                }
                else
                {
                    AgentLogger.Instance.Log.Debug("IsBehindProxy is false");
                }

                try
                {
                    connectResult = HttpSendData.SendData(agentBuilder.Url, jsonDataToSend, IsHttpsProtocol, proxy);

                    // UpdateSendConfigFlag runs after any response is parsed without an exception,
                    // whatever code comes back. After that, the next GetConnectionInfo sends the
                    // hidden map instead of the full configuration.
                    resCode = ResponseManager.ConnectionResponse(connectResult);
                    UpdateSendConfigFlag(resCode);
                }
                catch (AgentWebException ex)
                {
                    resCode = (ResponseManager as IExceptionResponseManager).CheckWebExceptionResponse(ex);
                }
                catch (StatusCodeException ex)
                {
                    resCode = (ResponseManager as IExceptionResponseManager).CheckStatusCodeException(ex);
                }
                catch (NoConnectionException ex)
                {
                    resCode = (ResponseManager as IExceptionResponseManager).CheckNoConnection(ex);
                }
                finally
                {
                    DateTime endTime = DateTime.Now;
                    AgentLogger.Instance.Log.DebugFormat("Time taken in connect {0}", (endTime - startTime).TotalMilliseconds);
                }

            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Unable to connect with app server. {0}", ex.Message);
            }

            return new CommunicationStatus(resCode, connectResult);
        }

        /// <summary>
        /// Sets send.config to false in the update-info file when the file exists. It then removes
        /// the background-transaction and updater config files, and it does that even if the
        /// rewrite failed.
        /// </summary>
        private void UpdateSendConfigFlag(IResponseCode resCode)
        {
            try
            {
                string updateInfoPath = AgentUtility.GetUpdateInfoPath();
                if(File.Exists(updateInfoPath))
                {
                    Dictionary<string, Object>    newContent = new Dictionary<string, Object> { { "send.config", false } };
                    PropertyFileWriter            writer = new PropertyFileWriter(newContent, updateInfoPath);
                    writer.ReplaceProperties(updateInfoPath);
                }
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at Updating send.config value. {0}", ex.Message);
            }
            ConfigManager.RemoveConfigFile<IBackgroundTransactionConfig>();
            ConfigManager.RemoveConfigFile<IUpdaterConfig>();
        }

        /// <summary>
        /// Nests agent_info and environment details. agent_specific_info is added only when the
        /// selected config map is non-empty: the full map when send.config is true, otherwise the
        /// hidden map.
        /// </summary>
        public override object GetConnectionInfo(string applicationName, ApplicationType applicationType)
        {
            Dictionary<string, object> allInfo = new Dictionary<string, object>()
            {
                { "agent_info", GetAgentInfo(applicationName, applicationType) },
                { "environment", GetEnvironmentInfo() }
            };
            // Stays false when the update-info file is missing or cannot be read, or when reading
            // it throws.
            bool sendConfig = false;
            try
            {
                string updateInfoPath = AgentUtility.GetUpdateInfoPath();
                var propertyReader = PropertyFileReader.ReadFromFile(updateInfoPath);
                if (propertyReader != null)
                {
                    sendConfig = propertyReader.GetBooleanProperty("send.config", false);
                }
            }catch(Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in getting send.config key. {0}",ex.Message);
            }

            Hashtable agentInfo = sendConfig ? GetConfigMapToSend() : GetHiddenConfigMap();
            if (agentInfo.Count > 0)
                allInfo["agent_specific_info"] = agentInfo;

            return allInfo;
        }

        /// <summary>
        /// Adds last.modified.time only to a non-empty map. An empty result therefore stays empty,
        /// and callers leave out agent_specific_info or skip SendConfiguration.
        /// </summary>
        private Hashtable GetHiddenConfigMap()
        {
            Hashtable result = ConfigManager.GetHiddenConfigMap();
            if (result.Count > 0)
                result["last.modified.time"] = ConfigManager.GetLastModifiedTime();
            return result;
        }
        /// <summary>
        /// Always adds last.modified.time, so this map is never empty and agent_specific_info is
        /// always sent when send.config is true.
        /// </summary>
        private Hashtable GetConfigMapToSend()
        {
            Hashtable result = ConfigManager.GetConfigMapToSend();
            result["last.modified.time"] = ConfigManager.GetLastModifiedTime();
            return result;       
        }

        private Dictionary<string, object> GetEnvironmentInfo()
        {
            Dictionary<string, object> envInfo = new Dictionary<string, object>();
            envInfo["version"] = ".NET Core";
            string agentInstallPath = AgentUtility.GetAgentHomePath();
            // An empty or null install path is reported as "NA".
            envInfo["AgentInstallPath"] = string.IsNullOrEmpty(agentInstallPath) ? "NA" : agentInstallPath;
            envInfo[".NET version"] = MachineInfo.Instance.DotNetVersion;
            envInfo["OS"] = MachineInfo.Instance.OS;
            envInfo["OSVersion"] = MachineInfo.Instance.OSVersion;
            envInfo["OSArch"] = MachineInfo.Instance.OSArch;
            envInfo["UserDomainName"] = MachineInfo.Instance.UserDomainName;
            envInfo["UserName"] = MachineInfo.Instance.UserName;
            envInfo["MachineName"] = MachineInfo.Instance.MachineName;
            envInfo["HeapInitial"] = MachineInfo.Instance.InitialHeap.ToString();
            envInfo["TickCount"] = MachineInfo.Instance.TickCount.ToString();
            return envInfo;
        }

        private Dictionary<string, object> GetAgentInfo(string applicationName, ApplicationType applicationType)
        {
            // The agent version is the fixed string "4.5". The host name may come from the host
            // info file rather than DNS.
            Dictionary<string, object> agentInfo = new Dictionary<string, object>() {
                { "application.type", applicationType.ToString() },
                { "application.name", applicationName },
                { "hostname", GetAgentHostName() },
                { "agent.version", "4.5" }
            };
            int port = ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().AgentServerPort;
            agentInfo["port"] = port;
            agentInfo["host.type"] = GetAgentHostType();
            string hostLocation = GetAgentHostLocation();
            // host.location is added only when the host info file has a non-empty value for it.
            if (!string.IsNullOrEmpty(hostLocation))
                agentInfo["host.location"] = hostLocation;

            bool sourceIIS = false;
            try
            {
                string updateInfoPath = AgentUtility.GetUpdateInfoPath();
                var propertyReader = PropertyFileReader.ReadFromFile(updateInfoPath);
                if (propertyReader != null)
                {
                    sourceIIS = propertyReader.GetBooleanProperty("source.iis", false);
                    if(sourceIIS)
                        agentInfo["source.iis"] = Convert.ToInt64(sourceIIS);
                }
            }catch(Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in adding source.iis key. {0}",ex.Message);
            }

            return agentInfo;
        }
        /// <summary>
        /// Starts from the DNS host name. It replaces that with host.name only if the host info
        /// file exists and has a non-empty value. It does not create a missing file, but it
        /// rewrites a file that lacks host.name.
        /// </summary>
        private string GetAgentHostName()
        {
            string hostname = null;
            string hostFilePath = AgentUtility.GetHostInfoPath();
            hostname = System.Net.Dns.GetHostName();
            if (File.Exists(hostFilePath))
            {
                var propertyReader = PropertyFileReader.ReadFromFile(hostFilePath);
                if (!propertyReader.IsKeyAvailable("host.name"))
                {
                    SetHostType();
                    propertyReader = PropertyFileReader.ReadFromFile(hostFilePath);
                }
                string tmpHostName = propertyReader.GetStringProperty("host.name", "");
                if (!string.IsNullOrEmpty(tmpHostName))
                    hostname = tmpHostName;
            }
            return hostname;
        }

        /// <summary>
        /// Falls back to "WINDOWS". If the host info file is missing, or has no host.type key,
        /// SetHostType writes it and the file is read again.
        /// </summary>
        private string GetAgentHostType()
        {
            string hostFilePath = AgentUtility.GetHostInfoPath();
            string hostType = "WINDOWS";
            if (!File.Exists(hostFilePath))
                SetHostType();
            if (File.Exists(hostFilePath))
            {
                var propertyReader = PropertyFileReader.ReadFromFile(hostFilePath);
                if (!propertyReader.IsKeyAvailable("host.type"))
                {
                    SetHostType();
                    propertyReader = PropertyFileReader.ReadFromFile(hostFilePath);
                }
                hostType = propertyReader.GetStringProperty("host.type", "WINDOWS");
            }
            return hostType;
        }

        /// <summary>
        /// Overwrites the whole host info file with exactly two lines, host.type and host.name, so
        /// any host.location already in it is not kept. Failures are only logged, and the previous
        /// file or the caller's defaults stay in effect.
        /// </summary>
        private static void SetHostType()
        {
            string hostType = "WINDOWS";
            string hostName = "";
            try
            {
                using (CloudDetector detector = new CloudDetector())
                {
                    hostType = detector.GetHostIdentifier();
                    hostName = detector.GetHostName();
                    string hostInfoPath = AgentUtility.GetHostInfoPath();
                    StringBuilder content = new StringBuilder(100);
                    content.AppendLine(string.Format("{0}={1}", "host.type", hostType));
                    content.AppendLine(string.Format("{0}={1}", "host.name", hostName));
                    File.WriteAllText(hostInfoPath, content.ToString());

                }
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}",ex.ToString());
            }
        }

        /// <summary>
        /// Only reads the file and never creates it; returns an empty string when the file or the
        /// key is absent.
        /// </summary>
        private string GetAgentHostLocation()
        {
            string hostFilePath = AgentUtility.GetHostInfoPath();
            string hostLocation = "";
            if (File.Exists(hostFilePath))
            {
                var propertyReader = PropertyFileReader.ReadFromFile(hostFilePath);
                hostLocation = propertyReader.GetStringProperty("host.location", "");
            }
            return hostLocation;
        }

        /// <summary>
        /// Runs only when the config manager allows it, and sends only the hidden config map, as
        /// agent_specific_info, to "/arh/agent_config_update". Nothing is sent when that map is
        /// empty. The response codes are not returned.
        /// </summary>
        public override void SendConfiguration()
        {
            try
            {
                if (!ConfigManager.GetCanSendConfig())
                    return;
                Hashtable configMap = new Hashtable();
                Hashtable configMapToSend = GetHiddenConfigMap();
                if (configMapToSend.Count > 0)
                {
                    IAgentConfig agentConfig = ConfigManager.GetCurrentConfig<IAgentConfig>();
                    ICollectorInfo collectorInfo = agentConfig.CollectorInfo;

                    StringBuilder serviceUrl = new StringBuilder(ARH).Append("agent_config_update");
                    // Requires an instance id. If it is missing, the exception reaches the outer
                    // handler and is only logged.
                    serviceUrl.AppendFormat("{0}", GetArhQueryString(true));

                    AgentUrlBuilder agentBuilder = HttpSendData.GetAgentBuilder(serviceUrl, ConfigManager);
                    AgentLogger.Instance.Log.Debug(agentBuilder.Url);

                    configMap["agent_specific_info"] = configMapToSend;
                    string jsonConfigMap = JSONFormatter.Instance.ToJSON(configMap);
                    AgentLogger.Instance.Log.DebugFormat("The payload sent from {0} for operation {1} is {2}", this.GetType(), "agent_config_update", jsonConfigMap);

                    IWebProxy proxy = null;
                    if (collectorInfo.IsBehindProxy)
                    {
                        proxy = HttpSendData.GetWebProxy(collectorInfo.ProxyServerHost, collectorInfo.ProxyServerPort, collectorInfo.ProxyAuthUser, collectorInfo.ProxyAuthPassword, collectorInfo.LicenseKey);
                    }

                    try
                    {
                        object connectResult = HttpSendData.SendData(agentBuilder.Url, jsonConfigMap, IsHttpsProtocol, proxy);
                        ResponseManager.SendResponse(connectResult);
                    }
                    catch (AgentWebException ex)
                    {
                        (ResponseManager as IExceptionResponseManager).CheckWebExceptionResponse(ex);
                    }
                    catch (StatusCodeException ex)
                    {
                        (ResponseManager as IExceptionResponseManager).CheckStatusCodeException(ex);
                    }
                    catch (NoConnectionException ex)
                    {
                        (ResponseManager as IExceptionResponseManager).CheckNoConnection(ex);
                    }

                }

            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception while sending configuration. {0}",  e.Message);
                AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace.ToString());

            }
        }




        public ICollectorInfo CollectorInfo { get; set; }

        public IAgentInstanceInfo AgentInstanceInfo
        {
            get;
            protected set;
        }

        /// <summary>
        /// Goes through the general Send with the "data" operation, so the request goes to
        /// "/arh/data".
        /// </summary>
        public override ICommunicationStatus Send(object data)
        {
            AgentLogger.Instance.Log.DebugFormat("Data is {0}", data != null);
            AgentLogger.Instance.Log.DebugFormat("Data {0}", data.GetType());
            string operation = "data";
            return Send(operation, data, null);
        }
        /// <summary>
        /// Builds the URL and the payload, posts it, maps the response or any of the three
        /// transport exceptions to a response code, and then advances the reporting window.
        /// Failures anywhere else are logged, and a null code is returned.
        /// </summary>
        public override ICommunicationStatus Send(string operation, object data, object addnInfo)
        {
            object response = null;
            IResponseCode resCode = null;
            try
            {
                IAgentConfig agentConfig = ConfigManager.GetCurrentConfig<IAgentConfig>();
                ICollectorInfo collectorInfo = agentConfig.CollectorInfo;

                StringBuilder serviceUrl = new StringBuilder(ARH).Append(operation);
                serviceUrl.AppendFormat("{0}", GetArhQueryString(true));

                AgentUrlBuilder agentBuilder = HttpSendData.GetAgentBuilder(serviceUrl, ConfigManager);
                AgentLogger.Instance.Log.Debug(agentBuilder.Url);

                // Captured before CreateData reads the clock, so this becomes the next window
                // start. A send at 1000 that built [500, 1002, ...] sets LastReportedTime to 1000,
                // and the next payload begins at 1000.
                long oldSentTime = this.CurrMilliSeconds;

                string payLoad = CreateData(operation, data);

                IWebProxy proxy = null;

                if (collectorInfo.IsBehindProxy)
                {
                    proxy = HttpSendData.GetWebProxy(collectorInfo.ProxyServerHost, collectorInfo.ProxyServerPort, collectorInfo.ProxyAuthUser, collectorInfo.ProxyAuthPassword, collectorInfo.LicenseKey);
                }

                try
                {
                    response = HttpSendData.SendData(agentBuilder.Url, payLoad, IsHttpsProtocol, proxy);
                    resCode = ResponseManager.SendResponse(response);
                }
                catch (AgentWebException ex)
                {
                    resCode = (ResponseManager as IExceptionResponseManager).CheckWebExceptionResponse(ex);
                }
                catch (StatusCodeException ex)
                {
                    resCode = (ResponseManager as IExceptionResponseManager).CheckStatusCodeException(ex);
                }
                catch (NoConnectionException ex)
                {
                    resCode = (ResponseManager as IExceptionResponseManager).CheckNoConnection(ex);

                }
                //no exception till here means we have sent successfully
                LastReportedTime = oldSentTime;

            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Unable to send to app server from {0} - {1}", this.GetType(), e.Message);
                AgentLogger.Instance.Log.ErrorFormat("Unable to send to app server ST: {0}", e.StackTrace.ToString());

            }
            finally
            {
                AgentLogger.Instance.Log.DebugFormat("Total memory after sending from HTTP: {0}", GC.GetTotalMemory(false).ToString());
            }
            return new CommunicationStatus(resCode, response);

        }

        /// <summary>
        /// If payload building throws, the error is logged and an empty string is returned, and
        /// Send posts that empty string.
        /// </summary>
        public override string CreateData(string operation, object data)
        {
            string payLoad = string.Empty;
            try
            {
                payLoad = base.CreateData(operation, data);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception while creating CreateData, {0}", ex.Message);
                AgentLogger.Instance.Log.ErrorFormat("ST: {0}", ex.StackTrace);
            }

            return payLoad;
        }

        public override void Stop(object param)
        {
            AgentLogger.Instance.Log.Debug("Stopping Http protocol");
            // Stops the configuration manager's listening; nothing else is torn down.
            if (ConfigManager != null)
                ConfigManager.StopListening();
            AgentLogger.Instance.Log.Debug("Stopped Http protocol");

        }

        /// <summary>
        /// Returns "license.key=&lt;key&gt;" only when the license flag is on and the key is
        /// non-empty, otherwise an empty string.
        /// </summary>
        private string GetConnectionQueryString()
        {
            string connectString = string.Empty;
            IAgentConfig agentConfig = ConfigManager.GetCurrentConfig<IAgentConfig>();
            ICollectorInfo collectorInfo = agentConfig.CollectorInfo;
            if (IsLicenseKeyAvailable && !string.IsNullOrEmpty(collectorInfo.LicenseKey))
                connectString = string.Format("{0}={1}", "license.key", collectorInfo.LicenseKey);
            return connectString;
        }

        private string GetInstanceInfoQueryString()
        {
            string result = string.Empty;

            if (this.AgentInstanceInfo != null)
            {
                // Refreshes the instance info on every call, and uses the id only if IsValid
                // accepts it after the refresh.
                this.AgentInstanceInfo.UpdateAgentInstanceInfo();
                if (this.AgentInstanceInfo.IsValid())
                    result = string.Format("{0}={1}", "instance_id", this.AgentInstanceInfo.InstanceId);
            }

            return result;
        }
        /// <summary>
        /// Joins the license and instance parts as "?", then the key, then "&amp;", then the id.
        /// With key K and id 7 this gives "?license.key=K&amp;instance_id=7". Without the license
        /// flag it gives "?instance_id=7", or "" when there is also no id and it is not required.
        /// With key K but no id (for connect) it gives "?license.key=K".
        /// </summary>
        private string GetArhQueryString(bool requireInstanceInfo = true)
        {
            bool canSendWithoutLicenseKey = !IsLicenseKeyAvailable;
            bool canSendWithLicenseKey = IsLicenseKeyAvailable;
            string connectionQueryString = GetConnectionQueryString();
            // Throws when the license flag is on but no key is configured. Connect turns this into
            // a no-connection code; Send and SendConfiguration only log it.
            if ((!canSendWithoutLicenseKey) && string.IsNullOrEmpty(connectionQueryString))
            {
                throw new Exception("License key is missing. Kindly update the license key and try again.");
            }
            
            string instanceInfoQueryString = GetInstanceInfoQueryString();
            if (string.IsNullOrEmpty(instanceInfoQueryString) && requireInstanceInfo)
            {
                throw new Exception("Instance information is missing. Kindly restart the service and check again. ");
            }

            bool hasInstanceInfo = !string.IsNullOrEmpty(instanceInfoQueryString);

            string result = string.Format("{2}{0}{3}{1}", canSendWithoutLicenseKey ? "" : connectionQueryString,
                instanceInfoQueryString, 
                (hasInstanceInfo || canSendWithLicenseKey) ? "?" : "",
                (!hasInstanceInfo || canSendWithoutLicenseKey) ? "" : "&");
            return result;
        }

        /// <summary>
        /// Reports success without contacting the collector.
        /// </summary>
        public override ICommunicationStatus SendThreadProfileData(string operation, object data, object additionalInfo)
        {
            return new CommunicationStatus(new ResponseCode(0, "Http: Send", ResponseCodeType.LicenseOk));
        }

    }
}
