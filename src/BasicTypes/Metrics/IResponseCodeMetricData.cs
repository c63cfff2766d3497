/*
 * Metric data pairing an integer response code with a long count, plus an update method.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.Metrics
{
	public interface IResponseCodeMetricData : IMetricData, IJSONWriter, IProtocolWriter
	{
		long ResponseCodeCount { get; }
		int ResponseCode { get; }

		void UpdateResponseMetricData(long value);
	}
}
