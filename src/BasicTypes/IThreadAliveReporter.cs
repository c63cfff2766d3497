/*
 * One settable flag that reports whether a thread is alive.
 */
namespace DotNetAgent.BasicTypes
{
    public interface IThreadAliveReporter
    {
        bool IsAlive
        {
            get;
            set;
        }
    }
}
