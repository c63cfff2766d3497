/*
 * Per-component metrics: name, call count, response time, error count, an external flag, and a map
 * of external server metadata keyed by string. Recording takes either connection info with a
 * failure flag, or explicit host, IP, port and error count. UpdateComponentData also takes a call
 * count.
 */
using System.Collections;
using System.Collections.Generic;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IComponentMetricData : IMetricData
    {
        string ComponentName { get; }

        long ComponentCount { get; }

        long ResponseTime { get; }

        long ErrCount { get; }

        bool IsExternal { get; }

        IDictionary<string, IExternalCompMetaData> ExternalServerDataMap { get; }

        void RecordResponseTime(long responseTime, IConnectionInfo connectionInfo, bool isFailed);

        void RecordResponseTime(long responseTime, string host, string ip, int port, long errCount);

        void UpdateComponentData(long responseTime, long count, string host, string ip, int port, long errCount);
    }
}
