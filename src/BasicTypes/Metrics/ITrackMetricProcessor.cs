/*
 * Processor that tracks metrics for a root tracker and exposes that root tracker.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Metrics
{
	public interface ITrackMetricProcessor : IProcessor
	{
		void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config);
		IRootTracker RootTracker { get; }
	}
}
