/*
 * Holds URL rewrite rules as a map from pattern to replacement, loaded from a key=value file and
 * replaceable from a server map or another config. A file read builds a new map, while the other
 * updates clear and refill the current one. AgentConfigMap exposes the live map under
 * urlrewrite.list.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Util;

using WelreRel.DotNetAgent.Logging;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace DotNetAgent.Config
{
    public class TransactionRewriterConfig : ITransactionRewriterConfig
    {
        #region ITransactionRewriterConfig Members
        public IDictionary<string, string> UrlRewriteMap { get; private set; }
        #endregion

        #region IAgentConfig members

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
                Dictionary<string, object> AgentConfigMap = new Dictionary<string, object>();
                AgentConfigMap["urlrewrite.list"] = UrlRewriteMap;
                return AgentConfigMap;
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
        #region constructors
        public TransactionRewriterConfig(string rewriteConfigFile)
        {
            Initialize(rewriteConfigFile);
        }

        public TransactionRewriterConfig(ITransactionRewriterConfig transactionRewriterConfig)
        {
            // The map must exist before the copy, because UpdateConfiguration(IConfig) clears and
            // fills it rather than creating one.
            UrlRewriteMap = new Dictionary<string, string>();
            UpdateConfiguration(transactionRewriterConfig);
        }
        #endregion

        #region IUpdatable methods
        public void UpdateConfiguration(string rewriteConfigFile)
        {
            Initialize(rewriteConfigFile);
            AgentLogger.Instance.Log.Debug("UrlRewriteList file modified..!" + UrlRewriteMap.Count);
        }

        public void UpdateConfiguration(Hashtable configMap)
        {
            if (configMap == null)
                return;
            try
            {
                AgentLogger.Instance.Log.DebugFormat("Updating Configuration for rewriter config...!");
                if (configMap.ContainsKey("urlrewrite.list"))
                {
                    UrlRewriteMap.Clear();
                    // The map is cleared before the new rules are read, so a failure part way
                    // leaves it empty or partial. A value that is not a Hashtable fails at the
                    // foreach, and duplicate keys after string conversion make Add throw.
                    foreach (DictionaryEntry rule in configMap["urlrewrite.list"] as Hashtable)
                    {
                        UrlRewriteMap.Add(Convert.ToString(rule.Key), Convert.ToString(rule.Value));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown wrapped for the caller to handle rather than logged here.
                throw new Exception("Exception at TransactionRewriterConfig.UpdateConfiguration(Hashtable) : {0} ", ex);
            }
        }

        /// <summary>
        /// Copies each rule into the existing map; a config of any other type is ignored.
        /// </summary>
        public void UpdateConfiguration(IConfig config)
        {
            ITransactionRewriterConfig txRewriteConfig = config as ITransactionRewriterConfig;

            if (txRewriteConfig != null)
            {
                UrlRewriteMap.Clear();
                foreach (KeyValuePair<string, string> rule in txRewriteConfig.UrlRewriteMap)
                {
                    UrlRewriteMap.Add(rule.Key.ToString(), rule.Value.ToString());
                }
            }
        }

        private void Initialize(string rewriteConfigFile)
        {
            PropertyFileReader urlRewriteFileReader = PropertyFileReader.ReadFromFile(rewriteConfigFile);

            StringDictionary urlRewritePropMap = new StringDictionary();
            // A null reader leaves the map empty and IsInitialized unchanged.
            if (urlRewriteFileReader != null)
            {
                urlRewritePropMap = urlRewriteFileReader.Properties;
                IsInitialized = true;
            }

            // A new map is created on each file read, so maps taken earlier from AgentConfigMap
            // keep the old rules.
            UrlRewriteMap = new Dictionary<string, string>();
            foreach (DictionaryEntry property in urlRewritePropMap)
            {
                // Keys come from a StringDictionary, which stores keys in lowercase. A pattern
                // written as /Home/Index in the file is therefore loaded as /home/index.
                UrlRewriteMap.Add(Convert.ToString(property.Key), Convert.ToString(property.Value));
            }
        }
        #endregion

        /// <summary>
        /// The path starts with a backslash, so it joins to a directory path by plain
        /// concatenation.
        /// </summary>
        public static string GetConfigFile()
        {
            return @"\transaction_merge_patterns.conf";
        }

        #region Configuration members

        public bool IsInitialized { get; private set; }

        public string PrintConfig()
        {
            return string.Format("Transaction merge patterns count : {0}", UrlRewriteMap.Count);
        }

        /// <summary>
        /// Updates the agent multiplier memory structure with given muliplier map
        /// </summary>
        /// <param name="multiplierMap">The multiplier map (profilingLevel, multiplier value)</param>
        public void UpdateMultiplier(Hashtable multiplierMap)
        {
            // empty, agent has no constraints in the system
        }
        #endregion
    }
}
