/*
 * Application filter configuration, with a map of monitored names, a use flag and a per-name skip
 * check.
 */
namespace DotNetAgent.BasicTypes.Config
{
    public interface IAppFilterSettingsConfig : IConfig
    {
        IReadOnlyStringDictionary MonitoredAppNames { get; }
        bool UseAppFilter { get; }

        bool IsSkipApplication(string appName);
    }
}
