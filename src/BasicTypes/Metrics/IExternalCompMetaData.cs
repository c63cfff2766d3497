/*
 * Describes an external component by port, IP address and host. It carries a call count, a
 * response time and a separate error count.
 */
namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IExternalCompMetaData
    {
        int Port { get; }
        string IpAddress { get; }
        string Host { get; }

        long Count { get; }
        long ResponseTime { get; }
        void RecordData(long responseTime);
        void UpdateData(long responseTime, long count);

        long ErrCount { get; }
        void RecordErrData(long count);
    }
}
