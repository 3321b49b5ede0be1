/*
 * Keeps a filtered, live view of a Screen's Fields. The constructor subscribes to the screen's
 * collection-change event and can fill the list by enumerating the screen's fields in the chosen
 * order. Each add, remove, replace or reset on the source is then mirrored here through
 * FilterField. Dispose detaches the handler so the screen no longer calls into this collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ixrinia.Fields;

namespace ixrinia.ApplicationContext
{
    public abstract class FieldCollection : Objects.Collection, IEnumerable<IField>, IDisposable
    {
        protected Screen m_Screen;
        private readonly Screen.EnumOrder m_FieldEnumOrder;
        private INotifyCollectionChanged m_FieldsCollectionChanged;

        /// <summary>
        /// Returning true excludes the field; returning false lets EnumAddField pass it to
        /// AddField.
        /// </summary>
        protected abstract bool FilterField(Field field);

        /// <summary>
        /// Declared with new, so a call made through a base-typed reference runs the base Dispose,
        /// not this one.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The explicit and finalizer paths run the same steps, and the null check turns a second
        /// call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool dispose)
        {
            if (m_FieldsCollectionChanged != null)
            {
                m_FieldsCollectionChanged.CollectionChanged -= OnFieldsCollectionChanged;
                m_FieldsCollectionChanged = null;
            }

            m_Screen = null;
        }

        ~FieldCollection()
        {
            Dispose(false);
        }

        protected FieldCollection(Screen screen, bool reload = true,
            Screen.EnumOrder fieldEnumOrder = Screen.EnumOrder.IndexOrder)
        {
            m_Screen = screen;
            m_FieldEnumOrder = fieldEnumOrder;
            // The cast throws InvalidCastException if the screen's Fields does not implement
            // INotifyCollectionChanged.
            m_FieldsCollectionChanged = (INotifyCollectionChanged)m_Screen.Fields;
            m_FieldsCollectionChanged.CollectionChanged += OnFieldsCollectionChanged;

            // With reload false the collection stays empty until Reload is called, although source
            // events already arrive.
            if (reload)
            {
                InternalReload();
            }
        }

        protected virtual void Reload()
        {
            InternalReload();
        }

        private void InternalReload()
        {
            // Clearing first keeps a reload from duplicating fields already held.
            Clear();

            m_Screen.EnumFields(EnumAddField, m_FieldEnumOrder);
        }

        /// <summary>
        /// Returns true whether or not the field was kept, so the filter result never reaches
        /// EnumFields.
        /// </summary>
        protected bool EnumAddField(Field field)
        {
            if (FilterField(field))
            {
                return true;
            }

            AddField(field);

            return true;
        }

        protected virtual void AddField(Field field)
        {
            Add(field);
        }

        protected virtual void OnFieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) // Event handler
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Field field in args.NewItems)
                    {
                        EnumAddField(field);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Field field in args.OldItems)
                    {
                        // The Contains check skips fields that the filter excluded earlier.
                        if (Contains(field))
                        {
                            Remove(field);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Old and new items are paired by index. A held original is swapped in place
                    // if the new field passes the filter, and removed if it does not. An original
                    // that was never held lets a passing new field be appended.
                    for (var index = 0; index < args.NewItems.Count; index++)
                    {
                        var originalField = (Field) args.OldItems[index];
                        var newField = (Field) args.NewItems[index];
                        int i = IndexOf(originalField);

                        if (i >= 0)
                        {
                            if (!FilterField(newField))
                            {
                                this[i] = newField;
                            }
                            else
                            {
                                Remove(originalField);
                            }

                        }
                        else
                        {
                            if (!FilterField(newField))
                            {
                                EnumAddField(newField);
                            }
                        }
                    }

                    break;
                // Move actions match no case and leave this collection as it is.
                case NotifyCollectionChangedAction.Reset:
                    Reload();
                    break;
            }
        }

        IEnumerator<IField> IEnumerable<IField>.GetEnumerator()
        {
            // Cast throws if an item is not an IField.
            return Items.Cast<IField>().GetEnumerator();
        }
    }
}
