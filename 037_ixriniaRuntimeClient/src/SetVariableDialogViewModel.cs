/*
 * Validates a proposed variable name and value expression for the set-variable dialog and reports
 * failures through INotifyDataErrorInfo. Each validator replaces its property's entry in a shared
 * error dictionary and raises ErrorsChanged. OkCommand reruns both and sets DialogResult to true
 * only when the dictionary is empty.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using static ixrinia.Runtime.Parser;

namespace ixrinia.RuntimeClient
{
	public class SetVariableDialogViewModel : ObservableObject, INotifyDataErrorInfo
	{
		/// <summary>
		/// Keyed by property name; any entry at all makes HasErrors true.
		/// </summary>
		private Dictionary<string, List<string>> m_Errors = new Dictionary<string, List<string>>();
		private string m_Name = string.Empty;
		private string m_TextValue = string.Empty;
		private bool? m_DialogResult;


		private IRuntimeEnvironment RuntimeEnvironment { get; }

		public IBuiltins Builtins => RuntimeEnvironment.Builtins;

		public ICommand OkCommand { get; }

		public SetVariableDialogViewModel(IRuntimeEnvironment runtimeEnvironment)
		{
			RuntimeEnvironment = runtimeEnvironment;

			OkCommand = new DelegateCommand(() =>
			{
				// Both run even if the fields were never edited, so an empty name is reported as
				// required.
				ValidateName();
				ValidateTextValue();
				if (HasErrors) return;

				DialogResult = true;
			});
		}

		public bool? DialogResult
		{
			get => m_DialogResult;
			set => SetProperty(ref m_DialogResult, value);
		}

		public string Name
		{
			get => m_Name;
			set => SetProperty(ref m_Name, value, ValidateName);
		}

		public string TextValue
		{
			get => m_TextValue;
			set => SetProperty(ref m_TextValue, value, ValidateTextValue);
		}

		/// <summary>
		/// Holds the last expression that evaluated successfully; a failed evaluation leaves the
		/// previous value in place.
		/// </summary>
		public Value CalculatedTextValue { get; private set; }

		public bool HasErrors => m_Errors.Any();
		public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		public IEnumerable GetErrors(string propertyName)
		{
			if (m_Errors.TryGetValue(propertyName, out List<string> errors))
			{
				return errors;
			}

			return Enumerable.Empty<string>();
		}

		private void ValidateName()
		{
			// Cleared first so a name that is now valid loses its old error.
			m_Errors.Remove(nameof(Name));

			if (string.IsNullOrWhiteSpace(Name))
			{
				m_Errors[nameof(Name)] = new List<string>() { UIStrings.SetVariableNameRequired };
			}
			else if (!char.IsLetter(Name[0]) && Name[0] != '_')
			{
				m_Errors[nameof(Name)] = new List<string> { UIStrings.SetVariableNameStartCharInvalid };
			}
			else
			{
				foreach (var keyword in KeywordTable.Keywords)
				{
					// Keywords are matched ignoring case, so "IF" conflicts with a keyword "if".
					if (string.Compare(Name, keyword.Name, System.StringComparison.OrdinalIgnoreCase) == 0)
					{
						m_Errors[nameof(Name)] = new List<string> { UIStrings.SetVariableNameConflict };
						break;
					}
				}
			}

			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(Name)));
		}

		private void ValidateTextValue()
		{
			if (RuntimeEnvironment.TryCalculateExpression(TextValue, out Value textValue, out int errorIndex))
			{
				CalculatedTextValue = textValue;
				m_Errors.Remove(nameof(TextValue));
			}
			else
			{
				m_Errors[nameof(TextValue)] = new List<string>() { UIStrings.SetVariableValueInvalid };
			}
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(TextValue)));
		}
	}
}
