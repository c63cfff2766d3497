/*
 * Creates a root tracker around a tracker, given a configuration manager and a background flag.
 */
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.BasicTypes.Trackers
{
    public interface ITrackerFactory
    {
        IRootTracker CreateRootTracker(ITracker tracker, IConfigurationManager configManager, bool isBackgroundTransaction);
    }
}
