/*
 * Binds one item, named by a table ID and a non-blank key, to a DbTable so that it can be read,
 * written and row-locked. It also turns the shared SyncRecord's notifications into view events.
 * The table starts without a database, so TryLoad returns false and Save throws until Database is
 * assigned. Assigning a different database raises RepositoryViewReset. Save chooses update or
 * insert by whether the key already exists, then records the change through
 * SyncRecord.UpdateInfoAndSave.
 */
using System;
using ixrinia.CIndex;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Repository.CIndex
{
    /// <summary>
    /// Loads, saves and locks a single item identified by a <see cref="DbTableID"/> and a key string.
    /// </summary>
    public class CIndexRepositoryItemView<TItem> : CIndexRepositoryBase, IRepositoryItemLockState<TItem>, IRepositoryItemView<TItem> where TItem : class, IBinarySerializable, new()
    {
        private DbTable Table { get; }

        private SyncRecord SyncRecord { get; }

        /// <summary>
        /// Delegates to the table, so the view and its DbTable share one database; setting the
        /// current value again raises no reset event.
        /// </summary>
        public override CIndexDatabase Database
        {
            get { return Table.Database; }
            set
            {
                if (Database != value)
                {
                    Table.Database = value;
                    RepositoryViewReset?.Invoke(this, new RepositoryViewResetArgs());
                }
            }
        }

        /// <summary>
        /// Gets the key string.
        /// </summary>
        /// <value>
        /// The key string.
        /// </value>
        public string Key { get; }

        /// <summary>
        /// Provides event notification when the view is updated.
        /// </summary>
        public event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewUpdated;

        /// <summary>
        /// Occurs when remote changes have occurred.
        /// </summary>
        public event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewRemotelyUpdated;

        /// <summary>
        /// Provides event notification when the view is reset.
        /// </summary>
        public event EventHandler<RepositoryViewResetArgs> RepositoryViewReset;

        public CIndexRepositoryItemView(DbTableID table, string key, SyncRecord syncRecord)
        {
            // A blank key is rejected here, so every constructed view has a non-blank key.
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("'Key' is invalid.", key);
            }

            SyncRecord = syncRecord;
            // The view listens to the SyncRecord passed in, so several views can share one record,
            // and each view filters events by its own table and key.
            SyncRecord.SyncRecordUpdated += OnSyncRecordUpdated;
            SyncRecord.SyncRecordRemotelyChanged += OnSyncRecordRemotelyUpdated;

            // The table starts with a null database and is attached later through the Database
            // property.
            Table = new DbTable(null, table);
            Key = key;
        }

        private void OnSyncRecordUpdated(object sender, SyncRecordUpdatedEventArgs e)
        {
            if (e.TableID == Table.TableID)
            {
                // An empty key in the event stands for a table-wide change, so every view of that
                // table is notified, not only the one with a matching key.
                if (string.IsNullOrEmpty(e.Key) || e.Key == Key)
                {
                    RepositoryViewUpdated?.Invoke(this, new RepositoryViewUpdatedArgs());
                }
            }
        }

        private void OnSyncRecordRemotelyUpdated(object sender, SyncRecordChangedArgs e)
        {
            if (e.TableID == Table.TableID)
            {
                // Remote changes are not filtered by key, so every view on the same table raises
                // RepositoryViewRemotelyUpdated.
                RepositoryViewRemotelyUpdated?.Invoke(this, new RepositoryViewUpdatedArgs());
            }
        }

        private bool IsPersistent => !string.IsNullOrWhiteSpace(Key);

        /// <summary>
        /// Returns false and leaves item untouched when no database is set or when the stored data
        /// is null or empty; otherwise it deserializes into the caller's instance.
        /// </summary>
        public bool TryLoad(TItem item)
        {
            if (string.IsNullOrWhiteSpace(Key) || Table.Database == null)
            {
                return false;
            }

            var data = Table.Read(Key);
            if (data == null || data.Length == 0)
            {
                return false;
            }

            item.Deserialize(data);
            return true;
        }

        /// <summary>
        /// Behaves like TryLoad, but turns a missing database or missing data into
        /// InvalidOperationException.
        /// </summary>
        public void Load(TItem item)
        {
            if (!TryLoad(item))
            {
                throw new InvalidOperationException();
            }
        }

        public void Save(TItem item)
        {
            if (Table.Database == null)
            {
                throw new InvalidOperationException();
            }

            var data = item.Serialize();
            // Contains decides between update and insert, so Save serves both the first write of a
            // key and a later rewrite of it.
            if (Table.Contains(Key))
            {
                Table.Update(Key, data);
            }
            else
            {
                Table.Insert(Key, data);
            }

            // Runs after the table write, so the sync record is updated only once the data is
            // stored.
            SyncRecord.UpdateInfoAndSave(Key);
        }

        public bool Match(DbTableID dbTableID, string key)
        {
            // Exact, case-sensitive comparison of both the table ID and the key.
            return Table.TableID == dbTableID && Key == key;
        }

        public LockStates Lock(TItem item)
        {
            if (!IsPersistent)
            {
                return LockStates.Unlocked;
            }

            if (Table == null || !Table.IsValid)
            {
                throw new InvalidOperationException("Cannot lock a DbItem without a valid DbTable.");
            }

            // Any exception from Table.Lock is reported as LockedByOther rather than rethrown.
            try
            {
                Table.Lock(Key);
            }
            catch (Exception)
            {
                return LockStates.LockedByOther;
            }

            return LockStates.Locked;
        }

        public LockStates Unlock(TItem item)
        {
            if (!IsPersistent)
            {
                return LockStates.Unlocked;
            }

            if (Table == null || !Table.IsValid)
            {
                throw new InvalidOperationException("Cannot unlock a DbItem without a valid DbTable.");
            }
            
            // A failed unlock is also reported as LockedByOther; a successful one returns
            // Unlocked.
            try
            {
                Table.Unlock(Key);
            }
            catch (Exception)
            {
                return LockStates.LockedByOther;
            }

            return LockStates.Unlocked;
        }
    }
}
