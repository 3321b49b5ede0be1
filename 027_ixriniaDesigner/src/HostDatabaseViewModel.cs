/*
 * Backs a cascading picker of host connection, library, file and record fields. Each choice resets
 * the levels below it and, while the view is visible, starts background queries that fill the next
 * lists. Three AsyncOperation instances run the library, file and field queries. Their success and
 * failure handlers store the result, or an empty list plus the exception, then raise busy-state
 * notifications and re-run validation. The list getters also start a query lazily when visible and
 * nothing is loaded or pending. Subclasses hear of each new connection, library and file through
 * abstract hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ixrinia.Communications;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.Tasks;
using ixrinia.OpenAccess;
using Resources = ixrinia.Resources;

namespace ixrinia.Designer
{
    public abstract class HostDatabaseViewModel : ViewModelBase, IDataValidator
    {
        /// <summary>
        /// Sixty seconds in milliseconds, passed to each host query as its millisecondsDelay.
        /// </summary>
        private const int QueryAsyncTimeout = 60 * 1000;

        /// <summary>
        /// InternalHostFields swaps the field list's source collection through this dispatcher's
        /// Invoke.
        /// </summary>
        private readonly IDispatcher m_Dispatcher;
        /// <summary>
        /// One read-only wrapper is handed out for the whole life of the view model. Queries
        /// replace its SourceCollection rather than the wrapper, so anything holding HostFields
        /// keeps the same object.
        /// </summary>
        private readonly RedirectedReadonlyObservableCollection<RecordFormatFieldViewModel> m_HostFields = new RedirectedReadonlyObservableCollection<RecordFormatFieldViewModel>();
        /// <summary>
        /// For both lists, null means not loaded or reset. An empty collection means a query failed
        /// or found nothing, and the getters don't requery in that case.
        /// </summary>
        private ObservableCollection<HostFileObject> m_HostLibraries;
        private ObservableCollection<HostFileObject> m_HostFiles;
        private readonly ICommonUserConfiguration m_CommonUserCredentials;
        private readonly SidRepository m_Repository;
        private readonly AsyncOperation<ObservableCollection<HostFileObject>> m_AsyncHostLibrariesOperation;
        private readonly AsyncOperation<ObservableCollection<HostFileObject>> m_AsyncHostFilesOperation;
        private readonly AsyncOperation<ObservableCollection<RecordFormatFieldViewModel>> m_AsyncHostFieldsOperation;
        private Exception m_QueryHostLibrariesException;
        private Exception m_QueryHostFilesException;
        private Exception m_QueryHostFieldsException;
        private bool m_IsVisible;
        private Connection m_InternalConnection;
        private Credentials m_InternalCommonCredentials;

        protected Connection InternalConnection
        {
            get

            {
                return m_InternalConnection;
            }
            set
            {
                m_InternalConnection = value;
                // Common credentials are built from the user's common sign-on only while the
                // stored ones are incomplete and the new connection asks for common credentials;
                // once complete, later connections reuse them.
                if (m_InternalCommonCredentials.Incomplete && m_InternalConnection != null && m_InternalConnection.UseCommonCredentials)
                {

                    m_InternalCommonCredentials = new Credentials(
                        m_CommonUserCredentials.SignonUsername,
                        m_CommonUserCredentials.SignonPassword);

                }
            }
        }

        /// <summary>
        /// The library and file names are not cleared by a connection change. So after the reset,
        /// the file and field queries run for the same names on the new connection, as long as
        /// those names are still set.
        /// </summary>
        public Connection Connection
        {
            get { return InternalConnection; }
            set
            {
                // Reassigning the current connection does nothing, so no reset or requery happens.
                if (value == InternalConnection) return;
                InternalConnection = value;
                OnPropertyChanged("Connection");

                ResetHostLibraries();
                ResetHostFiles();
                ResetHostFields();

                if (InternalConnection != null) {
                    // The subclass hook runs even when hidden; only the queries wait for
                    // visibility.
                    HostConnectionUpdated(InternalConnection);
                    if (IsVisible)
                    {
                        QueryHostLibraries();
                        QueryHostFiles();
                        QueryHostFields();
                    }
                }
            }
        }

        /// <summary>
        /// Null when no SidRepository service was available at construction.
        /// </summary>
        public IReadOnlyList<Connection> Connections
        {
            get
            {
                return m_Repository == null
                    ? null
                    : m_Repository.ConnectionManager.Connections;
            }
        }

        protected string InternalHostLibrary { get; set; }

        public virtual string HostLibrary
        {
            get { return InternalHostLibrary; }
            set
            {
                // Setting a library resets files and fields even when the new name isn't in the
                // list.
                if (value == HostLibrary) return;
                InternalHostLibrary = value;
                OnPropertyChanged("HostLibrary");

                ResetHostFiles();
                ResetHostFields();

                // Reading HostLibraries here goes through its getter, which may itself start the
                // library query.
                if (string.IsNullOrWhiteSpace(value) || HostLibraries == null) return;

                // The match is exact and case-sensitive, so a typed name not in the loaded list
                // only stores the text and shows as an error in validation.
                if (IsVisible && HostLibraries.Any(hostLibrary => hostLibrary.Name == value)) {
                    HostLibraryUpdated(value);
                    QueryHostFiles();
                    QueryHostFields();
                }
            }
        }

        public bool HostLibrariesEnabled
        {
            get { return HostLibraries != null && HostLibraries.Count != 0; }
        }

        public bool HostLibrariesDependenciesAvailable
        {
            get { return Connection != null && Connections != null && Connections.Count > 0; }
        }

        public ObservableCollection<HostFileObject> HostLibraries
        {
            get
            {
                // Lazy load: when visible, a null list with no pending query starts one, and the
                // getter returns null until the success or failure handler sets the list.
                if (IsVisible && m_HostLibraries == null && !m_AsyncHostLibrariesOperation.IsPending)
                    QueryHostLibraries();

                return m_HostLibraries;
            }
            private set
            {
                if (value == m_HostLibraries) return;
                m_HostLibraries = value;
                OnPropertyChanged("HostLibraries");
                OnPropertyChanged("HostLibrariesEnabled");

                // Case-only mismatches are corrected to the host's spelling. If the user typed
                // qgpl and the list holds QGPL, HostLibrary becomes QGPL, and that setter in turn
                // resets and requeries files and fields.
                if (m_HostLibraries != null)
                {
                    foreach (HostFileObject hostLibrary in m_HostLibraries)
                    {
                        if (string.Compare(hostLibrary.Name, HostLibrary, StringComparison.OrdinalIgnoreCase) == 0 && HostLibrary != hostLibrary.Name)
                        {
                            HostLibrary = hostLibrary.Name;
                            break;
                        }
                    }
                }
            }
        }

        protected string InternalHostFile { get; set; }

        public virtual string HostFile
        {
            get { return InternalHostFile; }
            set
            {
                // One level below HostLibrary: a new file name resets the fields, and a name found
                // exactly in the loaded files notifies the subclass and queries fields.
                if (value == HostFile) return;
                InternalHostFile = value;
                OnPropertyChanged("HostFile");
                ResetHostFields();

                if (string.IsNullOrWhiteSpace(value) || HostFiles == null) return;

                if (IsVisible && HostFiles.Any(hostFile => hostFile.Name == value)) {
                    HostFileUpdated(value);
                    QueryHostFields();
                }
            }
        }

        public bool HostFilesEnabled
        {
            get { return HostFiles != null && HostFiles.Count != 0; }
        }

        public bool HostFilesDependenciesAvailable
        {
            get
            {
                return HostLibrariesDependenciesAvailable &&
                       !string.IsNullOrWhiteSpace(HostLibrary);
            }
        }

        public ObservableCollection<HostFileObject> HostFiles
        {
            get
            {
                if (IsVisible && m_HostFiles == null && !m_AsyncHostFilesOperation.IsPending)
                    QueryHostFiles();

                return m_HostFiles;
            }
            private set
            {
                if (value == m_HostFiles) return;
                m_HostFiles = value;
                OnPropertyChanged("HostFiles");
                OnPropertyChanged("HostFilesEnabled");

                if (m_HostFiles != null)
                {
                    foreach (HostFileObject hostFile in m_HostFiles)
                    {
                        // Same case-only correction as for libraries, running the HostFile setter.
                        if (string.Compare(hostFile.Name, HostFile, StringComparison.OrdinalIgnoreCase) == 0 && HostFile != hostFile.Name)
                        {
                            HostFile = hostFile.Name;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when a connection, a library name and a file name are all present, which is
        /// what the field query needs.
        /// </summary>
        public bool HostFieldsDependenciesAvailable
        {
            get { return HostFilesDependenciesAvailable && !string.IsNullOrWhiteSpace(HostFile); }
        }

        public IReadOnlyList<RecordFormatFieldViewModel> HostFields
        {
            get
            {
                // The wrapper is returned even while its source is null; the null test on
                // InternalHostFields is what decides whether to start a query.
                if (IsVisible && InternalHostFields == null && !m_AsyncHostFieldsOperation.IsPending)
                    QueryHostFields();

                return m_HostFields;
            }
        }

        public IList<RecordFormatFieldViewModel> InternalHostFields
        {
            get { return m_HostFields.SourceCollection; }
            private set
            {
                if (value == m_HostFields.SourceCollection) return;
                // Assigning the same list does nothing; any other value, including null, is set
                // through the dispatcher.
                m_Dispatcher.Invoke(() => m_HostFields.SourceCollection = value);
            }
        }

        public Visibility ThrobberVisibility
        {
            get { return IsBusy ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsBusy
        {
            // True while any of the three queries is pending, which also drives ThrobberVisibility
            // and NoItemsMessage.
            get { return m_AsyncHostLibrariesOperation.IsPending || m_AsyncHostFilesOperation.IsPending || m_AsyncHostFieldsOperation.IsPending; }
        }

        public bool IsQueryError
        {
            get { return
                m_QueryHostLibrariesException != null ||
                m_QueryHostFilesException != null ||
                m_QueryHostFieldsException != null; }
        }

        protected Exception QueryHostLibrariesException
        {
            get { return m_QueryHostLibrariesException; }
            // Each exception setter re-runs validation so the error text is refreshed, then raises
            // IsQueryError. Assigning the same exception raises nothing.
            set
            {
                if (value == m_QueryHostLibrariesException) return;
                m_QueryHostLibrariesException = value;
                Validate();
                OnPropertyChanged("IsQueryError");
            }
        }

        protected Exception QueryHostFilesException
        {
            get { return m_QueryHostFilesException; }
            set
            {
                if (value == m_QueryHostFilesException) return;
                m_QueryHostFilesException = value;
                Validate();
                OnPropertyChanged("IsQueryError");
            }
        }

        protected Exception QueryHostFieldsException
        {
            get { return m_QueryHostFieldsException; }
            set
            {
                if (value == m_QueryHostFieldsException) return;
                m_QueryHostFieldsException = value;
                Validate();
                OnPropertyChanged("IsQueryError");
            }
        }

        public bool IsVisible
        {
            get { return m_IsVisible; }
            // Becoming visible only raises change notifications for the three lists; whoever reads
            // them then goes through the getters, which start any missing queries. Becoming hidden
            // raises nothing and does not cancel running queries.
            set
            {
                m_IsVisible = value;
                if (!value) return;
                OnPropertyChanged("HostLibraries");
                OnPropertyChanged("HostFiles");
                OnPropertyChanged("HostFields");
            }
        }

        internal bool IgnoreSelectionChanges { get; set; }

        public string NoItemsMessage
        {
            // Shown when a list is empty: a loading text while any query is pending, otherwise a
            // no-items text.
            get { return IsBusy ? Resources.UIStrings.Loading : Resources.UIStrings.NoItemsFound; }
        }

        /// <summary>
        /// The handlers are attached before any query can start. Raising notifications or calling
        /// the subclass hook would not fit here, so the first connection is set through
        /// InternalConnection, which only sets credentials.
        /// </summary>
        protected HostDatabaseViewModel(IDispatcher dispatcher)
        {
            m_Dispatcher = dispatcher;
            m_CommonUserCredentials = ServiceProvider.Current.GetService<ICommonUserConfiguration>();
            m_Repository = ServiceProvider.Current.GetService<SidRepository>();

            m_AsyncHostLibrariesOperation = new AsyncOperation<ObservableCollection<HostFileObject>>();
            m_AsyncHostLibrariesOperation.TaskSucceeded += delegate(object sender, AsyncOperation<ObservableCollection<HostFileObject>>.TaskEventArgs args)
            {
                // On success the result replaces the list and clears the earlier error; validation
                // runs again so messages reflect the new list.
                HostLibraries = args.Task.Result;
                QueryHostLibrariesException = null;
                RefreshBusyState();
                Validate();
            };
            m_AsyncHostLibrariesOperation.TaskFailing += delegate(object sender, AsyncOperation<ObservableCollection<HostFileObject>>.TaskEventArgs args)
            {
                // Handled = true keeps the exception from propagating. The empty list stops the
                // getter from starting another query, and the stored exception becomes the
                // validation message.
                args.Handled = true;
                HostLibraries = new ObservableCollection<HostFileObject>();
                QueryHostLibrariesException = args.Exception;
                RefreshBusyState();
                Validate();
            };

            m_AsyncHostFilesOperation = new AsyncOperation<ObservableCollection<HostFileObject>>();
            m_AsyncHostFilesOperation.TaskSucceeded += delegate(object sender, AsyncOperation<ObservableCollection<HostFileObject>>.TaskEventArgs args)
            {
                HostFiles = args.Task.Result;
                QueryHostFilesException = null;
                RefreshBusyState();
                Validate();
            };
            m_AsyncHostFilesOperation.TaskFailing += delegate(object sender, AsyncOperation<ObservableCollection<HostFileObject>>.TaskEventArgs args)
            {
                args.Handled = true;
                HostFiles = new ObservableCollection<HostFileObject>();
                QueryHostFilesException = args.Exception;
                RefreshBusyState();
                Validate();
            };

            m_AsyncHostFieldsOperation = new AsyncOperation<ObservableCollection<RecordFormatFieldViewModel>>();
            m_AsyncHostFieldsOperation.TaskSucceeded += delegate(object sender, AsyncOperation<ObservableCollection<RecordFormatFieldViewModel>>.TaskEventArgs args)
            {
                InternalHostFields = args.Task.Result;
                QueryHostFieldsException = null;
                RefreshBusyState();
                Validate();
            };
            m_AsyncHostFieldsOperation.TaskFailing += delegate(object sender, AsyncOperation<ObservableCollection<RecordFormatFieldViewModel>>.TaskEventArgs args)
            {
                args.Handled = true;
                // The failure case stores a plain List, which the wrapper accepts as its IList
                // source like the ObservableCollection from a success.
                InternalHostFields = new List<RecordFormatFieldViewModel>();
                QueryHostFieldsException = args.Exception;
                RefreshBusyState();
                Validate();
            };

            // Picks the first known connection without resetting lists or notifying the subclass.
            if (Connections != null && Connections.Any())
                InternalConnection = Connections.FirstOrDefault();
            Validate();
        }

        protected abstract void HostLibraryUpdated(string value);

        protected abstract void HostFileUpdated(string value);

        protected abstract void HostConnectionUpdated(Connection connction);

        /// <summary>
        /// Raises notifications for the three properties derived from the pending state of the
        /// queries.
        /// </summary>
        protected void RefreshBusyState()
        {
            OnPropertyChanged("IsBusy");
            OnPropertyChanged("ThrobberVisibility");
            OnPropertyChanged("NoItemsMessage");
        }

        protected void QueryHostLibraries()
        {
            // Does nothing unless a connection is chosen and the repository lists at least one
            // connection.
            if (!HostLibrariesDependenciesAvailable) return;

            m_AsyncHostLibrariesOperation.StartAsync(QueryHostLibrariesAsync, true, true);
        }

        private async Task<ObservableCollection<HostFileObject>> QueryHostLibrariesAsync(CancellationToken cancellationToken)
        {
            // Raised inside the running task so listeners re-read IsBusy once the query is under
            // way.
            RefreshBusyState();

            var list = await HostFileObject.GetObjectsAsync(
                Connection,
                library: "QSYS",
                name: "*ALLUSR",
                type: "*LIB",
                attributes: null,
                millisecondsDelay: QueryAsyncTimeout,
                cancelToken: cancellationToken,
                commonCredentials: m_InternalCommonCredentials
            );
            return new ObservableCollection<HostFileObject>(list);
        }

        /// <summary>
        /// Asks any running library query to stop before the list is cleared.
        /// </summary>
        private void ResetHostLibraries()
        {
            m_AsyncHostLibrariesOperation.Cancel();
            HostLibraries = null;
        }

        protected void QueryHostFiles()
        {
            if (!HostFilesDependenciesAvailable) return;

            // Needs a library name as well as a connection.
            m_AsyncHostFilesOperation.StartAsync(QueryHostFilesAsync, true, true);
        }

        private async Task<ObservableCollection<HostFileObject>> QueryHostFilesAsync(CancellationToken cancellationToken)
        {
            RefreshBusyState();

            // Asks the chosen library for objects of type *FILE with attributes LF or PF, within
            // QueryAsyncTimeout.
            var list = await HostFileObject.GetObjectsAsync(
                Connection,
                library: HostLibrary,
                name: "*ALL",
                type: "*FILE",
                attributes: "LF,PF",
                millisecondsDelay: QueryAsyncTimeout,
                cancelToken: cancellationToken,
                commonCredentials: m_InternalCommonCredentials
            );
            return new ObservableCollection<HostFileObject>(list);
        }

        private void ResetHostFiles()
        {
            m_AsyncHostFilesOperation.Cancel();
            HostFiles = null;
        }

        protected void QueryHostFields()
        {
            if (!HostFieldsDependenciesAvailable) return;

            // Needs a connection, a library name and a file name.
            m_AsyncHostFieldsOperation.StartAsync(QueryHostFieldsAsync, true, true);
        }

        private async Task<ObservableCollection<RecordFormatFieldViewModel>> QueryHostFieldsAsync(CancellationToken cancellationToken)
        {
            RefreshBusyState();

            var hostFields = await HostFileObject.GetFieldsAsync(Connection, HostLibrary, HostFile, QueryAsyncTimeout, cancellationToken, m_InternalCommonCredentials);
            // Each field definition returned for the library and file is wrapped in a
            // RecordFormatFieldViewModel for display.
            var list = hostFields.Select(field => new RecordFormatFieldViewModel(field));

            return new ObservableCollection<RecordFormatFieldViewModel>(list);
        }

        private void ResetHostFields()
        {
            // Field names are based on the file.
            m_AsyncHostFieldsOperation.Cancel();
            InternalHostFields = null;
        }

        /// <summary>
        /// Each key is set when there is a problem and removed otherwise, so repeated calls keep
        /// the dictionary current. Library and file checks run only once their list is loaded and
        /// no query is pending, in this order: missing name, query error, name not in the list.
        /// </summary>
        protected override void InnerValidate(IDictionary<string, string> errors)
        {
            if (Connection == null)
            {
                errors["Connection"] = Resources.UIStrings.ConnectionNotSpecified;
            }
            else
            {
                errors.Remove("Connection");
            }

            // This reads HostLibraries through its getter, so validation can itself start the
            // library query when visible.
            if (!m_AsyncHostLibrariesOperation.IsPending && HostLibraries != null)
            {
                if (string.IsNullOrWhiteSpace(HostLibrary))
                {
                    errors["HostLibrary"] = Resources.UIStrings.LibraryNotSpecified;
                }
                else if (QueryHostLibrariesException != null)
                {
                    errors["HostLibrary"] = AllExceptionMessages(QueryHostLibrariesException);
                }
                else if (HostLibraries != null && HostLibraries.All(hostLibrary => hostLibrary.Name != HostLibrary))
                {
                    errors["HostLibrary"] = Resources.UIStrings.LibraryDoesNotExist;
                }
                else
                {
                    errors.Remove("HostLibrary");
                }
            }
            else
            {
                errors.Remove("HostLibrary");
            }

            if (!m_AsyncHostFilesOperation.IsPending && HostFiles != null)
            {
                if (string.IsNullOrWhiteSpace(HostFile))
                {
                    errors["HostFile"] = Resources.UIStrings.FileNotSpecified;
                }
                else if (QueryHostFilesException != null)
                {
                    errors["HostFile"] = AllExceptionMessages(QueryHostFilesException);
                }
                else if (HostFiles != null && HostFiles.All(hostFile => hostFile.Name != HostFile))
                {
                    errors["HostFile"] = Resources.UIStrings.FileDoesNotExist;
                }
                else
                {
                    errors.Remove("HostFile");
                }
            }
            else
            {
                errors.Remove("HostFile");
            }

            // Field errors come only from a failed query; an empty field list by itself is no
            // error.
            if (!m_AsyncHostFieldsOperation.IsPending && InternalHostFields != null && QueryHostFieldsException != null)
            {
                errors["HostFields"] = AllExceptionMessages(QueryHostFieldsException);
            }
            else
            {
                errors.Remove("HostFields");
            }
        }

        /// <summary>
        /// Joins the message of the exception and each inner one with newlines, outermost first. An
        /// outer failure wrapping a timeout gives the outer message, a newline, then the timeout
        /// message.
        /// </summary>
        private string AllExceptionMessages(Exception exception)
        {
            string result = exception.Message;
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
                result += "\n" + exception.Message;
            }

            return result;
        }
    }
}
