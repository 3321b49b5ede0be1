using System;
using System.Collections.Specialized;
using System.Linq;

namespace ixrinia.Repository
{
    public class ScreenIDCollection : DbItemCollection<ScreenID>
    {
        #region Constructors
        private readonly SyncRecord m_SyncRecord;
        public ScreenIDCollection(IRepositoryView<ScreenID> screenIDsView, SyncRecord syncRecord)
            : base(screenIDsView)
        {
            m_SyncRecord = syncRecord;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Find screenID based on the key.
        /// </summary>
        public ScreenID FindByKey(string key)
        {
            return this.Where(screenID => screenID.Key == key).FirstOrDefault();
        }

        /// <summary>
        /// Find screenID based on the name.
        /// </summary>
        public ScreenID FindByName(string name)
        {
            // Ordinal and case-insensitive. When names differ only by case, the first in
            // collection order wins.
            return this.Where(sID => string.Compare(sID.Name, name, StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();
        }

        //----------------------------------------------------------------------------------
        //  Move
        //----------------------------------------------------------------------------------
        /// <summary>
        /// Move a screen ID from one place to another.
        /// </summary>
        public void Move(ScreenID oldScreenID, ScreenID newScreenID)
        {
            var oldIndex = IndexOf(oldScreenID);
            var newIndex = IndexOf(newScreenID);

            this.MoveItem(oldIndex, newIndex);
        }

        public override void MoveItem(int oldIndex, int newIndex)
        {
            InternalMoveItem(oldIndex, newIndex);
            /* Updated site sync date/time for screen ID move */
            m_SyncRecord.UpdateAndSave(DbTableID.ScrnID);
        }

        public override void SaveItem(ScreenID screenID)
        {
            InternalSaveItem(screenID);
            m_SyncRecord.UpdateAndSave(DbTableID.ScrnID);
        }

        protected internal void InternalSaveItem(ScreenID item)
        {
            if (ReadOnly) throw new InvalidOperationException("Cannot save items in a read-only repository.");

            if (string.IsNullOrEmpty(item.Key))
            {
                // An item without a key gets one placed after the nearest keyed entry before it. A
                // null previous entry places it first.
                RepositoryView.AddOrUpdate(item, FindPreviousScreenID(IndexOf(item) - 1));
            }
            else
            {
                RepositoryView.AddOrUpdate(item);
            }

            // Cleared only after the store accepted the item, so a throwing AddOrUpdate leaves it
            // marked changed.
            item.IsChanged = false;

            OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, Items.IndexOf(item)));
        }

        protected void InternalMoveItem(int oldIndex, int newIndex)
        {
            if (ReadOnly) throw new InvalidOperationException("Cannot save items in a read-only repository.");

            // A missing item (IndexOf gives -1) or a move onto itself returns quietly, but
            // MoveItem still updates the sync record afterwards.
            if (oldIndex < 0 || newIndex < 0 || oldIndex == newIndex) return;

            var screenID = this[oldIndex];

            var originallyLocked = screenID.IsLockedByUs;
            if (!originallyLocked)
            {
                screenID.Lock();
            }

            ScreenID previousScreenID = null;
            if (newIndex != 0)
            {
                // Moving down, the entry now at newIndex ends up before the moved item, so its key
                // is the anchor. Moving up, the anchor is the entry before newIndex. For example,
                // moving 2 to 5 anchors on index 5, and moving 5 to 2 anchors on index 1.
                previousScreenID = newIndex > oldIndex ? FindPreviousScreenID(newIndex) : FindPreviousScreenID(newIndex - 1);
            }
            try
            {
                RepositoryView.ChangeKey(screenID, previousScreenID);
            }
            catch (Exception)
            {
                // Restore the lock state the item had on entry before rethrowing.
                if (!originallyLocked)
                {
                    screenID.Unlock();
                }
                throw;
            }

            /* Unlock then lock the record to get the latest instance of the record when it is changed by another user.
               We can't just forcefully lock the record because that would delete any pending changes made by another user. */
            screenID.Unlock();
            if (originallyLocked)
            {
                screenID.Lock();
            }

            // The in-memory order changes only after ChangeKey succeeds, so a failed key change
            // leaves the list as it was.
            Items.Move(oldIndex, newIndex);
        }

        /// <summary>
        /// Look for the first ScreenID containing text backwards starting with
        /// specified index inclusively.
        /// </summary>
        private ScreenID FindPreviousScreenID(int index)
        {
            // Look for non-empty key
            for (var i = index; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(this[i].Key))
                {
                    return this[i];
                }
            }

            // If this is the first non-empty key, return null
            return null;
        }
        #endregion
    }
}
