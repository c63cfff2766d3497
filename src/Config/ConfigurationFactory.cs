/*
 * Maps a config interface type to its concrete class and builds an instance, either from a file
 * path or as a copy of an existing config. Dispatch compares typeof(T) for exact equality with six
 * interfaces, so T must be one of those interfaces itself. A concrete class or any other interface
 * as T produces null. ConfigurationHandler uses the file overload for its live config and the copy
 * overload for its previous-config snapshot.
 */
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Config
{
    public class ConfigurationFactory<T> where T : class, IConfig
    {
        #region Public_Functions
        public static T GetConfigInstance(string configFile)
        {
            IConfig config = null;
            // These branches mirror those of the copy overload below, so every type that can be
            // built from a file can also be copied.
            if (typeof(T) == typeof(IAgentConfig))
            {
                config = new DotNetAgentConfig(configFile);
            }
            else if (typeof(T) == typeof(IAPMApplicationConfig))
            {
                config = new APMApplicationConfig(configFile);
            }
            else if (typeof(T) == typeof(ITransactionRewriterConfig))
            {
                config = new TransactionRewriterConfig(configFile);
            }
            else if (typeof(T) == typeof(ISequenceDropperConfig))
            {
                config = new SequenceDropperConfig(configFile);
            }
            else if (typeof(T) == typeof(IBackgroundTransactionConfig))
            {
                config = new BackgroundTransactionConfig(configFile);
            }
            else if (typeof(T) == typeof(IUpdaterConfig))
            {
                config = new DotNetAgentUpdaterConfig(configFile);
            }

            // For a matched branch the as cast always succeeds, since each class is created for
            // its own interface; an unmatched T leaves config null.
            return (config as T);
        }

        /// <summary>
        /// Builds a copy of an existing config, for the same interface types as the file overload.
        /// </summary>
        public static T GetConfigInstance(T config)
        {
            IConfig defaultConfig = null;
            if (typeof(T) == typeof(IAgentConfig))
            {
                // Because T equals the tested interface here, the as cast only retypes config, and
                // a null config reaches the copy constructor as null.
                defaultConfig = new DotNetAgentConfig(config as IAgentConfig);
            }
            else if (typeof(T) == typeof(IAPMApplicationConfig))
            {
                defaultConfig = new APMApplicationConfig(config as IAPMApplicationConfig);
            }
            else if (typeof(T) == typeof(ITransactionRewriterConfig))
            {
                defaultConfig = new TransactionRewriterConfig(config as ITransactionRewriterConfig);
            }
            else if (typeof(T) == typeof(ISequenceDropperConfig))
            {
                defaultConfig = new SequenceDropperConfig(config as ISequenceDropperConfig);
            }
            else if (typeof(T) == typeof(IBackgroundTransactionConfig))
            {
                defaultConfig = new BackgroundTransactionConfig(config as IBackgroundTransactionConfig);
            }
            else if (typeof(T) == typeof(IUpdaterConfig))
            {
                defaultConfig = new DotNetAgentUpdaterConfig(config as IUpdaterConfig);
            }

            return (defaultConfig as T);
        }
        #endregion
    }
}
