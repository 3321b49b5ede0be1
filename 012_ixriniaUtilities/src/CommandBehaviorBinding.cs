using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Ties one event of an owner object to a command or an action: when the event fires, the
	/// strategy runs the command (with CommandParameter) or the action.
	/// </summary>
	public class CommandBehaviorBinding : IDisposable
	{
		private ICommand m_Command;
		private Action<object> m_Action;
		private IExecutionStrategy m_Strategy;
		private bool m_Disposed;

		public DependencyObject Owner { get; private set; }

		public string EventName { get; private set; }

		public EventInfo Event { get; private set; }

		public Delegate EventHandler { get; private set; }

		public object CommandParameter { get; set; }

		public ICommand Command
		{
			get { return m_Command; }
			set
			{
				m_Command = value;
				// Clearing the command drops its strategy, so a cleared binding does nothing.
				Strategy = value != null ? new CommandExecutionStrategy { Behavior = this } : (m_Strategy is CommandExecutionStrategy ? null : m_Strategy);
			}
		}

		public Action<object> Action
		{
			get { return m_Action; }
			set
			{
				m_Action = value;
				Strategy = value != null ? new ActionExecutionStrategy { Behavior = this } : (m_Strategy is ActionExecutionStrategy ? null : m_Strategy);
			}
		}

		public IExecutionStrategy Strategy
		{
			get { return m_Strategy; }
			private set { m_Strategy = value; }
		}

		/// <summary>
		/// Hooks the named event of owner (unhooking the event bound before); the handler runs Execute.
		/// </summary>
		public void BindEvent(DependencyObject owner, string eventName)
		{
			if (Event != null && Owner != null && EventHandler != null)
				Event.RemoveEventHandler(Owner, EventHandler);

			EventName = eventName;
			Owner = owner;
			Event = Owner.GetType().GetEvent(EventName, BindingFlags.Public | BindingFlags.Instance);
			if (Event == null)
				throw new InvalidOperationException(String.Format("Could not resolve event name {0}", EventName));

			// The generated handler calls Execute() on this binding.
			EventHandler = EventHandlerGenerator.CreateDelegate(Event.EventHandlerType,
				typeof(CommandBehaviorBinding).GetMethod(nameof(Execute), BindingFlags.Public | BindingFlags.Instance), this);
			Event.AddEventHandler(Owner, EventHandler);
		}

		/// <summary>
		/// Runs the strategy with CommandParameter; nothing happens before a command or action is set.
		/// </summary>
		public void Execute()
		{
			m_Strategy?.Execute(CommandParameter);
		}

		public void Dispose()
		{
			if (m_Disposed)
				return;

			if (Event != null && Owner != null && EventHandler != null)
				Event.RemoveEventHandler(Owner, EventHandler);
			m_Disposed = true;
		}
	}
}
