/*
 * Binds one table id to a CIndexDatabase and forwards record reads, writes, deletes, key lookups
 * and locks to it, passing the id as an int. The table is valid whenever a database is set. It
 * counts as read-only when there is no database, or when the database is read-only and write
 * escalation is off. The semaphore methods pass only the key, with no table id.
 */
using System;
using System.Collections.Generic;
using ixrinia.CIndex;

namespace ixrinia.Repository
{
    public class DbTable
    {
        /// <summary>
        /// The Database setter can rebind the table. The forwarding methods use this field without
        /// a null check, so IsValid must hold before calling them.
        /// </summary>
        private CIndexDatabase m_Database;

        public CIndexDatabase Database
        {
            get => m_Database;
            set { m_Database = value; }
        }

        public DbTable(CIndexDatabase db, DbTableID tableID)
        {
            m_Database = db;
            TableID = tableID;
        }

        public DbTableID TableID { get; }

        /// <summary>
        /// Gets a value indicating whether this dbtable is read only.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        public bool ReadOnly => m_Database == null || !m_Database.WriteEscalationEnabled && m_Database.IsReadOnly;

        /// <summary>
        /// Gets a value indicating whether this dbtable is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public bool IsValid => m_Database != null;

        /// <summary>
        /// The number of database records that failed to load
        /// </summary>
        public int ErrorCount { get; set; }

        /// <summary>
        /// Insert and Update are separate calls; DbItem.Save picks one by checking Contains first.
        /// </summary>
        public void Insert(string key, byte[] record)
        {
            m_Database.Insert((int)TableID, key, record);
        }

        public void Update(string key, byte[] record)
        {
            m_Database.UpdateRecord((int)TableID, key, record);
        }

        public byte[] Read(string key)
        {
            return m_Database.ReadRecord((int)TableID, key);
        }

        public Dictionary<string, byte[]> ReadAll()
        {
            return m_Database.ReadRecords((int)TableID);
        }

        public void Delete(string key)
        {
            m_Database.Delete((int)TableID, key);
        }

        public bool Contains(string key)
        {
            return m_Database.Find((int)TableID, key);
        }

        /// <summary>
        /// DbItem.Lock treats any exception from this call as a failed lock.
        /// </summary>
        public void Lock(string key)
        {
            m_Database.LockRecord((int)TableID, key);
        }

        public void Unlock(string key)
        {
            m_Database.UnlockRecord((int)TableID, key);
        }

        public bool IsLocked(string key)
        {
            return m_Database.IsRecordLocked((int)TableID, key);
        }

        public bool IsLockedByUs(string key)
        {
            return m_Database.IsRecordLockedByUs((int)TableID, key);
        }

        /// <summary>
        /// Unlike the record methods, the three semaphore calls pass no table id, only the key.
        /// </summary>
        public void SemLock(string key)
        {
            m_Database.SemLock(key);
        }

        public void SemUnlock(string key)
        {
            m_Database.SemUnlock(key);
        }

        public bool IsSemLocked(string key)
        {
            return m_Database.IsSemLocked(key);
        }

        public string CreateKey(string insertAfterKey)
        {
            return m_Database.CreateKey((int)TableID, insertAfterKey);
        }

        public void ChangeKey(string oldKey, string newKey)
        {
            m_Database.ChangeKey((int)TableID, oldKey, newKey);
        }

        /// <summary>
        /// Creates the unique key.
        /// </summary>
        /// <returns></returns>
        public string CreateUniqueKey()
        {
            // The loop keeps drawing numbers from UniqueNum until one is not already a key in this
            // table, and returns it as a decimal string.
            var uniqueKey = String.Empty;
            do
            {
                uniqueKey = $"{m_Database.UniqueNum()}";

            } while (Contains(uniqueKey));
            return uniqueKey;
        }

        public CIndexDatabase.FindNearestResult FindNearest(string key)
        {
            return m_Database.FindNearest((int)TableID, key);
        }

        /// <summary>
        /// FindNext and CurrentKey take no key, only the table id, so they act on whatever position
        /// the database holds for this table.
        /// </summary>
        public bool FindNext()
        {
            return m_Database.FindNext((int)TableID);
        }

        public string CurrentKey()
        {
            return m_Database.CurrentKey((int)TableID);
        }
    }
}
