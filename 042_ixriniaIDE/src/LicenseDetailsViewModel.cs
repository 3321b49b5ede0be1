/*
 * Backs the IDE's license pane, showing the current license's status and letting the user pick
 * local, trial or host licensing. From there the user can enter an unlock code, reuse an existing
 * local license, or acquire and configure a host license. The constructor reads the current
 * license from the provider and creates a local and a host license for the same product type. It
 * wraps the host license's connection in an editable view model and wires commands whose
 * can-execute checks gate each action. Credential edits reach the host license through a
 * property-changed handler. Every successful apply goes through UpdateCurrentLicense, which
 * updates the provider and registry and refreshes the status properties; host requests can loop
 * through modal dialogs and retry while the user confirms them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ixrinia.Designer;
using ixrinia.License;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.RuntimeClient;
using ixrinia.Communications;
using System.Collections.Generic;

namespace ixrinia.IDE
{
    /// <summary>
    /// Derives from DetailsViewModel, so it gets its feedback services (hints, modal dialogs, open
    /// items, frame) from the details pane handed to the constructor.
    /// </summary>
    public class LicenseDetailsViewModel : DetailsViewModel
    {
        #region Private state

        /// <summary>
        /// The license the status area describes; it changes only in UpdateCurrentLicense, which
        /// reads it back from the provider after assigning it there.
        /// </summary>
        private ILicense m_CurrentLicense;
        private readonly ILicenseProvider m_LicenseProvider;
        /// <summary>
        /// Starts empty, so ApplyLocalLicenseCommand is disabled until the user types a code.
        /// </summary>
        private string m_UnlockCode = "";
        /// <summary>
        /// Created once for the current product type and used by both local-license commands; if it
        /// is a NullLocalLicense, unlock code entry is disabled.
        /// </summary>
        private readonly ILocalLicense m_LocalLicense;
        /// <summary>
        /// Candidate host license whose Connection is edited through HostConnection; its Username
        /// and Password are kept in step by OnHostConnectionPropertyChanged.
        /// </summary>
        private readonly IDeveloperHostLicense m_HostLicense;
        /// <summary>
        /// Supplies HostLicenses, applies and saves host license counts, and provides the status
        /// text shown after ApplyHostConfiguration.
        /// </summary>
        private readonly HostLicenseConfiguratorViewModel m_HostLicenseConfig;
        /// <summary>
        /// May be null; Connections and SelectedConnection check for this before use.
        /// </summary>
        private readonly Repository.Interfaces.IConnectionManager m_ConnectionManager;
        /// <summary>
        /// Used only to record the active license edition.
        /// </summary>
        private readonly IRegistry m_Registry;
        /// <summary>
        /// Overwritten in the constructor from the current license, so this default only matters
        /// before then.
        /// </summary>
        private LicenseMode m_SelectedLicenseMode = LicenseMode.LocalLicense;
        /// <summary>
        /// Backing field for SelectedConnection; it is filled lazily with the first available
        /// connection.
        /// </summary>
        private IConnection m_SelectedConnection;

        #endregion

        #region Construction

        /// <summary>
        /// Convenience constructor that takes the connection manager from the solution and uses a
        /// new Registry and the shared license provider; solution must not be null because it is
        /// dereferenced here.
        /// </summary>
        public LicenseDetailsViewModel(IDeveloperSolution solution, IDetailsPaneViewModel detailsPane)
            : this(detailsPane, solution.ConnectionManager, new Registry(), LicenseSingleton.LicenseProvider)
        {
        }

        /// <summary>
        /// Takes every dependency as a parameter, so the registry, provider and connection manager
        /// can be supplied from outside.
        /// </summary>
        public LicenseDetailsViewModel(IDetailsPaneViewModel detailsPane,
            Repository.Interfaces.IConnectionManager connectionManager, 
            IRegistry registry, ILicenseProvider licenseProvider)
            : base(detailsPane)
        {
            m_LicenseProvider = licenseProvider;
            m_CurrentLicense = m_LicenseProvider.License;
            // Both candidate licenses use the executing product type of the current license, so
            // they match the product that is running.
            m_LocalLicense = m_LicenseProvider.LicenseFactory.CreateLocalLicense(m_CurrentLicense.ExecutingProductType);
            m_HostLicense = m_LicenseProvider.LicenseFactory.CreateDeveloperHostLicense(m_CurrentLicense.ExecutingProductType);
            m_HostLicenseConfig = new HostLicenseConfiguratorViewModel();
            m_ConnectionManager = connectionManager;
            m_Registry = registry;

            // The initial mode follows the current license: a client license opens in local mode,
            // anything else in host mode; trial is never chosen here.
            if (m_CurrentLicense.IsClientLicense)
                SelectedLicenseMode = LicenseMode.LocalLicense;
            else
                SelectedLicenseMode = LicenseMode.HostLicense;

            // The editor works directly on m_HostLicense.Connection, so edits made in the UI
            // change the connection that host requests later use.
            HostConnection = new ConnectionPropertiesViewModel(m_HostLicense.Connection, m_ConnectionManager)
            {
                IsLicenseConnection = true
            };

            // Subscribed after HostConnection is built so credential changes made in the editor
            // are pushed into m_HostLicense.
            HostConnection.PropertyChanged += OnHostConnectionPropertyChanged;

            // Enabled only while a connection is selected; evaluating IsConnectionSelected can
            // itself select the first connection through the SelectedConnection getter.
            CopyConnectionCommand = new DelegateCommand(
                (param) =>
                {
                    CopyConnection(SelectedConnection);
                },
                (param) =>
                {
                    return IsConnectionSelected;
                });

            // Requires both a real local license (not NullLocalLicense) and a non-empty unlock
            // code.
            ApplyLocalLicenseCommand = new DelegateCommand(
                (param) =>
                {
                    ApplyLocalLicense();
                },
                (param) =>
                {
                    return IsUnlockCodeEnabled && !string.IsNullOrEmpty(UnlockCode);
                });

            // Calls RequestResult on the local license every time the command state is evaluated,
            // and enables the command only when the result is Successful.
            ApplyExistingLocalLicenseCommand = new DelegateCommand(
                (param) =>
                {
                    ApplyExistingLocalLicense();
                },
                (param) =>
                {
                    return m_LocalLicense.RequestResult() == LicenseResult.Successful;
                });

            // Both host commands are enabled only while the host connection passes its own
            // Validate check.
            ApplyHostLicenseCommand = new DelegateCommand(
                (param) =>
                {
                    ApplyHostLicense();
                },
                (param) =>
                {
                    return m_HostLicense.Connection.Validate();
                });

            ApplyHostConfigurationCommand = new DelegateCommand(
                (param) =>
                {
                    ApplyHostConfiguration();
                },
                (param) =>
                {
                    return m_HostLicense.Connection.Validate();
                });
        }

        /// <summary>
        /// Keeps m_HostLicense credentials in step with the connection editor, taking the setting
        /// that chooses between the shared sign-on credentials and the connection's own into
        /// account.
        /// </summary>
        private void OnHostConnectionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UseCommonCredentials")
            {
                // Switching to common credentials copies the shared sign-on username and password;
                // switching away copies the values typed in the editor.
                if (HostConnection.UseCommonCredentials)
                {
                    m_HostLicense.Username = CommonUserConfiguration.SignonUsername;
                    m_HostLicense.Password = CommonUserConfiguration.SignonPassword;
                }
                else
                {
                    m_HostLicense.Username = HostConnection.Username;
                    m_HostLicense.Password = HostConnection.Password;
                }
            }
            
            if (e.PropertyName == "Username")
            {
                // Username edits are ignored while common credentials are in use, so the shared
                // sign-on username stays in effect.
                if (!HostConnection.UseCommonCredentials)
                {
                    m_HostLicense.Username = HostConnection.Username;
                }
            }

            if (e.PropertyName == "Password" || e.PropertyName == "PasswordConfirmation")
            {
                if (!HostConnection.UseCommonCredentials)
                {
                    // The password is copied only once it equals its confirmation. For example,
                    // Password "abc" with confirmation "ab" leaves the old password in place;
                    // typing the final "c" into the confirmation copies "abc".
                    if (HostConnection.Password.Equals(HostConnection.PasswordConfirmation))
                    {
                        m_HostLicense.Password = HostConnection.Password;
                    }
                }
            }
        }

        #endregion

        #region Public properties

        /// <summary>        
        /// Selects the choice of copy from one of the existing host connections to host license
        /// </summary>
        public DelegateCommand CopyConnectionCommand { get; private set; }

        /// <summary>
        /// Selects the choice of applying a new local license
        /// </summary>
        public DelegateCommand ApplyLocalLicenseCommand { get; private set; }

        /// <summary>
        /// Selects the choice of applying an existing local license
        /// </summary>
        public DelegateCommand ApplyExistingLocalLicenseCommand { get; private set; }

        /// <summary>
        /// Selects the choice of applying host license
        /// </summary>
        public DelegateCommand ApplyHostLicenseCommand { get; private set; }

        /// <summary>
        /// Selects the choice of applying host configuration
        /// </summary>
        public DelegateCommand ApplyHostConfigurationCommand { get; private set; }
        
        /// <summary>
        /// Returns an ICommonUserConfiguration instance
        /// </summary>
        public ICommonUserConfiguration CommonUserConfiguration
        {
            get
            {
                // Resolved from the service provider on every access rather than cached.
                return ServiceProvider.Current.GetService<ICommonUserConfiguration>();
            }
        }
        
        /// <summary>
        /// Returns a Boolean indicating whether we are in Local license mode
        /// </summary>
        public bool UseLocalLicense
        {
            get
            {
                // True in both local and trial modes, so the trial choice shows the local license
                // panel.
                return SelectedLicenseMode != LicenseMode.HostLicense;
            }
        }

        public int SelectedLicenseIndex
        {
            get
            {
                // Casts the enum directly, so list positions in the view must follow the declared
                // order of LicenseMode.
                return (int)SelectedLicenseMode;
            }
            set
            {
                SelectedLicenseMode = (LicenseMode)value;
            }
        }

        /// <summary>
        /// Accessor for the SelectedLicenseMode
        /// </summary>
        public LicenseMode SelectedLicenseMode
        {
            get
            {
                return m_SelectedLicenseMode;
            }
            set
            {
                // Besides the mode itself, raises change notifications for the properties computed
                // from it, so index, visibility and editing bindings refresh together.
                SetProperty(ref m_SelectedLicenseMode, value, "SelectedLicenseIndex", "SelectedLicenseMode", "UseLocalLicense", "LocalLicenseVisibility", "HostLicenseVisibility", "ConnectionEditingEnabled");
            }
        }
        /// <summary>
        /// Accessor for the Trial property
        /// </summary>
        public bool Trial
        {
            get
            {
                return (SelectedLicenseMode == LicenseMode.TrialLicense);
            }
            set
            {
                // Clearing Trial does not restore the previously selected mode; it falls back to
                // the mode implied by the current license (local for a client license, otherwise
                // host).
                SelectedLicenseMode = value ? LicenseMode.TrialLicense : m_CurrentLicense.IsClientLicense ? LicenseMode.LocalLicense : LicenseMode.HostLicense;
            }
        }

        /// <summary>
        /// Accessor for the LocalLicenseVisibility property
        /// </summary>
        public Visibility LocalLicenseVisibility
        {
            get
            {
                // LocalLicenseVisibility and HostLicenseVisibility are complementary, so exactly
                // one panel is visible at a time.
                if (!UseLocalLicense)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Accessor for the HostLicenseVisibility property
        /// </summary>
        public Visibility HostLicenseVisibility
        {
            get
            {
                if (UseLocalLicense)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }


        /// <summary>
        /// Accessor for the ConnectionPropertiesViewModel
        /// </summary>
        public ConnectionPropertiesViewModel HostConnection { get; }
        

        /// <summary>
        /// Accessor for the RegistrationCode
        /// </summary>
        public string RegistrationCode
        {
            get
            {
                // Comes straight from the local license candidate and is refreshed through
                // UpdateCurrentLicense's change notification.
                return m_LocalLicense.RegistrationCode;
            }
        }

        /// <summary>
        /// Accessor for the UnlockCode
        /// </summary>
        public string UnlockCode
        {
            get
            {
                return m_UnlockCode;
            }
            set
            {
                SetProperty(ref m_UnlockCode, value, "UnlockCode");
            }
        }

        /// <summary>
        /// Accessor for the IsUnlockCodeEnabled
        /// </summary>
        public bool IsUnlockCodeEnabled
        {
            get
            {
                // A NullLocalLicense means no usable local license exists for this product, so
                // unlock code entry is turned off.
                return !(m_LocalLicense is NullLocalLicense);
            }
        }

        /// <summary>
        /// Accessor for the CurrentLicenseDescription
        /// </summary>
        public string CurrentLicenseDescription
        {
            get
            {
                // The license type and validity strings are combined into one sentence by
                // formatting the validity template with the product name and type.
                var licenseType = m_CurrentLicense.IsClientLicense ? UIStrings.LocalLicense : UIStrings.HostLicense;
                var licenseDescription = m_CurrentLicense.IsValid ? UIStrings.YouHaveAValidLicense : UIStrings.YouDoNotHaveAValidLicense;
                var message = string.Format(licenseDescription, m_CurrentLicense.ProductName, licenseType);
                // An expired license replaces the whole message rather than extending it.
                if (m_CurrentLicense.IsExpired)
                {
                    message = UIStrings.LocalLicenseExpired;
                }
                else if (m_CurrentLicense.IsEvaluation && m_CurrentLicense.IsClientLicense)
                {
                    string daysLeft = string.Format(UIStrings.DaysUntilExpiry, m_CurrentLicense.DaysUntilExpiry);
                    message += " " + daysLeft;
                }

                return message;
            }
        }

        /// <summary>
        /// Accessor for the CurrentLicenseTypeImagePath
        /// </summary>
        public string CurrentLicenseTypeImagePath
        {
            get
            {
                var licenseImage = m_CurrentLicense.IsClientLicense ? "Local.png" : "Host.png";

                // A pack-style resource path without the scheme prefix; the image properties below
                // add the prefix to build an absolute URI.
                return "/ixrinia.IDE.Resources;component/Graphics/License/" + licenseImage;
            }
        }
        /// <summary>
        /// Accessor for the CurrentLicenseTypeImage
        /// </summary>
        public System.Windows.Media.ImageSource CurrentLicenseTypeImage
        {
            get
            {
                // Creates a new BitmapImage on each read; it changes when UpdateCurrentLicense
                // raises CurrentLicenseTypeImage.
                return new BitmapImage(new Uri("pack://application:,,,"+ CurrentLicenseTypeImagePath));
            }
        }

        /// <summary>
        /// Accessor for the CurrentLicenseStatusImagePath
        /// </summary>
        public string CurrentLicenseStatusImagePath
        {
            get
            {
                // Chooses the tick image for a valid license and the fail image otherwise.
                var statusImagePath = m_CurrentLicense.IsValid ? "LicenseTick.png" : "LicenseFail.png";
                return "/ixrinia.IDE.Resources;component/Graphics/License/" + statusImagePath; 
            }
        }
        /// <summary>
        /// Accessor for the CurrentLicenseStatusImage
        /// </summary>
        public System.Windows.Media.ImageSource CurrentLicenseStatusImage
        {
            get
            {
                return new BitmapImage(new Uri("pack://application:,,," + CurrentLicenseStatusImagePath)); 
            }
        }

        /// <summary>
        /// Accessor for the CurrentLicenseColor
        /// </summary>
        public System.Windows.Media.Brush CurrentLicenseColor
        {
            get
            {
                // Green for a valid license and pink otherwise; Color is a value type, so setting
                // A on endColor leaves topColor opaque.
                var topColor = m_CurrentLicense.IsValid ? System.Windows.Media.Colors.LightGreen : System.Windows.Media.Colors.LightPink;
                var endColor = topColor;
                endColor.A = 0;
               
                var brush = new System.Windows.Media.LinearGradientBrush();
                
                // The opaque color sits at offset 1.0 and the transparent copy at 0.0, giving a
                // gradient that fades from the end of the brush toward its start.
                brush.GradientStops.Add(new System.Windows.Media.GradientStop(topColor, 1.0));
                brush.GradientStops.Add(new System.Windows.Media.GradientStop(endColor, 0.0));
                
                return brush;
            }
        }

        /// <summary>
        /// Accessor for the HostLicenses property
        /// </summary>
        public System.Collections.Generic.IEnumerable<HostLicenseCountViewModel> HostLicenses
        {
            get
            {
                return m_HostLicenseConfig.Licenses;
            }
        }

        /// <summary>
        /// Accessor for the collection of available host connections
        /// </summary>
        public System.Collections.Generic.IEnumerable<IConnection> Connections
        {
            get
            {
                // Null when no connection manager was supplied.
                return m_ConnectionManager?.Connections;
            }
        }

        public IConnection SelectedConnection
        {
            get
            {
                // On first read with a manager present, the first connection (or null if there are
                // none) is chosen through the setter, which also raises change notifications.
                if (m_SelectedConnection == null && m_ConnectionManager != null)
                {
                    SelectedConnection = m_ConnectionManager.Connections.FirstOrDefault();
                }

                return m_SelectedConnection;
            }
            set
            {
                // Notifications are raised only for a real change, and IsConnectionSelected is
                // refreshed along with SelectedConnection so the copy command can re-evaluate.
                if (value != m_SelectedConnection)
                {
                    m_SelectedConnection = value;
                                
                    OnPropertyChanged("SelectedConnection");
                    OnPropertyChanged("IsConnectionSelected");
                }
            }
        }

        public bool IsConnectionSelected
        {
            get
            {
                return SelectedConnection != null;
            }            
        }

        public bool ConnectionEditingEnabled
        {
            get
            {
                // The host connection can be edited only in host mode; local and trial modes
                // disable it.
                return SelectedLicenseMode == LicenseMode.HostLicense;
            }
        }

        public override string Title
        {
            get { return UIStrings.License; }
        }

        public override bool IsViewOfRepository
        {
            // The license pane is not a view of a repository item.
            get { return false; }
        }
        #endregion

        private void UpdateActiveLicenseType(ILicense license)
        {
            // Any license that is not an ILocalLicense, including the host license, is recorded as
            // the "Host" edition.
            var licenseEdition = "Host";
            if (license is ILocalLicense)
            {
                licenseEdition = "Registered";
            }

            // The edition is stored as a string value named Edition under the current user's hive.
            m_Registry.SetValue(RegistrySection.HKEY_CURRENT_USER, @"Software\ixrinia\newlook\10.6\License", "Edition", RegistryType.REG_SZ, licenseEdition);
        }

        private void UpdateCurrentLicense(ILicense license)
        {
            // The provider is updated first and then read back, so m_CurrentLicense holds whatever
            // the provider reports after the assignment.
            m_LicenseProvider.License = license;
            m_CurrentLicense = m_LicenseProvider.License;
            UpdateActiveLicenseType(license);
            // Each status property is derived from m_CurrentLicense, so all of them are raised so
            // the pane redraws.
            OnPropertyChanged("CurrentLicenseDescription");
            OnPropertyChanged("CurrentLicenseTypeImage");
            OnPropertyChanged("CurrentLicenseStatusImage");
            OnPropertyChanged("CurrentLicenseColor");
            OnPropertyChanged("RegistrationCode");
        }

        private void ApplyLocalLicense()
        {
            // Nothing changes if the unlock code is rejected; only the error hint is shown.
            if (m_LocalLicense.ApplyUnlockCode(UnlockCode))
            {
                UpdateCurrentLicense(m_LocalLicense);
                // Clearing the code disables ApplyLocalLicenseCommand again.
                UnlockCode = "";

                DetailsPane.HintAssistantService.ShowNote("You have successfully registered your local license on this computer.");

                // Looks for an already open start page among the pane's items; it may be absent.
                var startPageView = DetailsPane.Items.Where(view => view.Match(typeof(StartPageViewModel))).FirstOrDefault() as StartPageViewModel;

                // When the trial option was selected, an open start page is closed and the
                // get-started page is shown instead.
                if (SelectedLicenseIndex == (int)LicenseMode.TrialLicense)
                {
                    if (startPageView != null)
                    {
                        DetailsPane.Close(startPageView);
                    }

                    DetailsPane.Frame.ShowGetStartedPage();
                }
                else if (startPageView != null && !startPageView.StartupPageURL.Contains("/home"))
                {
                    // Otherwise, an open start page whose URL does not contain "/home" is pointed
                    // at the home page address.
                    startPageView.StartupPageURL = "http://go.vendor.example/version10/home";
                }
            }
            else
            {
                DetailsPane.HintAssistantService.ShowError("The unlock code provided was invalid.");
            }
        }

        private void ApplyExistingLocalLicense()
        {
            // No code is checked here; the command only enables this when the local license
            // already reports Successful.
            UpdateCurrentLicense(m_LocalLicense);
            DetailsPane.HintAssistantService.ShowNote("You are now using your existing local license.");
        }

        private void ApplyHostLicense()
        {
            // Returns without doing anything if credentials are missing and the user cancels the
            // credentials prompt.
            if(!GetUsernameAndPassword())
            {
                return;
            }

            // The host license is released before being requested again.
            m_HostLicense.Release();

            // The loop runs once and repeats only when a dialog for a recoverable result returns
            // true; retry is reset at the top of each pass.
            bool retry = true;
            while (retry)
            {
                retry = false;
                try
                {
                    var result = LicenseResult.Undefined;
                    // The wait cursor covers the license request and any password save that
                    // follows it.
                    using (new WaitCursor())
                    {
                        result = m_HostLicense.RequestResult();

                        // NewPassword is set by the password-expiry dialog on an earlier pass;
                        // once the request has been made with it, it becomes the stored password
                        // and is saved.
                        if (!string.IsNullOrEmpty(m_HostLicense.NewPassword))
                        {
                            m_HostLicense.Password = m_HostLicense.NewPassword;
                            SaveUsernameAndPassword();
                        }
                    }

                    switch (result)
                    {
                        case LicenseResult.Successful:
                            // On success, the host configuration and connection are saved and the
                            // connection is marked unchanged before the provider switches to the
                            // host license.
                            m_HostLicenseConfig.Save();
                            m_HostLicense.SaveConnection();
                            m_HostLicense.Connection.IsChanged = false;
                            UpdateCurrentLicense(m_HostLicense);
                            DetailsPane.HintAssistantService.ShowNote("You have successfully acquired a host license.");
                            var startPageView = DetailsPane.Items.Where(view => view.Match(typeof(StartPageViewModel))).FirstOrDefault() as StartPageViewModel;
                            if (startPageView != null && !startPageView.StartupPageURL.Contains("/home"))
                            {
                                startPageView.StartupPageURL = "http://go.vendor.example/version10/home";
                            }
                            break;

                        // Each recoverable result shows its dialog; confirming it sets retry so
                        // the request is made again with any updated credentials or password.
                        case LicenseResult.UnableToResolveUserID:
                            retry = ShowCredentialsDialog();
                            break;
                        case LicenseResult.NewPasswordRequested:
                        case LicenseResult.PasswordExpired:
                            retry = ShowPasswordExpiryDialog();
                            break;
                        case LicenseResult.LicenseLimitReached:
                            retry = ShowLicenseLimitReachedDialog();
                            break;
                        case LicenseResult.LicenseSuspended:
                            retry = ShowUserIDSuspendedDialog();
                            break;
                        default:
                            // Any other result shows the unavailable dialog and ends the loop
                            // without retrying.
                            ShowLicenseUnavailableDialog();
                            break;
                    }
                }
                catch (Win32Exception exception)
                {
                    // A Win32Exception is shown as an error hint; retry is still false at this
                    // point, so the loop ends.
                    DetailsPane.HintAssistantService.ShowError(exception.Message);
                }
            }
        }

        private bool ShowCredentialsDialog()
        {
            // Prefills the dialog with the host license's current credentials and shows the option
            // to save them.
            var dialog = new CredentialsDialogViewModel()
            {
                Description = "Host License",
                Username = m_HostLicense.Username,
                Password = m_HostLicense.Password,
                SaveCheckboxVisibility = Visibility.Visible
            };

            bool? executed = DetailsPane.ModalDialogService.ShowDialog(dialog);
            // A dialog result of null or false counts as cancelled and leaves the credentials
            // unchanged.
            if (executed != true)
            {
                return false;
            }

            m_HostLicense.Username = dialog.Username;
            m_HostLicense.Password = dialog.Password;
            // New credentials are used for the next request in any case, but they are persisted
            // only when the user ticks save.
            if(dialog.SavePassword)
            {
                SaveUsernameAndPassword();
            }
            return true;
        }

        private bool ShowPasswordExpiryDialog()
        {
            var dialog = new PasswordExpiredDialogViewModel()
            {
                Username = m_HostLicense.Username,
                OldPassword = m_HostLicense.Password
            };

            bool? executed = DetailsPane.ModalDialogService.ShowDialog(dialog);
            if (executed != true)
            {
                return false;
            }

            // Only NewPassword is stored here; the next request in ApplyHostLicense uses it and
            // then promotes it to the password.
            m_HostLicense.NewPassword = dialog.NewPassword;
            return true;
        }

        public bool ShowLicenseLimitReachedDialog()
        {
            var dialog = new LicenseLimitReachedDialogViewModel(m_HostLicense);

            bool? executed = DetailsPane.ModalDialogService.ShowDialog(dialog);
            // True only when the dialog was confirmed, which tells ApplyHostLicense to retry.
            return executed == true;
        }

        public bool ShowUserIDSuspendedDialog()
        {
            var dialog = new UserIDSuspendedDialogViewModel(m_HostLicense, m_HostLicense.Username);

            bool? executed = DetailsPane.ModalDialogService.ShowDialog(dialog);
            return executed == true;
        }

        public void ShowLicenseUnavailableDialog()
        {
            var dialog = new LicenseUnavailableDialogViewModel(m_HostLicense);
            // The result is ignored because this dialog never leads to a retry.
            DetailsPane.ModalDialogService.ShowDialog(dialog);
        }

        /// <summary>
        /// Request a host license and populate the list of available connections
        /// </summary>
        private void ApplyHostConfiguration()
        {
            // Stays false if applying fails, and the result dialog reports that.
            bool successful = false;

            if(!GetUsernameAndPassword())
            {
                return;
            }

            using (new WaitCursor())
            {
                // The license's credentials are copied onto the connection before applying, so the
                // connection carries whatever the user last entered or accepted.
                m_HostLicense.Connection.Username = m_HostLicense.Username;
                m_HostLicense.Connection.Password = m_HostLicense.Password;
                successful = m_HostLicenseConfig.ApplyHostLicenses(m_HostLicense.Connection);
                // The connection is saved only after a successful apply that also changed it, and
                // it is then marked unchanged.
                if (successful && m_HostLicense.Connection.IsChanged)
                {
                    m_HostLicense.SaveConnection();
                    m_HostLicense.Connection.IsChanged = false;
                }
            }

            // The result dialog is shown whether or not the apply succeeded, along with the
            // configurator's status text.
            DetailsPane.ModalDialogService.ShowDialog(new LicenseResultDialogViewModel(successful, m_HostLicenseConfig.Status));
        }

        private bool GetUsernameAndPassword()
        {
            // Prompts only when the username or password is empty; returns false only if that
            // prompt is cancelled.
            if(string.IsNullOrEmpty(m_HostLicense.Username) || string.IsNullOrEmpty(m_HostLicense.Password))
            {
                return ShowCredentialsDialog();
            }
            return true;
        }

        private void SaveUsernameAndPassword()
        {
            // With common credentials, the shared sign-on settings are updated; otherwise the
            // connection's own fields are updated and the connection is saved.
            if (m_HostLicense.Connection.UseCommonCredentials)
            {
                CommonUserConfiguration.SignonUsername = m_HostLicense.Username;
                CommonUserConfiguration.SignonPassword = m_HostLicense.Password;
            }
            else
            {
                // Keeps the editor's confirmation field equal to the new password so the editor's
                // password and confirmation stay the same.
                HostConnection.PasswordConfirmation = m_HostLicense.Password;
                m_HostLicense.Connection.Username = m_HostLicense.Username;
                m_HostLicense.Connection.Password = m_HostLicense.Password;
                m_HostLicense.SaveConnection(); 
            }
        }

        /// <summary>
        /// Load the properties from a copy of the connection the host license is using
        /// </summary>
        /// <param name="copy">The connection to copy</param>
        private void CopyConnection(IConnection copy)
        {
            // Copies the selected connection's address, ports, security flags and credentials onto
            // the host license's connection; the confirmation takes the source password so the two
            // match.
            m_HostLicense.Connection.InternetAddress = copy.InternetAddress;
            m_HostLicense.Connection.DeviceType = copy.DeviceType;
            m_HostLicense.Connection.UseBatchMode = copy.UseBatchMode;
            m_HostLicense.Connection.TimeoutSeconds = copy.TimeoutSeconds;
            m_HostLicense.Connection.HostCodePage = copy.HostCodePage;
            m_HostLicense.Connection.UseCommonCredentials = copy.UseCommonCredentials;
            m_HostLicense.Connection.CaseSensitivePassword = copy.CaseSensitivePassword;
            m_HostLicense.Connection.Username = copy.Username;
            m_HostLicense.Connection.Password = copy.Password;
            m_HostLicense.Connection.PasswordConfirmation = copy.Password;
            m_HostLicense.Connection.Verify = copy.Verify;
            m_HostLicense.Connection.IsTelnetSecure = copy.IsTelnetSecure;
            m_HostLicense.Connection.CentralPort = copy.CentralPort;
            m_HostLicense.Connection.CentralSecurePort = copy.CentralSecurePort;
            m_HostLicense.Connection.IsCentralSecure = copy.IsCentralSecure;
            m_HostLicense.Connection.RPCPort = copy.RPCPort;
            m_HostLicense.Connection.RPCSecurePort = copy.RPCSecurePort;
            m_HostLicense.Connection.IsRPCSecure = copy.IsRPCSecure;
            m_HostLicense.Connection.SignonPort = copy.SignonPort;
            m_HostLicense.Connection.SignonSecurePort = copy.SignonSecurePort;
            m_HostLicense.Connection.IsSignonSecure = copy.IsSignonSecure;
        }
    }
}
