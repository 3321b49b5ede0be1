/*
 * Presents one Connection model to a WPF properties view. Most properties read straight from the
 * model and write through SetProperty, but numeric ports and the client code page keep the raw
 * typed text in private fields, so invalid input stays on screen without reaching the model.
 * Visibility properties choose which expanders appear, based on the connection type, the device
 * type, HPT use and the license flag. Group-member editing runs through static routed commands
 * registered on CommandSink, and FTP libraries and list formats are wrapped lazily in observable
 * view-model collections that are reset after each add or remove. Every property change passes
 * through the OnPropertyChanged override, which raises dependent expander names, re-runs
 * validation and invokes the optional change callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ixrinia.Communications;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
    public class ConnectionPropertiesViewModel : ViewModelBase<Connection>
    {
        #region Constants

        /// <summary>
        /// Opened by HelpCommand through HelpSingleton.Show; nothing else in this class reads it.
        /// </summary>
        public const string HelpUrl = "http://www.vendor.example/Help/v11/#Using_newlook/Connections/Connections.htm";

        #endregion

        /// <summary>
        /// Built on the first read of FtpLibraries and then kept. The add and remove commands call
        /// Reset on it instead of rebuilding it, and their null-conditional call covers the case
        /// where the list was never read.
        /// </summary>
        private MvvmObservableCollection<FtpLibrary, FtpLibraryViewModel> m_FtpLibrariesViewModels;
        /// <summary>
        /// Same lazy, build-once pattern as the library wrapper, but backing FtpListFormats.
        /// </summary>
        private MvvmObservableCollection<FtpListFormat, FtpListFormatViewModel> m_FtpListFormatViewModels;
        /// <summary>
        /// Null means no value was set explicitly, so GeneralExpanderVisibility falls back to
        /// NotLicenseVisibility.
        /// </summary>
        private Visibility? m_GeneralExpanderVisibility;
        /// <summary>
        /// Label shown in place of an empty model PrinterName. The PrinterName setter maps it back
        /// to an empty string, so the label itself is never stored on the model.
        /// </summary>
        private const string DefaultPrinterName = "(Default Printer)";

        /// <summary>
        /// Raw text from the port and code-page setters, one field per property. Each field stays
        /// null until its setter first runs, and until then the getter shows the model value. After
        /// that it holds whatever was typed, parsable or not, and InnerValidate checks these fields
        /// rather than the model.
        /// </summary>
        string m_CentralPort;
        string m_CentralSecurePort;
        string m_ClientCodePage;
        string m_DRDAPort;
        string m_DRDASecurePort;
        string m_FTPPort;
        string m_FTPSecurePort;
        string m_RPCPort;
        string m_RPCSecurePort;
        string m_SignonPort;
        string m_SignonSecurePort;
        string m_OpenLookPort;
        string m_OpenLookSecurePort;
        string m_TelnetPort;
        string m_TelnetSecurePort;

        /// <summary>
        /// Edits <paramref name="connection"/>; <paramref name="connections"/> are the others it may
        /// group with, and <paramref name="onChanged"/> runs after each change.
        /// </summary>
        public ConnectionPropertiesViewModel(Connection connection, IEnumerable<Connection> connections, Action onChanged)
            : base(connection)
        {
            // A null sequence becomes empty, so NonGroupConnections and the duplicate-name check
            // in InnerValidate can enumerate it without testing for null.
            Connections = connections ?? Enumerable.Empty<Connection>();
            // May be null. OnPropertyChanged and the FTP row callbacks both check for null before
            // invoking it.
            OnChangedCallback = onChanged;
            HelpCommand = new DelegateCommand(() => HelpSingleton.Show(HelpUrl));
            AddFtpListFormatCommand = new DelegateCommand(ExecuteAddFtpListFormtCommand);
            RemoveFtpListFormatCommand = new DelegateCommand<FtpListFormatViewModel>(ExecuteRemoveFtpListFormatCommand);
            AddFtpLibraryCommand = new DelegateCommand(ExecuteAddFtpLibraryCommand);
            RemoveFtpLibraryCommand = new DelegateCommand<FtpLibraryViewModel>(ExecuteRemoveFtpLibraryCommand);
            // The routed commands are static and shared by every instance, so each instance binds
            // them to its own can-execute and execute handlers through CommandSink. The lambdas
            // ignore the command parameter and act on the current selection strings.
            CommandSink.RegisterCommand(TopCommand, p => CanMoveToTop, p => DoMoveToTop());
            CommandSink.RegisterCommand(UpCommand, p => CanMoveUp, p => DoMoveUp());
            CommandSink.RegisterCommand(DownCommand, p => CanMoveDown, p => DoMoveDown());
            CommandSink.RegisterCommand(BottomCommand, p => CanMoveToBottom, p => DoMoveToBottom());
            CommandSink.RegisterCommand(AddToGroup, p => CanAddToGroup, p => DoAddToGroup());
            CommandSink.RegisterCommand(RemoveFromGroup, p => CanRemoveFromGroup, p => DoRemoveFromGroup());
        }

        /// <summary>
        /// Convenience overload that takes the candidate connections from the manager and passes no
        /// change callback, so OnChangedCallback stays null.
        /// </summary>
        public ConnectionPropertiesViewModel(Connection connection, ixrinia.Repository.Interfaces.IConnectionManager connectionManager)
            : this(connection, connectionManager.Connections, null)
        {
        }

        /// <summary>
        /// Alias over the base Model. Replacing it changes what every pass-through property below
        /// reads and writes, though the lazily built FTP wrappers keep wrapping the lists of the
        /// earlier model.
        /// </summary>
        public Connection Connection
        {
            get { return Model; }
            set { Model = value; }
        }

        public IEnumerable<Connection> Connections { get; }

        private Action OnChangedCallback { get; }

        /// <summary>
        /// When true, NotLicenseVisibility is Collapsed. That is the default for
        /// GeneralExpanderVisibility, so name validation is also skipped unless
        /// GeneralExpanderVisibility was set explicitly.
        /// </summary>
        public bool IsLicenseConnection { get; set; }

        public DelegateCommand HelpCommand { get; }

        public DelegateCommand AddFtpListFormatCommand { get; }

        public DelegateCommand<FtpListFormatViewModel> RemoveFtpListFormatCommand { get; }

        public DelegateCommand AddFtpLibraryCommand { get; }

        public DelegateCommand<FtpLibraryViewModel> RemoveFtpLibraryCommand { get; }

        #region Manage group commands

        public static RoutedCommand TopCommand { get; } = new RoutedCommand();

        public static RoutedCommand UpCommand { get; } = new RoutedCommand();

        public static RoutedCommand DownCommand { get; } = new RoutedCommand();

        public static RoutedCommand BottomCommand { get; } = new RoutedCommand();

        public static RoutedCommand AddToGroup { get; } = new RoutedCommand();

        public static RoutedCommand RemoveFromGroup { get; } = new RoutedCommand();

        /// <summary>
        /// Moving to the top is allowed exactly when one step up is, that is, when the selection is
        /// not already the first entry.
        /// </summary>
        public bool CanMoveToTop { get { return CanMoveUp; } }

        /// <summary>
        /// Example: group [A, B, C] with C selected gives index 2, so the model is asked to move
        /// index 2 to position 0.
        /// </summary>
        void DoMoveToTop()
        {
            int index = Group.IndexOf(SelectedConnectionWithinGroup);
            Connection.ReorderGroup(index, 0);
            OnPropertyChanged(nameof(Group));
            NotifyView();
        }

        /// <summary>
        /// The selection must be a non-empty name and the group must be non-empty. Count is tested
        /// before First so that an empty group returns false instead of throwing.
        /// </summary>
        public bool CanMoveUp
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedConnectionWithinGroup) &&
                    Group.Count != 0 && Group.First() != SelectedConnectionWithinGroup;
            }
        }

        /// <summary>
        /// Example: [A, B, C] with B selected gives index 1, so the model is asked for
        /// ReorderGroup(1, 0).
        /// </summary>
        void DoMoveUp()
        {
            int index = Group.IndexOf(SelectedConnectionWithinGroup);
            Connection.ReorderGroup(index, index - 1);
            OnPropertyChanged(nameof(Group));
            NotifyView();
        }

        /// <summary>
        /// Mirror of CanMoveUp: false when the selection is already the last entry, and Count is
        /// tested before Last for the same reason.
        /// </summary>
        public bool CanMoveDown
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedConnectionWithinGroup) &&
                    Group.Count != 0 && Group.Last() != SelectedConnectionWithinGroup;
            }
        }

        /// <summary>
        /// Example: [A, B, C] with A selected gives ReorderGroup(0, 1).
        /// </summary>
        void DoMoveDown()
        {
            int index = Group.IndexOf(SelectedConnectionWithinGroup);
            Connection.ReorderGroup(index, index + 1);
            OnPropertyChanged(nameof(Group));
            NotifyView();
        }

        /// <summary>
        /// Allowed exactly when one step down is.
        /// </summary>
        public bool CanMoveToBottom { get { return CanMoveDown; } }

        /// <summary>
        /// The target is the last index, Count - 1. For [A, B, C] with A selected that is
        /// ReorderGroup(0, 2).
        /// </summary>
        void DoMoveToBottom()
        {
            int index = Group.IndexOf(SelectedConnectionWithinGroup);
            Connection.ReorderGroup(index, Group.Count - 1);
            OnPropertyChanged(nameof(Group));
            NotifyView();
        }

        /// <summary>
        /// Unlike the move checks, this one requires the selected name to actually be present in
        /// the group.
        /// </summary>
        public bool CanRemoveFromGroup
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedConnectionWithinGroup) &&
                    Group.Count != 0 && Group.Contains(SelectedConnectionWithinGroup);
            }
        }

        /// <summary>
        /// After removal the name can reappear in NonGroupConnections, which is recomputed on every
        /// read, so NotifyView announces both lists.
        /// </summary>
        void DoRemoveFromGroup()
        {
            Connection.RemoveFromGroup(SelectedConnectionWithinGroup);
            OnPropertyChanged(nameof(Group));
            NotifyView();
        }

        /// <summary>
        /// The selection must be one of the names NonGroupConnections currently offers. That list
        /// is rebuilt on every read, so Count and Contains each rescan Connections.
        /// </summary>
        public bool CanAddToGroup
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedConnectionWithinNonGroup) &&
                    NonGroupConnections.Count != 0 && NonGroupConnections.Contains(SelectedConnectionWithinNonGroup);
            }
        }

        void DoAddToGroup()
        {
            // Adds by name. CanAddToGroup has already confirmed that the name is offered as a
            // candidate.
            Connection.AddToGroup(SelectedConnectionWithinNonGroup);
            OnPropertyChanged(nameof(Group));
            NotifyView();
        }

        /// <summary>
        /// Raises both list names so the view re-reads Group from the model and rebuilds
        /// NonGroupConnections after any change to membership or order.
        /// </summary>
        void NotifyView()
        {
            OnPropertyChanged(nameof(Group));
            OnPropertyChanged(nameof(NonGroupConnections));
        }

        #endregion

        #region Ftp Library and List Formats

        /// <summary>
        /// Adds through the model, then Reset brings the wrapper back in line with
        /// Connection.FtpListFormats. If FtpListFormats was never read there is nothing to reset,
        /// and the next read builds the wrapper from the updated model list.
        /// </summary>
        void ExecuteAddFtpListFormtCommand()
        {
            Connection.AddNewFtpListFormat();
            OnPropertyChanged(nameof(FtpListFormats));
            m_FtpListFormatViewModels?.Reset();
        }

        /// <summary>
        /// The model entry is deleted by the FtpFolder value taken from the row's view model.
        /// </summary>
        void ExecuteRemoveFtpListFormatCommand(FtpListFormatViewModel ftpListFormatViewModel)
        {
            Connection.DeleteFtpListFormat(ftpListFormatViewModel.FtpFolder);
            OnPropertyChanged(nameof(FtpListFormats));
            m_FtpListFormatViewModels?.Reset();
        }

        /// <summary>
        /// Same add-then-reset sequence as the list formats, applied to the libraries.
        /// </summary>
        void ExecuteAddFtpLibraryCommand()
        {
            Connection.AddNewFtpLibrary();
            OnPropertyChanged(nameof(FtpLibraries));
            m_FtpLibrariesViewModels?.Reset();
        }

        /// <summary>
        /// The model entry is deleted by the row's Library value.
        /// </summary>
        void ExecuteRemoveFtpLibraryCommand(FtpLibraryViewModel ftpLibraryViewModel)
        {
            Connection.DeleteFtpLibrary(ftpLibraryViewModel.Library);
            OnPropertyChanged(nameof(FtpLibraries));
            m_FtpLibrariesViewModels?.Reset();
        }

        #endregion

        #region View Specific Properties / Methods

        public List<Locale> Locales
        {
            get; set;
        }

        public ObservableCollection<Locale> SelectedLocales
        {
            get; set;
        }

        /// <summary>
        /// Names chosen in the candidate list and in the group list. The group commands act on
        /// these strings, and a null or empty value disables them.
        /// </summary>
        public string SelectedConnectionWithinNonGroup { get; set; }

        public string SelectedConnectionWithinGroup { get; set; }

        /// <summary>
        /// Returns the model's own list, so moves and removals made through Connection show up on
        /// the next read.
        /// </summary>
        public IList<string> Group
        {
            get { return Connection.Group; }
        }

        /// <summary>
        /// Rebuilt on every read from each connection that is not itself a Group connection, does
        /// not share this connection's name and is not already a member. Example: connections
        /// Host1, Host2, Grp (a group) and this one, Mine, with group [Host1] yield [Host2].
        /// </summary>
        public List<string> NonGroupConnections
        {
            get
            {
                var list = new List<string>();
                var group = Group;
                foreach (var item in Connections)
                {
                    if (item.ConnectionType != ConnectionTypes.Group && 
                        this.Name != item.Name
                        && !group.Contains(item.Name))
                        list.Add(item.Name);
                }
                return list;
            }
        }
        #endregion

		#region View Properties

		/// <summary>
		/// Like most properties below, this reads the model directly and writes through SetProperty
		/// with a selector that names the matching model member.
		/// </summary>
		public bool AutoIncrementDevice
		{
			get { return Connection.AutoIncrementDevice; }
			set { SetProperty(x => x.AutoIncrementDevice, value); }
		}

		/// <summary>
		/// True only for a non-empty device name. The DeviceName setter passes this name to
		/// SetProperty as a dependent.
		/// </summary>
		public bool AutoIncrementDeviceEnabled
		{
			get { return DeviceName.Length > 0; }
		}

		public bool AutoSignon
		{
			get { return Connection.AutoSignon; }
			set { SetProperty(x => x.AutoSignon, value); }
		}

        public int Calendar
        {
            get { return Connection.Calendar; }
            set { SetProperty(x => x.Calendar, value); }
        }


        public bool CaseSensitivePassword
        {
            get { return Connection.CaseSensitivePassword; }
            set { SetProperty(x => x.CaseSensitivePassword, value); }
        }

        /// <summary>
        /// The typed text is stored before parsing, so the box keeps showing it even when it is
        /// invalid. Only text that parses as an unsigned 16-bit value, 0 to 65535, reaches the
        /// model. Example: "8080" updates the model, while "70000" or "abc" stays only in
        /// m_CentralPort and is flagged by ValidatePorts. Every port property below follows the
        /// same pattern.
        /// </summary>
        public string CentralPort
        {
            get { return m_CentralPort ?? Connection.CentralPort.ToString(); }
            set
            {
                m_CentralPort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.CentralPort, port);
            }
        }

        /// <summary>
        /// Secure counterpart of CentralPort. ValidatePorts checks its buffer whenever the central
        /// channel counts as secure.
        /// </summary>
        public string CentralSecurePort
        {
            get { return m_CentralSecurePort ?? Connection.CentralSecurePort.ToString(); }
            set
            {
                m_CentralSecurePort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.CentralSecurePort, port);
            }
        }

        /// <summary>
        /// Parsed as a ushort and then widened to int for the model, so a negative value or one
        /// above 65535 stays in the buffer only. Example: "500" reaches the model as 500.
        /// </summary>
        public string ClientCodePage
        {
            get { return m_ClientCodePage ?? Connection.ClientCodePage.ToString(); }
            set
            {
                m_ClientCodePage = value;
                ushort codePage;
                if (ushort.TryParse(value, out codePage))
                    SetProperty(x => x.ClientCodePage, (int)codePage);
            }
        }

        public string ConnectionString
        {
            get
            {
                var builder = new StringBuilder(500);
                if (InternetAddress.Length > 0)
                {
                    builder.Append("Network Address=");
                    builder.Append(InternetAddress);
                    builder.Append(";");
                }
                builder.Append("Network Port=");
                builder.Append(TelnetPort);
                builder.Append(";");
                return builder.ToString();
            }
        }

        public ConnectionTypes ConnectionType
        {
            get { return Connection.ConnectionType; }
            set { SetProperty(x => x.ConnectionType, value); }
        }

        /// <summary>
        /// Maps the three credential modes to radio indexes. Kerberos takes precedence as 2;
        /// otherwise the index is 0 for common credentials and 1 for specific ones.
        /// </summary>
        public int CredentialsRadioButtonIndex
        {
            get
            {
                if (this.UseKerberos) return 2;
                return this.UseCommonCredentials ? 0 : 1;
            }
            set
            {
                // Index 2 turns on Kerberos and auto sign-on but leaves the common-credentials
                // flag as it was; UseCommonCredentials still reads false because its getter masks
                // it with !UseKerberos. Any other index changes no flag, yet the notification
                // below is still raised.
                switch (value)
                {
                    case 0: this.UseCommonCredentials = true; this.UseKerberos = false; break;
                    case 1: this.UseCommonCredentials = false; this.UseKerberos = false; break;
                    case 2: this.UseKerberos = true; this.AutoSignon = true; break;
                }
                OnPropertyChanged(nameof(CredentialsRadioButtonIndex));
            }
        }

        public string CurrencySymbol
        {
            get { return Connection.CurrencySymbol; }
            set { SetProperty(x => x.CurrencySymbol, value); }
        }

        public string DateFormat
        {
            get { return Connection.DateFormat; }
            set { SetProperty(x => x.DateFormat, value); }
        }

        public string DecimalSymbol
        {
            get { return Connection.DecimalSymbol; }
            set { SetProperty(x => x.DecimalSymbol, value); }
        }

        /// <summary>
        /// Names AutoIncrementDeviceEnabled as a dependent, because that getter reads the length of
        /// this value.
        /// </summary>
        public string DeviceName
        {
            get { return Connection.DeviceName; }
            set { SetProperty(x => x.DeviceName, value, nameof(AutoIncrementDeviceEnabled)); }
        }

        /// <summary>
        /// Names the device-kind flags and the printer warning, whose getters read the model's
        /// device state.
        /// </summary>
        public ConnectionDevices DeviceType
        {
            get { return Connection.DeviceType; }
            set { SetProperty(x => x.DeviceType, value, nameof(IsDisplayDevice), nameof(IsPrinterDevice), 
                nameof(PrinterWarningVisibility)); }
        }

        public string DRDAPort
        {
            get { return m_DRDAPort ?? Connection.DRDAPort.ToString(); }
            set
            {
                m_DRDAPort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.DRDAPort, port);
            }
        }

        public string DRDASecurePort
        {
            get { return m_DRDASecurePort ?? Connection.DRDASecurePort.ToString(); }
            set
            {
                m_DRDASecurePort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.DRDASecurePort, port);
            }
        }

        /// <summary>
        /// Visible only for printer devices, as reported by the model's IsPrinterDevice.
        /// </summary>
        public Visibility PrinterWarningVisibility
        {
            get
            {
                return Connection.IsPrinterDevice ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool FtpAnonymousSignon
        {
            get { return Connection.FtpAnonymousSignon; }
            set { SetProperty(x => x.FtpAnonymousSignon, value); }
        }

        public bool FtpAutoDownload
        {
            get { return Connection.FtpAutoDownload; }
            set { SetProperty(x => x.FtpAutoDownload, value); }
        }

        public string FtpEmailAddress
        {
            get { return Connection.FtpEmailAddress; }
            set { SetProperty(x => x.FtpEmailAddress, value); }
        }

        /// <summary>
        /// FTP settings apply only to a Host connection whose device is FTP. The null test makes
        /// this and the other type-based expanders read Collapsed when no model is set.
        /// </summary>
        public Visibility FtpExpanderVisibility
        {
            get
            {
                return Connection != null &&
                    Connection.ConnectionType == ConnectionTypes.Host &&
                    Connection.DeviceType == ConnectionDevices.Ftp
                    ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Lazily builds the wrapper over the model list. Each row view model gets a callback that
        /// forwards to OnChangedCallback, so edits reported by a row invoke the same callback
        /// passed to the constructor.
        /// </summary>
        public IList<FtpLibraryViewModel> FtpLibraries
        {
            get { return m_FtpLibrariesViewModels ?? (m_FtpLibrariesViewModels = CreateFtpLibrariesViewModels()); }
        }

        /// <summary>
        /// The factory lambda runs once per model item to build its row. The null-conditional
        /// invoke covers a view model constructed without a callback.
        /// </summary>
        MvvmObservableCollection<FtpLibrary, FtpLibraryViewModel> CreateFtpLibrariesViewModels()
        {
            return new MvvmObservableCollection<FtpLibrary, FtpLibraryViewModel>(
                Connection.FtpLibraries,
                item =>
                   new FtpLibraryViewModel(item, () => { OnChangedCallback?.Invoke(); }));
        }

        public IList<FtpListFormatViewModel> FtpListFormats
        {
            get { return m_FtpListFormatViewModels ?? (m_FtpListFormatViewModels = CreateFtpListFormatViewModels()); }
        }

        /// <summary>
        /// Same construction as the library wrapper, over Connection.FtpListFormats.
        /// </summary>
        MvvmObservableCollection<FtpListFormat, FtpListFormatViewModel> CreateFtpListFormatViewModels()
        {
            return new MvvmObservableCollection<FtpListFormat, FtpListFormatViewModel>(
                Connection.FtpListFormats,
                item =>
                    new FtpListFormatViewModel(item, () => { OnChangedCallback?.Invoke(); }));
        }

        public bool FtpPassiveMode
        {
            get { return Connection.FtpPassiveMode; }
            set { SetProperty(x => x.FtpPassiveMode, value); }
        }

        public string FTPPort
        {
            get { return m_FTPPort ?? Connection.FTPPort.ToString(); }
            set
            {
                m_FTPPort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.FTPPort, port);
            }
        }

        public string FTPSecurePort
        {
            get { return m_FTPSecurePort ?? Connection.FTPSecurePort.ToString(); }
            set
            {
                m_FTPSecurePort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.FTPSecurePort, port);
            }
        }

        public string FtpStartFolder
        {
            get { return Connection.FtpStartFolder; }
            set { SetProperty(x => x.FtpStartFolder, value); }
        }

        /// <summary>
        /// An explicitly set value takes precedence; otherwise the value follows the license flag.
        /// InnerValidate reads this property to decide whether to check the name.
        /// </summary>
        public Visibility GeneralExpanderVisibility
        {
            get { return m_GeneralExpanderVisibility ?? NotLicenseVisibility; }
            set { m_GeneralExpanderVisibility = value; }
        }

        /// <summary>
        /// Shown only for Group connections, where the member editor applies.
        /// </summary>
        public Visibility GroupExpanderVisibility
        {
            get
            {
                return Connection != null && Connection.ConnectionType == ConnectionTypes.Group
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stored as an int directly, with no text buffer, unlike ClientCodePage.
        /// </summary>
        public int HostCodePage
        {
            get { return Connection.HostCodePage; }
            set { SetProperty(x => x.HostCodePage, value); }
        }

        public string Icon
        {
            get { return Connection.Icon; }
            set { SetProperty(x => x.Icon, value); }
        }

        public string InternetAddress
        {
            get { return Connection.InternetAddress; }
            set { SetProperty(x => x.InternetAddress, value); }
        }

        /// <summary>
        /// With Security set to Secure this reads true whatever the model's own flag is. The setter
        /// still writes only the per-channel flag, so the value shown can differ from the one
        /// stored. The other per-channel secure properties follow the same rule.
        /// </summary>
        public bool IsCentralSecure
        {
            get { return this.IsSecured || Connection.IsCentralSecure; }
            set { SetProperty(x => x.IsCentralSecure, value); }
        }

        /// <summary>
        /// True only for the Custom security type, the one setting in which the per-channel flags
        /// alone decide.
        /// </summary>
        public bool IsCustomSecured
        {
            get { return Security == ConnectionSecurityTypes.Custom; }
        }

        public bool IsDisplayDevice
        {
            get { return Connection.IsDisplayDevice; }
        }

        public bool IsDRDASecure
        {
            get { return this.IsSecured || Connection.IsDRDASecure; }
            set { SetProperty(x => x.IsDRDASecure, value); }
        }

        public bool IsFTPSecure
        {
            get { return this.IsSecured || Connection.IsFTPSecure; }
            set { SetProperty(x => x.IsFTPSecure, value); }
        }

        public bool IsPrinterDevice
        {
            get { return Connection.IsPrinterDevice; }
        }

        public bool IsRPCSecure
        {
            get { return this.IsSecured || Connection.IsRPCSecure; }
            set { SetProperty(x => x.IsRPCSecure, value); }
        }

        /// <summary>
        /// Virtual. Every per-channel secure getter, SecurityWarningVisibility and the
        /// ValidatePorts branches all depend on it.
        /// </summary>
        public virtual bool IsSecured
        {
            get { return Security == ConnectionSecurityTypes.Secure; }
        }

        public bool IsSignonSecure
        {
            get { return this.IsSecured || Connection.IsSignonSecure; }
            set { SetProperty(x => x.IsSignonSecure, value); }
        }

        public bool IsTelnetSecure
        {
            get { return this.IsSecured || Connection.IsTelnetSecure; }
            set { SetProperty(x => x.IsTelnetSecure, value); }
        }

        /// <summary>
        /// True only for the Unsecured security type, so Custom makes IsSecured, IsUnsecured and
        /// this comparison distinct.
        /// </summary>
        public bool IsUnsecured
        {
            get { return Security == ConnectionSecurityTypes.Unsecured; }
        }

        public int Locale
        {
            get { return Connection.Locale; }
            set { SetProperty(x => x.Locale, value); }
        }

        public string Name
        {
            get { return Connection.Name; }
            set { SetProperty(x => x.Name, value); }
        }

        public string NegativeSymbol
        {
            get { return Connection.NegativeSymbol; }
            set { SetProperty(x => x.NegativeSymbol, value); }
        }

        public int NLV
        {
            get { return Connection.NLV; }
            set { SetProperty(x => x.NLV, value); }
        }

        /// <summary>
        /// Visible unless this is the license connection. It serves as the fallback for
        /// GeneralExpanderVisibility.
        /// </summary>
        public Visibility NotLicenseVisibility
        {
            get { return !IsLicenseConnection ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string NumericFormat
        {
            get { return Connection.NumericFormat; }
            set { SetProperty(x => x.NumericFormat, value); }
        }

        public string Password
        {
            get { return Connection.Password; }
            set { SetProperty(x => x.Password, value); }
        }

        public string PasswordConfirmation
        {
            get { return Connection.PasswordConfirmation; }
            set { SetProperty(x => x.PasswordConfirmation, value); }
        }

        public bool PasswordEditingEnabled { get; set; }

        public string PrinterBottomMargin
        {
            get { return Connection.PrinterBottomMargin; }
            set { SetProperty(x => x.PrinterBottomMargin, value); }
        }

        public bool PrinterCodePage899Support
        {
            get { return Connection.PrinterCodePage899Support; }
            set { SetProperty(x => x.PrinterCodePage899Support, value); }
        }

        public string PrinterDefinitionFileName
        {
            get { return Connection.PrinterDefinitionFileName; }
            set { SetProperty(x => x.PrinterDefinitionFileName, value); }
        }

        public string PrinterDeviceName
        {
            get { return Connection.PrinterDeviceName; }
            set { SetProperty(x => x.PrinterDeviceName, value); }
        }

        public PrinterEnvelopes PrinterEnvelope
        {
            get { return Connection.PrinterEnvelope; }
            set { SetProperty(x => x.PrinterEnvelope, value); }
        }

        /// <summary>
        /// Shown for Host connections whose device is a printer session or printer writer. The HPT
        /// and SCS sub-expanders both require this one to be visible.
        /// </summary>
        public Visibility PrinterExpanderVisibility
        {
            get
            {
                return
                    Connection != null && Connection.ConnectionType == ConnectionTypes.Host &&
                    (Connection.DeviceType == ConnectionDevices.PrinterSession ||
                    Connection.DeviceType == ConnectionDevices.PrinterWriter)
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string PrinterFileName
        {
            get { return Connection.PrinterFileName; }
            set { SetProperty(x => x.PrinterFileName, value); }
        }

        public int PrinterFileType
        {
            get { return Connection.PrinterFileType; }
            // Does nothing unless the type actually changes, which avoids rewriting the file name
            // when the same value is assigned again.
            set
            {
                if (Connection.PrinterFileType != value)
                {
                    SetProperty(x => x.PrinterFileType, value, nameof(PrinterPrintToTextFile));
                    // ChangeExtension with null drops only the extension, so any folder part is
                    // kept in the new name.
                    string newFilename = System.IO.Path.ChangeExtension(this.PrinterFileName, null);
                    // Reads the type back from the model rather than using value, so the extension
                    // follows what SetProperty stored. Type 0 gives .txt, type 1 gives .pdf, and
                    // any other value leaves the name alone. Example: report.txt set to type 1
                    // becomes report.pdf.
                    switch (Connection.PrinterFileType)
                    {
                        // Assigning through the property sends the new name through SetProperty
                        // too. With a null PrinterFileName, ChangeExtension returns null and the
                        // new name is just ".txt" or ".pdf".
                        case 0: PrinterFileName = newFilename + ".txt"; break;
                        case 1: PrinterFileName = newFilename + ".pdf"; break;
                    }
                }
            }
        }

        public string PrinterFontName
        {
            get { return Connection.PrinterFontName; }
            set { SetProperty(x => x.PrinterFontName, value); }
        }

        public int PrinterFontSize
        {
            get { return Connection.PrinterFontSize; }
            set { SetProperty(x => x.PrinterFontSize, value); }
        }

        public PrinterFormFeeds PrinterFormFeed
        {
            get { return Connection.PrinterFormFeed; }
            set { SetProperty(x => x.PrinterFormFeed, value); }
        }

        /// <summary>
        /// Requires the printer expander to be visible and HPT to be on.
        /// PrinterScsExpanderVisibility uses the opposite HPT test, so at most one of the two is
        /// visible.
        /// </summary>
        public Visibility PrinterHptExpanderVisibility
        {
            get
            {
                return
                    PrinterExpanderVisibility == Visibility.Visible && Connection.UsePrinterHPT
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string PrinterLeftMargin
        {
            get { return Connection.PrinterLeftMargin; }
            set { SetProperty(x => x.PrinterLeftMargin, value); }
        }

        public string PrinterManufacturerMakeModel
        {
            get
            {
                // A model value that is empty or only whitespace is shown as "Auto".
                return string.IsNullOrWhiteSpace(Connection.PrinterManufacturerMakeModel)
                    ? "Auto"
                    : Connection.PrinterManufacturerMakeModel;
            }
            set
            {
                // Choosing "Auto" stores an empty string, so the label never reaches the model and
                // round-trips back to "Auto" on the next read.
                if (value == "Auto")
                    value = string.Empty;
                SetProperty(x => x.PrinterManufacturerMakeModel, value);
            }
        }

        public string PrinterMessageQueueLibrary
        {
            get { return Connection.PrinterMessageQueueLibrary; }
            set { SetProperty(x => x.PrinterMessageQueueLibrary, value); }
        }

        public string PrinterMessageQueueName
        {
            get { return Connection.PrinterMessageQueueName; }
            set { SetProperty(x => x.PrinterMessageQueueName, value); }
        }

        public string PrinterName
        {
            // An empty model name is shown as the default-printer label, and the setter turns that
            // label back into an empty string.
            get { return string.IsNullOrEmpty(Connection.PrinterName) ? DefaultPrinterName : Connection.PrinterName; }
            set { SetProperty(x => x.PrinterName, value == DefaultPrinterName ? string.Empty : value); }
        }

        public int PrinterOrientation
        {
            get { return Connection.PrinterOrientation; }
            set { SetProperty(x => x.PrinterOrientation, value); }
        }

        public int PrinterPaperLength
        {
            get { return Connection.PrinterPaperLength; }
            set { SetProperty(x => x.PrinterPaperLength, value); }
        }

        public PrinterPaperSizes PrinterPaperSize
        {
            get { return Connection.PrinterPaperSize; }
            set { SetProperty(x => x.PrinterPaperSize, value); }
        }

        public PrinterPaperSources PrinterPaperSource1
        {
            get { return Connection.PrinterPaperSource1; }
            set { SetProperty(x => x.PrinterPaperSource1, value); }
        }

        public PrinterPaperSources PrinterPaperSource2
        {
            get { return Connection.PrinterPaperSource2; }
            set { SetProperty(x => x.PrinterPaperSource2, value); }
        }

        public int PrinterPaperWidth
        {
            get { return Connection.PrinterPaperWidth; }
            set { SetProperty(x => x.PrinterPaperWidth, value); }
        }

        public bool PrinterPrintToFile
        {
            get { return Connection.PrinterPrintToFile; }
            // Names the text-file and overwrite flags, whose getters read model state tied to
            // printing to a file.
            set { SetProperty(x => x.PrinterPrintToFile, value, nameof(PrinterPrintToTextFile), nameof(PrinterOverwriteFile)); }
        }

        public bool PrinterPrintToTextFile { get { return Connection.PrinterPrintToTextFile; } }

        public bool PrinterOverwriteFile
        {
            get { return Connection.PrinterOverwriteFile; }
            set { SetProperty(x => x.PrinterOverwriteFile, value); }
        }

        public string PrinterRightMargin
        {
            get { return Connection.PrinterRightMargin; }
            set { SetProperty(x => x.PrinterRightMargin, value); }
        }

        /// <summary>
        /// Complement of the HPT expander within the printer section: shown when the printer
        /// expander is visible and HPT is off.
        /// </summary>
        public Visibility PrinterScsExpanderVisibility
        {
            get
            {
                return
                    PrinterExpanderVisibility == Visibility.Visible && !Connection.UsePrinterHPT
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public int PrinterSCSFontSize
        {
            get { return Connection.PrinterSCSFontSize; }
            set { SetProperty(x => x.PrinterSCSFontSize, value); }
        }

        public string PrinterTopMargin
        {
            get { return Connection.PrinterTopMargin; }
            set { SetProperty(x => x.PrinterTopMargin, value); }
        }

        public string PrinterWorkstationCustomizationLibrary
        {
            get { return Connection.PrinterWorkstationCustomizationLibrary; }
            set { SetProperty(x => x.PrinterWorkstationCustomizationLibrary, value); }
        }

        public string PrinterWorkstationCustomizationName
        {
            get { return Connection.PrinterWorkstationCustomizationName; }
            set { SetProperty(x => x.PrinterWorkstationCustomizationName, value); }
        }

        /// <summary>
        /// Regional settings apply only to Host connections. The security, sign-on and TCP/IP
        /// expanders use the same test.
        /// </summary>
        public Visibility RegionalExpanderVisibility
        {
            get
            {
                return Connection != null && Connection.ConnectionType == ConnectionTypes.Host
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string RPCPort
        {
            get { return m_RPCPort ?? Connection.RPCPort.ToString(); }
            set
            {
                m_RPCPort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.RPCPort, port);
            }
        }

        public string RPCSecurePort
        {
            get { return m_RPCSecurePort ?? Connection.RPCSecurePort.ToString(); }
            set
            {
                m_RPCSecurePort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.RPCSecurePort, port);
            }
        }

        public Visibility SecurityExpanderVisibility
        {
            get
            {
                return Connection != null && Connection.ConnectionType == ConnectionTypes.Host
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility SecurityWarningVisibility
        {
            get
            {
                // Shown whenever Security is anything other than Secure, including Custom.
                return IsSecured ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public ScreenSizes ScreenSize
        {
            get { return Connection.ScreenSize; }
            // Names ScreenSizeInt so that the index binding follows the enum.
            set { SetProperty(x => x.ScreenSize, value, nameof(ScreenSizeInt)); }
        }

        /// <summary>
        /// Integer view of the enum for index-based controls. The setter goes through ScreenSize,
        /// so SetProperty and its dependent name still run, and the cast does not check whether the
        /// number is a defined member.
        /// </summary>
        public int ScreenSizeInt
        {
            get { return (int)ScreenSize; }
            set { ScreenSize = (ScreenSizes)value; }
        }

        public ConnectionSecurityTypes Security
        {
            get { return Connection.Security; }
            set
            {
                // Names every property whose getter reads Security, including each per-channel
                // secure flag, because IsSecured feeds all of them.
                SetProperty(p => p.Security, value, nameof(IsSecured), nameof(IsUnsecured),
                    nameof(IsCustomSecured), nameof(IsSecured), nameof(IsCentralSecure),
                    nameof(IsTelnetSecure), nameof(IsDRDASecure), nameof(IsRPCSecure),  nameof(IsOpenlookSecure),  nameof(IsSignonSecure),
                    nameof(IsFTPSecure),
                    nameof(SecurityWarningVisibility));
            }
        }

        public Visibility SignonExpanderVisibility
        {
            get
            {
                return Connection != null && Connection.ConnectionType == ConnectionTypes.Host
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string SignonPort
        {
            get { return m_SignonPort ?? Connection.SignonPort.ToString(); }
            set
            {
                m_SignonPort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.SignonPort, port);
            }
        }

        public string SignonSecurePort
        {
            get { return m_SignonSecurePort ?? Connection.SignonSecurePort.ToString(); }
            set
            {
                m_SignonSecurePort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.SignonSecurePort, port);
            }
        }
        /// <summary>
        /// The Openlook pair is buffered in m_OpenLookPort and m_OpenLookSecurePort, and
        /// ValidatePorts checks those fields.
        /// </summary>
        public string OpenlookPort
        {
            get { return m_OpenLookPort ?? Connection.OpenlookPort.ToString(); }
            set
            {
                m_OpenLookPort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.OpenlookPort, port);
            }
        }

        public string OpenlookSecurePort
        {
            get { return m_OpenLookSecurePort ?? Connection.OpenlookSecurePort.ToString(); }
            set
            {
                m_OpenLookSecurePort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.OpenlookSecurePort, port);
            }
        }

        public bool IsOpenlookSecure
        {
            get { return this.IsSecured || Connection.IsOpenlookSecure; }
            set { SetProperty(x => x.IsOpenlookSecure, value); }
        }

        public Visibility TcpipExpanderVisibility
        {
            get
            {
                return Connection != null && Connection.ConnectionType == ConnectionTypes.Host
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string TelnetPort
        {
            get { return m_TelnetPort ?? Connection.TelnetPort.ToString(); }
            set
            {
                m_TelnetPort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.TelnetPort, port);
            }
        }

        public string TelnetSecurePort
        {
            get { return m_TelnetSecurePort ?? Connection.TelnetSecurePort.ToString(); }
            set
            {
                m_TelnetSecurePort = value;
                ushort port;
                if (ushort.TryParse(value, out port))
                    SetProperty(x => x.TelnetSecurePort, port);
            }
        }

        public string ThousandsSymbol
        {
            get { return Connection.ThousandsSymbol; }
            set { SetProperty(x => x.ThousandsSymbol, value); }
        }

        public short TimeoutSeconds
        {
            get { return Connection.TimeoutSeconds; }
            set { SetProperty(x => x.TimeoutSeconds, value); }
        }

        public bool UseBatchMode
        {
            get { return Connection.UseBatchMode; }
            set { SetProperty(x => x.UseBatchMode, value); }
        }

        public bool UseCommonCredentials
        {
            // Masked by Kerberos, so common and Kerberos credentials never both read true.
            get { return Connection.UseCommonCredentials && !UseKerberos; }
            set { SetProperty(x => x.UseCommonCredentials, value, nameof(UseSpecificCredentials)); }
        }

        public bool UseKerberos
        {
            get { return Connection.UseKerberos; }
            // Names both credential properties whose getters read UseKerberos.
            set { SetProperty(x => x.UseKerberos, value, nameof(UseCommonCredentials), nameof(UseSpecificCredentials)); }
        }

        public bool UseSpecificCredentials
        {
            // Derived from the other two flags, so exactly one of the three credential properties
            // reads true at a time.
            get { return !UseCommonCredentials && !UseKerberos; }
        }

        public bool UsePrinterHostCharacterDensity
        {
            get { return Connection.UsePrinterHostCharacterDensity; }
            set { SetProperty(x => x.UsePrinterHostCharacterDensity, value); }
        }

        public bool UsePrinterHostPaperSize
        {
            get { return Connection.UsePrinterHostPaperSize; }
            set { SetProperty(x => x.UsePrinterHostPaperSize, value); }
        }

        public bool UsePrinterHPT
        {
            get { return Connection.UsePrinterHPT; }
            set { SetProperty(x => x.UsePrinterHPT, value); }
        }

        public string Username
        {
            get { return Connection.Username; }
            set { SetProperty(x => x.Username, value); }
        }

        public ConnectionVerifyTypes Verify
        {
            get { return Connection.Verify; }
            set { SetProperty(x => x.Verify, value); }
        }

        /// <summary>
        /// Integer view of Verify for index binding; it casts without checking the range, like
        /// ScreenSizeInt.
        /// </summary>
        public int VerifyInt
        {
            get { return (int)Verify; }
            set { Verify = (ConnectionVerifyTypes)value; }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Adds to the dictionary supplied by the base. A later assignment to the same key replaces
        /// an earlier message, and only the first clashing name found is reported.
        /// </summary>
        protected override void InnerValidate(IDictionary<string, string> errors)
        {
            base.InnerValidate(errors);

            // Name checks run only while the general section is visible, so a license connection
            // with the default visibility skips them.
            if (GeneralExpanderVisibility == Visibility.Visible)
            {
                // A null or empty name is reported as mandatory, and a whitespace-only name as
                // invalid. Otherwise the name is compared, case-insensitively, with every other
                // connection: "Main" clashes with "MAIN" elsewhere, while the instance being
                // edited is skipped.
                if (String.IsNullOrEmpty(this.Name))
                    errors[nameof(Name)] = UIStrings.NameIsMandatory;

                else if (String.IsNullOrWhiteSpace(this.Name))
                    errors[nameof(Name)] = UIStrings.NameIsInvalid;

                else
                {
                    foreach (var key in this.Connections)
                    {
                        if (this.Connection != key && String.Compare(key.Name, this.Name, System.StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            errors[nameof(Name)] = UIStrings.NameIsAlreadyUsed;
                            break;
                        }
                    }
                }
            }

            // Calls the local function declared below; C# allows a local function to be called
            // before its declaration.
            ValidatePorts(errors);

            bool ValidatePort(string portString)
            {
                // Null means the field was never edited, so the model's ushort value stands and
                // counts as valid; only buffered text is parsed. Example: "" and "70000" fail,
                // "21" passes.
                return portString == null || ushort.TryParse(portString, out _);
            }

            void ValidatePorts(IDictionary<string, string> errorcollection)
            {
                // Because every per-channel secure getter is true whenever IsSecured is, each pair
                // works out as follows. Secure checks only the secure port. Not Secure with the
                // channel flag off checks only the plain port. Not Secure with the flag on checks
                // both. Errors are keyed by property name and share one message.
                string error = "Invalid port value";
                if (!IsSecured || !this.IsTelnetSecure)
                {
                    if (!ValidatePort(m_TelnetPort))
                        errorcollection[nameof(TelnetPort)] = error;
                }
                if (IsSecured || this.IsTelnetSecure)
                {
                    if (!ValidatePort(m_TelnetSecurePort))
                        errorcollection[nameof(TelnetSecurePort)] = error;
                }
                if (!IsSecured || !this.IsCentralSecure)
                {
                    if (!ValidatePort(m_CentralPort))
                        errorcollection[nameof(CentralPort)] = error;
                }
                if (IsSecured || this.IsCentralSecure)
                {
                    if (!ValidatePort(m_CentralSecurePort))
                        errorcollection[nameof(CentralSecurePort)] = error;
                }
                if (!IsSecured || !this.IsDRDASecure)
                {
                    if (!ValidatePort(m_DRDAPort))
                        errorcollection[nameof(DRDAPort)] = error;
                }
                if (IsSecured || this.IsDRDASecure)
                {
                    if (!ValidatePort(m_DRDASecurePort))
                        errorcollection[nameof(DRDASecurePort)] = error;
                }
                if (!IsSecured || !this.IsFTPSecure)
                {
                    if (!ValidatePort(m_FTPPort))
                        errorcollection[nameof(FTPPort)] = error;
                }
                if (IsSecured || this.IsFTPSecure)
                {
                    if (!ValidatePort(m_FTPSecurePort))
                        errorcollection[nameof(FTPSecurePort)] = error;
                }
                if (!IsSecured || !this.IsOpenlookSecure)
                {
                    if (!ValidatePort(m_OpenLookPort))
                        errorcollection[nameof(OpenlookPort)] = error;
                }
                if (IsSecured || this.IsOpenlookSecure)
                {
                    if (!ValidatePort(m_OpenLookSecurePort))
                        errorcollection[nameof(OpenlookSecurePort)] = error;
                }
                if (!IsSecured || !this.IsRPCSecure)
                {
                    if (!ValidatePort(m_RPCPort))
                        errorcollection[nameof(RPCPort)] = error;
                }
                if (IsSecured || this.IsRPCSecure)
                {
                    if (!ValidatePort(m_RPCSecurePort))
                        errorcollection[nameof(RPCSecurePort)] = error;
                }
                if (!IsSecured || !this.IsSignonSecure)
                {
                    if (!ValidatePort(m_SignonPort))
                        errorcollection[nameof(SignonPort)] = error;
                }
                if (IsSecured || this.IsSignonSecure)
                {
                    if (!ValidatePort(m_SignonSecurePort))
                        errorcollection[nameof(SignonSecurePort)] = error;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Every notification re-enters this override, including the cascaded ones raised inside
        /// it. A ConnectionType change therefore runs Validate and the callback once for itself and
        /// once for each of its nine expander names.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // The connection type decides every expander visibility except the general one, which
            // depends on the license setting.
            if (propertyName == nameof(ConnectionType))
            {
                OnPropertyChanged(nameof(GroupExpanderVisibility));
                OnPropertyChanged(nameof(TcpipExpanderVisibility));
                OnPropertyChanged(nameof(FtpExpanderVisibility));
                OnPropertyChanged(nameof(PrinterExpanderVisibility));
                OnPropertyChanged(nameof(PrinterHptExpanderVisibility));
                OnPropertyChanged(nameof(PrinterScsExpanderVisibility));
                OnPropertyChanged(nameof(RegionalExpanderVisibility));
                OnPropertyChanged(nameof(SecurityExpanderVisibility));
                OnPropertyChanged(nameof(SignonExpanderVisibility));
            }
            // The device type affects only the FTP and printer expanders, including the printer
            // sub-expanders.
            if (propertyName == nameof(DeviceType))
            {
                OnPropertyChanged(nameof(FtpExpanderVisibility));
                OnPropertyChanged(nameof(PrinterExpanderVisibility));
                OnPropertyChanged(nameof(PrinterHptExpanderVisibility));
                OnPropertyChanged(nameof(PrinterScsExpanderVisibility));
            }
            // Toggling HPT switches which printer sub-expander is shown.
            if (propertyName == nameof(UsePrinterHPT))
            {
                OnPropertyChanged(nameof(PrinterHptExpanderVisibility));
                OnPropertyChanged(nameof(PrinterScsExpanderVisibility));
            }
            // Validation runs after the base notification, so errors reflect the new value, and
            // the owner's callback runs last.
            Validate();
            if (OnChangedCallback != null)
                OnChangedCallback();
        }

        #endregion
    }
}
