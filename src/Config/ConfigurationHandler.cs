/*
 * Owns the live config of type T for one file, plus a second instance holding the values it had
 * before the latest change. RefreshConfiguration polls by comparing the file's UTC write time with
 * the last one seen. On a newer time, it copies the current values into PrevConfig before applying
 * the file. UpdateConfiguration(Hashtable) uses the same copy-then-apply order for maps.
 * IsConfigurationModified reports only the outcome of the most recent refresh.
 */
using System;
using System.Collections;
using System.IO;
using DotNetAgent.BasicTypes.Config;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Config
{
    public class ConfigurationHandler<T> : IConfigUpdate, IConfigurationHandler<T>, IConfigurationListener
        where T : class, IConfig
    {
        /// <summary>
        /// Epoch from which LastModifiedTime counts milliseconds.
        /// </summary>
        private readonly DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0);
        /// <summary>
        /// Starts at construction time, so a file written before the handler existed is not
        /// reported as modified by the first refresh.
        /// </summary>
        private DateTime lastWriteTime = DateTime.UtcNow;
        private T agentConfig = default(T);
        private string configFilePath = string.Empty;
        
        public ConfigurationHandler(string configFilePath)
        {
            // An empty path is only logged and construction continues; later refreshes then return
            // false, because File.Exists is false for an empty path.
            if (string.IsNullOrEmpty(configFilePath))
                AgentLogger.Instance.Log.CriticalErrorFormat("Configuration file is empty.", configFilePath);

            AgentLogger.Instance.Log.InfoFormat("Configuration created for {0}", configFilePath);
            this.configFilePath = configFilePath;
            this.IsConfigurationModified = false;
            agentConfig = ConfigurationFactory<T>.GetConfigInstance(configFilePath);
            // PrevConfig starts as a copy of the freshly loaded config, so both hold equal values
            // until the first change.
            this.PrevConfig = ConfigurationFactory<T>.GetConfigInstance(agentConfig);
        }

        #region IConfigurationHandler<T> Members/Properties
        public T CurrentConfig
        {
            get
            {
                return agentConfig;
            }
        }

        public T PrevConfig
        {
            get;
            private set;
        }

        public bool CanSendConfig
        {
            get;
            set;
        }
        
        public bool IsConfigurationModified
        {
            get;
            private set;
        }

        public string ConfigurationFile
        {
            get
            {
                return this.configFilePath;
            }
        }

        public long LastModifiedTime
        {
            get
            {
                // Example: a write time two seconds after baseTime gives 2000.
                return (long)((lastWriteTime - baseTime).TotalMilliseconds);
            }
        }


        #endregion

        #region IConfigurationListener Members

        public virtual bool RefreshConfiguration()
        {

            if (!File.Exists(configFilePath))
                return false;

           
                DateTime currentConfigTime = File.GetLastWriteTimeUtc(configFilePath);
                // Cleared on every call that finds the file, so the flag is true only for the
                // refresh that saw the change.
                this.IsConfigurationModified = false;

                if (currentConfigTime > lastWriteTime)
                {
                    AgentLogger.Instance.Log.Info("Config file modified..!; Config File : " + configFilePath);
                    lastWriteTime = currentConfigTime;
                    this.IsConfigurationModified = true;
                    AgentLogger.Instance.Log.DebugFormat("LastModifiedTime: {0}", LastModifiedTime.ToString());
                    // PrevConfig must take the current values before the file is applied;
                    // reversing these two calls would make it capture the new values instead.
                    PrevConfig.UpdateConfiguration(agentConfig);
                    agentConfig.UpdateConfiguration(configFilePath);
                }
            

            return true;
        }

        public void StopListening()
        {
            // With the path cleared, File.Exists fails, so every later RefreshConfiguration
            // returns false without touching either config.
            this.configFilePath = string.Empty;
        }
        #endregion

        #region IConfigurationListener Members


        /// <summary>
        /// Uses the same copy-then-apply order as a file refresh, but leaves lastWriteTime and
        /// IsConfigurationModified unchanged.
        /// </summary>
        public void UpdateConfiguration(Hashtable configMap)
        {
            //Update the previous confiugration ....
            if (this.PrevConfig != null)
                this.PrevConfig.UpdateConfiguration(agentConfig);

            if (this.agentConfig != null)
                this.agentConfig.UpdateConfiguration(configMap);
        }

        public void SetLastModifiedTime()
        {
            // Records the file's current write time so the next refresh treats the file as
            // unchanged.
            this.lastWriteTime = File.GetLastWriteTimeUtc(configFilePath);
        }
        #endregion


        public void UpdateMultiplier(Hashtable multiplierMap)
        {
            // Only the live config receives the multiplier; PrevConfig keeps whatever value it
            // had.
            agentConfig.UpdateMultiplier(multiplierMap);
        }
    }
}
