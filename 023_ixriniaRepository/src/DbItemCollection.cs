/*
 * Keeps an observable, read-only-to-callers list of items that mirrors a repository view. The list
 * is filled from the view, edited through the add, insert and move methods and the IsDeleted
 * flags, and written back inside one view group by SaveItems. A remote update runs Resynchronise,
 * which merges fresh view data into the list in ordinal key order while keeping items we hold
 * locked and items not yet stored. A view reset reloads the whole list. Changes to the backing
 * list are re-raised through this class's own CollectionChanged event. The extension methods
 * create items already flagged as changed and bound to the view's table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ixrinia.CIndex;
using ixrinia.Repository.CIndex;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public partial class DbItemCollection<TDbItemType> : ReadOnlyObservableCollection<TDbItemType>, IDbItemCollection<TDbItemType>
        where TDbItemType : class, IDbItem, ILockState, IComparable
    {
        /// <summary>
        /// The writable list that the base class wraps, so every change made through it shows in
        /// the read-only view.
        /// </summary>
        readonly ObservableRangedCollection<TDbItemType> m_Items;

        /// <summary>
        /// Occurs when the collection changes, either by adding or removing an item
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Forwards backing-list events with this collection as sender. Because the event is
        /// declared new, subscribers holding a base-class reference get the base event instead.
        /// </summary>
        protected void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }


        public DbItemCollection(IRepositoryView<TDbItemType> repositoryView) : base(new ObservableRangedCollection<TDbItemType>())
        {
            RepositoryView = repositoryView;
            RepositoryView.RepositoryViewRemotelyUpdated += (sender, args) => Resynchronise();
            RepositoryView.RepositoryViewReset += (sender, args) => LoadItems();

            // base.Items is the list passed to the base constructor, so this cast succeeds.
            m_Items = (ObservableRangedCollection<TDbItemType>)base.Items;
            m_Items.CollectionChanged += OnCollectionChanged;

            LoadItems();
        }

        public IRepositoryView<TDbItemType> RepositoryView { get; }

        /// <summary>
        /// Gets a bool value indicating if the collection is empty.
        /// </summary>
        public bool Empty => Count == 0;

        public bool ReadOnly => RepositoryView.IsReadOnly;

        public bool GenerateNumericOnlyKeys { get; set; }

        protected ObservableCollection<TDbItemType> Items => m_Items;


        public void LoadItems()
        {
            // ToList runs the query once, so the instances whose flags are cleared are the same
            // ones placed in the list.
            var results = RepositoryView.GetAll().ToList();

            results.ForEach(item => item.IsChanged = false);
            m_Items.SetCollection(results);
        }

        public TDbItemType ReloadItem(TDbItemType dbItem)
        {
            // An unstored item has nothing to reload, and an item we hold locked keeps its local
            // edits.
            if (!dbItem.IsPersistent)
                return dbItem;

            if (dbItem.IsLockedByUs)
                return dbItem;

            // The fresh copy is marked unchanged, so it does not try to lock itself.
            var updatedDbItem = RepositoryView.Get(dbItem.Key);
            updatedDbItem.IsChanged = false;

            // dbItem must already be in the list; otherwise index is -1 and the assignment below
            // throws.
            var index = m_Items.IndexOf(dbItem);

            // Fresh values are also copied into the old instance, so code still holding that
            // reference sees current data, even though the list slot receives the new instance.
            if (dbItem is ICopyable copyable && updatedDbItem is ICopyable updatedCopyable)
                copyable.CopyFrom(updatedCopyable);
            
            m_Items[index] = updatedDbItem;
            return updatedDbItem;
        }

        public void UnlockItems()
        {
            foreach (var item in Items)
            {
                // Pending delete marks are cleared on every item, not only on locked ones.
                item.IsDeleted = false;
                if (item.LockState == LockStates.UsLocked)
                    item.Unlock();
            }
        }

        public void ReloadItems()
        {
            // Locks are released on the old instances before LoadItems replaces them.
            UnlockItems();
            LoadItems();
        }

        public void Resynchronise()
        {
            var updatedCollection = RepositoryView.GetAll().ToList();
            updatedCollection.ForEach(item => item.IsChanged = false);

            // Our locked items are removed from the fresh list first, so Difference keeps our
            // edited instances instead of overwriting them.
            StripLockedItems(m_Items, updatedCollection);
            Difference(m_Items, updatedCollection);
        }

        /// <exception cref="InvalidOperationException"></exception>
        public void AddItem(TDbItemType dbItem)
        {
            if (ReadOnly)
                throw new InvalidOperationException("Cannot add items in a read-only repository.");

            // Binding the item to the view's table lets the item load, lock and save itself
            // directly.
            if (dbItem is ICIndexDbItem && RepositoryView is CIndexRepositoryView<TDbItemType>)
                (dbItem as ICIndexDbItem).DbTable = (RepositoryView as CIndexRepositoryView<TDbItemType>).DbTable;

            m_Items.Add(dbItem);
        }

        /// <exception cref="InvalidOperationException"></exception>
        public void InsertItem(int index, TDbItemType dbItem)
        {
            if (ReadOnly)
                throw new InvalidOperationException("Cannot insert items in a read-only repository.");

            if (dbItem is ICIndexDbItem cIndexDbItem && RepositoryView is CIndexRepositoryView<TDbItemType> repositoryView)
                cIndexDbItem.DbTable = repositoryView.DbTable;

            m_Items.Insert(index, dbItem);
        }

        /// <exception cref="InvalidOperationException"></exception>
        public virtual void MoveItem(int oldIndex, int newIndex)
        {
            if (ReadOnly)
                throw new InvalidOperationException("Cannot move items in a read-only repository.");

            var item = m_Items[oldIndex];

            // && binds tighter than ||. An unstored item always moves; a stored one moves only if
            // the view supports locking and the lock succeeds. Otherwise the move is skipped
            // silently.
            if (!item.IsPersistent || RepositoryView is IRepositoryLocks<TDbItemType> repositoryLocks && repositoryLocks.Lock(item) == LockStates.UsLocked)
                m_Items.Move(oldIndex, newIndex);

            // This marks whichever item sits at newIndex after the step, whether or not the move
            // took place.
            m_Items[newIndex].IsChanged = true;
        }

        /// <exception cref="InvalidOperationException"></exception>
        public bool SaveItems()
        {
            if (ReadOnly)
                throw new InvalidOperationException("Cannot save items in a read-only repository.");
            
            // An empty collection returns false without opening a group.
            if (Empty)
                return false;

            // Deletes run before writes, so removed items are out of m_Items before
            // InternalAddOrUpdate picks each changed item's neighbours.
            using (RepositoryView.BeginGroup())
            {
                var groupChanged = InternalDeleteItems();

                groupChanged |= InternalAddOrUpdate();

                // InternalAddOrUpdate does not clear the flags. They are cleared here, and a
                // Replace event is raised at each item's current index.
                foreach (var item in m_Items.Where(item => item.IsChanged))
                {
                    item.IsChanged = false;
                    OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new[]{item}, new[]{item}, Items.IndexOf(item)));
                }
                return groupChanged;
            }
        }

        private bool InternalDeleteItems()
        {
            var groupChanged = false;

            for (var i = 0; i < m_Items.Count; i++)
            {
                var item = m_Items[i];

                if (!item.IsDeleted)
                    continue;

                // Only a null key takes this branch. An empty key also goes through DeleteItem,
                // which skips the view because the item is not persistent and just removes it.
                if (item.Key != null) //Item exists in database
                {
                    if (DeleteItem(item))
                    {
                        groupChanged = true;
                        // Stepping back after a removal makes the next pass read the item that
                        // moved into slot i. A failed delete leaves the item in place and does not
                        // step back.
                        i--;
                    }
                }
                else //Item is not in database
                {
                    m_Items.RemoveAt(i);
                    i--;
                }
            }
            return groupChanged;
        }

        private bool InternalAddOrUpdate()
        {
            var groupChanged = false;
            // prevItem is the item directly before i, changed or not. It starts as null for the
            // first item.
            TDbItemType prevItem = default;

            for (var i = 0; i < m_Items.Count; i++)
            {
                var item = m_Items[i];

                if (!item.IsChanged)
                {
                    prevItem = item;
                    continue;
                }

                // nextItem is the first later item with a non-blank key. For example, in [A "1", N
                // new, M new, B "2"], saving N gives prev A and next B, because M is skipped.
                var nextItem = m_Items.Skip(i + 1).SkipWhile(skipItem => string.IsNullOrWhiteSpace(skipItem.Key)).FirstOrDefault();

                RepositoryView.AddOrUpdate(item, prevItem, nextItem);
                groupChanged = true;
                prevItem = item;
            }
            return groupChanged;
        }

        
        public virtual void SaveItem(TDbItemType dbItem)
        {
            // No neighbours are passed, unlike SaveItems.
            RepositoryView.AddOrUpdate(dbItem, null, null);
            
            // The view's GenerateNumericOnlyKeys decides this, not this collection's own property.
            // The resort uses the items' CompareTo, which orders a DbItem by ordinal Key.
            if (RepositoryView.GenerateNumericOnlyKeys)
                m_Items.QuickSort(Comparer<TDbItemType>.Create((x, y) => x.CompareTo(y)));
                        
            dbItem.IsChanged = false;
            // The index is taken after any resort, so the Replace event points at the item's new
            // position.
            OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new[]{ dbItem }, new[]{ dbItem }, Items.IndexOf(dbItem)));
        }

        /// <summary>
        /// Deletes the item from the repository.
        /// </summary>
        /// <param name="item">The item to delete.</param>
        public virtual bool DeleteItem(TDbItemType item)
        {
            try
            {
                // An unstored item is only dropped from the list. A stored one is deleted through
                // the view first, and the list removal happens only if that call succeeds.
                if (item.IsPersistent)
                    RepositoryView.Delete(item);
                m_Items.Remove(item);
            }
            catch (CIndexException)
            {
                // A CIndexException keeps the item in the list with its delete mark cleared. Other
                // exceptions propagate.
                item.IsDeleted = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Attempts to lock the selected Repository item.
        /// </summary>
        /// <param name="item">The selected Repository item.</param>
        /// <returns>True if the lock was successful; otherwise, false.</returns>
        public bool Lock(TDbItemType item)
        {
            // Returns false when the view does not implement IRepositoryLocks, without trying to
            // lock.
            return RepositoryView is IRepositoryLocks<TDbItemType> repositoryLocks && repositoryLocks.Lock(item) == LockStates.UsLocked;
        }

        /// <summary>
        /// Attempts to unlock the selected Repository item.
        /// </summary>
        /// <param name="item">The selected Repository item.</param>
        /// <returns>True if the unlock was successful; otherwise, false.</returns>
        public bool Unlock(TDbItemType item)
        {
            return RepositoryView is IRepositoryLocks<TDbItemType> repositoryLocks && repositoryLocks.Unlock(item) == LockStates.Unlocked;
        }

        public static void Difference(IList<TDbItemType> currentCollection, IList<TDbItemType> updatedCollection)
        {
            // Merges updatedCollection into currentCollection in place. Both must be in ascending
            // ordinal key order, apart from unstored and locked-by-us items, which are skipped and
            // kept. Trace: current [A, B*, D] with B* locked, updated [A, C, D]: A matches and is
            // replaced, B* is skipped, D > C inserts C before D, then D matches, giving [A, B*, C,
            // D].
            var currentIndex = 0;
            var updatedIndex = 0;

            while (true)
            {
                if (currentIndex >= currentCollection.Count)
                {
                    for (int i = updatedIndex; i < updatedCollection.Count; i++)
                        currentCollection.Add(updatedCollection[i]);
                    break;
                }
                if (updatedIndex >= updatedCollection.Count)
                {
                    // i advances only past kept items. A removal shifts the next item into slot i.
                    for (int i = currentIndex; i < currentCollection.Count;)
                    {
                        var current = currentCollection[i];
                        if (!current.IsPersistent || current.IsLockedByUs)
                        {
                            i++;
                            continue;
                        }
                        currentCollection.RemoveAt(i);
                    }
                    break;
                }

                var currentItem = currentCollection[currentIndex];
                var updatedItem = updatedCollection[updatedIndex];

                if (!currentItem.IsPersistent || currentItem.IsLockedByUs)
                {
                    currentIndex++;
                    continue;
                }

                // A negative result means the current key is gone upstream and is removed, without
                // advancing. A positive result means a new key upstream, which is inserted here.
                // Equal keys take the fresh instance.
                var result = String.CompareOrdinal(currentItem.Key, updatedItem.Key);

                if (result < 0)
                {
                    currentCollection.RemoveAt(currentIndex);
                }
                else if (result > 0)
                {
                    currentCollection.Insert(currentIndex, updatedItem);
                    currentIndex++;
                    updatedIndex++;
                }
                else
                {
                    currentCollection[currentIndex] = updatedItem;
                    currentIndex++;
                    updatedIndex++;
                }
            }
        }

        /// <summary>
        /// Removes items from the <paramref name="updatedCollection"/>that are in the <paramref name="currentCollection"/> and are locked.
        /// </summary>
        /// <param name="currentCollection">The current collection.</param>
        /// <param name="updatedCollection">The updated collection.</param>
        public static void StripLockedItems(IList<TDbItemType> currentCollection, IList<TDbItemType> updatedCollection)
        {
            // Sorting a copy uses IComparable, which for DbItem is ordinal Key order. The single
            // forward cursor over updatedCollection assumes that list is in the same order.
            var sortedCurrentCollection = currentCollection.ToArray();
            Array.Sort(sortedCurrentCollection);

            var updatedIndex = 0;

            foreach (var currentItem in sortedCurrentCollection)
            {
                if (LockStates.UsLocked != currentItem.LockState)
                    continue;

                // For each of our locked keys, the cursor advances past smaller updated keys,
                // removes an exact match and stops at the first larger key, so the next locked key
                // resumes from there.
                while (updatedIndex < updatedCollection.Count)
                {
                    var updatedItem = updatedCollection[updatedIndex];

                    var result = String.CompareOrdinal(currentItem.Key, updatedItem.Key);

                    if (result == 0)
                    {
                        updatedCollection.RemoveAt(updatedIndex);
                        break;
                    }

                    if (result < 0)
                        break;

                    updatedIndex++;
                }
            }
        }


        /// <summary>
        /// Returns whether a collection is sorted (keys must be unique)
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static bool VerifyCollectionSorted(IEnumerable<TDbItemType> collection)
        {
            // Unstored and locked-by-us items are ignored. The rest must be strictly increasing,
            // so a duplicate key also yields false.
            TDbItemType prevItem = default;

            foreach (var item in collection)
            {
                if (!item.IsPersistent || item.IsLockedByUs)
                    continue;

                if (prevItem != null)
                {
                    if (String.CompareOrdinal(prevItem.Key, item.Key) >= 0)
                        return false;
                }

                prevItem = item;
            }
            return true;
        }

        /// <summary>
        /// Unlike AddItem, AddItems and Clear skip the read-only check and do not bind items to the
        /// view's table.
        /// </summary>
        internal void AddItems(IEnumerable<TDbItemType> items)
        {
            foreach (var item in items)
                m_Items.Add(item);
        }

        internal void Clear()
        {
            m_Items.Clear();
        }
    }

    public static class DbItemCollectionExtensions
    {
        /// <exception cref="InvalidOperationException"></exception>
        public static TDbItem AddNewItem<TDbItem>(this DbItemCollection<TDbItem> collection) where
            TDbItem : class, IDbItem, ILockState, IComparable, new()
        {
            // The cast selects the overload that takes an initialiser, passing it no callback.
            return collection.AddNewItem((Action<TDbItem>)null);
        }

        /// <exception cref="InvalidOperationException"></exception>
        public static TDbItem AddNewItem<TDbItem>(this DbItemCollection<TDbItem> collection,
            Action<TDbItem> initialiseItem)
            where TDbItem : class, IDbItem, ILockState, IComparable, new()
        {
            if (collection.ReadOnly)
                throw new InvalidOperationException("Cannot save items in a read-only repository.");

            // The item is flagged changed so that SaveItems writes it. The table is bound before
            // the initialiser runs, so the callback can already use it.
            var dbItem = new TDbItem { IsChanged = true };

            if (dbItem is ICIndexDbItem && collection.RepositoryView is CIndexRepositoryView<TDbItem>)
                (dbItem as ICIndexDbItem).DbTable = (collection.RepositoryView as CIndexRepositoryView<TDbItem>).DbTable;

            initialiseItem?.Invoke(dbItem);

            collection.AddItem(dbItem);
            return dbItem;
        }


        /// <exception cref="InvalidOperationException"></exception>
        public static TDbItem AddNewItem<TDbItem>(this PairedDbItemCollection<TDbItem> collection) where
            TDbItem : class, IPairedDbItem, ILockState, IComparable, ICloneable, ICopyable, new()
        {
            return collection.AddNewItem((Action<TDbItem>)null);
        }

        /// <exception cref="InvalidOperationException"></exception>
        public static TDbItem AddNewItem<TDbItem>(this PairedDbItemCollection<TDbItem> collection,
            Action<TDbItem> initialiseItem)
            where TDbItem : class, IPairedDbItem, ILockState, IComparable, ICloneable, ICopyable, new()
        {
            if (collection.ReadOnly)
                throw new InvalidOperationException("Cannot save items in a read-only repository.");

            // Paired items are created as not local and bound to the shared view's table rather
            // than to a local one.
            var dbItem = new TDbItem { IsChanged = true, IsLocal = false};

            if (dbItem is ICIndexDbItem && collection.SharedRepositoryView is CIndexRepositoryView<TDbItem>)
                (dbItem as ICIndexDbItem).DbTable = (collection.SharedRepositoryView as CIndexRepositoryView<TDbItem>).DbTable;

            initialiseItem?.Invoke(dbItem);

            collection.AddItem(dbItem);
            return dbItem;
        }
        
        /// <exception cref="InvalidOperationException"></exception>
        public static TDbItem InsertNewItemAt<TDbItem>(this DbItemCollection<TDbItem> collection, int position, Action<TDbItem> initialize = null) where TDbItem : class, IDbItem, ILockState, IComparable, new()
        {
            if (collection.ReadOnly)
                throw new InvalidOperationException("Cannot save items in a read-only repository.");

            var dbItem = new TDbItem { IsChanged = true };

            if (dbItem is ICIndexDbItem && collection.RepositoryView is CIndexRepositoryView<TDbItem>)
                (dbItem as ICIndexDbItem).DbTable = (collection.RepositoryView as CIndexRepositoryView<TDbItem>).DbTable;

            initialize?.Invoke(dbItem);

            // The insert goes through InsertItem, which repeats the read-only check and the table
            // binding.
            collection.InsertItem(position, dbItem);
            return dbItem;
        }
    }
}
