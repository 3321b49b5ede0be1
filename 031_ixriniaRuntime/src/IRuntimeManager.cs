using System;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Maintains a stack of runtime contexts and provides debugging services.
    /// </summary>
    public interface IRuntimeManager : IDebugger
    {
        /// <summary>
        /// Includes the temporary breakpoints added during stepping.
        /// </summary>
        IBreakPointSource BreakPoints { get; }

        /// <summary>
        /// Current is the top of the stack and Parent the entry below it.
        /// </summary>
        RuntimeContext Current { get; }

        RuntimeContext Parent { get; }

        DebugCommand CurrentDebugCommand { get; }

        /// <summary>
        /// Gets the number of items in the stack
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a value indicating if the stack is empty
        /// </summary>
        bool Empty { get; }

        /// <summary>
        /// Determines if a new entry can be pushed onto the stack
        /// </summary>
        bool MaximumStackSizeReached { get; }

        /// <summary>
        /// Limits nesting; MaximumStackSizeReached reports when no more can be pushed.
        /// </summary>
        int RecursionLimit { get; set; }

        /// <summary>
        /// Gets the last runtime error
        /// </summary>
        RuntimeError RuntimeError { get; set; }

        /// <summary>
        /// Determines if the runtime environment is being debugged
        /// </summary>
        bool IsDebuggingEnabled { get; set; }

        /// <summary>
        /// Determines if exit has been requested for this runtime
        /// </summary>
        bool ExitRequired { get; }

        /// <summary>
        /// Disposing the returned object pops the context, so use it in a using block.
        /// </summary>
        IDisposable Push(RuntimeContext runtimeContext);

        event EventHandler<RuntimeErrorEventArgs> SetRuntimeError;

        event EventHandler<RunnableEventArgs> TopLevelRuntimeStarted;

        event EventHandler<RunnableEventArgs> TopLevelRuntimeFinished;

        /// <summary>
        /// Runs a label or function of a runnable and returns its result.
        /// </summary>
        ExecuteResult Execute(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable, string labelOrFunction, ExecuteOptions executeOptions = ExecuteOptions.None);

        ExecuteResult Execute(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable, string labelOrFunction, EventId? @event, ExecuteOptions executeOptions = ExecuteOptions.None);

        /// <summary>
        /// Calls a function with arguments; the value it returns comes back through result.
        /// </summary>
        ExecuteResult Execute(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable, string function, Object[] args, out Object result, EventId? @event, ExecuteOptions executeOptions);

        void ResetRuntimeError();

        void CancelLongRunningEventTimer();
    }
}
