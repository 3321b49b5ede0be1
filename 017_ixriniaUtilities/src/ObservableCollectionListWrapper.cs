namespace ixrinia.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    /// <summary>
    /// Wrapper that exposes a (non-observable) <see cref="IList{T}"/> of type
    /// <typeparamref name="TType"/> as an <see cref="ObservableCollection{T}"/>.
    /// </summary>
    /// <typeparam name="TType">The type of items contained in the collection.</typeparam>
    public class ObservableCollectionListWrapper<TType> : IList<TType>, INotifyCollectionChanged
    {
        /// <summary>
        /// Every member reads and writes this list directly, so changes made to it without going
        /// through the wrapper raise no CollectionChanged event and listeners stay out of date.
        /// </summary>
        private IList<TType> m_SourceCollection;

        /// <summary>
        /// Gets or sets the <see cref="IList{T}"/> that contains the elements of this instance.
        /// </summary>
        /// <value>The <see cref="IList{T}"/> that contains the elements of this instance.</value>
        public IList<TType> SourceCollection
        {
            get { return m_SourceCollection; }
            set
            {
                m_SourceCollection = value;
                // Swapping the whole list can change any item or the count, so only Reset lets
                // listeners rebuild from scratch; this also fires from the constructor, when no
                // handler can be attached yet.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Signals that the contents of the collection have changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableCollectionListWrapper{TType}"/> class.
        /// </summary>
        /// <param name="sourceCollection">The source collection.</param>
        public ObservableCollectionListWrapper(IList<TType> sourceCollection)
        {
            // Setting the property rather than the field keeps every assignment on one path that
            // raises Reset.
            SourceCollection = sourceCollection;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the
        /// collection.
        /// </summary>
        /// <returns>
        /// A <see cref="IEnumerator{T}" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<TType> GetEnumerator()
        {
            // A null SourceCollection is accepted by the setter but makes this and every other
            // member throw NullReferenceException.
            return SourceCollection.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return SourceCollection.GetEnumerator();
        }

        /// <summary>
        /// Adds an item to the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="ICollection{T}"/>.</param>
        public void Add(TType item)
        {
            SourceCollection.Add(item);
            // The index is read after the add, so it assumes the source appends at the end; adding
            // to a list of 4 reports index 4.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                                                                     item,
                                                                     SourceCollection.Count - 1));
        }

        /// <summary>
        /// Removes all items from the <see cref="ICollection{T}"/>.
        /// </summary>
        public void Clear()
        {
            SourceCollection.Clear();
            // Reset is raised after the list is emptied, because a Remove event per item would
            // need every old item and index.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Determines whether the <see cref="ICollection{T}"/>
        /// contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="ICollection{T}"/>.</param>
        /// <returns>
        /// True if <paramref name="item"/> is found in the <see cref="ICollection{T}"/>; otherwise, false.
        /// </returns>
        public bool Contains(TType item)
        {
            return SourceCollection.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="ICollection{T}"/> to an<see cref="Array"/>,
        /// starting at a particular <see cref="Array"/> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination
        /// of the elements copied from <see cref="ICollection{T}"/>. The <see cref="Array"/>
        /// must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(TType[] array, int arrayIndex)
        {
            SourceCollection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific item from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="ICollection{T}"/>.</param>
        /// <returns>
        /// true if item was successfully removed from the <see cref="ICollection{T}"/>;
        /// otherwise, false. This method also returns false if <paramref name="item" />
        /// is not found in the original <see cref="ICollection{T}"/>.
        /// </returns>
        public bool Remove(TType item)
        {
            // To get Index, we may, or may not, find the matching object
            int index = SourceCollection.IndexOf(item);

            // If we find the match, we can raise Remove
            // Then do the actual remove second
            if ((index >= 0) && (SourceCollection.Remove(item)))
            {
                // The index is taken before removal and matches the first occurrence, which
                // IList.Remove also removes; with duplicates at 1 and 3, index 1 is reported.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                                                                         item,
                                                                         index));
                // Nothing is raised when the item is absent, so listeners only ever see real
                // changes.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event.
        /// </summary>
        /// <param name="args">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // The null check and the call read the event field twice, so a handler removed on
            // another thread in between can cause a NullReferenceException; all changes are
            // expected on one thread.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="ICollection{T}" />.
        /// </summary>
        /// <returns>The number of elements contained in the <see cref="ICollection{T}" />.</returns>
        public int Count
        {
            get { return SourceCollection.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ICollection{T}" /> is read-only.
        /// </summary>
        /// <returns>
        /// true if the <see cref="ICollection{T}" /> is read-only; otherwise, false.
        /// </returns>
        public bool IsReadOnly
        {
            get { return SourceCollection.IsReadOnly; }
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="IList{T}" />.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="IList{T}" />.</param>
        /// <returns>
        /// The index of item if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(TType item)
        {
            return SourceCollection.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="IList{T}" /> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="IList{T}" />.</param>
        public void Insert(int index, TType item)
        {
            SourceCollection.Insert(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                                                                     item,
                                                                     index));
        }

        /// <summary>
        /// Removes the <see cref="IList{T}" /> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            // The old item must be read before removal, because the Remove event needs the item
            // itself and it cannot be read afterwards.
            TType item = SourceCollection[index];
            SourceCollection.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                                                                     item,
                                                                     index));
        }

        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        public TType this[int index]
        {
            get
            {
                return SourceCollection[index];
            }
            set
            {
                // The old value is kept so the Replace event carries both values at the same
                // index, letting bound views update one row instead of reloading.
                TType oldValue = SourceCollection[index];
                SourceCollection[index] = value;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                                                                         value, oldValue, index));
            }
        }
    }
}
