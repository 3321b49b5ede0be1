using System;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;

using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Fields;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Configuration;
using ixrinia.Objects;
using ixrinia.Communications;
using ixrinia.Runtime;
using ixrinia.Resources;
using ixrinia.Resources;
using System.Windows.Threading;
using Action = System.Action;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Transaction player. Provides execution of transactions.
	/// </summary>
	public class TransactionPlayer : ITransactionPlayer
	{
		#region Fields

		private readonly IDispatcher m_Dispatcher;

		private readonly IDisplayManager m_DisplayManager;
		private readonly IGlobalObjectCollection m_Globals;
		private readonly IEventQueue m_EventQueue;
		private readonly ITransactionRules m_TransactionRules;

		private TransactionState m_State;
		private ITransaction m_Transaction;
		private Transaction m_TemporaryTrans;
		private TransactionData m_Data;
		private TransactionStep m_CurrentStep;
		private bool m_LocatedStartForm;
		// m_CurrentDataStep: The current step in the transaction data
		// that will be used to get this transaction's inputs and outputs.
		private int m_CurrentDataStep;
		private CancellationTokenSource m_CancelTokenSource;

		/// <summary>
		/// A WaitHandle that *may* be set when the transaction player needs
		/// to wait between steps. The presence of this object (non-null)
		/// determines whether the transaction is currently in step mode.
		/// </summary>
		private AutoResetEvent m_SteppingEvent;

		private static TimeSpan Timeout { get; } = TimeSpan.FromMinutes(1);

		private int m_FailedStepRetryCount;

		#endregion

		/// <summary>
		/// Enumeration giving the possible states of the TransactionPlayer.
		/// </summary>
		private enum TransactionState
		{
			/// <summary>
			/// Player is currently not playing.
			/// </summary>
			NotStarted,

			/// <summary>
			/// Player is currently playing.
			/// </summary>
			Playing,

			/// <summary>
			/// Player is currently paused.
			/// </summary>
			Paused,

			/// <summary>
			/// Player has completed playing the transaction successfully.
			/// </summary>
			Completed,

			/// <summary>
			/// Player is was aborted during play.
			/// </summary>
			Aborted,
		}

		#region Events

		/// <summary>
		/// Event which is raised when the player connects to the host.
		/// </summary>
		public event EventHandler<StepEventArgs> StepConnect;
		public event EventHandler<StepEventArgs> StepDisconnect;
		public event EventHandler<StepEventArgs> StepChanged;

		protected void OnStepConnect()
		{
			m_Dispatcher.InvokeEvent(StepConnect, this, new StepEventArgs(TryGetCurrentStep(),false));
		}

		protected void OnStepDisconnect()
		{
			m_Dispatcher.InvokeEvent(StepDisconnect, this, new StepEventArgs(TryGetCurrentStep(),false));
		}

		protected void OnStepChanged(bool skipped = false)
		{
			m_Dispatcher.InvokeEvent(StepChanged, this, new StepEventArgs(TryGetCurrentStep(), skipped));
		}

		#endregion

		/// <summary>
		/// Run the transaction.
		/// </summary>
		/// <param name="displayManager">Display manager.</param>
		/// <param name="runtimeEnvironment">Runtime environment.</param>
		/// <param name="eventQueue">Event queue controller.</param>
		/// <param name="transactionRules">Transaction rules (history and horizontal scrolling settings).</param>
		/// <param name="transaction">The transaction to run.</param>
		/// <param name="inArguments">Inputs, passed as strings.</param>
		/// <returns>Array of outputs, returned as strings.</returns>
		public static string[] TransactionCall(
			IDisplayManager displayManager,
			IRuntimeEnvironment runtimeEnvironment,
			IEventQueue eventQueue,
			ITransactionRules transactionRules,
			ITransaction transaction,
			params string[] inArguments)
		{
			TransactionPlayer transactionPlayer = new TransactionPlayer(
				displayManager,
				eventQueue,
				runtimeEnvironment.Globals,
				transactionRules,
				runtimeEnvironment.Dispatcher);
			return transactionPlayer.Play(transaction, inArguments);
		}

		public TransactionData Data => m_Data;

		public bool IsFinished => m_State == TransactionState.Completed
		                          || m_State == TransactionState.Aborted;

		#region IsStepping, Continue

		/// <summary>
		/// Boolean flag that determines whether the player waits between steps.
		/// </summary>
		/// <remarks>
		/// Set to true to cause the transaction player to enter "step" mode.<br/>
		/// In step mode transactions process a single step in the transaction, then
		/// wait for the next call to Continue before processing the next step.
		/// To exit step mode play the transaction to completion, or else set the flag back to false.
		/// </remarks>
		public bool IsStepping
		{
			get { return m_SteppingEvent != null; }

			set
			{
				// Turning stepping off sets the event first, so a pending WaitForContinue is
				// released before the handle is disposed.
				if (value != IsStepping)
				{
					if (value)
					{
						m_SteppingEvent = new AutoResetEvent(false);
					}
					else
					{
						// Make sure it's set before canceling, so that we don't
						// get the stepping event bugging out while the job is cancled
						m_SteppingEvent.Set();
						m_SteppingEvent.Dispose();
						m_SteppingEvent = null;
					}
				}
			}
		}

		#endregion

		public bool WasStoppedByUser { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ixrinia.ApplicationContext.TransactionPlayer"/> class.
		/// </summary>
		/// <param name="displayManager">Display manager.</param>
		/// <param name="eventQueue">Event queue controller.</param>
		/// <param name="globals">Object with which the transaction can get at backgroud objects.</param>
		/// <param name="transactionRules">transaction rules.</param>
		/// <param name="dispatcher">dispatcher to use for synchronization when transaction code needs to execute on a STA thread</param>
		public TransactionPlayer(
			IDisplayManager displayManager,
			IEventQueue eventQueue,
			IGlobalObjectCollection globals,
			ITransactionRules transactionRules,
			IDispatcher dispatcher)
		{
			m_Dispatcher = dispatcher;
			m_DisplayManager = displayManager;
			m_Globals = globals;
			m_EventQueue = eventQueue;
			m_TransactionRules = transactionRules;
			m_State = TransactionState.NotStarted;
			m_CurrentStep = null;
			m_CurrentDataStep = 0;
			m_LocatedStartForm = false;
			m_Data = new TransactionData();
			m_SteppingEvent = null;
			m_FailedStepRetryCount = 0;
		}

		/// <summary>
		/// Provides the public <see cref="ixrinia.ApplicationContext.TransactionPlayer.Cancel"/>
		/// method.<br/>
		/// Cancels play of the transaction.
		/// </summary>
		public virtual void Cancel()
		{
			// Signal the transaction player to stop play of the transaction.
			m_CancelTokenSource?.Cancel();
		}

		/// <summary>
		/// Provides the public <see cref="ixrinia.ApplicationContext.TransactionPlayer.Continue"/>
		/// method.<br/>
		/// Continues play of the transaction.
		/// </summary>
		public void Continue()
		{
			// If the job is not paused, ignore the continue command.
			if (m_State == TransactionState.Playing) return;

			// Signal the transaction player to continue play of the transaction.
			m_SteppingEvent?.Set();
		}

		/// <summary>
		/// Convenience method for command-line front end.
		/// </summary>
		/// <param name="transaction">Transaction to play.</param>
		/// <param name="inArguments">Input arguments to transaction, in order
		/// specified by the transaction.</param>
		/// <returns></returns>
		public string[] Play(
			ITransaction transaction,
			params string[] inArguments)
		{
			// Get transaction inputs.
			string[] input_names = transaction.InputFieldNames;

			// The count is checked even for KEY=VALUE arguments, so every input must be given
			// exactly once, although the order is then free.
			if (inArguments.Length != input_names.Length)
				throw new ArgumentException("Input fields");

			TransactionData trans_data = new TransactionData
			{
				Transaction = transaction.Name
			};

			bool appendKeys = false;

			// Check if input arguments use "KEY=VALUE" syntax
			if ((inArguments.Length != 0) && inArguments[0].Contains("="))
			{
				appendKeys = true;

				// Input arguments use "KEY=VALUE" syntax
				// Fill any provided inputs by matching names
				foreach (string inArgument in inArguments)
				{
					// Split argument at "=", missing value is zero-length string
					string[] splitArgs = inArgument.Split('=');
					// Verify "=" is only separator
					if (splitArgs.Length != 2)
						throw new ArgumentException($"Invalid format of argument: {inArgument}");
					trans_data.SetInputValue(splitArgs[0], splitArgs[1]);
				}
			}
			else
			{
				// Input arguments don't use "KEY=VALUE" syntax - use positional syntax
				for (int i = 0; i < input_names.Length; ++i)
				{
					string name = input_names[i];
					string value = inArguments[i];
					trans_data.SetInputValue(name, value);
				}
			}

			// Play the transaction.
			Play(transaction, trans_data);

			// Get transaction outputs.
			TransactionData data = Data;

			string[] output_names = transaction.OutputFieldNames;
			string[] outArguments = new string[output_names.Length];
			
			for (int i = 0; i < output_names.Length; ++i)
			{
				string name = output_names[i];
				string value = data.OutputValue(name);
				// Return output prepended with "KEY=" if using KEY=VALUE syntax
				// for inputs
				outArguments [i] = (appendKeys? name+"=" : "") + value;
			}

			// Return outputs.
			return outArguments;
		}

		/// <summary>
		/// The provides the actual play of a transaction.
		/// </summary>
		/// <param name="transaction">transaction to play</param>
		/// <param name="data">Transaction inputs</param>
		/// <returns></returns>
		public virtual bool Play(ITransaction transaction, TransactionData data)
		{
			bool timedOut = false;
			ExceptionDispatchInfo onReceiveExceptionInfo = null;

			// The cancellation source is also stored in a field so that Cancel, the timer and the
			// screen handler can all signal it; it is cleared in the finally block, which makes a
			// Cancel after play has ended a no-op.
			using (var cancelTokenSource = m_CancelTokenSource = new CancellationTokenSource())
			using (var timer = new System.Timers.Timer(Timeout.TotalMilliseconds))
			{
				// The timer runs on a pool thread; it only sets a flag and cancels, and the catch
				// block below turns that into a timeout error. Every received screen restarts it,
				// so the one-minute limit applies between screens, not to the whole transaction.
				timer.Elapsed += (s, e) =>
				{
					timedOut = true;
					m_CancelTokenSource?.Cancel();
				};
				timer.Start();

				DebugSingleton.Trace(LogCategory.TransactionPlayer,
					$"TRANSACTION PLAYER: Starting transaction: {transaction.Name}");

				foreach (var input in data.Inputs)
				{
					DebugSingleton.Trace(LogCategory.TransactionPlayer, $"TRANSACTION PLAYER:   Input: {input.Key} = \"{input.Value}\"");
				}

				m_Transaction = transaction;
				m_Data = data;
				m_CurrentStep = null;
				m_CurrentDataStep = 0;
				m_LocatedStartForm = false;
				m_FailedStepRetryCount = 0;
				m_State = TransactionState.Playing;

				// Automatic recognition is switched off for the duration of play and restored in
				// the finally block only if it was on before.
				bool wasRecognizing = m_DisplayManager.StopListening(); // We need to listen for screens manually

				// Screens are processed on the dispatcher at idle priority. Exceptions cannot
				// cross that boundary, so they are captured here, play is cancelled, and the
				// exception is rethrown on the calling thread once WaitForScreens returns.
				EventHandler<ScreenEventArgs> receivedScreenHandler = (sender, args) =>
					m_Dispatcher.BeginInvoke(new Action(() =>
					{
						try
						{
							OnReceiveScreen(sender, args, timer);
						}
						catch (Exception e)
						{
							onReceiveExceptionInfo = ExceptionDispatchInfo.Capture(e);
							m_CancelTokenSource?.Cancel();
						}
						// An abort that was handled by the OnAbort script does not throw, so the
						// wait has to be ended explicitly here.
						if (m_State == TransactionState.Aborted)
						{
							m_CancelTokenSource?.Cancel();
						}
					}), DispatcherPriority.ApplicationIdle);
				m_DisplayManager.ReceivedScreen += receivedScreenHandler;

				try
				{
					var result = m_EventQueue.TriggerEvent(m_Transaction.OnStart);
					if (result == TriggerResult.CancelEvent)
					{
						string msg = ErrorMessage.Format(RuntimeErrors.TransactionStepFailed, m_Transaction.OnStart);
						if (NotifyAbort(msg)) return false;
						throw new NewlookRuntimeException(msg);
					}

					if (!ProcessConnect()) return false;

					var session = m_DisplayManager.DisplayHostSession;
					if (!session.IsConnected)
					{
						string msg = string.Format(UIStrings.TransactionNotConnected, m_Transaction.Name);
						if (NotifyAbort(msg)) return false;
						throw new NewlookRuntimeException(msg);
					}

					m_DisplayManager.WaitWhileBusyCancelToken = cancelTokenSource.Token;
					// Blocks until the token is cancelled, whether by completion, abort, timeout
					// or the user.
					m_DisplayManager.WaitForScreens(cancelTokenSource.Token);
					onReceiveExceptionInfo?.Throw();
				}
				catch (OperationCanceledException )
				{
					// A captured handler exception takes priority over the cancellation that it
					// triggered itself.
					onReceiveExceptionInfo?.Throw();
					// Transaction may have been canceled due to timeout
					if (m_State != TransactionState.Aborted && timedOut)
					{
						DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Timed out waiting for host screen.");
						string msg = ErrorMessage.Format(RuntimeErrors.TransactionTimeout, m_Transaction.Name);
						if (NotifyAbort(msg)) return false;
						throw new NewlookRuntimeException(msg);
					}
				}
				catch (Exception e)
				{
					DebugSingleton.Trace(LogCategory.TransactionPlayer, $"TRANSACTION PLAYER: Exception: {e.Message}");
					throw;
				}
				finally
				{
					// Leaving play while still Playing or Paused means neither completion nor an
					// abort was reached, so it is counted as a user stop.
					if ((m_State == TransactionState.Playing)
					    || (m_State == TransactionState.Paused))
					{
						WasStoppedByUser = true;
						m_State = TransactionState.Aborted;
					}

					DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Transaction {0}.",
						new[] {m_State == TransactionState.Aborted ? "aborted" : "completed"});

					// These get reset so all other transactions
					// aren't totally off...
					timer.Stop();

					m_DisplayManager.WaitWhileBusyCancelToken = null;

					// Need to make sure this event isn't left hooked up.
					m_DisplayManager.ReceivedScreen -= receivedScreenHandler;

					if (wasRecognizing)
					{
						m_DisplayManager.StartListening();
					}

					m_CancelTokenSource = null;
				}
			}

			return (m_State == TransactionState.Completed);
		}

		#region Event Handlers

		/// <summary>
		/// Called each time a screen is received, checks if it matches what the transaction
		/// should receive and follows the instructions in the transaction if it does.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		/// <param name="timer"></param>
		protected virtual void OnReceiveScreen(object sender, ScreenEventArgs args, System.Timers.Timer timer)
		{
			var screen = (Screen)args.Screen;

			TraceCurrentScreen(screen);

			if (m_CancelTokenSource?.IsCancellationRequested ?? false)
			{
				NotifyAbort(@"Cancelled");
				return;
			}

			// Reset the timeout timer (each time a screen comes in)
			timer.Stop();
			timer.Start();

			if (screen.Transitional) return;

			if (DebugSingleton.LogCategory == LogCategory.TransactionPlayer)
			{
				string screenID = screen.ScreenID != null ? screen.ScreenID.Name : "<Unknown screen ID>";
				DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: OnReceive: {0}", screenID);
			}

			ProcessStep(screen);
		}

		#endregion

		#region Methods to get/set the current step

		/// <summary>
		/// Converts to <see cref="ixrinia.Repository.TransactionPath"/> the current step to the  next determined by the host response.
		/// </summary>
		/// <returns>
		/// The current transaction step.
		/// </returns>
		[SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
		public TransactionPath GetCurrentPath()
		{
			TransactionStep step = GetCurrentStep();
			if (step == null)
				return null;

			if (step.Paths.Count == 0)
				return null;

			// Searches forward from the data cursor for an entry keyed by the current step's
			// name, and moves the cursor there only when one is found. It never moves backwards,
			// so data entries that are skipped are not revisited.
			int dataStep = m_CurrentDataStep;
			while (dataStep < m_Data.Steps.Count)
			{
				if (m_Data.Steps[dataStep].Key == step.Name)
				{
					m_CurrentDataStep = dataStep;
					break;
				}
				dataStep++;
			}

			if (step.Paths.Count == 1)
				return step.Paths[0];

			// With several paths, the data entry's value names the path to take. If no entry
			// matched, the step's default path is used, and null is returned when there is none.
			if (dataStep < m_Data.Steps.Count)
				return step.FindPath(m_Data.Steps[dataStep].Value);

			if (!string.IsNullOrEmpty(step.DefaultPath)) return step.FindPath(step.DefaultPath);

			return null;
		}

		/// <summary>
		/// Gets the current transaction step.
		/// </summary>
		/// <returns>
		/// The current transaction step.
		/// </returns>
		public TransactionStep GetCurrentStep()
		{
			var step = TryGetCurrentStep();
			if (step == null)
				throw new NewlookRuntimeException();
			return step;
		}

		[SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
		private TransactionStep TryGetCurrentStep()
		{
			// While a temporary route is being followed, its first step takes the place of the
			// transaction's own current step.
			if (m_TemporaryTrans != null && m_TemporaryTrans.Steps.Count > 0)
				return m_TemporaryTrans.Steps[0];

			if (m_CurrentStep == null)
			{
				if (m_Transaction.Steps.Count == 0)
					return null;

				m_CurrentStep = m_Transaction.Steps[0];
				m_CurrentDataStep = 0;
			}

			return m_CurrentStep;
		}

		/// <summary>
		/// Sets the current step (the step to next go to).
		/// </summary>
		/// <param name="pPath">Path leading to step to go to next.</param>
		protected void SetCurrentStep(TransactionPath pPath)
		{
			if (pPath == null)
				throw new NewlookRuntimeException();

			// While a temporary route is active, the transaction's own step stays fixed, because
			// the route is still heading toward it.
			if (m_TemporaryTrans != null)
				return;

			string oldStepName = string.Empty;
			if (m_CurrentStep != null)
				oldStepName = m_CurrentStep.Name;

			m_CurrentStep = m_Transaction.FindStep(pPath.NextStep);
			if (m_CurrentStep == null)
				throw new NewlookRuntimeEnumException<RuntimeErrors>(
					RuntimeErrors.MalformedTransactionStep, pPath.AidKey, pPath.NextStep);
			DebugSingleton.Trace(LogCategory.TransactionPlayer,
				"TRANSACTION PLAYER: Setting next step to: {0}",
				new object[] {m_CurrentStep.Name});

			// Increment the step counter (if we are not on our last step
			// and if the we were on the step specified in the last option)
			if (m_CurrentDataStep < m_Data.Steps.Count)
			{
				if (m_Data.Steps[m_CurrentDataStep].Key == oldStepName)
				{
					++m_CurrentDataStep;
					DebugSingleton.Trace(LogCategory.TransactionPlayer,
						"TRANSACTION PLAYER: Transaction data step# incremented to {0}",
						new object[] { m_CurrentDataStep });
				}
			}
		}

		#endregion

		#region Screen Processing

		//----------------------------------
		protected bool ProcessConnect()
		{
			IApplicationObject applicationObject = m_Globals.AppObject();
			if (applicationObject == null)
				return false;

			try
			{
				// Connect to the appropriate system, if needed.
				if (m_DisplayManager.DisplayHostSession.IsConnected && m_Transaction.DoesConnect)
				{
					// The name of the new Connection is the same as
					// the previous so we don't need to disconnect
					// and connect again.
					var needToDisConnect = true;
					if (!m_Transaction.AlwaysReconnect)
					{
						if (m_DisplayManager.DisplayHostSession.Connection != null)
						{
							if (m_DisplayManager.DisplayHostSession.Connection.Name == m_Transaction.Connection)
								needToDisConnect = false;
						}
					}

					if (needToDisConnect)
					{
						DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Disconnecting from previous session...");

						if (m_DisplayManager.DisplayHostSession.IsConnectedLocally)
							applicationObject.CloseFile();
						else
							applicationObject.Disconnect(DisconnectOption.Display);
					}
				}

				// Tell the job to hide the newbar app
				applicationObject.ShowForms = false;

				// Connect...
				if (!m_DisplayManager.DisplayHostSession.IsConnected
				    && m_Transaction.DoesConnect
				    && (!string.IsNullOrEmpty(m_Transaction.Connection)))
				{
					OnStepConnect();

					DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Connecting to: {0}", m_Transaction.Connection);
					applicationObject.Connect(m_Transaction.Connection);

					// Wait for the trigger screen.
					if (m_DisplayManager == null)
						throw new NewlookRuntimeEnumException<CommErrors>(
							CommErrors.DisplayManagerNotFound);

					DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Waiting for first screen...");
					// After a fresh connect, the first screen arrives through ReceivedScreen, so
					// no step is processed here.
					return true;
				}

				// Otherwise just start going through the transaction.
				var screen = m_DisplayManager.ActiveScreen as Screen;
				// With no connect, play starts from whatever screen is already active.
				if (screen != null)
					ProcessStep(screen);
			}
			catch (NewlookRuntimeException e)
			{
				applicationObject.ShowForms = true;
				if (NotifyAbort(e.Message)) return false;
				throw;
			}
			catch (Exception e)
			{
				applicationObject.ShowForms = true;
				if (NotifyAbort(e.Message)) return false;
				throw new NewlookRuntimeEnumException<RuntimeErrors>(
					RuntimeErrors.UnexpectedTransactionException, e);
			}

			return true;
		}

		//----------------------------------
		protected void ProcessDisconnect()
		{
			if (!m_DisplayManager.DisplayHostSession.IsConnectedRemotely)
				return;

			if (!m_Transaction.DoesDisconnect)
				return;

			// The disconnect is queued on the dispatcher at DataBind priority, so it runs after
			// the current screen handler has returned.
			m_Dispatcher.BeginInvoke(new Action(() =>
			{
				OnStepDisconnect();
				DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Disconnecting...");

				var applicationObject = m_Globals.AppObject();
				applicationObject?.Disconnect(DisconnectOption.Display);
			}), DispatcherPriority.DataBind);
		}

		//----------------------------------
		protected virtual void ProcessStep(Screen screen)
		{
			IApplicationObject applicationObject = m_Globals.AppObject();
			if (applicationObject == null)
				return;

			try
			{
				if (m_CurrentStep != null)
					applicationObject.ShowForms = m_CurrentStep.ShowForm;

				OnStepChanged();

				// Make sure that screen matches what we expect.
				if (screen == null)
					throw new NewlookRuntimeEnumException<CommErrors>(
						CommErrors.DisplayManagerNotFound);

				// We need to have a screen ID before we can do anything
				if (!screen.HostScreen.HasScreenID)
					throw new NewlookRuntimeEnumException<RuntimeErrors>(
						RuntimeErrors.ScreenNotRecognized);

				TransactionStep trans_step = null;

				// Start searching from current step
				// Stepping back even if we find a step that is further ahead
				// should be  OK. The current step will get set to that step
				// and the search should fail again until we find the current screen.
				while (true)
				{
					// Step through the transaction manually, one keystroke at a time.
					if (IsStepping)
					{
						WaitForContinue(m_CancelTokenSource);
					}

					// See if the job was canceled by the user.
					if (m_CancelTokenSource?.IsCancellationRequested ?? false)
						return;

					trans_step = GetCurrentStep();

					// Handle the case where the transaction doesn't have any steps...
					if (trans_step == null)
						throw new NewlookRuntimeException();

					if (DebugSingleton.IsLogCategoryEnabled(
						LogCategory.TransactionPlayer, LogLevel.Info))
					{
						DebugSingleton.Trace(LogCategory.TransactionPlayer,
							"TRANSACTION PLAYER: Processing transaction step: {0}",
							new object[] {trans_step.Name});
						DebugSingleton.Trace(LogCategory.TransactionPlayer,
							"TRANSACTION PLAYER: Looking for screen: {0}",
							new object[] {trans_step.Form});
						DebugSingleton.Trace(LogCategory.TransactionPlayer,
							"TRANSACTION PLAYER:     Current screen: {0}",
							new object[] {screen.ScreenID.Name});
					}

					// See if the current screen matches what the transaction expects.
					if (screen.ScreenID.Name == trans_step.Form)
					{
						DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Current screen matches!");

						// Reaching the start form by normal matching ends route-finding and drops
						// any temporary route.
						if (trans_step.Form == m_Transaction.StartForm)
						{
							// We are done looking for a start form if we locate it normally.
							m_LocatedStartForm = true;
							m_TemporaryTrans = null;
						}

						break;
					}

					// Check if the current screen matches steps further ahead
					if (CanSkipAheadToScreen(trans_step, screen))
					{
						DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Current screen matches steps further ahead...");

						// It does, change to that step and then do that step
						TransactionPath trans_path = trans_step.Paths[0];
						SetCurrentStep(trans_path);

						OnStepChanged(true);
						continue;
					}

					// If the current screen doesn't match what we expect...
					DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Current screen doesn't match current step");

					// Check exception handling
					// For now we will support 1 exception screen for the whole transaction.
					TransactionStep exception_step = FindExceptionStep(screen);

					if (exception_step != null)
					{
						// The exception step replaces the current step outright, without touching
						// the data cursor.
						m_CurrentStep = exception_step;
						OnStepChanged();
						break;
					}

					// We accept transactions that have any screen as a starting screen
					// find the quickest way to get to the screen where we are wanting/expecting to be.
					if (!m_LocatedStartForm)
					{
						// A route to the start form is already being followed.
						if (m_TemporaryTrans != null)
							break;

						m_FailedStepRetryCount += 1;
						// After five failed attempts no new route is searched; play falls through
						// to the optional-step check and then to an error.
						if (m_FailedStepRetryCount >= 5)
						{
							DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Attempted to find correct step too many times!");
						}
						else
						{
							ApplicationGraph applicationGraph = new ApplicationGraph(m_TransactionRules);
							Transaction quickestRoute = new Transaction();

							// Actually generate a possible route and set that as tmpTrans
							if (applicationGraph.FindQuickestRoute(screen.ScreenID.Name, trans_step.Form, ref quickestRoute)
							    && (quickestRoute.Steps.Count > 0))
							{
								m_TemporaryTrans = quickestRoute;
								break;
							}
						}
					}

					// Check if the current step is optional and skip if it is.
					if (trans_step.CanSkip)
					{
						DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: Assuming current step is optional...");
						TransactionPath trans_path = trans_step.Paths[0];
						SetCurrentStep(trans_path);

						OnStepChanged(true);
						continue;
					}

					DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: At the wrong screen!");
					// Once the start form has been seen, a mismatch is reported as a wrong step;
					// before that, it is reported as an unrecognised screen.
					if (m_LocatedStartForm)
					{
						string sStr = "'" + trans_step.Name + "'";
						string sScreen = "'" + screen.ScreenID.Name + "'";
						throw new NewlookRuntimeEnumException<RuntimeErrors>(
							RuntimeErrors.NotAtTransactionStep, sStr, sScreen);
					}

					throw new NewlookRuntimeEnumException<RuntimeErrors>(
						RuntimeErrors.ScreenNotRecognized);
				}

				// At this point, we know that the screen is the one expected and we can
				// continue on with the transaction...

				// Re-get m_CurrentStep, which might have changed...
				trans_step = GetCurrentStep();
				if (trans_step == null)
				{
					DebugSingleton.Trace(LogCategory.TransactionPlayer, "Failed to retrieve current step.");
					throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.UnexpectedTransactionException);
				}

				DebugSingleton.Trace(LogCategory.TransactionPlayer,
					"TRANSACTION PLAYER: Using {0} step: {1}",
					new object[] {m_TemporaryTrans != null ? "temporary " : m_Transaction.Name, trans_step.Name});

				if (TriggerResult.CancelEvent == m_EventQueue.TriggerEvent(trans_step.OnReceive))
				{
					throw new NewlookRuntimeEnumException<RuntimeErrors>(
						RuntimeErrors.TransactionStepFailed, trans_step.OnReceive, "CancelEvent");
				}

				ReadFieldValues(screen);

				// Check if we are done...
				bool isDone = false;
				// A step is final when it has no path, or a single path that lacks either an aid
				// key or a next step. Outputs have already been read, so they are kept even on the
				// final step.
				switch (trans_step.Paths.Count)
				{
					// 0 paths indicates that we have reached the end of the transaction
					case 0:
						isDone = true;
						break;
					case 1:
						TransactionPath trans_path = trans_step.Paths[0];
						if (string.IsNullOrEmpty(trans_path.AidKey)
						    || string.IsNullOrEmpty(trans_path.NextStep))
						{
							isDone = true;
						}

						break;
				}

				if (isDone)
				{
					DebugSingleton.Trace(LogCategory.TransactionPlayer,
						"TRANSACTION PLAYER: Current step has no more steps...finished!");
					ProcessDisconnect();
					m_State = TransactionState.Completed;
					// Cancelling the token is what ends WaitForScreens in Play; the state is set
					// first, so Play returns true.
					m_CancelTokenSource?.Cancel();
					m_EventQueue.TriggerEvent(m_Transaction.OnFinish);
					return;
				}

				// If we are in the midst of the transaction we need to send data
				// Tell the job to hide the newbar app
				applicationObject.ShowForms = false;
				// Fields are filled before OnSend runs, so a script can still look at or change
				// them before the key is sent.
				Field autoEnterField = SendFieldValues(screen);

				// A "CancelEvent" will cause the aid key NOT to be sent.
				if (TriggerResult.CancelEvent == m_EventQueue.TriggerEvent(trans_step.OnSend))
				{
					throw new NewlookRuntimeEnumException<RuntimeErrors>(
						RuntimeErrors.TransactionStepFailed, trans_step.OnSend, "CancelEvent");
				}

				SendAidKey(screen, autoEnterField);
			}
			catch (NewlookRuntimeException e)
			{
				applicationObject.ShowForms = true;
				if (NotifyAbort(e.Message))
					return;

				throw;
			}
			catch (Exception e)
			{
				applicationObject.ShowForms = true;
				if (NotifyAbort(e.Message))
					return;

				throw new NewlookRuntimeEnumException<RuntimeErrors>(
					RuntimeErrors.UnexpectedTransactionException, e);
			}
		}

		private TransactionStep FindExceptionStep(Screen screen)
		{
			for (int i = 0; i < m_Transaction.Steps.Count; ++i)
			{
				TransactionStep step = m_Transaction.Steps[i];
				if (step.ExceptionStep && screen.ScreenID.Name == step.Form)
				{
					DebugSingleton.Trace(LogCategory.TransactionPlayer,
						"TRANSACTION PLAYER: Current screen matches exception screen.");
					return step;
				}
			}

			return null;
		}

		/// <summary>
		/// Follows the chain of skippable steps through their first paths until one expects this
		/// screen. It returns false at the first step that cannot be skipped or when a next step is
		/// missing.
		/// </summary>
		private bool CanSkipAheadToScreen(TransactionStep step, Screen screen)
		{
			do
			{
				if (!step.CanSkip)
					return false;

				TransactionPath path = step.Paths[0];
				step = m_Transaction.FindStep(path.NextStep);
				if (step == null)
					return false;
			} while (screen.ScreenID.Name != step.Form);

			return true;
		}

		#region Screen/Form Utility methods

		protected void ReadFieldValues(Screen screen)
		{
			TransactionStep trans_step = GetCurrentStep();
			if (trans_step == null)
				throw new NewlookRuntimeEnumException<RuntimeErrors>(
					RuntimeErrors.UnexpectedTransactionException);

			TransactionPath trans_path = GetCurrentPath();
			if (trans_path == null)
				return;

			// Read all the input values...
			foreach (ixrinia.Repository.TransactionChange change in trans_path.Changes)
			{
				if (change.Type != TransactionChange.ChangeTypes.OutputFieldType)
					continue;

				// Position is tried first, then the recorded field ID. If neither finds the field,
				// an empty output value is stored.
				Field field = screen.FindFieldByRowCol(change.Row, change.Column) as Field
				              ?? screen.FindFieldById((uint)change.FieldID);

				// Get the value
				string strVal = string.Empty;
				if(field != null)
					strVal = GetFieldOutputText(field);

				// If it's too long, chop off the end but only if length is given.
				if ((change.Length != 0)
				    && (change.Length < strVal.Length))
				{
					strVal = strVal.Substring(0, change.Length);
				}

				// Password outputs are stored as asterisks of the same length, so the real text
				// never reaches the outputs.
				if (change.Password && (!string.IsNullOrEmpty(strVal)))
				{
					strVal = new string('*', strVal.Length);
				}

				DebugSingleton.Trace(LogCategory.TransactionPlayer,
					"TRANSACTION PLAYER: Saving output value: Name=\"{0}\", Value=\"{1}\"",
					change.Name, strVal);

				m_Data.SetOutputValue(change.Name, strVal);
			}
		}

		/// <summary>
		/// The property that is read depends on the field type; any other type, or a property that
		/// is not a string, yields an empty string.
		/// </summary>
		static private string GetFieldOutputText(Field field)
		{
			switch (field.HostField.Type)
			{
				// Caption fields
				case FieldType.LineHead:
				case FieldType.FieldHead:
				case FieldType.ApplicationNameFieldHead:
					if (ObjectMetaInfo.TryGetProperty(field, "Caption", out object caption))
					{
						if (caption is string s)
						{
							return s;
						}
					}
					break;

				// Value fields
				case FieldType.CheckBox:
				case FieldType.RadioButton:
				case FieldType.ListBox:
					if (ObjectMetaInfo.TryGetProperty(field, nameof(CheckBoxField.Value), out var val))
					{
						if (val is string s)
						{
							return s;
						}
					}

					break;

				// Type-able fields
				case FieldType.FieldData:
				case FieldType.Password:
				case FieldType.ComboBox:
				case FieldType.TextBox:
				case FieldType.MultiLineTextBox:
				case FieldType.DateEdit:
				case FieldType.NumericEdit:
					if (ObjectMetaInfo.TryGetProperty(field, "Text", out object text))
					{
						if (text is string s)
						{
							return s;
						}
					}

					break;
			}

			return string.Empty;
		}

		// Return autoEnter field.
		protected Field SendFieldValues(Screen screen)
		{
			Field autoEnterField = null;

			TransactionStep trans_step = GetCurrentStep();
			if (trans_step == null)
				throw new NewlookRuntimeEnumException<RuntimeErrors>(
					RuntimeErrors.UnexpectedTransactionException);

			TransactionPath trans_path = GetCurrentPath();
			if (trans_path == null)
				throw new NewlookRuntimeEnumException<RuntimeErrors>(
					RuntimeErrors.UnexpectedTransactionException,
					trans_step.Name);

			foreach (TransactionChange change in trans_path.Changes)
			{
				var locatedByPosition = (Field)screen.FindFieldByRowCol(change.Row, change.Column);
				var locatedById = screen.FindFieldById((uint)change.FieldID);
				
				// At least one of these lookups have to succeed.
				var field = locatedByPosition ?? locatedById;
				if (field == null)
				{
					// The error message includes the change's name only when it has one.
					if (!string.IsNullOrWhiteSpace(change.Name))
					{
						throw new NewlookRuntimeException(
							string.Format(ResourceStrings.NamedFieldNotFoundForChange,
								change.Name, change.Row, change.Column, trans_step.Name, trans_path.Name)
						);
					}
					else
					{
						throw new NewlookRuntimeException(
							string.Format(ResourceStrings.UnnamedFieldNotFoundForChange,
								change.Row, change.Column, trans_step.Name, trans_path.Name)
						);
					}
				}

				// Check if the field is a submit-edit (aka auto-enter) field.
				if (field.FFW.IsAutoEnter)
				{
					autoEnterField = field;
				}

				// If we have another (and different) way to find the field (by it's ID)
				// we use that way instead. If the host screen has changed this will keep
				// us going.
				if (locatedById != null && field != locatedById && locatedById.HostField.Type == FieldType.CheckBox)
				{
					locatedById.HostField.OutputText = "1"; // Check it
					ObjectMetaInfo.SetProperty(locatedById, nameof(CheckBoxField.Value), locatedById.HostField.OutputText);
				}

				// The masked copy is used only for tracing; the field itself receives the unmasked
				// value.
				string strVal = change.Value;

				if (change.Password && (!string.IsNullOrEmpty(strVal)))
				{
					strVal = new string('*', strVal.Length);
				}

				switch (change.Type)
				{
					case (TransactionChange.ChangeTypes.ConstantFieldType):
						if (ObjectMetaInfo.HasProperty(field, "Text"))
						{
							ObjectMetaInfo.SetProperty(field, "Text", change.Value);
							field.HostField.FieldFormatWord.IsModifiedDataTag = true;
						}

						DebugSingleton.Trace(LogCategory.TransactionPlayer,
							"TRANSACTION PLAYER:     Setting constant '{0}' to \"{1}\" at row {2}, col {3}",
							new object[]
							{
								!string.IsNullOrEmpty(change.Name) ? change.Name : "(None)",
								strVal,
								field.HostField.OutRow,
								field.HostField.OutColumn
							});

						break;
					case (TransactionChange.ChangeTypes.InputFieldType):
						if (ObjectMetaInfo.HasProperty(field, "Text"))
						{
							ObjectMetaInfo.SetProperty(field, "Text", m_Data.InputValue(change.Name));
							field.HostField.FieldFormatWord.IsModifiedDataTag = true;
						}
						
						DebugSingleton.Trace(LogCategory.TransactionPlayer,
							"TRANSACTION PLAYER:     Setting input field '{0}' to \"{1}\" at row {2}, col {3}",
							!string.IsNullOrEmpty(change.Name) ? change.Name : "(None)",
							strVal,
							field.HostField.OutRow,
							field.HostField.OutColumn);

						break;
					case (TransactionChange.ChangeTypes.OutputFieldType):
						;
						break;
					default:
						throw new NewlookRuntimeEnumException<RuntimeErrors>(
							RuntimeErrors.UnexpectedTransactionException
						);
				}
			}

			return autoEnterField;
		}

		protected void SendAidKey(Screen screen, Field autoEnterField)
		{
			// Send the AID key...
			TransactionStep trans_step = GetCurrentStep();
			if (trans_step == null)
				throw new NewlookRuntimeEnumException<RuntimeErrors>(
					RuntimeErrors.UnexpectedTransactionException);

			TransactionPath trans_path = GetCurrentPath();
			if (trans_path == null)
				throw new NewlookRuntimeEnumException<RuntimeErrors>(
					RuntimeErrors.UnexpectedTransactionException);

			// The cursor is set before sending the AIDkey, just in case the
			// AIDkey is a command to edit the field.
			// Format in path.HostCoursor is: "int,int"
			int nLoc = trans_path.HostCursor.IndexOf(',');
			if (nLoc >= 0)
			{
				var lhs = trans_path.HostCursor.Substring(0, nLoc);
				var rhs = trans_path.HostCursor.Substring(nLoc + 1);

				int nRow = int.Parse(lhs);
				int nCol = int.Parse(rhs);

				// Host cursor is recorded 1-based as "row,col" and converted to a 0-based linear
				// buffer offset; for example "3,10" on an 80-column screen gives (3-1)*80 + (10-1)
				// = 169. A string with no comma leaves the cursor where it is.
				screen.HostScreen.CursorPosition = (nRow - 1) * screen.HostScreen.PSColumns + (nCol - 1);
			}

			var aidKeyString = trans_path.AidKey;

			DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER:     Sending AID key: {0}", trans_path.AidKey);

			VirtualKey virtualKey;

			// Check if aid key is not defined
			if (string.IsNullOrEmpty(aidKeyString))
			{
				virtualKey = VirtualKey.Enter;
			}
			// Check if auto-advance is desired
			else if (string.CompareOrdinal(aidKeyString, "Auto Advance") == 0)
			{
				// Auto-advance using "enter" for local, or no key for remote
				virtualKey = m_DisplayManager.DisplayHostSession.IsConnectedLocally ? VirtualKey.Enter : VirtualKey.None;
			}
			else
			{
				// Otherwise just use the next string.
				virtualKey = VirtualKeyDescriptions.Parse(aidKeyString);
			}

			// We need to reset the current step before waiting for the updated
			// screen. The step needs to be set before we get more crazy events from bad
			// transactions like ones that are missing screens and multiple events are generated
			// because of perious states.
			m_DisplayManager.Update(virtualKey, null, autoEnterField);
			// The step is advanced only after the key has been handed to the display manager, so
			// the next received screen is matched against the step that follows this one.
			SetCurrentStep(trans_path);

			// Remove temporary step
			if (m_TemporaryTrans != null)
			{
				// The temporary route is consumed one step per key sent; once it is empty, play
				// falls back to the recorded transaction's current step.
				m_TemporaryTrans.RemoveStep(0);
				if (m_TemporaryTrans.Steps.Count == 0)
				{
					m_TemporaryTrans = null;
				}
			}
		}

		#endregion

		#endregion Screen Processing

		/// <summary>
		/// Called when we need to abort the transaction in an orderly manner.
		/// For example, after receiving the wrong screen from the host,
		/// this method allows an NewlookTransaction Script written by the
		/// user to take corrective action.
		/// </summary>
		/// <remarks>
		/// A subclass may override this method to add additional logic
		/// for aborting the transaction. But generally this method
		/// should not be overridden. If you need additional logic after
		/// calling calling this method, then consider implementing an
		/// exception handler. You should always call this base class
		/// method after processing the exception.
		/// </remarks>
		/// <param name="error">
		/// Reason for the abort, which might be displayed
		/// to the user.
		/// </param>
		/// <returns>
		/// Return true if NewlookTransaction Script is
		/// invoked as a result of this method; otherwise false.
		/// </returns>
		protected bool NotifyAbort(string error)
		{
			// The state is set to Aborted even when there is no script; the bool only tells
			// callers whether to return quietly or throw.
			m_State = TransactionState.Aborted;

			if (!string.IsNullOrEmpty(m_Transaction.OnAbort))
			{
				m_EventQueue.TriggerEvent(m_Transaction.OnAbort);
				return true;
			}

			return false;
		}

		private void WaitForContinue(CancellationTokenSource cancelTokenSource)
		{
			m_Dispatcher.Invoke(() =>
			{
				// Runs on the dispatcher thread and pumps it through Run until either Continue or
				// cancellation completes, so the UI keeps processing while play is paused.
				m_State = TransactionState.Paused;

				var cancellationCompletionSource = new TaskCompletionSource<bool>();
				var steppingTask = m_SteppingEvent.ToTask();

				using (cancelTokenSource.Token.Register(() => cancellationCompletionSource.TrySetResult(false)))
				{
					while (!cancelTokenSource.IsCancellationRequested)
					{
						var task = m_Dispatcher.Run(async () => await Task.WhenAny(steppingTask, cancellationCompletionSource.Task).ConfigureAwait(false));
						if (task.IsCompleted)
							break;
					}
				}

				// The event is reset so the next step waits again. It may already be null if
				// stepping was switched off in the meantime.
				m_SteppingEvent?.Reset();
			});
		}

		private void TraceCurrentScreen(IScreen screen)
		{
			if (screen == null)
				return;

			if (DebugSingleton.LogCategory != LogCategory.TransactionPlayer)
				return;

			if (screen.ScreenID != null)
				DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: We are at: {0}", screen.ScreenID.Name);
			else
				DebugSingleton.Trace(LogCategory.TransactionPlayer, "TRANSACTION PLAYER: We are at an unknown screen.");
			
			DebugSingleton.Trace(LogCategory.TransactionPlayer,
				"TRANSACTION PLAYER: Waiting for next screen...(busy={0})",
				screen.Transitional ? "Yes" : "No");
		}
	}
}
