/*
 * Per-thread profiling data: captures a stack to a given depth, and reports liveness and CPU time.
 */
namespace DotNetAgent.BasicTypes.ThreadProfiling
{
    public interface IThreadProfilingData
    {
        void SetStackTrace(int stackTraceDepth);
        bool IsAlive { get; }
        long GetCPUTime();
    }
}
