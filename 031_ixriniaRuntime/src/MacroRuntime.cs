/*
 * Runs a Macro line by line, with an optional debugger that can pause it between lines. Execute
 * creates either a plain ActionEnumerator or an ActionEnumeratorDebugger. InternalExecuteMacro
 * then jumps to the requested label and loops over MoveNext: it evaluates each line's condition,
 * runs the action or a nested RunMacro, and stops once Result reports Abort, Error, Stopped or
 * Cancelled. When called from another thread, conditions, actions and repeat checks are marshalled
 * onto RuntimeEnvironment.Dispatcher. Failures become RuntimeError values that ShowMacroError
 * routes to this macro's error handler, then to a parent macro's handler, then to the
 * environment's OnError. The debugger links a host thread and the macro thread through two
 * AutoResetEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Threading;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime.Actions;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Runtime
{
	/// <summary>
	/// Holds the state of one run: the enumerator built by Execute, the start macro, and the last
	/// condition result. Members that read m_ActionEnumerator, such as CurrentLine,
	/// ErrorHandlerLineNumber and GetCallStack, need Execute to have run first, because the field
	/// stays null until then.
	/// </summary>
	public class MacroRuntime :RuntimeContext
	{
		private static readonly string TimeTillFirstYieldConfigName;
		/// <summary>
		/// Stays null unless the appSettings value parses as an integer.
		/// </summary>
		private static TimeSpan? s_TimeTillFirstYield;
		private ActionEnumerator m_ActionEnumerator;
		private readonly Macro m_StartMacro;
		private readonly ILogger m_Logger;
		/// <summary>
		/// Result of the most recent line condition that evaluated cleanly; a line whose condition
		/// is "..." reuses it. It starts true, so a "..." condition before any other condition lets
		/// its line run.
		/// </summary>
		private bool m_ConditionResult;

		/// <summary>
		/// Falls back to 300 ms when the setting is missing or not an integer; a setting of "1000"
		/// gives one second.
		/// </summary>
		private static TimeSpan? TimeTillFirstYield => s_TimeTillFirstYield ?? TimeSpan.FromMilliseconds(300);

		static MacroRuntime()
		{
			TimeTillFirstYieldConfigName = "MacroRuntimeTimeTillFirstYield";
			if (Assembly.GetEntryAssembly() != null)
			{
				ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
			}

			// The settings are read from ConfigurationManager.AppSettings even when there is no
			// entry assembly.
			LoadFromAppConfig(ConfigurationManager.AppSettings);
		}
		private static void LoadFromAppConfig(NameValueCollection nameValueCollection)
		{
			if (int.TryParse(nameValueCollection[TimeTillFirstYieldConfigName], out var iTimeTillFirstYieldMSec))
				s_TimeTillFirstYield = TimeSpan.FromMilliseconds(iTimeTillFirstYieldMSec);
		}
		/// <summary>
		/// The action enumerator is not created here; Execute builds a new one on each call.
		/// </summary>
		public MacroRuntime(IRuntimeEnvironment runtimeEnvironment, ILogger logger, Macro startMacro)
		{
			RuntimeEnvironment = runtimeEnvironment;
			m_StartMacro = startMacro;
			m_Logger = logger;
			m_ConditionResult = true;
		}

		
		#region IRuntimeContext Members

		/// <summary>
		/// Convenience entry that logs nothing and disposes the runtime, so a debugger enumerator,
		/// if one was made, is unsubscribed and disposed afterwards.
		/// </summary>
		public static ExecuteResult Run(IRuntimeEnvironment runtimeEnvironment, Macro macro)
		{
			using (var macroRuntime = new MacroRuntime(runtimeEnvironment, NullLogger.Instance, macro))
			{
				return macroRuntime.Execute(null);
			}
		}

		/// <summary>
		/// Builds a fresh enumerator on every call, so error handler state and the line position
		/// from an earlier call do not carry over. The out result is set to null.
		/// </summary>
		public override ExecuteResult Execute(string function, object[] args, out object result, EventId? @event, ExecuteOptions executeOptions)
		{
			result = null;

			if (RuntimeEnvironment.RuntimeManager.IsDebuggingEnabled)
			{
				// The debugger blocks the macro thread in MoveNext while it waits for host
				// commands, so starting it on the dispatcher thread is refused.
				if (RuntimeEnvironment.Dispatcher.CheckAccess())
				{
					throw new NotSupportedException("Macro debugging is not supported on the 'Dispatcher' thread.");
				}

				// With the StepInto option the debugger starts Paused, so it breaks before the
				// first line runs.
				var debugger = new ActionEnumeratorDebugger(RuntimeEnvironment.RuntimeManager, m_StartMacro, executeOptions.HasFlag(ExecuteOptions.StepInto));
				debugger.Break += OnDebuggerActionEnumeratorBreak;
				debugger.StateChanged += OnDebuggerActionEnumeratorStateChanged;

				m_ActionEnumerator = debugger;
			}
			else
			{
				m_ActionEnumerator = new ActionEnumerator(RuntimeEnvironment.RuntimeManager, m_StartMacro);
			}

			return InternalExecuteMacro(m_StartMacro, function, @event);
		}
		#endregion

		/// <summary>
		/// A null macro counts as success. Exit requests, Abort and StopMacro are reported to the
		/// caller as Success, so only Error (and StopAllMacros' Cancelled) reach it.
		/// </summary>
		private ExecuteResult InternalExecuteMacro(Macro macro, string label, EventId? @event=null)
		{
			// A null macro means there is nothing to run.
			if (macro == null)
			{
				return ExecuteResult.Success;
			}

			try
			{
				// Stored so that nested RunMacro calls pass the same event on to the macros they
				// start.
				Event = @event;

				// Two arguments bind to the void overload below rather than back to this method,
				// because this method's third parameter is optional.
				InternalExecuteMacro(macro, label);

				if (RuntimeManager.ExitRequired || Result == ExecuteResult.Abort || Result == ExecuteResult.Stopped)
				{
					Result = ExecuteResult.Success;
				}

				return Result;
			}
			catch (Exception e)
			{
				// Logged and then rethrown unchanged, so the caller still sees the original
				// exception.
				m_Logger.Error(e, "RunMacro: Unexpected exception ({0})", e.Message);
				throw;
			}
		}
		/// <summary>
		/// Line index of this macro's error handler, where -1 means none. ParentHasErrorHandler
		/// reads it on a parent runtime to decide whether an error should bubble up.
		/// </summary>
		internal int ErrorHandlerLineNumber
		{
			get => m_ActionEnumerator.ErrorHandlerLineNumber;
			set => m_ActionEnumerator.ErrorHandlerLineNumber = value;
		}
		internal bool IsErrorHandlerActive => m_ActionEnumerator.IsErrorHandlerActive;
		internal ActionLine CurrentLine => m_ActionEnumerator.Current;
		internal ExecuteResult Result { get; set; }
		/// <summary>
		/// Before Execute this is the start macro; once GotoLabel has moved into another macro, it
		/// reports the macro that is active now.
		/// </summary>
		public override IRunnable Runnable => m_ActionEnumerator?.ActiveMacro ?? m_StartMacro;

		public LValue CalculateLValue(string name)
		{
			// An index of -1 makes a parse failure report argument number 0.
			return CalculateLValue(name, -1, true);
		}
		/// <summary>
		/// Shared pattern for the three Calculate methods: undefined variables are created
		/// automatically only when RuntimeManager.Current is set. A parse failure becomes an
		/// ActionParserException that carries the 1-based argument number, so iArgIndex 0 is
		/// reported as "1".
		/// </summary>
		public LValue CalculateLValue(string name, int iArgIndex, bool useDefaultProp)
		{
			var options = new CalculateLValueOptions
			{
				EvaluateDefaultProperties = useDefaultProp,
				AutoDefineUndefinedVariables = RuntimeEnvironment.RuntimeManager.Current != null
			};

			var res = Parser.CalculateLValue(RuntimeEnvironment, name, options);
			return res.Failed ? throw new ActionParserException(RuntimeErrors.Argument_Format, res.Exception.ErrorCode, res.Exception.ErrorDescription, Convert.ToString(iArgIndex + 1)) : res.Result;
		}
		public Value CalculateExpression(string expression, int argument)
		{
			var options = new CalculateExpressionOptions
			{
				EvaluationForProperties = false,
				EvaluateDefaultProperties = true,
				AutoDefineUndefinedVariables = RuntimeEnvironment.RuntimeManager.Current != null
			};

			var parserResult = Parser.CalculateExpression(RuntimeEnvironment, expression, options);
			return parserResult.Failed ? throw new ActionParserException(RuntimeErrors.Argument_Format, parserResult.Exception.ErrorCode, parserResult.Exception.ErrorDescription, Convert.ToString(argument + 1)) : parserResult.Result.Value;
		}
		public Value CalculateText(string text, int iArgIndex)
		{
			var options = new CalculateTextOptions
			{
				EvaluationForProperties = false,
				AutoDefineUndefinedVariables = RuntimeEnvironment.RuntimeManager.Current != null
			};

			var res = Parser.CalculateText(RuntimeEnvironment, text, options);
			return res.Failed ? throw new ActionParserException(RuntimeErrors.Argument_Format, res.Exception.ErrorCode, res.Exception.ErrorDescription, Convert.ToString(iArgIndex + 1)) : res.Result;
		}
		/// <summary>
		/// Every failure surfaces as an InvalidLvalue ActionException that names the expression; a
		/// null or empty expression fails before the parser is called.
		/// </summary>
		public void Assign(string expression, Value valueStruct)
		{
			if (string.IsNullOrEmpty(expression)) throw new ActionException(RuntimeErrors.InvalidLvalue, expression);

			var options = new CalculateLValueOptions
			{
				EvaluateDefaultProperties = true,
				AutoDefineUndefinedVariables = RuntimeEnvironment.RuntimeManager.Current != null
			};

			var res = Parser.CalculateLValue(RuntimeEnvironment, expression, options);
			if (res.Failed)
			{
				// A failed target parse is reported as argument "0", then wrapped as
				// InvalidLvalue.
				var parserException = new ActionParserException(RuntimeErrors.Argument_Format, res.Exception.ErrorCode, res.Exception.ErrorDescription, Convert.ToString(0));
				throw new ActionException(RuntimeErrors.InvalidLvalue, parserException, expression);
			}

			try
			{
				// The GivenValueWrong exception thrown here is caught by the handler below and
				// rewrapped as InvalidLvalue, with it as the inner exception.
				if (!res.Result.Set(valueStruct))
				{
					throw new ActionException(RuntimeErrors.GivenValueWrong);
				}
			}
			catch (Exception e)
			{
				throw new ActionException(RuntimeErrors.InvalidLvalue, e, expression);
			}
		}

		#region Implementation of IRuntimeManager (debugging)

		public IRuntimeEnvironment RuntimeEnvironment { get; }
		public IRuntimeManager RuntimeManager => RuntimeEnvironment.RuntimeManager;
		public IRunnableManager RunnableManager => RuntimeEnvironment.RunnableManager;
		/// <summary>
		/// Reports Running whenever no debugger enumerator is in use.
		/// </summary>
		public override DebugState CurrentDebugState
		{
			get
			{
				var debugger = m_ActionEnumerator as ActionEnumeratorDebugger;
				return debugger == null ? DebugState.Running : debugger.CurrentDebugState;
			}
		}
		/// <summary>
		/// Each debug command is ignored without a debugger. With one, ExecuteDebugCommand blocks
		/// the caller until the macro thread has answered.
		/// </summary>
		public override void Continue()
		{
			ExecuteDebugCommand(DebugCommand.Continue);
		}
		public override void Break()
		{
			ExecuteDebugCommand(DebugCommand.Break);
		}
		/// <summary>
		/// Stopping is sent to the debugger as an Abort command.
		/// </summary>
		public override void Stop()
		{
			ExecuteDebugCommand(DebugCommand.Abort);
		}
		public override void StepInto()
		{
			ExecuteDebugCommand(DebugCommand.StepInto);
		}
		public override void StepOver()
		{
			ExecuteDebugCommand(DebugCommand.StepOver);
		}
		public override void StepOut()
		{
			ExecuteDebugCommand(DebugCommand.StepOut);
		}
		/// <summary>
		/// Adds a temporary breakpoint for the active runnable, then continues. The debugger's
		/// MoveNext pauses on reaching that line because it checks breakpoints while running.
		/// </summary>
		public override void RunTo(int lineNumber)
		{
			RuntimeManager.BreakPoints.AddTemporary(new BreakPoint(Runnable.Name, lineNumber, true));
			ExecuteDebugCommand(DebugCommand.Continue);
		}
		public override void Terminate()
		{
		}
		/// <summary>
		/// Describes the current line and reports BreakPoint as the reason whatever caused the
		/// pause.
		/// </summary>
		public override BreakPointInfo GetBreakPointInfo()
		{
			var actionLine = m_ActionEnumerator.Current;
			return new BreakPointInfo
			{
				ScriptName = actionLine.Macro.Name,
				BreakReason = BreakReason.BreakPoint,
				CurrentLine = (uint)actionLine.LineNumber,
				CurrentPosition = 0
			};
		}
		public override CallStackFrame[] GetCallStack()
		{
			var actionLine = m_ActionEnumerator.Current;
			var nameAndLineNumber = new CallStackFrame(actionLine.Macro.Name, actionLine.Action.Label, (uint)actionLine.LineNumber, 0, 1);
			return new[] { nameAndLineNumber };
		}
		/// <summary>
		/// No script variables are exposed for macros.
		/// </summary>
		public override ScriptVariable[] GetScriptVariables()
		{
			return new ScriptVariable[0];
		}

		#endregion
		/// <summary>
		/// Detaches this runtime's handlers before disposing the debugger, so late events do not
		/// reach a disposed context.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			var debugger = m_ActionEnumerator as ActionEnumeratorDebugger;
			if (debugger != null)
			{
				debugger.Break -= OnDebuggerActionEnumeratorBreak;
				debugger.StateChanged -= OnDebuggerActionEnumeratorStateChanged;
				debugger.Dispose();
			}
		}
		/// <summary>
		/// Forwards the debugger's break to the base context's OnBreak.
		/// </summary>
		private void OnDebuggerActionEnumeratorBreak(object sender, BreakEventArgs args)
		{
			OnBreak(args.BreakPointInfo);
		}
		private void OnDebuggerActionEnumeratorStateChanged(object sender, StateChangedEventArgs args)
		{
			OnStateChanged(args.DebugState);
		}

		/// <summary>
		/// Does nothing when the enumerator is not a debugger.
		/// </summary>
		private void ExecuteDebugCommand(DebugCommand debugCommand)
		{
			(m_ActionEnumerator as ActionEnumeratorDebugger)?.ExecuteDebugCommand(debugCommand);
		}

		/// <summary>
		/// Checks if executing another Macro/Procedure exceeds maximum nesting/recursion limit.
		/// If the limit is exceeded, a macro debug error is generated.
		/// </summary>
		/// <returns>True is the debug error is ignored, false if the runtime must abort (NOTE: aborting only occurs in
		/// cases where the debug error cannot be ignore and the runtime is not currently inside a Macro::OnError() method)</returns>
		private bool CheckRecursionLimit()
		{
			if (!RuntimeManager.MaximumStackSizeReached)
			{ 
				return true;
			}

			var runtimeError = CreateMacroErrorWithArgs(RuntimeErrors.MaximumStackSizeReached);
			// ShowMacroError may also enter an error handler or throw, so a call that passes may
			// already have moved the line cursor.
			if (!ShowMacroError(runtimeError))
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Performs actions for macro
		/// </summary>
		/// <param name="originalMacro">Macro to be executed</param>
		/// <param name="label">Label from where to start executing actions within macro</param>
		private void InternalExecuteMacro(Macro originalMacro, string label)
		{
			// GotoLabel also makes originalMacro the active macro. A label that is not found
			// throws before any line runs.
			if (!m_ActionEnumerator.GotoLabel(originalMacro, label))
			{
				throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.LabelNotFound, label);
			}

			// The stopwatch starts once per call. After the threshold, every later line yields the
			// dispatcher when running on the dispatcher thread.
			var stopWatch = new Stopwatch();
			stopWatch.Start();

			while (m_ActionEnumerator.MoveNext())
			{
				var actionLine = CurrentLine;
				// A failed or unparsable condition skips only this line. m_ConditionResult is
				// updated for any following "..." condition.
				if (!ExecuteMacroCondition(actionLine.Action))
				{
					m_Logger.Debug("Macro condition '{0}' failed at {1}", actionLine.Action.Condition, actionLine);
					continue;
				}

				// A line with no action info is skipped after its condition has been checked.
				if (actionLine.Action.Info == null)
				{
					m_Logger.Debug("Macro {0} was blank", actionLine);
					continue;
				}

				m_Logger.Debug("Executing macro {0}: Code='{1}'", actionLine, actionLine.Action.Code);
				// RunMacro lines go through ExecuteRunMacro, which handles repeats and errors
				// raised inside the nested run. A false result from either path ends this macro's
				// loop.
				if (actionLine.Action.Info is RunMacroAction)
				{
					if (!ExecuteRunMacro(actionLine.Action))
					{
						return;
					}
				}
				else if (!ExecuteAction(actionLine.Macro, actionLine.Action))
				{
					break;
				}

				// StopMacro (Stopped) ends this macro; StopAllMacros (Cancelled) ends its callers too.
				if (Result == ExecuteResult.Abort || Result == ExecuteResult.Error || Result == ExecuteResult.Stopped || Result == ExecuteResult.Cancelled)
				{
					m_Logger.Info("Macro stopped at {0}", actionLine);
					return;
				}

				// Check if it's time to yield control of the dispatcher (we don't want to block the UI).
				if (stopWatch.Elapsed > TimeTillFirstYield &&
					RuntimeEnvironment.Dispatcher.CheckAccess())
				{
					RuntimeEnvironment.Dispatcher.Yield(DispatcherPriority.Render);
				}
			}
		}

		/// <summary>
		/// Evaluation runs on the dispatcher. A ParserException is reported as a ConditionFormat
		/// error and the line is skipped; in that case m_ConditionResult keeps its previous value.
		/// </summary>
		private bool ExecuteMacroCondition(Action executingAction)
		{
			try
			{
				MacroConditionResult macroConditionResult;
				if (RuntimeEnvironment.Dispatcher.CheckAccess())
				{
					macroConditionResult = InnerExecuteMacroCondition(executingAction);
				}
				else
				{
					// Invoke with Send priority blocks this thread until the dispatcher has
					// evaluated the condition.
					macroConditionResult = (MacroConditionResult)RuntimeEnvironment.Dispatcher.Invoke(new Func<Action, MacroConditionResult>(InnerExecuteMacroCondition), 
						DispatcherPriority.Send, 
						executingAction);
				}

				if (macroConditionResult == MacroConditionResult.MacroConditionTrue)
				{
					m_ConditionResult = true;
					return true;
				}
				else if (MacroConditionResult.MacroConditionFalse == macroConditionResult)
				{
					m_ConditionResult = false;
					// ReSharper disable once RedundantJumpStatement
					return false;
				}
			}
			catch (ParserException pe)
			{
				var runtimeError = CreateMacroErrorWithArgs(RuntimeErrors.ConditionFormat, pe);
				ShowMacroError(runtimeError);
			}
			return false;
		}

		/// <summary>
		/// Executes the action of a macro
		/// </summary>
		/// <param name="macro">Macro being executed</param>
		/// <param name="action">Action to execute</param>
		private bool ExecuteAction(Macro macro, Action action)
		{
			RuntimeError? runtimeError = null;
			try
			{
				if (RuntimeEnvironment.Dispatcher.CheckAccess())
				{
					InnerExecuteAction(macro, action);
				}
				else
				{
					RuntimeEnvironment.Dispatcher.Invoke(new Action<Macro, Action>(InnerExecuteAction), DispatcherPriority.Send, macro, action);
				}
			}
			catch (ReraisedRuntimeException)
			{
				throw;
			}
			catch (ActionNotSupportedException e)
			{
				var runtimeError2 = CreateMacroErrorWithArgs(RuntimeErrors.ActionNotSupported, e.ActionName);
				if (!ShowMacroError(runtimeError2))
				{
					return false;
				}
			}
			catch (ActionMissingParameterException ae)
			{
				runtimeError = CreateMacroErrorWithArgs(RuntimeErrors.MissingParameter, Convert.ToString(ae.Parameter));
			}
			catch (ActionParserException ape)
			{
				// The parser's description is appended to the message only when the error code is
				// ConditionFormat or Argument_Format, as decided in CreateMacroError.
				runtimeError = CreateMacroError((RuntimeErrors)ape.ErrorCode, ape.Description, ape.ParserDescription);
			}
			catch (ActionException ae)
			{
				runtimeError = CreateMacroError((RuntimeErrors)ae.ErrorCode, ae.Description);
			}
			catch (NewlookRuntimeException nre)
			{
				runtimeError = CreateMacroError((RuntimeErrors)nre.ErrorCode, nre.Message);
			}

			return !runtimeError.HasValue || ShowMacroError(runtimeError.Value);
		}

		/// <summary>
		/// Forwards to the enumerator, which also switches the active macro when the label is
		/// found.
		/// </summary>
		internal bool GotoLabel(Macro macro, string label)
		{
			return m_ActionEnumerator.GotoLabel(macro, label);
		}
		/// <summary>
		/// With the default of -1, the enumerator resumes on the line after the one that raised the
		/// error.
		/// </summary>
		internal void LeaveErrorHandler(int resumeFromLineNumber=-1)
		{
			m_ActionEnumerator.LeaveErrorHandler(resumeFromLineNumber);
		}
		/// <summary>
		/// An empty condition is true, and "..." in any letter case repeats the previous result.
		/// Otherwise the value is false if its string form is empty or its numeric value is 0; the
		/// string test runs first and short-circuits.
		/// </summary>
		private MacroConditionResult InnerExecuteMacroCondition(Action action)
		{
			if (string.IsNullOrEmpty(action.Condition))
			{
				return MacroConditionResult.MacroConditionTrue;
			}

			if (string.Compare(action.Condition, "...", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return m_ConditionResult ? MacroConditionResult.MacroConditionTrue : MacroConditionResult.MacroConditionFalse;
			}

			var value = RuntimeEnvironment.CalculateExpression(action.Condition);
			return ((string)value).Length == 0 || (double)value == 0 ? MacroConditionResult.MacroConditionFalse : MacroConditionResult.MacroConditionTrue;
		}
		private void InnerExecuteAction(Macro macro, Action action)
		{
			action.Execute(this, macro);
		}
		/// <summary>
		/// Executes the given action as a macro
		/// </summary>
		/// <param name="action">Action to execute</param>
		private bool ExecuteRunMacro(Action action)
		{
			RuntimeError? runtimeError = null;

			try
			{
				if (RuntimeEnvironment.Dispatcher.CheckAccess())
				{
					InnerExecuteRunMacro(action);
				}
				else
				{
					RuntimeEnvironment.Dispatcher.Invoke(new Action<Action>(InnerExecuteRunMacro), DispatcherPriority.Send, action);
				}
			}
			catch (ActionException ae)
			{
				runtimeError = CreateMacroError((RuntimeErrors)ae.ErrorCode, ae.Description);
			}
			catch (RuntimeException re)
			{
				runtimeError = re.RuntimeError;
			}
			catch (NewlookRuntimeException nre)
			{
				runtimeError = CreateMacroError((RuntimeErrors)nre.ErrorCode, nre.Message);
			}

			return !runtimeError.HasValue || ShowMacroError(runtimeError.Value);
		}
		/// <summary>
		/// Runs on the dispatcher when ExecuteRunMacro marshals it, so the resolve step below takes
		/// its direct branch.
		/// </summary>
		private void InnerExecuteRunMacro(Action action)
		{
			var param = ResolveRepeatCountAndExpression(action);
			ExecuteRunMacro(param.runnable, param.label, param.repeatCount, param.repeatExpression);
		}
		private (IRunnable runnable, string label, int repeatCount, string repeatExpression) ResolveRepeatCountAndExpression(Action action)
		{
			if (RuntimeEnvironment.Dispatcher.CheckAccess())
			{
				return InnerResolveRepeatCountAndExpression(action);
			}
			else
			{
				return ((IRunnable runnnable, string label, int repeatCount, string repeatExpression))RuntimeEnvironment.Dispatcher.Invoke(new Func<Action, (IRunnable, string, int, string)>(InnerResolveRepeatCountAndExpression), 
					DispatcherPriority.Send, 
					action);
			}
		}
		/// <summary>
		/// Parameter 0 is the runnable name, optionally with a label; parameter 1 is the repeat
		/// count; parameter 2 is an optional repeat expression. Each is evaluated as text with its
		/// 0-based index, so errors report argument numbers 1 to 3.
		/// </summary>
		private (IRunnable runnable, string label, int repeatCount, string repeatExpression) InnerResolveRepeatCountAndExpression(Action action)
		{
			if (!ixrinia.Runtime.Runnable.SplitRunnableName((string)CalculateText(action.Parameters[0].Value, 0), out var strName, out var label))
			{
				// A name that cannot be split is reported as a format error in argument 1.
				throw new ActionException(RuntimeErrors.Argument_Format, Convert.ToString(1));
			}

			var repeatCount = (int)CalculateText(action.Parameters[1].Value, 1); // Repeat count.
			// An empty repeat expression means repeating is governed by the count alone.
			var repeatExpression = "";

			var strRepeatExpression = action.Parameters[2].Value; // Repeat expression.
			if (!string.IsNullOrWhiteSpace(strRepeatExpression))
			{
				repeatExpression = (string)CalculateText(strRepeatExpression, 2);
			}

			// An unknown name is reported as MacroNotFound, naming the runnable.
			var runnable = RuntimeEnvironment.RunnableManager.Find(strName);
			if (runnable == null)
				throw new ActionException(RuntimeErrors.MacroNotFound, strName);

			return (runnnable: runnable, label: label, repeatCount: repeatCount, repeatExpression: repeatExpression);
		}
		/// <summary>
		/// Runs the target at least once, then repeats while CheckRepeatExpression allows it. An
		/// Error or Cancelled result is copied into Result, so StopAllMacros also ends this macro.
		/// A RuntimeException from the nested run sends this macro to its own error handler if it
		/// has one; otherwise it is rethrown to the outer handler.
		/// </summary>
		private void ExecuteRunMacro(IRunnable runnable, string label, int repeatCountLimit, string repeatExpression)
		{
			int repeatCount = 0;
			// Nothing runs when an exit is pending or the recursion limit check says to abort.
			if (RuntimeManager.ExitRequired || !CheckRecursionLimit())
				return;

			do
			{
				m_Logger.Info("ExecuteRunMacro: Runnable='{0}' Label='{1}' RepeatCount='{2}' RepeatExpr='{3}' RepeatCount='{4}'", runnable.Name, label, repeatCountLimit, repeatExpression, repeatCount);
				try
				{
					var result = m_ActionEnumerator.ExecuteRunMacro(RuntimeEnvironment, runnable, label, Event);
					if (result == ExecuteResult.Error || result == ExecuteResult.Cancelled)
					{
						Result = result;
						break;
					}
				}
				catch (RuntimeException re)
				{
					if (m_ActionEnumerator.TryEnterErrorHandler(re.RuntimeError))
						break;
					throw;
				}

			} while (!RuntimeManager.ExitRequired && CheckRepeatExpression(repeatExpression, repeatCountLimit, ref repeatCount));
		}
		/// <summary>
		/// Marshals the check to the dispatcher. The returned count replaces repeatCount, and it is
		/// -1 once repeating has ended.
		/// </summary>
		private bool CheckRepeatExpression(string repeatExpression, int repeatCountLimit, ref int repeatCount)
		{
			Tuple<int, bool> retVal;
			if (RuntimeEnvironment.Dispatcher.CheckAccess())
			{
				retVal = InnerCheckRepeatExpression(repeatExpression, repeatCountLimit, repeatCount);
			}
			else
			{
				retVal = (Tuple<int, bool>)RuntimeEnvironment.Dispatcher.Invoke(new Func<string, int, int, Tuple<int, bool>>(InnerCheckRepeatExpression), 
					DispatcherPriority.Send, 
					repeatExpression, 
					repeatCountLimit, 
					repeatCount);
			}

			repeatCount = retVal.Item1;
			return retVal.Item2;
		}
		/// <summary>
		/// Example with limit 3 and no expression: after the first run the count goes from 0 to 1
		/// and repeats, after the second to 2 and repeats, and after the third it reaches 3 and
		/// stops, giving three runs. A limit of 0 with no expression gives a single run. A limit of
		/// 0 with an expression repeats while the expression is nonzero.
		/// </summary>
		private Tuple<int, bool> InnerCheckRepeatExpression(string repeatExpression, int repeatCountLimit, int repeatCount)
		{
			if (repeatCountLimit == 0 && string.IsNullOrEmpty(repeatExpression))
			{
				return Tuple.Create(-1, false);
			}

			if (repeatCountLimit != 0)
			{
				if (++repeatCount >= repeatCountLimit)
				{
					return Tuple.Create(-1, false);
				}
			}

			var repeat = ParseRepeatExpression(repeatExpression);				
			return Tuple.Create(repeatCount, repeat);
		}
		/// <summary>
		/// An empty expression allows another run; this case is reached only when a nonzero count
		/// limit is set. A parse failure is reported as a RepeatCondition error and stops
		/// repeating.
		/// </summary>
		private bool ParseRepeatExpression(string repeatExpression)
		{
			if (string.IsNullOrEmpty(repeatExpression))
			{
				return true;
			}

			try
			{
				var val = RuntimeEnvironment.CalculateExpression(repeatExpression);
				if ((int)val == 0)
				{
					return false;
				}
			}
			catch (ParserException pe)
			{
				var runtimeError = CreateMacroErrorWithArgs(RuntimeErrors.RepeatCondition, pe);
				ShowMacroError(runtimeError);
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Returns true when the caller may continue and false when the macro must stop. It tries,
		/// in order: an Abort or Error already in Result, this macro's own error handler, throwing
		/// for a parent macro's handler, and finally the environment's OnError choice. Any
		/// ErrorAction not listed below makes it throw.
		/// </summary>
		private bool ShowMacroError(RuntimeError runtimeError)
		{
			m_Logger.Warn(runtimeError);

			// Once Abort or Error is set, further errors are only logged; the main loop then stops
			// because of Result.
			if (Result == ExecuteResult.Abort || Result == ExecuteResult.Error)
			{
				return true;
			}

			if (m_ActionEnumerator.TryEnterErrorHandler(runtimeError))
			{
				return true;
			}

			if (ParentHasErrorHandler())
			{
				// The exception travels up to the parent runtime's ExecuteRunMacro, whose catch
				// tries the parent's error handler.
				throw new RuntimeException(runtimeError);
			}

			switch (RuntimeEnvironment.OnError(this, runtimeError))
			{
				case ErrorAction.ERROR_ACTION_CONTINUE:
					return true;

				case ErrorAction.ERROR_ACTION_FAIL_SILENTLY:
					Result = ExecuteResult.Error;
					return false;

				case ErrorAction.ERROR_ACTION_EDIT:
					Result = ExecuteResult.Error;
					return false;
			}
			throw new RuntimeException(runtimeError);
		}
		/// <summary>
		/// Fills the localized template for iError with args; the parser's description, if any,
		/// becomes the sub-error.
		/// </summary>
		private RuntimeError CreateMacroErrorWithArgs(RuntimeErrors iError, ParserException innerException, params string[] args)
		{
			var fullDescription = ErrorMessage.Format(LoadErrorString(iError), args);
			return CreateMacroError(iError, fullDescription, innerException != null ? innerException.ErrorDescription : string.Empty);
		}
		private RuntimeError CreateMacroErrorWithArgs(RuntimeErrors iError, params string[] args)
		{
			return CreateMacroErrorWithArgs(iError, null, args);
		}
		/// <summary>
		/// Builds a RuntimeError tagged "Macro" for the current line. The action name and line
		/// number are filled in only when the line index lies within the macro's actions; otherwise
		/// the line is -1 and the action name is empty.
		/// </summary>
		private RuntimeError CreateMacroError(RuntimeErrors errorCode, string errorMessage, string subError = "")
		{
			if (!string.IsNullOrWhiteSpace(subError))
			{
				if (errorCode == RuntimeErrors.ConditionFormat || errorCode == RuntimeErrors.Argument_Format)
				{
					errorMessage += Environment.NewLine;
					errorMessage += subError;
				}
			}

			var line = CurrentLine;
			if (line.LineNumber >= 0 && line.LineNumber < line.Macro.Actions.Count)
			{
				var strActionName = string.Empty;
				if (line.Macro.Actions[line.LineNumber].Info != null)
				{
					strActionName = line.Macro.Actions[line.LineNumber].Info.Name;
				}
				return new RuntimeError((int)errorCode, "Macro", errorMessage, line.Macro.Name, strActionName, line.LineNumber);
			}

			return new RuntimeError((int)errorCode, "Macro", errorMessage, line.Macro.Name, string.Empty, -1);
		}
		
		/// <summary>
		/// True only when the parent context runs a Macro, in which case it is cast to
		/// MacroRuntime, and that runtime has an error handler line of 0 or more.
		/// </summary>
		private bool ParentHasErrorHandler()
		{
			var parentContext = RuntimeManager.Parent;
			if (parentContext?.Runnable == null)
			{
				return false;
			}

			if (!(parentContext.Runnable is Macro))
			{
				return false;
			}

			var macroRuntime = (MacroRuntime)parentContext;
			return macroRuntime.ErrorHandlerLineNumber >= 0;
		}

		// Loads error string from embedded file
		private static string LoadErrorString(RuntimeErrors errorId)
		{
			string error;
			// An undefined error code returns the literal "%s" as its template. A defined code
			// that fails to load falls back to an "Unknown error" text that names the code.
			if (Enum.IsDefined(typeof(RuntimeErrors), errorId))
			{
				try
				{
					error = StringResource.Load(errorId);
				}
				catch (PlatformException)
				{
					error = $"Unknown error: {errorId,0}";
				}
			}
			else
			{
				return "%s";
			}

			return error;
		}

		/// <summary>
		/// One executable line. LineNumber is a 0-based index into Macro.Actions, and ToString
		/// shows it 1-based, so index 4 prints as Name(5).
		/// </summary>
		public struct ActionLine
		{
			public Macro Macro { get; }
            public Action Action { get; }
            public int LineNumber { get; }

			public ActionLine(Macro macro, Action action, int lineNumber)
			{
				Macro = macro;
				Action = action;
				LineNumber = lineNumber;
			}
			public override string ToString()
			{
				return $"{Macro.Name}({LineNumber + 1})";
			}
		}

		/// <summary>
		/// Cursor over the active macro's Actions. m_NextLineNumber is the index of the next line
		/// to return and stays -1 until GotoLabel sets it. The enumerator also tracks the error
		/// handler line and the line to resume from after the handler.
		/// </summary>
		private class ActionEnumerator : IEnumerator<ActionLine>
		{
			private Macro m_ActiveMacro;
			private int m_NextLineNumber;

			protected IRuntimeManager RuntimeManager { get; }

			public ActionEnumerator(IRuntimeManager runtimeManager, Macro activeMacro)
			{
				RuntimeManager = runtimeManager;
				m_ActiveMacro = activeMacro;
				m_NextLineNumber = -1;

				IsErrorHandlerActive = false;
				ErrorHandlerLineNumber = -1;
				ErrorResumeFromLineNumber = -1;
			}

			public virtual void Dispose()
			{
			}
			public Macro ActiveMacro => m_ActiveMacro;
			protected ActionLine? CurrentActionLine { get; private set; }
			/// <summary>
			/// Skips comment lines and returns false when an exit is required or the index is out
			/// of range. On false, Current keeps the last line returned.
			/// </summary>
			public virtual bool MoveNext()
			{
				while(!RuntimeManager.ExitRequired)
				{
					// An index of -1, left when GotoLabel was never called, ends enumeration at
					// once.
					if (m_NextLineNumber < 0 || m_NextLineNumber >= m_ActiveMacro.Actions.Count)
					{
						break;
					}

					var line = m_NextLineNumber;
					var action   = m_ActiveMacro.Actions[line];
					// Advanced before returning, so a GotoLabel or TryEnterErrorHandler during the
					// action redirects the next MoveNext.
					m_NextLineNumber++;
						
					if (action.IsComment)
					{
						continue;
					}
					{
						var currentLine = new ActionLine(m_ActiveMacro, action, line);
						CurrentActionLine = currentLine;
					}

					return true;
				}
				
				return false;
			}
			/// <summary>
			/// Sets the index to 0, not the -1 set by the constructor, so MoveNext restarts at the
			/// active macro's first line.
			/// </summary>
			public void Reset()
			{
				m_NextLineNumber = 0;
			}
			public virtual ExecuteResult ExecuteRunMacro(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable, string labelOrFunction, EventId? @event)
			{
				return RuntimeManager.Execute(runtimeEnvironment, runnable, labelOrFunction, @event, ExecuteOptions.None);
			}
			ActionLine IEnumerator<ActionLine>.Current => Current;
			object IEnumerator.Current => Current;
			/// <summary>
			/// Before the first line this is a placeholder with a null Action and a LineNumber of
			/// -1.
			/// </summary>
			public ActionLine Current => CurrentActionLine ?? new ActionLine(ActiveMacro, null, -1);
			public int ErrorHandlerLineNumber { get; set; }
			public bool IsErrorHandlerActive { get; private set; }
			private int ErrorResumeFromLineNumber { get; set; }
			public bool GotoLabel(Macro macro, string label)
			{
				if (string.IsNullOrEmpty(label))
				{
					m_ActiveMacro = macro;
					m_NextLineNumber = 0;
				}
				else
				{
					var labelAt = macro.FindLineByLabel(label);
					if (labelAt == -1)
					{
						return false;
					}

					m_ActiveMacro = macro;
					m_NextLineNumber = labelAt;
				}
				return true;
			}
			/// <summary>
			/// Refused while a handler is already running or when no handler line is set (below 0).
			/// The failing line is recorded so LeaveErrorHandler can resume after it.
			/// </summary>
			public bool TryEnterErrorHandler(RuntimeError runtimeError)
			{
				if (IsErrorHandlerActive || ErrorHandlerLineNumber < 0)
				{
					return false;
				}

				// The run-time is now running in the context of our 'OnError()' method.
				// This flag will cause errors that are generated in the 'OnError()' method
				// that are not handled to "bubble up" (as if this method doesn't exist).
				IsErrorHandlerActive = true;
				ErrorResumeFromLineNumber = Current.LineNumber;
				m_NextLineNumber = ErrorHandlerLineNumber;

				// Make the current error available to the 'OnError()' method via. 'RuntimeManager.RuntimeError'
				RuntimeManager.RuntimeError = runtimeError;
				return true;
			}
			public void LeaveErrorHandler(int resumeFromLineNumber=-1)
			{
				if (resumeFromLineNumber < 0)
				{
					resumeFromLineNumber = ErrorResumeFromLineNumber + 1;
				}

				// We are no longer in the context of a 'OnError()' handler.
				IsErrorHandlerActive = false;

				// We will resume executing our normal code.
				m_NextLineNumber = resumeFromLineNumber;
				ErrorResumeFromLineNumber = -1;

				// We want to clear the RuntimeError cached by the RuntimeManager on the new executing thread.
				if (RuntimeManager.RuntimeError.ErrorCode != RuntimeError.NoError)
				{
					RuntimeManager.ResetRuntimeError();
				}
			}
		}
		/// <summary>
		/// Adds stepping between lines. The host thread sets DebugCommand, which signals
		/// m_DebugCommandChangedEvent. The macro thread handles the command in MoveNext and sets
		/// DebugCommandResult, which signals m_DebugResultChangedEvent and releases the host.
		/// </summary>
		private class ActionEnumeratorDebugger : ActionEnumerator
		{
			private DebugState m_DebugState;
			private DebugCommand m_DebugCommand;
			private DebugCommandResult m_DebugCommandResult;
			private readonly AutoResetEvent m_DebugCommandChangedEvent = new AutoResetEvent(false);
			private readonly AutoResetEvent m_DebugResultChangedEvent = new AutoResetEvent(false);

			public event EventHandler<BreakEventArgs> Break;
			public event EventHandler<StateChangedEventArgs> StateChanged;

			/// <summary>
			/// StateChanged is raised only when the value actually changes.
			/// </summary>
			public DebugState CurrentDebugState
			{
				get
				{
					return m_DebugState;
				}
				private set
				{
					if (m_DebugState == value)
						return;
					m_DebugState = value;
					OnStateChanged(m_DebugState);
				}
			}
			/// <summary>
			/// Setting None does not signal, so the resets in the finally blocks do not wake the
			/// macro thread.
			/// </summary>
			private DebugCommand DebugCommand
			{
				get { return m_DebugCommand; }
				set
				{
					m_DebugCommand = value;
					if (m_DebugCommand != DebugCommand.None)
						m_DebugCommandChangedEvent.Set();
				}
			}
			private DebugCommandResult DebugCommandResult
			{
				get { return m_DebugCommandResult; }
				set
				{
					m_DebugCommandResult = value;
					if (m_DebugCommandResult != DebugCommandResult.None)
						m_DebugResultChangedEvent.Set();
				}
			}

			/// <summary>
			/// Setting the state here raises StateChanged before any handler has been attached.
			/// </summary>
			public ActionEnumeratorDebugger(IRuntimeManager runtimeManager, Macro activeMacro, bool stepInto) : base(runtimeManager, activeMacro)
			{
				CurrentDebugState = stepInto ? DebugState.Paused : DebugState.Running;
			}
			public override bool MoveNext()
			{
				if (!base.MoveNext())
				{
					// Signalling Abort releases a host that may be blocked in ExecuteDebugCommand
					// after the macro has finished.
					CurrentDebugState = DebugState.Completed;
					DebugCommandResult = DebugCommandResult.Abort;
					return false;
				}

				if (CurrentDebugState != DebugState.Paused)
				{
					// Breakpoints are checked only while not already paused; a match pauses before
					// this line runs.
					var bp = RuntimeManager.BreakPoints.ForRunnable(ActiveMacro.Name, false).FirstOrDefault(b => b.LineNumber == Current.LineNumber);
					if (bp != null)
					{
						CurrentDebugState = DebugState.Paused;
					}
				}

				DebugCommandResult debugCommandResult;
				// A None answer comes from a Break sent while paused, so the loop breaks and waits
				// again.
				do
				{
					debugCommandResult = HandleDebugCommand();
					if (debugCommandResult == DebugCommandResult.Abort)
					{
						CurrentDebugState = DebugState.Completed;
						return false;
					}
					
				} while (debugCommandResult == DebugCommandResult.None);

				return true;
			}
			/// <summary>
			/// StepInto is passed to the nested run as ExecuteOptions.StepInto so that it starts
			/// paused. After a StepOut returns from the nested run, this macro pauses again on its
			/// next line.
			/// </summary>
			public override ExecuteResult ExecuteRunMacro(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable, string labelOrFunction, EventId? @event)
			{
				var executeOptions = ExecuteOptions.None;
				if (RuntimeManager.CurrentDebugCommand == ixrinia.Runtime.DebugCommand.StepInto)
					executeOptions = ExecuteOptions.StepInto;

				var result = RuntimeManager.Execute(runtimeEnvironment, runnable, labelOrFunction, @event, executeOptions);
				if (RuntimeManager.CurrentDebugCommand == ixrinia.Runtime.DebugCommand.StepOut) // swallow StepOut
					CurrentDebugState = DebugState.Paused;
				return result;
			}
			/// <summary>
			/// Blocks the macro thread until a command arrives, then publishes the handler's answer
			/// and clears the command.
			/// </summary>
			private DebugCommandResult WaitForDebugCommand(Func<DebugCommand, DebugCommandResult> func)
			{
				m_DebugCommandChangedEvent.WaitOne();
				try
				{
					// The result is returned from a local: once it is set, the host thread resets
					// DebugCommandResult to None, which must not be read back here.
					var result = func(DebugCommand);
					DebugCommandResult = result;
					return result;
				}
				finally
				{
					DebugCommand = DebugCommand.None;
				}
			}
			/// <summary>
			/// Checks without waiting (WaitOne(0)); with no pending command the macro keeps
			/// running.
			/// </summary>
			private DebugCommandResult PeekDebugCommand(Func<DebugCommand, DebugCommandResult> action)
			{
				DebugCommandResult retVal;
				if (m_DebugCommandChangedEvent.WaitOne(0))
				{
					try
					{
						retVal = action(DebugCommand);
						DebugCommandResult = retVal;
					}
					finally
					{
						DebugCommand = DebugCommand.None;
					}
				} 
				else
				{
					return DebugCommandResult.Continue;
				}

				return retVal;
			}
			private DebugCommandResult HandleDebugCommand()
			{
				switch (CurrentDebugState)
				{
					case DebugState.Inactive:
						return DebugCommandResult.Inactive;

					case DebugState.Paused:
						// Raises Break each time the debugger is paused and about to wait, so the
						// host sees the current line.
						OnBreak(BreakReason.HostInitiated);
						return HandleDebugCommandWhenPaused();

					case DebugState.Running:
						return HandleDebugCommandWhenRunning();
				}

				return DebugCommandResult.Continue;
			}
			/// <summary>
			/// While running, only Abort and Break change anything; other commands are answered
			/// with Continue.
			/// </summary>
			private DebugCommandResult HandleDebugCommandWhenRunning()
			{
				return PeekDebugCommand(debugCommand =>
				{
					switch (DebugCommand)
					{
						case DebugCommand.Abort:
							CurrentDebugState = DebugState.Inactive;
							return DebugCommandResult.Abort;

						case DebugCommand.Break:
							CurrentDebugState = DebugState.Paused;
							return DebugCommandResult.BreakPoint;

						default:
							return DebugCommandResult.Continue;
					}
				});
			}
			/// <summary>
			/// StepInto and StepOver both stay Paused, so the next MoveNext breaks again. Continue
			/// and StepOut switch to Running.
			/// </summary>
			private DebugCommandResult HandleDebugCommandWhenPaused()
			{
				return WaitForDebugCommand(debugCommand =>
				{
					switch (debugCommand)
					{
						case DebugCommand.Abort:
							CurrentDebugState = DebugState.Inactive;
							return DebugCommandResult.Abort;

						case DebugCommand.Break:
							// A None result does not signal through the setter, so the event is
							// set here directly to release the waiting host.
							m_DebugResultChangedEvent.Set();
							return DebugCommandResult.None;

						case DebugCommand.Continue:
							CurrentDebugState = DebugState.Running;
							return DebugCommandResult.Continue;

						case DebugCommand.StepInto:
						case DebugCommand.StepOver:
							CurrentDebugState = DebugState.Paused;
							return DebugCommandResult.BreakPoint;

						case DebugCommand.StepOut:
							CurrentDebugState = DebugState.Running;
							return DebugCommandResult.Continue;

						default:
							throw new ArgumentOutOfRangeException();
					}
				});
			}
			/// <summary>
			/// Called on the host thread. It sends the command, blocks until the macro thread
			/// answers, then clears the answer for the next command. It returns Inactive at once
			/// after an Abort has made the debugger inactive.
			/// </summary>
			public DebugCommandResult ExecuteDebugCommand(DebugCommand debugCommand)
			{
				if (CurrentDebugState == DebugState.Inactive)
				{ 
					return DebugCommandResult.Inactive;
				}

				try
				{
					DebugCommand = debugCommand;
					m_DebugResultChangedEvent.WaitOne();
					return DebugCommandResult;
				}
				finally
				{
					DebugCommandResult = DebugCommandResult.None;
				}
			}
			/// <summary>
			/// Reads CurrentActionLine.Value, which base MoveNext has set before HandleDebugCommand
			/// runs.
			/// </summary>
			private void OnBreak(BreakReason breakReason)
			{
				var breakPointInfo = new BreakPointInfo
				{
					ScriptName = CurrentActionLine.Value.Macro.Name,
					BreakReason = breakReason,
					CurrentLine = (uint)CurrentActionLine.Value.LineNumber,
					CurrentPosition = 0
				};
				Break?.Invoke(this, new BreakEventArgs(breakPointInfo));
			}
			private void OnStateChanged(DebugState debugState)
			{
				StateChanged?.Invoke(this, new StateChangedEventArgs(debugState));
			}
		}

		/// <summary>
		/// Debug Command
		/// </summary>
		public enum DebugCommand
		{
			None=0,
			Abort=1,
			Break=2,
			Continue=3,
			StepInto=4,
			StepOver=5, 
			StepOut=6,
		}
		/// <summary>
		/// None means no answer yet. Assigning it does not signal the host.
		/// </summary>
		public enum DebugCommandResult
		{
			None=0,
			Inactive=1,
			BreakPoint=2,
			Continue=3,
			Abort=4,
		}
		private enum MacroConditionResult
		{
			MacroConditionTrue,
			MacroConditionFalse
		}
	}
}
