using System;
using System.Collections.Generic;
using System.Linq;
using ixrinia.CIndex;
using ixrinia.Repository.CIndex;

namespace ixrinia.Repository
{
    /// <summary>
    /// The table-bound form of the collection: items read straight from one table of the database
    /// through a loader delegate (the forms and their revisions are built this way, as each needs
    /// more than its own record), and the table and database the collection stands on.
    /// </summary>
    public partial class DbItemCollection<TDbItemType>
    {
        /// <summary>
        /// Builds one item from the record stored under key in table.
        /// </summary>
        public delegate TDbItemType DeserializeDbItemDelegate(DbTable table, string key, byte[] definition);

        /// <summary>
        /// A collection over one table of the database given later through <see cref="Database"/>.
        /// </summary>
        protected DbItemCollection(DbTableID tableID, DeserializeDbItemDelegate deserializeDbItem)
            : this(new DbTableView(tableID, deserializeDbItem))
        {
        }

        /// <summary>
        /// The loader of a table-bound collection; setting it reloads the items.
        /// </summary>
        protected DeserializeDbItemDelegate DeserializeDbItem
        {
            get => (RepositoryView as DbTableView)?.Deserializer;
            set
            {
                if (!(RepositoryView is DbTableView tableView))
                    throw new InvalidOperationException("The collection is not bound to a table.");
                tableView.Deserializer = value;
                LoadItems();
            }
        }

        /// <summary>
        /// The table the items are stored in; null when the view is not a table of a CIndex
        /// database.
        /// </summary>
        public DbTable DbTable => (RepositoryView as DbTableView)?.DbTable ?? (RepositoryView as CIndexRepositoryView<TDbItemType>)?.DbTable;

        /// <summary>
        /// The database of the table. Setting another database resets the view, which reloads the
        /// items.
        /// </summary>
        public virtual CIndexDatabase Database
        {
            get => DbTable?.Database;
            set
            {
                if (!(RepositoryView is CIndexRepositoryBase cindexView))
                    throw new InvalidOperationException("The collection is not bound to a table.");
                cindexView.Database = value;
            }
        }

        /// <summary>
        /// A view over one table whose items are built by the loader delegate. Items are written as
        /// their own record; items that store more (the forms) are saved by the collection.
        /// </summary>
        private sealed class DbTableView : CIndexRepositoryBase, IRepositoryView<TDbItemType>, IRepositoryLocks<TDbItemType>
        {
            private sealed class Group : IDisposable
            {
                public void Dispose() { }
            }

            public DbTableView(DbTableID tableID, DeserializeDbItemDelegate deserializer)
            {
                DbTable = new DbTable(null, tableID);
                Deserializer = deserializer;
            }

            public DbTable DbTable { get; }

            public DeserializeDbItemDelegate Deserializer { get; set; }

            public override CIndexDatabase Database
            {
                get => DbTable.Database;
                set
                {
                    if (value == DbTable.Database) return;
                    DbTable.Database = value;
                    RepositoryViewReset?.Invoke(this, new RepositoryViewResetArgs());
                }
            }

            public event EventHandler<RepositoryViewItemUpdatedArgs<TDbItemType>> RepositoryViewItemUpdated;
            public event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewUpdated;
            public event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewRemotelyUpdated;
            public event EventHandler<RepositoryViewResetArgs> RepositoryViewReset;

            public bool IsReadOnly => DbTable.ReadOnly;

            public bool GenerateNumericOnlyKeys => false;

            public TDbItemType Copy(TDbItemType item)
            {
                if (item is ICloneable cloneable)
                    return (TDbItemType)cloneable.Clone();
                return Deserializer(DbTable, item.Key, item.Serialize());
            }

            public IEnumerable<TDbItemType> GetAll()
            {
                if (DbTable.Database == null || Deserializer == null)
                    return Enumerable.Empty<TDbItemType>();
                DbTable.ErrorCount = 0;
                return DbTable.ReadAll().Select(record => Deserializer(DbTable, record.Key, record.Value)).Where(item => item != null).ToList();
            }

            public TDbItemType Get(string key)
            {
                if (DbTable.Database == null)
                    throw new InvalidOperationException("The collection is not bound to a database.");
                var definition = DbTable.Read(key);
                return definition == null || Deserializer == null ? null : Deserializer(DbTable, key, definition);
            }

            public string GetKey(TDbItemType item)
            {
                return item.Key;
            }

            public IDisposable BeginGroup()
            {
                return new Group();
            }

            public void ChangeKey(TDbItemType item, TDbItemType previousItem)
            {
                var oldKey = item.Key;
                var newKey = DbTable.CreateKey(previousItem?.Key);
                DbTable.ChangeKey(oldKey, newKey);
                item.Key = newKey;
                RepositoryViewItemUpdated?.Invoke(this, new RepositoryViewItemUpdatedArgs<TDbItemType>(item, RepositoryItemUpdateState.Updated, oldKey));
            }

            public void AddOrUpdate(TDbItemType item, TDbItemType previousItem = null, TDbItemType nextItem = null)
            {
                var oldKey = item.Key;
                if (string.IsNullOrEmpty(oldKey))
                    item.Key = DbTable.CreateKey(previousItem?.Key);

                var definition = item.Serialize();
                if (DbTable.Contains(item.Key))
                    DbTable.Update(item.Key, definition);
                else
                    DbTable.Insert(item.Key, definition);

                var state = string.IsNullOrEmpty(oldKey) ? RepositoryItemUpdateState.Added : RepositoryItemUpdateState.Updated;
                RepositoryViewItemUpdated?.Invoke(this, new RepositoryViewItemUpdatedArgs<TDbItemType>(item, state, oldKey));
            }

            /// <summary>
            /// A stored item whose key sorts outside its neighbours gets a key after the previous
            /// one; an item not stored yet gets its key when it is added.
            /// </summary>
            public void AddOrUpdateKey(TDbItemType item, TDbItemType previousItem = null, TDbItemType nextItem = null)
            {
                if (string.IsNullOrEmpty(item.Key))
                    return;
                if ((previousItem != null && string.CompareOrdinal(item.Key, previousItem.Key) < 0) ||
                    (!string.IsNullOrEmpty(nextItem?.Key) && string.CompareOrdinal(item.Key, nextItem.Key) > 0))
                    ChangeKey(item, previousItem);
            }

            public void Delete(TDbItemType item)
            {
                if (string.IsNullOrEmpty(item.Key))
                    throw new ArgumentNullException(nameof(item));
                if (DbTable.Contains(item.Key))
                    DbTable.Delete(item.Key);
                RepositoryViewItemUpdated?.Invoke(this, new RepositoryViewItemUpdatedArgs<TDbItemType>(item, RepositoryItemUpdateState.Deleted, item.Key));
            }

            public LockStates Lock(TDbItemType item)
            {
                if (!item.IsPersistent)
                    return LockStates.None;
                return item.Lock() ? LockStates.Locked : LockStates.Failed;
            }

            public LockStates Unlock(TDbItemType item)
            {
                if (!item.IsPersistent)
                    return LockStates.None;
                return item.Unlock() ? LockStates.None : LockStates.Failed;
            }

            public bool IsLocked(TDbItemType item) => DbTable.IsLocked(item.Key);

            public bool IsLockedByUs(TDbItemType item) => DbTable.IsLockedByUs(item.Key);

            public void SemLock(TDbItemType item) => DbTable.SemLock(item.Key);

            public void SemUnlock(TDbItemType item) => DbTable.SemUnlock(item.Key);

            public bool IsSemLocked(TDbItemType item) => DbTable.IsSemLocked(item.Key);
        }
    }
}
