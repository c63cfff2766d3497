/*
 * Response time metric data with a response time, a minimum, a maximum, a long Count and a
 * separate int ActualCount.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.Metrics
{
	public interface IResponseTimeMetricData : IMetricData, IJSONWriter, IProtocolWriter
	{
		long ResponseTime { get; }
		long MinResponseTime { get; }
		long MaxResponseTime { get; }
		long Count { get; }
		int ActualCount { get; }

		void RecordResponseTime(long responseTime);
		void UpdateMetricData(long responseTime, long min, long max, long count);
		/// <summary>
		/// Overload that takes another metric data object instead of its separate values.
		/// </summary>
		void UpdateMetricData(IResponseTimeMetricData metricData);
	}
}
