/*
 * Read-only application name, Apdex threshold as a float, and a limit on monitors.
 */
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.BasicTypes.Config
{
    public interface IAgentSettingsConfig
    {
        string ApplicationName { get; }

        float ApdexT { get; }

        int MaxMonitors { get; }
    }
}
