/*
 * Runs runnables by creating a runtime context for each, keeping the active contexts on a stack
 * with the newest first, and executing the top one. A using scope ties each context's time on the
 * stack to its execution, forwards its state and break events, and raises top-level start and
 * finish events. An optional timer, set from the EventTimeout app setting, terminates the current
 * context if a run goes on too long. Debugger commands act on the current context and are gated by
 * its debug state and the pending command, which state changes and breaks reset through the
 * dispatcher. Terminate sets a flag that makes later executions return ExitRequired at once.
 */
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;

namespace ixrinia.Runtime
{
    public class RuntimeManager : IRuntimeManager, IDebugger
    {
        /// <summary>
        /// Wall-clock limit for a run; zero means no timer is started. The app setting is in
        /// milliseconds, so a value of 5000 gives five seconds.
        /// </summary>
        public static TimeSpan EventTimeout = TimeSpan.FromSeconds(0); // Set in app.config. Initialised to zero to avoid a compiler warning.
        public const int DefaultRecursionLimit = 100;

        /// <summary>
        /// Runs once before the type is first used, so EventTimeout is set before any execution.
        /// Without an entry assembly the exe configuration is not opened; the settings are read
        /// from ConfigurationManager.AppSettings either way.
        /// </summary>
        static RuntimeManager()
        {
            if (Assembly.GetEntryAssembly() != null)
            { // An executable wants file to load from but a dll like Tests does not.
                ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()!.Location);
            }

            LoadFromAppConfig(ConfigurationManager.AppSettings);
        }

        private static void LoadFromAppConfig(NameValueCollection nameValueCollection)
        {
            var eventTimeout = nameValueCollection["EventTimeout"];
            if (!string.IsNullOrWhiteSpace(eventTimeout))
            {
                // A value that is not an integer is ignored and the timeout stays zero, which
                // leaves runs untimed.
                if (int.TryParse(eventTimeout, out var milliseconds))
                {
                    EventTimeout = new TimeSpan(0, 0, 0, 0, milliseconds);
                }
            }
        }

        /// <summary>
        /// Creates a RuntimeManager.
        /// If a breakpoint source is specified, allows it to be shared across current and new instances of RuntimeManager.
        /// </summary>
        public RuntimeManager(IRuntimeContextFactory? runtimeContextFactory = null,
            IBreakPointSource? breakPoints = null,
            IDispatcher? dispatcher = null,
            ILoggerFactory? loggerFactory = null)
        {
            RuntimeContextFactory     = runtimeContextFactory ?? ixrinia.Runtime.RuntimeContextFactory.Empty;
            BreakPoints              = breakPoints ?? EmptyBreakPointSource.Instance;
            Dispatcher               = dispatcher  ?? NullDispatcher.Instance;
            Logger                   = (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger(LogCategory.Runtime);
            // SetRuntimeError cannot have subscribers yet, so this only clears the stored error.
            ResetRuntimeError();
        }

        /// <summary>
        /// Pushes a <see cref="RuntimeContext"/> to the stack of active runtimes.
        /// </summary>
        /// <remarks>
        /// When run under a using statement will automatically pop the runtime context at the end of the using block.
        /// </remarks>
        public IDisposable Push(RuntimeContext runtimeContext)
        {
            // Disposing the returned scope pops the context, so nested pushes must be disposed in
            // reverse order. The push throws ArgumentOutOfRangeException when the recursion limit
            // is already reached.
            return new ScopeActiveRuntime(this, runtimeContext);
        }

        [SuppressMessage("Microsoft.Design", "CA1063")]
        private class ScopeActiveRuntime : IDisposable
        {
            public ScopeActiveRuntime(RuntimeManager manager, RuntimeContext runtime)
            {
                if (runtime == null)
                {
                    throw new ArgumentException("runtime");
                }

                // The push comes before subscribing, so a push beyond the recursion limit throws
                // before any handler is attached. TopLevelRuntimeStarted is raised on every push,
                // nested ones included, while TopLevelRuntimeFinished is raised only when the
                // stack empties.
                m_RuntimeManager = manager ?? throw new ArgumentNullException(nameof(manager));

                // Push the provided runtime as being the current active runtime.
                m_RuntimeManager.InternalPush(runtime);

                // Indicate we've started running top level (executing) Runnable.
                m_RuntimeManager.OnTopLevelRuntimeStarted(runtime.Runnable);

                // Subscribe to notifications from runtime.
                runtime.StateChanged += OnStateChanged;
                runtime.BreakOccured += OnBreak;
            }

            ~ScopeActiveRuntime()
            {
            }

            public void Dispose()
            {
                // Detaches from whatever context is on top, which is the one this scope pushed
                // only when scopes are disposed in reverse order of creation.
                var runtime = m_RuntimeManager.Current;

                runtime.StateChanged -= OnStateChanged;
                runtime.BreakOccured -= OnBreak;

                m_RuntimeManager.InternalPop();

                // The run counts as finished only when the last context leaves, and that also
                // clears the pending debug command.
                if (m_RuntimeManager.Runtimes.Count == 0)
                {

                    m_RuntimeManager.OnTopLevelRuntimeFinished(runtime.Runnable);
                }

                GC.SuppressFinalize(this);
            }

            private void OnStateChanged(object? sender, StateChangedEventArgs args)
            {
                m_RuntimeManager.OnInternalStateChanged(args.DebugState);
            }

            private void OnBreak(object? sender, BreakEventArgs args)
            {
                m_RuntimeManager.OnInternalBreak(args.BreakPointInfo);
            }

            private readonly RuntimeManager m_RuntimeManager;
        }

        protected IDispatcher Dispatcher { get; }
        private IRuntimeContextFactory RuntimeContextFactory { get; }
        private ILogger Logger { get; }
        /// <summary>
        /// Newest context first: AddFirst pushes and RemoveFirst pops, so First is always Current.
        /// </summary>
        private LinkedList<RuntimeContext> Runtimes { get; } = new LinkedList<RuntimeContext>();

        /// <summary>
        /// Shared by nested executions; only the execution that created it cancels it at the end.
        /// </summary>
        private Timer? LongRunningTimer { get; set; }

        public IBreakPointSource BreakPoints { get; }

        public RuntimeContext? Current => Runtimes.First?.Value;

        public RuntimeContext? Parent
        {
            get
            {
                if (Runtimes.Count <= 1)
                    return null;

                // The second node is the caller's context. Example: after pushing A, then B, then
                // C the list is C, B, A, so Current is C and Parent is B.
                return Runtimes.First.Next.Value;
            }
        }

        public int Count => Runtimes.Count;

        /// <summary>
        /// A null backing value reads as DefaultRecursionLimit.
        /// </summary>
        public int RecursionLimit { get => m_RecursionLimit.GetValueOrDefault(DefaultRecursionLimit); set => m_RecursionLimit = value; }

        /// <summary>
        /// Checked before each push, so with the default limit of 100 the stack holds at most 100
        /// contexts and the 101st push throws.
        /// </summary>
        public bool MaximumStackSizeReached => Runtimes.Count >= RecursionLimit;

        public bool Empty => Runtimes.Count == 0;

        public bool ExitRequired { get; private set; }

        public bool IsDebuggingEnabled
        {
            get => m_IsDebuggingEnabled;
            set => m_IsDebuggingEnabled = value;
        }

        public RuntimeError RuntimeError
        {
            // With no stored error, as after ResetRuntimeError, this reads as an error with code
            // NoError, empty strings and line zero.
            get => m_RuntimeError ?? new RuntimeError(0, string.Empty, string.Empty, string.Empty, string.Empty, 0);
            set
            {
                m_RuntimeError = value;
                OnSetRuntimeError();
            }
        }

        public event EventHandler<RuntimeErrorEventArgs>? SetRuntimeError;

        public void ResetRuntimeError()
        {
            // The default of a nullable struct is null, so the getter falls back to its zeroed
            // error.
            m_RuntimeError = default;
            OnSetRuntimeError();
        }

        private void InternalPush(RuntimeContext runtime)
        {
            if (MaximumStackSizeReached)
            {
                throw new ArgumentOutOfRangeException("runtime", "Cannot exceed maximum stack size.");
            }

            Runtimes.AddFirst(runtime);
        }

        private void InternalPop()
        {
            if (Runtimes.Count > 0)
            {
                Runtimes.RemoveFirst();
            }
        }

        protected virtual void OnSetRuntimeError()
        {
            SetRuntimeError?.Invoke(this, new RuntimeErrorEventArgs(m_RuntimeError));
        }


        public event EventHandler<RunnableEventArgs>? TopLevelRuntimeStarted;

        protected virtual void OnTopLevelRuntimeStarted(IRunnable runnable)
        {
            TopLevelRuntimeStarted?.Invoke(this, new RunnableEventArgs(runnable));
        }

        public event EventHandler<RunnableEventArgs>? TopLevelRuntimeFinished;

        protected virtual void OnTopLevelRuntimeFinished(IRunnable runnable)
        {
            CurrentDebugCommand = DebugCommand.None;
            TopLevelRuntimeFinished?.Invoke(this, new RunnableEventArgs(runnable));
        }

        public ExecuteResult Execute(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable, string? labelOrFunction, ExecuteOptions executeOptions = ExecuteOptions.None)
        {
            // Only this overload turns ExitRequired into ExecutionCompleted; the event overload
            // below returns it unchanged.
            var executeResult = Execute(runtimeEnvironment, runnable, labelOrFunction, Array.Empty<object>(), out _, null, executeOptions);
            if (executeResult == ExecuteResult.ExitRequired)
            {
                executeResult = ExecuteResult.ExecutionCompleted;
            }

            return executeResult;
        }

        public ExecuteResult Execute(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable, string? labelOrFunction, EventId? @event, ExecuteOptions executeOptions = ExecuteOptions.None)
        {
            return Execute(runtimeEnvironment, runnable, labelOrFunction, Array.Empty<object>(), out _, @event, executeOptions);
        }

        public ExecuteResult Execute(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable, string? function, object[] args, out object? returnValue, EventId? @event, ExecuteOptions executeOptions = ExecuteOptions.None)
        {
            // Wraps InternalExecute with start and finish log entries; the elapsed time is
            // formatted as minutes, seconds and milliseconds, for example 01:02.345.
            Logger.Info("Started executing {0}", string.IsNullOrEmpty(function) ? runnable.Name : runnable.Name + "." + function);
            var sw = new Stopwatch();
            sw.Start();
            var result = InternalExecute(runtimeEnvironment, runnable, function, args, @event, executeOptions);
            returnValue = result.ReturnValue;
            sw.Stop();
            Logger.Info("Finished executing {0} in {1}", string.IsNullOrEmpty(function) ? runnable.Name : runnable.Name + "." + function, sw.Elapsed.ToString("mm\\:ss\\.fff"));
            return result.Result;
        }

        private RuntimeExecuteResult InternalExecute(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable, string? function,
            object[] args, EventId? @event, ExecuteOptions executeOptions)
        {
            // Used only in log text: a null or blank function is logged as (global), while the
            // real value is what gets passed on.
            var actualFunction = !string.IsNullOrWhiteSpace(function) ? function! : "(global)";
            try
            {
                Logger.Trace($"Executing {runnable}.{actualFunction}");
                
                // After Terminate, every later execution returns ExitRequired immediately without
                // creating a context.
                if (ExitRequired)
                    return new RuntimeExecuteResult(ExecuteResult.ExitRequired, null);

                // A StepInto pending from the caller's context is added to this execution's
                // options, so stepping carries on into the called runnable.
                if (CurrentDebugCommand == DebugCommand.StepInto)
                {
                    // Propagate StepInto from one runnable to another.
                    executeOptions |= ExecuteOptions.StepInto;
                }

                // Create a runtime.
                using var runtime = RuntimeContextFactory.Create(runtimeEnvironment, runnable);
                // The context created above is disposed when the try block ends, after the Push
                // scope has popped it; if the push throws because the stack is full, the context
                // is still disposed.
                runtime.Event = @event;

                // Push it onto the stack of active runtimes.
                using (Push(runtime))
                {
                    var result = InternalExecuteRuntimeContext(runtime, function, args, @event, executeOptions);
                    Logger.Trace($"Execution {runnable}.{actualFunction} result={result.Result} returnValue='{result.ReturnValue ?? "(Null)"}'.");
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown unchanged, keeping its original stack
                // trace.
                Logger.Error(ex, $"Execution of '{runnable}.{actualFunction}' resulted in an exception.");
                throw;
            }
            finally
            {
                Logger.Trace($"Execution of {runnable}.{actualFunction} completed.");
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000")]
        [SuppressMessage("Microsoft.Design", "CA1031")]
        protected virtual RuntimeExecuteResult InternalExecuteRuntimeContext(RuntimeContext runtimeContext, string? function, object[] args, EventId? @event, ExecuteOptions executeOptions)
        {
            var createdTimer = false;
            var runningTooLong = false;
            // Only the outermost timed execution creates the timer; nested executions find it set
            // and leave it alone, so one timeout covers the whole run. A zero EventTimeout skips
            // timing.
            if ((LongRunningTimer == null) && (EventTimeout.TotalMilliseconds > 0))
            {
                LongRunningTimer = new Timer(EventTimeout.TotalMilliseconds);
                // Raised on a thread pool thread: it flags the overrun and asks whichever context
                // is current at that moment to terminate.
                LongRunningTimer.Elapsed += (s, e) =>
                {
                    runningTooLong = true;
                    Current?.Terminate();
                };
                LongRunningTimer.Start();
                createdTimer = true;
            }

            try
            {
                var result = runtimeContext.Execute(function, args, out var returnValue, @event, executeOptions);

                // A run that overran the timeout is reported as an exception in place of its
                // normal result.
                if (runningTooLong)
                {
                    throw new NewlookRuntimeException(ResourceStrings.EventTookTooLong!);
                }

                return new RuntimeExecuteResult(result, returnValue);
            }
            finally
            {
                // Cancel the timer if we started it.
                if (createdTimer)
                {
                    CancelLongRunningEventTimer();
                }
            }
        }

        #region IDebugger

        public DebugState CurrentDebugState
        {
            // With no active context the debugger reports Inactive.
            get => Current?.CurrentDebugState ?? DebugState.Inactive;
        }

        public DebugCommand CurrentDebugCommand
        {
            get => m_CurrentDebugCommand;
            private set
            {
                if (m_CurrentDebugCommand == value)
                    return;

                m_CurrentDebugCommand = value;
            }
        }

        private bool CanExecuteDebugCommand
        {
            // Continue, step and run-to commands are accepted only while paused with no command
            // pending; OnStateChanged and OnBreak reset the pending command to None when a pause
            // or break arrives.
            get => Current != null && CurrentDebugState == DebugState.Paused && CurrentDebugCommand == DebugCommand.None;
        }

        public void Continue()
        {
            if (!CanExecuteDebugCommand)
                return;

            CurrentDebugCommand = DebugCommand.Continue;
            Current?.Continue();
        }

        public void Break()
        {
            // Break is accepted while running freely, including after a Continue.
            if (Current == null || CurrentDebugState != DebugState.Running ||
                (CurrentDebugCommand != DebugCommand.None && CurrentDebugCommand != DebugCommand.Continue))
                return;

            CurrentDebugCommand = DebugCommand.Break;
            Current?.Break();
        }

        public void Stop()
        {
            bool isExecuting()
            {
                // Accepted while paused even with a command pending, or while running with none
                // pending. After Continue the command is Continue, so Stop is ignored until a
                // pause or break resets it.
                return (Current != null && CurrentDebugState == DebugState.Paused) ||
                        ((CurrentDebugState == DebugState.Running) && CurrentDebugCommand == DebugCommand.None);
            }

            if (!isExecuting())
                return;

            CurrentDebugCommand = DebugCommand.Stop;
            Current?.Stop();
        }

        public void StepInto()
        {
            if (!CanExecuteDebugCommand)
                return;

            CurrentDebugCommand = DebugCommand.StepInto;
            Current?.StepInto();
        }

        public void StepOver()
        {
            if (!CanExecuteDebugCommand)
                return;

            CurrentDebugCommand = DebugCommand.StepOver;
            Current?.StepOver();
        }

        public void StepOut()
        {
            if (!CanExecuteDebugCommand)
                return;

            CurrentDebugCommand = DebugCommand.StepOut;
            Current?.StepOut();
        }

        public void RunTo(int lineNumber)
        {
            if (!CanExecuteDebugCommand)
                return;

            CurrentDebugCommand = DebugCommand.RunTo;
            Current?.RunTo(lineNumber);
        }

        public void Terminate()
        {
            // The flag blocks every later InternalExecute, and each stacked context, not just the
            // current one, is told to terminate.
            ExitRequired = true;
            Runtimes.ForEach(runtime => runtime.Terminate());
        }

        public BreakPointInfo GetBreakPointInfo()
        {
            return Current?.GetBreakPointInfo() ?? default;
        }

        public CallStackFrame[] GetCallStack()
        {
            // Contexts are visited newest first and their frames joined, then each frame's Depth
            // is set to its index, so depth 0 is the first frame reported by the current context.
            var callStack = new List<CallStackFrame>();
            foreach (var runtime in Runtimes)
            {
                callStack.AddRange(runtime.GetCallStack());
            }

            for (var i = 0; i < callStack.Count; i++)
            {
                callStack[i].Depth = i;
            }

            return callStack.ToArray();
        }

        public ScriptVariable[] GetScriptVariables()
        {
            // Variables of the current context come first, followed by those of each caller in
            // turn.
            var result = new List<ScriptVariable>();
            foreach (var runtime in Runtimes)
            {
                result.AddRange(runtime.GetScriptVariables());
            }
            return result.ToArray();
        }

        public event EventHandler<StateChangedEventArgs>? StateChanged;
        public event EventHandler<BreakEventArgs>? BreakOccured;


        /// <summary>
        /// Hands the notification to the dispatcher's BeginInvoke instead of raising it on the
        /// context's thread.
        /// </summary>
        protected internal void OnInternalStateChanged(DebugState debugState)
        {
            // Marshal via dispatcher.
            Dispatcher.BeginInvoke(new Action<DebugState>(OnStateChanged), debugState);
        }

        protected void OnStateChanged(DebugState debugState)
        {
            // Any state other than Running cancels the timer, so time spent paused in the debugger
            // is not counted; this class creates a new timer only when an execution starts.
            if (debugState != DebugState.Running)
            {
                CancelLongRunningEventTimer();
            }

            if (debugState == DebugState.Paused)
            {
                // A pause completes the pending command, enabling debug commands again, and clears
                // the breakpoint source's temporary entries.
                CurrentDebugCommand = DebugCommand.None;
                BreakPoints.ClearTemporary();
            }

            StateChanged?.Invoke(this, new StateChangedEventArgs(debugState));
        }

        protected internal void OnInternalBreak(BreakPointInfo breakPointInfo)
        {
            // Marshal via dispatcher.
            Dispatcher.BeginInvoke(new Action<BreakPointInfo>(OnBreak), breakPointInfo);
        }

        protected void OnBreak(BreakPointInfo breakPointInfo)
        {
            // A break ends any pending command and stops the timeout, as a pause does.
            CurrentDebugCommand = DebugCommand.None;
            CancelLongRunningEventTimer();
            BreakOccured?.Invoke(this, new BreakEventArgs(breakPointInfo));
        }

        public void CancelLongRunningEventTimer()
        {
            // With no timer this does nothing; clearing the property lets the next outermost
            // execution create a fresh timer.
            LongRunningTimer?.Stop();
            LongRunningTimer?.Dispose();
            LongRunningTimer = null;
        }

        private int? m_RecursionLimit;
        private bool m_IsDebuggingEnabled;
        private RuntimeError? m_RuntimeError;
        private DebugCommand m_CurrentDebugCommand;

        #endregion

        /// <summary>
        /// Pairs the execution outcome with the value returned by the executed function, which
        /// Execute passes out to its caller.
        /// </summary>
        protected struct RuntimeExecuteResult
        {
            public ExecuteResult Result { get; }
            public object? ReturnValue { get; }

            public RuntimeExecuteResult(ExecuteResult result, object? returnValue)
            {
                Result = result;
                ReturnValue = returnValue;
            }
        }
    }
}
