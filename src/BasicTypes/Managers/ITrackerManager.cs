/*
 * Exposes a tracker factory.
 */
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Managers
{
    public interface ITrackerManager
    {
        ITrackerFactory TrackerFactory { get; }
    }
}
