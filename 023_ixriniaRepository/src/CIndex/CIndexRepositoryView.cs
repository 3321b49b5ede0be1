/*
 * Exposes one CIndex table as a repository of typed items. Each item's string key is read and
 * written through two caller-supplied callbacks, and its body is stored as bytes from an
 * IBinarySerializer. Writes run inside groups: BeginGroup pushes a token, disposing it pops one,
 * and only when the outermost group closes after a change is SyncRecord.UpdateAndSave called for
 * the table. Keys double as sort order: RequiresNewKey compares them ordinally against
 * neighbouring items, and an out-of-place item gets a new key made from the previous item's key.
 * Get, AddOrUpdate, AddOrUpdateKey, Delete and the lock calls throw InvalidOperationException
 * until Database is set, while GetAll returns an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ixrinia.CIndex;
using ixrinia.Repository.Interfaces;


namespace ixrinia.Repository.CIndex
{
    public class CIndexRepositoryView<TItem> : CIndexRepositoryBase, IRepositoryView<TItem>, IRepositoryLocks<TItem> where TItem : class
    {
        public delegate string GetKeyDelegate(TItem item);
        public delegate void SetKeyDelegate(TItem item, string key);

        /// <summary>
        /// Disposal token returned by BeginGroup. Disposing any token ends the innermost group, so
        /// groups must be disposed once each, in reverse order of creation, as nested using blocks
        /// do.
        /// </summary>
        private class CIndexGroup : IDisposable
        {
            private CIndexRepositoryView<TItem> View { get; }

            public CIndexGroup(CIndexRepositoryView<TItem> view)
            {
                View = view;
            }

            void IDisposable.Dispose()
            {
                View.EndGroup();
            }
        }

        /// <summary>
        /// RepositoryViewUpdated and RepositoryViewRemotelyUpdated are forwarded from SyncRecord
        /// for this table only; per-item changes go through RepositoryViewItemUpdated.
        /// </summary>
        public event EventHandler<RepositoryViewItemUpdatedArgs<TItem>> RepositoryViewItemUpdated;
        public event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewUpdated;
        public event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewRemotelyUpdated;
        public event EventHandler<RepositoryViewResetArgs> RepositoryViewReset;

        /// <summary>
        /// Created with no database in the constructor; the Database property binds it later.
        /// </summary>
        public DbTable DbTable { get; }
        protected SyncRecord SyncRecord { get; }

        private CIndexRepositoryView<TItem>.GetKeyDelegate GetKeyCallback { get; }
        private CIndexRepositoryView<TItem>.SetKeyDelegate SetKeyCallback { get; }

        private IBinarySerializer<TItem> BinarySerializer { get; }

        /// <summary>
        /// Assigning a different database rebinds the table and raises RepositoryViewReset;
        /// assigning the current one does nothing, so no reset is raised.
        /// </summary>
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

        public bool GenerateNumericOnlyKeys { get; set; }
        /// <summary>
        /// Read-only when unbound, or when the database is read-only and write escalation is off.
        /// The write methods test DbTable.ReadOnly rather than this property.
        /// </summary>
        public bool IsReadOnly => Database == null || (!Database.WriteEscalationEnabled && Database.IsReadOnly);

        public ITableErrorReporter TableErrorReporter { get; set; }

        /// <summary>
        /// Holds the open groups; EndGroup only looks at how many remain.
        /// </summary>
        private Stack<CIndexGroup> GroupStack { get; } = new Stack<CIndexGroup>();

        /// <summary>
        /// Set by OnItemUpdated and ChangeKey, cleared by the outermost EndGroup; it tells EndGroup
        /// whether a save is due.
        /// </summary>
        private bool m_WasModified;
        private bool WasModified
        {
            get => m_WasModified;
            set => m_WasModified = value;
        }

        public CIndexRepositoryView(DbTableID dbTableID, SyncRecord syncRecord, GetKeyDelegate getKeyFunc, SetKeyDelegate setKeyFunc, IBinarySerializer<TItem> binarySerializer)
        {
            BinarySerializer = binarySerializer;
            DbTable = new DbTable(null, dbTableID);
            SyncRecord = syncRecord;
            GetKeyCallback = getKeyFunc;
            SetKeyCallback = setKeyFunc;
            // SyncRecord changes are forwarded only when their table ID matches this view's table;
            // changes to other tables are dropped.
            syncRecord.SyncRecordChanged += (sender, args) =>
            {
                if (args.TableID == dbTableID)
                {
                    RepositoryViewUpdated?.Invoke(this, new RepositoryViewUpdatedArgs());
                }
            };
            syncRecord.SyncRecordRemotelyChanged += (sender, args) =>
            {
                if (args.TableID == dbTableID)
                {
                    RepositoryViewRemotelyUpdated?.Invoke(this, new RepositoryViewUpdatedArgs());
                }
            };
        }

        /// <summary>
        /// Cloneable items use Clone, others round-trip through the serializer, whose error flag is
        /// discarded. Either way the copy then gets the original's key, so it maps to the same
        /// record.
        /// </summary>
        public TItem Copy(TItem item)
        {
            var originalKey = GetKey(item);
            TItem newItem;
            if (item is ICloneable cloneable)
            {
                newItem = (TItem) cloneable.Clone();
            }
            else
            {
                var serializedData = BinarySerializer.Serialize(item);
                var (copy, _) = BinarySerializer.Deserialize(serializedData);
                newItem = copy;
            }
            SetKey(newItem, originalKey);
            return newItem;
        }

        /// <summary>
        /// Asks DbTable for a new key based on the previous item's key (null when there is none),
        /// renames the stored record, then writes the new key to the item. The event carries the
        /// old key so listeners can find the entry it replaces. If CreateKey or DbTable.ChangeKey
        /// throws, the item keeps its old key.
        /// </summary>
        public virtual void ChangeKey(TItem item, TItem previousItem)
        {
            // NOTE: This should only be called inside of a CIndex group
            var key = GetKeyCallback(item);
            var previousKey = previousItem != null ? GetKeyCallback(previousItem) : null;
            var newKey = DbTable.CreateKey(previousKey);
            DbTable.ChangeKey(key, newKey);
            WasModified = true;
            SetKeyCallback(item, newKey);
            RepositoryViewItemUpdated?.Invoke(this, new RepositoryViewItemUpdatedArgs<TItem>(item, RepositoryItemUpdateState.Updated, key));
        }

        public IEnumerable<TItem> GetAll()
        {
            if (DbTable.Database == null)
            {
                return Enumerable.Empty<TItem>();
            }
            // Reset on each call; the Select below counts items whose deserialization reported an
            // error.
            DbTable.ErrorCount = 0;
            List<TItem> retVal = null;
            // ToList runs inside the try, so an ArgumentException anywhere in reading or
            // converting discards all items and an empty list is returned.
            try
            {
                retVal = DbTable.ReadAll().Select(record =>
                {
                    var (convertedItem, hadError) = Deserialize(record.Key, record.Value);
                    if (hadError)
                    {
                        DbTable.ErrorCount++;
                    }
                    SetKeyCallback(convertedItem, record.Key);
                    return convertedItem;
                }).ToList();
            }
            catch (ArgumentException)
            {
            }
            // One report per GetAll call, however many items failed.
            if (DbTable.ErrorCount > 0)
            {
                TableErrorReporter?.ReportTableError(DbTable.TableID);
            }
            return retVal ?? new List<TItem>();
        }

        /// <summary>
        /// Unlike GetAll, an unbound view throws here, and the serializer's error flag is ignored.
        /// </summary>
        public TItem Get(string key)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            var data = DbTable.Read(key);
            var (convertedItem, _) = Deserialize(key, data);
            SetKeyCallback(convertedItem, key);
            return convertedItem;
        }

        public string GetKey(TItem item)
        {
            return GetKeyCallback(item);
        }

        public void SetKey(TItem item, string key)
        {
            SetKeyCallback(item, key);
        }

        public IDisposable BeginGroup()
        {
            // Groups nest. AddOrUpdate called inside a caller's BeginGroup defers the save until
            // the caller's group is disposed.
            var retVal = new CIndexGroup(this);
            GroupStack.Push(retVal);
            return retVal;
        }

        /// <summary>
        /// Example: a caller opens a group, then AddOrUpdate opens and closes an inner one. That
        /// inner EndGroup sees a count of 1 and returns, and only the caller's EndGroup saves.
        /// </summary>
        private void EndGroup()
        {
            GroupStack.Pop();
            if (GroupStack.Count > 0 || !WasModified) return;
            try
            {
                SyncRecord.UpdateAndSave(DbTable.TableID);
            }
            finally
            {
                // Cleared in finally so that a failed save does not leave the flag set for the
                // next group.
                WasModified = false;
            }
        }

        private bool HasKey(TItem item)
        {
            return !string.IsNullOrEmpty(GetKeyCallback(item));
        }

        /// <summary>
        /// Inserts or updates the item, first re-keying it when it has no key or sits out of order
        /// between previousItem and nextItem. Everything runs in one group, so a single save
        /// follows.
        /// </summary>
        public virtual void AddOrUpdate(TItem item, TItem previousItem = null, TItem nextItem = null)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            if (DbTable.ReadOnly)
            {
                throw new InvalidOperationException("Cannot add or update items in a read-only repository.");
            }
            using (BeginGroup())
            {
                InternalAddOrUpdate(item, previousItem, nextItem);
            }
        }

        public void AddOrUpdateKey(TItem item, TItem previousItem = null, TItem nextItem = null)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            if (DbTable.ReadOnly)
            {
                throw new InvalidOperationException("Cannot add or update items in a read-only repository.");
            }
            using (BeginGroup())
            {
                // Returning here still disposes the group; with no change WasModified stays false
                // and nothing is saved.
                if (!RequiresNewKey(item, previousItem, nextItem)) return;
                try
                {
                    // A CIndexException from re-keying is swallowed, leaving both the item and the
                    // record under the old key.
                    ChangeKey(item, previousItem);
                }
                catch (CIndexException)
                {
                }
            }
        }

        /// <summary>
        /// Returns the key the item was written under. If key generation throws a CIndexException
        /// it returns null, writes nothing and raises no event.
        /// </summary>
        protected string InternalAddOrUpdate(TItem item, TItem previousItem, TItem nextItem)
        {
            var oldKey = GetKeyCallback(item);
            var key = oldKey;
            // Whitespace counts as no key here, but RequiresNewKey treats only null or empty as
            // missing. An item keyed " " therefore keeps that key and is reported as Added.
            var keyWasSet = !string.IsNullOrWhiteSpace(oldKey);
            if (RequiresNewKey(item, previousItem, nextItem))
            {
                try
                {
                    key = GenerateKey(previousItem);
                    SetKeyCallback(item, key);
                }
                catch (CIndexException)
                {
                    return null;
                }
            }

            // Contains picks Update or Insert, so one call handles both new and existing records.
            if (DbTable.Contains(key))
            {
                DbTable.Update(key, BinarySerializer.Serialize(item));
            }
            else
            {
                DbTable.Insert(key, BinarySerializer.Serialize(item));
            }
            // After re-keying, the body lives under the new key, so the old record is deleted; a
            // CIndexException there is ignored and the old record stays. Example: item "B" with
            // previousItem "C" compares lower, so a key is made from "C", the body is written
            // under it, "B" is deleted and Updated is raised with oldKey "B".
            if (!string.IsNullOrEmpty(oldKey) && oldKey != key)
            {
                try
                {
                    DbTable.Delete(oldKey);
                }
                catch (CIndexException)
                {
                }
            }
            // Updated when the item arrived with a key, Added otherwise. Both carry the key from
            // before the call, which is null or blank for Added.
            if (keyWasSet)
            {
                OnItemUpdated(new RepositoryViewItemUpdatedArgs<TItem>(item, RepositoryItemUpdateState.Updated, oldKey));
            }
            else
            {
                OnItemUpdated(new RepositoryViewItemUpdatedArgs<TItem>(item, RepositoryItemUpdateState.Added, oldKey));
            }
            return key;
        }

        public virtual void Delete(TItem item)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            if (DbTable.ReadOnly)
            {
                throw new InvalidOperationException("Cannot delete items from a read-only repository.");
            }
            using (BeginGroup())
            {
                var key = GetKeyCallback(item);
                // Items without a key are refused rather than skipped.
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentNullException(nameof(item));
                }
                DbTable.Delete(key);
                OnItemUpdated(new RepositoryViewItemUpdatedArgs<TItem>(item, RepositoryItemUpdateState.Deleted, key));
            }
        }

        /// <summary>
        /// Every item event marks the group as modified, so the outermost EndGroup saves.
        /// </summary>
        protected void OnItemUpdated(RepositoryViewItemUpdatedArgs<TItem> updatedArgs)
        {
            WasModified = true;
            RepositoryViewItemUpdated?.Invoke(this, updatedArgs);
        }

        #region IRepositoryLocks<TItem>

        /// <summary>
        /// Keyless items return None without touching the table. Any exception from DbTable.Lock
        /// becomes Failed. Items implementing ILockState also get the outcome copied into
        /// LockState.
        /// </summary>
        LockStates IRepositoryLocks<TItem>.Lock(TItem item)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            if (!HasKey(item))
            {
                return LockStates.None;
            }
            if (DbTable == null || !DbTable.IsValid)
            {
                throw new InvalidOperationException("Cannot lock a DbItem without a valid DbTable.");
            }

            // This will be null if the item does not implement the ILockState interface
            var dbLockItem = item as ILockState;
            try
            {
                DbTable.Lock(GetKeyCallback(item));
            }
            catch (Exception)
            {
                if (dbLockItem != null) dbLockItem.LockState = LockStates.Failed;
                return LockStates.Failed;
            }
            if (dbLockItem != null) dbLockItem.LockState = LockStates.Locked;
            return LockStates.Locked;
        }

        /// <summary>
        /// Items that report being locked by someone else are left alone and return None; items
        /// without ILockState go straight to the table call. LockState is cleared before the table
        /// call, so a Failed result still leaves it at None.
        /// </summary>
        LockStates IRepositoryLocks<TItem>.Unlock(TItem item)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            if (!HasKey(item))
            {
                return LockStates.None;
            }

            var dbLockItem = item as ILockState;
            // We can't unlock an item that is locked by someone else
            if (dbLockItem is {IsLockedByUs: false})
            {
                return LockStates.None;
            }
            if (DbTable == null || !DbTable.IsValid)
            {
                throw new InvalidOperationException("Cannot unlock a DbItem without a valid DbTable.");
            }

            if (dbLockItem != null) dbLockItem.LockState = LockStates.None;
            try
            {
                DbTable.Unlock(GetKeyCallback(item));
            }
            catch (Exception)
            {
                return LockStates.Failed;
            }
            return LockStates.None;
        }

        /// <summary>
        /// There is no key check here: the raw key, even null or empty, is passed to DbTable.
        /// </summary>
        bool IRepositoryLocks<TItem>.IsLocked(TItem item)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            var key = GetKeyCallback(item);
            return DbTable.IsLocked(key);
        }

        bool IRepositoryLocks<TItem>.IsLockedByUs(TItem item)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            var key = GetKeyCallback(item);
            return DbTable.IsLockedByUs(key);
        }

        void IRepositoryLocks<TItem>.SemLock(TItem item)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            DbTable.SemLock(GetKeyCallback(item));
        }

        void IRepositoryLocks<TItem>.SemUnlock(TItem item)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            DbTable.SemUnlock(GetKeyCallback(item));
        }

        bool IRepositoryLocks<TItem>.IsSemLocked(TItem item)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            return DbTable.IsSemLocked(GetKeyCallback(item));
        }

        #endregion

        /// <summary>
        /// Before the item is returned, it gets its key and, if it is an ICIndexDbItem, the owning
        /// table.
        /// </summary>
        private (TItem Item, bool HadError) Deserialize(string key, byte[] data)
        {
            var (convertedItem, hadError) = BinarySerializer.Deserialize(data);
            SetKeyCallback(convertedItem, key);
            if (convertedItem is ICIndexDbItem cindexItem)
            {
                cindexItem.DbTable = DbTable;
            }
            return (convertedItem, hadError);
        }

        private bool RequiresNewKey(TItem currentItem, TItem previousItem, TItem nextItem)
        {
            // NOTE: This should only be called inside of a CIndex group
            var currentKey = GetKeyCallback(currentItem);
            if (string.IsNullOrEmpty(currentKey))
            {
                return true;
            }

            var mustReorder = false;
            // Ordinal comparison follows key order: current "B" with previous "C" gives a negative
            // result and forces a reorder. A null previous key compares lower than any string, so
            // it never forces one.
            if (previousItem != null)
            {
                var previousKey = GetKeyCallback(previousItem);
                // This item is in a lower order than it wants to be
                if (string.CompareOrdinal(currentKey, previousKey) < 0)
                {
                    mustReorder = true;
                }
            }
            // An empty next key is skipped, so only a neighbour that has a key bounds the item
            // from above.
            if (nextItem != null)
            {
                var nextKey = GetKeyCallback(nextItem);
                // This item is in a higher order than it wants to be
                if (!String.IsNullOrEmpty(nextKey) && string.CompareOrdinal(currentKey, nextKey) > 0)
                {
                    mustReorder = true;
                }
            }

            return mustReorder;
        }

        /// <summary>
        /// In numeric-only mode the position is ignored and CreateUniqueKey is used. Otherwise the
        /// key is created from insertAfter's key, or from null when there is no such item.
        /// </summary>
        private string GenerateKey(TItem insertAfter)
        {
            if (GenerateNumericOnlyKeys)
            {
                return DbTable.CreateUniqueKey();
            }
            string start = null;
            if (insertAfter != null)
            {
                start = GetKeyCallback(insertAfter);
            }
            return DbTable.CreateKey(start);
        }

        /// <summary>
        /// Always throws. Callers rely on it never returning, so the code after each call can
        /// assume a bound database.
        /// </summary>
        protected static void ThrowDatabaseNotBoundException()
        {
            throw new InvalidOperationException("'CIndexRepositoryView' not bound to database");
        }
    }
}
