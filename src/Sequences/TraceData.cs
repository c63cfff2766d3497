/*
 * Remembers the duration, exception count and trace reason of the last kept trace for one key. It
 * decides whether a newer trace for the same key can be dropped. A newer trace is kept only if it
 * is slower, or if it is a handled-exception trace with more exceptions; keeping it replaces the
 * stored values.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Sequences;

namespace DotNetAgent.Sequences
{
    /// <summary>
    /// Intialvalue(response time or exception count whichever is greater) of a request for being dropped the second time.
    /// </summary>
    public class TraceData : ITraceData
    {
        public TraceData(StackTraceTypes traceReason, double duration, long exceptionCount)
        {
            Duration = duration;
            ExceptionCount = exceptionCount;
            TraceReason = traceReason;
        }

        public double Duration { get; private set; }

        public long ExceptionCount { get; private set; }

        public StackTraceTypes TraceReason { get; private set; }

        public bool CanDrop(StackTraceTypes newTraceReason, double newDuration, long newExceptionCount)
        {
            bool canDrop = true;
            // If anything throws, the initial true stands and the trace is dropped.
            try
            {
                // For example, with 200 ms and 2 exceptions stored, a 250 ms trace is kept, and a
                // 150 ms HandledException trace with 3 exceptions is kept. A 150 ms trace with 3
                // exceptions but no HandledException flag is dropped.
                if (IsDurationExceeds(newDuration) || IsExceptionCountExceeds(newTraceReason, newExceptionCount))
                    canDrop = false;

                if (!canDrop)
                {
                    Duration = newDuration;
                    ExceptionCount = newExceptionCount;
                    TraceReason = newTraceReason;
                }
            }
            catch
            {
            }

            return canDrop;
        }

        private bool IsDurationExceeds(double newDuration)
        {
            // Strictly greater, so an equal duration doesn't count.
            return newDuration > Duration;
        }

        private bool IsExceptionCountExceeds(StackTraceTypes newTraceReason, long newExceptionCount)
        {
            bool result = false;
            // Bitwise test, so any reason that combines HandledException with other flags also
            // qualifies.
            if ((newTraceReason & StackTraceTypes.HandledException) == StackTraceTypes.HandledException)
            {
                if (newExceptionCount > ExceptionCount)
                {
                    result = true;
                }
            }
            return result;
        }
    }
}
