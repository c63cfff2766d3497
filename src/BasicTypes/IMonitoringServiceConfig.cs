/*
 * Monitoring service settings: type, config and collector files, an enable flag, a long interval,
 * an operations URL, operation names and a read-only map from operation to API.
 */
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes
{
    public interface IMonitoringServiceConfig
    {
        string MonitorType { get; }

        string ConfigFile { get; }

        string CollectorConfigFile { get; }

        bool Enabled { get; }

        long Interval { get; }
        string OperationsUrl { get; }
        IEnumerable<string> Operations { get; }
        IReadOnlyDictionary<string, string> OperationAPIs { get; }
    }
}
