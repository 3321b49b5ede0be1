using System;
using ixrinia.CIndex;

namespace ixrinia.Repository
{
    /// <summary>
    /// The screen record under the fixed key DefaultScreenID; it reloads when a remote change to
    /// that key arrives, and tells the sync record when it is saved.
    /// </summary>
    public class DefaultScreenID : ScreenID
    {
        private readonly SyncRecord m_SyncRecord;

        /// <summary>
        /// Determines whether the database contains the default screen ID.
        /// </summary>
        /// <param name="database">The database.</param>
        public static bool ContainsDefaultScreenID(CIndexDatabase database)
        {
            var screenTable = new DbTable(database, DbTableID.Rules);
            return screenTable.Contains("DefaultScreenID");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultScreenID"/> class.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="syncRecord">The synchronization record.</param>
        public DefaultScreenID(CIndexDatabase database, SyncRecord syncRecord) : base(new DbTable(database, DbTableID.Rules))
        {
            Key = "DefaultScreenID";
            m_SyncRecord = syncRecord;
            m_SyncRecord.SyncRecordRemotelyChanged += OnSyncRecordChanged;
        }

        private void OnSyncRecordChanged(object sender, SyncRecordChangedArgs args)
        {
            // Reacts only to changes for the screen table and this key.
            if (MatchsTableID(args.TableID) && Key == args.Key)
                Load();
        }

        public override void Save()
        {
            base.Save();
            // The sync record is updated after the local save, so other users reload data that is
            // already written.
            m_SyncRecord.UpdateInfoAndSave(Key);
        }

        public override void Delete()
        {
            // Same as the base delete; the sync record is not told.
            InternalDelete();
        }
    }
}
