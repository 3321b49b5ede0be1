/*
 * Backs the IDE's main window. It owns the solution, the details pane of open views, the runtime
 * client used to run and debug, and the selectors, menus and toolbars, and the constructor wires
 * them together. UI actions arrive through CommandSink registrations; each pairs a can-execute
 * predicate built from license, repository or debugger state with a handler that opens a view, a
 * dialog, an external process or a debugger step. Solution, repository, runtime and collection
 * events come back in through handlers that raise property changes, close or reopen views and show
 * hints. Closing the window runs a fixed chain: an optional exit confirmation, then closing the
 * solution, the runtime and the WPF preview, then releasing the license and detaching the
 * collection handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Controls;
using ixrinia.Designer;
using ixrinia.Fields;
using ixrinia.IDE.Dialogs;
using ixrinia.IDE.NativeTools;
using ixrinia.IDE.Runtimes;
using ixrinia.License;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Runtime;
using ixrinia.Resources;
using ixrinia.SmartFrame;
using ixrinia.Utilities;
using ixrinia.Utilities.Fonts;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;

using FormViewMode = ixrinia.RuntimeClient.Interfaces.FormViewMode;
using BreakPointInfo = ixrinia.Runtime.BreakPointInfo;
namespace ixrinia.IDE
{
    public class DeveloperFrameViewModel : ViewModelBase, IDeveloperFrameViewModel, IWindowCloseCancelable
    {
        private const string MRURegPath = @"Software\ixrinia\newlook\10.6\Designer\Recent";

        /// <summary>
        /// Backing field for Activated. The debugger's show-screen, show-host-screen and
        /// edit-source handlers set it to true, and SetProperty raises each change for bindings.
        /// </summary>
        private bool m_Activated;

        /// <summary>
        /// Filled lazily by AppGraphsMRUList on its first read. The constructor reads that property
        /// for RecentAppGraphsSelector, so the list is created during construction.
        /// </summary>
        private MRUFileList m_RecentAppGraphs;

        /// <summary>
        /// Null until CurrentMood is first read, when it is loaded from the global user settings.
        /// After that the setter stores values directly, so a mood chosen in the feedback dialog is
        /// not reloaded.
        /// </summary>
        private Emotion? m_Emotion;

        private RunnableSearcherViewModel m_RunnableSearcher;

        /// <summary>
        /// Holds the in-process WPF preview window and its runtime client. It stays null until the
        /// first WPF preview. CloseSmartFrame treats null as already closed, and
        /// WpfSmartFramePreview replaces the instance once its window has been closed.
        /// </summary>
        private WpfSmartFrameResources m_SmartFrameResources;

        #region Properties
        /// <summary>
        /// COMPOSITION ROOT ACCESSORS
        /// </summary>
        private HintAssistant HintAssistant => HintAssistant.Current ?? throw new NullReferenceException();

        /// <summary>
        /// Handed to the general settings view when that view is opened.
        /// </summary>
        private ICommonUserConfiguration UserConfiguration { get; }
        /// <summary>
        /// Used by the form verification worker to run verifier steps and conflict dialogs on the
        /// UI thread while the loop itself runs on a background worker.
        /// </summary>
        private IDispatcher Dispatcher { get; }

        /// <summary>
        /// LOCAL PROPERTIES
        /// </summary>
        private bool GroupClose { get; set; }

        /// <summary>
        /// Kept as a property so the observer and the handlers registered on it in the constructor
        /// stay alive as long as this view model.
        /// </summary>
        private PropertyObserver<ISolution> SolutionObserver { get; }
        #endregion

        #region IDeveloperFrameViewModel Properties
        IDetailsPaneViewModel IDeveloperFrameViewModel.DetailsPane => DetailsPane;

        public DetailsPaneViewModel DetailsPane { get; }

        public IDeveloperSolution Solution { get; }

        public IDeveloperMenusViewModel Menus { get; }

        public IDeveloperToolbarsViewModel ToolBars { get; }

        public IOptions Options { get; }

        public IDeveloperRuntimeClient Debugger { get; }

        /// <summary>
        /// Has a public setter and is not assigned in this class. BrowserPreview reads its Uri and
        /// MobilePreview reads its RemoteUri, so it must be set before those commands run.
        /// </summary>
        public DeveloperEmbeddedServer EmbeddedServer { get; set; }

        public IRuntimeEnvironment RuntimeEnvironment => Debugger.RuntimeEnvironment;

        public IBreakPointCollection BreakPoints
        {
            get
            {
                return Solution.BreakPoints;
            }
        }

        public SidRepository Repository
        {
            get
            {
                return Solution.Repository;
            }
        }

        public FormsSelector HostFormsSelector { get; }

        public FormsSelector AddedFormsSelector { get; }

        public FormsSelector MasterFormsSelector { get; }

        public RecentFormsSelector RecentFormsSelector { get; }

        public RunnablesSelector ScriptsSelector { get; }

        public RunnablesSelector MacrosSelector { get; }

        public RecentLogicSelector RecentLogicSelector { get; }

        public RecentAppGraphsSelector RecentAppGraphsSelector { get; }

        public MRUFileList MRUSolutions { get; }

        /// <summary>
        /// Set to true when the debugger asks to show a screen or to edit source. Nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool Activated
        {
            get
            {
                return m_Activated;
            }

            set
            {
                SetProperty(ref m_Activated, value);
            }
        }

        /// <summary>
        /// Composed on each read. With title P, settings file a.ini and the runtime open with
        /// debugging on, the result is "P - [a.ini] (Debugging)". With debugging off it ends in
        /// "(Running)", and with no solution and no runtime it is just "P". The settings file
        /// observer and the debugger's IsRuntimeOpen change both raise a change for this property.
        /// </summary>
        public string WorkingTitle
        {
            get
            {
                var wt = Title;

                // IsSolutionLoaded also requires a valid license, so the file name drops out of
                // the title once the license stops being valid, even while a settings file is
                // still set.
                if (IsSolutionLoaded)
                {
                    wt += " - [" + Solution.SettingsFileName + "]";
                }

                if (Debugger.IsRuntimeOpen)
                {
                    wt += Debugger.IsDebuggingEnabled ? " (Debugging)" : " (Running)";
                }

                return wt;
            }
        }

        public string Icon
        {
            get
            {
                return IsInsightsOnly ? "/ixrinia.IDE.Resources;Component/Graphics/General/Presto.ico" : "/ixrinia.IDE.Resources;Component/Graphics/General/Newlook.ico";
            }
        }

        /// <summary>
        /// Returns a constant false. Icon, InsightsVisibility, IsAppGraphEnabled, RegisterCommands
        /// and OpenAppGraph all branch on it.
        /// </summary>
        public bool IsInsightsOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// App graphs need either the Insights-only mode or a loaded repository that is not a
        /// deployment repository.
        /// </summary>
        public bool IsAppGraphEnabled => IsInsightsOnly || IsDeveloperRepositoryLoaded;

        public Visibility InsightsVisibility => IsInsightsOnly ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// True only when a settings file name is set and the license is valid, so both conditions
        /// gate every command that uses this flag.
        /// </summary>
        public bool IsSolutionLoaded => !string.IsNullOrEmpty(Solution.SettingsFileName) && LicenseSingleton.License.IsValid;

        /// <summary>
        /// Null-tolerant license check used by the new and open solution commands. It returns false
        /// when no license object exists.
        /// </summary>
        public bool IsLicenseValid => LicenseSingleton.License != null && LicenseSingleton.License.IsValid;

        public bool IsRepositoryLoaded => Solution.IsRepositoryLoaded;

        /// <summary>
        /// A deployment repository counts as loaded for running and verifying. The authoring
        /// commands require this stricter flag: new forms, runnables and app graphs, merge, import,
        /// export, the deployment wizard and the previews.
        /// </summary>
        public bool IsDeveloperRepositoryLoaded => IsRepositoryLoaded && !Repository.IsDeployment;

        public string AboutTitle
        {
            get
            {
                string str = UIStrings.MenuAboutProduct;
                return string.Format(str, Title);
            }
        }

        /// <summary>
        /// Registry-backed list of recent app graphs, created on first access and reused
        /// afterwards.
        /// </summary>
        public MRUFileList AppGraphsMRUList
        {
            get
            {
                if (m_RecentAppGraphs == null)
                {
                    const string path = @"Software\ixrinia\newlook\10.6\Recent AppGraphs";
                    m_RecentAppGraphs = new MRURegistryFileList(path, new Registry());
                }

                return m_RecentAppGraphs;
            }
        }

        public string HelpTitle
        {
            get
            {
                string str = UIStrings.MenuProductHelp;
                return string.Format(str, Title);
            }
        }

        public string Title => LicenseSingleton.License.ProductName;
        #endregion

        public event EventHandler RequestCloseWindow;
        public event EventHandler<WindowClosedEventArgs> WindowClosed;

        /// <summary>
        /// Latches to true once the close chain succeeds, so later closing attempts return at once
        /// without asking again.
        /// </summary>
        public bool IsWindowClosed { get; private set; }

        /// <summary>
        /// Its handler sets Cancel on the event arguments to the opposite of ExecuteWindowClosing's
        /// result, so a refused close keeps the window open.
        /// </summary>
        public DelegateCommand<CancelEventArgs> WindowClosingCommand { get; private set; }

        /// <summary>
        /// Runs the close chain at most once successfully. On success, Closed releases the license
        /// and detaches the collection handlers, and then WindowClosed is raised. On refusal
        /// IsWindowClosed stays false, so the next attempt runs the whole chain again, including
        /// the confirmation.
        /// </summary>
        private bool ExecuteWindowClosing()
        {
            if (IsWindowClosed)
            {
                return true;
            }

            IsWindowClosed = InternalCloseWindow();

            if (IsWindowClosed)
            {
                Closed();
                WindowClosed?.Invoke(this, new WindowClosedEventArgs());
            }

            return IsWindowClosed;
        }

        /// <summary>
        /// Raises RequestCloseWindow and reports the state afterwards. The result is true only if
        /// the close chain has succeeded by the time the event's handlers return. With no
        /// subscriber it returns the current flag unchanged.
        /// </summary>
        public bool CloseWindow()
        {
            RequestCloseWindow?.Invoke(this, EventArgs.Empty);
            return IsWindowClosed;
        }

        /// <summary>
        /// Returns true only when every step agrees to close. The confirmation appears only when
        /// settings exist and ConfirmExit is on. A false answer stops here, while a null dialog
        /// result falls through as if confirmed.
        /// </summary>
        private bool InternalCloseWindow()
        {
            if (Solution.Settings != null && Solution.Settings.Preferences.ConfirmExit)
            {
                string message = UIStrings.DoYouWishToExit;
                ConfirmationDialogViewModel content = new ConfirmationDialogViewModel(Title, string.Format(message, Title), UIStrings.Exit, true);
                var result = DetailsPane.ModalDialogService.ShowDialog(content);
                if (result == false)
                {
                    return false;
                }
            }

            // Short-circuit order matters here. If the solution refuses to close, the runtime and
            // the WPF preview are not asked. If the runtime refuses, the preview stays open.
            return CloseSolution() && CloseRuntime() && CloseSmartFrame();
        }

        public ScreenSize ScreenSize
        {

            get
            {
                // Compares the primary screen's width in device-independent units. For example,
                // 1920 gives Large and 1600 gives Standard, and other monitors are not considered.
                return SystemParameters.PrimaryScreenWidth >= 1920 ? ScreenSize.Large : ScreenSize.Standard;

            }
        }

        public ProductUpdater ProductUpdater { get; }

        public Visibility FeedbackVisibility => Visibility.Visible;

        /// <summary>
        /// Each read of these Open* properties builds a new DelegateCommand. Their can-execute
        /// check calls CheckLicense, which can request a license and show an error hint when the
        /// current license fails its check.
        /// </summary>
        public DelegateCommand OpenGeneralSettings => new DelegateCommand(param =>
        {
            ShowGeneralSettings();
        },
        param => CheckLicense());

        public DelegateCommand OpenDisplaySettings => new DelegateCommand(param =>
        {
            ShowDisplaySettings();
        },
        param => CheckLicense());

        public DelegateCommand OpenKeyboardSettings => new DelegateCommand(param =>
        {
            ShowKeyboardSettings();
        },
        param => CheckLicense());

        public DelegateCommand OpenCommandSettings => new DelegateCommand(param =>
        {
            ShowCommandSettings();
        },
        param => CheckLicense());

        public DelegateCommand OpenPreferenceSettings => new DelegateCommand(param =>
        {
            ShowPreferenceSettings();
        },
        param => CheckLicense());

        public DelegateCommand OpenGeneralRules => new DelegateCommand(param =>
        {
            ShowGeneralRules();
        },
        param => CheckLicense());

        public DelegateCommand OpenFilterRules => new DelegateCommand(param =>
        {
            ShowFilterRules();
        },
        param => CheckLicense());

        public DelegateCommand OpenBorderRules => new DelegateCommand(param =>
        {
            ShowBorderRules();
        },
        param => CheckLicense());

        public DelegateCommand OpenSubfileRules => new DelegateCommand(param =>
        {
            ShowSubfileRules();
        },
        param => CheckLicense());

        public DelegateCommand OpenCheckFieldRules => new DelegateCommand(param =>
        {
            ShowCheckFieldRules();
        },
        param => CheckLicense());

        public DelegateCommand OpenComboFieldRules => new DelegateCommand(param =>
        {
            ShowComboFieldRules();
        },
        param => CheckLicense());

        public DelegateCommand OpenPromptButtonRules => new DelegateCommand(param =>
        {
            ShowPromptButtonRules();
        },
        param => CheckLicense());

        public DelegateCommand OpenWebServices => new DelegateCommand(param =>
        {
            ShowWebServices();
        },
        param => CheckLicense());

        public DelegateCommand OpenTransactions => new DelegateCommand(param =>
        {
            ShowTransactions();
        },
        param => CheckLicense());

        public DelegateCommand OpenTests => new DelegateCommand(param =>
        {
            ShowTests();
        },
        param => CheckLicense());

        public DelegateCommand OpenConnections => new DelegateCommand(param =>
        {
            ShowConnections();
        },
        param => CheckLicense());

        /// <summary>
        /// Unlike the settings and rules commands, feedback has no license condition.
        /// </summary>
        public DelegateCommand FeedbackCommand => new DelegateCommand(param =>
        {
            ProvideFeedback();
        });

        /// <summary>
        /// Supplies a registry-backed recent solutions list. The other constructor accepts any
        /// MRUFileList, so a different list can be passed in.
        /// </summary>
        public DeveloperFrameViewModel(IDeveloperSolution solution,
            ICommonUserConfiguration userConfiguration,
            IDispatcher dispatcher)
            :
            this(solution, userConfiguration, dispatcher,
            new MRURegistryFileList(@"Software\ixrinia\newlook\10.6\Designer\Recent\Solutions", new Registry()))
        { 
        }

        /// <summary>
        /// The order of construction matters. Menus and toolbars must exist before Options wraps
        /// them. The details pane must exist before the debugger and the selectors that receive it,
        /// and the debugger before the script, macro and recent logic selectors. MRUSolutions is
        /// assigned before LoadRecentSolutionsMenu reads it, and commands are registered last, once
        /// every predicate's dependencies exist.
        /// </summary>
        public DeveloperFrameViewModel(
            IDeveloperSolution solution,
            ICommonUserConfiguration userConfiguration,
            IDispatcher dispatcher,
            MRUFileList mruSolutionsList)
        {
            Solution = solution;
            // Both repository error events are subscribed before any load, so they catch a failure
            // of the whole repository as well as of single tables. Solution.Repository must
            // already be non-null here.
            Solution.RepositoryLoadError += OnSolutionRepositoryLoadError;
            Solution.Repository.TableLoadError += OnRepositoryLoadError;
            UserConfiguration = userConfiguration;
            Dispatcher = dispatcher;

            Menus = new DeveloperMenusViewModel(this);
            ToolBars = new DeveloperToolBarsViewModel();
            Options = new OptionsViewModel(OptionsSingleton.Options, Menus, ToolBars);

            DetailsPane = new DetailsPaneViewModel(this);
            Debugger = CreateDebugger(dispatcher);

            // Every selector gets the same details pane this class uses, so the views they create
            // land in the same pane.
            HostFormsSelector = new HostFormsSelector(Solution, DetailsPane, Repository);
            AddedFormsSelector = new AddedFormsSelector(Solution, DetailsPane, Repository);
            MasterFormsSelector = new MasterFormsSelector(Solution, DetailsPane, Repository);
            RecentFormsSelector = new RecentFormsSelector(Solution, DetailsPane, Repository);
            ScriptsSelector = new ScriptsSelector(DetailsPane, Debugger, Repository);
            MacrosSelector = new MacrosSelector(DetailsPane, Debugger, Repository);
            RecentLogicSelector = new RecentLogicSelector(DetailsPane, Solution, Debugger);
            RecentAppGraphsSelector = new RecentAppGraphsSelector(Solution, AppGraphsMRUList, DetailsPane);

            // Turns solution property changes into change notifications for this view model's
            // derived properties. A new settings file name refreshes WorkingTitle, and changes in
            // load state refresh the loaded flags that command predicates and bindings read.
            SolutionObserver = new PropertyObserver<ISolution>(Solution);
            SolutionObserver
                .RegisterHandler(
                    p => p.SettingsFileName,
                    x =>
                    {
                        OnPropertyChanged("WorkingTitle");
                    })
                .RegisterHandler(
                    p => p.IsSolutionLoaded,
                    x =>
                    {
                        OnPropertyChanged("IsSolutionLoaded");
                        OnPropertyChanged("IsAppGraphEnabled");
                    })
                .RegisterHandler(
                    p => p.IsRepositoryLoaded,
                    x =>
                    {
                        OnPropertyChanged("IsRepositoryLoaded");
                        OnPropertyChanged("IsDeveloperRepositoryLoaded");
                    });

            // Removed or reset forms and runnables close their open views through these handlers.
            // Closed detaches the same two handlers when the window shuts.
            INotifyCollectionChanged notifyFormsCollectionChanged = Repository.ScreenRecords;
            notifyFormsCollectionChanged.CollectionChanged += OnFormsCollectionChanged;
            notifyFormsCollectionChanged = (INotifyCollectionChanged)Repository.RunnableManager.Runnables;
            notifyFormsCollectionChanged.CollectionChanged += OnRunnablesCollectionChanged;
            // ViewsClosing and ViewsClosed bracket a group close. Together with ViewClosed they
            // run VerifyForms at most once per close action for forms flagged for verification.
            DetailsPane.ViewClosed += OnViewClosed;
            DetailsPane.ViewsClosing += OnViewsClosing;
            DetailsPane.ViewsClosed += OnViewsClosed;

            // Must be assigned before LoadRecentSolutionsMenu, which reads it on the next line.
            MRUSolutions = mruSolutionsList;
            LoadRecentSolutionsMenu();
            LoadBrowserPreviewMenu();
            RegisterCommands();

            // Built from GlobalUserSettings.Instance. CheckForUpdates later calls it with true.
            ProductUpdater = new ProductUpdater(GlobalUserSettings.Instance);
        }

        /// <summary>
        /// Routes every command through CommandSink as a predicate and an executor. In the
        /// Insights-only mode only four commands are registered and the method returns early.
        /// Otherwise the full set follows, with predicates chosen by what each action needs: a
        /// valid license, any loaded repository, a developer repository, a loaded solution, or a
        /// debugger state.
        /// </summary>
        private void RegisterCommands()
        {
            // Created before the early return so window closing works in both modes.
            WindowClosingCommand = new DelegateCommand<CancelEventArgs>(cancelEventArgs =>
                {
                    cancelEventArgs.Cancel = !ExecuteWindowClosing();
                }
            );

            if (IsInsightsOnly)
            {
                CommandSink.RegisterCommand(DeveloperCommands.NewAppGraph, param => true, param => NewAppGraph());
                CommandSink.RegisterCommand(DeveloperCommands.OpenAppGraph, param => true, param => OpenAppGraph());
                CommandSink.RegisterCommand(DeveloperCommands.Exit, param => true, param => Exit());
                CommandSink.RegisterCommand(DeveloperCommands.AboutDeveloper, param => true, param => ShowAboutDeveloperDialog());

                return;
            }

            CommandSink.RegisterCommand(DeveloperCommands.NewSolution, param => IsLicenseValid, param => NewSolution());
            CommandSink.RegisterCommand(ApplicationCommands.Open, param => IsLicenseValid, OpenSolution);
            // Registered with a predicate that is always false, so the command stays disabled even
            // though its executor would close the selected view.
            CommandSink.RegisterCommand(ApplicationCommands.Close, param => false, param => CloseView());

            // The predicate sets the menu text as a side effect and then returns false. The
            // command therefore stays disabled, and its empty executor does not run.
            CommandSink.RegisterCommand(DeveloperCommands.DeleteRepositoryItem, param => CanDeleteRepositoryItem,
                param => { });
            CommandSink.RegisterCommand(DeveloperCommands.CloseSolution, param => CanCloseSolution, param => CloseSolution());

            CommandSink.RegisterCommand(DeveloperCommands.NewForm, param => IsDeveloperRepositoryLoaded, NewForm);
            CommandSink.RegisterCommand(DeveloperCommands.NewHostForm, param => IsDeveloperRepositoryLoaded, param => NewHostForm());
            CommandSink.RegisterCommand(DeveloperCommands.NewAddedForm, param => IsDeveloperRepositoryLoaded, param => NewAddedForm());
            CommandSink.RegisterCommand(DeveloperCommands.NewMasterForm, param => IsDeveloperRepositoryLoaded, param => NewMasterForm());
            CommandSink.RegisterCommand(DeveloperCommands.NewRunnable, param => IsDeveloperRepositoryLoaded, NewRunnable);
            CommandSink.RegisterCommand(DeveloperCommands.NewMacro, param => IsDeveloperRepositoryLoaded, param => NewMacro());
            CommandSink.RegisterCommand(DeveloperCommands.NewScript, param => IsDeveloperRepositoryLoaded, param => NewScript());
            CommandSink.RegisterCommand(DeveloperCommands.NewAppGraph, param => IsDeveloperRepositoryLoaded, param => NewAppGraph());
            CommandSink.RegisterCommand(DeveloperCommands.SaveAll, param => CanSaveAll, param => SaveAll());
            // The recent solution menu items carry the full path as their command parameter.
            // OpenSolution takes that string as the file to open instead of showing a file dialog.
            CommandSink.RegisterCommand(DeveloperCommands.OpenMRUSolution, param => IsLicenseValid, OpenSolution);
            CommandSink.RegisterCommand(DeveloperCommands.OpenAppGraph, param => IsDeveloperRepositoryLoaded, param => OpenAppGraph());
            CommandSink.RegisterCommand(DeveloperCommands.Exit, param => true, param => Exit());
            // The executor does nothing. The command only enables the recent solutions menu when
            // the list has at least one entry.
            CommandSink.RegisterCommand(DeveloperCommands.ShowRecentSolutions, param => IsRecentSolutionsEnabled, param => { });
            CommandSink.RegisterCommand(DeveloperCommands.FindAll, param => true, param => FindAll());

            CommandSink.RegisterCommand(DeveloperCommands.SmartFramePreview, param => CanSmartFramePreview,
                param => SmartFramePreview());
            CommandSink.RegisterCommand(DeveloperCommands.BrowserPreview, param => CanBrowserPreview, BrowserPreview);
            CommandSink.RegisterCommand(DeveloperCommands.MobilePreview, param => CanMobilePreview, param => MobilePreview());
            CommandSink.RegisterCommand(DeveloperCommands.ShowMacroEditorToolBar, param => true, param => ShowMacroEditorToolBar());
            CommandSink.RegisterCommand(DeveloperCommands.ShowDebuggingToolBar, param => true, param => ShowDebuggingToolBar());
            CommandSink.RegisterCommand(DeveloperCommands.ShowBrowserPreviewToolBar, param => true, param => ShowBrowserPreviewToolBar());
            CommandSink.RegisterCommand(DeveloperCommands.ShowAlignToolBar, param => true, param => ShowAlignToolBar());
            CommandSink.RegisterCommand(DeveloperCommands.ShowSpacingToolBar, param => true, param => ShowSpacingToolBar());
            CommandSink.RegisterCommand(DeveloperCommands.ShowOrderToolBar, param => true, param => ShowOrderToolBar());
            CommandSink.RegisterCommand(DeveloperCommands.EnableWpfClient, param => true, param => EnableWpfClient());
            CommandSink.RegisterCommand(DeveloperCommands.RequestTrialLicense, param => true, param => RequestTrialLicense());
            CommandSink.RegisterCommand(DeveloperCommands.ShowStartPage, param => true, param => ShowStartPage());
            CommandSink.RegisterCommand(DeveloperCommands.ShowGetStartedPage, param => true, param => ShowGetStartedPage());
            // These two check License.IsValid directly and do not request a license, unlike the
            // commands that call CheckLicense.
            CommandSink.RegisterCommand(DeveloperCommands.WSDL, param => LicenseSingleton.License.IsValid, param => ShowWsdlBrowserDialog());
            CommandSink.RegisterCommand(DeveloperCommands.DatabaseDescription, param => LicenseSingleton.License.IsValid, param => ShowDatabaseDescriptionDialog());
            CommandSink.RegisterCommand(DeveloperCommands.MergeRepository, param => IsDeveloperRepositoryLoaded, param => MergeRepository());
            CommandSink.RegisterCommand(DeveloperCommands.ExportRepository, param => IsDeveloperRepositoryLoaded, param => ExportRepository());
            CommandSink.RegisterCommand(DeveloperCommands.ImportRepository, param => IsDeveloperRepositoryLoaded, param => ImportRepository());
            CommandSink.RegisterCommand(DeveloperCommands.DeploymentWizard, param => IsDeveloperRepositoryLoaded, param => ShowDeploymentWizard());
            CommandSink.RegisterCommand(DeveloperCommands.VerifyForms, param => IsRepositoryLoaded, param => VerifyForms());
            CommandSink.RegisterCommand(DeveloperCommands.VerifyCompatibility, p => IsRepositoryLoaded, param => DoVerifyCompatibility());
            CommandSink.RegisterCommand(DeveloperCommands.ExpressionBuilder, param => IsSolutionLoaded, param => ShowExpressionBuilderDialog());
            CommandSink.RegisterCommand(DeveloperCommands.Options, param => true, ShowOptionsDialog);

            /*** ABOUT MENU */
            CommandSink.RegisterCommand(ApplicationCommands.Help, param => true, param => ShowDeveloperStudioHelp());
            // CanEnableHints also refreshes the menu item's text and check mark each time WPF
            // requeries it.
            CommandSink.RegisterCommand(DeveloperCommands.EnableHints, param => CanEnableHints, param => EnableHints());
            CommandSink.RegisterCommand(DeveloperCommands.ResetHints, param => HintAssistant.IsHintsEnabled, param => ResetHints());
            CommandSink.RegisterCommand(DeveloperCommands.WhatsNew, param => true, param => ShowWhatsNewHelp());
            CommandSink.RegisterCommand(DeveloperCommands.GettingStartedGuide, param => true, param => ShowGettingStartedGuideHelp());
            CommandSink.RegisterCommand(DeveloperCommands.Support, param => true, param => ShowSupportDialog());
            // The parameter is cast to bool, so this command has to be raised with a boolean.
            // GetLicense raises it with false.
            CommandSink.RegisterCommand(DeveloperCommands.License, param => true, param => ShowLicenseDetails((bool)param));
            CommandSink.RegisterCommand(DeveloperCommands.CheckForUpdates, param => true, param => CheckForUpdates());
            CommandSink.RegisterCommand(DeveloperCommands.AboutDeveloper, param => true, param => ShowAboutDeveloperDialog());

            /*** DEBUGGER COMMANDS */
            CommandSink.RegisterCommand(DebuggerCommands.RunSolution, param => CanRunSolution, param => RunSolution());
            CommandSink.RegisterCommand(DebuggerCommands.DebugSolution, param => CanDebugSolution, param => DebugSolution());
            CommandSink.RegisterCommand(DebuggerCommands.RunWpfSolution, param => CanRunSolution, param => RunWpfSolution());
            CommandSink.RegisterCommand(DebuggerCommands.DebugWpfSolution, param => CanDebugSolution, param => DebugWpfSolution());
            CommandSink.RegisterCommand(DebuggerCommands.ToggleWpfRuntime, param => CanToggleWpfRuntime, param => ToggleWpfRuntime());
            CommandSink.RegisterCommand(DebuggerCommands.BreakDebugging, param => CanBreakDebugging, param => BreakDebugging());
            CommandSink.RegisterCommand(DebuggerCommands.StopDebugging, param => CanStopDebugging, param => StopDebugging());
            CommandSink.RegisterCommand(DebuggerCommands.StepInto, param => CanDebug, param => StepIntoDebugging());
            CommandSink.RegisterCommand(DebuggerCommands.StepOver, param => CanDebug, param => StepOverDebugging());
            CommandSink.RegisterCommand(DebuggerCommands.StepOut, param => CanDebug, param => StepOutDebugging());
            CommandSink.RegisterCommand(DebuggerCommands.ShowNextAction, param => CanDebug, param => ShowNextAction());
            CommandSink.RegisterCommand(DebuggerCommands.ToggleBreakPoint, param => CanToggleBreakPoint, param => ToggleBreakPoint());

            // These handlers take the rule object as their parameter and ignore a parameter of any
            // other type.
            CommandSink.RegisterCommand(DeveloperRuntimeCommands.GotoBorder, param => true, GotoBorder);
            CommandSink.RegisterCommand(DeveloperRuntimeCommands.GotoCheckValue, param => true, GotoCheckValue);
            CommandSink.RegisterCommand(DeveloperRuntimeCommands.GotoFilter, param => true, GotoFilter);
            CommandSink.RegisterCommand(DeveloperRuntimeCommands.GotoSubfileMarker, param => true, GotoSubfileMarker);
            CommandSink.RegisterCommand(DeveloperRuntimeCommands.GotoGeneralRules, param => true, param => ShowGeneralRules());
            CommandSink.RegisterCommand(DeveloperRuntimeCommands.GotoScreenProperty, param => true, GotoScreenProperty);
        }

        /// <summary>
        /// Builds the runtime client and connects its events. Screen requests open form views and
        /// set Activated; edit-source and break events open the matching runnable; state changes
        /// relabel the debug command; IsRuntimeOpen changes refresh WorkingTitle.
        /// </summary>
        private IDeveloperRuntimeClient CreateDebugger(IDispatcher dispatcher)
        {
            var debugger = new DeveloperRuntimeClient(Solution, this, dispatcher, null);
            debugger.ShowScreen += (sender, args) =>
            {
                Activated = true;
                ShowScreen(args.ScreenID, args.Mode);
            };
            debugger.ShowHostScreen += (sender, args) =>
            {
                Activated = true;
                ShowScreen(args.HostScreenData, args.Overrides, args.Mode);
            };
            debugger.EditSource += OnDebuggerEditSource;
            debugger.StateChanged += OnDebuggerStateChanged;
            debugger.BreakOccured += OnDebuggerBreakOccured;
            // Only IsRuntimeOpen is forwarded. The title also shows whether debugging is on, but
            // that part refreshes only together with the runtime open state.
            debugger.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(debugger.IsRuntimeOpen))
                {
                    OnPropertyChanged(nameof(WorkingTitle));
                }
            };

            return debugger;
        }

        #region Details Pane

        /*** Settings Details */

        public void ShowGeneralSettings()
        {
            // General settings is the only settings view reused here. When a view for the current
            // settings object is open, it is brought forward instead of adding a second one.
            var details = DetailsPane.Find(Solution.Settings);

            if (details != null)
            {
                DetailsPane.BringIntoView(details);
                return;
            }

            var settings = new GeneralSettingsViewModel(DetailsPane, Solution.Settings.General, UserConfiguration);
            DetailsPane.Add(settings);
        }

        /// <summary>
        /// The other settings and rules views are added without looking for an open copy. Whether
        /// Add reuses an existing view is left to the details pane.
        /// </summary>
        public void ShowDisplaySettings()
        {
            var settings = new DisplaySettingsViewModel(DetailsPane, Solution.Settings.Display);
            DetailsPane.Add(settings);
        }

        public void ShowKeyboardSettings()
        {
            var settings = new KeyboardDetailsViewModel(DetailsPane, Solution.Settings.Keyboard);
            DetailsPane.Add(settings);
        }

        public void ShowCommandSettings()
        {
            var settings = new CommandsViewModel(DetailsPane, Solution.Settings.Commands);
            DetailsPane.Add(settings);
        }

        public void ShowPreferenceSettings()
        {
            // The preferences are cast to IIniPreferenceSettings, which throws if the settings
            // expose another preferences type.
            var settings = new PreferencesViewModel(DetailsPane, (IIniPreferenceSettings)Solution.Settings.Preferences);
            DetailsPane.Add(settings);
        }

        /*** Logic Details */

        public void ShowGeneralRules()
        {
            var rules = new GeneralRulesViewModel(DetailsPane, Repository.General, Repository.Categories, Repository.Policies, Repository.ChangeManagementRules);
            DetailsPane.Add(rules);
        }

        /// <summary>
        /// Returns the added view so GotoFilter can select an item in it right after opening. The
        /// border, subfile and check field versions follow the same pattern.
        /// </summary>
        public FiltersViewModel ShowFilterRules()
        {
            var rules = new FiltersViewModel(DetailsPane, Repository.Filters);
            DetailsPane.Add(rules);
            return rules;
        }

        /// <summary>
        /// A parameter that is not a Filter, including null, is ignored.
        /// </summary>
        public void GotoFilter(object obj)
        {
            var filter = obj as Filter;

            if (null != filter)
            {
                ShowFilterRules().Select(filter);
            }
        }

        public BordersViewModel ShowBorderRules()
        {
            var rules = new BordersViewModel(DetailsPane, Repository.Borders);
            DetailsPane.Add(rules);
            return rules;
        }

        public void GotoBorder(object obj)
        {
            var border = obj as Border;

            if (null != border)
            {
                ShowBorderRules().Select(border);
            }
        }

        public SubfilesViewModel ShowSubfileRules()
        {
            var rules = new SubfilesViewModel(DetailsPane, Repository.Subfiles);
            DetailsPane.Add(rules);
            return rules;
        }

        public void GotoSubfileMarker(object obj)
        {
            var subfileMarker = obj as SubMarker;

            if (null != subfileMarker)
            {
                ShowSubfileRules()?.Select(subfileMarker);
            }
        }

        public CheckFieldsViewModel ShowCheckFieldRules()
        {
            var rules = new CheckFieldsViewModel(DetailsPane, Repository.CheckFields);
            DetailsPane.Add(rules);
            return rules;
        }

        public void GotoCheckValue(object obj)
        {
            var checkValue = obj as CheckValue;

            if (null != checkValue)
            {
                ShowCheckFieldRules()?.Select(checkValue);
            }
        }

        public void ShowComboFieldRules()
        {
            var rules = new ComboFieldsViewModel(DetailsPane, Repository.ComboFields);
            DetailsPane.Add(rules);
        }

        public void ShowPromptButtonRules()
        {
            var rules = new PromptButtonsViewModel(DetailsPane, Repository.PromptButtons);
            DetailsPane.Add(rules);
        }

        public void ShowWebServices()
        {
            var rules = new WebServicesViewModel(DetailsPane, Repository.WebServices);
            DetailsPane.Add(rules);
        }

        public void ShowTransactions()
        {
            var rules = new TransactionsViewModel(DetailsPane, Repository.Transactions);
            DetailsPane.Add(rules);
        }

        public void ShowTests()
        {
            var tests = new TestsDetailsViewModel(DetailsPane, Solution);
            DetailsPane.Add(tests);
        }

        public void ShowConnections()
        {
            var rules = new ConnectionsViewModel(DetailsPane, Repository.ConnectionManager);
            DetailsPane.Add(rules);
        }

        /// <summary>
        /// Shows the modal feedback dialog with a verbose trace logger and a new HTTP handler. Only
        /// an accepted dialog updates CurrentMood, and that in turn refreshes CurrentMoodImage.
        /// </summary>
        public void ProvideFeedback()
        {
            var dialog = new FeedbackDialogViewModel(GlobalUserSettings.Instance,
                                                     LicenseSingleton.License,
                                                     new TraceLogger(TraceMode.Verbose),
                                                     new HttpClientHandler());

            if (DetailsPane.ModalDialogService.ShowDialog(dialog) == true)
            {
                CurrentMood = dialog.Mood;
            }
        }

        /// <summary>
        /// The mood is loaded lazily. The setter passes CurrentMoodImage to SetProperty as an extra
        /// property name, so the icon follows each new mood.
        /// </summary>
        public Emotion CurrentMood
        {
            get
            {
                if (!m_Emotion.HasValue)
                {
                    m_Emotion = FeedbackDialogViewModel.LoadMood(GlobalUserSettings.Instance);
                }

                return m_Emotion.Value;
            }

            set
            {
                SetProperty(ref m_Emotion, value, @"CurrentMoodImage");
            }
        }

        /// <summary>
        /// Maps the mood to an icon in the resources assembly through a pack URI. Any value other
        /// than the three named moods falls back to the grey icon, and a new ImageSource is built
        /// on every read.
        /// </summary>
        public ImageSource CurrentMoodImage
        {
            get
            {
                string fileName = null;

                switch (CurrentMood)
                {
                    case Emotion.Sad:
                        fileName = @"Sad.ico";
                        break;

                    case Emotion.Meh:
                        fileName = @"Meh.ico";
                        break;

                    case Emotion.Happy:
                        fileName = @"Happy.ico";
                        break;

                    default:
                        fileName = @"HappyGrey.ico";
                        break;
                }

                var converter = new ImageSourceConverter();
                return (ImageSource) converter.ConvertFromString(@"pack://application:,,,/ixrinia.IDE.Resources;component/Graphics/Smilies/" + fileName);
            }
        }
        #endregion

        /// <summary>
        /// Returns the runtime client's own close result. A runtime that refuses to close therefore
        /// blocks closing the solution and the window.
        /// </summary>
        public bool CloseRuntime()
        {
            return Debugger.CloseWindow();
        }

        public bool CloseSmartFrame()
        {
            // With no WPF preview created yet there is nothing to close, so the null case counts
            // as success.
            return m_SmartFrameResources?.RuntimeClient.CloseWindow() ?? true;
        }

        /// <summary>
        /// Requests a license and reports success. A pre-trial license fails silently. Any other
        /// failure first opens the license details view in non-trial mode through the License
        /// command, then shows an error hint whose text depends on the result code. Result codes
        /// not listed keep the generic message.
        /// </summary>
        public bool GetLicense()
        {
            LicenseResult result = LicenseSingleton.License.RequestResult();

            if (result == LicenseResult.Success)
            {
                return true;
            }

            if (LicenseSingleton.License.IsPreTrial())
            {
                return false;
            }

            // handled is not read; the command runs only for its effect of opening the license
            // view.
            CommandSink.ExecuteCommand(DeveloperCommands.License, false, out bool handled);

            string message = "Cannot request license.";

            switch (result)
            {
                case LicenseResult.IncorrectSignature:
                    message = "Invalid certificate.";
                    break;

                case LicenseResult.Invalid:
                    message = "Invalid username or password.";
                    break;

                case LicenseResult.NewPwdInvalid:
                    message = "Invalid new password.";
                    break;

                case LicenseResult.UserSuspended:
                    message = "User ID Suspended.";
                    break;

                case LicenseResult.TimedOut:
                    message = "'nlhlm.exe' not running.";
                    break;

                case LicenseResult.NeedUserData:
                    message = StringResource.Load(Resources.Strings.LINKPARMS8828);
                    break;

                case LicenseResult.PasswordExpired:
                    message = "Password expired.";
                    break;

                case LicenseResult.UsageLimit:
                    message = "Usage limit reached.";
                    break;
            }

            DetailsPane.HintAssistantService.ShowError(message);
            return false;
        }

        /// <summary>
        /// Tries the quick check first, then a full request. When both fail, it raises changes for
        /// the loaded flags and asks WPF to requery every command, so UI gated on the license
        /// updates at once rather than on the next input event.
        /// </summary>
        public bool CheckLicense()
        {
            if (LicenseSingleton.License.Check())
            {
                return true;
            }

            if (GetLicense())
            {
                return true;
            }

            OnPropertyChanged(@"IsSolutionLoaded");
            OnPropertyChanged(@"IsRepositoryLoaded");
            OnPropertyChanged(@"IsDeveloperRepositoryLoaded");
            OnPropertyChanged(@"IsAppGraphEnabled");
            CommandManager.InvalidateRequerySuggested();

            return false;
        }

        /// <summary>
        /// A reset closes every view related to form screens. A remove closes only the view of the
        /// first removed form; its change state is set to HasNotChanged before Close is called.
        /// </summary>
        private void OnFormsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NotifyCollectionChangedAction.Reset == e.Action)
            {
                DetailsPane.CloseRelatedViews(typeof(ixrinia.ApplicationContext.Screen));
            }

            if (NotifyCollectionChangedAction.Remove == e.Action)
            {
                // Only OldItems[0] is used. The view is looked up by the form's ScreenID, while
                // Close is given the record itself.
                ScreenRecord removedForm = (ScreenRecord)e.OldItems[0];
                var formDetails = DetailsPane.Find(removedForm.ScreenID);
                if (formDetails != null)
                {
                    formDetails.ChangeState = EnumChanged.HasNotChanged;
                    DetailsPane.Close(removedForm);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the forms handler, for scripts and macros.
        /// </summary>
        private void OnRunnablesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (DetailsPane == null)
            {
                return;
            }

            if (NotifyCollectionChangedAction.Reset == e.Action)
            {
                DetailsPane.CloseRelatedViews(typeof(Runnable));
            }

            if (NotifyCollectionChangedAction.Remove == e.Action)
            {
                Runnable removedRunnable = e.OldItems[0] as Runnable;
                var runnableDetails = DetailsPane.Find(removedRunnable);

                if (runnableDetails != null)
                {
                    runnableDetails.ChangeState = EnumChanged.HasNotChanged;
                    DetailsPane.Close(removedRunnable);
                }
            }
        }

        /// <summary>
        /// Handles verification for a single closed view. During a group close it returns at once
        /// and leaves OnViewsClosed to verify once for the whole group.
        /// </summary>
        private void OnViewClosed(object sender, ViewClosedEventArgs args)
        {
            if (GroupClose)
            {
                return;
            }

            if (VerificationRequiredForView(args.View))
            {
                CommandSink.ExecuteCommand(DeveloperCommands.VerifyForms, null, out bool handled);
            }
        }

        /// <summary>
        /// Returns true for a form view whose VerifyFormsRequired flag is set, and clears that
        /// flag. Each flagged view therefore triggers verification only once.
        /// </summary>
        private bool VerificationRequiredForView(IDetailsViewModel view)
        {
            if (view is FormDetailsViewModel formDetailsViewModel &&
                formDetailsViewModel.VerifyFormsRequired)
            {
                formDetailsViewModel.VerifyFormsRequired = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks the start of a group close, so OnViewClosed skips its per-view verification until
        /// OnViewsClosed resets the flag.
        /// </summary>
        private void OnViewsClosing(object sender, ViewsClosingEventArgs args)
        {
            GroupClose = true;
        }

        /// <summary>
        /// Visits every closed view without stopping at the first match, so every view's flag is
        /// cleared, then runs VerifyForms at most once. For example, closing three views, two of
        /// them flagged, runs it once and clears both flags.
        /// </summary>
        private void OnViewsClosed(object sender, ViewsClosedEventArgs args)
        {
            bool verifyForms = false;

            foreach (IDetailsViewModel view in args.Views)
            {
                if (VerificationRequiredForView(view))
                {
                    verifyForms = true;
                }
            }

            if (verifyForms)
            {
                CommandSink.ExecuteCommand(DeveloperCommands.VerifyForms, null, out bool handled);
            }

            // Reset last, so views closed one at a time after the group verify again as usual.
            GroupClose = false;
        }

        /// <summary>
        /// Handles a failed repository load. It closes the settings and rules views, the runtime
        /// and the WPF preview, reopens general settings when settings were read, and shows an
        /// error box. The exception's message, when non-empty, is appended on its own line.
        /// </summary>
        private void OnSolutionRepositoryLoadError(object sender, RepositoryLoadErrorArgs repositoryLoadErrorArgs)
        {
            Exception loadException = repositoryLoadErrorArgs.LoadException;

            DetailsPane.CloseAllSettings();
            DetailsPane.CloseAllRules();
            CloseRuntime();
            CloseSmartFrame();

            if (Solution.Settings != null)
            {
                ShowGeneralSettings();
            }

            string errorMessage = UIStrings.UnableToLoadRepository;
            if (!string.IsNullOrEmpty(loadException.Message))
            {
                errorMessage += "\n" + loadException.Message;
            }

            DetailsPane.MessageBoxService.Show(errorMessage, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void OnRepositoryLoadError(object sender, EventArgs e)
        {
            // The sender carries the failing table's DbTableID rather than an object. The form
            // table gets a hint whose action repairs invalid forms. Each other listed table gets a
            // hint whose action opens the matching rules view, and unlisted tables are ignored.
            switch ((DbTableID) sender)
            {
                default:
                    return;

                case DbTableID.ScreenTable:
                    HintAssistant.ShowError("HintCorruptedForms", () => { Solution.Repository.ScreenRecords.FixInvalidForms(); });
                    break;

                case DbTableID.BorderTable:
                    HintAssistant.ShowError("HintCorruptedDbItems", () => { OpenBorderRules.Execute(null); });
                    break;

                case DbTableID.CheckValueTable:
                    HintAssistant.ShowError("HintCorruptedDbItems", () => { OpenCheckFieldRules.Execute(null); });
                    break;

                case DbTableID.ConnectionStringTable:
                    HintAssistant.ShowError("HintCorruptedDbItems", () => { OpenConnections.Execute(null); });
                    break;

                case DbTableID.FilterTable:
                    HintAssistant.ShowError("HintCorruptedDbItems", () => { OpenFilterRules.Execute(null); });
                    break;

                case DbTableID.SubMarkerTable:
                    HintAssistant.ShowError("HintCorruptedDbItems", () => { OpenSubfileRules.Execute(null); });
                    break;

                case DbTableID.TransMarkerTable:
                    HintAssistant.ShowError("HintCorruptedDbItems", () => { OpenTransactions.Execute(null); });
                    break;

                case DbTableID.WebServiceTable:
                    HintAssistant.ShowError("HintCorruptedDbItems", () => { OpenWebServices.Execute(null); });
                    break;
            }
        }

        private void Closed()
        {
            // Runs only after a successful close chain, so the license is released once per
            // window.
            LicenseSingleton.License.Release();

            // Mirrors the subscriptions made in the constructor.
            INotifyCollectionChanged notifyFormsCollectionChanged = Repository.ScreenRecords;
            notifyFormsCollectionChanged.CollectionChanged -= OnFormsCollectionChanged;
            notifyFormsCollectionChanged = (INotifyCollectionChanged)Repository.RunnableManager.Runnables;
            notifyFormsCollectionChanged.CollectionChanged -= OnRunnablesCollectionChanged;
        }

        /// <summary>
        /// Brings the window forward and opens the runnable at the location named in the break
        /// information.
        /// </summary>
        private void OnDebuggerEditSource(object sender, BreakEventArgs args)
        {
            Activated = true;
            ShowRunnable(args.BreakPointInfo);
        }

        private void OnDebuggerStateChanged(object sender, StateChangedEventArgs args)
        {
            // Update Continue always to be next to the toolbar command.
            ShowContinueMenuItem(args.DebugState != DebugState.Normal);

            // ShowRunnable returns unless the state is Break, so only a stop at a breakpoint or
            // after a step opens the source.
            ShowRunnable();
        }

        private void OnDebuggerBreakOccured(object sender, BreakEventArgs e)
        {
            ShowRunnable();
        }

        /// <summary>
        /// Opens the source of the current stop location, but only while the debugger is in Break
        /// state.
        /// </summary>
        private void ShowRunnable()
        {
            if (DebugState.Break != Debugger.CurrentDebugState)
            {
                return;
            }

            var info = Debugger.GetBreakPointInfo();
            ShowRunnable(info);
        }

        void IDeveloperFrameViewModel.ShowRunnable(Runnable runnable, int line)
        {
            ShowRunnable(runnable, line);
        }

        /// <summary>
        /// Reuses an open view for the runnable if there is one. Otherwise it creates one through
        /// the script or macro selector, chosen by IsScript, and adds it. It then moves to the
        /// given line in either case. The result is null when the selector returns something other
        /// than a RunnableDetailsViewModel.
        /// </summary>
        public RunnableDetailsViewModel ShowRunnable(Runnable runnable, int line)
        {
            RunnableDetailsViewModel viewModel;
            IDetailsViewModel detailsViewModel = DetailsPane.Find(runnable);

            if ((viewModel = detailsViewModel as RunnableDetailsViewModel) != null)
            {
                DetailsPane.BringIntoView(viewModel);
            }
            else
            {
                if (runnable.IsScript)
                {
                    viewModel = ScriptsSelector.CreateDetailsViewModel(runnable) as RunnableDetailsViewModel;
                }
                else
                {
                    viewModel = MacrosSelector.CreateDetailsViewModel(runnable) as RunnableDetailsViewModel;
                }

                DetailsPane.Add(viewModel);
            }

            viewModel?.GotoLine(line);
            return viewModel;
        }

        private void ShowRunnable(BreakPointInfo breakPointInfo)
        {
            // Nothing happens when the break has no script name, or when the name matches no
            // runnable.
            if (string.IsNullOrEmpty(breakPointInfo.ScriptName))
            {
                return;
            }

            var runnable = Repository.RunnableManager.Find(breakPointInfo.ScriptName);

            if (runnable == null)
            {
                return;
            }

            var runnableViewModel = ShowRunnable(runnable, (int)breakPointInfo.CurrentLine);

            // With debugging on, the opened view's instruction pointer is marked for the Break
            // state.
            if (Debugger.IsDebuggingEnabled)
            {
                runnableViewModel.UpdateInstructionPointer(DebugState.Break);
            }
        }

        /// <summary>
        /// The dialog's source solution defaults to Default.ini under the data base path.
        /// CopySolution runs and the new solution opens only after an accepted dialog and a
        /// successful close of the current solution. Errors from the copy or the open become an
        /// error hint.
        /// </summary>
        private void NewSolution()
        {
            var viewModel = new NewSolutionDialogViewModel(DetailsPane.FileDialogService,
                                                           DetailsPane.ModalDialogService);
            viewModel.OldSolutionFileName = Path.Combine(ixrinia.Utilities.DataPathResolver.BasePath, "Default.ini");

            bool? result = DetailsPane.ModalDialogService.ShowDialog(viewModel);

            // A cancelled dialog, a null result or a refusal to close the current solution leaves
            // everything as it was.
            if (result.HasValue)
            {
                if (result == true &&
                    CloseSolution())
                {
                    try
                    {
                        viewModel.CopySolution();

                        using (new WaitCursor())
                        {
                            OpenSolutionAndUpdateMRUSolutionsList(viewModel.NewSolutionFileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        HintAssistant.ShowError(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Expects a FormsSelector as parameter; any other parameter does nothing. The selector
        /// bar's active item is cleared before the new form view is created.
        /// </summary>
        private void NewForm(object parameter)
        {
            if (!CheckLicense())
            {
                return;
            }

            if (!(parameter is FormsSelector selector))
            {
                return;
            }

            using (new WaitCursor())
            {
                // The main window is cast to DeveloperFrame; the null-conditional access skips the
                // reset when there is no main window.
                DeveloperSelectorBar developerSelectorBar = ((DeveloperFrame)Application.Current.MainWindow)?.selectorBar;

                if (developerSelectorBar != null)
                {
                    developerSelectorBar.selectorBar.ActiveItem = null;
                }

                CreateNewFormView(selector);
            }
        }

        private void NewHostForm()
        {
            if (!CheckLicense())
            {
                return;
            }

            CreateNewFormView(HostFormsSelector);
        }

        private void NewAddedForm()
        {
            if (!CheckLicense())
            {
                return;
            }

            CreateNewFormView(AddedFormsSelector);
        }

        private void NewMasterForm()
        {
            if (!CheckLicense())
            {
                return;
            }

            CreateNewFormView(MasterFormsSelector);
        }

        /// <summary>
        /// Follows the same flow as NewForm for scripts and macros, and accepts any SelectorBase.
        /// </summary>
        private void NewRunnable(object parameter)
        {
            if (!CheckLicense())
            {
                return;
            }

            if (!(parameter is SelectorBase selector))
            {
                return;
            }

            using (new WaitCursor())
            {
                DeveloperSelectorBar developerSelectorBar = ((DeveloperFrame)Application.Current.MainWindow)?.selectorBar;

                if (developerSelectorBar != null)
                {
                    developerSelectorBar.selectorBar.ActiveItem = null;
                }

                CreateNewAutomationView(selector);
            }
        }

        private void NewMacro()
        {
            if (!CheckLicense())
            {
                return;
            }

            CreateNewAutomationView(MacrosSelector);
        }

        private void NewScript()
        {
            if (!CheckLicense())
            {
                return;
            }

            CreateNewAutomationView(ScriptsSelector);
        }

        private void NewAppGraph()
        {
            if (!CheckLicense())
            {
                return;
            }

            var selector = RecentAppGraphsSelector;
            object argItem = selector.NewItem();
            DetailsViewModel details = selector.CreateDetailsViewModel(argItem);
            // New app graphs start as HasChanged. New scripts and macros start as HasNeverChanged,
            // and new forms keep the form view's default state.
            details.ChangeState = EnumChanged.HasChanged;
            DetailsPane.Add(details);
        }

        /// <summary>
        /// Shared by Open and the recent solution entries. A string parameter is taken as the
        /// settings path. Anything else shows an open dialog for .ini files in the data base path,
        /// and cancelling it does nothing. The current solution must close before the new one is
        /// opened.
        /// </summary>
        private void OpenSolution(object parameter)
        {
            string inputPath;

            if (parameter is string s)
            {
                inputPath = s;
            }
            else
            {
                var dialog =
                    new CommonFileDialog(FileDialogAction.Open) { Title = @"Select a settings file" };

                dialog.Filters.Add(new CommonFileDialog.FileFilter(@"Settings Files (*.ini)", "*.ini"));
                dialog.Filters.Add(new CommonFileDialog.FileFilter(@"All Files (*.*)", @"*.*"));
                dialog.DefaultExtension = "*.ini";
                dialog.InitialDirectory = DataPathResolver.BasePath;

                if (!dialog.ShowOpenDialog(Application.Current.MainWindow))
                {
                    return;
                }

                inputPath = dialog.FileName;
            }

            using (new WaitCursor())
            {
                if (CloseSolution())
                {
                    OpenSolutionAndUpdateMRUSolutionsList(inputPath);
                }
            }
        }

        /// <summary>
        /// The assignment comes first, so an exception from it skips the recent list update and
        /// goes to the error hint that names the file. On success with a non-empty name, the file
        /// goes into the recent list and the list is saved. The menu is then rebuilt, a
        /// compatibility reminder is registered, and a read-only settings file produces a warning.
        /// </summary>
        private void OpenSolutionAndUpdateMRUSolutionsList(string filename)
        {
            try
            {
                Solution.SettingsFileName = filename;

                if (!string.IsNullOrEmpty(filename))
                {
                    MRUSolutions.Add(filename, false);
                    MRUSolutions.Save();
                    LoadRecentSolutionsMenu();
                    // DoVerifyCompatibility is passed in as the action that opens the
                    // compatibility report.
                    CompatibilityVerifier.RemindUser(Solution, DoVerifyCompatibility);

                    if (File.Exists(filename))
                    {
                        var fileInfo = new FileInfo(filename);
                        if (fileInfo.IsReadOnly)
                        {
                            HintAssistant.ShowWarning(string.Format(UIStrings.ReadOnlyIniWarning, filename));
                        }
                    }

                }
                else
                {
                    MRUSolutions.Remove(Solution.SettingsFileName);
                    MRUSolutions.Save();
                    LoadRecentSolutionsMenu();
                }
            }
            catch (Exception ex)
            {
                HintAssistant.ShowError("Unabled to open solution '" + filename + "'.\n\n" + ex.Message);
            }
        }

        /// <summary>
        /// In the normal mode the dialog starts in the solution's folder, with a .nlapp name that
        /// matches the solution. If the settings hold a last loaded app graph, that name replaces
        /// the default. An accepted dialog opens the chosen file in a new app graph view.
        /// </summary>
        private void OpenAppGraph()
        {
            IUserSettings userSettings = null;
            string initialDirectory = "";
            string filename = "";

            if (!IsInsightsOnly)
            {
                userSettings = Solution.UserSettings;
                initialDirectory = Path.GetDirectoryName(Solution.SettingsFileName);
                filename = Path.GetFileNameWithoutExtension(Solution.SettingsFileName) + ".nlapp";
            }

            var dialog =
                new CommonFileDialog(FileDialogAction.Open)
                {
                    Title = UIStrings.MenuOpenAppGraph, 
                    DefaultExtension = "*.nlapp", 
                    MultiSelect = true,
                    InitialDirectory = initialDirectory,
                    FileName = filename
                };

            dialog.Filters.Add(new CommonFileDialog.FileFilter(@"Application Graphs", "*.nlapp"));
            dialog.Filters.Add(new CommonFileDialog.FileFilter(@"All Files (*.*)", "*.*"));

            // userSettings stays null in the Insights-only mode.
            ApplicationGraphSettings applicationGraphSettings = new ApplicationGraphSettings(userSettings);
            if (!string.IsNullOrEmpty(applicationGraphSettings.LastLoadedFile))
            {
                dialog.FileName = applicationGraphSettings.LastLoadedFile;
            }

            if (dialog.ShowOpenDialog(Application.Current.MainWindow))
            {
                var selector = RecentAppGraphsSelector;
                var details = selector.CreateDetailsViewModel(dialog.FileName);
                DetailsPane.Add(details);
            }
        }

        /// <summary>
        /// Closes the selected view, if any. It is reached only through the Close command, whose
        /// predicate is false.
        /// </summary>
        private void CloseView()
        {
            var details = DetailsPane.SelectedItem;

            if (details != null)
            {
                DetailsPane.Close(details);
            }
        }

        /// <summary>
        /// A solution can be closed whenever a settings file name is set, even when its repository
        /// failed to load.
        /// </summary>
        private bool CanCloseSolution
        {
            get
            {
                return !string.IsNullOrEmpty(Solution.SettingsFileName);
            }
        }

        private bool CloseSolution()
        {
            using (new WaitCursor())
            {
                // Returns early when either the runtime or the smart frame refuses to close.
                // Both are asked again below, after the open views are closed.
                if (!CloseRuntime() || !CloseSmartFrame())
                {
                    return false;
                }

                // The start page is spared from the solution close. FirstOrDefault yields null
                // when no start page is open, and that null goes to CloseAllBut as it is.
                var startPage = DetailsPane.Items.Where(view => view.Match(typeof(StartPageViewModel))).FirstOrDefault();
                // Succeeds only when every view except the start page has closed and the runtime
                // and the WPF preview have agreed to close again.
                bool closedAll = DetailsPane.CloseAllBut(startPage) && CloseRuntime() && CloseSmartFrame();

                if (closedAll)
                {
                    // Clearing the name makes IsSolutionLoaded and CanCloseSolution false, and
                    // through the observer it refreshes the title.
                    Solution.SettingsFileName = null;
                }

                return closedAll;
            }
        }

        /// <summary>
        /// Enabled when the license is valid and at least one open view has a change state other
        /// than HasNotChanged and can save. HasNeverChanged counts as a change here, so brand-new
        /// items enable Save All.
        /// </summary>
        private bool CanSaveAll
        {
            get
            {
                bool canSaveAll = false;

                if (LicenseSingleton.License.IsValid)
                {
                    foreach (var details in DetailsPane.Items)
                    {
                        if (details.ChangeState != EnumChanged.HasNotChanged &&
                            details.CanSave)
                        {
                            canSaveAll = true;
                            break;
                        }
                    }
                }

                return canSaveAll;
            }
        }

        private void SaveAll()
        {
            if (!CheckLicense())
            {
                return;
            }

            DetailsPane.SaveAll();
        }

        private void Exit()
        {
            RequestCloseWindow?.Invoke(this, EventArgs.Empty);
        }

        private bool CanDeleteRepositoryItem
        {
            get
            {
                IMenuItemViewModel deleteItemMenuItem = Menus.FileMenu.Find("miDeleteRepositoryItem");

                deleteItemMenuItem.Text = UIStrings.MenuDeleteItem;

                return false;
            }
        }

        /// <summary>
        /// Created once and reused, so every Find All dialog gets the same searcher instance.
        /// </summary>
        private RunnableSearcherViewModel RunnableSearcher => m_RunnableSearcher ?? (m_RunnableSearcher = new RunnableSearcherViewModel());

        private void FindAll()
        {
            DetailsPane.ModelessDialogService.Show(new FindAllDialogViewModel(RunnableSearcher, Solution.RunnableManager));
        }

        /// <summary>
        /// Each toolbar command flips its Options flag; the options are not saved here.
        /// </summary>
        private void ShowMacroEditorToolBar()
        {
            Options.ShowMacroEditorToolBar = !Options.ShowMacroEditorToolBar;
        }

        private void ShowDebuggingToolBar()
        {
            Options.ShowDebuggingToolBar = !Options.ShowDebuggingToolBar;
        }

        private void ShowBrowserPreviewToolBar()
        {
            Options.ShowBrowserPreviewToolBar = !Options.ShowBrowserPreviewToolBar;
        }

        private void ShowAlignToolBar()
        {
            Options.ShowAlignToolBar = !Options.ShowAlignToolBar;
        }

        private void ShowSpacingToolBar()
        {
            Options.ShowSpacingToolBar = !Options.ShowSpacingToolBar;
        }

        private void ShowOrderToolBar()
        {
            Options.ShowOrderToolBar = !Options.ShowOrderToolBar;
        }

        /// <summary>
        /// Flips the WPF runtime option. Turning it on shows a hint; turning it off shows nothing.
        /// </summary>
        private void EnableWpfClient()
        {
            Options.ShowWpfRuntime = !Options.ShowWpfRuntime;

            if (Options.ShowWpfRuntime)
            {
                HintAssistant.Show("HintWpfRuntimeClient");
            }
        }

        /// <summary>
        /// Returns quietly when the license is invalid. The command predicate checks the same
        /// condition.
        /// </summary>
        private void ShowDatabaseDescriptionDialog()
        {
            if (!LicenseSingleton.License.IsValid)
            {
                return;
            }

            DatabaseDescriptionDialogViewModel dialog = new DatabaseDescriptionDialogViewModel(Solution.ConnectionManager);
            DetailsPane.ModalDialogService.ShowDialog(dialog);
        }

        /// <summary>
        /// Shows the WSDL browser as a modal window owned by the main window, and returns quietly
        /// when the license is invalid.
        /// </summary>
        private void ShowWsdlBrowserDialog()
        {
            if (!LicenseSingleton.License.IsValid)
            {
                return;
            }

            WSDLBrowser browser = new WSDLBrowser();
            WSDLBrowserDialog dialog = new WSDLBrowserDialog
            {
                Owner = Application.Current.MainWindow,
                DataContext = browser,
            };

            dialog.ShowDialog();
        }

        private void MergeRepository()
        {
            if (!CheckLicense())
            {
                return;
            }

            var app = (DeveloperApp) Application.Current;
            // The native merge dialog needs the main window's Win32 handle as its owner. A missing
            // main window throws InvalidOperationException before the try. Errors from the dialog
            // itself are shown in a message box.
            var windowInteropHelper = new WindowInteropHelper(app.MainWindow ?? throw new InvalidOperationException());
            IntPtr mainWindowHandle = windowInteropHelper.Handle;

            try
            {
                NativeTools.MergeRepository.ShowDialog(mainWindowHandle, Solution.SettingsFileName);
            }
            catch (Exception ex)
            {
                DetailsPane.MessageBoxService.Show(ex.Message, @"Merge Repository Error");
            }
        }

        private void ExportRepository()
        {
            if (!CheckLicense())
            {
                return;
            }

            // Pending rule edits must be saved before export. If saving fails or is declined, the
            // dialog does not open. Import follows the same rule.
            if (!DetailsPane.SaveAllRules())
            {
                return;
            }

            var repositoryExportDialog = new RepositoryExportDialog
            {
                DataContext = new RepositoryExportDialogViewModel(Repository, Solution.UserSettings)
                {
                    ModalDialogService = DetailsPane.ModalDialogService
                },
                Owner = Application.Current.MainWindow
            };

            repositoryExportDialog.ShowDialog();
        }

        private void ImportRepository()
        {
            if (!CheckLicense())
            {
                return;
            }

            if (!DetailsPane.SaveAllRules())
            {
                return;
            }

            var repositoryImportDialog = new RepositoryImportDialog
            {
                DataContext = new RepositoryImportDialogViewModel(Repository, Solution.UserSettings)
                {
                    ModalDialogService = DetailsPane.ModalDialogService
                },
                Owner = Application.Current.MainWindow
            };

            repositoryImportDialog.ShowDialog();
        }

        /// <summary>
        /// The solution must close before the wizard runs, and it is reopened from the remembered
        /// file name afterwards whether the wizard succeeds or throws. If the close is refused,
        /// nothing else happens.
        /// </summary>
        private void ShowDeploymentWizard()
        {
            if (!CheckLicense())
            {
                return;
            }

            // Read before CloseSolution clears it.
            string settingsFileName = Solution.SettingsFileName;
            if (!CloseSolution())
            {
                return;
            }

            try
            {
                DeploymentWizard.ShowDialog();
            }

            catch (Exception ex)
            {
                DetailsPane.MessageBoxService.Show(ex.Message, @"Deployment Wizard Error");
            }

            finally
            {
                OpenSolutionAndUpdateMRUSolutionsList(settingsFileName);
            }
        }

        /// <summary>
        /// Verify that the all format if forms are unique.
        /// </summary>
        private void VerifyForms()
        {
            if (!CheckLicense())
            {
                return;
            }

            // The progress bar spans the verifier's Start to End range and advances one step per
            // reported form. RunWorkerThread runs VerifyFormsWorker with this verifier on a
            // background worker.
            using (ScreenIDVerifier verifier = new ScreenIDVerifier(Repository))
            {
                ProgressDialog dialog = new ProgressDialog();

                dialog.Owner = Application.Current.MainWindow;
                dialog.DialogText = UIStrings.VerifyingForms;
                dialog.IsCancellingEnabled = true;
                dialog.ProgressBarIncrement = 1;
                dialog.progressBar.Minimum = verifier.Start;
                dialog.progressBar.Maximum = verifier.End;
                dialog.RunWorkerThread(verifier, VerifyFormsWorker);
            }
        }

        /// <summary>
        /// Auxiliary class to run on dispatcher thread.
        /// </summary>
        private class VerifyFormArgs : EventArgs
        {
            /// <summary>
            /// Carries the verifier to the UI thread and brings back the result of MoveNext, which
            /// starts out false.
            /// </summary>
            public VerifyFormArgs(ScreenIDVerifier verifier)
            {
                Result = false;
                Verifier = verifier;
            }

            public bool Result { get; set; }

            public ScreenIDVerifier Verifier { get; }
        }

        /// <summary>
        /// Runs on the dispatcher thread, so the verifier advances on the UI thread.
        /// </summary>
        private void VerifyFormHelper(object sender, VerifyFormArgs args)
        {
            args.Result = args.Verifier.MoveNext();
        }

        /// <summary>
        /// Auxiliary class to run on dispatcher thread.
        /// </summary>
        private class ScreenIDConflictArgs : EventArgs
        {
            /// <summary>
            /// Carries one conflict to the dialog. ContinueVerifying starts false, so a dialog that
            /// never sets it stops the verification.
            /// </summary>
            public ScreenIDConflictArgs(ScreenIDVerifier.VerifierResult result)
            {
                Result = result;
                ContinueVerifying = false;
            }

            public ScreenIDVerifier.VerifierResult Result { get; }

            public bool ContinueVerifying { get; set; }
        }

        /// <summary>
        /// Runs on the background worker. Each round advances the verifier on the UI thread and
        /// stops at the end or on a cancel request. It then either shows a conflict dialog for a
        /// form whose ID matches others, or reports progress. For example, four forms with no
        /// conflicts report progress 1, 2, 3 and 4.
        /// </summary>
        private void VerifyFormsWorker(BackgroundWorker worker, ScreenIDVerifier verifier)
        {
            int count = 0;

            while (true)
            {
                var evt = new EventHandler<VerifyFormArgs>(VerifyFormHelper);
                var verifyFormArgs = new VerifyFormArgs(verifier);
                // Invoke blocks until the helper has run at DataBind priority, so Result is set by
                // the time the next line reads it.
                Dispatcher.Invoke(evt, DispatcherPriority.DataBind, worker, verifyFormArgs);
                if (!verifyFormArgs.Result || worker.CancellationPending)
                {
                    break;
                }

                ScreenIDVerifier.VerifierResult result = verifier.Current;

                // A conflict does not advance the progress count. If the user chooses to go on,
                // the next clean form reports the count it would otherwise have reached one step
                // earlier.
                if (result.Matched.Count > 0)
                {
                    var evtConflict = new EventHandler<ScreenIDConflictArgs>(ShowConflictDialog);
                    var conflictArgs = new ScreenIDConflictArgs(result);
                    Dispatcher.Invoke(evtConflict, DispatcherPriority.DataBind, worker, conflictArgs);                    
                    if (!conflictArgs.ContinueVerifying)
                    {
                        return;
                    }
                }
                else
                {
                    count += 1;
                    worker.ReportProgress(count, UIStrings.Checking + " " + result.Current.Name);
                }
                // A null Current after a round also ends the loop.
                if (verifier.Current == null)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Shows only the first matching ID against the current one. The user's choice decides
        /// whether the worker keeps going.
        /// </summary>
        private void ShowConflictDialog(object sender, ScreenIDConflictArgs args)
        {
            ScreenID matchedScreenID = args.Result.Matched[0];
            ScreenID currentScreenID = args.Result.Current;

            ScreenIDConflictDialogViewModel viewModel = new ScreenIDConflictDialogViewModel(this, matchedScreenID, currentScreenID);

            DetailsPane.ModalDialogService.ShowDialog(viewModel);
            args.ContinueVerifying = viewModel.ContinueVerifying;
        }

        /// <summary>
        /// Opens a compatibility report view; it is also the action behind the compatibility
        /// reminder.
        /// </summary>
        private void DoVerifyCompatibility()
        {
            var viewModel = new CompatibilityReportViewModel(DetailsPane, Solution);
            DetailsPane.Add(viewModel);
        }

        /// <summary>
        /// The dialog receives the runtime environment's built-ins.
        /// </summary>
        private void ShowExpressionBuilderDialog()
        {
            if (!CheckLicense())
            {
                return;
            }

            DeveloperApp app = (DeveloperApp)Application.Current;
            ExpressionBuilderDialog dialog = new ExpressionBuilderDialog(RuntimeEnvironment.Builtins);

            dialog.Owner = app.MainWindow;
            dialog.ShowDialog();
        }

        /// <summary>
        /// When called with "UserInformationRequired", the dialog opens on section 1 and cannot be
        /// cancelled. Accepting saves the options. Any other result reloads the options singleton
        /// and reapplies the skin named by Options. In both cases the selector bar's animation then
        /// follows the option.
        /// </summary>
        private void ShowOptionsDialog(object parameter)
        {
            DeveloperApp app = (DeveloperApp) Application.Current;
            OptionsDialog dialog = new OptionsDialog();
            OptionsDialogViewModel viewModel = new OptionsDialogViewModel(Options);

            // A null parameter compares unequal and opens the dialog normally.
            if (string.Equals((string)parameter, "UserInformationRequired"))
            {
                viewModel.ActiveSection = 1;
                viewModel.CanCancel = false;
            }

            dialog.Owner = Application.Current.MainWindow;
            dialog.DataContext = viewModel;
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                Options.Save();
            }
            else
            {
                OptionsSingleton.Reload();
                app.ApplySkin(Options.SkinName);
            }

            DeveloperFrame developerFrame = (DeveloperFrame) app.MainWindow;

            if (developerFrame != null)
            {
                developerFrame.selectorBar.IsAnimationEnabled = Options.AnimateSelectorBar;
            }
        }

        /// <summary>
        /// Builds the help address from a version segment and opens it through OpenInBrowser, which
        /// reports failures as an error hint.
        /// </summary>
        public static void ShowDeveloperStudioHelp()
        {
            const string version = "v10";

            OpenInBrowser("www.docs.example/Help/" + version);
        }

        /// <summary>
        /// Always enabled. The getter keeps the menu item's text and check mark in step with the
        /// hint state each time commands are requeried.
        /// </summary>
        private bool CanEnableHints
        {
            get
            {
                IMenuItemViewModel miEnableHints = Menus.FindMenuItem("helpMenu", "miEnableHints");

                miEnableHints.Text = HintAssistant.IsHintsEnabled ? UIStrings.MenuHintsEnabled : UIStrings.MenuHintsDisabled;
                miEnableHints.IsChecked = HintAssistant.IsHintsEnabled;

                return true;
            }
        }

        private void EnableHints()
        {
            HintAssistant.IsHintsEnabled = !HintAssistant.IsHintsEnabled;
        }

        private void ResetHints()
        {
            HintAssistant.Reset();
        }

        private void ShowWhatsNewHelp()
        {
            const string version = "v10";

            OpenInBrowser("www.docs.example/Help/" + version + "/#What_s_new_in_this_release.htm");
        }

        private void ShowGettingStartedGuideHelp()
        {
            const string version = "v10";

            OpenInBrowser("www.docs.example/Help/" + version + "/#Using_newlook/Using_newlook.htm");
        }

        private void ShowSupportDialog()
        {
            RuntimeClient.Dialogs.SupportDialog dialog = new RuntimeClient.Dialogs.SupportDialog
            {
                Owner = Application.Current.MainWindow,
                DataContext = new RuntimeClient.Dialogs.SupportDialogViewModel(LicenseSingleton.License)
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// trial comes from the License command's boolean parameter.
        /// </summary>
        private void ShowLicenseDetails(bool trial)
        {
            LicenseDetailsViewModel details = new LicenseDetailsViewModel(Solution, DetailsPane);

            details.Trial = trial;
            DetailsPane.Add(details);
        }

        private void CheckForUpdates()
        {
            ProductUpdater.CheckForUpdates(true);
        }

        /// <summary>
        /// The about dialog shows version information built from the current license.
        /// </summary>
        private void ShowAboutDeveloperDialog()
        {
            VersionInformation versionInformation = new VersionInformation(LicenseSingleton.License);

            HelpAboutDialog dialog = new HelpAboutDialog
            {
                DataContext = versionInformation,
                Owner = Application.Current.MainWindow,
            };

            dialog.ShowDialog();
        }

        /*** DEBUGGER COMMANDS */

        private bool CanRunSolution
        {
            // Running needs a loaded repository, deployment ones included, and no runtime already
            // open.
            get
            {
                return IsRepositoryLoaded && !Debugger.IsRuntimeOpen;
            }
        }

        private void RunSolution()
        {
            Debugger.Run(StartMode.StartWithoutDebugging, false);
        }

        private void RunWpfSolution()
        {
            Debugger.Run(StartMode.StartWithoutDebugging, false);
        }

        private bool CanDebugSolution
        {
            get
            {
                // Debug stays enabled during a break because the same command then continues
                // execution.
                return IsRepositoryLoaded && (!Debugger.IsRuntimeOpen || Debugger.CurrentDebugState == DebugState.Break);
            }
        }

        /// <summary>
        /// In Break state this resumes; otherwise it starts the runtime with debugging.
        /// DebugWpfSolution does the same.
        /// </summary>
        private void DebugSolution()
        {
            if (Debugger.CurrentDebugState == DebugState.Break)
            {
                Debugger.Continue();
            }
            else
            {
                Debugger.Run(StartMode.StartWithDebugging, false);
            }
        }

        private void DebugWpfSolution()
        {
            if (Debugger.CurrentDebugState == DebugState.Break)
            {
                Debugger.Continue();
            }
            else
            {
                Debugger.Run(StartMode.StartWithDebugging, false);
            }
        }

        private bool CanToggleWpfRuntime
        {
            get
            {
                // The runtime flavour can be switched only with a developer repository and no
                // runtime open.
                return IsDeveloperRepositoryLoaded && !Debugger.IsRuntimeOpen;
            }
        }

        /// <summary>
        /// Reads the toggle button's checked state, relabels the run and debug commands on both the
        /// menu and the toolbar, and switches the button icon to the matching resource key.
        /// </summary>
        private void ToggleWpfRuntime()
        {
            bool checkStatus = ToolBars.ToggleWpfRuntimeButton.IsChecked;

            Menus.RunSolutionMenuItem.Text = ToolBars.RunSolutionButton.Text =
                checkStatus ? UIStrings.MenuRunSolutionWPF : UIStrings.MenuRunSolution;

            Menus.DebugSolutionMenuItem.Text = ToolBars.DebugSolutionButton.Text =
                checkStatus ? UIStrings.MenuDebugSolutionWPF : UIStrings.MenuDebugSolution;

            ToolBars.ToggleWpfRuntimeButton.IconSource = checkStatus ? "{lookWpfImage}" : "{lookWin32Image}";
        }

        /// <summary>
        /// Stepping and showing the next action need the debugger stopped at a break.
        /// </summary>
        private bool CanDebug
        {
            get
            {
                return DebugState.Break == Debugger.CurrentDebugState;
            }
        }

        private bool CanBreakDebugging
        {
            get
            {
                // Break applies only while debugging is on and the runtime is running. Stop
                // applies while debugging in any state other than Normal.
                return Debugger.IsDebuggingEnabled && DebugState.Running == Debugger.CurrentDebugState;
            }
        }

        private void BreakDebugging()
        {
            Debugger.Break();
        }

        private bool CanStopDebugging
        {
            get
            {
                return Debugger.IsDebuggingEnabled && DebugState.Normal != Debugger.CurrentDebugState;
            }
        }

        private void StopDebugging()
        {
            Debugger.Stop();
        }

        private void StepIntoDebugging()
        {
            Debugger.StepInto();
        }

        private void StepOverDebugging()
        {
            Debugger.StepOver();
        }

        private void StepOutDebugging()
        {
            Debugger.StepOut();
        }

        /// <summary>
        /// Takes the top frame of the call stack. An empty stack or an unknown runnable name does
        /// nothing. An open view is passed to Add again without moving to a line, while a new view
        /// moves to the frame's line before it is added.
        /// </summary>
        private void ShowNextAction()
        {
            var stack = Debugger.GetCallStack();

            if (stack.Length == 0)
            {
                return;
            }

            CallStackFrame curr = stack[0];
            var runnable = Repository.RunnableManager.Find(curr.Runnable);

            if (runnable == null)
            {
                return;
            }

            var details = DetailsPane.Find(runnable);

            if (details != null)
            {
                DetailsPane.Add(details);
                return;
            }

            details = runnable.IsScript ? ScriptsSelector.CreateDetailsViewModel(runnable) : MacrosSelector.CreateDetailsViewModel(runnable);

            if (details is RunnableDetailsViewModel runnableDetails)
            {
                runnableDetails.GotoLine((int)curr.Line);
            }

            DetailsPane.Add(details);
        }

        private bool CanToggleBreakPoint
        {
            get
            {
                // Delegates to the selected runnable view's own command, so toggling is enabled
                // only when that view allows it.
                return DetailsPane.SelectedItem is RunnableDetailsViewModel runnableDetails && runnableDetails.ToggleBreakPointCommand.CanExecute(null);
            }
        }

        private void ToggleBreakPoint()
        {
            if (DetailsPane.SelectedItem is RunnableDetailsViewModel runnableDetails)
            {
                runnableDetails.ToggleBreakPointCommand.Execute(null);
            }
        }

        private bool IsRecentSolutionsEnabled
        {
            get
            {
                // The recent solutions menu is enabled when the list has at least one entry.
                return MRUSolutions.Count != 0;
            }
        }

        /// <summary>
        /// Adds a form view for the selector's new screen, then requeries commands so Save All and
        /// the other predicates see the new view at once.
        /// </summary>
        private void CreateNewFormView(FormsSelector selector)
        {
            var screen = selector.NewItem() as ixrinia.ApplicationContext.Screen;

            DetailsPane.Add(new FormDetailsViewModel(DetailsPane, Solution, screen));
            CommandManager.InvalidateRequerySuggested();
        }

        private void CreateNewAutomationView(SelectorBase selector)
        {
            var runnable = selector.NewItem() as Runnable;
            var details = selector.CreateDetailsViewModel(runnable);
            // HasNeverChanged counts as a pending change in CanSaveAll, so a new script or macro
            // enables Save All.
            details.ChangeState = EnumChanged.HasNeverChanged;
            DetailsPane.Add(details);
        }

        /// <summary>
        /// The recent solutions submenu has a fixed set of child items. The first min(children,
        /// entries) items show entries and the rest are hidden. For example, 4 items and 2 entries
        /// show "_1. ..." and "_2. ..." and hide items 3 and 4; with 6 entries, only the first 4
        /// appear.
        /// </summary>
        private void LoadRecentSolutionsMenu()
        {
            IMenuItemViewModel rootMenu = Menus.FileMenu;
            IMenuItemViewModel recentSolutionsMenu = rootMenu.Find("miRecentSolutions");
            List<MRUFileList.MRUEntry> entries = MRUSolutions.Files.ToList();

            int count = Math.Min(recentSolutionsMenu.Children.Count, entries.Count);
            int i = 0;
            for (; i < count; i++)
            {
                MRUFileList.MRUEntry entry = entries[i];
                IMenuItemViewModel menuItem = recentSolutionsMenu.Children[i];

                // The underscore makes the digit the item's access key. The compact path is
                // displayed, and the full path becomes the command parameter that OpenSolution
                // opens.
                menuItem.Text = @"_" + (i + 1) + @". " + entry.CompactPath;
                menuItem.CommandParameter = entry.FullPath;
                menuItem.IsVisible = true;
            }

            for (; i < recentSolutionsMenu.Children.Count; i++)
            {
                IMenuItemViewModel menuItem = recentSolutionsMenu.Children[i];

                menuItem.IsVisible = false;
            }
        }

        /// <summary>
        /// bShow is true in every state other than Normal, so the debug command reads Continue
        /// while the runtime runs or is stopped. In Normal it shows the WPF or standard debug
        /// label, matching the toggle button.
        /// </summary>
        private void ShowContinueMenuItem(bool bShow)
        {
            bool checkStatus = ToolBars.ToggleWpfRuntimeButton.IsChecked;
            string commonText = checkStatus ? UIStrings.MenuDebugSolutionWPF : UIStrings.MenuDebugSolution;
            Menus.DebugSolutionMenuItem.Text = ToolBars.DebugSolutionButton.Text = bShow ? UIStrings.MenuContinue : commonText;
        }

        /// <summary>
        /// Adds one menu item and one toolbar item per installed browser. Each carries the
        /// browser's command as the parameter for BrowserPreview. Four known browser names get
        /// localized toolbar text, and other browsers keep the built text.
        /// </summary>
        private void LoadBrowserPreviewMenu()
        {
            var menuItemViewModels = new List<MenuItemViewModel>();
            var toolBarItemViewModels = new List<MenuItemViewModel>();
            List<InstalledBrowser> browsers = InstalledBrowser.Enumerate();

            foreach (var browser in browsers)
            {
                var menuItemViewModel = new MenuItemViewModel
                {
                    Text = browser.Name,
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = browser.ImageSource
                    },
                    Command = DeveloperCommands.BrowserPreview,
                    CommandParameter = browser.Command
                };

                menuItemViewModels.Add(menuItemViewModel);

                var toolBarItemViewModel = new ToolBarItemViewModel
                {
                    Text = "Start the solution within " + browser.Name,
                    Command = DeveloperCommands.BrowserPreview,
                    CommandParameter = browser.Command,
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = browser.ImageSource,
                        Width = 16,
                        Height = 16
                    }
                };

                switch (browser.Name)
                {
                    case "Firefox":
                        toolBarItemViewModel.Text = UIStrings.MenuPreviewFirefox;
                        break;
                    case "Google Chrome":
                        toolBarItemViewModel.Text = UIStrings.MenuPreviewChrome;
                        break;
                    case "Internet Explorer":
                        toolBarItemViewModel.Text = UIStrings.MenuPreviewIE;
                        break;
                    case "Safari":
                        toolBarItemViewModel.Text = UIStrings.MenuPreviewSafari;
                        break;
                    default:
                        break;
                }

                toolBarItemViewModels.Add(toolBarItemViewModel);
            }

            Menus.AppendMenuItems(Menus.BrowserPreviewMenu, menuItemViewModels);
            ToolBars.AppendItems(ToolBars.BrowserPreviewToolBar, toolBarItemViewModels);
        }

        private bool CanSmartFramePreview
        {
            get
            {
                return IsDeveloperRepositoryLoaded;
            }
        }

        /// <summary>
        /// With the WPF toggle on, the preview runs in process. Otherwise the configured SmartFrame
        /// address goes to Process.Start, and any failure becomes an error hint.
        /// </summary>
        private void SmartFramePreview()
        {
            if (ToolBars.ToggleWpfRuntimeButton.IsChecked)
            {
                WpfSmartFramePreview();

                return;
            }

            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = Solution.Settings.General.SmartFrameURL
                };

                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                string message = "Unable to start the SmartFrame.\n" +
                                 "\n" +
                                 "Error Details: " + ex.Message;

                HintAssistant.ShowError(message);
            }
        }

        private void WpfSmartFramePreview()
        {
            try
            {
                // ConvertHtaFileName turns the configured address into a local path and is given
                // the message box service. An empty result stops here without a hint.
                string hostUri = SmartFrameWindowViewModel.ConvertHtaFileName(DetailsPane.MessageBoxService, Solution.Settings.General.SmartFrameURL);

                if (string.IsNullOrEmpty(hostUri))
                {
                    return;
                }

                if (!File.Exists(hostUri))
                {
                    HintAssistant.ShowError($"{hostUri} does not exist.");
                    return;
                }

                // An open preview window is focused rather than starting a second one. A closed
                // one is replaced by new resources, which is also what CloseSmartFrame later asks
                // to close.
                if ((m_SmartFrameResources == null) ||
                    m_SmartFrameResources.RuntimeClient.IsWindowClosed)
                {
                    m_SmartFrameResources = new WpfSmartFrameResources(Solution, hostUri);
                    m_SmartFrameResources.RuntimeWindow.Show();
                }
                else
                {
                    m_SmartFrameResources.RuntimeWindow.Focus();
                }
            }
            catch (Exception ex)
            {
                string message = "Unable to start the SmartFrame.\n" +
                                 "\n" +
                                 $"Error Details: {ex.Message}";

                HintAssistant.ShowError(message);
            }
        }

        private bool CanBrowserPreview
        {
            get
            {
                return IsDeveloperRepositoryLoaded;
            }
        }

        /// <summary>
        /// The parameter is the browser command set in LoadBrowserPreviewMenu and is used as the
        /// executable. The embedded server URI is its argument. Any exception here, including one
        /// from a null EmbeddedServer, becomes an error hint.
        /// </summary>
        private void BrowserPreview(object parameter)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = (string)parameter,
                    Arguments = EmbeddedServer.Uri.ToString()
                };

                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                string message = "Unable to start the browser.\n" +
                                 "\n" +
                                 "Error Details: " + ex.Message;

                HintAssistant.ShowError(message);
            }
        }

        private bool CanMobilePreview
        {
            get
            {
                // Mobile preview also needs the option that allows remote access.
                return IsDeveloperRepositoryLoaded && Options.ObderioAllowRemote;
            }
        }

        /// <summary>
        /// Shows the remote address as a QR code. Without a remote address, a message box says the
        /// preview is unavailable.
        /// </summary>
        private void MobilePreview()
        {
            Uri uri = EmbeddedServer.RemoteUri;
            if (uri == null)
            {
                DetailsPane.MessageBoxService.Show(@"Embedded obderio unavailable", @"Mobile Preview Unavailable");
                return;
            }

            EmbeddedServerQRCodeDialogViewModel qrCodeDialogViewModel = new EmbeddedServerQRCodeDialogViewModel
            {
                URL = uri.ToString()
            };

            DetailsPane.ModalDialogService.ShowDialog(qrCodeDialogViewModel);
        }

        private static void OpenInBrowser(string url)
        {
            // Static, so it reaches the hint assistant through HintAssistant.Current and skips the
            // error when there is none, rather than using the throwing instance property.
            InternetBrowserHelper.OpenInBrowser(url, (_, message) => { HintAssistant.Current?.ShowError(message); });
        }

        /*** SCREEN PREVIEW COMMAND */

        public void ShowScreen(ScreenID screenID, FormViewMode mode)
        {
            // A screen opened from the debugger by ID starts as HasNotChanged.
            ShowScreen(screenID, mode, EnumChanged.HasNotChanged);
        }

        /// <summary>
        /// Reuses an open view for the screen ID if there is one. Otherwise it designs the screen
        /// through the screen factory and shows it with the given mode and change state.
        /// </summary>
        public void ShowScreen(ScreenID screenID, FormViewMode mode, EnumChanged changeState)
        {
            var attachedView = DetailsPane.Find(screenID);

            if (attachedView != null)
            {
                DetailsPane.BringIntoView(attachedView);
                return;
            }

            var screen = Solution.ScreenFactory.DesignScreen(screenID);

            ShowDetailsView(screen, mode, changeState);
        }

        private void GotoScreenProperty(object obj)
        {
            // The parameter must be a KeyValuePair of screen and property code; the key is cast to
            // the concrete screen type.
            var thing = (ixrinia.ApplicationContext.Screen)((KeyValuePair<IScreen, int>)obj).Key;

            if (thing == null)
            {
                return;
            }

            FormDetailsViewModel detailsViewModel;

            // When HasPs is set, the screen opens through the override flow on a clone of its host
            // screen data and applied IDs; otherwise it opens by ID in record mode.
            if (thing.HasPs)
            {
                ScreenID[] overrides = thing.HostScreen.AppliedScreenIDs.Cast<ScreenID>().ToArray();
                ShowScreen(thing.HostScreen.ScreenData.Clone(), overrides, FormViewMode.Record);
            }
            else
            {
                ShowScreen(thing.ScreenID, FormViewMode.Record);
            }

            // If no form view is found for this screen object, property selection is skipped.
            // Otherwise the property whose code matches is selected, and code 0 selects nothing.
            if ((detailsViewModel = DetailsPane.Find(thing) as FormDetailsViewModel) != null)
            {
                var propertyGrid = detailsViewModel.DesignerTab.Designer.PropertyGrid;
                int code = ((KeyValuePair<IScreen, int>)obj).Value;

                if (code != 0)
                {
                    var property = propertyGrid.PropertyCollection.Properties.FirstOrDefault(p => p.Code == code);

                    if (property != null)
                    {
                        propertyGrid.SelectedProperty = property;
                    }
                }
            }
        }

        /// <summary>
        /// Need to get the special overrides to this function to work.
        /// </summary>
        public void ShowScreen(HostScreenData hostScreenData, ScreenID[] overrides, FormViewMode mode)
        {
            // The number of overrides picks the path. None designs a new auto-recognized screen
            // marked HasNeverChanged. One asks for confirmation. Several let the user pick one in
            // SelectIDDialog.
            if (overrides.Length == 0)
            {
                var screen = Solution.ScreenFactory.DesignScreen(hostScreenData, RecognitionFlags.AutoRecognize);
                ShowDetailsView(screen, mode, EnumChanged.HasNeverChanged);
                return;
            }

            if (1 == overrides.Length)
            {
                EnumChanged detailsChangedState = EnumChanged.HasNotChanged;

                if (!ShowConfirmIDDialog(overrides[0], hostScreenData, ref detailsChangedState, out var screen))
                {
                    return;
                }

                ShowDetailsView(screen, mode, detailsChangedState);
                return;
            }

            var dialog = new SelectIDDialog
            {
                Owner = Application.Current.MainWindow,
                Overrides = overrides,
            };

            bool? result = dialog.ShowDialog();

            if (result != true)
            {
                return;
            }

            // Picking no override designs a new screen with attempted recognition, marked
            // HasNeverChanged. Picking one designs that override and marks it HasNotChanged.
            if (null == dialog.OverrideForEdit)
            {
                var screen = Solution.ScreenFactory.DesignScreen(hostScreenData, RecognitionFlags.AttemptedRecognition);
                ShowDetailsView(screen, mode, EnumChanged.HasNeverChanged);
                return;
            }

            var overrideIdScreen = Solution.ScreenFactory.DesignScreen(hostScreenData, dialog.OverrideForEdit);
            ShowDetailsView(overrideIdScreen, mode, EnumChanged.HasNotChanged);
        }

        /// <summary>
        /// Shows a dialog to confirm the host screen data with a formatting directive
        /// </summary>
        /// <param name="screenID">to check and fix</param>
        /// <param name="screenData">for the screen</param>
        /// <param name="detailsChangedState">to update</param>
        /// <param name="screen">returned designed screen</param>
        /// <returns>true if successful</returns>
        private bool ShowConfirmIDDialog(ScreenID screenID, HostScreenData screenData, ref EnumChanged detailsChangedState, out ixrinia.ApplicationContext.Screen screen)
        {
            // Dismissing the dialog returns false with screen null. A confirmed ID designs the
            // screen for that ID; a rejected ID leaves the caller with a new screen instead.
            var dialog = new ConfirmIDDialog
                             {
                                 Owner = Application.Current.MainWindow,
                                 DataContext = screenID
                             };
            screen = null;

            bool? result = dialog.ShowDialog();
            if (result != true)
            {
                return false;
            }

            if (dialog.Confirmed)
            {
                screen = Solution.ScreenFactory.DesignScreen(screenData, screenID);
            }
            else
            {
                detailsChangedState = EnumChanged.HasNeverChanged;
                screenID.Flags &= ~ScreenIDOptions.AllowReuse;
                screenID.Flags &= ~ScreenIDOptions.FormatUniquePrefix;
                screen = Solution.ScreenFactory.DesignScreen(screenData, RecognitionFlags.NoSecureProperties);
            }

            return true;
        }

        /// <summary>
        /// Shows a details view model for the given screen
        /// </summary>
        /// <param name="screen">to design</param>
        /// <param name="mode">to use</param>
        /// <param name="detailsChangedState">to set</param>
        private void ShowDetailsView(ixrinia.ApplicationContext.Screen screen, FormViewMode mode, EnumChanged detailsChangedState)
        {
            // Looks up by screen object first, so the same screen is not opened twice. The new
            // view gets its mode and change state before it is added.
            var attachedView = DetailsPane.Find(screen);

            if (attachedView != null)
            {
                DetailsPane.BringIntoView(attachedView);
                return;
            }

            var detailsViewModel = new FormDetailsViewModel(DetailsPane, Solution, screen)
            {
                ViewMode = mode,
                ChangeState = detailsChangedState
            };

            DetailsPane.Add(detailsViewModel);
        }

        /// <summary>
        /// A pre-trial license opens the trial home page with the registration code of a local
        /// license for the running product type. Any other license opens the regular home page. The
        /// local license is created in both cases.
        /// </summary>
        public void ShowStartPage()
        {
            ILicense license = LicenseSingleton.License;
            ILocalLicense preTrialLicense = LicenseSingleton.LicenseFactory.CreateLocalLicense(license.ExecutingProductType);

            string trialURL = "http://go.start.example/version10/trial-home?registration_code=" +
                                    preTrialLicense.RegistrationCode;

            string startupPageURL = LicenseSingleton.License.IsPreTrial() ?
                                trialURL : "http://go.start.example/version10/home";

            OpenStartPageURL(startupPageURL);
        }

        /// <summary>
        /// Blank URLs do nothing. An open start page is switched to and reused; otherwise a new one
        /// is added. The URL is assigned last in both cases, so an existing page also takes the new
        /// address.
        /// </summary>
        private void OpenStartPageURL(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            StartPageViewModel startPageViewModel;
            var found = DetailsPane.Items.Where(view => view.Match(typeof(StartPageViewModel))).FirstOrDefault();

            if ((startPageViewModel = found as StartPageViewModel) != null)
            {
                DetailsPane.SwitchToView(startPageViewModel);
            }
            else
            {
                startPageViewModel = new StartPageViewModel(DetailsPane, Options, MRUSolutions);
                DetailsPane.Add(startPageViewModel);
            }

            startPageViewModel.StartupPageURL = url;
        }

        /// <summary>
        /// Opens the trial registration page, carrying the local license's registration code,
        /// through Process.Start. Any failure becomes an error hint.
        /// </summary>
        private void RequestTrialLicense()
        {
            ILicense license = LicenseSingleton.License;
            ILocalLicense preTrialLicense = LicenseSingleton.LicenseFactory.CreateLocalLicense(license.ExecutingProductType);

            string url = "http://go.start.example/version10/trial-registration?registration_code=" +
                                    preTrialLicense.RegistrationCode;

            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = url
                };

                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                string message = "Unable to start web browser.\n\nError Details: " + ex.Message;

                HintAssistant.ShowError(message);
            }
        }

        /// <summary>
        /// Reuses or adds the start page view and points it at the getting-started address.
        /// </summary>
        public void ShowGetStartedPage()
        {
            OpenStartPageURL("http://go.start.example/version10/getting-started");
        }
    }
}
