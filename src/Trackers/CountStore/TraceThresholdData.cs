/*
 * Plain holder for two counters, external component calls and exceptions, with public setters and
 * no logic.
 */
using DotNetAgent.BasicTypes.Trackers.CountStore;

namespace DotNetAgent.Trackers.CountStore
{
    public class TraceThresholdData : ITraceThresholdData
    {
        public TraceThresholdData()
        {
        }

        public long ExternalComponentCount { get; set; }

        public long ExceptionCount { get; set; }
    }
}
