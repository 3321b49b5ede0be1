/*
 * Runtime environment for a running application that logs changes to key capturing. After each run
 * it turns ShowForms back on once the runtime manager has nothing left. Run is sealed so that this
 * cleanup always follows; subclasses change execution through InternalRun instead.
 */
using System;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.COM;
using ixrinia.Utilities.Fonts;
using ixrinia.Utilities.Logging;
using Newtonsoft.Json.Linq;

namespace ixrinia.ApplicationContext
{
	public class ApplicationRuntimeEnvironment : RuntimeEnvironment, IApplicationRuntimeEnvironment
	{
		public override bool CapturingKeys
		{
			get => base.CapturingKeys;
			set
			{
				base.CapturingKeys = value;
				this.RuntimeLogger.Trace(value ? "Capturing keys is enabled" : "Capturing keys is disabled. Processing queued keys");
			}
		}
		public Libraries Libraries { get; }

		public ApplicationRuntimeEnvironment(IRunnableManager runnableManager, IRuntimeManager runtimeManager, IBuiltins builtins,
			IGlobalObjectCollection globals, ILoggerFactory loggerFactory, IDispatcher dispatcher)
			: base(runnableManager, runtimeManager, builtins, globals, loggerFactory, dispatcher)
		{
			// Built over the UserTypes that the base environment exposes.
			Libraries = new Libraries(UserTypes);
		}

		public sealed override ExecuteResult Run(IRunnable runnable, RunOptions runOptions)
		{
			if (runnable is null)
			{
				throw new ArgumentNullException(nameof(runnable));
			}

			try
			{
				return InternalRun(runnable, runOptions);
			}
			finally
			{
				// This runs in finally, so ShowForms is restored even when the run throws.
				ClearShowForms();
			}
		}

		protected virtual ExecuteResult InternalRun(IRunnable runnable, RunOptions runOptions) => base.Run(runnable, runOptions);

		protected void ClearShowForms()
		{
			// Acts only when RuntimeManager reports Empty; otherwise ShowForms is left untouched.
			if (!RuntimeManager.Empty)
			{
				return;
			}

			var application = Globals.AppObject();
			if (application == null)
			{
				return;
			}

			if (!application.ShowForms)
			{
				application.ShowForms = true;
			}
		}
	}
}
