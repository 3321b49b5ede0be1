/*
 * Presents a replaceable source list as a read-only list that bindings can observe, with reads
 * going straight to the current source so no copy of the items is kept. The SourceCollection
 * setter moves the change handler from the old source to the new one and announces a Reset.
 * Forwarded source events and that Reset all pass through OnCollectionChanged. It either raises
 * CollectionChanged plus PropertyChanged for Count and the indexer, or, while BlockEvents is set,
 * only records that a change happened, so that clearing BlockEvents later raises a single Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A read-only, observable view of a source list that can be swapped. Changes of an observable
    /// source are passed on; while <see cref="BlockEvents"/> is set they are held back, and one
    /// Reset is raised when it is cleared again (if anything changed meanwhile).
    /// </summary>
    public class RedirectedReadonlyObservableCollection<T> : IReadOnlyList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Never null after construction, because the setter replaces null with an empty list.
        /// </summary>
        private IList<T> m_Source;
        private bool m_BlockEvents;
        /// <summary>
        /// Set only by OnCollectionChanged while blocked, so a blocked stretch ends with at most
        /// one Reset however many changes it held back.
        /// </summary>
        private bool m_ChangedWhileBlocked;

        public RedirectedReadonlyObservableCollection()
            : this(new List<T>())
        {
        }

        public RedirectedReadonlyObservableCollection(IList<T> source)
        {
            // Goes through the setter so an observable source gets subscribed; the Reset raised
            // here reaches no handler, as none can be attached yet.
            SourceCollection = source;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The list shown; setting another one raises a Reset.
        /// </summary>
        public IList<T> SourceCollection
        {
            get => m_Source;
            set
            {
                // Null becomes a fresh empty list, so Count, the indexer and enumeration never
                // meet null.
                var source = value ?? new List<T>();
                // The same instance again neither resubscribes nor raises a Reset.
                if (ReferenceEquals(source, m_Source))
                    return;
                // Detaching first stops later changes of the old source from being passed on as
                // changes of this view.
                if (m_Source is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= OnSourceCollectionChanged;
                m_Source = source;
                if (m_Source is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += OnSourceCollectionChanged;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// While set, change notifications are held back.
        /// </summary>
        public bool BlockEvents
        {
            get => m_BlockEvents;
            set
            {
                if (m_BlockEvents == value)
                    return;
                m_BlockEvents = value;
                // Only clearing the flag can raise the held-back Reset; setting it raises nothing.
                if (!value && m_ChangedWhileBlocked)
                {
                    m_ChangedWhileBlocked = false;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        public int Count => m_Source.Count;

        public T this[int index] => m_Source[index];

        public IEnumerator<T> GetEnumerator() => m_Source.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The source's own arguments are passed on unchanged, with this view as sender; their
            // indexes fit because this view mirrors the source item for item.
            OnCollectionChanged(e);
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (m_BlockEvents)
            {
                m_ChangedWhileBlocked = true;
                return;
            }
            CollectionChanged?.Invoke(this, e);
            // Count and the indexer are announced after every passed-on change, whatever its
            // action.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        #region IList (read-only, for list bindings)

        bool IList.IsReadOnly => true;
        /// <summary>
        /// Not fixed size, since the source itself may still grow or shrink.
        /// </summary>
        bool IList.IsFixedSize => false;
        object ICollection.SyncRoot => this;
        bool ICollection.IsSynchronized => false;

        object IList.this[int index]
        {
            get => m_Source[index];
            set => throw new NotSupportedException();
        }

        bool IList.Contains(object value) => value is T item && m_Source.Contains(item);
        int IList.IndexOf(object value) => value is T item ? m_Source.IndexOf(item) : -1;
        void ICollection.CopyTo(Array array, int index)
        {
            // array.SetValue throws when the array is too short or its element type does not fit.
            foreach (var item in m_Source)
                array.SetValue(item, index++);
        }
        int IList.Add(object value) => throw new NotSupportedException();
        void IList.Clear() => throw new NotSupportedException();
        void IList.Insert(int index, object value) => throw new NotSupportedException();
        void IList.Remove(object value) => throw new NotSupportedException();
        void IList.RemoveAt(int index) => throw new NotSupportedException();

        #endregion
    }
}
