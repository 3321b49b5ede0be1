/*
 * Wraps a source list so callers see and edit it through two conversion delegates, with no copy
 * kept. Reads and enumeration call convertTo on each item every time. Writes, and lookups such as
 * Remove, IndexOf and Contains, call convertFrom and then rely on the source's own equality for
 * the result. When the source raises collection or property change events, the view re-raises them
 * with itself as sender, and collection items are converted on the way through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A live, editable view of a list of <typeparamref name="FromType"/> items as
    /// <typeparamref name="ToType"/> items. Reads convert with convertTo, writes go to the source
    /// converted with convertFrom, and the source's change events are passed on converted.
    /// </summary>
    public class ObservableCastCollection<FromType, ToType> : IList<ToType>, IList, IReadOnlyList<ToType>,
        INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly IList<FromType> m_Source;
        private readonly Func<ToType, FromType> m_ConvertFrom;
        private readonly Func<FromType, ToType> m_ConvertTo;

        /// <param name="source">The list that holds the items.</param>
        /// <param name="convertFrom">Converts a view item to the source's type.</param>
        /// <param name="convertTo">Converts a source item to the view's type.</param>
        /// <param name="useWeakEvents">Listen to the source through weak handlers, so the source
        /// does not keep this view alive.</param>
        public ObservableCastCollection(IList<FromType> source, Func<ToType, FromType> convertFrom, Func<FromType, ToType> convertTo, bool useWeakEvents = false)
        {
            // Only the source is checked for null; the delegates are used as given.
            m_Source = source ?? throw new ArgumentNullException(nameof(source));
            m_ConvertFrom = convertFrom;
            m_ConvertTo = convertTo;

            if (source is INotifyCollectionChanged collectionChanged)
            {
                // The view stays subscribed for its own lifetime unless weak events are chosen.
                NotifyCollectionChangedEventHandler handler = OnSourceCollectionChanged;
                // The lambda given to Wrap removes that handler from the source's event.
                collectionChanged.CollectionChanged += useWeakEvents
                    ? WeakEventHandler.Wrap(handler, weak => collectionChanged.CollectionChanged -= weak)
                    : handler;
            }

            if (source is INotifyPropertyChanged propertyChanged)
            {
                PropertyChangedEventHandler handler = OnSourcePropertyChanged;
                propertyChanged.PropertyChanged += useWeakEvents
                    ? WeakEventHandler.Wrap(handler, weak => propertyChanged.PropertyChanged -= weak)
                    : handler;
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventArgs args;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each event carries freshly converted items, built with convertTo at the time
                    // it is raised.
                    args = new NotifyCollectionChangedEventArgs(e.Action, Convert(e.NewItems), e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    args = new NotifyCollectionChangedEventArgs(e.Action, Convert(e.OldItems), e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    args = new NotifyCollectionChangedEventArgs(e.Action, Convert(e.NewItems), Convert(e.OldItems), e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Keeps both indexes so listeners can move the item in their own copies.
                    args = new NotifyCollectionChangedEventArgs(e.Action, Convert(e.NewItems), e.NewStartingIndex, e.OldStartingIndex);
                    break;
                default:
                    // Reset, and any other action, is passed on with no items.
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                    break;
            }

            CollectionChanged?.Invoke(this, args);
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        private IList Convert(IList items)
        {
            // A null item list stays null, which the event constructors accept for actions without
            // items.
            return items?.Cast<FromType>().Select(item => m_ConvertTo(item)).ToList();
        }

        #region IList<ToType>

        public ToType this[int index]
        {
            get => m_ConvertTo(m_Source[index]);
            // Stores the converted value in the source, whose own change event then reaches
            // listeners.
            set => m_Source[index] = m_ConvertFrom(value);
        }

        public int Count => m_Source.Count;

        public bool IsReadOnly => m_Source.IsReadOnly;

        public void Add(ToType item) => m_Source.Add(m_ConvertFrom(item));

        public void Insert(int index, ToType item) => m_Source.Insert(index, m_ConvertFrom(item));

        /// <summary>
        /// Finds the item only when the source treats convertFrom(item) as equal to a stored item.
        /// </summary>
        public bool Remove(ToType item) => m_Source.Remove(m_ConvertFrom(item));

        public void RemoveAt(int index) => m_Source.RemoveAt(index);

        public void Clear() => m_Source.Clear();

        public int IndexOf(ToType item) => m_Source.IndexOf(m_ConvertFrom(item));

        public bool Contains(ToType item) => m_Source.Contains(m_ConvertFrom(item));

        public void CopyTo(ToType[] array, int arrayIndex)
        {
            // Each item is converted as it is copied; the array must have room from arrayIndex on.
            foreach (var item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        /// <summary>
        /// Lazy: conversions run during each enumeration, not when it starts.
        /// </summary>
        public IEnumerator<ToType> GetEnumerator() => m_Source.Select(item => m_ConvertTo(item)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        #region IList

        object IList.this[int index]
        {
            get => this[index];
            set => this[index] = (ToType)value;
        }

        bool IList.IsFixedSize => false;

        bool ICollection.IsSynchronized => false;

        /// <summary>
        /// Uses the source's lock object when it has one, otherwise the source itself.
        /// </summary>
        object ICollection.SyncRoot => (m_Source as ICollection)?.SyncRoot ?? m_Source;

        int IList.Add(object value)
        {
            Add((ToType)value);
            // Reports the last index, which matches only when the source's Add appends.
            return Count - 1;
        }

        /// <summary>
        /// Values of another type are never reported as contained.
        /// </summary>
        bool IList.Contains(object value) => value is ToType item && Contains(item);

        int IList.IndexOf(object value) => value is ToType item ? IndexOf(item) : -1;

        void IList.Insert(int index, object value) => Insert(index, (ToType)value);

        /// <summary>
        /// Values of another type are ignored without an error.
        /// </summary>
        void IList.Remove(object value)
        {
            if (value is ToType item)
            {
                Remove(item);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            foreach (var item in this)
            {
                array.SetValue(item, index++);
            }
        }

        #endregion
    }
}
