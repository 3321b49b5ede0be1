/*
 * Hosts a native runtime control (runtimeHost) inside a WPF window and presents it to the rest of
 * the program as a runtime client and debugger. The constructor subscribes to the host's events,
 * and the handlers convert the host's own break-point, state and runnable types into this
 * namespace's types before raising this window's events. The status-bar properties are computed
 * from host flags, and they are refreshed when the host reports Title, HostStatus or IsOverType
 * changes. Command handlers come in Do/Can pairs that forward to the host. Closing asks the host
 * to exit, waits on a timer while it is still busy, then disposes the host and sets it to null, so
 * most members check runtimeHost for null first.
 */
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Windows.Threading;
using ixrinia.Utilities.UI;
using ixrinia.License;
using ixrinia.OpenAccess;
using ixrinia.Communications;
using System.Windows.Markup;
using System.Collections.Generic;
using IDebugger = ixrinia.Runtime.IDebugger;
using BreakPointInfo = ixrinia.Runtime.BreakPointInfo;
using IRuntimeClient = ixrinia.RuntimeClient.Interfaces.IRuntimeClient;
using FormViewMode = ixrinia.RuntimeClient.Interfaces.FormViewMode;
using ShowScreenEventArgs = ixrinia.RuntimeClient.Interfaces.ShowScreenEventArgs;
using ShowHostScreenEventArgs = ixrinia.RuntimeClient.Interfaces.ShowHostScreenEventArgs;
using LicenseException = ixrinia.License.LicenseException;
using Action = System.Action;

namespace ixrinia.NativeRuntimeClient
{
    public partial class Runtime : Window, IModelessWindowView, IView, IRuntimeClient, IDebugger, INotifyPropertyChanged
    {
        #region Setup

        /// <summary>
        /// Gives access to the repository (runnable lookup, screen keys, sync notifications) and to
        /// the user settings that back the window position and the recent-files list.
        /// </summary>
        private readonly ISolution m_Solution;
        /// <summary>
        /// Set up only after a close was refused because the host was still busy. It then polls
        /// once a second until CheckBusyTimer_Tick finds the host idle and closes the window.
        /// </summary>
        private readonly DispatcherTimer m_CheckBusyTimer;

        public Runtime(ISolution solution)
        {
            m_Solution = solution;
            InitializeComponent();
            // Created on this window's dispatcher at SystemIdle priority, so ticks run only when
            // the UI thread has no other work. It does not start until CheckForBusyRuntime calls
            // Start.
            m_CheckBusyTimer = new DispatcherTimer(DispatcherPriority.SystemIdle, Dispatcher)
            {
                Interval = new TimeSpan(0, 0, 1)
            };

            solution.Repository.SyncRecordUpdated += Repository_SyncRecordUpdated;
            // The host gets the solution's settings file before any command can open a host file
            // in it.
            runtimeHost.IniFile = solution.SettingsFileName;
            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
            Closed += Runtime_Closed;
            Closing += Runtime_Closing;
            m_CheckBusyTimer.Tick += CheckBusyTimer_Tick;
            runtimeHost.PropertyChanged += RuntimeHost_PropertyChanged;
            runtimeHost.StateChanged += RuntimeHost_StateChanged;
            runtimeHost.BreakOccured += RuntimeHost_BreakOccured;
            runtimeHost.EditSource += RuntimeHost_EditSource;
            runtimeHost.RunnableStarted += RuntimeHost_RunnableStarted;
            runtimeHost.RunnableFinished += RuntimeHost_RunnableFinished;

            // If the licence cannot answer (LicenseException), the transaction recorder button is
            // hidden exactly as when the feature is not allowed. CanShowTransactionRecorder
            // applies the same rule to the command itself.
            var license = LicenseSingleton.License;
            try
            {
                if (!license.IsTransactionEditingAllowed)
                { tbTransRecorder.Visibility = Visibility.Collapsed; }
            }
            catch (LicenseException)
            { tbTransRecorder.Visibility = Visibility.Collapsed; }

            // Runs last, because RuntimeSettings needs m_Solution to be assigned and the window
            // must already exist.
            LoadWindowPosition();
        }

        /// <summary>
        /// Created lazily on first use, which is normally the LoadWindowPosition call in the
        /// constructor. It reads the "Runtime" section of the solution's user settings.
        /// </summary>
        private RuntimeSettings RuntimeSettings
            => m_RuntimeSettings ?? (m_RuntimeSettings = new RuntimeSettings(m_Solution.UserSettings, "Runtime"));
        private RuntimeSettings m_RuntimeSettings;

        #endregion

        #region UnmanagedRuntimeClient

        /// <summary>
        /// Creates the single process-wide UnmanagedStaticInitialiser, passing the debug mode as a
        /// uint and the trace file path, then the application and data base paths. The null check
        /// means that only the first call does anything. The static constructor makes that first
        /// call before any instance or static member is used.
        /// </summary>
        public static void InitialiseUnmanagedRuntimeClient()
        {
            if (s_UnmanagedInitialiser == null)
            {
                s_UnmanagedInitialiser = new UnmanagedStaticInitialiser((uint)DebugSingleton.DebugMode, DebugSingleton.DefaultTraceFilePath);
                s_UnmanagedInitialiser.AppPath = AppPathResolver.BasePath;
                s_UnmanagedInitialiser.DataPath = DataPathResolver.BasePath;
            }
        }

        /// <summary>
        /// Needs s_UnmanagedInitialiser to exist. Calling this static method runs the static
        /// constructor first, and that creates the initialiser.
        /// </summary>
        public static void NotifySettingsChanged()
        {
            s_UnmanagedInitialiser.NotifySettingsChanged();
        }

        static Runtime()
        { InitialiseUnmanagedRuntimeClient(); }

        private static UnmanagedStaticInitialiser s_UnmanagedInitialiser;
        #endregion

        #region IRuntimeClient

        //Dont you just love this type reference hell
        IDebugger IRuntimeClient.Debugger
        { get { return this; } }

        #endregion

        #region Display Bindings

        /// <summary>
        /// Uses the licence product name only when runtimeHost is null, for example after Closed
        /// has disposed it. While a host exists, its Title is returned as is.
        /// </summary>
        public string RuntimeTitle
        {
            get
            {
                string title = LicenseSingleton.License.ProductName;
                if (runtimeHost != null)
                { title = runtimeHost.Title; }

                return title;
            }
        }

        /// <summary>
        /// Picks one of five image resources. The disconnected image is used unless the runtime is
        /// loaded and the display is connected; after that the secure/plain and busy/idle flags
        /// choose the image. Example: loaded, connected, not secure and busy gives
        /// "lookStatusBarDisplayBusyImage". "lookDefaultImage" is the fallback key passed to the
        /// loader.
        /// </summary>
        public ImageSource DisplayImage
        {
            get
            {
                string resource = "lookStatusBarDisplayDisconnectedImage";
                if (runtimeHost != null && runtimeHost.IsRuntimeLoaded && runtimeHost.IsDisplayConnected)
                {
                    if (runtimeHost.IsSecureDisplayConnection)
                    { resource = runtimeHost.IsDisplayBusy ? "lookStatusBarDisplaySecureBusyImage" : "lookStatusBarDisplaySecureImage"; }
                    else
                    { resource = runtimeHost.IsDisplayBusy ? "lookStatusBarDisplayBusyImage" : "lookStatusBarDisplayImage"; }
                }

                return ResourceHelper.LoadImage(resource, "lookDefaultImage");
            }
        }

        /// <summary>
        /// Checks the same three conditions as DisplayImage, so the tooltip and the image always
        /// agree about the connection.
        /// </summary>
        public string DisplayToolTip
        {
            get
            {
                if (runtimeHost != null && runtimeHost.IsRuntimeLoaded && runtimeHost.IsDisplayConnected)
                { return "Click here for display properties"; }
                else
                { return "Display not connected"; }
            }
        }

        /// <summary>
        /// Follows the same decision tree as DisplayImage, using the host's printer flags instead
        /// of the display flags.
        /// </summary>
        public ImageSource PrinterImage
        {
            get
            {
                string resource = "lookStatusBarPrinterDisconnectedImage";
                if (runtimeHost != null && runtimeHost.IsRuntimeLoaded && runtimeHost.IsPrinterConnected)
                {
                    if (runtimeHost.IsSecurePrinterConnection)
                    { resource = runtimeHost.IsPrinterBusy ? "lookStatusBarPrinterSecureBusyImage" : "lookStatusBarPrinterSecureImage"; }
                    else
                    { resource = runtimeHost.IsPrinterBusy ? "lookStatusBarPrinterBusyImage" : "lookStatusBarPrinterImage"; }
                }

                return ResourceHelper.LoadImage(resource, "lookDefaultImage");
            }
        }

        public string PrinterToolTip
        {
            get
            {
                if (runtimeHost != null && runtimeHost.IsRuntimeLoaded && runtimeHost.IsPrinterConnected)
                { return "Click here for printer properties"; }
                else
                { return "Printer not connected"; }
            }
        }

        /// <summary>
        /// Offers the mail action only while the runtime is loaded and the host reports a waiting
        /// message.
        /// </summary>
        public string MailToolTip
        {
            get
            {
                if (runtimeHost != null && runtimeHost.IsRuntimeLoaded && runtimeHost.IsMessageWaiting)
                { return "Click here for mail"; }
                else
                { return "No Mail"; }
            }
        }

        /// <summary>
        /// Reports errors whenever the loaded host says its keyboard is locked.
        /// </summary>
        public string ErrorToolTip
        {
            get
            {
                if (runtimeHost != null && runtimeHost.IsRuntimeLoaded && runtimeHost.IsKeyboardLocked)
                { return "Click here for errors"; }
                else
                { return "No Errors"; }
            } 
        }

        /// <summary>
        /// Shows "OVR" only when a loaded host is in overtype mode. Otherwise, including when there
        /// is no host, it shows "INS".
        /// </summary>
        public string OverTypeMode
        {
            get
            {
                if (runtimeHost != null && runtimeHost.IsRuntimeLoaded && runtimeHost.IsOverType)
                { return "OVR"; }
                else
                { return "INS"; }
            } 
        }

        public string OverTypeToolTip
        {
            get
            {
                if (runtimeHost != null && runtimeHost.IsRuntimeLoaded && runtimeHost.IsOverType)
                { return "Overtype in on"; }
                else
                { return "Overtype is off"; }
            } 
        }
        #endregion

        #region StepInto

        /// <summary>
        /// This controls auto-running of runnables after the runtime has been opened.
        /// </summary>
        private DispatcherTimer DispatcherTimer { get; set; }

        /// <summary>
        /// Tick handler for the step-into-on-load timer. While the host is busy processing messages
        /// it does nothing, and the timer retries a second later. The first idle tick starts
        /// debugging UserRunnable with step-into and stops the timer, so each Start leads to one
        /// debug run.
        /// </summary>
        private void DispatchStepInto(object sender, EventArgs e)
        {
            if (runtimeHost.IsBusyProcessingMessages == false)
            {
                runtimeHost.DebugRunnable(UserRunnable, true);
                DispatcherTimer.Stop();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Acts only when the window itself raised Loaded. It builds the recent-files list from
        /// user settings and fills the menu. It then reads StepIntoOnLoad, which comes from the
        /// host, to decide whether to start the delayed debug run.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender != this)
            { return; }

            m_MRUFiles = new MRUSolutionFileList(m_Solution.UserSettings);
            LoadRecentFilesMenu();

            if (StepIntoOnLoad)
            {
                if (DispatcherTimer == null)
                {
                    // The timer is created once and reused on later loads.
                    // Dispatcher.CurrentDispatcher is the calling thread's dispatcher, which is
                    // the UI thread while Loaded is being handled.
                    DispatcherTimer = new DispatcherTimer(DispatcherPriority.SystemIdle, Dispatcher.CurrentDispatcher);
                    DispatcherTimer.Tick += DispatchStepInto;
                    DispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                }

                DispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Update the title bar
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // RuntimeTitle reads nothing from DataContext, but raising the change makes title
            // bindings read it again.
            OnPropertyChanged(nameof(RuntimeTitle));
        }

        /// <summary>
        /// Converts the host's break-point info to this namespace's BreakPointInfo before raising
        /// the event, so subscribers never see host types.
        /// </summary>
        private void RuntimeHost_BreakOccured(RuntimeClient.BreakPointInfo info)
        {
            BreakOccured?.Invoke(this, new BreakEventArgs(Convert(info)));
        }

        private void RuntimeHost_EditSource(RuntimeClient.BreakPointInfo info)
        {
            EditSource?.Invoke(this, new BreakEventArgs(Convert(info)));
        }

        /// <summary>
        /// The host's state is cast by numeric value to this namespace's DebugState.
        /// </summary>
        private void RuntimeHost_StateChanged(RuntimeClient.IDebugger.DebugState state)
        {
            StateChanged?.Invoke(this, new StateChangedEventArgs((DebugState)state));
        }

        /// <summary>
        /// Runnables are found by name in the repository, and whatever Find returns for that name
        /// goes into the event args.
        /// </summary>
        private void RuntimeHost_RunnableStarted(string runnableName)
        {
            IRunnable runnable = m_Solution.Repository.RunnableManager.Find(runnableName);
            RunnableStarted?.Invoke(this, new RunnableEventArgs(runnable));
        }

        private void RuntimeHost_RunnableFinished(string runnableName)
        {
            IRunnable runnable = m_Solution.Repository.RunnableManager.Find(runnableName);
            RunnableFinished?.Invoke(this, new RunnableEventArgs(runnable));
        }

        /// <summary>
        /// CheckForBusyRuntime tells the host to exit and stop. If the host is still busy, the
        /// close is cancelled and m_CheckBusyTimer is started; it calls Close again later. The
        /// window position is saved only on the pass that actually closes.
        /// </summary>
        private void Runtime_Closing(object sender, CancelEventArgs e)
        {
            //Save the window size if the form is closing.
            e.Cancel = CheckForBusyRuntime();
            if (e.Cancel == false)
            { SaveWindowPosition(); }
        }

        /// <summary>
        /// Stops any pending step-into timer, raises WindowClosed, then disposes the host and sets
        /// it to null. After this, every member takes its fallback branch for a missing host.
        /// </summary>
        private void Runtime_Closed(object sender, EventArgs e)
        {
            if (DispatcherTimer != null)
            { DispatcherTimer.Stop(); }

            if (WindowClosed != null)
            { WindowClosed(this, new WindowClosedEventArgs()); }

            //Ensure runtimeHost is the last object to be disposed!
            if (runtimeHost != null)
            {
                runtimeHost.Dispose();
                runtimeHost = null;
            }
        }

        /// <summary>
        /// Repository sync updates make the host reload its rules. After the host has been disposed
        /// the update is ignored.
        /// </summary>
        private void Repository_SyncRecordUpdated(object sender, EventArgs e)
        {
            if (runtimeHost == null)
            { return; }

            runtimeHost.ReloadRules();
        }

        /// <summary>
        /// Posted at Input priority, so the host is activated after the current activation message
        /// has been handled. The null check runs inside the delegate because the window can close
        /// between posting and running.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action<object>(
                delegate
                {
                    if (runtimeHost != null)
                    {
                        runtimeHost.Activate(); 
                    }
                }), null);
        }

        /// <summary>
        /// Deactivation is deferred the same way as OnActivated, and it is also skipped if the host
        /// has gone by the time the delegate runs.
        /// </summary>
        private void OnDeactivated(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action<object>(
                delegate
                {
                    if (runtimeHost != null)
                    {
                        runtimeHost.Deactivate();
                    }
                }), null);
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// Maps the host's property names to this window's bound properties. Title refreshes
        /// RuntimeTitle, HostStatus refreshes the six status-bar properties, and IsOverType
        /// refreshes both overtype properties. Any other name is ignored.
        /// </summary>
        private void RuntimeHost_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Title")
            { OnPropertyChanged("RuntimeTitle"); }
            else if (e.PropertyName == "HostStatus")
            {
                OnPropertyChanged("DisplayImage");
                OnPropertyChanged("DisplayToolTip");
                OnPropertyChanged("PrinterImage");
                OnPropertyChanged("PrinterToolTip");
                OnPropertyChanged("MailToolTip");
                OnPropertyChanged("ErrorToolTip");
            }
            else if (e.PropertyName == "IsOverType")
            {
                OnPropertyChanged("OverTypeMode");
                OnPropertyChanged("OverTypeToolTip");
            }
        }
        #endregion

        #region IDebugger

        /// <summary>
        /// Stops the timer before calling Close, so it cannot tick again while the window closes.
        /// The Closing handler's busy check will then pass, because the host has just reported that
        /// it is idle.
        /// </summary>
        private void CheckBusyTimer_Tick(object sender, EventArgs e)
        {
            if (runtimeHost != null && !runtimeHost.IsBusyProcessingMessages)
            {
                m_CheckBusyTimer.Stop();
                Close();
            }
        }

        /// <summary>
        /// Reports Unloaded when there is no host.
        /// </summary>
        public virtual DebugState CurrentDebugState
        {
            get
            {
                if (runtimeHost != null)
                { return (DebugState)runtimeHost.CurrentDebugState; }
                else
                { return DebugState.Unloaded; }
            }
        }

        /// <summary>
        /// Unlike the other pass-through properties, a missing host reports true (busy) instead of
        /// a neutral default.
        /// </summary>
        public bool IsBusyProcessingMessages
        {
            get
            {
                if (runtimeHost == null)
                { return true; }
                else
                { return runtimeHost.IsBusyProcessingMessages; }
            }
        }

        /// <summary>
        /// Without a host the getter returns false and the setter does nothing, so a value set
        /// before a host exists is lost.
        /// </summary>
        public virtual bool IsDebuggingEnabled
        {
            get
            {
                if (runtimeHost != null)
                { return runtimeHost.IsDebuggingEnabled; }
                else
                { return false; }
            }
            set
            {
                if (runtimeHost != null)
                { runtimeHost.IsDebuggingEnabled = value; }
            }

        }

        /// <summary>
        /// Set only by CloseWindow, not by the Closed handler, so a window closed any other way
        /// leaves this false.
        /// </summary>
        public bool IsWindowClosed
        { get; private set; }

        /// <summary>
        /// Always null.
        /// </summary>
        public IRuntimeEnvironment RuntimeEnvironment
        { get { return null; } }            // not supported

        /// <summary>
        /// Passes through to the host. OnLoaded reads it to decide whether to schedule a delayed
        /// debug run of UserRunnable.
        /// </summary>
        public virtual bool StepIntoOnLoad
        {
            get
            {
                if (runtimeHost != null)
                { return runtimeHost.StepIntoOnLoad; }
                else
                { return false; }
            }
            set
            {
                if (runtimeHost != null)
                { runtimeHost.StepIntoOnLoad = value; }
            }
        }

        /// <summary>
        /// Maps to the host's StartupRunnable, which is the runnable DispatchStepInto debugs.
        /// Without a host the getter returns an empty string.
        /// </summary>
        public virtual string UserRunnable
        {
            get
            {
                if (runtimeHost != null)
                { return runtimeHost.StartupRunnable; }
                else
                { return String.Empty; }
            }
            set
            {
                if (runtimeHost != null)
                { runtimeHost.StartupRunnable = value; }
            }
        }

        public virtual void Run(string runnable, bool stepInto)
        {
            if (runtimeHost != null)
            { runtimeHost.Run(runnable, stepInto); }
        }

        public virtual void ReloadSettings()
        {
            if (runtimeHost != null)
            { runtimeHost.ReloadSettings(); }
        }

        /// <summary>
        /// Without a host it returns true and closes nothing. Otherwise CheckForBusyRuntime asks
        /// the host to exit. If the host is still busy, that call has already started
        /// m_CheckBusyTimer, the window closes later, and false is returned now. If the host is
        /// idle, Close runs Runtime_Closing, which repeats the check, and then WindowClosed is
        /// raised here.
        /// </summary>
        public virtual bool CloseWindow()
        {
            if (runtimeHost != null)
            {
                bool busy = CheckForBusyRuntime();
                if (busy == false)
                {
                    Close();

                    IsWindowClosed = true;
                    if (WindowClosed != null)
                        WindowClosed(this, new WindowClosedEventArgs());
                }

                return !busy;
            }
            else
                return true;
        }

        public virtual void ReloadBreakPoints(string runnable)
        {
            if (runtimeHost != null)
            { runtimeHost.ReloadBreakPoints(runnable); }
        }

        public virtual void Continue()
        {
            if (runtimeHost != null)
            { runtimeHost.Continue(); }
        }

        public virtual void Break()
        {
            if (runtimeHost != null)
            { runtimeHost.Break(); }
        }

        public virtual void Stop()
        {
            if (runtimeHost != null)
            { runtimeHost.Stop(); }
        }

        public virtual void StepInto()
        {
            if (runtimeHost != null)
            { runtimeHost.StepInto(); }
        }

        public virtual void DebugRunnable(string runnable, bool bStepInto)
        {
            if (runtimeHost != null)
            { runtimeHost.DebugRunnable(runnable, bStepInto); }
        }

        /// <summary>
        /// Sends the same exit-then-stop sequence as CheckForBusyRuntime, but with no busy check
        /// and without closing the window.
        /// </summary>
        public virtual void Terminate()
        {
            if (runtimeHost != null)
            {
                runtimeHost.SetExitRequired();
                runtimeHost.Stop();
            }
        }

        public virtual void StepOver()
        {
            if (runtimeHost != null)
            { runtimeHost.StepOver(); }
        }

        public virtual void StepOut()
        {
            if (runtimeHost != null)
            { runtimeHost.StepOut(); }
        }

        /// <summary>
        /// Run to the specified line number
        /// </summary>
        /// <param name="lineNumber"></param>
        public virtual void RunTo(int lineNumber)
        {
            if (runtimeHost != null)
            { runtimeHost.RunTo(lineNumber); }
        }

        #region Conversion functions

        /// <summary>
        /// Copies four fields from the host's break-point info. The break reason is cast by numeric
        /// value from the host's _BreakReason. It is static, so the event handlers and
        /// GetBreakPointInfo share it.
        /// </summary>
        static public BreakPointInfo Convert(RuntimeClient.BreakPointInfo originalBreakPointInfo)
        {
            return new BreakPointInfo
            {
                ScriptName = originalBreakPointInfo.ScriptName,
                BreakReason = (BreakReason)originalBreakPointInfo._BreakReason,
                CurrentLine = originalBreakPointInfo.CurrentLine,
                CurrentPosition = originalBreakPointInfo.CurrentPosition
            };
        }

        /// <summary>
        /// Without a host this returns a default-constructed BreakPointInfo instead of null.
        /// </summary>
        public virtual BreakPointInfo GetBreakPointInfo()
        {
            if (runtimeHost != null)
                return Convert(runtimeHost._BreakPointInfo());
            else
                return new BreakPointInfo();
        }

        /// <summary>
        /// Copies each host call-stack entry into a CallStackFrame at the same index, so order and
        /// depth are kept. Three host entries give frames 0 to 2. Without a host it returns an
        /// empty array, not null.
        /// </summary>
        public CallStackFrame[] GetCallStack()
        {
            if (runtimeHost != null)
            {
                RuntimeClient.CallStackEntry[] originalCallStack = runtimeHost._CallStack();
                CallStackFrame[] callStack = new CallStackFrame[originalCallStack.Length];
                for (int i = 0; i < originalCallStack.Length; i++)
                {
                    callStack[i] = new CallStackFrame(
                        originalCallStack[i].Runnable,
                        originalCallStack[i].Function,
                        originalCallStack[i].CurLine,
                        originalCallStack[i].CurPos,
                        originalCallStack[i].Depth);
                }

                return callStack;
            }
            else
                return new CallStackFrame[0];
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public ScriptVariable[] GetScriptVariables()
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Raised when there is a state change in the runtime. 
        /// (eg. debug run starts or stops, or the runtime starts or stops)
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;
        
        /// <summary>
        /// Raised when the runtime breaks at the start of a line. (Eg. you hit a breakpoint or pressed F7/8/9)
        /// </summary>
        public event EventHandler<BreakEventArgs> BreakOccured;

        /// <summary>
        /// Raised when the Edit Source button is clicked.
        /// </summary>
        public event EventHandler<BreakEventArgs> EditSource;

        /// <summary>Raised when a runnable has been started in the debugger.</summary>
        public event EventHandler<RunnableEventArgs> RunnableStarted;

        /// <summary>Raised when a runnable has ended in the debugger.</summary>
        public event EventHandler<RunnableEventArgs> RunnableFinished;
        #endregion

        #region Commands

        /// <summary>
        /// The file name comes from the command parameter when it is a string, which is how
        /// recent-file menu items pass their full path; otherwise an open dialog asks for it.
        /// Cancelling the dialog returns without change.
        /// </summary>
        private void DoOpenHostFile(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            string fileName;
            if (e.Parameter is string fileParameter)
            {
                fileName = fileParameter;
            }
            else
            {
                CommonFileDialog dialog = new CommonFileDialog(FileDialogAction.Open);
                dialog.Title = "Select a host file";
                // "All Host Files" is added first, so it is the dialog's initial filter.
                dialog.Filters.Add(new CommonFileDialog.FileFilter("All Host Files (*.nll, *.nl)", "*.nll;*.nl"));
                dialog.Filters.Add(new CommonFileDialog.FileFilter("Host File (*.nl)", "*.nl"));
                dialog.Filters.Add(new CommonFileDialog.FileFilter("Host Batch File (*.nll)", "*.nll"));
                dialog.Filters.Add(new CommonFileDialog.FileFilter("All Files (*.*)", "*.*"));
                dialog.DefaultExtension = "*.nl";

                if (dialog.ShowOpenDialog(this) == false)
                    return;

                fileName = dialog.FileName;
            }

            // On success the file moves into the recent list. On failure the error is shown and
            // the name is removed, so a recent entry that fails to open drops out of the menu.
            // Either way the list is saved and the menu rebuilt.
            using (new WaitCursor())
            {
                try
                {
                    runtimeHost.Open(fileName);

                    m_MRUFiles.Add(fileName, false);
                    m_MRUFiles.Save();
                    LoadRecentFilesMenu();
                }
                catch (Exception ex)
                {
                    ShowErrorDialog(Title, ex);

                    m_MRUFiles.Remove(fileName);
                    m_MRUFiles.Save();
                    LoadRecentFilesMenu();
                }
            }
        }

        private void DoShowConnect(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            {
                runtimeHost.ShowConnect(sender, e);
                OnPropertyChanged("DisplayStatusImage");
                OnPropertyChanged("PrinterStatusImage");
            }
        }

        /// <summary>
        /// Every Can handler here follows one pattern. It defaults to disabled and handled, so with
        /// no host the command is greyed out and routing stops here; the host may then overwrite
        /// both values.
        /// </summary>
        private void CanShowConnect(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowConnect(sender, e); }
        }

        private void DoShowDisconnect(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowDisconnect(sender, e); }
        }

        private void CanShowDisconnect(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowDisconnect(sender, e); }
        }

        public event EventHandler<ShowScreenEventArgs> ShowScreen;
        public event EventHandler<ShowHostScreenEventArgs> ShowHostScreen;

        /// <summary>
        /// Raising ShowScreen is posted at Normal priority on the calling thread's dispatcher, so
        /// subscribers run after the current command handler returns.
        /// </summary>
        protected virtual void OnShowScreen(ScreenID screenID, FormViewMode mode)
        {
            if (ShowScreen != null)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ShowScreen(this, new ShowScreenEventArgs(screenID, mode));
                }));
            }
        }

        /// <summary>
        /// Deferred the same way as OnShowScreen, carrying the parsed host screen together with its
        /// overrides and mode.
        /// </summary>
        protected virtual void OnShowHostScreen(HostScreenData hostScreenData, ScreenID[] overrides, FormViewMode mode)
        {
            if (ShowHostScreen != null)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ShowHostScreen(this, new ShowHostScreenEventArgs(hostScreenData, overrides, mode));
                }));
            }
        }

        /// <summary>
        /// Exceptions from OpenScreen, including those raised before the OpenHostScreen catch, are
        /// shown here with a message naming Designer mode.
        /// </summary>
        private void DoLoadInDesigner(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            {
                try
                {
                    OpenScreen(FormViewMode.Designer);
                }
                catch (Exception ex)
                {
                    ShowErrorDialog("An error occurred attempting to open a form in 'Designer'.", ex);
                }
            }
        }

        /// <summary>
        /// The host's CanSavePS decides first. If it left the event unhandled or disabled, Designer
        /// is still enabled when exactly one screen key is reported and that key's repository entry
        /// has a ScreenID. Example: keys ["A"] with a screen enables it, while keys [] or ["A","B"]
        /// return with CanExecute false. A key missing from the repository makes the ?. chain give
        /// null, which disables the command.
        /// </summary>
        private void CanLoadInDesigner(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost == null)
                return;

            runtimeHost.CanSavePS(sender, e);

            if (e.Handled == false || e.CanExecute == false)
            {
                string[] keys = runtimeHost.ScreenRepositoryKey;
                if (keys.Length != 1)
                    return;

                IScreenID screenID = m_Solution.Repository.FindByKey(keys[0])?.ScreenID;
                e.CanExecute = screenID != null;
                e.Handled = e.CanExecute;
            }
        }

        private void DoLoadInIdentify(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            {
                try
                {
                    OpenScreen(FormViewMode.Identify);
                }
                catch (Exception ex)
                {
                    ShowErrorDialog("An error occurred attempting to open a form in 'Identify'.", ex);
                }
            }
        }

        /// <summary>
        /// Identify depends only on the host's CanSavePS answer, without the single-key fallback
        /// that Designer has.
        /// </summary>
        private void CanLoadInIdentify(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanSavePS(sender, e); }
        }

        private void DoToggleView(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ToggleView(sender, e); }
        }

        private void CanToggleView(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanToggleView(sender, e); }
        }

        /// <summary>
        /// Acts as a toggle. While auto-save is on, the click stops it; otherwise SavePS runs.
        /// IsAutoSave is read again afterwards, so a SavePS that switches auto-save on turns the
        /// button into a stop button.
        /// </summary>
        private void DoSavePS(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            {
                if (runtimeHost.IsAutoSave)
                {
                    runtimeHost.StopAutoSave();
                }
                else
                {
                    runtimeHost.SavePS(sender, e);
                }

                if (runtimeHost.IsAutoSave)
                {
                    // If AutoSave - save is in recording mode and should look different.
                    saveButtonText.Text = "Stop Auto-Save";
                    // Appends to the current title; the else branch later resets it from
                    // RuntimeTitle.
                    Title += " (AutoSave)";
                    saveButtonImage.SetResourceReference(Image.SourceProperty, "lookStopImage");
                }
                else
                {
                    saveButtonText.Text = "";
                    Title = RuntimeTitle;
                    saveButtonImage.SetResourceReference(Image.SourceProperty, "lookSaveImage");
                }

            }
        }

        private void CanSavePS(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanSavePS(sender, e); }
        }

        private void DoShowDisplayProperties(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowDisplayProperties(sender, e); }
        }

        private void CanShowDisplayProperties(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowDisplayProperties(sender, e); }
        }

        private void DoShowPrinterProperties(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowPrinterProperties(sender, e); }
        }

        private void CanShowPrinterProperties(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowPrinterProperties(sender, e); }
        }

        private void DoShowMailStatus(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowMailStatus(sender, e); }
        }

        private void CanShowMailStatus(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowMailStatus(sender, e); }
        }
        
        private void DoShowErrorStatus(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowErrorStatus(sender, e); }
        }

        private void CanShowErrorStatus(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if(runtimeHost != null)
            { runtimeHost.CanShowErrorStatus(sender, e); }
        }

        private void DoShowMessageHelp(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowMessageHelp(sender, e); }
        }

        private void CanShowMessageHelp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowMessageHelp(sender, e); }
        }

        private void DoShowPreviousMessage(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowPreviousMessage(sender, e); }
        }

        private void CanShowPreviousMessage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowPreviousMessage(sender, e); }
        }

        private void DoShowNextMessage(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowNextMessage(sender, e); }
        }

        private void CanShowNextMessage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowNextMessage(sender, e); }
        }

        private void DoShowTestRecorder(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowTestRecorder(sender, e); }
        }

        private void CanShowTestRecorder(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowTestRecorder(sender, e); }
        }

        private void DoShowTestPlayer(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowTestPlayer(sender, e); }
        }

        private void CanShowTestPlayer(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowTestPlayer(sender, e); }
        }

        private void DoShowTransactionRecorder(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowTransactionRecorder(sender, e); }
        }

        /// <summary>
        /// A LicenseException leaves isAllowed false, so the command stays disabled and the host is
        /// not asked.
        /// </summary>
        private void CanShowTransactionRecorder(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;

            ILicense license = LicenseSingleton.License;

            bool isAllowed = false;

            try
            {
                isAllowed = license.IsTransactionEditingAllowed; 
            }
            catch(LicenseException)
            {
                //We are already disabling the transaction recorder button in this scenario.
            }
            
            if(runtimeHost != null && isAllowed)
            { runtimeHost.CanShowTransactionRecorder(sender, e); }
        }

        private void DoShowInspector(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowInspector(sender, e); }
        }

        private void CanShowInspector(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowInspector(sender, e); }
        }

        private void CanShowLocalHelp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.CanShowLocalHelp(sender, e); }
        }

        private void DoShowLocalHelp(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (runtimeHost != null)
            { runtimeHost.ShowLocalHelp(sender, e); }
        }

        #endregion

        #region WindowClosed

        /// <summary>
        /// Raised by both the Closed handler and CloseWindow.
        /// </summary>
        public event EventHandler<WindowClosedEventArgs> WindowClosed;

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; the status-bar and title bindings depend on
        /// it.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion



        #region Private Functions

        /// <summary>
        /// Saves the host's current screen to a temporary file and parses it. The file is parsed as
        /// JobData when JobData.IsOpenAccessNL says so, and as HostScreenData otherwise. The
        /// finally block removes the temporary file on every path.
        /// </summary>
        private void OpenHostScreen(ScreenID[] overrides, FormViewMode mode)
        {
            string fileName = Path.GetTempFileName();
            File.Delete(fileName); // can't use empty file, delete to allow SavePS to fail if request cannot be processed.
            try
            {
                runtimeHost.SavePS(fileName);

                // Return a HostScreenData object
                HostScreenData hostScreenData = JobData.IsOpenAccessNL(fileName)
                    ? JobData.LoadFromFile(fileName)
                    : HostScreenData.LoadFromFile(fileName);

                OnShowHostScreen(hostScreenData, overrides, mode);
            }
            catch (Exception exception)
            {
                // The message names the first override, or "Unknown" when the list is empty. Any
                // mode other than Designer is reported as "Identify".
                string overrideName = "Unknown";
                if (overrides.Any())
                {
                    overrideName = overrides.First().Name;
                }
                string modeName = mode == FormViewMode.Designer ? "Designer" : "Identify";

                string description = "Cannot open override '" + overrideName + "' in '" + modeName + "'.";
                ShowErrorDialog(description, exception);
            }
            finally
            {
                if (File.Exists(fileName))
                    File.Delete(fileName);
            }
        }

        /// <summary>
        /// Shows a modal error dialog owned by this window, with the fixed title "Unexpected error"
        /// and only the exception's Message, not its stack or inner exceptions.
        /// </summary>
        private void ShowErrorDialog(string description, Exception exception)
        {
            var viewModel = new ErrorDialogViewModel
            {
                Title = "Unexpected error",
                Description = description,
                ErrorMessage = exception.Message
            };

            var views = new ViewInitializationService();
            var dialogService = new ModalDialogService(views)
            {
                OwnerWindow = this
            };
            dialogService.ShowDialog(viewModel);
        }

        /// <summary>
        /// Opens a screen associated with the current override in the repository.
        /// </summary>
        /// <param name="mode"></param>
        private void OpenScreen(FormViewMode mode)
        {
            // Each repository key the host reports becomes a ScreenID in the same order. Without a
            // PS only the first override is raised through ShowScreen, so an empty key list throws
            // here, and the DoLoadIn handlers catch and report that.
            ScreenID[] overrides = ConvertRepositoryKeysToScreenIDs(runtimeHost.ScreenRepositoryKey);

            // no PS, overlays with scripts can exist in repository
            if (runtimeHost.HasPs == false)
            { OnShowScreen(overrides[0], mode); }
            else
            { OpenHostScreen(overrides, mode); }
        }

        /// <summary>
        /// Always tells the host to exit and stop before checking whether it is busy. It returns
        /// true and starts the close-retry timer only while the host is still processing messages.
        /// With no host it returns false, so the close goes ahead.
        /// </summary>
        private bool CheckForBusyRuntime()
        {
            if (runtimeHost != null)
            {
                runtimeHost.SetExitRequired();
                runtimeHost.Stop();
                if (runtimeHost.IsBusyProcessingMessages)
                {
                    m_CheckBusyTimer.Start();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Leaves the default placement when nothing was saved or when the saved size is not
        /// positive. For example, a saved 0×0 rectangle is ignored.
        /// </summary>
        private void LoadWindowPosition()
        {
            Rect? position = RuntimeSettings.WindowPosition;
            if (position.HasValue == false)
                return;

            if (position.Value.Width <= 0)
                return;

            if (position.Value.Height <= 0)
                return;

            VisualHelper.PositionWindow(this, position.Value);
        }

        /// <summary>
        /// Writes the settings only when the bounds changed. A position that was never saved (null)
        /// always counts as changed, so the first close stores it.
        /// </summary>
        private void SaveWindowPosition()
        {
            Rect newWindowSize = new Rect(Left, Top, Width, Height);
            Rect? currentWindowSize = RuntimeSettings.WindowPosition;

            if (currentWindowSize != newWindowSize)
            {
                RuntimeSettings.WindowPosition = newWindowSize;
                RuntimeSettings.Save();
            }
        }

        /// <summary>
        /// Cast requires every ScreenID value to actually be a ScreenID, otherwise ToArray throws
        /// InvalidCastException.
        /// </summary>
        private ScreenID[] ConvertRepositoryKeysToScreenIDs(string[] keys)
        {
            SidRepository repository = m_Solution.Repository;
            var repositoryKeys = from key in keys
                               select repository.FindByKey(key).ScreenID;
            return repositoryKeys.Cast<ScreenID>().ToArray();
        }

        /// <summary>
        /// Assigned in OnLoaded and used by the open and recent-files code, so those run only after
        /// the window has loaded.
        /// </summary>
        private MRUFileList m_MRUFiles;

        /// <summary>
        /// Reuses the fixed menu items already defined under miRecentFiles instead of creating new
        /// ones. The first min(slots, files) items get an icon, a numbered header, the OpenMRUFile
        /// command and the full path; the rest are collapsed. Example: 5 slots and 3 files fill
        /// items 0 to 2 and hide items 3 and 4.
        /// </summary>
        private void LoadRecentFilesMenu()
        {
            MenuItem recentFilesItem = (MenuItem)runtimeMenu.FindName("miRecentFiles");
            var files = m_MRUFiles.Files.ToList();
            int count = Math.Min(recentFilesItem.Items.Count, files.Count);
            int visibleItems;
            for (visibleItems = 0; visibleItems < count; visibleItems++)
            {
                string fullPath = files[visibleItems].FullPath;
                string compactPath = files[visibleItems].CompactPath;
                MenuItem item = (MenuItem)recentFilesItem.Items[visibleItems];
                Image icon = new Image { Height = 16 };
                icon.SetResourceReference(Image.SourceProperty, "lookNlFileImage");
                item.Icon = icon;
                // The leading underscore marks the following digit as the item's access key, while
                // the header shows the compacted path.
                item.Header = "_" + (visibleItems + 1) + ". " + compactPath;
                item.Command = RuntimeCommands.OpenMRUFile;
                item.CommandParameter = fullPath;
                item.Visibility = Visibility.Visible;
            }

            // Hide other items.
            for (; visibleItems < recentFilesItem.Items.Count; visibleItems++)
            {
                ((MenuItem)recentFilesItem.Items[visibleItems]).Visibility = Visibility.Collapsed;
            }

            // The parent menu item is disabled when the recent list is empty.
            recentFilesItem.IsEnabled = (count > 0);
        }

        #endregion
    }
}
