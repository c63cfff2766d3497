/*
 * Holds captured and uncaptured tracker count data and an external component count map keyed by
 * name. It also produces header and footer summary strings.
 */
using System;
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Trackers.CountStore
{
    public interface ITrackerCountStore
    {
        ITrackerCountData CapturedTrackerCountData { get; }
        ITrackerCountData UnCapturedTrackerCountData { get; }
        IDictionary<String, Int32> ExternalCompCountMap { get; }
        void RecordExternalComponent(String componentName);
        String GetHeaderSummary();
        String GetFooterSummary();
    }
}
