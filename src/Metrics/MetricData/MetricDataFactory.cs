/*
 * Builds each kind of metric data behind the IMetricData interface and sets its display name
 * before returning it. The composite variant wraps the apdex metric passed in and gets fresh
 * stores of its own.
 */
using DotNetAgent.BasicTypes.Metrics;

namespace DotNetAgent.Metrics.MetricData
{
	public class MetricDataFactory : IMetricDataFactory
	{

		public IMetricData CreateResponseTimeMetricData(string displayName)
		{
			IResponseTimeMetricData metric = new ResponseTimeMetricData();
			metric.DisplayName = displayName;
			return metric;
		}

		public IMetricData CreateApdexMetricData(string displayName,float apdexT)
		{
			IApdexMetricData metric = new ApdexMetricData(apdexT);
			metric.DisplayName = displayName;
			return metric;
		}

		public IMetricData CreateBackgroundMetricData(string displayName)
		{
			IApdexMetricData metric = new BackgroundMetricData();
			metric.DisplayName = displayName;
			return metric;
		}

		public IMetricData CreateCompositeMetricData(string displayName,IApdexMetricData apdexMetricData)
		{
			ICompositeMetricData metric = new CompositeMetricData(apdexMetricData);
			metric.DisplayName = displayName;
			return metric;
		}
	}
}
