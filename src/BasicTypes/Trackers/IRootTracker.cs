/*
 * Tracker at the root of a sequence. It holds the sequence name, background and error flags, an
 * inner exception, a normalized URI, and tracker count and threshold data.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Trackers.CountStore;

namespace DotNetAgent.BasicTypes.Trackers
{
    public interface IRootTracker : ITracker
    {
        string SequenceName { get; }
        void SetSequenceName(IConfigurationManager configManager);
        /// <summary>
        /// Sets the name directly, without a configuration manager.
        /// </summary>
        void SetCustomSequenceName(string transactionName);

        ITracker Tracker { get; }
        bool IsBackgroundTransaction { get; }
        bool HasError { get; set; }
        IException InnerException { get; set; }

        void Normalize(IConfigurationManager configManager);
        string NormalizedUri { get; }
        void UpdateSequenceName(IConfigurationManager configManager);
        ITrackerCountStore TrackerCountStore { get; }
        ITraceThresholdData TraceThresholdData { get; }
    }
}
