/*
 * Offers the stored transactions sorted by name and enables Open only once one is selected. Open
 * just sets DialogResult to true, and the caller reads SelectedTransaction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
	/// <summary>
	/// Chooses the stored transaction to open in the recorder.
	/// </summary>
	public class OpenTransactionDialogViewModel : ObservableObject
	{
		private ITransaction m_SelectedTransaction;
		private bool? m_DialogResult;

		public OpenTransactionDialogViewModel(TransactionRecorderWindowViewModel recorder, IEnumerable<ITransaction> transactions)
		{
			Recorder = recorder;
			// ToList copies the sorted list when the dialog is built, so later changes to the
			// source do not show.
			Transactions = transactions.OrderBy(transaction => transaction.Name).ToList();
			OpenCommand = new DelegateCommand(() => DialogResult = true, () => SelectedTransaction != null);
		}

		public TransactionRecorderWindowViewModel Recorder { get; }

		public IReadOnlyList<ITransaction> Transactions { get; }

		public ITransaction SelectedTransaction
		{
			get => m_SelectedTransaction;
			set => SetProperty(ref m_SelectedTransaction, value);
		}

		public bool? DialogResult
		{
			get => m_DialogResult;
			set => SetProperty(ref m_DialogResult, value);
		}

		public ICommand OpenCommand { get; }
	}
}
