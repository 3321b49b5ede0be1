using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
	/// <summary>
	/// Asks for the values of a transaction's input fields before it is played.
	/// </summary>
	public class PlayTransactionDialogViewModel : ObservableObject
	{
		/// <summary>
		/// One input field and the value to play it with.
		/// </summary>
		public class InputValue : ObservableObject
		{
			private string m_Value = string.Empty;

			public InputValue(string name)
			{
				Name = name;
			}

			public string Name { get; }

			public string Value
			{
				get => m_Value;
				set => SetProperty(ref m_Value, value ?? string.Empty);
			}
		}

		private bool? m_DialogResult;

		public PlayTransactionDialogViewModel(Transaction transaction)
		{
			Transaction = transaction;
			Inputs = transaction.InputFieldNames.Distinct().Select(name => new InputValue(name)).ToList();
			PlayCommand = new DelegateCommand(() => DialogResult = true);
		}

		public Transaction Transaction { get; }

		public IReadOnlyList<InputValue> Inputs { get; }

		public bool? DialogResult
		{
			get => m_DialogResult;
			set => SetProperty(ref m_DialogResult, value);
		}

		public ICommand PlayCommand { get; }
	}
}
