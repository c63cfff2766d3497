/*
 * Metric data for one error type and its count, writable as JSON and protocol text.
 */
using System;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.Metrics
{
	public interface IErrorMetricData : IMetricData, IJSONWriter, IProtocolWriter
	{
		long ErrorCount { get; }
		String ErrorType { get; }

		void RecordError();

		void UpdateErrorMetricData(long count);
	}
}
