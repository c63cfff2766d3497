/*
 * Holds the settings for background transaction tracking and tracing. An instance gets them from a
 * property file at construction, from another instance, or key by key from a Hashtable. The file
 * reader, ServerConfigMap and UpdateConfiguration(Hashtable) all use the same five keys, so a map
 * from ServerConfigMap can be fed back in unchanged. Raw values live in fields, and two getters
 * derive from them. TraceThreshold scales the raw threshold by 1000. TrackingRequestInterval
 * multiplies the raw interval by a separate multiplier that only UpdateMultiplier changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Util;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Config
{
    public class BackgroundTransactionConfig : IBackgroundTransactionConfig
    {
        #region Private_Variables
        /// <summary>
        /// Raw threshold as read from the file or map; TraceThreshold reports it times 1000, while
        /// ServerConfigMap and PrintConfig use it unscaled.
        /// </summary>
        private float traceT = 0F;
        /// <summary>
        /// Raw interval without the multiplier; TrackingRequestInterval applies the multiplier, but
        /// ServerConfigMap and the copy path use this raw value.
        /// </summary>
        private int transactionTrackingRequestInterval;
        /// <summary>
        /// Set only by Initialize, so it stays null for instances built by the copy constructor.
        /// </summary>
        private PropertyFileReader configProp = null;
        #endregion

        #region CTor.
        public BackgroundTransactionConfig(string confFile)
        {
            Initialize(confFile);
        }

        /// <summary>
        /// With a null source nothing is copied, leaving the bools false, the threshold and
        /// interval 0, the multiplier 1 and IsInitialized false.
        /// </summary>
        public BackgroundTransactionConfig(IBackgroundTransactionConfig bgTransactionConfig)
        {
            UpdateConfiguration(bgTransactionConfig);
        }
        #endregion

        #region Public_Variables
        public bool BackgroundTransaction
        {
            get;
            private set;
        }
        public bool IsTraceEnabled
        {
            get;
            private set;
        }

        public float TraceThreshold
        {
            get
            {
                // Example: a raw threshold of 2.5 is returned as 2500.
                return this.traceT * 1000;
            }
            private set
            {
                this.traceT = value;
            }
        }

        /// <summary>
        /// Starts at 1 and is reset to 1 by UpdateMultiplier(null).
        /// </summary>
        private int samplingFactorMultiplier = 1; 
        public int TrackingRequestInterval
        {
            get
            {
                // Example: a raw interval of 10 with a multiplier of 3 gives 30; after
                // UpdateMultiplier(null) it is 10 again.
                return (this.samplingFactorMultiplier * this.transactionTrackingRequestInterval);
            }
        }
        #endregion

        public bool EnableWebServices { get; private set; }
        #region IConfig Members

        #region Tracing_Config
        /// <summary>
        /// This config has no agent-level or hidden map, so both getters return null rather than an
        /// empty dictionary and callers must check for it.
        /// </summary>
        public Dictionary<string, object> AgentConfigMap
        {
            get
            {
                return null;
            }
        }
        public Dictionary<string, object> ServerConfigMap
        {
            get
            {
                // A new dictionary is built on every call, so callers may change it freely; it
                // holds raw field values, with neither the multiplier nor the x1000 scaling
                // applied.
                Dictionary<string, object> bgTxnConfigMap = new Dictionary<string, object>();
                bgTxnConfigMap["bgtransaction.tracking.enabled"] = this.BackgroundTransaction;
                bgTxnConfigMap["bgtransaction.trace.enabled"] = this.IsTraceEnabled;
                bgTxnConfigMap["bgtransaction.trace.threshold"] = this.traceT;
                bgTxnConfigMap["bgtransaction.tracking.request.interval"] = this.transactionTrackingRequestInterval;
                bgTxnConfigMap["bgtransaction.enable.web.services"] = this.EnableWebServices;
                return bgTxnConfigMap;
            }
        }
        public Dictionary<string, object> HiddenConfigMap
        {
            get
            {
                return null;
            }
        }

        public void UpdateConfiguration(Hashtable configMap)
        {
            if (configMap == null)
                return;
            // A value that fails conversion stops the update at that key: fields set before it
            // keep their new values, later keys are skipped, and the exception is only logged.
            try
            {
                if (AgentLogger.Instance.Log.IsDebugEnabled)
                    AgentLogger.Instance.Log.DebugFormat("Updating Configuration for background config...!");

                // Only keys present in the map overwrite a field; absent keys keep their current
                // values.
                if (configMap.ContainsKey("bgtransaction.tracking.enabled"))
                    this.BackgroundTransaction = Convert.ToBoolean(configMap["bgtransaction.tracking.enabled"]);
                if (configMap.ContainsKey("bgtransaction.trace.enabled"))
                    this.IsTraceEnabled = Convert.ToBoolean(configMap["bgtransaction.trace.enabled"]);
                if (configMap.ContainsKey("bgtransaction.trace.threshold"))
                    this.traceT = Convert.ToSingle(configMap["bgtransaction.trace.threshold"]);
                if (configMap.ContainsKey("bgtransaction.tracking.request.interval"))
                    this.transactionTrackingRequestInterval = Convert.ToInt32(configMap["bgtransaction.tracking.request.interval"]);
                if (configMap.ContainsKey("bgtransaction.enable.web.services"))
                    this.EnableWebServices = Convert.ToBoolean(configMap["bgtransaction.enable.web.services"]);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception while updating background transaction configuration : {0}", 
                                                            e.Message);
            }
        }

        public void UpdateConfiguration(IConfig config)
        {
            IBackgroundTransactionConfig bgTransactionConfig = config as IBackgroundTransactionConfig;
            // A config of any other type is ignored without a message.
            if (bgTransactionConfig != null)
            {
                this.BackgroundTransaction = bgTransactionConfig.BackgroundTransaction;
                this.IsTraceEnabled = bgTransactionConfig.IsTraceEnabled;
                // Undoes the millisecond scaling of the source's getter and takes the raw interval
                // from its server map (without its multiplier), so the raw fields match the source's
                // fields.
                this.traceT = bgTransactionConfig.TraceThreshold / 1000F;
                this.transactionTrackingRequestInterval = Convert.ToInt32(bgTransactionConfig.ServerConfigMap["bgtransaction.tracking.request.interval"]);
                this.EnableWebServices = bgTransactionConfig.EnableWebServices;
            }
        }
        public void UpdateConfiguration(string configFile)
        {
            //No Implementation for file separately. 
        }
        #endregion
        #endregion

        public bool IsInitialized
        {
            get;
            private set;
        }
        public string PrintConfig()
        {
            // Prints the raw threshold but the multiplied interval, unlike ServerConfigMap, which
            // gives both raw.
            return string.Format("TrackingEnabled: {0}, TraceEnabled: {1}, TraceThreshold: {2}, TrackingRequestInterval: {3}, EnableWebServices : {4}",
                this.BackgroundTransaction, this.IsTraceEnabled, this.traceT, this.TrackingRequestInterval, this.EnableWebServices);
        }

        private void Initialize(string confFile)
        {

            // IsInitialized becomes true only when the file exists; a missing file still yields a
            // working instance built from defaults.
            if (System.IO.File.Exists(confFile))
            {
                configProp = PropertyFileReader.ReadFromFile(confFile);
                IsInitialized = true;
            }
            // Covers both a missing file and a reader that returned null. The empty dictionary
            // makes every getter fall back to its default, so tracking and tracing default to on
            // and web services to off.
            if (configProp == null)
                configProp = new PropertyFileReader(new StringDictionary());
            this.BackgroundTransaction = configProp.GetBooleanProperty("bgtransaction.tracking.enabled", true);
            this.IsTraceEnabled = configProp.GetBooleanProperty("bgtransaction.trace.enabled", true);
            this.traceT = configProp.GetFloatProperty("bgtransaction.trace.threshold", BasicTypesConstants.BGTRANSACTION_TRACE_THRESHOLD_DV);
            this.transactionTrackingRequestInterval = configProp.GetIntProperty("bgtransaction.tracking.request.interval", BasicTypesConstants.BGTRANSACTION_TRACKING_REQUEST_INTERVAL_DV);
            this.EnableWebServices = this.configProp.GetBooleanProperty("bgtransaction.enable.web.services", false);
            // Leaves each file-built instance with a multiplier of 1.
            UpdateMultiplier(null);
        }
        public static string GetConfigFile()
        {
            return @"\background_transaction.conf";
        }

        /// <summary>
        /// A null map resets the multiplier to 1, with a warning only if it held another value. A
        /// map without the interval key changes nothing. A map with the key sets the multiplier to
        /// its value; for example, 3 turns a raw interval of 10 into 30.
        /// </summary>
        public void UpdateMultiplier(Hashtable multiplierMap)
        {
            if (multiplierMap == null)
            {
                if (this.samplingFactorMultiplier != 1)
                    if (AgentLogger.Instance.Log.IsWarnEnabled)
                        AgentLogger.Instance.Log.Warn("SamplingFactor multiplier for BG txns reset to 1.");
                this.samplingFactorMultiplier = 1;
            }
            else if (multiplierMap.ContainsKey("bgtransaction.tracking.request.interval"))
            {
                int sampMultiplierTemp = Convert.ToInt32(multiplierMap["bgtransaction.tracking.request.interval"]);
                // Logs only on a real change, so repeated calls with the same value stay quiet.
                if (sampMultiplierTemp != this.samplingFactorMultiplier)
                {
                    this.samplingFactorMultiplier = sampMultiplierTemp;
                    if (AgentLogger.Instance.Log.IsDebugEnabled)
                        AgentLogger.Instance.Log.DebugFormat("SamplingFactor multiplier for BG txns set to " + this.samplingFactorMultiplier);
                }
            }
              
        }
    }
}
