/*
 * Wraps one macro action parameter for editing and checks its value. Setting Value writes through
 * to the parameter, marks the owning runnable as changed, revalidates and raises a change notice.
 * Validation refills an error map keyed "Value" and passes it out through ValidationOccurred.
 */
using System.Collections.Generic;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.IDE {
	public abstract class MacroActionParameterViewModel : ObservableObject, IDataValidator {
		private TextSelection m_TextSelection;
		public MacroActionViewModel Action { get; private set; }
		public ActionParameter Parameter { get; private set; }
		public string OriginalValue { get; set; }

		private readonly Dictionary<string, string> m_Errors = new Dictionary<string, string>();

		protected MacroActionParameterViewModel(MacroActionViewModel action, ActionParameter parameter) {
			Action = action;
			Parameter = parameter;
			OriginalValue = Parameter.Value;
			m_TextSelection = TextSelection.SelectNone;
			// Validating here fills Errors for the initial value before any edit.
			Validate();
		}

		public string Name => Parameter.Info.Name;

		public string TypeImageSource {
			get {
				return Parameter.Info.IsInput
						   ? "/ixrinia.IDE.Resources;Component/Graphics/MacroEditor/InputParameter.png"
						   : "/ixrinia.IDE.Resources;Component/Graphics/MacroEditor/OutputParameter.png";
			}
		}

		public string Value {
			get {
				return Parameter.Value;
			}
			set {
				// An unchanged value returns early, so nothing is marked changed and no validation
				// runs.
				if (value == Parameter.Value) { return; }

				Parameter.Value = value;
				((ixrinia.Repository.IDbRunnable)Parameter.Owner.Owner).IsChanged = true;
				Validate();
				OnPropertyChanged(nameof(Value));
			}
		}

		public TextSelection TextSelection {
			get { return m_TextSelection; }
			set {
				if (!m_TextSelection.Equals(value)) {
					// A null selection is stored as SelectNone, which keeps the field non-null for
					// the Equals check above.
					if (value == null) { m_TextSelection = TextSelection.SelectNone; } else { m_TextSelection = value; }
					OnPropertyChanged(nameof(TextSelection));
				}
			}
		}

		public int MaxLength => Parameter.Info.MaximumLength;

		public void ApplyUndoValue(string value) {
			OriginalValue = value;
			// This assignment goes through the Value setter, so an undo also marks the owner
			// changed and revalidates.
			Value = value;
		}
		
		public IDictionary<string, string> Errors => m_Errors;

		public bool Validate() {
			m_Errors.Clear();
			if (Parameter.Info == null) { return true; }

			// The checks are exclusive, so at most one message is recorded, and an empty mandatory
			// value never reaches the length check.
			if (Parameter.Info.IsMandatory && string.IsNullOrEmpty(Value)) {
				m_Errors["Value"] = "Argument is mandatory.";
			} else if (Parameter.Info.MaximumLength != 0 && Value != null && Value.Length > Parameter.Info.MaximumLength) {
				m_Errors["Value"] = $"Argument exceeds {Parameter.Info.MaximumLength} characters.";
			} else if (Parameter.Info.IsBooleanType) {
				// Trimming lets " Yes " pass, but the ordinal comparison rejects "yes".
				var val =
					Value != null
					&& (string.Compare(Value.Trim(), "Yes", System.StringComparison.Ordinal) == 0
						|| string.Compare(Value.Trim(), "No", System.StringComparison.Ordinal) == 0);
				if (!val) {
					m_Errors["Value"] = "Argument must be \"Yes\" or \"No\".";
				}
			}
			OnValidationOccurred();
			// After the checks, true means an error was recorded.
			return m_Errors.Count > 0;
		}

		public event System.EventHandler<ValidationArgs> ValidationOccurred;

		protected void OnValidationOccurred() { ValidationOccurred?.Invoke(this, new ValidationArgs(m_Errors)); }
	}
}
