/*
 * Lets markup attach a command or an action to a named event of an element. The dependency
 * properties Command, Action and CommandParameter forward each new value into one
 * CommandBehaviorBinding that is created on demand. Event and the plain Owner property start the
 * event hookup, which waits until both are present.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ixrinia.Utilities
{
	/// <summary>
	/// One event-to-command entry of a BehaviorBindingCollection. Setting Owner or Event binds the
	/// event again.
	/// </summary>
	public class BehaviorBinding : Freezable
	{
		private CommandBehaviorBinding m_Behavior;
		private DependencyObject m_Owner;

		/// <summary>
		/// Created on first access, so a property callback that fires before anything else still
		/// has a behaviour to write to; the same instance serves this entry for its whole life.
		/// </summary>
		internal CommandBehaviorBinding Behavior => m_Behavior ?? (m_Behavior = new CommandBehaviorBinding());

		public DependencyObject Owner
		{
			get { return m_Owner; }
			set
			{
				m_Owner = value;
				ResetEventBinding();
			}
		}

		/// <summary>
		/// Setting Command gives the behaviour a command strategy; if Action is set later, its
		/// strategy replaces that one, so whichever of the two is set last wins.
		/// </summary>
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register("Command", typeof(ICommand), typeof(BehaviorBinding),
				new FrameworkPropertyMetadata(null, (d, e) => ((BehaviorBinding)d).Behavior.Command = (ICommand)e.NewValue));

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public static readonly DependencyProperty ActionProperty =
			DependencyProperty.Register("Action", typeof(Action<object>), typeof(BehaviorBinding),
				new FrameworkPropertyMetadata(null, (d, e) => ((BehaviorBinding)d).Behavior.Action = (Action<object>)e.NewValue));

		public Action<object> Action
		{
			get { return (Action<object>)GetValue(ActionProperty); }
			set { SetValue(ActionProperty, value); }
		}

		public static readonly DependencyProperty CommandParameterProperty =
			DependencyProperty.Register("CommandParameter", typeof(object), typeof(BehaviorBinding),
				new FrameworkPropertyMetadata(null, (d, e) => ((BehaviorBinding)d).Behavior.CommandParameter = e.NewValue));

		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		public static readonly DependencyProperty EventProperty =
			DependencyProperty.Register("Event", typeof(string), typeof(BehaviorBinding),
				new FrameworkPropertyMetadata(null, (d, e) => ((BehaviorBinding)d).ResetEventBinding()));

		public string Event
		{
			get { return (string)GetValue(EventProperty); }
			set { SetValue(EventProperty, value); }
		}

		/// <summary>
		/// Hooks Event on Owner once both are known; BindEvent unhooks the previous event.
		/// </summary>
		private void ResetEventBinding()
		{
			if (Owner == null || String.IsNullOrEmpty(Event))
				return;

			Behavior.BindEvent(Owner, Event);
		}

		/// <summary>
		/// When cloning, Freezable copies dependency property values into this blank instance, but
		/// Owner is a plain field, so a clone has no owner and binds no event until Owner is set.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new BehaviorBinding();
		}
	}
}
