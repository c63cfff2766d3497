/*
 * Checks whether a root tracker's trace can be dropped under a configuration manager; it can be
 * cleared.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Sequences
{
    public interface ITraceDropper
    {
        void Clear();

        bool CanDropTrace(IRootTracker rootTracker, IConfigurationManager configManager);
    }
}
