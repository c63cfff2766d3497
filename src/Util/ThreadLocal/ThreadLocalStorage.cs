using System.Threading;
using DotNetAgent.BasicTypes.Util.ThreadLocal;

namespace DotNetAgent.Util.ThreadLocal
{
    /// <summary>
    /// Holds one value per logical call flow: the value follows an async request across awaits
    /// that resume on other threads.
    /// </summary>
    public class ThreadLocalStorage<T> : ILocalStorage<T>
    {
        private readonly AsyncLocal<T> storage = new AsyncLocal<T>();

        public T GetData()
        {
            return storage.Value;
        }

        public void SetData(T value)
        {
            storage.Value = value;
        }

        public void Clear()
        {
            storage.Value = default(T);
        }
    }
}
