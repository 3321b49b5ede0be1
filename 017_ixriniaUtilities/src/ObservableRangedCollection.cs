/*
 * Adds bulk operations to ObservableCollection that edit the protected Items list directly,
 * skipping the per-item notifications, and then raise a single Reset. Each operation first calls
 * CheckReentrancy, so it throws if a handler tries to change the collection during a notification.
 * Listeners get Count, "Item[]" and Reset, in that order, and must rebuild their view from
 * scratch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// An <see cref="ObservableCollection{T}"/> that can change many items with one Reset
    /// notification instead of one notification per item.
    /// </summary>
    public class ObservableRangedCollection<T> : ObservableCollection<T>
    {
        public ObservableRangedCollection()
        {
        }

        public ObservableRangedCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public ObservableRangedCollection(List<T> list) : base(list)
        {
        }

        /// <summary>
        /// Replaces every item by the given ones.
        /// </summary>
        public void SetCollection(IEnumerable<T> collection)
        {
            CheckReentrancy();
            // Copied before clearing, so a query over this collection itself still yields its old
            // items; null gives an empty collection.
            var items = collection?.ToList() ?? new List<T>();
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }

            RaiseReset();
        }

        public void AddRange(IEnumerable<T> collection)
        {
            CheckReentrancy();
            var count = Items.Count;
            foreach (var item in collection)
            {
                Items.Add(item);
            }

            // Raises nothing when the range added no items.
            if (count != Items.Count)
            {
                RaiseReset();
            }
        }

        public void InsertRange(int index, IEnumerable<T> collection)
        {
            CheckReentrancy();
            var count = Items.Count;
            foreach (var item in collection)
            {
                // Raising the index after each insert keeps the new items in their given order.
                Items.Insert(index++, item);
            }

            if (count != Items.Count)
            {
                RaiseReset();
            }
        }

        public void RemoveRange(IEnumerable<T> collection)
        {
            CheckReentrancy();
            var removed = false;
            // Copied first so that removing this collection's own items does not change the
            // sequence while it is being enumerated.
            foreach (var item in collection.ToList())
            {
                // Removes one match per given item, so duplicates in the collection need
                // duplicates in the argument.
                removed |= Items.Remove(item);
            }

            if (removed)
            {
                RaiseReset();
            }
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            // Indexer name that tells bindings that every item may have changed.
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
