/*
 * Base of the other metric data contracts here: record a long value, reset, and report HasData.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.Metrics
{
	public interface IMetricData : IJSONWriter, IProtocolWriter
	{
		string DisplayName { get; set; }
		bool HasData { get; }
		void RecordData(long value);
		void ResetData();
	}

}
