/*
 * Duration, exception count and trace reason of a trace, plus a check against the values of a new
 * candidate.
 */
namespace DotNetAgent.BasicTypes.Sequences
{
    public interface ITraceData
    {
        double Duration { get; }
        long ExceptionCount { get; }
        StackTraceTypes TraceReason { get; }

        bool CanDrop(StackTraceTypes newTraceReason, double newDuration, long newExceptionCount);
    }
}
