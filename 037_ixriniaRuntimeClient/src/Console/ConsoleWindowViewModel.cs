/*
 * Drives a line-entry console in which each entered line is echoed to an observable output list
 * and then evaluated as an expression by the runtime environment. The result, or the exception
 * message, is appended after the echo, followed by a blank line. Evaluation runs inside a
 * temporary runtime context pushed onto the runtime manager for that one call. A flag stops a line
 * that arrives during an evaluation from starting a second one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ixrinia.Utilities.UI;
using System.Collections.ObjectModel;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Repository.Interfaces;

namespace ixrinia.RuntimeClient.Console
{
	public class ConsoleWindowViewModel
	{
		private readonly IRuntimeEnvironment m_RuntimeEnvironment;
		private readonly ObservableCollection<string> m_Items = new ObservableCollection<string>();

		public ConsoleWindowViewModel(IRuntimeEnvironment runtimeEnvironment)
		{
			m_RuntimeEnvironment = runtimeEnvironment;
			// The same prompt and blank line are put back by Clear, so the list always starts with
			// these two entries.
			m_Items.Add("Type a line and press ENTER, it will be added to the output...");
			m_Items.Add(string.Empty);
			ExecuteCommand = new DelegateCommand((param) => Additem((string)param));
			ClearCommand = new DelegateCommand((param) => Clear());
		}

		public DelegateCommand ExecuteCommand { get; private set; }
		public DelegateCommand ClearCommand { get; private set; }

		public IEnumerable<string> Items
		{
			get { return m_Items; }
		}

		/// <summary>
		/// True only while Execute is running; Additem still echoes a line that arrives in that
		/// window but does not evaluate it.
		/// </summary>
		private bool m_Executing;

		private void Clear()
		{
			m_Items.Clear();
			m_Items.Add("Type a line and press ENTER, it will be added to the output...");
			m_Items.Add(string.Empty);
		}

		private void Additem(string expression)
		{
			m_Items.Add(expression);
			if (m_Executing)
			{
				return;
			}
			else
			{
				try
				{
					m_Executing = true;
					Execute(expression);
				}
				finally
				{
					// Reset in finally so an exception from Execute cannot leave the console
					// refusing every later line.
					m_Executing = false;
				}
			}
		}

		private void Execute(string expression)
		{
			var runtimeContext = new ConsoleRuntimeContext();

			// The value Push returns is disposed when the using block ends, whether evaluation
			// succeeded or threw.
			using (m_RuntimeEnvironment.RuntimeManager.Push(runtimeContext))
			{
				try
				{
					// Undefined variables are reported as errors rather than created, and default
					// properties are not evaluated.
					var options = new CalculateExpressionOptions()
					{
						AutoDefineUndefinedVariables = false,
						EvaluateDefaultProperties = false,
					};
					var result = m_RuntimeEnvironment.CalculateExpression(expression, options);

					// A result that is not a string makes this cast throw, and the catch below
					// then shows the cast's message instead.
					m_Items.Add((string)result);
					m_Items.Add(string.Empty);
				}
				catch (Exception err)
				{
					m_Items.Add(err.Message);
					m_Items.Add(string.Empty);
				}
			}
		}

		/// <summary>
		/// Context for console evaluation: it supplies a macro named "Console" as the running item
		/// and reports the debug state as Debug.
		/// </summary>
		private sealed class ConsoleRuntimeContext : NullRuntimeContext
		{
			public ConsoleRuntimeContext()
			{
				this.Runnable = new Macro(new ActionManager(), "Console");
			}

			public override IRunnable Runnable
			{
				get;
			}

			public override DebugState CurrentDebugState
			{
				get
				{
					return DebugState.Debug;
				}
			}
		}
	}
}
