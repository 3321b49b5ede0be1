using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Threading;

using ixrinia.CIndex;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    /// <summary>
    /// Synchronisation record for tracking API activity and forcing a refresh of rules where required.
    /// </summary>
    public class SyncRecord : DbItem, IDisposable
    {
#pragma warning disable 169
        //Force correct size
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 76)]
        private struct SyncBlock
        {
            public UInt32 m_ModifiedCount;

            public UInt32 m_ScreensCount;
            public UInt32 m_MacrosCount;
            public UInt32 m_FiltersCount;
            public UInt32 m_BordersCount;
            public UInt32 m_SubMarkersCount;
            public UInt32 m_CheckValuesCount;
            public UInt32 m_ConnectionsCount;
            public UInt32 m_WebServicesCount;

            public UInt32 m_RulesGeneralCount;
            public UInt32 m_RulesPoliciesCount;
            public UInt32 m_RulesCategoriesCount;
            public UInt32 m_RulesSubFilesCount;
            public UInt32 m_RulesCheckBoxesCount;
            public UInt32 m_RulesCombosCount;
            public UInt32 m_RulesDefaultScreenIdCount;
            public UInt32 m_RulesPromptButtonsCount;

            public UInt32 m_RulesChangeManagementCount;

            public UInt32 m_TransactionsCount;

            /// <summary>
            /// The stored form is the 76 bytes of counters followed by 232 zero bytes, 308 bytes in
            /// all. Deserialize reads only the first 76.
            /// </summary>
            public byte[] Serialize()
            {
                using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
                {
                    writer.Write(m_ModifiedCount);

                    writer.Write(m_ScreensCount);
                    writer.Write(m_MacrosCount);
                    writer.Write(m_FiltersCount);
                    writer.Write(m_BordersCount);
                    writer.Write(m_SubMarkersCount);
                    writer.Write(m_CheckValuesCount);
                    writer.Write(m_ConnectionsCount);
                    writer.Write(m_WebServicesCount);

                    writer.Write(m_RulesGeneralCount);
                    writer.Write(m_RulesPoliciesCount);
                    writer.Write(m_RulesCategoriesCount);
                    writer.Write(m_RulesSubFilesCount);
                    writer.Write(m_RulesCheckBoxesCount);
                    writer.Write(m_RulesCombosCount);
                    writer.Write(m_RulesDefaultScreenIdCount);
                    writer.Write(m_RulesPromptButtonsCount);

                    // Transactions is written before ChangeManagement, which is the reverse of
                    // their order in the struct. Deserialize reads them in this written order, so
                    // the two methods must be changed together, never to match the struct.
                    writer.Write(m_TransactionsCount);

                    writer.Write(m_RulesChangeManagementCount);

                    //Pad out
                    writer.Write(new byte[232]);

                    return ((MemoryStream)writer.BaseStream).ToArray();
                }
            }

            /// <summary>
            /// Fields are read in the order Serialize writes them. If bytes is shorter than 76,
            /// BinaryReader throws EndOfStreamException.
            /// </summary>
            public static SyncBlock Deserialize(byte[] bytes)
            {
                SyncBlock syncblock = new SyncBlock();
                using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
                {
                    syncblock.m_ModifiedCount = reader.ReadUInt32();
                    syncblock.m_ScreensCount = reader.ReadUInt32();
                    syncblock.m_MacrosCount = reader.ReadUInt32();
                    syncblock.m_FiltersCount = reader.ReadUInt32();
                    syncblock.m_BordersCount = reader.ReadUInt32();
                    syncblock.m_SubMarkersCount = reader.ReadUInt32();
                    syncblock.m_CheckValuesCount = reader.ReadUInt32();
                    syncblock.m_ConnectionsCount = reader.ReadUInt32();
                    syncblock.m_WebServicesCount = reader.ReadUInt32();
                    syncblock.m_RulesGeneralCount = reader.ReadUInt32();
                    syncblock.m_RulesPoliciesCount = reader.ReadUInt32();
                    syncblock.m_RulesCategoriesCount = reader.ReadUInt32();
                    syncblock.m_RulesSubFilesCount = reader.ReadUInt32();
                    syncblock.m_RulesCheckBoxesCount = reader.ReadUInt32();
                    syncblock.m_RulesCombosCount = reader.ReadUInt32();
                    syncblock.m_RulesDefaultScreenIdCount = reader.ReadUInt32();
                    syncblock.m_RulesPromptButtonsCount = reader.ReadUInt32();
                    // Read before ChangeManagement to mirror the write order in Serialize.
                    syncblock.m_TransactionsCount = reader.ReadUInt32();
                    syncblock.m_RulesChangeManagementCount = reader.ReadUInt32();
                }

                return syncblock;
            }
        }
#pragma warning restore 169

        /// <summary>
        /// The sync record is stored under this key in the Rules table, and the same name is passed
        /// as the key when ModifiedCount is bumped.
        /// </summary>
        const string KeyModified = "Modified";

        /// <summary>
        /// Dispatches to the main user interface thread.
        /// </summary>
        private readonly IDispatcher m_Dispatcher;

        /// <summary>
        /// Represents the current Sync record in an efficient structure.
        /// </summary>
        private SyncBlock m_SyncBlock;

        /// <summary>
        /// Backing field for <see cref="ResynchronisationEnabled"/>.
        /// </summary>
        private bool m_ResynchronisationEnabled;

        /// <summary>
        /// Guards the counters while Save and Resynchronise read and write them. Monitor locks are
        /// re-entrant, so Save can call Resynchronise while already holding it.
        /// </summary>
        private readonly Object m_LockObject = new object();

        /// <summary>
        /// Watches for changes on the database storage file.
        /// </summary>
        private readonly FileSystemWatcher m_DatabaseFileWatcher = new FileSystemWatcher();

        /// <summary>
        /// Initialises a new instance of the <see cref="SyncRecord" /> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher to use (connected to the main application thread).</param>
        public SyncRecord(IDispatcher dispatcher)
        {
            Key = KeyModified;
            m_Dispatcher = dispatcher;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SyncRecord" /> class from a given database.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <returns>A new instance of the <see cref="SyncRecord" /> class constructed from the given database.</returns>
        public static SyncRecord CreateFrom(CIndexDatabase database)
        {
            // Built with NullDispatcher, so events raised by the file watcher are forwarded
            // through that instance rather than a UI thread.
            var instance = new SyncRecord(NullDispatcher.Instance) { Database = database };
            instance.Load();
            return instance;
        }

        #region UpdateInfo

        /// <summary>
        /// Records a change to the rules database at the specified key.
        /// </summary>
        /// <param name="key">The key that has changed.</param>
        public void UpdateInfo(string key)
        {
            // Keys are matched case-sensitively. An unknown key, and the ChangeManagement key,
            // leave every counter unchanged and raise no event.
            switch (key)
            {
                case "Categories":
                    IncrementCount(DbTableID.Rules, key, ref m_SyncBlock.m_RulesCategoriesCount);
                    break;
                case "Policies":
                    IncrementCount(DbTableID.Rules, key, ref m_SyncBlock.m_RulesPoliciesCount);
                    break;
                case "CheckFields":
                    IncrementCount(DbTableID.Rules, key, ref m_SyncBlock.m_RulesCheckBoxesCount);
                    break;
                case "Commands":
                    // The "Commands" key feeds the combos counter and "CheckFields" feeds the
                    // check-boxes counter. Resynchronise pairs them the same way.
                    IncrementCount(DbTableID.Rules, key, ref m_SyncBlock.m_RulesCombosCount);
                    break;
                case "DefaultScreenID":
                    IncrementCount(DbTableID.Rules, key, ref m_SyncBlock.m_RulesDefaultScreenIdCount);
                    break;
                case "General":
                    IncrementCount(DbTableID.Rules, key, ref m_SyncBlock.m_RulesGeneralCount);
                    break;
                case "PromptButtons":
                    IncrementCount(DbTableID.Rules, key, ref m_SyncBlock.m_RulesPromptButtonsCount);
                    break;
                case "Subfiles":
                    IncrementCount(DbTableID.Rules, key, ref m_SyncBlock.m_RulesSubFilesCount);
                    break;
                    // No modifying the change management
            }
        }

        /// <summary>
        /// Notifies the sync record that rules has changed, and saves.
        /// </summary>
        /// <param name="key">The key that changed.</param>
        public void UpdateInfoAndSave(string key)
        {
            UpdateInfo(key);
            Save(DbTableID.Rules, key);
        }

        /// <summary>
        /// Records a change to the database at the specified table.
        /// </summary>
        /// <param name="tableID">The table that has changed.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">tableID;null</exception>
        public void Update(DbTableID tableID)
        {
            // Rules changes must go through UpdateInfo so that the per-key counter is chosen. A
            // ChangeManagement change is accepted but counts nothing.
            switch (tableID)
            {
                // These four tables share one counter. Listeners on the Screens count therefore
                // also see changes to categories, default entries and index images, and each event
                // carries the actual tableID.
                case DbTableID.Screens:
                case DbTableID.Categories:
                case DbTableID.DefaultEntries:
                case DbTableID.ExIndexImage:
                    IncrementCount(tableID, null, ref m_SyncBlock.m_ScreensCount);
                    break;
                case DbTableID.Macros:
                    IncrementCount(tableID, null, ref m_SyncBlock.m_MacrosCount);
                    break;
                case DbTableID.Filters:
                    IncrementCount(tableID, null, ref m_SyncBlock.m_FiltersCount);
                    break;
                case DbTableID.Borders:
                    IncrementCount(tableID, null, ref m_SyncBlock.m_BordersCount);
                    break;
                case DbTableID.Submarkers:
                    IncrementCount(tableID, null, ref m_SyncBlock.m_SubMarkersCount);
                    break;
                case DbTableID.CheckValues:
                    IncrementCount(tableID, null, ref m_SyncBlock.m_CheckValuesCount);
                    break;
                case DbTableID.Connections:
                    IncrementCount(tableID, null, ref m_SyncBlock.m_ConnectionsCount);
                    break;
                case DbTableID.WebMethods:
                    IncrementCount(tableID, null, ref m_SyncBlock.m_WebServicesCount);
                    break;
                case DbTableID.Parameters:
                    // Parameters changes are counted in the transactions counter.
                    IncrementCount(tableID, null, ref m_SyncBlock.m_TransactionsCount);
                    break;
                case DbTableID.Rules:
                    throw new InvalidOperationException("Call 'UpdateInfo'.");
                // No modifying the change management
                case DbTableID.ChangeManagement:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("tableID", tableID, null);
            }
        }

        /// <summary>
        /// Notifies the sync record that a database table has changed, and saves.
        /// </summary>
        /// <param name="tableID">The database table that has changed.</param>
        public void UpdateAndSave(DbTableID tableID)
        {
            // Counting happens before saving, so the stored copy already includes this change when
            // other processes pick it up.
            Update(tableID);
            Save(tableID);
        }
        #endregion
        #region CIndex Database

        /// <summary>
        /// Gets or sets the rules database.
        /// </summary>
        /// <value>The rules database.</value>
        public CIndexDatabase Database
        {
            get { return DbTable?.Database; }
            set
            {
                // Clearing the database also stops file watching, so no events arrive for a file
                // no longer in use.
                if (value == null)
                {
                    DbTable = null;
                    ResetFileSystemWatcher(m_DatabaseFileWatcher);
                }
                else
                {
                    DbTable = new DbTable(value, DbTableID.Rules);
                    // The watcher is only armed if resynchronisation is already enabled. Otherwise
                    // UpdateFileWatcher returns at once, and enabling resynchronisation later arms
                    // it.
                    UpdateFileWatcher(m_DatabaseFileWatcher, Database.FileName);
                }
            }
        }
        #endregion

        #region Sync record properties

        /// <summary>
        /// Gets the change count of the database.
        /// </summary>
        /// <value>The modified.</value>
        public uint ModifiedCount
        {
            get { return m_SyncBlock.m_ModifiedCount; }
        }

        /// <summary>
        /// Gets the change count of the database screens.
        /// </summary>
        /// <value>The screens.</value>
        public uint ScreensCount
        {
            get { return m_SyncBlock.m_ScreensCount; }
        }

        /// <summary>
        /// Gets the change count of the macros.
        /// </summary>
        /// <value>The macros.</value>
        public uint MacrosCount
        {
            get { return m_SyncBlock.m_MacrosCount; }
        }

        /// <summary>
        /// Gets the change count of the filters.
        /// </summary>
        /// <value>The filters.</value>
        public uint FiltersCount
        {
            get { return m_SyncBlock.m_FiltersCount; }
        }

        /// <summary>
        /// Gets the change count of the borders.
        /// </summary>
        /// <value>The borders.</value>
        public uint BordersCount
        {
            get { return m_SyncBlock.m_BordersCount; }
        }

        /// <summary>
        /// Gets the change count of the sub markers.
        /// </summary>
        /// <value>The submarkers.</value>
        public uint SubMarkersCount
        {
            get { return m_SyncBlock.m_SubMarkersCount; }
        }

        /// <summary>
        /// Gets the change count of the check values.
        /// </summary>
        /// <value>The checkvalues.</value>
        public uint CheckValuesCount
        {
            get { return m_SyncBlock.m_CheckValuesCount; }
        }

        /// <summary>
        /// Gets the change count of the connections.
        /// </summary>
        /// <value>The connections.</value>
        public uint ConnectionsCount
        {
            get { return m_SyncBlock.m_ConnectionsCount; }
        }

        /// <summary>
        /// Gets the change count of the web services.
        /// </summary>
        /// <value>The web services.</value>
        public uint WebServicesCount
        {
            get { return m_SyncBlock.m_WebServicesCount; }
        }

        /// <summary>
        /// Gets the change count of the rules general field.
        /// </summary>
        /// <value>The rules general field.</value>
        public uint RulesGeneralCount
        {
            get { return m_SyncBlock.m_RulesGeneralCount; }
        }

        /// <summary>
        /// Gets the change count of the rules policies field.
        /// </summary>
        /// <value>The rules policies field.</value>
        public uint RulesPoliciesCount
        {
            get { return m_SyncBlock.m_RulesPoliciesCount; }
        }

        /// <summary>
        /// Gets the change count of the rules categories field.
        /// </summary>
        /// <value>The rules categories field.</value>
        public uint RulesCategoriesCount
        {
            get { return m_SyncBlock.m_RulesCategoriesCount; }
        }

        /// <summary>
        /// Gets the change count of the rules subfiles field.
        /// </summary>
        /// <value>The rules subfiles field.</value>
        public uint RulesSubFilesCount
        {
            get { return m_SyncBlock.m_RulesSubFilesCount; }
        }

        /// <summary>
        /// Gets the change count of the rules checkboxes field.
        /// </summary>
        /// <value>The rules checkboxes field.</value>
        public uint RulesCheckBoxesCount
        {
            get { return m_SyncBlock.m_RulesCheckBoxesCount; }
        }

        /// <summary>
        /// Gets the change count of the rules combos field.
        /// </summary>
        /// <value>The rules combos field.</value>
        public uint RulesCombosCount
        {
            get { return m_SyncBlock.m_RulesCombosCount; }
        }

        /// <summary>
        /// Gets the change count of the rules defaultscreenid field.
        /// </summary>
        /// <value>The rules defaultscreenid field.</value>
        public uint RulesDefaultScreenIdCount
        {
            get { return m_SyncBlock.m_RulesDefaultScreenIdCount; }
        }

        /// <summary>
        /// Gets the change count of the rules promptbuttons field.
        /// </summary>
        /// <value>The rules promptbuttons field.</value>
        public uint RulesPromptButtonsCount
        {
            get { return m_SyncBlock.m_RulesPromptButtonsCount; }
        }

        /// <summary>
        /// Gets the change count of the transactions.
        /// </summary>
        /// <value>The transactions.</value>
        public uint TransactionsCount
        {
            get { return m_SyncBlock.m_TransactionsCount; }
        }

        #endregion

        #region Server Synchronisation

        /// <summary>
        /// Gets or sets a value indicating whether the database file will be watched for changes. If so,
        /// the sync record will be refreshed whenever the file is modified.
        /// </summary>
        /// <value><c>true</c> if the database file will be watched; otherwise, <c>false</c>.</value>
        public virtual bool ResynchronisationEnabled
        {
            get
            {
                // Reports false without a dispatcher even if the flag was set, because file events
                // could not be forwarded.
                return m_Dispatcher != null && m_ResynchronisationEnabled;
            }
            set
            {
                // Setting the same value again does nothing, so handlers are not attached twice by
                // repeated enabling.
                if (m_ResynchronisationEnabled == value) return;

                m_ResynchronisationEnabled = value;
                if (m_ResynchronisationEnabled)
                {
                    if (m_Dispatcher == null)
                        throw new InvalidOperationException("Dispatcher is unavailable.");
                    // With no database yet, the watcher is armed later by the Database setter.
                    if (Database != null) UpdateFileWatcher(m_DatabaseFileWatcher, Database.FileName);
                }
                else
                {
                    ResetFileSystemWatcher(m_DatabaseFileWatcher);
                }
            }
        }

        /// <summary>
        /// Resynchronises the rule sync record with the copy stored in the database.
        /// </summary>
        public void Resynchronise()
        {
            // Cannot synchronise without the database
            if (Database == null) return;

            // The stored copy is read fresh from the database on every call, not from the
            // in-memory block.
            var bytes = DbTable.Read(KeyModified);

            // This will occur on a new database, everything is synced already
            if (bytes == null) return;

            // ModifiedCount changes on every save, so comparing it alone decides whether any other
            // counter may have moved.
            var syncblock = SyncBlock.Deserialize(bytes);

            // No point synchronising if it hasn't changed
            if (m_SyncBlock.m_ModifiedCount == syncblock.m_ModifiedCount) return;

            // Lock this block
            lock (m_LockObject)
            {
                // We need to update our 'shadow' sync record
                UpdateSyncProperty(DbTableID.Screens, null, syncblock.m_ScreensCount, ref m_SyncBlock.m_ScreensCount);
                // Each counter that differs raises SyncRecordRemotelyChanged and then
                // SyncRecordChanged for its table or rules key. Listeners run inside the lock.
                UpdateSyncProperty(DbTableID.Macros, null, syncblock.m_MacrosCount, ref m_SyncBlock.m_MacrosCount);
                UpdateSyncProperty(DbTableID.Filters, null, syncblock.m_FiltersCount, ref m_SyncBlock.m_FiltersCount);
                UpdateSyncProperty(DbTableID.Borders, null, syncblock.m_BordersCount, ref m_SyncBlock.m_BordersCount);
                UpdateSyncProperty(DbTableID.Submarkers, null, syncblock.m_SubMarkersCount, ref m_SyncBlock.m_SubMarkersCount);
                UpdateSyncProperty(DbTableID.CheckValues, null, syncblock.m_CheckValuesCount, ref m_SyncBlock.m_CheckValuesCount);
                UpdateSyncProperty(DbTableID.Connections, null, syncblock.m_ConnectionsCount, ref m_SyncBlock.m_ConnectionsCount);
                UpdateSyncProperty(DbTableID.WebMethods, null, syncblock.m_WebServicesCount, ref m_SyncBlock.m_WebServicesCount);
                UpdateSyncProperty(DbTableID.Rules, "General", syncblock.m_RulesGeneralCount, ref m_SyncBlock.m_RulesGeneralCount);
                UpdateSyncProperty(DbTableID.Rules, "Policies", syncblock.m_RulesPoliciesCount, ref m_SyncBlock.m_RulesPoliciesCount);
                UpdateSyncProperty(DbTableID.Rules, "Categories", syncblock.m_RulesCategoriesCount, ref m_SyncBlock.m_RulesCategoriesCount);
                UpdateSyncProperty(DbTableID.Rules, "Subfiles", syncblock.m_RulesSubFilesCount, ref m_SyncBlock.m_RulesSubFilesCount);
                UpdateSyncProperty(DbTableID.Rules, "CheckFields", syncblock.m_RulesCheckBoxesCount, ref m_SyncBlock.m_RulesCheckBoxesCount);
                UpdateSyncProperty(DbTableID.Rules, "Commands", syncblock.m_RulesCombosCount, ref m_SyncBlock.m_RulesCombosCount);
                UpdateSyncProperty(DbTableID.Rules, "DefaultScreenID", syncblock.m_RulesDefaultScreenIdCount, ref m_SyncBlock.m_RulesDefaultScreenIdCount);
                UpdateSyncProperty(DbTableID.Rules, "PromptButtons", syncblock.m_RulesPromptButtonsCount, ref m_SyncBlock.m_RulesPromptButtonsCount);
                // ChangeManagement is only ever picked up from the stored copy. Neither UpdateInfo
                // nor Update increments it locally.
                UpdateSyncProperty(DbTableID.Rules, "ChangeManagement", syncblock.m_RulesChangeManagementCount, ref m_SyncBlock.m_RulesChangeManagementCount);
                UpdateSyncProperty(DbTableID.Parameters, null, syncblock.m_TransactionsCount, ref m_SyncBlock.m_TransactionsCount);

                // The stored ModifiedCount is then taken over, so the next call returns early
                // until another save changes the file.
                m_SyncBlock.m_ModifiedCount = syncblock.m_ModifiedCount;
            }
        }

        /// <summary>
        /// Increments a current sync record count and raises the event.
        /// </summary>
        /// <param name="tableID">Name of the corresponding field.</param>
        /// <param name="key">The key.</param>
        /// <param name="syncCount">The sync count.</param>
        void IncrementCount(DbTableID tableID, string key, ref uint syncCount)
        {
            // uint arithmetic is unchecked by default, so the count wraps from 4294967295 to 0.
            syncCount++;
            OnSyncRecordChanged(tableID, key);
        }

        /// <summary>
        /// Updates the sync property, raising the appropriate events if required.
        /// </summary>
        /// <param name="tableID">Name of the corresponding database table.</param>
        /// <param name="key">The corresponding key.</param>
        /// <param name="newValue">The new change count.</param>
        /// <param name="exitingValue">The existing change count.</param>
        void UpdateSyncProperty(DbTableID tableID, string key, uint newValue, ref uint exitingValue)
        {
            // Equal counts raise nothing. Any difference raises events, even when the stored value
            // is lower.
            if (newValue != exitingValue)
            {
                // Keeps the larger count. For example, local 7 and stored 5 leave 7 in place, but
                // listeners are still notified.
                exitingValue = Math.Max(newValue, exitingValue);
                OnSyncRecordRemotelyChanged(tableID, key);
            }
        }

        /// <summary>
        /// Updates the file watcher, with the specified path and filter.
        /// </summary>
        /// <param name="filewatcher">The filewatcher.</param>
        /// <param name="path">The path.</param>
        void UpdateFileWatcher(FileSystemWatcher filewatcher, string path)
        {
            // No watching without resynchronisation enabled and a dispatcher present.
            if (!ResynchronisationEnabled) return;

            filewatcher.Path = Path.GetDirectoryName(path);
            // Only last-write changes are reported, and the filter limits them to the database
            // file's own name in its directory.
            filewatcher.NotifyFilter = NotifyFilters.LastWrite;
            filewatcher.Filter = Path.GetFileName(path);
            filewatcher.Changed += OnRepositoryFileWatcherChanged;
            filewatcher.Error += OnRepositoryFileWatcherError;
            filewatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Resets the file system watcher, removing all event handlers if present.
        /// </summary>
        /// <param name="filewatcher">The filewatcher.</param>
        void ResetFileSystemWatcher(FileSystemWatcher filewatcher)
        {
            // Raising is switched off before handlers are removed, so no event reaches a
            // half-detached watcher.
            filewatcher.EnableRaisingEvents = false;
            filewatcher.Changed -= OnRepositoryFileWatcherChanged;
            filewatcher.Error -= OnRepositoryFileWatcherError;
        }

        /// <summary>
        /// Called when the repository file is modified.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="args">The args.</param>
        void OnRepositoryFileWatcherChanged(object source, FileSystemEventArgs args)
        {
            // Envoke to the application thread
            m_Dispatcher?.DispatchIfNecessary(new ResynchroniseDelegate(OnResynchronised), DispatcherPriority.Normal, args);
        }

        /// <summary>
        /// Called when the repository file fails in some form (e.g. deleted).
        /// </summary>
        /// <param name="sender">The source.</param>
        /// <param name="args">The args.</param>
        void OnRepositoryFileWatcherError(object sender, ErrorEventArgs args)
        {
            // Watcher errors such as buffer overflow or a removed directory are likewise
            // forwarded, to be raised as ResynchroniseError.
            m_Dispatcher?.DispatchIfNecessary(new ForwardErrorDelegate(OnResynchroniseError), DispatcherPriority.Normal, args);
        }

        /// <summary>
        /// Occurs when the rule file is deleted or otherwise cannot be accessed correctly.
        /// </summary>
        public event ErrorEventHandler ResynchroniseError;

        /// <summary>
        /// Called when the rule file is deleted or otherwise cannot be accessed correctly. Bound to
        /// the application thread.
        /// </summary>
        /// <param name="args">The <see cref="ErrorEventArgs"/> instance containing the event data.</param>
        protected virtual void OnResynchroniseError(ErrorEventArgs args)
        {
            ResynchroniseError?.Invoke(this, args);
        }

        /// <summary>
        /// Occurs when the database is changed remotely (when <see cref="ResynchronisationEnabled"/> is enabled).
        /// </summary>
        public event EventHandler Resynchronised;

        /// <summary>
        /// Called when the database is changed remotely (when <see cref="ResynchronisationEnabled" /> is enabled).
        /// </summary>
        /// <remarks>
        /// The database can be changed remotely if the database has been modified by another application. In this
        /// circumstance, we will need to reload all configuration and ensure the display is up to date.
        /// </remarks>
        protected virtual void OnResynchronised(FileSystemEventArgs args)
        {
            // If the filename doesn't match our rules filename, ignore it
            if (Database == null || string.Compare(Database.FileName, args.FullPath, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            // Refresh information
            try
            {
                // A failed read or parse is reported through ResynchroniseError instead of
                // escaping to the dispatcher.
                Resynchronise();
            }
            catch (Exception exception)
            {
                OnResynchroniseError(new ErrorEventArgs(exception));
            }
            // Raised even when Resynchronise failed or found nothing new, so handlers must
            // tolerate spurious calls.
            Resynchronised?.Invoke(this, args);
        }

        /// <summary>
        /// Occurs when the sync record is updated due to a change / save on this client.
        /// </summary>
        public event EventHandler<SyncRecordUpdatedEventArgs> SyncRecordUpdated;

        /// <summary>
        /// Called when the sync record is updated due to a change / save on this client.
        /// </summary>
        /// <param name="tableID">The corresponding database table ID, if changed.</param>
        /// <param name="key">The corresponding rules table key, if applicable.</param>
        protected virtual void OnSyncRecordUpdated(DbTableID? tableID = null, string key = null)
        {
            SyncRecordUpdated?.Invoke(this, new SyncRecordUpdatedEventArgs(tableID, key));
        }

        /// <summary>
        /// Occurs whenever a sync record count is changed.
        /// </summary>
        public event EventHandler<SyncRecordChangedArgs> SyncRecordChanged;

        /// <summary>
        /// Called whenever a sync record count is changed, locally or remotely.
        /// </summary>
        /// <param name="tableID">The corresponding database table ID, if changed.</param>
        /// <param name="key">The corresponding rules table key, if applicable.</param>
        protected virtual void OnSyncRecordChanged(DbTableID tableID, string key)
        {
            SyncRecordChanged?.Invoke(this, new SyncRecordChangedArgs(tableID, key));
        }

        /// <summary>
        /// Occurs when the sync record is changed remotely by updating the sync record (e.g a change in another screen modifies the sync record).
        /// </summary>
        public event EventHandler<SyncRecordChangedArgs> SyncRecordRemotelyChanged;

        /// <summary>
        /// Called when the sync record is changed remotely by updating the sync record (e.g a change in another screen modifies the sync record).
        /// </summary>
        /// <param name="tableID">The corresponding database table ID, if changed.</param>
        /// <param name="key">The corresponding rules table key, if applicable.</param>
        protected virtual void OnSyncRecordRemotelyChanged(DbTableID tableID, string key)
        {
            SyncRecordRemotelyChanged?.Invoke(this, new SyncRecordChangedArgs(tableID, key));
            // Remotely is also local
            OnSyncRecordChanged(tableID, key);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Always reports the item as locked.
        /// </summary>
        public override bool Lock()
        {
            // Always true, so the base save path never waits on or fails for a lock on this item.
            return true;
        }

        /// <summary>
        /// Serializes this instance into a byte array.
        /// </summary>
        public override byte[] Serialize()
        {
            return m_SyncBlock.Serialize();
        }

        /// <summary>
        /// Deserializes this instance.
        /// </summary>
        protected override void InternalDeserialize(byte[] bytes)
        {
            // The Deserializing flag is set only around the block replacement.
            Deserializing = true;
            m_SyncBlock = SyncBlock.Deserialize(bytes);
            Deserializing = false;

            // A freshly loaded record counts as unchanged.
            IsChanged = false;
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <remarks>
        /// If the sync record is out of date, <see cref="Resynchronise"/> is called first before saving,
        /// to make the change appear remotely.
        /// </remarks>
        public void Save(DbTableID? tableID, string key = null)
        {
            lock (m_LockObject)
            {
                // Resynchronising first makes local increments build on the latest stored counts,
                // so another process's saves are merged rather than overwritten.
                Resynchronise();

                // Every save bumps ModifiedCount, which is what other processes compare in
                // Resynchronise. It also raises SyncRecordChanged with the Rules table and the
                // "Modified" key.
                IncrementCount(DbTableID.Rules, KeyModified, ref m_SyncBlock.m_ModifiedCount);
                base.Save();

                // SyncRecordUpdated fires after the base save returns and while the lock is still
                // held.
                OnSyncRecordUpdated(tableID, key);
            }
        }

        /// <summary>
        /// Saves this instance, as a local change.
        /// </summary>
        public override void Save()
        {
            // A plain save carries no table or key, so SyncRecordUpdated reports both as null.
            Save(null);
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Gets a value indicating whether this <see cref="SyncRecord"/> is disposed.
        /// </summary>
        /// <value><c>true</c> if disposed; otherwise, <c>false</c>.</value>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose does nothing.
            if (Disposed)
                return;

            // Clean these up to avoid any ghosting.
            if (m_DatabaseFileWatcher != null)
                ResetFileSystemWatcher(m_DatabaseFileWatcher);

            // Going through the setter drops the table reference and resets the watcher again.
            Database = null;

            Disposed = true;
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Dispatch helper structures

        /// <summary>
        /// Helper delegate dispatched to main application thread.
        /// </summary>
        /// <param name="fullpath">The <see cref="FileSystemEventArgs" /> instance containing the event data.</param>
        delegate void ResynchroniseDelegate(FileSystemEventArgs fullpath);

        /// <summary>
        /// Helper delegate dispatched to main application thread.
        /// </summary>
        /// <param name="args">The <see cref="ErrorEventArgs" /> instance containing the event data.</param>
        delegate void ForwardErrorDelegate(ErrorEventArgs args);

        #endregion
    }
}
