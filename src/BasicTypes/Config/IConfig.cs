/*
 * Base configuration contract. Three UpdateConfiguration overloads take a Hashtable, another
 * IConfig or a config file path. It also declares multiplier updates, an initialised flag,
 * printing, and server, hidden and agent maps.
 */
using System.Collections;
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Config
{
    public interface IConfig
    {
        void UpdateConfiguration(Hashtable configMap);
        void UpdateConfiguration(IConfig agentConfig);
        
        void UpdateConfiguration(string configFile);
        
        void UpdateMultiplier(Hashtable multiplierMap);

        bool IsInitialized { get; }

        string PrintConfig();

        Dictionary<string, object> ServerConfigMap { get; }
        Dictionary<string, object> HiddenConfigMap { get; }
        Dictionary<string, object> AgentConfigMap { get; }
    }
}
