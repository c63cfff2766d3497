namespace DotNetAgent
{
    public abstract class Singleton<T>
    {
        protected abstract T CreateInstance();

        private T instance;

        public Singleton(T instance)
        {
            this.instance = instance;
            // Replaces the argument. CreateInstance runs before the derived constructor body.
            this.instance = this.CreateInstance();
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
