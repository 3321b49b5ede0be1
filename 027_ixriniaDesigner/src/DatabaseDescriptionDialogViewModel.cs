/*
 * Builds a dialog view model that connects to a database from a connection string, a server type
 * and recordset options, then shows what the connection and recordset report as WPF tree nodes. Go
 * records the string in a registry-backed history, closes and drops the previous ADO objects and
 * DbNavigator, then ConnectToDatabase opens either ADODB COM objects or, for DBServerDDM, a
 * DbNavigator. Those results sit in shared fields that the four populate methods read, and
 * PopulateTab picks one by SelectedIndex and ServerType. The static ADOProperties edits a string
 * through the OLE DB Data Link dialog, and CopyToClipboard writes the settings as DBConnect and
 * DBOpen lines.
 */
using ADODB;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using MSDASC;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.Designer
{
    /// <summary>
    /// Holds the dialog's inputs as bindable properties and its results as two node collections,
    /// one per tab. Go must run before either tree shows anything, because every populate method
    /// returns early while its connection field is null or false. SelectedIndex and Advanced only
    /// redraw from the objects Go left behind; they never reconnect. Changing ServerType, Source or
    /// any cursor option therefore has no effect on the trees until Go runs again.
    /// </summary>
    public class DatabaseDescriptionDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// The open ADO connection, set only by ConnectToAdoDatabase. It is null before the first
        /// Go, on the DDM path and after any failed ADO attempt, which makes
        /// PopulateAdoConnectionTreeView draw nothing.
        /// </summary>
        _Connection m_ConnectionObj;
        /// <summary>
        /// The ADO recordset, created only when Source is not empty and its Open succeeds;
        /// otherwise null, and the recordset tab stays empty for ADO connections.
        /// </summary>
        _Recordset m_RecordsetObj;
        /// <summary>
        /// The DDM-path navigator, created in ConnectToDdmDatabase and disposed and cleared by
        /// Close. Its non-null value is what lets the DDM connection tab draw.
        /// </summary>
        DbNavigator m_DbNavigation;
        private readonly ICredentialsProvider m_CredentialsProvider;
        private readonly IMessageBoxService m_MessageBoxService;
        private readonly IClipboard m_Clipboard;
        private readonly IConnectionManager m_ConnectionManager;
        /// <summary>
        /// True only after DbNavigator.Open on the Source returned without throwing. It guards the
        /// DDM recordset tab, because a navigator can be connected without any recordset open.
        /// </summary>
        private bool m_IsDdmRecordsetOpen;

        /// <summary>
        /// Name and value pairs whose row order follows the ConnectionParameters enum, so a row is
        /// read as [(int)member, 1]. Only PopulateDdmConnectionTreeView reads it: the
        /// isolation-level row through the enum, and row 8, which is CP_MODE, for the mode text.
        /// All value cells start as empty strings.
        /// </summary>
        private string[,] strConnectionParams = new string[,]
        {
            { "Connection", "" },
            { "Network Address", "" },
            { "Network Port", "" },
            { "Use Encryption for Data", "" },
            { "Certificate Validation", "" },
            { "User ID", "" },
            { "Password", "" },
            { "Host CCSID", "" },
            { "Mode", "" },
            { "Isolation Level", "" },
            { "Process Binary as Character", "" }
        };

        /// <summary>
        /// Labels for the simple ADO connection view. Each label's position is the case number that
        /// PopulateADOConnectionSimple uses for it (0 to 5), so inserting or reordering a label
        /// means renumbering that switch as well.
        /// </summary>
        private static string[] SimpleConnectionValues = new string[]
        {
            "Connection String",
            "Isolation Level",
            "Mode",
            "Provider",
            "Server",
            "Type"
        };

        /// <summary>
        /// Labels for the advanced ADO connection view, seventeen of them, matched by position to
        /// cases 0 to 16 in PopulateAdoConnectionAdvanced. A label added without a matching case is
        /// looped over but gets no node.
        /// </summary>
        private static string[] AdvancedConnectionValues = new string[]
        {
            "ADO Version",
            "Attributes",
            "Connection String",
            "DBMS Name",
            "DBMS Version",
            "Default Database",
            "Isolation Level",
            "Mode",
            "OLE DB Version",
            "Provider",
            "Provider Name",
            "Provider Friendly Name",
            "Provider Version",
            "Server",
            "Supports",
            "Tables",
            "Type"
        };

        /// <summary>
        /// Labels for the simple ADO recordset view, matched by position to cases 0 to 7 in
        /// PopulateAdoRecordsetSimple.
        /// </summary>
        private static string[] SimpleRecordsetValues = new string[]
        {
            "Command Type",
            "Cursor Location",
            "Cursor Type",
            "Fields",
            "Filter",
            "Index",
            "Lock Type",
            "Source"
        };

        /// <summary>
        /// Labels for the advanced ADO recordset view, nineteen entries matched by position to
        /// cases 0 to 18 in PopulateAdoRecordsetAdvanced. Several of these names double as keys
        /// into the recordset's Properties collection there, so their spelling matters.
        /// </summary>
        private static string[] AdvancedRecordsetValues = new string[]
        {
            "Change Inserted Rows",
            "Command Type",
            "Cursor Location",
            "Cursor Type",
            "Immobile Rows",
            "Fields",
            "Filter",
            "Index",
            "Lock Type",
            "Others' Changes Visible",
            "Others' Inserts Visible",
            "Own Changes Visible",
            "Own Inserts Visible",
            "Preserve on Abort",
            "Preserve on Commit",
            "Quick Restart",
            "Remove Deleted Rows",
            "Source",
            "Supports"
        };

        /// <summary>
        /// Caption for the error boxes shown through MessageBox.Show. It is static so the static
        /// ADOProperties can use it as well.
        /// </summary>
        private static string strMessageCaption = "Database Description Error";

        /// <summary>
        /// Row indexes into strConnectionParams; member order has to stay in step with that array's
        /// rows, since the value is cast to int and used as the first index.
        /// </summary>
        public enum ConnectionParameters
        {
            CP_CONNECTION,
            CP_NETWORKADDRESS,
            CP_NETWORKPORT,
            CP_SECURE,
            CP_CERTIFICATE,
            CP_USERNAME,
            CP_PASSWORD,
            CP_CCSID,
            CP_MODE,
            CP_ISOLATIONLEVEL,
            CP_BINARYCHAR
        }

        /// <summary>
        /// Pulls the credentials provider from ServiceProvider.Current and chains to the main
        /// constructor, so both paths end up with the same registrations and services.
        /// </summary>
        public DatabaseDescriptionDialogViewModel(IConnectionManager connectionManager)
            : this(ServiceProvider.Current.GetService<ICredentialsProvider>(), connectionManager)
        {
        }

        /// <summary>
        /// Takes the credentials provider used on the DDM path when the connection string lacks a
        /// user or password, and the connection manager handed to DdmHelper. The message box and
        /// clipboard services come from the global ServiceProvider.
        /// </summary>
        public DatabaseDescriptionDialogViewModel(ICredentialsProvider credentialsProvider, IConnectionManager connectionManager)
        {
            // The Close command can always run and routes to the private Close, which only
            // disposes the DbNavigator; the ADO connection and recordset are closed by the next
            // Go.
            CommandSink.RegisterCommand(ApplicationCommands.Close, param => true, param => Close());

            m_ConnectionManager = connectionManager;
            m_CredentialsProvider = credentialsProvider;
            m_MessageBoxService = ServiceProvider.Current.GetService<IMessageBoxService>();
            m_Clipboard = ServiceProvider.Current.GetService<IClipboard>();
        }

        string m_ConnectionString;
        /// <summary>
        /// The string Go connects with and records in History. A null, empty or whitespace-only
        /// value makes Go return without doing anything.
        /// </summary>
        public string ConnectionString
        {
            get { return m_ConnectionString; }
            set
            {
                m_ConnectionString = value;
                OnPropertyChanged("ConnectionString");
            }
        }

        string m_ExtendedConnectionString;
        /// <summary>
        /// Starts each connect as a copy of ConnectionString. On the DDM path it may be rewritten
        /// with the User ID and Password from the credentials provider, and that rewritten form is
        /// what DbNavigator.Connect receives. Both assignments go to the field, so no change
        /// notification is raised for them.
        /// </summary>
        public string ExtendedConnectionString
        {
            get { return m_ExtendedConnectionString; }
            set
            {
                m_ExtendedConnectionString = value;
                OnPropertyChanged("ExtendedConnectionString");
            }
        }

        DBServerType m_ServerType;
        /// <summary>
        /// Selects the connect path and the populate methods: DBServerDDM uses DbNavigator, and
        /// every other value uses ADO. The setter does not redraw; the new type only affects the
        /// trees after the next Go or tab redraw.
        /// </summary>
        public DBServerType ServerType
        {
            get { return m_ServerType; }
            set
            {
                m_ServerType = value;
                OnPropertyChanged("ServerType");
            }
        }

        public Array ServerTypes
        { 
            // Enum.GetValues builds a new array on every read. These lists exist only to feed
            // combo boxes; a value named twice (the enums have alias names) is listed once.
            get { return Enum.GetValues(typeof(DBServerType)).Cast<DBServerType>().Distinct().ToArray(); }
        }
 
        string m_Source = "";
        /// <summary>
        /// An empty Source makes both connect paths stop after opening the connection, so the
        /// recordset tab shows nothing; any other value is opened as a recordset with the cursor,
        /// lock and command settings below.
        /// </summary>
        public string Source
        {
            get { return m_Source; }
            set
            {
                m_Source = value;
                OnPropertyChanged("Source");
            }
        }

        /// <summary>
        /// Starts at DBUseServer. On the ADO path only DBUseServer maps to adUseServer; every other
        /// value is sent as adUseClient.
        /// </summary>
        DBCursorLocation m_CursorLocation = DBCursorLocation.DBUseServer;
        public DBCursorLocation CursorLocation
        {
            get { return m_CursorLocation; }
            set
            {
                m_CursorLocation = value;
                OnPropertyChanged("CursorLocation");
            }
        }

        public Array CursorLocations
        {
            get { return Enum.GetValues(typeof(DBCursorLocation)).Cast<DBCursorLocation>().Distinct().ToArray(); }
        }

        /// <summary>
        /// Starts at the enum's zero value. GetADODBCursorType maps it for ADO; the DDM path passes
        /// the enum value to DbNavigator.Open as is.
        /// </summary>
        DBCursorType m_CursorType;
        public DBCursorType CursorType
        {
            get { return m_CursorType; }
            set
            {
                m_CursorType = value;
                OnPropertyChanged("CursorType");
            }
        }

        public Array CursorTypes
        {
            get { return Enum.GetValues(typeof(DBCursorType)).Cast<DBCursorType>().Distinct().ToArray(); }
        }

        /// <summary>
        /// Starts read-only. GetADODBLockType sends any value it does not list as adLockOptimistic.
        /// </summary>
        DBLockType m_LockType = DBLockType.DBReadOnly;
        public DBLockType LockType
        {
            get { return m_LockType; }
            set
            {
                m_LockType = value;
                OnPropertyChanged("LockType");
            }
        }

        public Array LockTypes
        {
            get { return Enum.GetValues(typeof(DBLockType)).Cast<DBLockType>().Distinct().ToArray(); }
        }

        /// <summary>
        /// Starts at DBCmdUnknown, which GetADODBCommandType maps to adCmdUnknown, leaving the
        /// provider to work out what Source names.
        /// </summary>
        DBCommandType m_CommandType = DBCommandType.DBCmdUnknown;
        public DBCommandType CommandType
        {
            get { return m_CommandType; }
            set
            {
                m_CommandType = value;
                OnPropertyChanged("CommandType");
            }
        }

        public Array CommandTypes
        {
            get { return Enum.GetValues(typeof(DBCommandType)).Cast<DBCommandType>().Distinct().ToArray(); }
        }

        int m_SelectedIndex;
        /// <summary>
        /// The selected tab: 0 is the connection tab, and any other value is treated as the
        /// recordset tab. Each set clears and redraws that tab from the current connection objects,
        /// even when the value is unchanged.
        /// </summary>
        public int SelectedIndex
        {
            get { return m_SelectedIndex; }
            set
            {
                m_SelectedIndex = value;
                // Redraws before raising the notification, so the new tab's collection is already
                // filled when the view reacts to the change.
                PopulateTab();
                OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Caption of the toggle button; Advanced flips it between this text and "&lt;&lt; Simple"
        /// in step with m_ShowAdvancedView.
        /// </summary>
        string m_AdvancedText = "Advanced >>";
        public string AdvancedText
        {
            get { return m_AdvancedText; }
            set
            {
                m_AdvancedText = value;
                OnPropertyChanged("AdvancedText");
            }
        }

        /// <summary>
        /// Set true only after a successful connect in Go and false after a failed one; a blank
        /// ConnectionString leaves it unchanged.
        /// </summary>
        bool m_IsAdvancedButtonEnabled;
        public bool IsAdvancedButtonEnabled
        {
            get { return m_IsAdvancedButtonEnabled; }
            set
            {
                m_IsAdvancedButtonEnabled = value;
                OnPropertyChanged("IsAdvancedButtonEnabled");
            }
        }

        /// <summary>
        /// Follows the same rule as IsAdvancedButtonEnabled, set in the same two places in Go.
        /// </summary>
        bool m_IsCopyButtonEnabled;
        public bool IsCopyButtonEnabled
        {
            get { return m_IsCopyButtonEnabled; }
            set
            {
                m_IsCopyButtonEnabled = value;
                OnPropertyChanged("IsCopyButtonEnabled");
            }
        }

        ObservableCollection<TreeViewItem> m_ConnectionNodes;
        /// <summary>
        /// Created on first read so a binding never receives null. PopulateTab clears and refills
        /// this same instance through the field rather than replacing it, so the bound view sees
        /// item changes and not a new collection.
        /// </summary>
        public ObservableCollection<TreeViewItem> ConnectionNodes
        {
            get
            {
                if (m_ConnectionNodes == null)
                {
                    m_ConnectionNodes = new ObservableCollection<TreeViewItem>();
                }
                return m_ConnectionNodes;
            }
            set
            {
                m_ConnectionNodes = value;
                OnPropertyChanged("ConnectionNodes");
            }
        }

        ObservableCollection<TreeViewItem> m_RecordsetNodes;
        /// <summary>
        /// Same lazy creation and refill-in-place rule as ConnectionNodes, for the recordset tab.
        /// </summary>
        public ObservableCollection<TreeViewItem> RecordsetNodes
        {
            get
            {
                if (m_RecordsetNodes == null)
                {
                    m_RecordsetNodes = new ObservableCollection<TreeViewItem>();
                }
                return m_RecordsetNodes;
            }
            set
            {
                m_RecordsetNodes = value;
                OnPropertyChanged("RecordsetNodes");
            }
        }

        ObservableRegistryCollection m_History;
        /// <summary>
        /// Connection strings Go has used, kept by ObservableRegistryCollection under a fixed
        /// registry path with the value name ConnectString. Created on first read, so it is only
        /// built once a binding or Go asks for it.
        /// </summary>
        public ObservableRegistryCollection History
        {
            get
            {
                if (m_History == null)
                {
                    m_History = new ObservableRegistryCollection(@"Software\ixrinia\newlook\11.1\Database Browser\History", "ConnectString");
                }
                return m_History;
            }
            set
            {
                m_History = value;
                OnPropertyChanged("History");
            }
        }

        /// <summary>
        /// Connects with the current settings and redraws the selected tab. Order matters: the
        /// string goes into History first, so even a failed attempt is remembered; old objects are
        /// closed and nulled next, so a partial failure cannot leave the previous connection's data
        /// on screen; only then does ConnectToDatabase run.
        /// </summary>
        public void Go()
        {
            // A blank string returns before anything is touched, so the previous connection, trees
            // and button states stay as they were.
            if (string.IsNullOrWhiteSpace(m_ConnectionString))
            {
                return;
            }

            // Contains is checked first so a repeated connection string is stored once.
            if (!History.Contains(m_ConnectionString))
            {
                History.AddItem(m_ConnectionString);
            }
                            
            // Earlier objects are closed and dropped before connecting. If the attempt fails partway, the
            // populate methods then find null or false and draw nothing stale from the previous
            // connection.
            if (m_RecordsetObj != null && m_RecordsetObj.State != (int)ObjectStateEnum.adStateClosed)
            {
                // Only an object that is not already adStateClosed is closed; a recordset that
                // never opened is simply dropped below.
                m_RecordsetObj.Close();
            }
            // The recordset is closed before its connection, the order ADO expects for a recordset
            // that depends on that connection.
            if (m_ConnectionObj != null && m_ConnectionObj.State != (int)ObjectStateEnum.adStateClosed)
            {
                m_ConnectionObj.Close();
            }
            // Disposes and clears any DbNavigator from an earlier DDM connect; a second call finds
            // null and does nothing.
            Close();
            m_ConnectionObj = null;
            m_RecordsetObj = null;
            m_DbNavigation = null;
            m_IsDdmRecordsetOpen = false;

            // Both trees are cleared on failure because a populate call would otherwise leave
            // nodes from the previous connection in place. On success only the selected tab is
            // redrawn; the other one is drawn when SelectedIndex changes.
            if (ConnectToDatabase() == true)
            {
                IsAdvancedButtonEnabled = true;
                IsCopyButtonEnabled = true;
            }
            else
            {
                IsAdvancedButtonEnabled = false;
                IsCopyButtonEnabled = false;
                ConnectionNodes.Clear();
                RecordsetNodes.Clear();
                return;
            }

            // Reached only after a successful connect, with m_ConnectionNodes or m_RecordsetNodes
            // filled from the new objects.
            PopulateTab();
        }

        /// <summary>
        /// Disposes the navigator and clears the field, so repeated calls are no-ops. It shares its
        /// name with the Close command handler registered in the constructor.
        /// </summary>
        private void Close()
        {
            if (m_DbNavigation != null)
            {
                m_DbNavigation.Dispose();
                m_DbNavigation = null;
            }
        }

        /// <summary>
        /// Returns true only when the chosen path connected. Each path catches its own open
        /// failures and shows a fixed message; this catch reports anything thrown outside those
        /// blocks, such as from DdmHelper, the credentials provider or the directory change, and
        /// turns it into false.
        /// </summary>
        private bool ConnectToDatabase()
        {
            // Reset from ConnectionString on every attempt, so credentials added by an earlier DDM
            // connect do not carry over into this one.
            m_ExtendedConnectionString = m_ConnectionString;
            try
            {
                // Any server type other than DBServerDDM, including every other DBServerType
                // member, takes the ADO path.
                if (m_ServerType == DBServerType.DBServerDDM)
                {
                    return ConnectToDdmDatabase();
                }
                else
                {
                    return ConnectToAdoDatabase();
                }
            }
            catch (Exception e)
            {
                // Uses the injected message box service with the exception's own message, unlike
                // the fixed-text boxes inside the two connect methods.
                m_MessageBoxService.Show(e.Message, "Unable to connect to database.");
            }
            return false;
        }

        /// <summary>
        /// Opens the connection and, when Source is set, a recordset with the mapped cursor, lock
        /// and command options. The process working directory is switched to
        /// DataPathResolver.BasePath for the whole attempt, so any relative path the provider
        /// resolves against the current directory points there, and it is restored on each return
        /// path. Returns false after showing its own message and leaving both ADO fields null.
        /// </summary>
        private bool ConnectToAdoDatabase()
        {
            // Saved before the switch so every exit path can put the process back where it was.
            string strStore = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(DataPathResolver.BasePath);

            try
            {
                // A new COM connection per attempt; the previous one was already closed and
                // released in Go.
                m_ConnectionObj = new ConnectionClass();
                // Empty user ID and password leave the credentials to the connection string, and
                // -1 is ADO's adOptionUnspecified, so the call opens synchronously.
                m_ConnectionObj.Open(m_ConnectionString, "", "", -1);
                // Without a Source the method succeeds with only the connection open, and the
                // recordset tab for ADO stays empty.
                if (!string.IsNullOrEmpty(m_Source))
                {
                    m_RecordsetObj = new RecordsetClass();
                    // Two-way mapping: DBUseServer becomes adUseServer, and anything else becomes
                    // adUseClient.
                    m_RecordsetObj.CursorLocation = (m_CursorLocation == DBCursorLocation.DBUseServer) ? CursorLocationEnum.adUseServer : CursorLocationEnum.adUseClient;
                    CommandTypeEnum cmdType = GetADODBCommandType(this.m_CommandType);
                    CursorTypeEnum csrType = GetADODBCursorType(this.m_CursorType);
                    LockTypeEnum lockType = GetADODBLockType(this.m_LockType);

                    try
                    {
                        // Options takes the command type as an int, hence the cast; the string in
                        // m_Source is read as a table, SQL text, procedure or file according to
                        // that value.
                        m_RecordsetObj.Open(m_Source, m_ConnectionObj, csrType, lockType, (int)cmdType);
                    }
                    catch (Exception)
                    {
                        // A failing source open reports its own message and returns false. The
                        // connection is closed and both objects are dropped, and the caller
                        // clears the trees on false.
                        Directory.SetCurrentDirectory(strStore);
                        // Shows its own message before unwinding, so the outer catch below never
                        // also reports this failure.
                        MessageBox.Show("Failed to connect to the source. Check the source name & connection information.", strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        m_RecordsetObj = null;
                        m_ConnectionObj.Close();
                        m_ConnectionObj = null;
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Reached when the connection itself fails to open or a recordset property or
                // mapping call throws; the connection is dropped without calling Close because it
                // may never have opened.
                Directory.SetCurrentDirectory(strStore);
                MessageBox.Show("Error connecting to ADO server", strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                m_RecordsetObj = null;
                m_ConnectionObj = null;
                return false;
            }

            // Restored on the success path too, since only the failure paths do it above.
            Directory.SetCurrentDirectory(strStore);

            return true;
        }

        /// <summary>
        /// Resolves the connection string through DdmHelper, which may rewrite it through the ref
        /// parameter and returns a connection object used for the credentials prompt. If User ID or
        /// Password is missing or empty, the credentials provider is asked; declining returns false
        /// with no message. The navigator is then connected with the possibly rewritten string and,
        /// when Source is set, opens it as a recordset.
        /// </summary>
        private bool ConnectToDdmDatabase()
        {
            // A local copy is passed by ref, so DdmHelper's rewrite changes only this local and
            // not m_ExtendedConnectionString unless credentials are added below.
            var connectionString = m_ExtendedConnectionString;
            var connection = DdmHelper.ResolveConnectionParametersFromConnection(m_ConnectionManager, ref connectionString);
            // Parsed into name and value pairs so the two credential keys can be read and replaced
            // by name.
            var connectionParameters = new ixrinia.Communications.ConnectionParameters(connectionString);

            // TryGetValue leaves userId null when the key is absent, and the IsNullOrEmpty test
            // below treats that like an empty value.
            connectionParameters.TryGetValue("User ID", out string userId);
            connectionParameters.TryGetValue("Password", out string password);

            Credentials c = default;
            // Either part missing triggers the prompt; a string that already holds both skips it
            // and is used as given.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
            {
                // The server type's enum name and a clone of the resolved connection are handed
                // over, so the provider cannot change the connection returned by DdmHelper.
                if (!m_CredentialsProvider.GetCredentials(m_ServerType.ToString(), connection.Clone(), out c))
                {
                    return false;
                }
                // Both keys are overwritten with what the provider returned, and the rebuilt
                // string replaces the extended string; ConnectionString itself and the History
                // entry keep the text without these credentials.
                connectionParameters["User ID"] = c.Username;
                connectionParameters["Password"] = c.Password;
                this.m_ExtendedConnectionString = connectionParameters.ToString();
            }

            // Created before the try, so if Connect throws, this navigator stays in the field
            // until Go or the Close command disposes it.
            m_DbNavigation = new DbNavigator(m_ServerType, DbConnectionFactory.Instance);

            try
            {
                // The wait cursor is shown through Connect and Open and removed when the using
                // block ends, also when either call throws.
                using (new WaitCursor())
                {
                    m_DbNavigation.Connect(m_ExtendedConnectionString);
                    // Cleared before the optional Open and set only after it returns, so a
                    // throwing Open leaves the recordset tab blank.
                    m_IsDdmRecordsetOpen = false;

                    // An empty Source leaves only the connection, the same rule as the ADO path.
                    if (!string.IsNullOrEmpty(m_Source))
                    {
                        m_DbNavigation.Open(m_Source, m_CursorLocation, m_CursorType, m_LockType, m_CommandType);
                        m_IsDdmRecordsetOpen = true;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in Connect or Open gets this fixed message and false; the exception
                // does not reach ConnectToDatabase, so only one box appears.
                MessageBox.Show("Error connecting to DDM server.", strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the selected tab's collection and refills it. Tab 0 is the connection tree and
        /// any other index the recordset tree, each drawn by the DDM or ADO method per ServerType
        /// and at the detail level in m_ShowAdvancedView. It always returns true; a populate method
        /// that finds no connection simply leaves the collection empty.
        /// </summary>
        private bool PopulateTab()
        {
            // Only the selected tab is rebuilt; the other keeps whatever it last showed until it
            // is selected again.
            if (m_SelectedIndex == 0)
            {
                // The fields are used directly rather than the lazy properties, so they rely on
                // the collection already having been created through its property.
                m_ConnectionNodes.Clear();
                if (m_ServerType == DBServerType.DBServerDDM)
                {
                    PopulateDdmConnectionTreeView(m_ShowAdvancedView);
                }
                else
                {
                    PopulateAdoConnectionTreeView(m_ShowAdvancedView);
                }
            }
            else
            {
                m_RecordsetNodes.Clear();
                if (m_ServerType == DBServerType.DBServerDDM)
                {
                    PopulateDdmRecordsetTreeView(m_ShowAdvancedView);
                }
                else
                {
                    PopulateAdoRecordsetTreeView(m_ShowAdvancedView);
                }
            }

            return true;
        }

        /// <summary>
        /// Shared by both tabs and both server types, so switching tabs keeps the chosen detail
        /// level.
        /// </summary>
        bool m_ShowAdvancedView = false;
        /// <summary>
        /// Flips the detail level, updates the button caption to match and redraws only the
        /// selected tab from the existing connection objects, without reconnecting.
        /// </summary>
        public void Advanced()
        {
            m_ShowAdvancedView = !m_ShowAdvancedView;
            if (m_ShowAdvancedView)
            {
                AdvancedText = "<< Simple";
            }
            else
            {
                AdvancedText = "Advanced >>";
            }
            PopulateTab();
        }

        /// <summary>
        /// Edits a connection string through the OLE DB Data Link Properties dialog from MSDASC. A
        /// blank string starts a new link with PromptNew; otherwise a fresh ADO connection carrying
        /// the string is passed to PromptEdit. Returns the dialog's string when it yields one, and
        /// the input unchanged when the dialog returns no connection or false, or throws; an
        /// exception is shown in full. The working directory is set to DataPathResolver.BasePath
        /// while the dialog is up and restored before every return.
        /// </summary>
        public static string ADOProperties(string connectionString)
        {
            // A new DataLinks COM object per call; the method uses no instance state, which is why
            // it is static.
            DataLinks pDataLinks = new DataLinksClass();
            _Connection prgCon;
            string strStore = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(DataPathResolver.BasePath);

            // Null, empty and whitespace-only strings all count as no string here and start a new
            // link.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                try
                {
                    // PromptNew returns an object that is cast to an ADO connection; when it is
                    // null the method falls through and returns the blank input.
                    prgCon = (_Connection)pDataLinks.PromptNew();

                    if (prgCon != null)
                    {
                        Directory.SetCurrentDirectory(strStore);
                        return prgCon.ConnectionString.ToString();
                    }
                }
                catch (Exception e)
                {
                    Directory.SetCurrentDirectory(strStore);
                    MessageBox.Show(e.ToString(), strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

            }
            else
            {
                // The connection is never opened; it only carries the string into the edit dialog.
                prgCon = new ConnectionClass();
                prgCon.ConnectionString = connectionString;
                // PromptEdit takes a ref object, so the connection goes in through this local,
                // which refers to the same connection; the edited string is then read back through
                // prgCon.
                object prgConObj = prgCon;
                try
                {
                    // Only a true result returns the edited string; false or any other result
                    // falls through to return the original text.
                    if ((pDataLinks.PromptEdit(ref prgConObj)) == true)
                    {
                        Directory.SetCurrentDirectory(strStore);
                        return prgCon.ConnectionString;
                    }
                }
                catch (Exception e)
                {
                    Directory.SetCurrentDirectory(strStore);
                    MessageBox.Show(e.ToString(), strMessageCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            // Reached after a cancelled dialog or a caught exception; restoring the directory a
            // second time after the catch has already done so has no further effect.
            Directory.SetCurrentDirectory(strStore);
            return connectionString;
        }

        /// <summary>
        /// Maps the dialog's cursor enum onto ADO's. The four listed values map one to one, for
        /// example DBOpenKeyset to adOpenKeyset, and any other value becomes adOpenUnspecified,
        /// leaving the choice to the provider.
        /// </summary>
        private CursorTypeEnum GetADODBCursorType(DBCursorType cursorType)
        {
            switch (cursorType)
            {
                case DBCursorType.DBOpenDynamic:
                    return CursorTypeEnum.adOpenDynamic;
                case DBCursorType.DBOpenFwdOnly:
                    return CursorTypeEnum.adOpenForwardOnly;
                case DBCursorType.DBOpenKeyset:
                    return CursorTypeEnum.adOpenKeyset;
                case DBCursorType.DBOpenStatic:
                    return CursorTypeEnum.adOpenStatic;
            }
            return CursorTypeEnum.adOpenUnspecified;
        }

        /// <summary>
        /// Maps the dialog's lock enum onto ADO's: optimistic, pessimistic and read-only map
        /// directly.
        /// </summary>
        private LockTypeEnum GetADODBLockType(DBLockType lockType)
        {
            switch (lockType)
            {
                case DBLockType.DBOptimistic:
                    return LockTypeEnum.adLockOptimistic;
                case DBLockType.DBPessimistic:
                    return LockTypeEnum.adLockPessimistic;
                case DBLockType.DBReadOnly:
                    return LockTypeEnum.adLockReadOnly;
            }
            // Any other lock value falls back to adLockOptimistic rather than read-only.
            return LockTypeEnum.adLockOptimistic;
        }

        /// <summary>
        /// Maps the dialog's command enum onto ADO's; DBCmdSQL becomes adCmdText, and a value not
        /// listed becomes adCmdUnspecified. The recordset views also call this to show the command
        /// type, so they display the requested type, not one read back from ADO.
        /// </summary>
        private CommandTypeEnum GetADODBCommandType(DBCommandType commandType)
        {
            switch (commandType)
            {
                case DBCommandType.DBCmdFile:
                    return CommandTypeEnum.adCmdFile;
                case DBCommandType.DBCmdSQL:
                    return CommandTypeEnum.adCmdText;
                case DBCommandType.DBCmdStoredProc:
                    return CommandTypeEnum.adCmdStoredProc;
                case DBCommandType.DBCmdTable:
                    return CommandTypeEnum.adCmdTable;
                case DBCommandType.DBCmdTableDirect:
                    return CommandTypeEnum.adCmdTableDirect;
                case DBCommandType.DBCmdUnknown:
                    return CommandTypeEnum.adCmdUnknown;
            }
            return CommandTypeEnum.adCmdUnspecified;
        }

        /// <summary>
        /// Draws the DDM connection tab. Only the connection string, isolation level and mode vary;
        /// Server, Type, the attribute values and the supported isolation levels are fixed text
        /// that does not ask the navigator. In advanced view the root is bold and two separate
        /// Attributes nodes are added, one before Connection String and one after Server.
        /// </summary>
        private void PopulateDdmConnectionTreeView(bool bAdvancedView)
        {
            // The navigator exists only after a DDM connect, so an ADO connection or a failed DDM
            // attempt leaves this tab empty.
            if (m_DbNavigation == null)
            {
                return;
            }

            // Connection
            TreeViewItem tviRoot = new TreeViewItem();
            // The root is added to the bound collection before its children, so the view sees it
            // at once and its Items fill in afterwards.
            tviRoot.Header = "Connection";
            tviRoot.IsExpanded = true;
            m_ConnectionNodes.Add(tviRoot);

            // Advanced view bolds the root, and children that set no weight of their own inherit
            // that bold through WPF property inheritance; the Attributes node sets Normal to stop
            // it.
            if (bAdvancedView == true)
            {
                // Attributes
                tviRoot.FontWeight = FontWeights.Bold;
                TreeViewItem tviAttributes = new TreeViewItem();
                tviAttributes.Header = "Attributes";
                tviAttributes.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviAttributes);

                // Abort
                TreeViewItem tviAbort = new TreeViewItem();
                tviAbort.Header = "Retaining Abort : True";
                tviAttributes.Items.Add(tviAbort);

                // Commit
                TreeViewItem tviCommit = new TreeViewItem();
                tviCommit.Header = "Retaining Commit : True";
                tviAttributes.Items.Add(tviCommit);
            }

            // Connection String
            TreeViewItem tviConnString = new TreeViewItem();
            // Shows ConnectionString as typed, not the extended string that may carry credentials.
            tviConnString.Header = "Connection String : " + m_ConnectionString;
            tviRoot.Items.Add(tviConnString);

            // Isolation level
            TreeViewItem tviIsoLevel = new TreeViewItem();
            // Turns a stored name into the displayed constant with case-sensitive Equals. An empty
            // value shows DBXactReadCommitted, "None" shows DBXactUnspecified, and
            // "RepeatableRead" shows DBXactRepeatableRead; any name not listed, such as
            // "Serializable", is shown unchanged.
            string strIsolevel = this.strConnectionParams[(int)ConnectionParameters.CP_ISOLATIONLEVEL, 1];
            if (strIsolevel == "")
                strIsolevel = "DBXactReadCommitted";
            else if (strIsolevel.Equals("None"))
                strIsolevel = "DBXactUnspecified";
            else if (strIsolevel.Equals("ReadCommitted"))
                strIsolevel = "DBXactReadCommitted";
            else if (strIsolevel.Equals("ReadUncommitted"))
                strIsolevel = "DBXactReadUncommitted";
            else if (strIsolevel.Equals("RepeatableRead"))
                strIsolevel = "DBXactRepeatableRead";

            tviIsoLevel.Header = "Isolation Level : " + strIsolevel;
            tviRoot.Items.Add(tviIsoLevel);

            // Mode
            TreeViewItem tviMode = new TreeViewItem();
            // Row 8 is the CP_MODE row; the raw value is shown with no mapping, so an empty value
            // shows "Mode : " with nothing after it.
            string strMode = this.strConnectionParams[8, 1];
            tviMode.Header = "Mode : " + strMode;
            tviRoot.Items.Add(tviMode);

            // Server
            TreeViewItem tviServer = new TreeViewItem();
            // Fixed text, since this method runs only when ServerType is DBServerDDM.
            tviServer.Header = "Server : DBServerDDM";
            tviRoot.Items.Add(tviServer);

            // This second advanced block sits after Server so its nodes appear between Server and
            // Type.
            if (bAdvancedView == true)
            {
                // Attributes
                TreeViewItem tviAttributes = new TreeViewItem();
                tviAttributes.Header = "Attributes";
                tviAttributes.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviAttributes);

                // Transactions
                TreeViewItem tviTransactions = new TreeViewItem();
                tviTransactions.Header = "Transactions : True (Journaling required)";
                tviAttributes.Items.Add(tviTransactions);

                // Isolation Levels
                TreeViewItem tviIsoLevels = new TreeViewItem();
                tviIsoLevels.Header = "Isolation Levels";
                tviAttributes.Items.Add(tviIsoLevels);

                TreeViewItem tviReadCommit = new TreeViewItem();
                tviReadCommit.Header = "Read Committed : True";
                tviIsoLevels.Items.Add(tviReadCommit);

                TreeViewItem tviReadUncommit = new TreeViewItem();
                tviReadUncommit.Header = "Read Uncommitted : True";
                tviIsoLevels.Items.Add(tviReadUncommit);

                TreeViewItem tviReadRepeat = new TreeViewItem();
                tviReadRepeat.Header = "Repeatable Read : True";
                tviIsoLevels.Items.Add(tviReadRepeat);

                TreeViewItem tviSerial = new TreeViewItem();
                tviSerial.Header = "Serializabl : False";
                tviIsoLevels.Items.Add(tviSerial);
            }

            // Type
            TreeViewItem tviType = new TreeViewItem();
            tviType.Header = "Type : ConnTypeDB";
            tviRoot.Items.Add(tviType);
        }

        /// <summary>
        /// Draws the ADO connection tab. It returns early when no ADO connection is open, otherwise
        /// adds an expanded root and hands it to the simple or advanced filler.
        /// </summary>
        private void PopulateAdoConnectionTreeView(bool bAdvancedView)
        {
            if (m_ConnectionObj == null)
            {
                return;
            }

            TreeViewItem tviRoot = new TreeViewItem();
            tviRoot.IsExpanded = true;
            tviRoot.Header = "Connection";
            m_ConnectionNodes.Add(tviRoot);

            // Both fillers take the connection and root as arguments and add children to the root
            // they are given.
            if (bAdvancedView == true)
            {
                PopulateAdoConnectionAdvanced(m_ConnectionObj, tviRoot);
            }
            else
            {
                PopulateADOConnectionSimple(m_ConnectionObj, tviRoot);
            }
        }

        /// <summary>
        /// Adds one child per label in SimpleConnectionValues, choosing each header by the label's
        /// position. Connection string, isolation level, mode and provider are read from the live
        /// connection; Server and Type are fixed text. Setting IsExpanded in every case repeats the
        /// same value on the parent.
        /// </summary>
        private void PopulateADOConnectionSimple(_Connection connectionObj, TreeViewItem tvi)
        {
            // The loop count comes from the label array, so the array and the switch together
            // decide what is shown.
            for (int i = 0; i < SimpleConnectionValues.Length; i++)
            {
                TreeViewItem tviChild = new TreeViewItem();
                switch (i)
                {
                    case 0:     // Connection String
                        tviChild.Header = SimpleConnectionValues[i] + " : " + connectionObj.ConnectionString;
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 1:     // Isolation Level
                        tviChild.Header = SimpleConnectionValues[i] + " : " + connectionObj.IsolationLevel.ToString();
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 2:     // Mode
                        tviChild.Header = SimpleConnectionValues[i] + " : " + connectionObj.Mode.ToString();
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 3:     // Provider
                        tviChild.Header = SimpleConnectionValues[i] + " : " + connectionObj.Provider;
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 4:     // Server
                        tviChild.Header = SimpleConnectionValues[i] + " : " + "DBServerADO";
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 5:     // Type
                        tviChild.Header = SimpleConnectionValues[i] + " : " + "ConnTypeDB";
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds one child per label in AdvancedConnectionValues. The six items also shown in simple
        /// view are bolded here, and everything else keeps the normal weight. Values come from the
        /// connection's own properties, its provider-specific Properties collection read by name,
        /// two bitmask tests, and a full table and column walk under Tables.
        /// </summary>
        private void PopulateAdoConnectionAdvanced(_Connection connectionObj, TreeViewItem tvi)
        {
            for (int i = 0; i < AdvancedConnectionValues.Length; i++)
            {
                TreeViewItem tviChild = new TreeViewItem();
                switch (i)
                {
                    case 0:     // AD0 Version
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.Version;
                        tvi.Items.Add(tviChild);
                        break;
                    case 1:     // Attributes
                        tviChild.Header = AdvancedConnectionValues[i];
                        tvi.Items.Add(tviChild);

                        TreeViewItem tviAbort = new TreeViewItem();
                        string strAbortSetting = "";
                        // Attributes is a bitmask. Each retaining flag is tested on its own, so
                        // with only adXactCommitRetaining set the nodes read "Retaining Abort :
                        // False" and "Retaining Commit : True". The same string variable is reused
                        // for the commit result.
                        if ((connectionObj.Attributes & (int)XactAttributeEnum.adXactAbortRetaining) == 0)
                        {
                            strAbortSetting = "False";
                        }
                        else
                        {
                            strAbortSetting = "True";
                        }
                        tviAbort.Header = "Retaining Abort : " + strAbortSetting;
                        tviChild.Items.Add(tviAbort);

                        TreeViewItem tviCommit = new TreeViewItem();
                        if ((connectionObj.Attributes & (int)XactAttributeEnum.adXactCommitRetaining) == 0)
                        {
                            strAbortSetting = "False";
                        }
                        else
                        {
                            strAbortSetting = "True";
                        }
                        tviCommit.Header = "Retaining Commit : " + strAbortSetting;
                        tviChild.Items.Add(tviCommit);
                        break;
                    case 2:     // Connection String
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.ConnectionString;
                        tviChild.FontWeight = FontWeights.Bold;
                        tvi.Items.Add(tviChild);
                        break;
                    case 3:     // DBMS NAme
                        // Provider-specific values come from the Properties collection by name and
                        // are shown as returned by Value, whatever their type.
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.Properties["DBMS Name"].Value;
                        tvi.Items.Add(tviChild);
                        break;
                    case 4:     // DBMS Version
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.Properties["DBMS Version"].Value;
                        tvi.Items.Add(tviChild);
                        break;
                    case 5:     // Default Database
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.DefaultDatabase;
                        tvi.Items.Add(tviChild);
                        break;
                    case 6:     // Isolation Level
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.IsolationLevel.ToString();
                        tviChild.FontWeight = FontWeights.Bold;
                        tvi.Items.Add(tviChild);
                        break;
                    case 7:     // Mode
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.Mode.ToString();
                        tviChild.FontWeight = FontWeights.Bold;
                        tvi.Items.Add(tviChild);
                        break;
                    case 8:     // OLE DB Version
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.Properties["OLE DB Version"].Value;
                        tvi.Items.Add(tviChild);
                        break;
                    case 9:     // Provider
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.Provider;
                        tviChild.FontWeight = FontWeights.Bold;
                        tvi.Items.Add(tviChild);
                        break;
                    case 10:     // Provider Name
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.Properties["Provider Name"].Value;
                        tvi.Items.Add(tviChild);
                        break;
                    case 11:    // Provider Friedly Name
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.Properties["Provider Friendly Name"].Value;
                        tvi.Items.Add(tviChild);
                        break;
                    case 12:    // Provider Version
                        tviChild.Header = AdvancedConnectionValues[i] + " : " + connectionObj.Properties["Provider Version"].Value;
                        tvi.Items.Add(tviChild);
                        break;
                    case 13:    // Server
                        tviChild.Header = AdvancedConnectionValues[i] + " : DBServerADO";
                        tviChild.FontWeight = FontWeights.Bold;
                        tvi.Items.Add(tviChild);
                        break;
                    case 14:    // Supports
                        tviChild.Header = AdvancedConnectionValues[i];
                        tvi.Items.Add(tviChild);

                        TreeViewItem tviTransactions = new TreeViewItem();
                        // The value of the Transaction DDL property is shown as returned, under
                        // the label Transactions.
                        tviTransactions.Header = "Transactions : " + connectionObj.Properties["Transaction DDL"].Value;
                        tviChild.Items.Add(tviTransactions);

                        TreeViewItem tviIsoLevels = new TreeViewItem();
                        tviIsoLevels.Header = "Isolation Levels";
                        tviChild.Items.Add(tviIsoLevels);

                        // The Isolation Levels property holds a bitmask of supported levels,
                        // converted to int and tested once per IsolationLevelEnum flag. With the
                        // read-committed and serializable bits set, the four children read True,
                        // False, False, True.
                        int iVal = Convert.ToInt32(connectionObj.Properties["Isolation Levels"].Value);

                        TreeViewItem tviReadCommit = new TreeViewItem();
                        // Each level is tested on its own; a provider may report any combination,
                        // including none, which gives four False entries.
                        if ((iVal & (int)IsolationLevelEnum.adXactReadCommitted) == 0)
                        {
                            tviReadCommit.Header = "Read Committed : False";
                        }
                        else
                        {
                            tviReadCommit.Header = "Read Committed : True";
                        }
                        tviIsoLevels.Items.Add(tviReadCommit);

                        TreeViewItem tviUncommit = new TreeViewItem();
                        if ((iVal & (int)IsolationLevelEnum.adXactReadUncommitted) == 0)
                        {
                            tviUncommit.Header = "Read Uncommitted : False";
                        }
                        else
                        {
                            tviUncommit.Header = "Read Uncommitted : True";
                        }
                        tviIsoLevels.Items.Add(tviUncommit);

                        TreeViewItem tviRepeat = new TreeViewItem();
                        if ((iVal & (int)IsolationLevelEnum.adXactRepeatableRead) == 0)
                        {
                            tviRepeat.Header = "Repeatable Read : False";
                        }
                        else
                        {
                            tviRepeat.Header = "Repeatable Read : True";
                        }
                        tviIsoLevels.Items.Add(tviRepeat);

                        TreeViewItem tviSerial = new TreeViewItem();
                        if ((iVal & (int)IsolationLevelEnum.adXactSerializable) == 0)
                        {
                            tviSerial.Header = "Serializable: False";
                        }
                        else
                        {
                            tviSerial.Header = "Serializable : True";
                        }
                        tviIsoLevels.Items.Add(tviSerial);
                        break;
                    case 15:    // Tables
                        tviChild.Header = AdvancedConnectionValues[i];
                        tvi.Items.Add(tviChild);
                        // Fills the Tables node by walking the provider's schema, with three
                        // schema queries per table, so its cost grows with the number of tables.
                        PopulateAdoConnectionTables(connectionObj, tviChild);
                        break;
                    case 16:    // Type
                        tviChild.Header = AdvancedConnectionValues[i] + " : ConnTypeDB";
                        tviChild.FontWeight = FontWeights.Bold;
                        tvi.Items.Add(tviChild);
                        break;
                }
            }
        }

        /// <summary>
        /// Walks the provider's table schema and keeps rows whose TABLE_TYPE is exactly "TABLE";
        /// any other table type is skipped. For each kept table it adds a Columns node from a
        /// column-schema query, two date rows, and an Indexes node from an index-schema query, both
        /// restricted to that table's name.
        /// </summary>
        private void PopulateAdoConnectionTables(_Connection connectionObj, TreeViewItem tviChild)
        {
            // Missing.Value for restrictions and schema ID asks for every table the provider
            // lists.
            _Recordset rstTableSchema = connectionObj.OpenSchema(SchemaEnum.adSchemaTables, Missing.Value, Missing.Value);
            while (!rstTableSchema.EOF)
            {
                // The comparison is case-sensitive and exact, so a differently spelled type value
                // is not matched.
                if ((rstTableSchema.Fields["TABLE_TYPE"].Value).ToString().Equals("TABLE"))
                {
                    TreeViewItem tviTable = new TreeViewItem();
                    tviTable.Header = (rstTableSchema.Fields["TABLE_NAME"].Value).ToString();
                    tviChild.Items.Add(tviTable);

                    TreeViewItem tviColumns = new TreeViewItem();
                    tviColumns.Header = "Columns";
                    tviTable.Items.Add(tviColumns);

                    //Get column details
                    object[] param = { null, null, tviTable.Header };
                    // Restrictions follow the OLE DB column-schema order, catalog, schema, table;
                    // nulls leave the first two open and the table name goes third, taken from the
                    // node header just set.
                    _Recordset rstColumnSchema = connectionObj.OpenSchema(SchemaEnum.adSchemaColumns, param, Missing.Value);
                    while (!rstColumnSchema.EOF)
                    {
                        TreeViewItem tviColumn = new TreeViewItem();
                        tviColumn.Header = (rstColumnSchema.Fields["COLUMN_NAME"].Value).ToString();
                        tviColumns.Items.Add(tviColumn);

                        TreeViewItem tviSize = new TreeViewItem();
                        // A database null arrives as DBNull, whose ToString is empty, so a column
                        // without a character length shows "Defined Size : " with nothing after
                        // it.
                        tviSize.Header = "Defined Size : " + (rstColumnSchema.Fields["CHARACTER_MAXIMUM_LENGTH"].Value).ToString();
                        tviColumn.Items.Add(tviSize);

                        TreeViewItem tviDesc = new TreeViewItem();
                        tviDesc.Header = "Description : " + (rstColumnSchema.Fields["DESCRIPTION"].Value).ToString();
                        tviColumn.Items.Add(tviDesc);

                        TreeViewItem tviDefault = new TreeViewItem();
                        tviDefault.Header = "Has Default : " + (rstColumnSchema.Fields["COLUMN_HASDEFAULT"].Value).ToString();
                        tviColumn.Items.Add(tviDefault);

                        TreeViewItem tviNull = new TreeViewItem();
                        tviNull.Header = "Nullable : " + (rstColumnSchema.Fields["IS_NULLABLE"].Value).ToString();
                        tviColumn.Items.Add(tviNull);

                        TreeViewItem tviOrdinalPos = new TreeViewItem();
                        tviOrdinalPos.Header = "Ordinal Position : " + (rstColumnSchema.Fields["ORDINAL_POSITION"].Value).ToString();
                        tviColumn.Items.Add(tviOrdinalPos);

                        TreeViewItem tviType = new TreeViewItem();
                        tviType.Header = "Type : " + (rstColumnSchema.Fields["DATA_TYPE"].Value).ToString();
                        tviColumn.Items.Add(tviType);

                        rstColumnSchema.MoveNext();
                    }

                    TreeViewItem tviDateCreated = new TreeViewItem();
                    // The null-conditional turns a null Value into an empty suffix instead of an
                    // exception.
                    tviDateCreated.Header = "Date Created : " + (rstTableSchema.Fields[DataTypeEnum.adDate].Value)?.ToString();
                    tviTable.Items.Add(tviDateCreated);

                    TreeViewItem tviDateModify = new TreeViewItem();
                    tviDateModify.Header = "Date Modified : " + (rstTableSchema.Fields[DataTypeEnum.adBSTR].Value)?.ToString();
                    tviTable.Items.Add(tviDateModify);

                    // This index schema is restricted to the current table.
                    object[] indexParam = { null, null, null, null, tviTable.Header };
                    // The index-schema rowset returns one row per indexed column, so an index over
                    // several columns appears once for each of them, each with its own column name
                    // child.
                    _Recordset rstIndexSchema = connectionObj.OpenSchema(SchemaEnum.adSchemaIndexes, indexParam, Missing.Value);
                    TreeViewItem tviIndexes = new TreeViewItem();
                    tviIndexes.Header = "Indexes";
                    tviTable.Items.Add(tviIndexes);
                    // An empty rowset leaves the Indexes node without children; it is added before
                    // the loop either way.
                    while (!rstIndexSchema.EOF)
                    {
                        TreeViewItem tviIndex = new TreeViewItem();
                        tviIndex.Header = (rstIndexSchema.Fields["INDEX_NAME"].Value).ToString();
                        tviIndexes.Items.Add(tviIndex);

                        TreeViewItem collation = new TreeViewItem();
                        collation.Header = "Collation : " + (rstIndexSchema.Fields["COLLATION"].Value).ToString();
                        tviIndex.Items.Add(collation);

                        TreeViewItem tviColumnName = new TreeViewItem();
                        tviColumnName.Header = (rstIndexSchema.Fields["COLUMN_NAME"].Value).ToString();
                        tviIndex.Items.Add(tviColumnName);

                        TreeViewItem tviNulls = new TreeViewItem();
                        tviNulls.Header = "Nulls : " + (rstIndexSchema.Fields["NULLS"].Value).ToString();
                        tviIndex.Items.Add(tviNulls);

                        TreeViewItem tviPrimaryKey = new TreeViewItem();
                        tviPrimaryKey.Header = "Primary Key : " + (rstIndexSchema.Fields["PRIMARY_KEY"].Value).ToString();
                        tviIndex.Items.Add(tviPrimaryKey);

                        TreeViewItem tviUnique = new TreeViewItem();
                        tviUnique.Header = "Unique : " + (rstIndexSchema.Fields["UNIQUE"].Value).ToString();
                        tviIndex.Items.Add(tviUnique);

                        rstIndexSchema.MoveNext();
                    }
                }
                rstTableSchema.MoveNext();
            }
        }

        /// <summary>
        /// Draws the DDM recordset tab from the navigator. It returns early unless a recordset was
        /// opened on the last connect. Fields come from the navigator by index; many advanced rows,
        /// such as the visibility and preserve settings and Find, Filter, Index and Move Previous
        /// under Supports, are fixed text, while Add New, Delete, Seek and Update are read from
        /// GetRecordSetInfo.
        /// </summary>
        private void PopulateDdmRecordsetTreeView(bool bAdvancedView)
        {
            // The flag, not the navigator, is checked, because a connected navigator with an empty
            // Source has no recordset to describe.
            if (m_IsDdmRecordsetOpen == false)
            {
                return;
            }

            // The root is not bold in simple view, so children's explicit Normal or Bold settings
            // decide their weight only in advanced view.
            TreeViewItem tviRoot = new TreeViewItem();
            tviRoot.Header = "Recordset";
            m_RecordsetNodes.Add(tviRoot);
            tviRoot.IsExpanded = true;

            // In advanced view the bold root is inherited by any child that sets no weight, which
            // is why most children here set Normal explicitly and Precision and Numeric Scale show
            // bold.
            if (bAdvancedView == true)
            {
                tviRoot.FontWeight = FontWeights.Bold;
                TreeViewItem tviInserts = new TreeViewItem();
                tviInserts.Header = "Change Inserted Rows : True";
                tviInserts.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviInserts);
            }

            // A count of zero or less adds no Fields node; the other recordset rows are still
            // drawn.
            int iFieldCount = m_DbNavigation.GetFieldCount();
            if (iFieldCount > 0)
            {
                TreeViewItem tviFields = new TreeViewItem();
                tviFields.Header = "Fields";
                // In advanced view the Fields node sets no weight and so inherits the root's bold.
                if (bAdvancedView == false)
                {
                    tviFields.FontWeight = FontWeights.Normal;
                }
                tviRoot.Items.Add(tviFields);

                // Field indexes run from 0 to count minus 1 and are passed to each navigator call
                // for that field.
                for (int i = 0; i < iFieldCount; i++)
                {
                    TreeViewItem tviField = new TreeViewItem();
                    tviField.Header = m_DbNavigation.GetFieldName(i);
                    tviFields.IsExpanded = true;
                    tviFields.Items.Add(tviField);

                    if (bAdvancedView == true)
                    {
                        TreeViewItem tviAlias = new TreeViewItem();
                        tviAlias.Header = "Alias : " + m_DbNavigation.GetFieldInfo(i, DbFieldProperty.DB_FldPROPALIAS);
                        tviAlias.FontWeight = FontWeights.Normal;
                        tviField.Items.Add(tviAlias);

                        // CCSID is asked for only when the navigator reports the field has one, so
                        // fields without it simply lack that row.
                        if (m_DbNavigation.FieldHasCCSID(i))
                        {
                            TreeViewItem tviCCSID = new TreeViewItem();
                            tviCCSID.Header = "CCSID : " + m_DbNavigation.GetFieldInfo(i, DbFieldProperty.DB_FldPROPCCSID);
                            tviCCSID.FontWeight = FontWeights.Normal;
                            tviField.Items.Add(tviCCSID);
                        }

                        TreeViewItem tviHeading = new TreeViewItem();
                        tviHeading.Header = "Column Heading : " + m_DbNavigation.GetFieldInfo(i, DbFieldProperty.DB_FldPROPCOLUMNHEADING);
                        tviHeading.FontWeight = FontWeights.Normal;
                        tviField.Items.Add(tviHeading);

                        TreeViewItem tviDDSName = new TreeViewItem();
                        tviDDSName.Header = "DDS Name : " + m_DbNavigation.GetFieldInfo(i, DbFieldProperty.DB_FldPROPBASENAME);
                        tviDDSName.FontWeight = FontWeights.Normal;
                        tviField.Items.Add(tviDDSName);
                    }

                    // Defined Size is bold in advanced view, matching the rows also shown in
                    // simple view, and normal in simple view.
                    TreeViewItem tviDefinedSize = new TreeViewItem();
                    if (bAdvancedView)
                    {
                        tviDefinedSize.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        tviDefinedSize.FontWeight = FontWeights.Normal;
                    }
                    tviDefinedSize.Header = "Defined Size : " + m_DbNavigation.GetFieldDefinedSize(i);
                    tviField.Items.Add(tviDefinedSize);

                    if (bAdvancedView)
                    {
                        TreeViewItem tviKey = new TreeViewItem();
                        tviKey.Header = "Key Column : " + m_DbNavigation.IsKeyField(i);
                        tviKey.FontWeight = FontWeights.Normal;
                        tviField.Items.Add(tviKey);
                    }

                    TreeViewItem tviType = new TreeViewItem();
                    tviType.Header = "Type : " + m_DbNavigation.GetFieldType(i);
                    if (bAdvancedView)
                    {
                        tviType.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        tviType.FontWeight = FontWeights.Normal;
                    }
                    tviField.Items.Add(tviType);

                    // Precision and Numeric Scale appear in both views, but only for fields the
                    // navigator says have them.
                    if (m_DbNavigation.FieldHasPrecision(i))
                    {
                        TreeViewItem tviPrecision = new TreeViewItem();
                        tviPrecision.Header = "Precision : " + m_DbNavigation.GetFieldPrecision(i);
                        tviField.Items.Add(tviPrecision);
                    }

                    if (m_DbNavigation.FieldHasNumericScale(i))
                    {
                        TreeViewItem tviScale = new TreeViewItem();
                        tviScale.Header = "Numeric Scale : " + m_DbNavigation.GetFieldNumericScale(i);
                        tviField.Items.Add(tviScale);
                    }

                    if (bAdvancedView == true)
                    {
                        TreeViewItem tviRefField = new TreeViewItem();
                        tviRefField.Header = "Referenced Field : " + m_DbNavigation.GetFieldInfo(i, DbFieldProperty.DB_FldPROPREFERENCE);
                        tviRefField.FontWeight = FontWeights.Normal;
                        tviField.Items.Add(tviRefField);

                        TreeViewItem tviText = new TreeViewItem();
                        tviText.Header = "Text : " + m_DbNavigation.GetFieldInfo(i, DbFieldProperty.DB_FldPROPTEXT);
                        tviText.FontWeight = FontWeights.Normal;
                        tviField.Items.Add(tviText);
                    }
                }
            }

            if (bAdvancedView == true)
            {
                TreeViewItem tviImmobileRows = new TreeViewItem();
                // These two rows are read from the navigator; the visibility and preserve rows
                // that follow are fixed text.
                tviImmobileRows.Header = "Immobile Rows : " + m_DbNavigation.GetRecordSetInfo(DbRecordSetProperty.DB_RecPROPIMMOBILEROWS);
                tviImmobileRows.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviImmobileRows);

                TreeViewItem tviKeyCols = new TreeViewItem();
                tviKeyCols.Header = "Key Columns : " + m_DbNavigation.GetRecordSetInfo(DbRecordSetProperty.DB_RecPROPKEYCOLS);
                tviKeyCols.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviKeyCols);

                TreeViewItem tviChangeVisble = new TreeViewItem();
                tviChangeVisble.Header = "Own Changes Visible : True";
                tviChangeVisble.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviChangeVisble);

                TreeViewItem tviInsertVisble = new TreeViewItem();
                tviInsertVisble.Header = "Own Inserts Visible : True";
                tviInsertVisble.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviInsertVisble);

                TreeViewItem tviOthersChangeVisble = new TreeViewItem();
                tviOthersChangeVisble.Header = "Others' Changes Visible : True";
                tviOthersChangeVisble.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviOthersChangeVisble);

                TreeViewItem tviOtherInsertVisble = new TreeViewItem();
                tviOtherInsertVisble.Header = "Others' Inserts Visible : True";
                tviOtherInsertVisble.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviOtherInsertVisble);

                TreeViewItem tviPreserveAbort = new TreeViewItem();
                tviPreserveAbort.Header = "Preserve on Abort : True";
                tviPreserveAbort.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviPreserveAbort);

                TreeViewItem tviPreserveCommit = new TreeViewItem();
                tviPreserveCommit.Header = "Preserve on Commit : True";
                tviPreserveCommit.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviPreserveCommit);

                TreeViewItem tviQuickRestart = new TreeViewItem();
                tviQuickRestart.Header = "Quick Restart : True";
                tviQuickRestart.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviQuickRestart);

                TreeViewItem tviRemoveDeleted = new TreeViewItem();
                tviRemoveDeleted.Header = "Remove Deleted Rows : True";
                tviRemoveDeleted.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviRemoveDeleted);
            }
            // Shows the view model's Source, the string the recordset was opened with, not a value
            // read back from the navigator.
            TreeViewItem tviSource = new TreeViewItem();
            tviSource.Header = "Source : " + m_Source;
            tviRoot.Items.Add(tviSource);

            // Supports mixes navigator answers for Add New, Delete, Seek and Update with fixed
            // text for Find, Filter, Index and Move Previous.
            if (bAdvancedView == true)
            {
                TreeViewItem tviSupports = new TreeViewItem();
                tviSupports.Header = "Supports";
                tviSupports.FontWeight = FontWeights.Normal;
                tviRoot.Items.Add(tviSupports);

                TreeViewItem tviSupportAdd = new TreeViewItem();
                tviSupportAdd.Header = "Add New : " + m_DbNavigation.GetRecordSetInfo(DbRecordSetProperty.DB_RecPROPADDNEW);
                tviSupports.Items.Add(tviSupportAdd);

                TreeViewItem tviSupportDelete = new TreeViewItem();
                tviSupportDelete.Header = "Delete : " + m_DbNavigation.GetRecordSetInfo(DbRecordSetProperty.DB_RecPROPDELETE);
                tviSupports.Items.Add(tviSupportDelete);

                TreeViewItem tviSupportFind = new TreeViewItem();
                tviSupportFind.Header = "Find : False";
                tviSupports.Items.Add(tviSupportFind);

                TreeViewItem tviSupportFilter = new TreeViewItem();
                tviSupportFilter.Header = "Filter : False";
                tviSupports.Items.Add(tviSupportFilter);

                TreeViewItem tviSupportIndex = new TreeViewItem();
                tviSupportIndex.Header = "Index : False";
                tviSupports.Items.Add(tviSupportIndex);

                TreeViewItem tviSupportMovePrev = new TreeViewItem();
                tviSupportMovePrev.Header = "Move Previous : True";
                tviSupports.Items.Add(tviSupportMovePrev);

                TreeViewItem tviSupportSeek = new TreeViewItem();
                tviSupportSeek.Header = "Seek : " + m_DbNavigation.GetRecordSetInfo(DbRecordSetProperty.DB_RecPROPSEEK);
                tviSupports.Items.Add(tviSupportSeek);

                TreeViewItem tviSupportUpdate = new TreeViewItem();
                tviSupportUpdate.Header = "Update : " + m_DbNavigation.GetRecordSetInfo(DbRecordSetProperty.DB_RecPROPUPDATE);
                tviSupports.Items.Add(tviSupportUpdate);
            }
        }

        /// <summary>
        /// Draws the ADO recordset tab when a recordset was opened, adding a root and handing it to
        /// the simple or advanced filler; with no recordset the tab stays empty.
        /// </summary>
        private void PopulateAdoRecordsetTreeView(bool bAdvancedView)
        {
            if (m_RecordsetObj == null)
            {
                return;
            }

            TreeViewItem tviRoot = new TreeViewItem();
            tviRoot.Header = "Recordset";
            m_RecordsetNodes.Add(tviRoot);
            // The root is not expanded here; the simple filler expands it in every case and the
            // advanced one only when it reaches Fields.
            if (bAdvancedView == true)
            {
                PopulateAdoRecordsetAdvanced(m_RecordsetObj, tviRoot);
            }
            else
            {
                PopulateAdoRecordsetSimple(m_RecordsetObj, tviRoot);
            }
        }

        /// <summary>
        /// Adds one child per label in SimpleRecordsetValues. Cursor location, cursor type, lock
        /// type, filter, index and source are read back from the open recordset, so a value the
        /// provider adjusted when opening is shown rather than the requested one; Command Type
        /// shows the requested value mapped through GetADODBCommandType.
        /// </summary>
        private void PopulateAdoRecordsetSimple(_Recordset recordsetObj, TreeViewItem tvi)
        {
            for (int i = 0; i < SimpleRecordsetValues.Length; i++)
            {
                TreeViewItem tviChild = new TreeViewItem();

                switch (i)
                {
                    case 0:     // Command Type
                        // The command type is recomputed from the view model's setting, because it
                        // was passed only as an Open option.
                        tviChild.Header = SimpleRecordsetValues[i] + " : " + GetADODBCommandType(this.m_CommandType).ToString();
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 1:     // Cursor Location
                        // Reads the field rather than the parameter; both are the same object,
                        // since the only caller passes m_RecordsetObj.
                        tviChild.Header = SimpleRecordsetValues[i] + " : " + m_RecordsetObj.CursorLocation.ToString();
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 2:     // Cursor Type
                        tviChild.Header = SimpleRecordsetValues[i] + " : " + m_RecordsetObj.CursorType.ToString();
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 3:     // Fields
                        tviChild.Header = SimpleRecordsetValues[i];
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);

                        // One node per field with its defined size and its ADO data type enum; a
                        // recordset with no fields leaves Fields without children.
                        for (int j = 0; j < recordsetObj.Fields.Count; j++)
                        {
                            TreeViewItem tviField = new TreeViewItem();
                            tviField.Header = recordsetObj.Fields[j].Name;
                            tviChild.Items.Add(tviField);

                            TreeViewItem tviDefinedSize = new TreeViewItem();
                            tviDefinedSize.Header = "Defined Size : " + recordsetObj.Fields[j].DefinedSize;
                            tviField.Items.Add(tviDefinedSize);

                            TreeViewItem tviType = new TreeViewItem();
                            tviType.Header = "Type : " + recordsetObj.Fields[j].Type;
                            tviField.Items.Add(tviType);
                        }
                        break;
                    case 4:     // Filter
                        tviChild.Header = SimpleRecordsetValues[i] + " : " + recordsetObj.Filter;
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 5:     // Index
                        tviChild.Header = SimpleRecordsetValues[i] + " : " + recordsetObj.Index;
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 6:     // Lock Type
                        tviChild.Header = SimpleRecordsetValues[i] + " : " + recordsetObj.LockType.ToString();
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                    case 7:     // Source
                        tviChild.Header = SimpleRecordsetValues[i] + " : " + recordsetObj.Source;
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds one child per label in AdvancedRecordsetValues under a bold root. Provider-specific
        /// rows read Properties by name inside try blocks, and when the lookup throws, the row is
        /// skipped because Add is never reached. Rows that set no weight inherit the root's bold,
        /// so the bold rows are Command Type, cursor and lock settings, Fields, Filter, Index and
        /// Source.
        /// </summary>
        private void PopulateAdoRecordsetAdvanced(_Recordset recordsetObj, TreeViewItem tvi)
        {
            // Setting the weight on the root is what makes every child without its own setting
            // show bold.
            tvi.FontWeight = FontWeights.Bold;

            // Case numbers here are positions in AdvancedRecordsetValues, which is why Fields sits
            // at 5 after Immobile Rows in the same order as the labels.
            for (int i = 0; i < AdvancedRecordsetValues.Length; i++)
            {
                TreeViewItem tviChild = new TreeViewItem();

                switch (i)
                {
                    case 0:     // Change Inserted ROws - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Change Inserted Rows"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 1:     // Command Type
                        tviChild.Header = AdvancedRecordsetValues[i] + " : " + GetADODBCommandType(this.m_CommandType).ToString();
                        tvi.Items.Add(tviChild);
                        break;
                    case 2:     // Cursor Location
                        tviChild.Header = AdvancedRecordsetValues[i] + " : " + m_RecordsetObj.CursorLocation.ToString();
                        tvi.Items.Add(tviChild);
                        break;
                    case 3:     // Cursor Type
                        tviChild.Header = AdvancedRecordsetValues[i] + " : " + m_RecordsetObj.CursorType.ToString();
                        tvi.Items.Add(tviChild);
                        break;
                    case 4:     // Immobile Rows - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Immobile Rows"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 5:     // Fields
                        tviChild.Header = AdvancedRecordsetValues[i];
                        tvi.IsExpanded = true;
                        tvi.Items.Add(tviChild);

                        for (int j = 0; j < recordsetObj.Fields.Count; j++)
                        {
                            TreeViewItem tviField = new TreeViewItem();
                            tviField.Header = recordsetObj.Fields[j].Name;
                            tviChild.Items.Add(tviField);

                            TreeViewItem tviDefinedSize = new TreeViewItem();
                            tviDefinedSize.Header = "Defined Size : " + recordsetObj.Fields[j].DefinedSize;
                            tviField.Items.Add(tviDefinedSize);

                            TreeViewItem tviType = new TreeViewItem();
                            tviType.Header = "Type : " + recordsetObj.Fields[j].Type;
                            tviField.Items.Add(tviType);
                        }
                        break;
                    case 6:     // Filter
                        tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Filter;
                        tvi.Items.Add(tviChild);
                        break;
                    case 7:     // Index
                        tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Index;
                        tvi.Items.Add(tviChild);
                        break;
                    case 8:     // Lock Type
                        tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.LockType.ToString();
                        tvi.Items.Add(tviChild);
                        break;
                    case 9:     // Others' Changes Visible - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Others' Changes Visible"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 10:    // Others' Inserts Visible - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Others' Inserts Visible"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 11:    // Own Changes Visible - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Own Changes Visible"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 12:    // Own Inserts Visible - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Own Inserts Visible"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 13:    // Preserve on Abort - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Preserve on Abort"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 14:    // Preserve on Commit - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Preserve on Commit"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 15:    // Quick Restart - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Quick Restart"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 16:    // Remove Deleted Rows - not always avaialable
                        try
                        {
                            tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Properties["Remove Deleted Rows"].Value;
                            tviChild.FontWeight = FontWeights.Normal;
                            tvi.Items.Add(tviChild);
                        }
                        catch (Exception)
                        {
                        }
                        break;  // Ignore error if not available
                    case 17:    // Source
                        tviChild.Header = AdvancedRecordsetValues[i] + " : " + recordsetObj.Source;
                        tvi.Items.Add(tviChild);
                        break;
                    case 18:    // Supports
                        tviChild.Header = AdvancedRecordsetValues[i];
                        tviChild.FontWeight = FontWeights.Normal;
                        tvi.Items.Add(tviChild);

                        // Add New, Delete, Index, Move Previous, Seek and Update come from
                        // Supports on the open recordset; each appends the returned boolean as
                        // True or False.
                        TreeViewItem tviSupportAdd = new TreeViewItem();
                        tviSupportAdd.Header = "Add New : " + recordsetObj.Supports(CursorOptionEnum.adAddNew);
                        tviChild.Items.Add(tviSupportAdd);

                        TreeViewItem tviSupportDelete = new TreeViewItem();
                        tviSupportDelete.Header = "Delete : " + recordsetObj.Supports(CursorOptionEnum.adDelete);
                        tviChild.Items.Add(tviSupportDelete);

                        TreeViewItem tviSupportFind = new TreeViewItem();
                        // Find and Filter are fixed text here, unlike the DDM view where they read
                        // False.
                        tviSupportFind.Header = "Find : True";
                        tviChild.Items.Add(tviSupportFind);

                        TreeViewItem tviSupportFilter = new TreeViewItem();
                        tviSupportFilter.Header = "Filter : True";
                        tviChild.Items.Add(tviSupportFilter);

                        TreeViewItem tviSupportIndex = new TreeViewItem();
                        tviSupportIndex.Header = "Index : " + recordsetObj.Supports(CursorOptionEnum.adIndex);
                        tviChild.Items.Add(tviSupportIndex);

                        TreeViewItem tviSupportMovePrev = new TreeViewItem();
                        tviSupportMovePrev.Header = "Move Previous : " + recordsetObj.Supports(CursorOptionEnum.adMovePrevious);
                        tviChild.Items.Add(tviSupportMovePrev);

                        TreeViewItem tviSupportSeek = new TreeViewItem();
                        tviSupportSeek.Header = "Seek : " + recordsetObj.Supports(CursorOptionEnum.adSeek);
                        tviChild.Items.Add(tviSupportSeek);

                        TreeViewItem tviSupportUpdate = new TreeViewItem();
                        tviSupportUpdate.Header = "Update : " + recordsetObj.Supports(CursorOptionEnum.adUpdate);
                        tviChild.Items.Add(tviSupportUpdate);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds two tab-separated lines from the current property values, whether or not a
        /// connection is open. The first is DBConnect for a fixed connection name with the server
        /// type's enum name and ConnectionString; the second is DBOpen for a fixed recordset name
        /// on that connection with Source and the enum names of the four options. For example,
        /// DBServerDDM and a string X give a first line of two tabs, then "DBConnect MyConnection",
        /// a tab, "DBServerDDM", a tab and X.
        /// </summary>
        public void CopyToClipboard()
        {
            StringBuilder sb = new StringBuilder("");

            // Format Connection String
            string serverType = Enum.GetName(typeof(DBServerType), ServerType);

            // Each line starts with two tabs.
            sb.Append("\t");
            sb.Append("\t");
            sb.Append("DBConnect ");
            sb.Append("MyConnection");
            sb.Append("\t" + serverType);
            sb.Append("\t" + ConnectionString);
            // CRLF separates the two lines; the DBOpen line has no line break after it.
            sb.Append("\r\n");

            // Format RecordSet
            string cursorLocation = Enum.GetName(typeof(DBCursorLocation), CursorLocation);
            // Enum.GetName gives the member name; a value not defined in the enum yields null,
            // which is appended as nothing.
            string cursorType = Enum.GetName(typeof(DBCursorType), CursorType);
            string lockType = Enum.GetName(typeof(DBLockType), LockType);
            string cmdType = Enum.GetName(typeof(DBCommandType), CommandType);

            sb.Append("\t");
            sb.Append("\t");
            sb.Append("DBOpen ");
            sb.Append("MyRecordset");
            sb.Append("\tMyConnection");
            // Source is copied as typed, so an empty Source leaves an empty tab-delimited field.
            sb.Append("\t" + Source);
            sb.Append("\t" + cursorLocation);
            sb.Append("\t" + cursorType);
            sb.Append("\t" + lockType);
            sb.Append("\t" + cmdType);

            // Copy to 	the clipboard
            m_Clipboard.SetText(sb.ToString());
        }
    }
}
