/*
 * An auto-update switch plus a custom agent configuration map keyed by name.
 */
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Config
{
    public interface IUpdaterConfig : IConfig
    {
        bool EnableAutoUpdate { get; }

        Dictionary<string, object> CustomAgentConfigMap { get; }
       
    }
}
