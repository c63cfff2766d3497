/*
 * Pairs a metric name holder with its metric data; both can be written as JSON and protocol text.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.Metrics
{
	public interface IMetric : IJSONWriter, IProtocolWriter
	{
		IMetricNameHolder MetricName { get; }
		IMetricData MetricData { get; }
	}
}
