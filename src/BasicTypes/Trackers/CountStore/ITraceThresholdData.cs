/*
 * Settable external component and exception counts, the type passed to ITracker.Exit.
 */
namespace DotNetAgent.BasicTypes.Trackers.CountStore
{
    public interface ITraceThresholdData
    {
        long ExternalComponentCount { get; set; }
        long ExceptionCount { get; set; }
    }
}
