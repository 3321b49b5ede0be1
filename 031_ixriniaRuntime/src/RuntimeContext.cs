/*
 * Abstract base for a debugger-capable execution context over one runnable. Subclasses implement
 * execution, stepping, breakpoints and inspection, and raise StateChanged and BreakOccured through
 * the protected On methods. Disposal follows the standard pattern, with subclasses overriding
 * Dispose(bool).
 */
using System;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
	public abstract class RuntimeContext : IDebugger, IDisposable
	{
		public abstract IRunnable Runnable { get; }

        /// <summary>
        /// Passes false so that overrides can tell finalization apart from an explicit Dispose
        /// call.
        /// </summary>
        ~RuntimeContext()
        {
            Dispose(false);
        }

        private EventId? _event;

		public EventId? Event
		{
			get => _event; 
            set => _event = value;
        }

		public abstract DebugState CurrentDebugState { get; }
		public abstract ExecuteResult Execute(string function, object[] args, out object result, EventId? @event, ExecuteOptions executeOptions);

		// This is a simple call when asking the debugger to execute an 
		// execution context that has already been opened
		public ExecuteResult Execute(string function = null)
		{
			// Runs with no arguments, no event and no options, and discards the result. Handled is
			// reported as Success, so callers see a single success value.
			var ret = Execute(function, Array.Empty<object>(), out var _, null /*event*/, ExecuteOptions.None);
            if (ret == ExecuteResult.Handled) ret = ExecuteResult.Success;
            return ret;
		}

		public abstract void Continue();
		public abstract void Break();
		public abstract void Stop();
		public abstract void StepInto();
		public abstract void StepOver();
		public abstract void StepOut();
		public abstract void RunTo(int lineNumber);
		public abstract void Terminate();

		public abstract BreakPointInfo GetBreakPointInfo();

		public abstract CallStackFrame[] GetCallStack();

		public abstract ScriptVariable[] GetScriptVariables();

		public virtual event EventHandler<StateChangedEventArgs> StateChanged;
		public virtual event EventHandler<BreakEventArgs> BreakOccured;

		protected virtual void OnStateChanged(DebugState debugState)
		{
			StateChanged?.Invoke(this, new StateChangedEventArgs(debugState));
		}

		protected virtual void OnBreak(BreakPointInfo breakPointInfo)
		{
			BreakOccured?.Invoke(this, new BreakEventArgs(breakPointInfo));
		}

        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization after an explicit dispose, so Dispose(false) does not run
            // later.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
