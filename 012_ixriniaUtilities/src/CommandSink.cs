/*
 * Routes routed-command queries to callbacks registered per command. RegisterCommand stores a
 * callback pair in a dictionary, and CanExecuteCommand and ExecuteCommand look the command up and
 * report through handled whether they found it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ixrinia.Utilities
{
	/// <summary>
	/// An ICommandSink that keeps a can-execute and an execute callback per registered command.
	/// Commands that were not registered are reported as not handled.
	/// </summary>
	public class CommandSink : ICommandSink
	{
		/// <summary>
		/// Keyed by the command object through its Equals and GetHashCode, so a query must pass the
		/// same command that was registered.
		/// </summary>
		private readonly Dictionary<ICommand, CommandCallbacks> m_Callbacks = new Dictionary<ICommand, CommandCallbacks>();

		/// <summary>
		/// Registers (or replaces) the callbacks of a command.
		/// </summary>
		public void RegisterCommand(ICommand command, Predicate<Object> canExecute, Action<Object> execute)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (canExecute == null)
				throw new ArgumentNullException(nameof(canExecute));
			if (execute == null)
				throw new ArgumentNullException(nameof(execute));

			// The indexer overwrites any earlier entry, so registering a command twice keeps only
			// the second pair.
			m_Callbacks[command] = new CommandCallbacks(canExecute, execute);
		}

		public void UnregisterCommand(ICommand command)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));

			// Removing a command that was never registered does nothing.
			m_Callbacks.Remove(command);
		}

		public virtual Boolean CanExecuteCommand(ICommand command, Object parameter, out Boolean handled)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));

			if (m_Callbacks.TryGetValue(command, out var callbacks))
			{
				handled = true;
				return callbacks.CanExecute(parameter);
			}

			// An unknown command returns false with handled set to false, so a caller such as
			// CommandSinkBinding leaves the routed event unhandled.
			handled = false;
			return false;
		}

		public virtual void ExecuteCommand(ICommand command, Object parameter, out Boolean handled)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));

			if (m_Callbacks.TryGetValue(command, out var callbacks))
			{
				handled = true;
				callbacks.Execute(parameter);
			}
			else
			{
				handled = false;
			}
		}

		private sealed class CommandCallbacks
		{
			public CommandCallbacks(Predicate<Object> canExecute, Action<Object> execute)
			{
				CanExecute = canExecute;
				Execute = execute;
			}

			public Predicate<Object> CanExecute { get; }
			public Action<Object> Execute { get; }
		}
	}
}
