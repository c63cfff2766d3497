/*
 * Metric data exposing one named long value and an update method for it.
 */
using System;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.Metrics
{
	public interface IPerformanceMetricData : IMetricData, IJSONWriter, IProtocolWriter
	{
		long Value { get; }
		String Name { get; }

		void UpdatePerformanceMetricData(long value);
	}
}
