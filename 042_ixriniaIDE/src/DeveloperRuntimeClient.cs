using ixrinia.ApplicationContext;
using ixrinia.IDE.Runtimes;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using System.Collections.Specialized;
using System.Windows;

using IRuntimeClient = ixrinia.RuntimeClient.Interfaces.IRuntimeClient;
using ShowScreenEventArgs = ixrinia.RuntimeClient.Interfaces.ShowScreenEventArgs;
using ShowHostScreenEventArgs = ixrinia.RuntimeClient.Interfaces.ShowHostScreenEventArgs;
using IDebugger = ixrinia.Runtime.IDebugger;
using BreakPointInfo = ixrinia.Runtime.BreakPointInfo;
namespace ixrinia.IDE
{
    /// <summary>
    ///   Provides access to the runtime client configured for debugging services.
    /// </summary>
    public class DeveloperRuntimeClient: ObservableObject, IDeveloperRuntimeClient
    {
        private readonly IDeveloperSolution m_Solution;
        private readonly IDeveloperFrameViewModel m_Frame;
        private bool m_NotifyUserWhenRunnableFinished;
        private IApplicationRuntimeEnvironment m_FallbackRuntimeEnvironment;
        private IRuntimeResources m_ActiveRuntimeResources;

        private readonly Func<ISolution, IRuntimeResources> m_RuntimeFactory;

        /// <summary>
        ///   Gets the active client.
        /// </summary>
        /// <remarks>
        ///   This will be set when a runtime window is loaded & debugging is on, otherwise
        ///   it's <c>null</c>.
        /// </remarks>
        private IRuntimeClient ActiveClient
            =>
            m_ActiveRuntimeResources?.RuntimeClient;
        
        /// <summary>
        ///   Gets the active window.
        /// </summary>
        private IModelessWindowView ActiveWindow =>
            m_ActiveRuntimeResources?.RuntimeWindow;

        /// <summary>
        ///   Gets an <see cref="IApplicationRuntimeEnvironment"/> that we can use if the
        ///   runtime window is not open.
        /// </summary>
        private IApplicationRuntimeEnvironment FallbackRuntimeEnvironment =>
            m_FallbackRuntimeEnvironment
            ?? (m_FallbackRuntimeEnvironment = CreateFallbackRuntimeEnvironment());
        
        /// <summary>
        ///   Creates a fallback <see cref="IApplicationRuntimeEnvironment"/> to return
        ///   via <see cref="RuntimeEnvironment"/> when the runtime window is not open.
        /// </summary>
        private IApplicationRuntimeEnvironment CreateFallbackRuntimeEnvironment() =>
            new ApplicationRuntimeEnvironment
                (
                    m_Solution.RunnableManager,
                    new RuntimeManager(RuntimeContextFactory.Empty, null, Dispatcher),
                    new Builtins(null),
                    new GlobalObjectCollection(null),
                    null,
                    null
                );

        /// <summary>
        ///   Creates the default <see cref="IRuntimeResources"/> implementation if none's
        ///   provided via the constructor.
        /// </summary>
        private IRuntimeResources DefaultRuntimeFactory(ISolution solution)
        {
            // The toolbar toggle is read at each window creation, so flipping it only takes effect
            // the next time the window opens.
            if (m_Frame.ToolBars.ToggleWpfRuntimeButton.IsChecked)
            {
                return new WpfRuntimeResources(solution);
            }
            return new NativeRuntimeResources(solution);
        }

        /// <summary>
        ///   Returns <c>true</c> if there's a runtime window.
        /// </summary>
        public bool IsRuntimeOpen => ActiveClient != null;

        /// <summary>
        ///   Gets the debugger instance that is associated with the current
        ///   instance of the runtime engine.
        /// </summary>
        public IDebugger Debugger => this;

        /// <summary>
        ///   Gets a value telling whether debugging is enabled or not.
        /// </summary>
        public bool IsDebuggingEnabled => ActiveClient != null && ActiveClient.IsDebuggingEnabled;

        /// <summary>
        ///   Returns an instance of <see cref="IRuntimeEnvironment"/> that's applicable
        ///   for callers.
        /// </summary>
        /// <remarks>
        ///   If the runtime window is not open, then this returns a "fallback" environment.
        /// </remarks>
        public IRuntimeEnvironment RuntimeEnvironment => ActiveClient?.RuntimeEnvironment ?? FallbackRuntimeEnvironment;

        /// <summary>
        ///   Gets the dispatcher to be the owner of the the window.
        /// </summary>
        public IDispatcher Dispatcher { get; }

        #region ILogicSessionClient

        /// <summary>
        ///   Gets or sets a value telling whether we should start with step-into on load.
        /// </summary>
        public bool StepIntoOnLoad
        {
            // Unlike the other members, these pass straight to ActiveClient without a null check
            // and throw when no runtime window is open.
            get => ActiveClient.StepIntoOnLoad;
            set => ActiveClient.StepIntoOnLoad = value;
        }

        /// <summary>
        ///		Gets or sets the name of the runnable to run.
        /// </summary>
        public string UserRunnable
        {
            get => ActiveClient.UserRunnable;
            set => ActiveClient.UserRunnable = value;
        }

        #endregion
 
        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperRuntimeClient"/> class.
        /// </summary>
        /// <param name="solution">The solution that is running.</param>
        /// <param name="frame">The frame in which to open the window.</param>
        /// <param name="dispatcher">The GUI dispatcher object.</param>
        /// <param name="runtimeFactory">A delegate that is used to create the runtime.</param>
        public DeveloperRuntimeClient(IDeveloperSolution solution, IDeveloperFrameViewModel frame, IDispatcher dispatcher, Func<ISolution, IRuntimeResources> runtimeFactory = null)
        {
            m_Solution = solution;
            m_Frame = frame;
            m_RuntimeFactory = runtimeFactory ?? DefaultRuntimeFactory;
            Dispatcher = dispatcher;

            var runnableManager = m_Solution.RunnableManager;

            ((INotifyCollectionChanged)solution.BreakPoints).CollectionChanged += (sender, args) =>
                OnBreakPointsCollectionChanged(runnableManager, sender, args);
        }

        /// <summary>
        ///   Runs the applicances specified in the "UserRunnable" property. This is usually
        ///   set from the command line.
        /// </summary>
        /// <param name="stepInto">Tells whether to step into.</param>
        public void Run(StartMode startMode, bool stepInto)
        {
            Run((Runnable)null, startMode, stepInto);
        }

        /// <summary>
        ///   Runs the applicances specified in the "UserRunnable" property. This is usually
        ///   set from the command line.
        /// </summary>
        /// <param name="runnable">Runs the given runnable.</param>
        /// <param name="startMode">Indicates whether to star with or without debugging.</param>
        /// <param name="stepInto">Tells whether to step into.</param>
        public void Run(Runnable runnable, StartMode startMode, bool stepInto)
        {
            // The finish message is only wanted when a specific runnable was asked for;
            // Run(startMode, stepInto) passes null and so never shows it.
            m_NotifyUserWhenRunnableFinished = (runnable != null);

            //
            // Window is already open; just ask the runnable to run.
            if (ActiveClient != null)
            {
                // Reusing the open window keeps its debugging mode; startMode is ignored on this
                // path and only the runnable name and stepInto apply.
                ActiveClient.UserRunnable = runnable?.Name;
                ActiveClient.Run(ActiveClient.UserRunnable, stepInto);
                return;
            }

            // The factory runs only when no runtime window exists; the resources it returns own
            // both the client and the window, so ActiveClient and ActiveWindow read from them from
            // here on.
            m_ActiveRuntimeResources = m_RuntimeFactory(m_Solution);

            // Debugging, step-into and the runnable name are set before any handler is attached or
            // the window is shown, so the first load already sees the chosen start mode.
            ActiveClient.IsDebuggingEnabled = (startMode == StartMode.StartWithDebugging);
            ActiveClient.StepIntoOnLoad = stepInto;
            ActiveClient.UserRunnable = runnable?.Name;

            // These subscriptions are made once per window; a second Run while the window is open
            // returns early above and so never attaches duplicate handlers.
            ActiveClient.ShowScreen += OnActiveRuntimeShowScreen;
            ActiveClient.ShowHostScreen += OnActiveRuntimeShowHostScreen;
            ActiveClient.Debugger.StateChanged += OnDebuggerStateChanged;
            ActiveClient.Debugger.BreakOccured += OnDebuggerBreakOccured;
            // Only the native runtime asks for its source to be edited.
            if (ActiveClient.Debugger is NativeRuntimeClient.Runtime nativeRuntime)
            {
                nativeRuntime.EditSource += OnDebuggerEditSource;
            }
            ActiveClient.RunnableStarted += OnDebuggerRunnableStarted;
            ActiveClient.RunnableFinished += OnDebuggerRunnableFinished;
            ActiveClient.WindowClosed += OnActiveRuntimeClosed; 
            // This is detached in OnActiveRuntimeClosed, so a settings save only reaches a runtime
            // that is still open.
            m_Frame.DetailsPane.ViewSaved += OnDetailsPaneViewSaved;
            // The window is shown last, after every handler is attached, so events it raises while
            // loading are not missed.
            ActiveWindow.Show();

            // IsRuntimeOpen and IsDebuggingEnabled are computed from ActiveClient, which has no
            // change notification of its own, so bindings are told here.
            OnPropertyChanged(nameof(IsRuntimeOpen));
            OnPropertyChanged(nameof(IsDebuggingEnabled));
        }

        /// <summary>
        /// Event handler that forwards the events to anyone who cares.
        /// </summary>
        private void OnActiveRuntimeShowScreen(object sender, ShowScreenEventArgs args)
        {
            ShowScreen?.Invoke(sender, args);
        }

        /// <summary>
        /// Event handler that forwards the events to anyone who cares.
        /// </summary>
        private void OnActiveRuntimeShowHostScreen(object sender, ShowHostScreenEventArgs args)
        {
            ShowHostScreen?.Invoke(sender, args);
        }

        /// <summary>
        ///   Gets or sets whether debugging is enabled.
        /// </summary>
        bool IRuntimeClient.IsDebuggingEnabled
        {
            // Without a runtime window this reports false and ignores writes; the value is only
            // kept once a client exists.
            get => ActiveClient?.IsDebuggingEnabled ?? false;
            set
            {
                if (ActiveClient != null)
                {
                    ActiveClient.IsDebuggingEnabled = value;
                }
            }
        }

        /// <summary>
        ///   Gets a value telling whether the runtime window is closed.
        /// </summary>
        public bool IsWindowClosed => m_ActiveRuntimeResources?.RuntimeClient.IsWindowClosed ?? true;

        /// <summary>
        ///   Closes the runtime window.
        /// </summary>
        /// <returns>Returns <c>true</c> if closed.</returns>
        public bool CloseWindow() => m_ActiveRuntimeResources?.RuntimeClient.CloseWindow() ?? true;

        /// <summary>
        ///   Runs the applicances specified in the "UserRunnable" property. This is usually
        ///   set from the command line.
        /// </summary>
        /// <param name="runnable">Scrpit name / Applicance name (or null).</param>
        /// <param name="stepInto">Tells whether to step into.</param>
        public void Run(string runnable, bool stepInto)
        {
            ActiveClient?.Run(runnable, stepInto);
        }

        /// <summary>
        ///   Reloads the settings file.
        /// </summary>
        public void ReloadSettings()
        {
            ActiveClient?.ReloadSettings();
        }

        /// <summary>
        ///   Reloads all break points.
        /// </summary>
        public void ReloadAllBreakPoints(IRunnableManager runnableManager)
        {
            if (ActiveClient == null)
            {
                return;
            }

            foreach (var runnable in runnableManager.Runnables)
            {
                ActiveClient.ReloadBreakPoints(runnable.Name);
            }
        }

        /// <summary>
        ///   Reloads the break point file.
        /// </summary>
        public void ReloadBreakPoints(string runnable)
        {
            ActiveClient?.ReloadBreakPoints(runnable);
        }

        #region IDebugger

        /// <summary>
        ///   Gets the current debug state.
        /// </summary>
        public virtual DebugState CurrentDebugState => ActiveClient?.Debugger.CurrentDebugState ?? default(DebugState);

        /// <summary>
        ///   Runs the process until a breakpoint occurs or the process completes.
        /// </summary>
        public virtual void Continue()
        {
            ActiveClient?.Debugger.Continue();
        }

        /// <summary>
        ///   Breaks execution.
        /// </summary>
        /// <remarks>Effective only when in 'SteppingInto' mode.</remarks>
        public virtual void Break()
        {
            ActiveClient?.Debugger.Break();
        }

        /// <summary>
        ///   Stops the current execution process.
        /// </summary>
        public virtual void Stop()
        {
            ActiveClient?.Debugger.Stop();
        }

        /// <summary>
        ///   Steps to the next node.
        /// </summary>
        public virtual void StepInto()
        {
            ActiveClient?.Debugger.StepInto();
        }

        /// <summary>
        ///   Executes the current node and breaks before the next node.
        /// </summary>
        public virtual void StepOver()
        {
            ActiveClient?.Debugger.StepOver();
        }

        /// <summary>
        ///   Completes execution of the current node and breaks
        ///   before the next's on the call stack.
        /// </summary>
        public virtual void StepOut()
        {
            ActiveClient?.Debugger.StepOut();
        }

        /// <summary>
        ///   Executes until the specified line.
        /// </summary>
        public virtual void RunTo(int lineNumber)
        {
            ActiveClient?.Debugger.RunTo(lineNumber);
        }

        /// <summary>
        ///   Ends the current execution at once.
        /// </summary>
        public virtual void Terminate()
        {
            ActiveClient?.Debugger.Terminate();
        }

        /// <summary>
        ///   Gets the current breakpoint information.
        /// </summary>
        public virtual BreakPointInfo GetBreakPointInfo()
        {
            // With no runtime window these return empty results (default info, zero-length arrays)
            // rather than null, so callers need no null check.
            return ActiveClient?.Debugger.GetBreakPointInfo() ?? default(BreakPointInfo);
        }

        /// <summary>
        ///   Gets the current call stack.
        /// </summary>
        public CallStackFrame[] GetCallStack()
        {
            return ActiveClient?.Debugger.GetCallStack() ?? new CallStackFrame[0];
        }

        /// <summary>
        ///   Gets the list of variables in the current scope.
        /// </summary>
        public ScriptVariable[] GetScriptVariables()
        {
            return ActiveClient?.Debugger.GetScriptVariables() ?? new ScriptVariable[0];
        }

        #endregion

        #region Events

        /// <summary>
        ///   Raised when the debug state has changed.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;

        /// <summary>
        ///   Raised when a "stop" occurs.
        /// </summary>
        public event EventHandler<BreakEventArgs> BreakOccured;

        /// <summary>
        ///   Raised when the user needs to edit the source code for a specific runnable.
        ///   This is raised during "break" to communicate the source & line to edit.
        /// </summary>
        public event EventHandler<BreakEventArgs> EditSource;

        /// <summary>
        ///   Raised when a runnable starts.
        /// </summary>
        public event EventHandler<RunnableEventArgs> RunnableStarted;

        /// <summary>
        ///   Raised when a runnable ends.
        /// </summary>
        public event EventHandler<RunnableEventArgs> RunnableFinished;

        /// <summary>
        ///   Raised to tell the screen recognition to show a window (external window).
        /// </summary>
        public event EventHandler<ShowScreenEventArgs> ShowScreen;

        /// <summary>
        ///   Raised to tell the emulation window(s) to show a host screen.
        /// </summary>
        public event EventHandler<ShowHostScreenEventArgs> ShowHostScreen;

        /// <summary>
        ///   Raised when the runtime window has closed.
        /// </summary>
        public event EventHandler<WindowClosedEventArgs> WindowClosed;
        #endregion

        private void OnDetailsPaneViewSaved(object sender, ViewSavedEventArgs args)
        {
            if (ActiveClient == null)
            {
                return;
            }

            // Only a saved settings view triggers a reload; saving any other view does nothing to
            // the runtime.
            if (args.View.IsViewOfSettings)
            {
                ActiveClient.ReloadSettings();
            }
        }

        private void OnDebuggerBreakOccured(object sender, BreakEventArgs args)
        {
            // CurrentDebugState is raised before the event so handlers that read it see the new
            // state.
            OnPropertyChanged(nameof(CurrentDebugState));
            // Forwarded with this as sender so subscribers see the developer client rather than
            // the inner debugger.
            BreakOccured?.Invoke(this, args);
        }

        private void OnDebuggerEditSource(object sender, BreakEventArgs args)
        {
            EditSource?.Invoke(this, args);
        }

        private void OnDebuggerStateChanged(object sender, StateChangedEventArgs args)
        {
            OnPropertyChanged(nameof(CurrentDebugState));
            StateChanged?.Invoke(this, args);
        }

        private void OnDebuggerRunnableStarted(object sender, RunnableEventArgs args)
        {
            RunnableStarted?.Invoke(this, args);
        }

        private void OnDebuggerRunnableFinished(object sender, RunnableEventArgs args)
        {
            // Listeners always hear that a runnable finished; the message box below is only shown
            // while debugging.
            RunnableFinished?.Invoke(this, args);

            if (!IsDebuggingEnabled)
            {
                return;
            }

            if (m_NotifyUserWhenRunnableFinished)
            {
                var runnable = args.Runnable;

                // The name match ignores case, so 'Main' and 'main' count as the same runnable; a
                // nested runnable finishing under the requested one shows no message.
                if (ActiveClient != null && string.Compare(ActiveClient.UserRunnable, runnable.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    MessageBox.Show($"'{runnable.Name}' has finished executing.", runnable.Name, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void OnActiveRuntimeClosed(object sender, WindowClosedEventArgs args)
        {
            // Teardown order: stop listening for saves, tell listeners the window closed while the
            // resources still exist, then dispose them and clear the field so IsRuntimeOpen turns
            // false.
            m_Frame.DetailsPane.ViewSaved -= OnDetailsPaneViewSaved;
            WindowClosed?.Invoke(sender, args);
            m_ActiveRuntimeResources?.Dispose();
            m_ActiveRuntimeResources = null;

            // With the client gone, CurrentDebugState falls back to the default value, so its
            // bindings need refreshing along with the open and debugging flags.
            OnPropertyChanged(nameof(CurrentDebugState));
            OnPropertyChanged(nameof(IsRuntimeOpen));
            OnPropertyChanged(nameof(IsDebuggingEnabled));
        }

        private void OnBreakPointsCollectionChanged(IRunnableManager runnableManager, object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    // Only the first item is read, so a single Add or Remove event carrying
                    // several break points reloads just the first one's runnable.
                    var breakPoint = (BreakPoint)args.NewItems[0];
                    ReloadBreakPoints(breakPoint.RunnableName);
                    break;
                }

                case NotifyCollectionChangedAction.Remove:
                {
                    var breakPoint = (BreakPoint)args.OldItems[0];
                    ReloadBreakPoints(breakPoint.RunnableName);
                    break;
                }

                // A Reset carries no item list, so every runnable's break points are reloaded.
                // Replace and Move changes fall through with no reload.
                case NotifyCollectionChangedAction.Reset:
                {
                    ReloadAllBreakPoints(runnableManager);
                    break;
                }
            }
        }
    }
}
