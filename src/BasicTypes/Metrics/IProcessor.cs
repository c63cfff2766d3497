/*
 * Processes an application config and exposes a settable finished flag.
 */
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.BasicTypes.Metrics
{
	public interface IProcessor
	{
		void Process(IAPMApplicationConfig config);
		bool ProcessFinished { get; set; }
	}
}
