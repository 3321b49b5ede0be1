/*
 * Runs each input, script and transaction request on a thread supplied by the state manager rather
 * than on the calling thread. Each public override packs its arguments into a worker-data object
 * and hands it to StateManager.StartThreadAndWait, and the worker method calls the base
 * implementation with those arguments. Where there is a result, the worker stores it back in the
 * same object, and the caller reads it after the wait returns.
 */
using System.Threading;

namespace obderio.Web
{
	public class DefaultSessionRequestHandler : SessionRequestHandlerBase
	{
		public DefaultSessionRequestHandler(ISessionRequestStateManager stateManager, IProcessInputHandler processInputHandler, ixrinia.ApplicationContext.DisplayManager displayManager, ixrinia.ApplicationContext.IApplicationRuntimeEnvironment runtimeEnvironment)
			: base(stateManager, processInputHandler, displayManager, runtimeEnvironment)
		{

		}

		public override void ProcessInput(ActionConversionResult action)
		{
			var taskData = new ProcessInputWorkerData()
			{
				Action = action,
			};

			StateManager.StartThreadAndWait(new ParameterizedThreadStart(ProcessInputWorkerThread), taskData);
		}

		private void ProcessInputWorkerThread(object state)
		{
			var taskData = (ProcessInputWorkerData)state;
			// Calls the base implementation; calling ProcessInput here would re-enter the override
			// and start yet another thread.
			base.ProcessInput(taskData.Action);
		}

		public override object RunScript(string scriptName, string functionName, object[] arguments)
		{
			var workerData = new ScriptWorkerData()
			{
				ScriptName = scriptName,
				FunctionName = functionName,
				Arguments = arguments,
				Result = null,
			};

			StateManager.StartThreadAndWait(new ParameterizedThreadStart(ScriptWorkerThread), workerData);
			// Read only after StartThreadAndWait returns, by which time the worker has written it.
			return workerData.Result;
		}

		private void ScriptWorkerThread(object state)
		{
			var workerData = (ScriptWorkerData)state;
			workerData.Result = base.RunScript(workerData.ScriptName, workerData.FunctionName, workerData.Arguments);
		}

		/// <summary>
		/// A class rather than a struct: the worker would receive a boxed copy of a struct, so a
		/// result written into it would not reach the caller.
		/// </summary>
		private class ScriptWorkerData
		{
			public string ScriptName;

			public string FunctionName;

			public object[] Arguments;

			public object Result;
		}

		public override string[] PlayTransaction(string transactionName, string[] inArguments)
		{
			var workerData = new TransactionWorkerData()
			{
				TransactionName = transactionName,
				Arguments = inArguments,
				Result = null
			};

			StateManager.StartThreadAndWait(new ParameterizedThreadStart(TransactionWorkerThread), workerData);
			return workerData.Result;
		}

		private void TransactionWorkerThread(object state)
		{
			var workerData = (TransactionWorkerData)state;
			workerData.Result = base.PlayTransaction(workerData.TransactionName, workerData.Arguments);
		}

		private class TransactionWorkerData
		{
			public string TransactionName;

			public string[] Arguments;

			public string[] Result;
		}

		private struct ProcessInputWorkerData
		{
			public ActionConversionResult Action;
		}
	}
}
