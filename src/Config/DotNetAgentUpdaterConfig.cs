/*
 * Holds the single auto-upgrade setting for the agent updater. It is set from a key=value file at
 * construction, from a server map that may nest it under custom_config_info, or by copying another
 * updater config. ServerConfigMap reports it back as a number. The string overload does nothing,
 * so only the file constructor reads a file.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Util;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Config
{
    public class DotNetAgentUpdaterConfig : IUpdaterConfig
    {
        public bool EnableAutoUpdate { get; private set; }
        public Dictionary<string, object> CustomAgentConfigMap
        {
            get
            {
                return null;
            }
        }
        public bool IsInitialized { get; private set; }
        public Dictionary<string, object> ServerConfigMap
        {
            get
            {
                Dictionary<string, object> serverConfigMap = new Dictionary<string, object>();
                // The flag is sent as a long: 1 for true, 0 for false.
                serverConfigMap["autoupgrade.enabled"] = Convert.ToInt64(EnableAutoUpdate);
                return serverConfigMap;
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

        public DotNetAgentUpdaterConfig(string configFile)
        {
            Initialize(configFile);
        }
        public DotNetAgentUpdaterConfig(IConfig config)
        {
            UpdateConfiguration(config);
        }

        public void UpdateConfiguration(Hashtable configMap)
        {
            if(configMap == null)
                return;

            Hashtable customConfigMap = null, lessChangingConfigMap = null;

            if (AgentLogger.Instance.Log.IsDebugEnabled)
                AgentLogger.Instance.Log.DebugFormat("Updating Configuration for updater config...!");

            // Server maps may nest settings under these keys. When a key is missing, the top-level
            // map itself is searched instead.
            if (configMap.ContainsKey("custom_config_info"))
                customConfigMap = configMap["custom_config_info"] as Hashtable;
            else
                customConfigMap = configMap;

            if (configMap.ContainsKey("agent_specific_info"))
                lessChangingConfigMap = configMap["agent_specific_info"] as Hashtable;
            else
                lessChangingConfigMap = configMap;

            // A nested value that is not a Hashtable becomes null, and the update stops without
            // changes. The agent-specific map is used only for this check.
            if (customConfigMap == null || lessChangingConfigMap == null)
                return;

            // A missing key leaves the current value. A value Convert.ToBoolean cannot parse
            // throws to the caller, since this overload has no catch.
            if (customConfigMap.ContainsKey("autoupgrade.enabled"))
                EnableAutoUpdate = Convert.ToBoolean(customConfigMap["autoupgrade.enabled"]);

            if (AgentLogger.Instance.Log.IsDebugEnabled)
                AgentLogger.Instance.Log.DebugFormat(PrintConfig());
        }


        public void UpdateConfiguration(IConfig agentConfig)
        {
            IUpdaterConfig cfg = agentConfig as IUpdaterConfig;
            if (cfg != null)
            {
                EnableAutoUpdate = cfg.EnableAutoUpdate;
                // IsInitialized becomes true after copying from any updater config, even one that
                // was built without a file.
                IsInitialized = true;
            }
            if (AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.DebugFormat("changing updater config : {0}", this.PrintConfig());
           

        }

        public void UpdateConfiguration(string configFile)
        {
            
        }

        public string PrintConfig()
        {
            return string.Format("Auto update : ({0})", EnableAutoUpdate);
        }
        private void Initialize(string configFile)
        {
            PropertyFileReader agentUpdaterProp = null;
            
            // Without the file, IsInitialized stays false and auto-upgrade defaults to off.
            if (File.Exists(configFile))
            {
                agentUpdaterProp = PropertyFileReader.ReadFromFile(configFile);
                IsInitialized = true;
            }

            if (agentUpdaterProp == null)
            {
                agentUpdaterProp = new PropertyFileReader(new StringDictionary());
            }
            

            // A parse failure is logged and treated as auto-upgrade off.
            try
            {
                EnableAutoUpdate = agentUpdaterProp.GetBooleanProperty("autoupgrade.enabled", false);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception parsing autoupdate schedule: {0}", ex.Message);
                EnableAutoUpdate = false;
            }
        }

        public void UpdateMultiplier(Hashtable multiplierMap)
        {
            // empty
        }
    }
}
