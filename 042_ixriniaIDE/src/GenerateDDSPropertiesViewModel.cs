/*
 * Backs the form where a connection, source and object libraries and files, a record format and a
 * programming language are chosen for DDS generation, storing every value on the generator
 * screen's OA object. Changing the connection or a library starts a host query on the WPF
 * dispatcher that refills the matching pick list. Until a list arrives, its getter returns a
 * one-item placeholder list. A successful library or source-file query calls QueryHostObjects,
 * which starts the next list that is still missing; any failed query sets IsQueryError, which
 * stops that chain. Validate checks every name and rejects a library/file/record format triple
 * already used by another screen ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

using ixrinia.Communications;
using ixrinia.OpenAccess;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE {
    public class GenerateDDSPropertiesViewModel : ViewModelBase, IDataValidator {

        /// <summary>
        /// Timeout passed to every host object query, in milliseconds.
        /// </summary>
        private const int QueryAsyncTimeout = 5000;

        Connection              m_Connection;
        ObservableCollection<String>    m_Libraries;
        ObservableCollection<String>    m_SourceFiles;
        ObservableCollection<String>    m_ObjectFiles;
        Credentials                     m_InternalCommonCredentials;

        /// <summary>
        /// Placeholder shown in the pick lists while they load; the SourceFile and ObjectFile
        /// setters ignore it so it is never stored as a selection.
        /// </summary>
        private static String s_LoadingString = "    (Loading)";

        /// <summary>
        /// Built once on first read and then shared by every instance.
        /// </summary>
        private static List<String>     s_ProgrammingLanguages;

        /// <summary>
        /// The generator whose Screen holds the values this form edits.
        /// </summary>
        private GenerateDDSViewModel DdsGenerator { get; set; }

        /// <summary>
        /// Created on the first read of Errors; Validate clears it and refills it.
        /// </summary>
        private Dictionary<String, String> m_Errors;

        public GenerateDDSPropertiesViewModel( GenerateDDSViewModel ddsGenerator ) {
            this.DdsGenerator = ddsGenerator;

            // Connections comes from the repository's connection manager; this view model never
            // changes that list.
            var repository = ServiceProvider.Current.GetService<SidRepository>();
            this.Connections = repository.ConnectionManager.Connections;
        }


        public ixrinia.ApplicationContext.Screen Screen {
            get {
                return this.DdsGenerator.Screen;
            }
        }

        /// <summary>
        /// Set when a host query throws. Changing the connection or either library clears it, so
        /// another query can run.
        /// </summary>
        public Boolean IsQueryError { get; set; }

        /// <summary>
        /// Write-only; setting it to true starts loading whichever host lists are still missing.
        /// </summary>
        public Boolean IsLoaded {
            set {
                if (value) {
                    this.QueryHostObjects();
                }
            }
        }

        /// <summary>
        /// Each change is also copied into the screen ID through UpdateScreenID, because the record
        /// format is part of the screen's identity.
        /// </summary>
        public String RecordFormat {
            get {
                return this.Screen.OA.RecordFormat;
            }

            set {
                if (value != this.RecordFormat) {
                    this.Screen.OA.RecordFormat = value;
                    OnPropertyChanged( "RecordFormat" );
                    this.UpdateScreenID();
                }
            }
        }

        /// <summary>
        /// Used only when the current connection uses common credentials. If the cached value is
        /// Incomplete, it is rebuilt from the common user sign-on settings. In every other case it
        /// returns default(Credentials).
        /// </summary>
        private Credentials InternalCommonCredentials {
            get {
                if (this.Connection != null && this.Connection.UseCommonCredentials) {
                    if (this.m_InternalCommonCredentials.Incomplete) {
                        var configuration = ServiceProvider.Current.GetService<ICommonUserConfiguration>();
                        this.m_InternalCommonCredentials = new Credentials( configuration.SignonUsername, configuration.SignonPassword );

                    }
                    return this.m_InternalCommonCredentials;
                }
                return default( Credentials );
            }
        }

        #region Section: Connection

        /// <summary>
        /// With no explicit choice, the getter returns the first available connection without
        /// storing it, so m_Connection stays null. Assigning a different connection clears the
        /// error flag and reloads the library list.
        /// </summary>
        public Connection Connection {
            get {
                if (this.m_Connection == null && this.Connections.Count > 0) {
                    return this.Connections.First();
                }
                return m_Connection;
            }

            set {
                if (value != this.m_Connection) {
                    this.m_Connection = value;
                    OnPropertyChanged( "Connection" );
                    this.IsQueryError = false;
                    this.QueryLibraries();
                }
            }
        }

        public IReadOnlyList<Connection> Connections {
            get;
            private set;
        }
        #endregion Connection

        #region Section: Host Objects

        /// <summary>
        /// Stored trimmed and upper-cased, so " qgpl " becomes "QGPL". The comparison uses the raw
        /// value, before it is normalized. A change reloads the source-file list for the new
        /// library.
        /// </summary>
        public String SourceLibrary {
            get {
                return this.Screen.OA.SourceLibrary;
            }

            set {
                if (value != this.SourceLibrary) {
                    this.Screen.OA.SourceLibrary = value.Trim().ToUpper();
                    OnPropertyChanged( "SourceLibrary" );
                    this.IsQueryError = false;
                    this.QuerySourceFiles();
                }
            }
        }

        /// <summary>
        /// Normalized the same way as SourceLibrary. It also updates the screen ID, then reloads
        /// the display-file list for the new library.
        /// </summary>
        public String ObjectLibrary {
            get {
                return this.Screen.OA.ObjectLibrary;
            }

            set {
                if (value != this.ObjectLibrary) {
                    this.Screen.OA.ObjectLibrary = value.Trim().ToUpper();
                    OnPropertyChanged( "ObjectLibrary" );
                    this.UpdateScreenID();
                    this.IsQueryError = false;
                    this.QueryObjectFiles();
                }
            }
        }

        /// <summary>
        /// While the library list is null, each read returns a new placeholder list holding only
        /// the loading text.
        /// </summary>
        public ObservableCollection<String> Libraries {
            get {
                if (m_Libraries != null) {
                    return m_Libraries;
                }

                // "(Loading)"
                var result = new ObservableCollection<String>();
                result.Add( s_LoadingString );
                return result;
            }
        }

        public String SourceFile {
            get {
                return this.Screen.OA.SourceFile;
            }

            set {
                // Nulls and the loading placeholder are ignored, so picking the placeholder in the
                // UI leaves the stored file unchanged.
                if (value != null && value != this.SourceFile  &&  value != s_LoadingString) {
                    this.Screen.OA.SourceFile = value.Trim().ToUpper();
                    OnPropertyChanged( "SourceFile" );
                }
            }
        }

        public String ObjectFile {
            get {
                return this.Screen.OA.ObjectFile;
            }

            set {
                // Same filtering as SourceFile. An accepted value also updates the screen ID.
                if (value != null && value != this.ObjectFile  &&  value != s_LoadingString) {
                    this.Screen.OA.ObjectFile = value.Trim().ToUpper();
                    OnPropertyChanged( "ObjectFile" );
                    this.UpdateScreenID();
                }
            }
        }

        public ObservableCollection<String> SourceFiles {
            get {
                if (m_SourceFiles != null) {
                    return m_SourceFiles;
                }

                var result = new ObservableCollection<String>();
                result.Add( s_LoadingString );
                return result;
            }
        }

        public ObservableCollection<String> ObjectFiles {
            get {
                if (m_ObjectFiles != null) {
                    return m_ObjectFiles;
                }

                var result = new ObservableCollection<String>();
                result.Add( s_LoadingString );
                return result;
            }
        }
        #endregion Host Objects

        #region Section: Programming Language

        public String ProgrammingLanguage {
            get {
                return this.Screen.OA.ProgrammingLanguage;
            }

            set {
                if (value != this.ProgrammingLanguage) {
                    this.Screen.OA.ProgrammingLanguage = value;
                    OnPropertyChanged( "ProgrammingLanguage" );
                }
            }
        }

        public List<string> ProgrammingLanguages {
            get {

                if (s_ProgrammingLanguages == null) {
                    s_ProgrammingLanguages = new List<string> { "RPG",
                                                                "RPG Free-form",
                                                                "COBOL" };
                }

                return s_ProgrammingLanguages;
            }
        }
        #endregion Programming Language

        /// <summary>
        /// Starts at most one query per call, for the first list still missing: libraries, then
        /// source files, then object files. The library and source-file queries call this again
        /// when they succeed, so the lists load one after another. It does nothing once a query has
        /// failed.
        /// </summary>
        private void QueryHostObjects() {

            if (this.IsQueryError) {
                return;
            }

            if (this.m_Libraries == null) {
                this.QueryLibraries();
                return;
            }

            if (this.m_SourceFiles == null) {
                this.QuerySourceFiles();
                return;
            }

            if (this.m_ObjectFiles == null) {
                this.QueryObjectFiles();
                return;
            }
        }

        private void QueryLibraries() {

            // Without a connection, no query is made and the placeholder list stays in place.
            if (this.Connection == null) {
                return;
            }

            // The work runs on the application dispatcher, so the list assignment and the change
            // notification happen on the UI thread.
            System.Windows.Application.Current.Dispatcher.InvokeAsync( async () => {
                try {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    // Asks QSYS for all user libraries (*ALLUSR, type *LIB); only their names are
                    // kept.
                    List<HostFileObject> queryResult = await HostFileObject.GetObjectsAsync( this.Connection, "QSYS", "*ALLUSR", "*LIB", null, QueryAsyncTimeout, cancellationTokenSource.Token, this.InternalCommonCredentials );

                    var result = from library in queryResult select library.Name;

                    this.m_Libraries = new ObservableCollection<string>( result );
                    OnPropertyChanged( "Libraries" );
                    this.QueryHostObjects();
                }
                catch (Exception) {
                    // Any failure leaves the list null, so the placeholder stays visible, and
                    // blocks further chained queries.
                    this.IsQueryError = true;
                }

                return;
            } );
        }

        private void QuerySourceFiles() {
            if (this.Connection == null || String.IsNullOrEmpty(this.SourceLibrary)) {
                return;
            }
            // The list is cleared and a change is announced first, so the UI shows the loading
            // placeholder while the query runs.
            m_SourceFiles = null;
            OnPropertyChanged( "SourceFiles" );
            System.Windows.Application.Current.Dispatcher.InvokeAsync( async () => {
                try {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    // Lists the files in the chosen source library whose attribute is PF-SRC.
                    List<HostFileObject> queryResult = await HostFileObject.GetObjectsAsync( this.Connection, this.SourceLibrary, "*ALL", "*FILE", "PF-SRC", QueryAsyncTimeout, cancellationTokenSource.Token, this.InternalCommonCredentials );
                    var result = from file in queryResult select file.Name;
                    this.m_SourceFiles = new ObservableCollection<string>( result );
                    OnPropertyChanged( "SourceFiles" );
                    this.QueryHostObjects();
                }
                catch (Exception) {
                    this.IsQueryError = true;
                }

                return;
            } );
        }

        private void QueryObjectFiles() {
            if (this.Connection == null || String.IsNullOrEmpty( this.ObjectLibrary )) {
                // Useless to continue...
                return;
            }

            // Let's invalidate first, so we can display loading message on UI if required
            this.m_ObjectFiles = null;
            OnPropertyChanged( "ObjectFiles" );
            System.Windows.Application.Current.Dispatcher.InvokeAsync( async () => {
                try {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    // Lists the files in the object library whose attribute is DSPF.
                    List<HostFileObject> queryResult = await HostFileObject.GetObjectsAsync( this.Connection, this.ObjectLibrary /* LIB */, "*ALL", "*FILE", "DSPF", QueryAsyncTimeout, cancellationTokenSource.Token, this.InternalCommonCredentials );

                    var result = from file in queryResult select file.Name;

                    this.m_ObjectFiles = new ObservableCollection<string>( result );
                    OnPropertyChanged( "ObjectFiles" );
                }
                catch (Exception) {
                    this.IsQueryError = true;
                }

                return;
            } );
        }

        /// <summary>
        /// Marks the screen as generated and copies the object library, display file and record
        /// format into its screen ID. Validate's duplicate check compares these same three values.
        /// </summary>
        private void UpdateScreenID() {
            this.Screen.OA.IsGenerated = true;
            this.Screen.ScreenID.IsGeneratedForm = true;
            this.Screen.ScreenID.HostLibrary = this.ObjectLibrary;
            this.Screen.ScreenID.DisplayFile = this.ObjectFile;
            this.Screen.ScreenID.RecordFormat = this.RecordFormat;
        }

        #region IDataValidator

        public event EventHandler<ValidationArgs> ValidationOccurred;

        public IDictionary<String, String> Errors {
            get {
                if (this.m_Errors == null) {
                    this.m_Errors = new Dictionary<string, string>();
                }

                return this.m_Errors;
            }
        }

        /// <summary>
        /// Each name is checked with DdsUtilities.ValidateDdsName, and its message is stored under
        /// the property name. If the object library, file and record format are all set, every
        /// other repository screen ID with the same triple is a conflict. For example, a screen
        /// already using MYLIB/MYDSPF/FMT1 puts one duplicate message on all three fields,
        /// replacing any name errors there. The check stops at the first conflict. Subscribers are
        /// notified either way, and the result is true only when no errors remain.
        /// </summary>
        public Boolean Validate() {
            String errorMessage = null;

            this.Errors.Clear();

            if (this.Connection == null) {
                this.Errors["Connection"] = "No connection has been specified.";
            }

            if (!DdsUtilities.ValidateDdsName( this.SourceLibrary, out errorMessage )) {
                this.Errors["SourceLibrary"] = errorMessage;
            }

            if (!DdsUtilities.ValidateDdsName( this.SourceFile, out errorMessage )) {
                this.Errors["SourceFile"] = errorMessage;
            }

            if (!DdsUtilities.ValidateDdsName( this.ObjectLibrary, out errorMessage )) {
                this.Errors["ObjectLibrary"] = errorMessage;
            }

            if (!DdsUtilities.ValidateDdsName( this.ObjectFile, out errorMessage )) {
                this.Errors["ObjectFile"] = errorMessage;
            }

            if (!DdsUtilities.ValidateDdsName( this.RecordFormat, out errorMessage )) {
                this.Errors["RecordFormat"] = errorMessage;
            }

            if (!String.IsNullOrEmpty( this.ObjectLibrary ) && !String.IsNullOrEmpty( this.ObjectFile ) && !String.IsNullOrEmpty( this.RecordFormat )) {
                var repository = ServiceProvider.Current.GetService<SidRepository>();
                foreach (ScreenID sid in repository.ScreenIDs) {
                    // The screen being edited is skipped, so it never conflicts with itself.
                    if (sid == this.Screen.ScreenID) {
                        continue;
                    }

                    if (sid.HostLibrary != this.ObjectLibrary ||
                        sid.DisplayFile != this.ObjectFile ||
                        sid.RecordFormat != this.RecordFormat) {
                        continue;
                    }

                    errorMessage = "Duplicate library/file/record format.\n" + "Conflicts with: " + sid.Name;
                    this.Errors["ObjectLibrary"] = errorMessage;
                    this.Errors["ObjectFile"] = errorMessage;
                    this.Errors["RecordFormat"] = errorMessage;
                    break;
                }
            }

            if (this.ValidationOccurred != null) {
                this.ValidationOccurred( this, new ValidationArgs( this.Errors ) );
            }

            return this.Errors.Count == 0;
        }
        #endregion IDataValidator
    }
}
