/*
 * Stores ScreenID items in the ScreenID table and keeps two side tables, properties and PS, keyed
 * by the same string so their entries follow the item. Re-keying in ChangeKey or AddOrUpdate moves
 * any side entries under the new key. If a move throws, the main record and any already-moved
 * entry are renamed back before rethrowing. Delete locks the item, removes the side entries and
 * then the main record, and unlocks in finally. The side tables exist only once Database has been
 * given a new value.
 */
using System;
using ixrinia.CIndex;


namespace ixrinia.Repository.CIndex
{
    public class CIndexScreenIDRepositoryView : CIndexRepositoryView<ScreenID>
    {
        private DbTable m_PropertiesTable;
        private DbTable m_PSTable;

        public override CIndexDatabase Database
        {
            get => base.Database;
            // The base setter raises the reset. The side tables are rebuilt for the new database,
            // even when that database is null.
            set
            {
                if (value == base.Database) return;
                base.Database = value;
                m_PropertiesTable = new DbTable(value, DbTableID.ScreenIDPropertires);
                m_PSTable = new DbTable(value, DbTableID.ScreenIDPS);
            }
        }

        /// <summary>
        /// Keys live on the item's Key property, and the default ScreenID serializer stores the
        /// body.
        /// </summary>
        public CIndexScreenIDRepositoryView(SyncRecord syncRecord) : base(DbTableID.ScreenID, syncRecord, item => item.Key, (item, key) => item.Key = key, ixrinia.Repository.BinarySerializer<ScreenID>.Default)
        {
        }

        public override void ChangeKey(ScreenID item, ScreenID previousItem)
        {
            // Captured before base.ChangeKey overwrites the item's key, so the side entries can
            // still be found under it.
            var previousItemKey = GetKey(item);
            base.ChangeKey(item, previousItem);
            var newKey = GetKey(item);
            if (string.CompareOrdinal(previousItemKey, newKey) != 0)
            {
                var propertiesMoved = m_PropertiesTable.Contains(previousItemKey);
                if (propertiesMoved)
                {
                    try
                    {
                        m_PropertiesTable.ChangeKey(previousItemKey, newKey);
                    }
                    catch (Exception)
                    {
                        // Puts the main record back under its old key so it stays aligned with the
                        // side entries that were not moved.
                        DbTable.ChangeKey(newKey, previousItemKey);
                        throw;
                    }
                }
                if (m_PSTable.Contains(previousItemKey))
                {
                    try
                    {
                        m_PSTable.ChangeKey(previousItemKey, newKey);
                    }
                    catch (Exception)
                    {
                        DbTable.ChangeKey(newKey, previousItemKey);
                        // Undoes the properties move only if it happened, which returns all three
                        // tables to the old key.
                        if (propertiesMoved) m_PropertiesTable.ChangeKey(newKey, previousItemKey);
                        throw;
                    }
                }
            }
        }

        public override void AddOrUpdate(ScreenID item, ScreenID previousItem = null, ScreenID nextItem = null)
        {
            var oldKey = GetKey(item);
            using (BeginGroup())
            {
                var keyWasSet = !string.IsNullOrWhiteSpace(oldKey);
                var key = InternalAddOrUpdate(item, previousItem, nextItem);
                // A null key from a failed key generation leaves the side tables untouched.
                if (!string.IsNullOrEmpty(oldKey) && !string.IsNullOrEmpty(key) && string.CompareOrdinal(oldKey, key) != 0)
                {
                    // Example: an item keyed "B" re-keyed to K has its properties and PS entries
                    // moved from "B" to K. If a move fails, the main record and any moved
                    // properties entry go back to "B".
                    var propertiesRekeyed = m_PropertiesTable.Contains(oldKey);
                    if (propertiesRekeyed)
                    {
                        try
                        {
                            m_PropertiesTable.ChangeKey(oldKey, key);
                        }
                        catch (Exception)
                        {
                            DbTable.ChangeKey(key, oldKey);
                            throw;
                        }
                    }
                    if (m_PSTable.Contains(oldKey))
                    {
                        try
                        {
                            m_PSTable.ChangeKey(oldKey, key);
                        }
                        catch (Exception)
                        {
                            DbTable.ChangeKey(key, oldKey);
                            if (propertiesRekeyed) m_PropertiesTable.ChangeKey(key, oldKey);
                            throw;
                        }
                    }
                }
                if (keyWasSet)
                {
                    OnItemUpdated(new RepositoryViewItemUpdatedArgs<ScreenID>(item, RepositoryItemUpdateState.Updated, oldKey));
                }
                else
                {
                    OnItemUpdated(new RepositoryViewItemUpdatedArgs<ScreenID>(item, RepositoryItemUpdateState.Added, oldKey));
                }
            }
        }

        public override void Delete(ScreenID item)
        {
            if (DbTable.Database == null) {
                ThrowDatabaseNotBoundException();
            }
            // One group covers all three deletions, so a single save follows.
            using (BeginGroup())
            {
                var key = GetKey(item);
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentNullException(nameof(item));
                }
                ((IRepositoryLocks<ScreenID>)this).Lock(item);
                try
                {
                    // Side entries are removed first, and each delete is guarded by Contains, so a
                    // table with no entry is skipped.
                    if (m_PropertiesTable.Contains(key))
                    {
                        m_PropertiesTable.Delete(key);
                    }
                    if (m_PSTable.Contains(key))
                    {
                        m_PSTable.Delete(key);
                    }
                    if (DbTable.Contains(key))
                    {
                        DbTable.Delete(key);
                    }
                    OnItemUpdated(new RepositoryViewItemUpdatedArgs<ScreenID>(item, RepositoryItemUpdateState.Deleted, key));
                }
                finally
                {
                    ((IRepositoryLocks<ScreenID>)this).Unlock(item);
                }
            }
        }
    }
}
