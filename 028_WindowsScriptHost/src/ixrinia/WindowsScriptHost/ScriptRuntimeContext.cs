/*
 * Runs a script through a ScriptRuntime built fresh for each Execute call, and exposes debugger
 * control while that run lasts. Execute builds the runtime from the environment's globals,
 * breakpoints and dispatcher. It then subscribes to the runtime's break, start and finish events,
 * loads every runnable that is an IScript, and invokes this context's own script. Errors are
 * stored on the runtime manager and passed to the environment's OnError. The events drive a shared
 * debug state that gates the Continue, Stop, step and inspection members. The runtime field is set
 * only during Execute, so outside a run those members do nothing or return fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.WindowsScriptHost
{
    public class ScriptRuntimeContext : RuntimeContext
    {
        private IRuntimeEnvironment m_RuntimeEnvironment;
        private InvokeHelperFactory m_InvokeHelperFactory;
        /// <summary>
        /// This field is non-null only inside Execute, and every debugger member tests it before
        /// use.
        /// </summary>
        private ScriptRuntime m_ScriptRuntime;
        private Script m_Script;
        /// <summary>
        /// After construction this field changes only through InternalCurrentDebugState, so every
        /// later change is announced.
        /// </summary>
        private DebugState m_DebugState;

        public ScriptRuntimeContext(IRuntimeEnvironment runtimeEnvironment,
            InvokeHelperFactory invokeHelperFactory,
            Script script)
        {
            // Starting at Inactive means the first OnScriptStarted raises a state change.
            m_DebugState = DebugState.Inactive;
            // success stays false if any assignment throws, and then the finally releases the base
            // class before the exception leaves the constructor.
            bool success = false;
            try
            {
                m_RuntimeEnvironment = runtimeEnvironment;
                m_InvokeHelperFactory = invokeHelperFactory;
                m_Script = script;
                success = true;
            }
            finally
            {
                if (!success)
                    base.Dispose(true);
            }
        }

        private void FinalizerCleanup()
        {
        }

        private void DestructorCleanup()
        {
        }

        /// <summary>
        /// Following the standard dispose pattern, true selects DestructorCleanup and false selects
        /// FinalizerCleanup. In both branches the base disposal sits in a finally block, so it runs
        /// even if the derived cleanup throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DestructorCleanup();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    FinalizerCleanup();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        /// <summary>
        /// Builds a new factory and context for a single call; the using block disposes the context
        /// whether Execute returns or throws.
        /// </summary>
        public static ExecuteResult Run(IRuntimeEnvironment runtimeEnvironment, Script script, string function)
        {
            var invokeHelperFactory = new InvokeHelperFactory();

            using (var runtimeContext = new ScriptRuntimeContext(runtimeEnvironment, invokeHelperFactory, script))
                return runtimeContext.Execute(function);
        }

        public static ExecuteResult Run(IRuntimeEnvironment runtimeEnvironment, Script script)
        {
            return Run(runtimeEnvironment, script, null);
        }

        public override ExecuteResult Execute(string function, object[] args, out object result, Nullable<EventId> _event, ExecuteOptions executeOptions)
        {
            // Assigned before anything can fail, because the error paths return without touching
            // result again.
            result = null;

            Event = _event;

            try
            {
                // The runtime is created per call, so scripts, breakpoints and handlers from an
                // earlier run never carry over.
                m_ScriptRuntime = new ScriptRuntime(new ScriptContext(
                    m_InvokeHelperFactory,
                    m_RuntimeEnvironment.Globals,
                    m_RuntimeEnvironment.RuntimeManager.BreakPoints,
                    m_RuntimeEnvironment.Dispatcher),
                    m_RuntimeEnvironment.RuntimeManager.IsDebuggingEnabled);
                // InvalidOperationException is not caught by any clause below, so it leaves
                // Execute once the finally has disposed the runtime.
                if (m_RuntimeEnvironment.RuntimeManager.IsDebuggingEnabled
                    && !m_ScriptRuntime.IsDebuggerSupported)
                {
                    throw new InvalidOperationException(
                        "Microsoft Script Debugger is not available.\nSee: https://kb.example/kb?kbnum=17220");
                }

                // Subscribing before scripts are loaded and invoked lets the first start event
                // move the state to Running.
                m_ScriptRuntime.ScriptBreak += new ScriptBreakHandler(this.OnScriptBreak);
                m_ScriptRuntime.ScriptStarted += new ScriptStartedHandler(this.OnScriptStarted);
                m_ScriptRuntime.ScriptFinished += new ScriptFinishedHandler(this.OnScriptFinished);

                // Every runnable that passes IsScript is loaded, not only this context's script;
                // ToScriptData copies each one's name, language and source.
                foreach (ScriptData scriptData in
                    Enumerable.Select(
                        Enumerable.Where(
                            m_RuntimeEnvironment.RunnableManager.Runnables,
                            new Func<IRunnable, bool>(IsScript)),
                        new Func<IRunnable, ScriptData>(ToScriptData)))
                {
                    m_ScriptRuntime.AddScript(scriptData);
                }

                // Invokes this context's script by name, passing function, args and options
                // through unchanged.
                result = m_ScriptRuntime.InvokeScript(Runnable.Name, function, args, executeOptions);
            }
            catch (COMException exception)
            {
                // A COM failure is recorded with its HRESULT and this context's script name, then
                // handed to OnError.
                m_RuntimeEnvironment.RuntimeManager.RuntimeError = CreateRuntimeErrorFrom(exception);

                return ShowScriptError();
            }
            catch (ScriptParseException exception)
            {
                // This clause must stay above the ScriptException clause, since
                // ScriptParseException derives from it and a catch for a derived type after its
                // base does not compile.
                m_RuntimeEnvironment.RuntimeManager.RuntimeError = CreateRuntimeErrorFrom(exception);

                return ShowScriptError();
            }
            catch (ScriptException exception)
            {
                m_RuntimeEnvironment.RuntimeManager.RuntimeError = CreateRuntimeErrorFrom(exception);

                // The error stays recorded on the manager, but when an exit is required OnError is
                // skipped and the run counts as a success.
                if (m_RuntimeEnvironment.RuntimeManager.ExitRequired)
                    return ExecuteResult.Success;

                return ShowScriptError();
            }
            catch (NewlookRuntimeException)
            {
                // Any other NewlookRuntimeException returns the raw value -1 cast to
                // ExecuteResult, without recording an error or calling OnError. A RuntimeException
                // thrown by ShowScriptError in an earlier clause never reaches here, because a
                // catch does not handle exceptions thrown from a sibling catch.
                return (ExecuteResult)(-1);
            }
            finally
            {
                if (null != m_ScriptRuntime)
                {
                    // Removal works with new delegate instances because delegates compare equal by
                    // target and method. Unsubscribing before disposal stops further events from
                    // reaching this context.
                    m_ScriptRuntime.ScriptBreak -= new ScriptBreakHandler(this.OnScriptBreak);
                    m_ScriptRuntime.ScriptStarted -= new ScriptStartedHandler(this.OnScriptStarted);
                    m_ScriptRuntime.ScriptFinished -= new ScriptFinishedHandler(this.OnScriptFinished);

                    ScriptRuntime scriptRuntime = m_ScriptRuntime;
                    if (scriptRuntime != null)
                        ((IDisposable)scriptRuntime).Dispose();

                    // Clearing the field turns every debugger member, Terminate included, into a
                    // no-op once the run ends.
                    m_ScriptRuntime = null;
                }
            }

            // Reached only when InvokeScript returned without throwing.
            return ExecuteResult.Success;
        }

        /// <summary>
        /// IsInstanceOfType returns false for null, so null entries are filtered out as well.
        /// </summary>
        public static bool IsScript(IRunnable runnable)
        {
            return typeof(IScript).IsInstanceOfType(runnable);
        }

        public static ScriptData ToScriptData(IRunnable runnable)
        {
            // The direct cast throws InvalidCastException for anything that is not an IScript, so
            // call this only on runnables that passed IsScript.
            IScript script = (IScript)runnable;

            return new ScriptData(script.Name, script.ScriptLanguage, script.Source);
        }

        private RuntimeError CreateRuntimeErrorFrom(COMException exception)
        {
            // A COMException carries no script line, so the last argument is -1. The language and
            // name come from this context's script.
            RuntimeError runtimeError = new RuntimeError(
                exception.ErrorCode,
                Script.ScriptLanguage,
                exception.Message,
                Script.Name,
                string.Empty,
                -1);

            // GC.KeepAlive keeps this context reachable up to this call; the same call follows the
            // work in the members below.
            GC.KeepAlive(this);
            return runtimeError;
        }

        private RuntimeError CreateRuntimeErrorFrom(ScriptException exception)
        {
            // The uint code and line are cast to int, which is unchecked by default, so a code of
            // 0x80000000 becomes -2147483648. The language comes from this context's script, not
            // from the exception's _Source.
            RuntimeError runtimeError = new RuntimeError(
                (int)exception.ErrorCode,
                Script.ScriptLanguage,
                exception.Description,
                exception.ScriptName,
                string.Empty,
                (int)exception.Line);

            GC.KeepAlive(this);
            return runtimeError;
        }

        /// <summary>
        /// Continue gives Success, and a silent failure or Edit give NextObject. Fail and any other
        /// value throw a RuntimeException carrying the stored error.
        /// </summary>
        private ExecuteResult ShowScriptError()
        {
            // The error was stored by the catch clause in Execute just before this method was
            // called.
            RuntimeError runtimeError = m_RuntimeEnvironment.RuntimeManager.RuntimeError;
            switch (m_RuntimeEnvironment.OnError(this, runtimeError))
            {
                case ErrorAction.ERROR_ACTION_CONTINUE:
                    GC.KeepAlive(this);
                    return ExecuteResult.Success;

                case ErrorAction.ERROR_ACTION_FAIL:
                    break;

                case ErrorAction.ERROR_ACTION_FAIL_SILENTLY:
                    GC.KeepAlive(this);
                    return ExecuteResult.NextObject;

                case ErrorAction.ERROR_ACTION_EDIT:
                    GC.KeepAlive(this);
                    return ExecuteResult.NextObject;
            }

            // Reads the error from the manager again, so if an OnError handler replaced it, the
            // replacement is what gets thrown.
            throw new RuntimeException(m_RuntimeEnvironment.RuntimeManager.RuntimeError);
        }

        private Script Script
        {
            get
            {
                return m_Script;
            }
        }

        private DebugState InternalCurrentDebugState
        {
            get
            {
                return m_DebugState;
            }

            set
            {
                // Only a real change is stored and announced through OnStateChanged; setting the
                // same state twice raises nothing.
                if (m_DebugState != value)
                {
                    m_DebugState = value;
                    OnStateChanged(value);
                }
            }
        }

        public override IRunnable Runnable
        {
            get
            {
                // Runnable and Script are the same object, the script passed to the constructor.
                return Script;
            }
        }

        public override DebugState CurrentDebugState
        {
            get
            {
                return InternalCurrentDebugState;
            }
        }

        /// <summary>
        /// Debugger commands act only while a runtime exists and the script is paused;
        /// otherwise they do nothing.
        /// </summary>
        public override void Continue()
        {
            if (null != m_ScriptRuntime
                && CurrentDebugState == DebugState.Paused)
            {
                m_ScriptRuntime.DebugGo();

                GC.KeepAlive(this);
            }
        }

        public override void Stop()
        {
            if (null != m_ScriptRuntime)
            {
                // Unlike Continue and the step commands, Stop also acts while Running; when
                // Inactive it does nothing.
                switch (CurrentDebugState)
                {
                    case DebugState.Paused:
                    case DebugState.Running:
                        m_ScriptRuntime.DebugStop();

                        GC.KeepAlive(this);
                        break;
                }
            }
        }

        /// <summary>
        /// Breaking into a running script and running to a line need a script debugger, which the
        /// runtime does not offer (IsDebuggerSupported); the script runs on.
        /// </summary>
        public override void Break()
        {
        }

        public override void RunTo(int lineNumber)
        {
        }

        /// <summary>
        /// Uses the same runtime and Paused guard as Continue.
        /// </summary>
        public override void StepInto()
        {
            if (null != m_ScriptRuntime
                && CurrentDebugState == DebugState.Paused)
            {
                m_ScriptRuntime.DebugStepInto();

                GC.KeepAlive(this);
            }
        }

        public override void StepOver()
        {
            if (null != m_ScriptRuntime
                && CurrentDebugState == DebugState.Paused)
            {
                m_ScriptRuntime.DebugStepOver();

                GC.KeepAlive(this);
            }
        }

        public override void StepOut()
        {
            if (null != m_ScriptRuntime
                && CurrentDebugState == DebugState.Paused)
            {
                m_ScriptRuntime.DebugStepOut();

                GC.KeepAlive(this);
            }
        }

        public override void Terminate()
        {
            // The field is read once into a local, so the null test and the call see the same
            // instance even if Execute's finally clears the field meanwhile.
            ScriptRuntime scriptRuntime = m_ScriptRuntime;
            // Terminate has no debug-state check, so it also reaches a script that is Running.
            if (null != scriptRuntime)
                scriptRuntime.InterruptScript();

            GC.KeepAlive(this);
        }

        public override Runtime.BreakPointInfo GetBreakPointInfo()
        {
            if (null != m_ScriptRuntime
                && CurrentDebugState == DebugState.Paused)
            {
                // Being paused with no breakpoint info is treated as an error.
                BreakPointInfo? nativeBreakPointInfo = m_ScriptRuntime.GetBreakPointInfo();
                if (!nativeBreakPointInfo.HasValue)
                    throw new ArgumentNullException();

                // The reason is converted by numeric value, so Runtime.BreakReason and the native
                // reason must keep matching values; OnScriptBreak does the same conversion.
                Runtime.BreakPointInfo breakPointInfo = default(Runtime.BreakPointInfo);
                breakPointInfo.BreakReason = (Runtime.BreakReason)nativeBreakPointInfo.Value.Reason;
                breakPointInfo.CurrentLine = nativeBreakPointInfo.Value.Line;
                breakPointInfo.CurrentPosition = nativeBreakPointInfo.Value.Position;
                breakPointInfo.ScriptName = nativeBreakPointInfo.Value.ScriptName;

                GC.KeepAlive(this);
                return breakPointInfo;
            }

            // Thrown when no runtime exists, or when the state is Running or Inactive.
            throw new InvalidOperationException();
        }

        public override Runtime.CallStackFrame[] GetCallStack()
        {
            // The fallback is a single frame naming this script, with no function, position 0,0
            // and depth -1. It is returned when not paused, or when the runtime reports no frames.
            Runtime.CallStackFrame[] defaultCallStack =
            {
                new Runtime.CallStackFrame(Runnable.Name, null, 0, 0, -1)
            };

            if (null != m_ScriptRuntime
                && CurrentDebugState == DebugState.Paused)
            {
                // The runtime's entries are copied into a list first, then each becomes one frame
                // through ToCallStackFrame, keeping the runtime's order.
                Runtime.CallStackFrame[] callStack = Enumerable.ToArray(
                    Enumerable.Select(
                        new List<CallStackEntry>(m_ScriptRuntime.GetCallStack()),
                        new Func<CallStackEntry, Runtime.CallStackFrame>(ToCallStackFrame)));

                GC.KeepAlive(this);
                return (callStack.Length > 0) ? callStack : defaultCallStack;
            }

            return defaultCallStack;
        }

        public override Runtime.ScriptVariable[] GetScriptVariables()
        {
            if (null != m_ScriptRuntime
                && CurrentDebugState == DebugState.Paused)
            {
                Runtime.ScriptVariable[] scriptVariables = Enumerable.ToArray(
                    Enumerable.Select(
                        new List<VariableEntry>(m_ScriptRuntime.GetVariables()),
                        new Func<VariableEntry, Runtime.ScriptVariable>(ToScriptVariable)));

                GC.KeepAlive(this);
                return scriptVariables;
            }

            // Outside a pause the caller gets an empty array, never null.
            return new Runtime.ScriptVariable[0];
        }

        public static Runtime.CallStackFrame ToCallStackFrame(CallStackEntry callStackEntry)
        {
            return new Runtime.CallStackFrame(
                callStackEntry.m_Runnable,
                callStackEntry.m_FunctionName,
                callStackEntry.m_CurLine,
                callStackEntry.m_CurPos,
                callStackEntry.m_Depth);
        }

        public static Runtime.ScriptVariable ToScriptVariable(VariableEntry variableEntry)
        {
            // Attributes are converted by numeric value, so the two attribute types must keep
            // matching flag values.
            return new Runtime.ScriptVariable(
                variableEntry.Name,
                variableEntry.FullName,
                variableEntry.Type,
                variableEntry.Value,
                (Runtime.ScriptVariableAttributes)variableEntry.Attributes);
        }

        /// <summary>
        /// State becomes Paused before OnBreak, so handlers that ask for the call stack or variables
        /// pass the Paused check.
        /// </summary>
        protected virtual void OnScriptBreak(BreakPointInfo nativeBreakPointInfo)
        {
            InternalCurrentDebugState = DebugState.Paused;

            // This is the same conversion as in GetBreakPointInfo; change both together.
            Runtime.BreakPointInfo breakPointInfo = default(Runtime.BreakPointInfo);
            breakPointInfo.BreakReason = (Runtime.BreakReason)nativeBreakPointInfo.Reason;
            breakPointInfo.CurrentLine = nativeBreakPointInfo.Line;
            breakPointInfo.CurrentPosition = nativeBreakPointInfo.Position;
            breakPointInfo.ScriptName = nativeBreakPointInfo.ScriptName;

            OnBreak(breakPointInfo);
        }

        protected virtual void OnScriptStarted()
        {
            // Running enables Stop, while Continue, stepping and inspection still wait for Paused.
            InternalCurrentDebugState = DebugState.Running;
        }

        /// <summary>
        /// Returning to Inactive disables the debugger commands again.
        /// </summary>
        protected virtual void OnScriptFinished()
        {
            InternalCurrentDebugState = DebugState.Inactive;
        }
    }
}
