/*
 * Base class for records stored under a string key in a DbTable. Subclasses supply the byte
 * serialization, and this class uses the table to load, save, delete, lock and unlock the record
 * by its Key. A record counts as persistent once its Key is non-empty, and only persistent records
 * take table locks. Setting IsChanged to true on a persistent, unlocked record first tries to lock
 * it, so editing a stored record claims its lock; loading and deserializing skip that attempt.
 * Equality and hashing go by Key, and ordering by ordinal Key comparison.
 */
using System;
using ixrinia.Repository.CIndex;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public abstract partial class DbItem : DataValidatorBase, IDbItem, IChangeState, IBinarySerializable, ICIndexDbItem, ILockState, IComparable, IComparable<DbItem>
    {
        /// <summary>
        /// A record built without a table starts flagged as changed, so it counts as unsaved; the
        /// table overload leaves m_Changed false.
        /// </summary>
        protected DbItem()
        {
            m_Changed = true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="table"></param>
        protected DbItem(DbTable table)
        {
            m_Table = table;
        }

        /// <summary>
        /// Serialize the object
        /// </summary>
        /// <returns></returns>
        public abstract byte[] Serialize();

        /// <summary>
        /// Deserialize the object
        /// </summary>
        /// <param name="definition"></param>
        protected abstract void InternalDeserialize(byte[] definition);

        #region IDbItem Members

        public string Key
        {
            get => m_Key;
            set
            {
                // Assigning the current key does nothing; changing Key does not touch the changed
                // flag or the lock state.
                if (m_Key != value)
                {
                    m_Key = value;
                   
                }
            }
        }

        public virtual bool IsChanged
        {
            get => InternalIschanged;
            set
            {
                // Only setting true on a stored, unlocked record outside loading and deserializing
                // attempts a lock. If Lock returns false, the flag keeps its old value and
                // LockState is FailedToLock, which InnerValidate then reports. Lock throws instead
                // when the table is missing or invalid.
                if (value && !m_IsLoading && !Deserializing && IsPersistent && LockState == LockStates.Unlocked)
                {
                    if (!Lock())
                        return;
                }
                InternalIschanged = value;
            }
        }

        /// <summary>
        /// Reads and writes m_Changed directly, with none of the lock attempt that IsChanged makes.
        /// </summary>
        public bool InternalIschanged
        {
            get => m_Changed;
            set => m_Changed = value;
        }

        public virtual bool IsDeleted { get; set; }

        public bool IsPersistent
        {
            // A null or empty Key means not persistent, which makes Lock return false and Unlock
            // return true without calling the table.
            get { return !string.IsNullOrEmpty(Key); }
        }

        public bool IsLockedByUs
        {
            get { return LockState == LockStates.UsLocked; }
        }

        public virtual bool IsInvalid
        {
            get => m_IsInvalid;
            set => m_IsInvalid = value;
        }

        public DbTable DbTable
        {
            get => m_Table;
            set
            {
                if (m_Table != value)
                {
                    m_Table = value;
                }
            }
        }

        /// <summary>
        /// Are we currently deserializing the object. See <see cref="DbItem.Deserialize" /> method.
        /// </summary>
        public bool Deserializing { get; internal set; }
        #endregion

        /// <summary>
        /// Does the current table id match the passed value
        /// </summary>
        /// <param name="dbTableID"></param>
        /// <returns></returns>
        protected bool MatchsTableID(DbTableID dbTableID)
        {
            // False when there is no table or the table has no database, whatever the id.
            return m_Table != null && m_Table.IsValid && m_Table.TableID == dbTableID;
        }

        #region Database Methods
        /// <summary>
        /// If no table is specified, a read only record will be loaded.
        /// Upon error, IsInvalid will be true
        /// Validate should be called to verify record
        /// </summary>
        /// <param name="definition"></param>
        public void Deserialize(byte[] definition)
        {
            // Unlike Load, errors are not thrown. Success leaves the record clean and valid. Any
            // exception leaves it changed and invalid, stores an error message under the
            // "LockState" entry of Errors and increments the table's ErrorCount.
            try
            {
                InternalDeserialize(definition);
                m_Changed = false;
                m_IsInvalid = false;
            }
            catch
            {
                m_Changed = true;
                m_IsInvalid = true;
                Errors["LockState"] = "Unexpected error while loading (possibly corrupt data).";
                DbTable.ErrorCount++;
            }
        }

        public virtual bool Lock()
        {
            // Returns false without changing LockState, so an unstored record never shows
            // FailedToLock.
            if (!IsPersistent)
                return false;
            if (m_Table == null || !m_Table.IsValid)
                throw new InvalidOperationException("Cannot lock a DbItem without a valid DbTable.");
            // Any exception from the table lock is turned into FailedToLock and a false result.
            try
            {
                m_Table.Lock(m_Key);
            }
            catch (Exception)
            {
                LockState = LockStates.FailedToLock;
                return false;
            }
            LockState = LockStates.UsLocked;
            return true;
        }

        public virtual bool Unlock()
        {
            // Both early exits report success without contacting the table.
            if (!IsPersistent)
                return true;
            if (!IsLockedByUs)
                return true;
            if (m_Table == null || !m_Table.IsValid)
                throw new InvalidOperationException("Cannot unlock a DbItem without a valid DbTable.");
            // LockState is set before the table call, so when the table unlock throws the item
            // already reads Unlocked, yet the method returns false.
            LockState = LockStates.Unlocked;
            try
            {
                m_Table.Unlock(m_Key);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public virtual void Load()
        {
            // While m_IsLoading is set, any IsChanged = true made inside InternalDeserialize skips
            // the lock attempt. The finally block clears it even when Read or deserializing
            // throws.
            m_IsLoading = true;
            try
            {
                var definition = m_Table.Read(Key);
                // When the table has no record for the key, the current field values stay as they
                // are but the record is still marked unchanged. Exceptions from
                // InternalDeserialize propagate here.
                if (definition != null)
                    InternalDeserialize(definition);
                IsChanged = false;
            }
            finally
            {
                m_IsLoading = false;
            }
        }

        public virtual void Save()
        {
            byte[] definition = Serialize();
            // Whether the key already exists in the table decides between Update and Insert.
            if (m_Table.Contains(m_Key))
                m_Table.Update(m_Key, definition);
            else
                m_Table.Insert(m_Key, definition);
            // Setting false never triggers a lock attempt.
            IsChanged = false;
        }

        public virtual void Delete()
        {
            InternalDelete();
        }

        protected void InternalDelete()
        {
            // An absent key is skipped. The record is then flagged changed through IsChanged, so
            // the same lock rule applies as for any edit.
            if (m_Table.Contains(m_Key))
                m_Table.Delete(m_Key);
            IsChanged = true;
        }
        #endregion

        #region Private Fields
        protected DbTable m_Table;

        protected bool m_IsInvalid;
        #endregion

        #region Fields
        private LockStates m_LockState;

        private string m_Key;
        private bool m_Changed;

        private bool m_IsLoading;
        #endregion

        #region ILockState Members

        public virtual LockStates LockState
        {
            get => m_LockState;
            set => m_LockState = value;
        }
        #endregion


        protected override void InnerValidate()
        {
            if (LockState == LockStates.FailedToLock)
                Errors["LockState"] = "Unable to lock record. Please try again soon.";
        }


        /// <summary>
        /// determines if this object is less than, equal to or greater than another object of the same type
        /// </summary>
        /// <param name="dbItem">The other object</param>
        /// <returns>-1, 0, or 1 if this object is less than, equal to, or greater than the other object</returns>
        public virtual int CompareTo(DbItem dbItem)
        {
            // Ordinal comparison goes by character code, so "10" sorts before "9", and a null key
            // sorts before any non-null key.
            return String.CompareOrdinal(Key, dbItem.Key);
        }

        /// <exception cref="InvalidOperationException"></exception>
        int IComparable.CompareTo(object obj)
        {
            // Any non-null DbItem instance passes, since DbItem is abstract. Other types throw
            // InvalidOperationException.
            if (!obj.GetType().IsSubclassOf(typeof(DbItem)))
                throw new InvalidOperationException();
            return this.CompareTo(obj as DbItem);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DbItem a))
                return false;

            bool keysAreNullOrEmpty = string.IsNullOrEmpty(Key) && string.IsNullOrEmpty(a.Key);

            // Two records with empty keys are equal only if they are the same instance. Otherwise
            // both the DbTable reference and the key must match: key "5" in two different tables
            // gives unequal records.
            return keysAreNullOrEmpty ? ReferenceEquals(this, a) : a.m_Table == m_Table && Key == a.Key;
        }

        public override int GetHashCode()
        {
            // The hash comes from Key alone, which agrees with Equals because equal records share
            // a key. The hash changes when Key changes.
            return string.IsNullOrEmpty(Key) ? base.GetHashCode() : Key.GetHashCode();
        }

        public static bool operator ==(DbItem a, DbItem b)
        {
            // The reference check covers two nulls. The object casts compare against null without
            // re-entering this operator.
            return ReferenceEquals(a, b) || ((object)a != null && (object)b != null && a.Equals(b));
        }

        public static bool operator !=(DbItem a, DbItem b)
        {
            return !(a == b);
        }
    }
}
