/*
 * A thread id paired with that thread's stack trace.
 */
using DotNetAgent.BasicTypes.StackTraces;

namespace DotNetAgent.BasicTypes.ThreadProfiling
{
    public interface IThreadInfo
    {
        int ThreadId { get; }
        IStackTrace StackTrace { get; }
    }
}
