using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ixrinia.CIndex;
using ixrinia.Communications;
using ixrinia.Repository.CIndex;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Repository
{
    /// <summary>
    /// A solution's repository: the shared .sid file of the team (screen IDs and their stored
    /// screens, macros and scripts, connections, recognition rules, web services, transactions)
    /// and the user's local .sid file (the user's own macros, scripts and connections). Both are
    /// CIndex databases with one table per index (see <see cref="DbTableID"/>); each has a sync
    /// record that tells other users and processes of every change.
    /// <para/>
    /// The views and collections exist from construction on and are empty until a file is
    /// assigned through <see cref="SharedFileName"/> or <see cref="LocalFileName"/>; assigning
    /// another file (or an empty name) rebinds them all.
    /// </summary>
    public class SidRepository : IRepository, ITableErrorReporter, IDisposable
    {
        private readonly ILogger m_Logger;

        private readonly SyncRecord m_SharedSyncRecord;
        private readonly SyncRecord m_LocalSyncRecord;

        private readonly CIndexScreenIDRepositoryView m_ScreenIDsView;
        private readonly List<CIndexRepositoryBase> m_SharedViews = new List<CIndexRepositoryBase>();
        private readonly List<CIndexRepositoryBase> m_LocalViews = new List<CIndexRepositoryBase>();

        private readonly DefaultScreenID m_DefaultScreenID;

        private string m_SharedFileName = string.Empty;
        private string m_LocalFileName = string.Empty;
        private bool m_WriteEscalationEnabled = true;
        private bool m_ResynchronisationEnabled;

        public SidRepository(ActionManager actionManager, IDispatcher dispatcher, ILoggerFactory loggerFactory)
        {
            ActionManager = actionManager;
            Dispatcher = dispatcher ?? NullDispatcher.Instance;
            m_Logger = loggerFactory?.CreateLogger(LogCategory.Database);

            m_SharedSyncRecord = new SyncRecord(Dispatcher);
            m_LocalSyncRecord = new SyncRecord(Dispatcher);
            foreach (var syncRecord in new[] { m_SharedSyncRecord, m_LocalSyncRecord })
            {
                // Subscribed before any view, so Resynchronising is set before they reload.
                syncRecord.SyncRecordRemotelyChanged += OnSyncRecordRemotelyChanged;
                syncRecord.Resynchronised += OnResynchronised;
                syncRecord.SyncRecordUpdated += OnSyncRecordUpdated;
            }

            // Screens
            m_ScreenIDsView = Shared(new CIndexScreenIDRepositoryView(m_SharedSyncRecord));
            ScreenIDs = new ScreenIDCollection(m_ScreenIDsView, m_SharedSyncRecord);
            ScreenRecords = new ScreenRecordCollection(m_SharedSyncRecord, Dispatcher);
            m_DefaultScreenID = new DefaultScreenID(null, m_SharedSyncRecord);

            // Runnables and connections: shared and local stores
            var runnableSerializer = new RunnableBinarySerializer(actionManager);
            var sharedRunnablesView = Shared(new CIndexRepositoryView<IDbRunnable>(DbTableID.Macros, m_SharedSyncRecord, item => ((IDbItem)item).Key, (item, key) => ((IDbItem)item).Key = key, runnableSerializer) { GenerateNumericOnlyKeys = true });
            var localRunnablesView = Local(new CIndexRepositoryView<IDbRunnable>(DbTableID.Macros, m_LocalSyncRecord, item => ((IDbItem)item).Key, (item, key) => ((IDbItem)item).Key = key, runnableSerializer) { GenerateNumericOnlyKeys = true });
            RunnableManager = new RunnableManager(actionManager, sharedRunnablesView, localRunnablesView, Dispatcher);

            SharedConnectionsView = Shared(new CIndexRepositoryView<RepositoryPairedItem<Connection>>(DbTableID.Connections, m_SharedSyncRecord, item => item.Key, (item, key) => item.Key = key, ConnectionBinarySerializer.SharedDefault) { GenerateNumericOnlyKeys = true });
            LocalConnectionsView = Local(new CIndexRepositoryView<RepositoryPairedItem<Connection>>(DbTableID.Connections, m_LocalSyncRecord, item => item.Key, (item, key) => item.Key = key, ConnectionBinarySerializer.LocalDefault) { GenerateNumericOnlyKeys = true });
            ConnectionManager = new ConnectionManager(SharedConnectionsView, LocalConnectionsView, Dispatcher);

            // Rules kept as one record each in the rules table
            Categories = new CategoryRules(RulesView<CategoryRulesOptions>(RepositoryRulesKeys.KEY_CATEGORIES), Dispatcher);
            Policies = new PolicyRules(RulesView<PolicyRulesOptions>(RepositoryRulesKeys.KEY_POLICIES), Dispatcher);
            General = new GeneralRules(RulesView<GeneralRulesOptions>(RepositoryRulesKeys.KEY_GENERAL), Dispatcher);
            ComboFields = new ComboFieldRules(RulesView<ComboFieldOptions>(RepositoryRulesKeys.KEY_COMBOS), Dispatcher);
            PromptButtons = new PromptButtonRules(RulesView<PromptButtonOptions>(RepositoryRulesKeys.KEY_PROMPTBUTTONS), Dispatcher);
            ChangeManagementRules = new ChangeManagementRules(m_SharedSyncRecord, Dispatcher);

            // Rules with lists of their own
            CheckFields = new CheckFieldRules(RulesView<CheckFieldOptions>(RepositoryRulesKeys.KEY_CHECKFIELDS), SharedView<CheckValue>(DbTableID.CheckValues, item => item.Key, (item, key) => item.Key = key), Dispatcher);
            Subfiles = new SubfileRules(RulesView<SubfileOptions>(RepositoryRulesKeys.KEY_SUBFILES), SharedView<SubMarker>(DbTableID.SubMarkers, item => item.Key, (item, key) => item.Key = key), Dispatcher);
            Borders = new BorderRules(SharedView<Border>(DbTableID.Borders, item => item.Key, (item, key) => item.Key = key), Dispatcher);
            Filters = new FilterRules(SharedView<Filter>(DbTableID.Filters, item => item.Key, (item, key) => item.Key = key), Dispatcher);
            WebServices = new WebServiceRules(SharedView<WebService>(DbTableID.WebServices, item => item.Key, (item, key) => item.Key = key), Dispatcher);
            Transactions = new TransactionRules(SharedView<Transaction>(DbTableID.Transactions, item => item.Key, (item, key) => item.Key = key), Dispatcher);
        }

        #region Construction helpers

        private TView Shared<TView>(TView view) where TView : CIndexRepositoryBase
        {
            m_SharedViews.Add(view);
            if (view is CIndexRepositoryView<ScreenID> screenIDsView)
                screenIDsView.TableErrorReporter = this;
            return view;
        }

        private TView Local<TView>(TView view) where TView : CIndexRepositoryBase
        {
            m_LocalViews.Add(view);
            return view;
        }

        private CIndexRepositoryView<TItem> SharedView<TItem>(DbTableID tableID, CIndexRepositoryView<TItem>.GetKeyDelegate getKey, CIndexRepositoryView<TItem>.SetKeyDelegate setKey)
            where TItem : class, IBinarySerializable, new()
        {
            return Shared(new CIndexRepositoryView<TItem>(tableID, m_SharedSyncRecord, getKey, setKey, BinarySerializer<TItem>.Default) { TableErrorReporter = this });
        }

        private CIndexRepositoryItemView<TItem> RulesView<TItem>(string key) where TItem : class, IBinarySerializable, new()
        {
            return Shared(new CIndexRepositoryItemView<TItem>(DbTableID.Rules, key, m_SharedSyncRecord));
        }

        #endregion

        #region Files and databases

        /// <summary>
        /// Creates an empty repository file; an existing file of the name is replaced.
        /// </summary>
        public static void Create(string fileName)
        {
            try
            {
                CIndexDatabase.Create(fileName);
            }
            catch (CIndexException exception)
            {
                throw new SidException(exception, Errors.SIDCRENEWUR, fileName);
            }
        }

        /// <summary>
        /// The team's repository. Assigning a name opens that file (it must exist and be a
        /// repository) and rebinds every shared view to it; an empty name closes it. On failure
        /// the repository is left closed and a <see cref="SidException"/> is thrown.
        /// </summary>
        public string SharedFileName
        {
            get => m_SharedFileName;
            set
            {
                value = value ?? string.Empty;
                CloseShared();
                if (value.Length == 0)
                    return;

                SharedDatabase = OpenDatabase(value, false);
                m_SharedFileName = value;
                BindShared(SharedDatabase);
            }
        }

        /// <summary>
        /// The user's own repository. Assigning a name opens that file, creating it when it does
        /// not exist yet, and rebinds the local views to it; an empty name closes it.
        /// </summary>
        public string LocalFileName
        {
            get => m_LocalFileName;
            set
            {
                value = value ?? string.Empty;
                CloseLocal();
                if (value.Length == 0)
                    return;

                LocalDatabase = OpenDatabase(value, true);
                m_LocalFileName = value;
                BindLocal(LocalDatabase);
            }
        }

        public CIndexDatabase SharedDatabase { get; private set; }

        public CIndexDatabase LocalDatabase { get; private set; }

        /// <summary>
        /// True once a shared repository is open.
        /// </summary>
        public bool IsLoaded => SharedDatabase != null;

        /// <summary>
        /// A deployed repository is one that cannot be written: its file is read-only.
        /// </summary>
        public bool IsDeployment => IsLoaded && (File.GetAttributes(m_SharedFileName) & FileAttributes.ReadOnly) != 0;

        /// <summary>
        /// Whether the open files (read-only handles) may be reopened writable for a write. New
        /// opens take the value too; a caller may still change it on one database afterwards.
        /// </summary>
        public bool WriteEscalationEnabled
        {
            get => m_WriteEscalationEnabled;
            set
            {
                m_WriteEscalationEnabled = value;
                if (SharedDatabase != null)
                    SharedDatabase.WriteEscalationEnabled = value;
                if (LocalDatabase != null)
                    LocalDatabase.WriteEscalationEnabled = value;
            }
        }

        /// <summary>
        /// Whether changes other users or processes make to the files are picked up.
        /// </summary>
        public bool ResynchronisationEnabled
        {
            get => m_ResynchronisationEnabled;
            set
            {
                m_ResynchronisationEnabled = value;
                m_SharedSyncRecord.ResynchronisationEnabled = value;
                m_LocalSyncRecord.ResynchronisationEnabled = value;
            }
        }

        /// <summary>
        /// True while the repository reloads what another user or process changed.
        /// </summary>
        public bool Resynchronising { get; private set; }

        /// <summary>
        /// Opens a repository file read-only, to be escalated for writes. A file that is not a
        /// repository gives SIDRNOTVALID, any other failure of the engine SIDOPENR (shared) or
        /// SIDOPENUR (local).
        /// </summary>
        private CIndexDatabase OpenDatabase(string fileName, bool isLocal)
        {
            if (isLocal && !File.Exists(fileName))
                Create(fileName);

            if (!File.Exists(fileName))
                throw new SidException(isLocal ? Errors.SIDOPENUR : Errors.SIDOPENR, fileName);
            if (!CIndexDatabase.IsCIndexDatabase(fileName))
                throw new SidException(Errors.SIDRNOTVALID, fileName);

            try
            {
                return new CIndexDatabase(fileName, CIndexDatabase.LockFileOptions.DontLockFile, CIndexDatabase.FileOptions.OpenFileAsReadOnly)
                {
                    WriteEscalationEnabled = m_WriteEscalationEnabled
                };
            }
            catch (CIndexException exception)
            {
                throw new SidException(exception, isLocal ? Errors.SIDOPENUR : Errors.SIDOPENR, fileName);
            }
        }

        private void BindShared(CIndexDatabase database)
        {
            m_SharedSyncRecord.Database = database;
            if (database != null)
                m_SharedSyncRecord.Load();

            foreach (var view in m_SharedViews)
                view.Database = database;

            m_DefaultScreenID.DbTable.Database = database;
            if (database != null && ixrinia.Repository.DefaultScreenID.ContainsDefaultScreenID(database))
                m_DefaultScreenID.Load();

            ChangeManagementRules.Database = database;
            if (database != null)
                ChangeManagementRules.Load();

            ScreenRecords.Database = database;
            if (database != null && ScreenRecords.Any(record => record.IsInvalid))
                ReportTableError(DbTableID.ScreenTable);
        }

        private void BindLocal(CIndexDatabase database)
        {
            m_LocalSyncRecord.Database = database;
            if (database != null)
                m_LocalSyncRecord.Load();

            foreach (var view in m_LocalViews)
                view.Database = database;
        }

        private void CloseShared()
        {
            var database = SharedDatabase;
            if (database != null)
            {
                BindShared(null);
                SharedDatabase = null;
                database.Dispose();
            }
            m_SharedFileName = string.Empty;
        }

        private void CloseLocal()
        {
            var database = LocalDatabase;
            if (database != null)
            {
                BindLocal(null);
                LocalDatabase = null;
                database.Dispose();
            }
            m_LocalFileName = string.Empty;
        }

        #endregion

        #region Contents

        public ActionManager ActionManager { get; }

        /// <summary>
        /// The dispatcher of the user interface the collections are bound to.
        /// </summary>
        public IDispatcher Dispatcher { get; }

        /// <summary>
        /// The screen IDs, in the order recognition tries them.
        /// </summary>
        public ScreenIDCollection ScreenIDs { get; }

        IEnumerable<IScreenID> IRepository.ScreenIDs => ScreenIDs.Where(screenID => !screenID.IsDeleted);

        /// <summary>
        /// The stored screens (forms) with their screen IDs, as the designer lists them.
        /// </summary>
        public ScreenRecordCollection ScreenRecords { get; }

        /// <summary>
        /// The screen ID applied before any other when its strings are on the screen; null when
        /// none is set. Setting one stores a copy of its position and strings, setting null removes
        /// it.
        /// </summary>
        public ScreenID DefaultScreenID
        {
            get => IsLoaded && m_DefaultScreenID.IdStrings.Count > 0 ? m_DefaultScreenID : null;
            set
            {
                if (value == null)
                {
                    if (ixrinia.Repository.DefaultScreenID.ContainsDefaultScreenID(SharedDatabase))
                        m_DefaultScreenID.Delete();
                    m_DefaultScreenID.CopyFrom(new ScreenID());
                    m_SharedSyncRecord.UpdateInfoAndSave(m_DefaultScreenID.Key);
                }
                else
                {
                    m_DefaultScreenID.CopyFrom(value);
                    m_DefaultScreenID.Save();
                }
            }
        }

        IScreenID IRepository.DefaultScreenID => DefaultScreenID;

        public RunnableManager RunnableManager { get; }
        IRunnableManager IRepository.RunnableManager => RunnableManager;

        public ConnectionManager ConnectionManager { get; }
        IConnectionManager IRepository.ConnectionManager => ConnectionManager;

        /// <summary>
        /// The connections of the shared and of the local store, each as its own view.
        /// </summary>
        public IRepositoryView<RepositoryPairedItem<Connection>> SharedConnectionsView { get; }
        public IRepositoryView<RepositoryPairedItem<Connection>> LocalConnectionsView { get; }

        public TransactionRules Transactions { get; }
        ITransactionRules IRepository.Transactions => Transactions;

        public CategoryRules Categories { get; }
        ICategoryRules IRepository.Categories => Categories;

        public ComboFieldRules ComboFields { get; }
        IComboFieldRules IRepository.ComboFields => ComboFields;

        public CheckFieldRules CheckFields { get; }
        ICheckFieldRules IRepository.CheckFields => CheckFields;

        public SubfileRules Subfiles { get; }
        ISubfileRules IRepository.Subfiles => Subfiles;

        public BorderRules Borders { get; }
        IBorderRules IRepository.Borders => Borders;

        public FilterRules Filters { get; }
        IFilterRules IRepository.Filters => Filters;

        public GeneralRules General { get; }
        IGeneralRules IRepository.General => General;

        public PolicyRules Policies { get; }
        IPolicyRules IRepository.Policies => Policies;

        public PromptButtonRules PromptButtons { get; }
        IPromptButtonRules IRepository.PromptButtons => PromptButtons;

        public WebServiceRules WebServices { get; }

        public ChangeManagementRules ChangeManagementRules { get; }
        IChangeManagementRules IRepository.ChangeManagementRules => ChangeManagementRules;

        #endregion

        #region Screen records

        /// <summary>
        /// A new form for the screen ID, bound to the screen tables; it is stored by
        /// <see cref="AddOrUpdate"/>.
        /// </summary>
        public ScreenRecord CreateEmpty(ScreenID screenID)
        {
            return new ScreenRecord(m_ScreenIDsView.DbTable, new DbTable(SharedDatabase, DbTableID.ScreenPS), new DbTable(SharedDatabase, DbTableID.ScreenProperties), null, screenID);
        }

        /// <summary>
        /// The stored form of the screen ID, read with its screen; null when the repository holds
        /// no such screen ID.
        /// </summary>
        public ScreenRecord FindByScreenID(ScreenID screenID)
        {
            if (screenID == null)
                return null;
            return Load(ScreenIDs.FirstOrDefault(item => ReferenceEquals(item, screenID)) ?? ScreenIDs.FirstOrDefault(item => item.Equals(screenID)));
        }

        IScreenRecord IRepository.FindByScreenID(IScreenID screenID) => FindByScreenID(screenID as ScreenID);

        public ScreenRecord FindByKey(string key)
        {
            return Load(ScreenIDs.FindByKey(key));
        }

        /// <summary>
        /// Names match regardless of case.
        /// </summary>
        public ScreenRecord FindByName(string name)
        {
            return Load(ScreenIDs.FindByName(name));
        }

        private ScreenRecord Load(ScreenID screenID)
        {
            return screenID == null || !screenID.IsPersistent ? null : CreateEmpty(screenID);
        }

        /// <summary>
        /// Stores the form: a screen ID the repository does not hold yet is inserted at position
        /// (at the end when position is null), a stored one is moved there; then its screen and
        /// screen ID are written.
        /// </summary>
        public void AddOrUpdate(ScreenRecord screenRecord, int? position = null)
        {
            var screenID = screenRecord.ScreenID;
            var index = ScreenIDs.IndexOf(screenID);
            if (index < 0 || !screenID.IsPersistent)
            {
                if (index < 0)
                {
                    if (position.HasValue && position.Value >= 0 && position.Value < ScreenIDs.Count)
                        ScreenIDs.InsertItem(position.Value, screenID);
                    else
                        ScreenIDs.AddItem(screenID);
                    index = ScreenIDs.IndexOf(screenID);
                }
                m_ScreenIDsView.AddOrUpdate(screenID, PreviousStoredScreenID(index));
            }
            else if (position.HasValue && position.Value >= 0 && position.Value < ScreenIDs.Count && position.Value != index)
            {
                ScreenIDs.MoveItem(index, position.Value);
            }

            screenRecord.Save(SharedDatabase);
            screenID.IsChanged = false;
            m_SharedSyncRecord.UpdateAndSave(DbTableID.ScreenIDs);
        }

        private ScreenID PreviousStoredScreenID(int index)
        {
            for (var i = index - 1; i >= 0; i--)
            {
                if (ScreenIDs[i].IsPersistent)
                    return ScreenIDs[i];
            }
            return null;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised for every change of the repository, made here or by another user or process.
        /// </summary>
        public event EventHandler<SyncRecordUpdatedEventArgs> SyncRecordUpdated;

        /// <summary>
        /// Raised when records of a table could not be read; the sender is the table's
        /// <see cref="DbTableID"/>.
        /// </summary>
        public event EventHandler TableLoadError;

        public void ReportTableError(DbTableID tableID)
        {
            m_Logger?.Log(LogLevel.Error, null, $"Repository table {tableID} holds records that cannot be read.");
            TableLoadError?.Invoke(tableID, EventArgs.Empty);
        }

        private void OnSyncRecordUpdated(object sender, SyncRecordUpdatedEventArgs args)
        {
            // The screen IDs are listed twice (screen IDs and forms): a change through one list is
            // taken into the other.
            if (args.TableID == DbTableID.ScreenIDs)
                ResynchroniseScreens();
            SyncRecordUpdated?.Invoke(this, args);
        }

        private void OnSyncRecordRemotelyChanged(object sender, SyncRecordChangedArgs args)
        {
            Resynchronising = true;
            SyncRecordUpdated?.Invoke(this, new SyncRecordUpdatedEventArgs(args.TableID, args.Key));
        }

        private void OnResynchronised(object sender, EventArgs args)
        {
            Resynchronising = false;
        }

        private bool m_ResynchronisingScreens;

        private void ResynchroniseScreens()
        {
            if (m_ResynchronisingScreens || SharedDatabase == null)
                return;
            m_ResynchronisingScreens = true;
            try
            {
                ScreenIDs.Resynchronise();
                ScreenRecords.Resynchronise();
            }
            finally
            {
                m_ResynchronisingScreens = false;
            }
        }

        #endregion

        public void Dispose()
        {
            CloseShared();
            CloseLocal();
            m_SharedSyncRecord.Dispose();
            m_LocalSyncRecord.Dispose();
        }

        public override string ToString()
        {
            return m_SharedFileName;
        }
    }
}
