/*
 * Inspector item bound to a runtime Variable. It shows the variable's converted value, writes
 * edits back into the variable, and answers the variable's property changes by resetting children
 * and marking itself changed in the inspector window.
 */
using ixrinia.Runtime;
using System;
using System.ComponentModel;

namespace ixrinia.RuntimeClient.Inspector
{
	public class InspectorVariableViewModel : InspectorItemViewModelBase
	{
		private bool IgnoreVariableEvents { get; set; }
		public Variable Variable { get; }

		public InspectorVariableViewModel(IInspectorWindow inspectorWindow, IRuntimeEnvironment runtimeEnvironment, Variable variable) : base(inspectorWindow, runtimeEnvironment)
		{
			m_Name = variable.Name;
			Variable = variable;
			IsInitialised = true;

			PropertyChangedEventManager.AddListener(Variable, this, String.Empty);
		}

		protected override object CalculateValueInternal()
		{
			return Objects.Value.Converter.ToObject(Variable.Value);
		}

		protected override void SetValueInternal(object value)
		{
			// This flag stays set for the whole write and is cleared in finally even if the write
			// throws. While it is set, ReceiveWeakEvent skips any notification the variable raises
			// during this assignment.
			IgnoreVariableEvents = true;

			try
			{
				// Check if string is a quoted string literal or expression to be calculated.
				if (value is string stringValue)
				{
					// Text is first evaluated as an expression. It is stored as a plain string
					// value only when that evaluation fails.
					if (RuntimeEnvironment.TryCalculateExpression(stringValue, out var calculatedValue, out _))
						Variable.Value = calculatedValue;
					else
						Variable.Value = new Objects.Value(stringValue);
				}
				else
				{
					Variable.Value = Objects.Value.Converter.ToValue(value);
				}
			}
			finally
			{
				IgnoreVariableEvents = false;
			}
		}

		public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			// Notifications from other senders, or of other event types, are acknowledged and have
			// no effect.
			if (!IgnoreVariableEvents && sender == Variable && e is PropertyChangedEventArgs)
			{
				ResetChildren();

				IsChanged = true;
				InspectorWindow.AddChangedItem(this);

				// Update value property
				OnPropertyChanged("Value");
				OnPropertyChanged("ValueString");
				OnPropertyChanged("ValueTranslatedString");
			}

			return true;
		}
	}
}
