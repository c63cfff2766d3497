/*
 * Gives access to the tracker, metric and sequence track managers.
 */
using DotNetAgent.BasicTypes.Managers;

namespace WelreRel.DotNetAgent.BasicTypes.Managers
{
    public interface IAgentManager
    {
        ITrackerManager TrackerManager { get; }
        IMetricManager MetricManager { get; }
        ISequenceTrackManager SeqeunceTrackManager { get; }
    }
}
