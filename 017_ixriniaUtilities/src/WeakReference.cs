namespace ixrinia.Utilities
{
    /// <summary>
    /// A typed weak reference whose <see cref="Target"/> is null once the object was collected.
    /// </summary>
    public class WeakReference<T> where T : class
    {
        private readonly System.WeakReference m_Reference;

        public WeakReference(T target)
        {
            m_Reference = new System.WeakReference(target);
        }

        public T Target
        {
            get => m_Reference.Target as T;
            set => m_Reference.Target = value;
        }

        public bool IsAlive => m_Reference.IsAlive;

        public bool TryGetTarget(out T target)
        {
            target = Target;
            return target != null;
        }

        public void SetTarget(T target)
        {
            Target = target;
        }
    }
}
