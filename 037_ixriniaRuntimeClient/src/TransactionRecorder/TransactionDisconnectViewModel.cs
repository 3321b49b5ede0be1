/*
 * Tree item for a transaction's disconnect entry, built with a null model so it has no editable
 * properties; its tooltip shows the first error or a fixed caption.
 */
using ixrinia.Repository;
using ixrinia.Resources;


namespace ixrinia.RuntimeClient.TransactionRecorder
{
	public class TransactionDisconnectViewModel : TransactionItemViewModelBase
	{
		public TransactionViewModel ParentTransaction { get; }
		public TransactionDisconnectViewModel(TransactionViewModel parent)
			: base (null)
		{
			ParentTransaction = parent;
		}

		public override string ToolTip => FirstError ?? UIStrings.TransactionDisconnect;
	}
}
