/*
 * Holds the agent's collector connection settings, such as license key, host, port, proxy and
 * protocol, plus a few agent flags, in a single CollectorInfo object. One constructor reads a
 * key=value file, where UpdateFromFile fills defaults and availability flags. The other
 * constructor copies from another IAgentConfig. The Hashtable overload applies server-sent values
 * over the current ones, and the string overload re-reads a file.
 */
using WelreRel.DotNetAgent.BasicTypes.Logging;
using System;
using System.Collections;
using System.Collections.Generic;

using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Util;
using System.IO;
using System.Collections.Specialized;
using System.Linq;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Config
{
    public class DotNetAgentConfig : IAgentConfig
    {
        #region read-only variables
        /// <summary>
        /// Both constructors create this before any update runs, so the update methods can write
        /// into it directly.
        /// </summary>
        private CollectorInfo collectorInfo = null;
        #endregion

        #region config file properties
        /// <summary>
        /// Parsed properties from the last file read. They are kept so UpdateFromFile can reapply
        /// them, and are replaced by an empty reader when no file exists.
        /// </summary>
        private PropertyFileReader agentConfigProp = null;
        private string confFile = string.Empty;
        #endregion

        #region constructors
        public DotNetAgentConfig(string confFile)
        {
            Initialize(confFile);
        }
        public DotNetAgentConfig(IAgentConfig agentConfig)
        {
            collectorInfo = new CollectorInfo();
            UpdateConfiguration(agentConfig);
        }
        #endregion

        #region properties
        public bool IsInitialized { get; private set; }

        public bool IsLicenseKeyAvailable { get; private set; }

        public bool IsApmHostAvailable { get; private set; }

        public bool IsApmPortAvailable { get; private set; }

        public bool IsProtocolAvailable { get; private set; }

        public bool DevModeEnabled { get; private set; }

            /// <summary>
            /// The getter reads through the CollectorInfo property and the setter writes the
            /// backing field; both refer to the same object.
            /// </summary>
            public bool HttpsProtocol
        {
            get
            {
                return this.CollectorInfo.IsHTTPS;
            }
            private set
            {
                collectorInfo.IsHTTPS = value;
            }
        }
        
        public ICollectorInfo CollectorInfo
        {
            get
            {
                return collectorInfo;
            }
        }

        public bool InstrumentNativeApps { get; private set; }
        /// <summary>
        /// Chooses the default collector host: "localhost" without a license key, otherwise a data
        /// centre derived from the key. UpdateFromFile sets IsLicenseKeyAvailable to true before
        /// reading apm.host, so the key-derived branch is the one taken there.
        /// </summary>
        public string DataCentre
        {
            get
            {
                if (!IsLicenseKeyAvailable) return "localhost";
                else if (collectorInfo == null) return "apm-collector.example";
                else return AgentUtility.GetEvsavoDataCentre(collectorInfo.LicenseKey); 
            }
        }
       
        public Dictionary<string, object> ServerConfigMap
        {
            get
            {
                return null;
            }
        }

        public Dictionary<string, object> AgentConfigMap
        {
            get
            {
                return null;
            }
        }

        public Dictionary<string, object> HiddenConfigMap
        {
            get
            {
                return null;
            }
            
        }

        #endregion


        /// <summary>
        /// Updates the agent multiplier memory structure with given muliplier map
        /// </summary>
        /// <param name="multiplierMap">The multiplier map (profilingLevel, multiplier value)</param>
        public void UpdateMultiplier(Hashtable multiplierMap)
        {
            // empty, agent has no constraints in the system
        }

        #region IUpdatable methods
        /// <summary>
        /// Applies only keys present in the map, so absent keys keep their current values. A
        /// conversion failure is rethrown wrapped, and keys processed before it stay applied.
        /// Unlike a file read, this leaves the availability flags and HttpsProtocol untouched.
        /// </summary>
        public void UpdateConfiguration(Hashtable configMap)
        {
            if (configMap == null)
                return;

            try
            {
                AgentLogger.Instance.Log.DebugFormat("Updating Configuration for agent config...!");
                if (configMap.ContainsKey("license.key")) collectorInfo.LicenseKey = Convert.ToString(configMap["license.key"]);
                if (configMap.ContainsKey("apm.host")) collectorInfo.ApmHost = Convert.ToString(configMap["apm.host"]);
                if (configMap.ContainsKey("apm.port")) collectorInfo.ApmPort = Convert.ToInt32(configMap["apm.port"]);
                if (configMap.ContainsKey("behind.proxy")) collectorInfo.IsBehindProxy = Convert.ToBoolean(configMap["behind.proxy"]);
                if (configMap.ContainsKey("proxy.server.host")) collectorInfo.ProxyServerHost = Convert.ToString(configMap["proxy.server.host"]);
                if (configMap.ContainsKey("proxy.server.port")) collectorInfo.ProxyServerPort = Convert.ToInt32(configMap["proxy.server.port"]);
                if (configMap.ContainsKey("proxy.auth.username")) collectorInfo.ProxyAuthUser = Convert.ToString(configMap["proxy.auth.username"]);
                if (configMap.ContainsKey("proxy.auth.password")) collectorInfo.ProxyAuthPassword = Convert.ToString(configMap["proxy.auth.password"]);
                if (configMap.ContainsKey("instrument.native.apps")) InstrumentNativeApps = Convert.ToBoolean(configMap["instrument.native.apps"]);
                if (configMap.ContainsKey("devmode.enabled")) DevModeEnabled = Convert.ToBoolean(configMap["devmode.enabled"]);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception while updating configuration", ex);
            }
            
        }

        public string PrintConfig()
        {
            return string.Format("ApmHost: {0}, ApmPort: {1}", collectorInfo.ApmHost,collectorInfo.ApmPort);
        }
        /// <summary>
        /// A missing file keeps the previously read properties, so UpdateFromFile then reapplies
        /// them rather than resetting to defaults.
        /// </summary>
        public void UpdateConfiguration(string configFilePath)
        {
            if (File.Exists(configFilePath))
                agentConfigProp = PropertyFileReader.ReadFromFile(configFilePath);

            UpdateFromFile();
        }
        /// <summary>
        /// Copies field by field from another IAgentConfig; a config of any other type is ignored.
        /// The HTTPS flag and IsInitialized are not copied, so this object keeps its own values.
        /// </summary>
        public void UpdateConfiguration(IConfig agentConfig)
        {
            IAgentConfig cfg=agentConfig as IAgentConfig;
            if(cfg!=null)
            {
                collectorInfo.LicenseKey = cfg.CollectorInfo.LicenseKey;
                collectorInfo.ApmHost = cfg.CollectorInfo.ApmHost;
                collectorInfo.ApmPort = cfg.CollectorInfo.ApmPort;
                collectorInfo.DataCollectionInterval = cfg.CollectorInfo.DataCollectionInterval;
                collectorInfo.IsBehindProxy = cfg.CollectorInfo.IsBehindProxy;
                collectorInfo.ProxyServerHost = cfg.CollectorInfo.ProxyServerHost;
                collectorInfo.ProxyServerPort = cfg.CollectorInfo.ProxyServerPort;
                collectorInfo.ProxyAuthUser = cfg.CollectorInfo.ProxyAuthUser;
                collectorInfo.ProxyAuthPassword = cfg.CollectorInfo.ProxyAuthPassword;
                IsLicenseKeyAvailable = cfg.IsLicenseKeyAvailable;
                IsApmHostAvailable = cfg.IsApmHostAvailable;
                IsApmPortAvailable = cfg.IsApmPortAvailable;
                IsProtocolAvailable = cfg.IsProtocolAvailable;
                InstrumentNativeApps = cfg.InstrumentNativeApps;
                DevModeEnabled = cfg.DevModeEnabled;
            }


        }

        #endregion

        #region private methods
        /// <summary>
        /// IsInitialized becomes true only when the file exists. Otherwise every setting comes from
        /// defaults and the environment.
        /// </summary>
        private void Initialize(string confFile)
        {
            //initialize skeleton
            this.confFile = confFile;
            
            //read latest file from disk
            if (File.Exists(confFile))
            {
                agentConfigProp = PropertyFileReader.ReadFromFile(confFile);
                IsInitialized = true;
            }
                
            if (agentConfigProp == null)
                agentConfigProp = new PropertyFileReader(new StringDictionary());

            //set collectorInfo properties from conf file
            collectorInfo = new CollectorInfo() { DataCollectionInterval = agentConfigProp.GetFloatProperty("agent.polling.interval", BasicTypesConstants.DATA_COLLECTION_INTERVAL_DV) * 1000 };
            // The polling interval is read and scaled by 1000, so 60 becomes 60000. It is set only
            // here, so a later file re-read keeps the old interval.
            UpdateFromFile();
            UpdateMultiplier(null);
        }

        private void UpdateFromFile()
        {
            if (agentConfigProp == null)
                agentConfigProp = new PropertyFileReader(new StringDictionary());

            if (collectorInfo == null)
                collectorInfo = new CollectorInfo();

            // These flags record whether each key was in the file, apart from the defaults used
            // below.
            IsLicenseKeyAvailable = agentConfigProp.IsKeyAvailable("license.key");
            IsApmHostAvailable = agentConfigProp.IsKeyAvailable("apm.host");
            IsApmPortAvailable = agentConfigProp.IsKeyAvailable("apm.port");
            IsProtocolAvailable = agentConfigProp.IsKeyAvailable("apm.protocol.https");
            // HTTPS defaults to true when the key is absent.
            HttpsProtocol = agentConfigProp.GetBooleanProperty("apm.protocol.https", true);
            collectorInfo.LicenseKey = agentConfigProp.GetStringProperty("license.key", "");

            // An empty or missing license.key falls back to the S247_LICENSE_KEY environment
            // variable, which can itself be null.
            if (string.IsNullOrEmpty(collectorInfo.LicenseKey))
                collectorInfo.LicenseKey=Environment.GetEnvironmentVariable("S247_LICENSE_KEY");

            // This overrides the file check above. As a result, DataCentre derives the host from
            // the key, and the default port is 443 rather than 9090.
            IsLicenseKeyAvailable = true;
            collectorInfo.ApmHost = agentConfigProp.GetStringProperty("apm.host", DataCentre);
            collectorInfo.ApmPort = agentConfigProp.GetIntProperty("apm.port", IsLicenseKeyAvailable ? 443 : 9090);
            collectorInfo.IsBehindProxy = agentConfigProp.GetBooleanProperty("behind.proxy", false);
            collectorInfo.ProxyServerHost = agentConfigProp.GetStringProperty("proxy.server.host", "localhost");
            collectorInfo.ProxyServerPort = agentConfigProp.GetIntProperty("proxy.server.port", BasicTypesConstants.PROXY_SERVER_PORT_DV);
            collectorInfo.ProxyAuthUser = agentConfigProp.GetStringProperty("proxy.auth.username", "");
            collectorInfo.ProxyAuthPassword = agentConfigProp.GetStringProperty("proxy.auth.password", "");
            InstrumentNativeApps = agentConfigProp.GetBooleanProperty("instrument.native.apps", false);
            DevModeEnabled = agentConfigProp.GetBooleanProperty("devmode.enabled", false);
        }
        #endregion
    }
}
