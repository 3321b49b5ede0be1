/*
 * Base for screen layouts that hand out field layouts of one type, reusing them when layout
 * caching is enabled. Create binds the screen and, with caching on, builds a stack of spare
 * layouts from what the pool rents for the field count. CreateFieldLayout pops a spare or makes a
 * new one, ReleaseFieldLayout pushes layouts back, and ResetLayout resets every field and returns
 * the stack to the pool.
 */
using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;
using System.Collections.Generic;
using ixrinia.Fields;

namespace ixrinia.ApplicationContext
{
    public abstract class ScreenLayoutBase<TFieldLayout>
        where TFieldLayout : class, IFieldLayout, new()
    {
        private Stack<TFieldLayout> m_FieldLayouts;
        protected Screen Screen { get; private set; }
        private MemoryPool<TFieldLayout> FieldLayoutMemoryPool { get; set; }

        protected void Create(Screen screen, MemoryPool<TFieldLayout> fieldLayoutMemoryPool)
        {
            Screen = screen;
            FieldLayoutMemoryPool = fieldLayoutMemoryPool;
            if (ixrinia.Utilities.Features.CacheLayoutObjects.IsEnabled)
                m_FieldLayouts = new Stack<TFieldLayout>(FieldLayoutMemoryPool.Rent(Screen.FieldCount));
        }

        public IFieldLayout CreateFieldLayout(IField field, GetPropertyBagDelegate propertyBagCallback, NotifyPropertyChangedDelegate notifyPropertyChanged)
        {
            // Without caching, or when no spare is left, a new layout is built.
            var fieldLayout = m_FieldLayouts != null && m_FieldLayouts.Count > 0 ? m_FieldLayouts.Pop() : new TFieldLayout();

            InitialiseFieldLayout(fieldLayout, (Field)field, propertyBagCallback, notifyPropertyChanged);

            return fieldLayout;
        }

        protected abstract void InitialiseFieldLayout(TFieldLayout fieldLayout, Field field, GetPropertyBagDelegate propertyBagCallback, NotifyPropertyChangedDelegate notifyPropertyChanged);

        public void ReleaseFieldLayout(IFieldLayout fieldLayout)
        {
            if (m_FieldLayouts != null)
            {
                // Layouts of any other type are ignored.
                if (fieldLayout is TFieldLayout layout)
                {
                    m_FieldLayouts.Push(layout);
                }
            }
        }
        internal virtual void VoidLayout()
        {
            // ResetLayout reads Screen, so it runs before Screen is cleared.
            ResetLayout();
            Screen = null;
        }

        public virtual void ApplyLayout()
        {
        }

        public virtual void ResetLayout()
        {
            // reset all fields so that they don't reference the previous layout instance.
            Screen.Fields.ForEach(field => { field.ResetLayout(); });
            // return the object to the memory pool if it exists.
            if (m_FieldLayouts != null)
            {
                // Setting the stack to null stops it being returned twice and makes later releases
                // do nothing.
                FieldLayoutMemoryPool.Return(m_FieldLayouts);
                m_FieldLayouts = null;
            }
        }
    }
}
