/*
 * Manages the ordered list of screen records ("Forms") across four tables: screen IDs, screen PS,
 * screen properties and revisions. A record's key fixes its place in the order, so moving a record
 * means creating a new key between its neighbours. The new key is then applied across every
 * related table, with each step undone if a later one fails. New keys are created from the nearest
 * preceding key. Saves, deletes and moves update the shared SyncRecord, and a remote change to the
 * ScreenIDs table triggers Resynchronise. XML import uses a list of form names plus one XML file
 * per form, which it uses to reorder, update, add and delete records through the dispatcher.
 */
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.CompilerServices;

namespace ixrinia.Repository
{
    public class ScreenRevisions : FilteredObservableCollection<Revision>
    {
        /// <summary>
        /// The match is an ordinal StartsWith on the whole revision key, so a revision appears when
        /// its key begins with the given screen key.
        /// </summary>
        public ScreenRevisions(RevisionCollection revisions, string key)
            : base(revisions, revision => revision.Key.StartsWith(key, StringComparison.Ordinal))
        {
        }
    }

    public class ScreenRecordCollection : DbItemCollection<ScreenRecord>
    {
        private readonly RevisionCollection m_RevisionsCollection;
        private readonly IDispatcher m_Dispatcher;

        private DbTable m_PropertiesTable;
        private DbTable m_PSTable;

        private readonly SyncRecord m_SyncRecord;

        public ScreenRecordCollection(SyncRecord syncRecord, IDispatcher dispatcher) 
            : base(DbTableID.ScreenIDs, null)
        {
            m_Dispatcher = dispatcher;
            m_SyncRecord = syncRecord;
            m_SyncRecord.SyncRecordRemotelyChanged += OnSyncRecordChanged;

            m_RevisionsCollection = new RevisionCollection();
            // Set after the base constructor, which receives null for the deserializer, because
            // the records it builds need the other tables and the revision collection held in this
            // instance.
            DeserializeDbItem = DeserializeScreenRecord;
        }

        private ScreenRecord DeserializeScreenRecord(DbTable table, string key, byte[] definition)
        {
            var screenID = new ScreenID(table);
            screenID.Load(key, definition);
            // Each record gets the screen table plus the PS, properties and revision stores, so
            // saves and key changes can reach all related data.
            return new ScreenRecord(DbTable, m_PSTable, m_PropertiesTable, m_RevisionsCollection, screenID);
        }

        public override global::ixrinia.CIndex.CIndexDatabase Database
        {
            get { return base.Database; }
            set
            {
                if (value != null)
                {
                    // The side tables and revisions must exist before base.Database and LoadItems
                    // run, because DeserializeScreenRecord passes m_PSTable and m_PropertiesTable
                    // into every loaded record.
                    m_PropertiesTable = new DbTable(value, DbTableID.ScreenProperties);
                    m_PSTable = new DbTable(value, DbTableID.ScreenPS);
                    m_RevisionsCollection.Database = value;
                    m_RevisionsCollection.LoadItems();
                    base.Database = value;
                    LoadItems();
                }
                else
                {
                    m_PropertiesTable = null;
                    m_PSTable = null;
                    m_RevisionsCollection.Database = null;
                    // Setting null detaches all tables but does not clear the records already
                    // loaded.
                    base.Database = null;
                }
            }
        }

        public ScreenRecord CreateEmpty()
        {
            // The record starts with a null ScreenID and no key; a key is assigned on its first
            // save through InternalSaveItem.
            ScreenRecord rec = new ScreenRecord(DbTable, m_PSTable, m_PropertiesTable, m_RevisionsCollection, null);
            AddItem(rec);
            return rec;
        }

        public ScreenRecord CreateEmpty(ScreenID screenID)
        {
            var rec = new ScreenRecord(DbTable, m_PSTable, m_PropertiesTable, m_RevisionsCollection, screenID);
            AddItem(rec);
            return rec;
        }

        public ScreenRecord CreateEmptyAt(int index, ScreenID screenID)
        {
            var rec = new ScreenRecord(DbTable, m_PSTable, m_PropertiesTable, m_RevisionsCollection, screenID);
            InsertItem(index, rec);
            return rec;
        }

        public void AddItem(ScreenRecord form, bool bAtEnd, int iPos)
        {
            // Checked here, as well as in the write paths, so a read-only repository fails before
            // the add or insert begins.
            if (ReadOnly)
            {
                throw new InvalidOperationException("Cannot save items in a read-only repository.");
            }

            if (bAtEnd)
            {
                AddItem(form);
            }
            else
            {
                InsertItem(iPos, form);
            }
        }

        public override bool DeleteItem(ScreenRecord item)
        {
            if (ReadOnly)
            {
                throw new InvalidOperationException("Cannot save items in a read-only repository.");
            }
            bool isDeleted = false;
            if (this.Contains(item))
            {
                // A record that was never stored is only removed from the list, and false is
                // returned, so callers skip updating the sync record.
                if (!item.IsPersistent)
                {
                    isDeleted = false;
                }
                else
                {
                    isDeleted = true;
                    item.Delete();
                }
                // Removal happens whenever the item was found, whether or not it was persistent;
                // an item not in the list leaves the list unchanged and returns false.
                Items.Remove(item);
            }
            return isDeleted;
        }

        public XElement Export()
        {
            var element = new XElement("Forms",
                new XAttribute("version", "10.0"));

            // Only names are exported, in list order; each form's content is expected as a
            // separate "<name>.xml" file, which Import reads back from importPath.
            foreach (ScreenID screenID in ScreenIDs.Where(x => !x.IsDeleted))
            {
                element.Add(new XElement("Form", new XAttribute("name", screenID.Name)));
            }

            return element;
        }

        public void Import(XElement element, ImportCallback callback, string importPath)
        {
            // index counts the Form elements seen so far, so it is the target position of the
            // current form in the final order.
            var index = -1;
            // Starts as every current record; each record matched by name is removed from it, and
            // whatever remains at the end is deleted.
            var deletedForms = new List<ScreenRecord>(this);

            foreach (var screenElement in element.Descendants("Form"))
            {
                index++;

                var name = PathHelper.ValidFileName(screenElement.Attribute("name").Value + ".xml");

                var xmlFile = XDocument.Load(Path.Combine(importPath, name));

                var screenRecordDefinition = xmlFile.Root;
                var newScreenRecord = new ScreenRecord(screenRecordDefinition, DbTable, m_PSTable, m_PropertiesTable, m_RevisionsCollection);

                var updated = false;
                // Matching is by name, case-insensitively, via Find.
                var existingScreenRecord = Find(newScreenRecord.ScreenID.Name);
                if (existingScreenRecord != null)
                {
                    deletedForms.Remove(existingScreenRecord);

                    // The same DateModified means the form is unchanged: it is only moved up if it
                    // currently sits later than its position in the import, and is then skipped.
                    if (existingScreenRecord.ScreenID.DateModified == newScreenRecord.ScreenID.DateModified)
                    {
                        var oldIndex = this.IndexOf(existingScreenRecord);
                        if (oldIndex > index)
                        {
                            m_Dispatcher.Invoke(() =>
                            {
                                MoveItem(oldIndex, index);
                                callback.Invoke(ImportAction.Reordered, existingScreenRecord);
                            });
                        }
                        existingScreenRecord.IsDeleted = false;
                        continue;
                    }
                    else
                    {
                        // A changed form is deleted and then reinserted below as a new record,
                        // which is reported as Updated instead of Added.
                        m_Dispatcher.Invoke(() =>
                        {
                            Delete(existingScreenRecord);
                        });
                        updated = true;
                    }
                }

                m_Dispatcher.Invoke(() =>
                {
                    InsertItem(index, newScreenRecord);
                    Save(newScreenRecord);
                    callback.Invoke(updated ? ImportAction.Updated : ImportAction.Added, newScreenRecord);
                });
            }

            foreach (var screenRecord in deletedForms)
            {
                m_Dispatcher.Invoke(() =>
                {
                    Delete(screenRecord);
                    callback.Invoke(ImportAction.Deleted, screenRecord);
                });
            }
        }

        protected void InternalSaveItem(ScreenRecord item)
        {
            if (ReadOnly)
            {
                throw new InvalidOperationException("Cannot save items in a read-only repository.");
            }

            if (String.IsNullOrEmpty(item.Key))
            {
                // A key is only created for records that have none, based on the nearest keyed
                // record before it, so it sorts just after that neighbour.
                item.Key = DbTable.CreateKey(FindPreviousKey(IndexOf(item) - 1));
            }
            item.Save();
            // The item is reported as replacing itself at its own index so listeners refresh it
            // after the save.
            OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new[] { item }, new[] { item }, IndexOf(item)));
        }

        protected void InternalMoveItem(int oldIndex, int newIndex)
        {
            if (ReadOnly)
            {
                throw new InvalidOperationException("Cannot save items in a read-only repository.");
            }

            if (oldIndex < 0 || newIndex < 0 || oldIndex == newIndex)
            {
                // Ther is no need to change the order, so return here.
                return;
            }

            // The record is locked for the duration of the re-keying unless the caller already
            // holds its lock.
            var rec = this[oldIndex];

            // Save the lock state. 
            bool wasLocked = rec.IsLockedByUs;
            if (!wasLocked)
            {
                rec.Lock();
            }

            // Save the key.
            var oldKey = rec.Key;
            string newKey = null;

            // Find previous key.
            string previousKey = null;
            // When the item moves down, removing it shifts later items up, so it lands after the
            // item now at newIndex; when it moves up, it lands after the item at newIndex - 1. For
            // example, moving 1 to 4 uses the key at 4, and moving 4 to 1 uses the key at 0;
            // moving to 0 uses no previous key.
            if (newIndex != 0)
            {
                if (newIndex > oldIndex)
                {
                    previousKey = FindPreviousKey(newIndex);
                }
                else
                {
                    previousKey = FindPreviousKey(newIndex - 1);
                }
            }

            try
            {
                newKey = DbTable.CreateKey(previousKey);

                // Change CIndex key on form.
                DbTable.ChangeKey(oldKey, newKey);

                // Change CIndex key on props.
                try
                {
                    // Each later failure undoes every earlier key change in reverse before
                    // rethrowing, so the tables are left on the old key.
                    m_PropertiesTable.ChangeKey(oldKey, newKey);
                }
                catch (Exception)
                {
                    DbTable.ChangeKey(newKey, oldKey);
                    throw;
                }

                bool isPSKeyDifferent = false;

                // Change CIndex key on PS (if it exists).
                if (m_PSTable.Contains(oldKey))
                {
                    try
                    {
                        m_PSTable.ChangeKey(oldKey, newKey);
                        isPSKeyDifferent = true;
                    }
                    catch (Exception)
                    {
                        DbTable.ChangeKey(newKey, oldKey);
                        m_PropertiesTable.ChangeKey(newKey, oldKey);
                        throw;
                    }
                }

                try
                {
                    m_RevisionsCollection.ChangeRevisionKeys(oldKey, newKey);
                }
                catch (Exception)
                {
                    DbTable.ChangeKey(newKey, oldKey);
                    m_PropertiesTable.ChangeKey(newKey, oldKey);
                    if (isPSKeyDifferent)
                    {
                        m_PSTable.ChangeKey(newKey, oldKey);
                    }
                    throw;
                }
            }
            catch (Exception)
            {
                // The lock is released on failure only if it was taken here, so a caller's own
                // lock survives the exception.
                if (!wasLocked)
                {
                    rec.Unlock();
                }
                throw;
            }

            // Restore the lock state. 
            rec.Unlock();

            // Change the current CIndex key.
            rec.Key = newKey;

            if (wasLocked)
            {
                rec.Lock();
            }

            // The in-memory list moves only after all tables have been re-keyed successfully.
            Items.Move(oldIndex, newIndex);
        }

        private string FindPreviousKey(int index)
        {
            // Walks backward past unsaved records with empty keys; returns null when nothing at or
            // before index has a key, including when index is negative.
            for (int i = index; i >= 0; --i)
            {
                if (!String.IsNullOrEmpty(this[i].Key))
                {
                    return this[i].Key;
                }
            }
            return null;
        }

        public IEnumerable<ScreenID> ScreenIDs
        {
            get { return this.Select(screenRecord => screenRecord.ScreenID); }
        }

        public void Save(IScreenRecord form)
        {
            // A non-ScreenRecord argument becomes null here.
            InternalSaveItem(form as ScreenRecord);
            m_SyncRecord.UpdateAndSave(DbTable.TableID);
        }

        public void Delete(ScreenID screenID)
        {
            var screenRecord = FindByScreenID(screenID);
            if (screenRecord != null)
            {
                Delete(screenRecord);
            }
        }

        public void Delete(ScreenRecord form)
        {
            if (DeleteItem(form))
            {
                // The sync record is only updated when a stored record was actually deleted.
                m_SyncRecord.UpdateAndSave(DbTable.TableID);
            }
        }

        public void Move(ScreenID oldScreenID, ScreenID newScreenID)
        {
            var oldForm = FindByScreenID(oldScreenID);
            var newForm = FindByScreenID(newScreenID);
            // The target position is wherever newScreenID currently sits; a missing ID gives index
            // -1, which InternalMoveItem treats as nothing to move.
            var oldIndex = IndexOf(oldForm);
            var newIndex = IndexOf(newForm);
            MoveItem(oldIndex, newIndex);
        }

        public override void MoveItem(int oldIndex, int newIndex)
        {
            InternalMoveItem(oldIndex, newIndex);
            m_SyncRecord.UpdateAndSave(DbTable.TableID);
        }

        public ScreenRecord Load(ScreenID screenID)
        {
            // Reads a fresh copy of the screen ID from the table by key, apart from the instance
            // held in this collection, and wraps it in a new record that is not added to the list.
            var loadingScreenID = new ScreenID(DbTable) { Key = screenID.Key };
            loadingScreenID.Load();
            return new ScreenRecord(DbTable, m_PSTable, m_PropertiesTable, m_RevisionsCollection, loadingScreenID);
        }

        public int IndexOf(ScreenID screenID)
        {
            return IndexOf(FindByScreenID(screenID));
        }

        public ScreenRecord Find(string name)
        {
            // The final true makes the name comparison case-insensitive; the first match in list
            // order wins.
            return this.Where(sID => string.Compare(sID.ScreenID.Name, name, true) == 0).FirstOrDefault();
        }

        public ScreenRecord FindByKey(string key)
        {
            return this.Where(sID => sID.Key == key).FirstOrDefault();
        }

        public ScreenRecord FindByScreenID(ScreenID screenID)
        {
            // Compares with ==, so the same ScreenID instance is needed unless ScreenID defines
            // its own equality.
            return this.Where(form => form.ScreenID == screenID).FirstOrDefault();
        }

        public void FixInvalidForms()
        {
            try
            {
                foreach (var form in this)
                {
                    if (form.ScreenID.IsInvalid)
                    {
                        // Each property is assigned to itself so its setter runs again on the
                        // current value before the record is saved.
                        form.HostScreenData = form.HostScreenData;
                        form.ScreenBuffer = form.ScreenBuffer;
                        InternalSaveItem(form);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void OnSyncRecordChanged(Object sender, SyncRecordChangedArgs args)
        {
            if (args.TableID == DbTableID.ScreenIDs)
            {
                Resynchronise();
            }
        }

        public override string ToString()
        {
            return "Forms";
        }
    }
}
