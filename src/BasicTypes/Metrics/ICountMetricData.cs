/*
 * A count metric with min, max and total. The count rises by one or by a given amount, and
 * UpdateMetricData takes a response time, range and count.
 */
using DotNetAgent.BasicTypes.JSON;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface ICountMetricData : IMetricData
    {
        long Count { get; set; }
        long MinValue { get; }
        long MaxValue { get; }
        long Total { get; }
        void IncrementCount();
        void IncrementCount(long c);
        void UpdateMetricData(long responseTime, long min, long max, long count);
    }
}
