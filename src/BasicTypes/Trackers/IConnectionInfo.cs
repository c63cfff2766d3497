/*
 * Settable host, port, IP address and external URL of a connection.
 */
using System;

namespace DotNetAgent.BasicTypes.Trackers
{
	public interface IConnectionInfo
	{
		string Host { get; set; }
		Int32 Port { get; set; }
		string IpAddress { get; set; }
		string ExternalUrl { get; set; }
	}
}
