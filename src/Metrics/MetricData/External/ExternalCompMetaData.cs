using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.Metrics.MetricData.External
{
    /// <summary>
    /// Per-endpoint totals for an outgoing call target, identified by host, IP and port.
    /// </summary>
    public class ExternalCompMetaData : IExternalCompMetaData
    {
        public int Port { get; private set; }
        public string IpAddress { get; private set; }
        public string Host { get; private set; }


       

        /// <summary>
        /// The connection info must not be null, since it is read without a check.
        /// </summary>
        public ExternalCompMetaData(IConnectionInfo connectionInfo)
        {

            Port = connectionInfo.Port;
            IpAddress = connectionInfo.IpAddress;
            Host = connectionInfo.Host;
        }

        public ExternalCompMetaData(string host,string ip,int port)
        {

            Port = port;
            IpAddress = ip;
            Host = host;
        }

        public long Count { get; protected set; }

        public long ResponseTime { get; protected set; }
        public void RecordData(long responseTime)
        {
            ++Count;
            ResponseTime += responseTime;
        }
        /// <summary>
        /// Adds a pre-aggregated batch: a batch of 3 calls makes Count go up by 3.
        /// </summary>
        public void UpdateData(long responseTime, long count)
        {
            Count += count;
            ResponseTime += responseTime;
        }

        public long ErrCount { get; protected set; }

        /// <summary>
        /// The failed calls are already counted in Count by RecordData or UpdateData.
        /// </summary>
        public void RecordErrData(long errCount)
        {
            ErrCount += errCount;
        }
    }
}
