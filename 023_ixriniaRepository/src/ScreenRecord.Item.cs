using System;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Repository
{
    /// <summary>
    /// A form bound to its tables: the screen ID table, and the presentation-space and property
    /// tables that hold the form's screen under the same key. As a repository item it is its
    /// screen ID: key, change, delete and lock state are those of the screen ID.
    /// </summary>
    public partial class ScreenRecord : IDbItem, ILockState, IComparable
    {
        private DbTable m_ScreenTable;
        private DbTable m_PSTable;
        private DbTable m_PropertiesTable;
        private RevisionCollection m_Revisions;

        /// <summary>
        /// A form of the screen table; a null screen ID starts a new, empty one.
        /// </summary>
        public ScreenRecord(DbTable screenTable, DbTable psTable, DbTable propertiesTable, RevisionCollection revisions, ScreenID screenID)
            : this(screenID ?? new ScreenID(screenTable))
        {
            Bind(screenTable, psTable, propertiesTable, revisions);
        }

        /// <summary>
        /// A form read from its exported &lt;Form&gt; element.
        /// </summary>
        public ScreenRecord(XElement definition, DbTable screenTable, DbTable psTable, DbTable propertiesTable, RevisionCollection revisions)
            : this(new ScreenID(screenTable, definition), definition)
        {
            Bind(screenTable, psTable, propertiesTable, revisions);
        }

        private void Bind(DbTable screenTable, DbTable psTable, DbTable propertiesTable, RevisionCollection revisions)
        {
            m_ScreenTable = screenTable;
            m_PSTable = psTable;
            m_PropertiesTable = propertiesTable;
            m_Revisions = revisions;
            if (ScreenID.DbTable == null)
                ScreenID.DbTable = screenTable;
            // A stored form comes with its screen.
            if (ScreenID.IsPersistent && screenTable?.Database != null)
                Load(screenTable.Database);
        }

        #region IDbItem

        public string Key
        {
            get => ScreenID.Key;
            set => ScreenID.Key = value;
        }

        public bool IsChanged
        {
            get => ScreenID.IsChanged;
            set => ScreenID.IsChanged = value;
        }

        public bool IsDeleted
        {
            get => ScreenID.IsDeleted;
            set => ScreenID.IsDeleted = value;
        }

        public bool IsPersistent => ScreenID.IsPersistent;

        public bool IsInvalid => ScreenID.IsInvalid;

        /// <summary>
        /// Reads the screen ID, then the form's screen from the presentation-space and property
        /// tables.
        /// </summary>
        public void Load()
        {
            ScreenID.Load();
            Load(m_ScreenTable.Database);
        }

        /// <summary>
        /// Writes the form's screen and then its screen ID.
        /// </summary>
        public void Save()
        {
            Save(m_ScreenTable.Database);
        }

        /// <summary>
        /// Removes the form from every table that holds it: its screen, its revisions and its
        /// screen ID.
        /// </summary>
        public void Delete()
        {
            if (!IsPersistent)
                return;
            var key = Key;
            // The file stays writable for the whole delete: the revisions are walked with the
            // cursor, which a reopen for each write would lose.
            var database = m_ScreenTable.Database;
            database.IncrementWriteUsageCount();
            try
            {
                if (m_PropertiesTable != null && m_PropertiesTable.Contains(key))
                    m_PropertiesTable.Delete(key);
                if (m_PSTable != null && m_PSTable.Contains(key))
                    m_PSTable.Delete(key);
                m_Revisions?.DeleteRevisions(key);
                if (m_ScreenTable.Contains(key))
                    m_ScreenTable.Delete(key);
            }
            finally
            {
                database.DecrementWriteUsageCount();
            }
            IsChanged = true;
        }

        #endregion

        #region ILockState

        public LockStates LockState
        {
            get => ScreenID.LockState;
            set => ScreenID.LockState = value;
        }

        public bool IsLockedByUs => ScreenID.IsLockedByUs;

        public bool Lock()
        {
            return ScreenID.Lock();
        }

        public bool Unlock()
        {
            return ScreenID.Unlock();
        }

        #endregion

        /// <summary>
        /// Forms sort by key, in ordinal order like the table.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is ScreenRecord other))
                throw new InvalidOperationException();
            return string.CompareOrdinal(Key, other.Key);
        }
    }
}
