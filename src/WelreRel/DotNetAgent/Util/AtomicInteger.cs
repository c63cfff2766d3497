using System.Threading;

namespace WelreRel.DotNetAgent.Util
{
    /// <summary>
    /// An int counter that threads may increment concurrently.
    /// </summary>
    public class AtomicInteger
    {
        private int value;

        public int IncrementAndGet()
        {
            return Interlocked.Increment(ref value);
        }
    }
}
