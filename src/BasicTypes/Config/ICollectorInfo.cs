/*
 * Combines endpoint and license settings into one cloneable collector description with a protocol.
 */
using System;

namespace DotNetAgent.BasicTypes.Config
{
	public interface ICollectorInfo : IApmConfig, IEvsavoConfig, ICloneable
	{
		bool IsHTTPS { get; }

        string Protocol { get; }
	}
}
