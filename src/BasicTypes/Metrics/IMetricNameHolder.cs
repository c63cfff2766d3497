/*
 * Settable namespace and name of a metric, readable from JSON and writable as JSON or protocol
 * text.
 */
using System;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.Metrics
{
	public interface IMetricNameHolder : IJSONWriter, IProtocolWriter, IJSONReader
	{
		String NameSpace { get; set; }
		String Name { get; set; }
	}
}
