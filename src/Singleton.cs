namespace DotNetAgent
{
    public abstract class Singleton<T>
    {
        protected abstract T CreateInstance();

        private T instance;

        public Singleton(T instance)
        {
            // The argument is the fallback when CreateInstance yields none. CreateInstance runs
            // before the derived constructor body.
            this.instance = this.CreateInstance() ?? instance;
        }

        public T Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
