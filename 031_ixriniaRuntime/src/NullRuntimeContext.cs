/*
 * Stands in as a runtime context that can run nothing: its Runnable is null, and each debugger or
 * execution member throws NotSupportedException, including the inherited parameterless Execute,
 * which calls the throwing overload.
 */
using System;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
	public class NullRuntimeContext : RuntimeContext
	{
		/// <summary>
		/// No setter and no constructor assign this, so it always reads null.
		/// </summary>
		public override IRunnable Runnable { get; }

		public override DebugState CurrentDebugState
		{
			get { throw new NotSupportedException(); }
		}

		public override void Break()
		{
			throw new NotSupportedException();
		}

		public override void Continue()
		{
			throw new NotSupportedException();
		}

		public override void RunTo(int lineNumber)
		{
			throw new NotSupportedException();
		}

		public override void StepInto()
		{
			throw new NotSupportedException();
		}

		public override void StepOut()
		{
			throw new NotSupportedException();
		}

		public override void StepOver()
		{
			throw new NotSupportedException();
		}

		public override void Stop()
		{
			throw new NotSupportedException();
		}

		public override void Terminate()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Throws before the out parameter is assigned, so callers never receive a result value.
		/// </summary>
		public override ExecuteResult Execute(string function, object[] args, out object result, EventId? @event, ExecuteOptions executeOptions)
		{
			throw new NotSupportedException();
		}

		public override BreakPointInfo GetBreakPointInfo()
		{
			throw new NotSupportedException();
		}

		public override CallStackFrame[] GetCallStack()
		{
			throw new NotSupportedException();
		}

		public override ScriptVariable[] GetScriptVariables()
		{
			throw new NotSupportedException();
		}
	}
}
