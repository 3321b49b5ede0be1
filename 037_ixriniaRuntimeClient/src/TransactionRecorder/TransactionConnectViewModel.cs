/*
 * Presents a transaction's connection settings as an editable item in the transaction recorder. A
 * private adapter exposes Connection and AlwaysReconnect for property editing and is handed to the
 * base class as the model. Validation requires a connection that the parent repository's
 * connection manager knows or that passes IsNewlookUrl.
 */
using ixrinia.Objects;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using System.Collections.Generic;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
	public class TransactionConnectViewModel : TransactionItemViewModelBase
	{
		#region constants
		/// <summary>
		/// Reads and writes pass straight through to the wrapped Transaction, so edits are not
		/// buffered and show up in the transaction at once.
		/// </summary>
		private class InternalTransactionConnectModel : IObjectMetaInfoAccessor
		{
			private Transaction Transaction { get; }

			public InternalTransactionConnectModel(Transaction transaction)
			{
				Transaction = transaction;
			}

			[PropertyCode(1)]
			[PropertyCategory("General")]
			public string Connection
			{
				get { return Transaction.Connection; }
				set { Transaction.Connection = value; }
			}

			[PropertyCode(2)]
			[PropertyCategory("General")]
			public bool AlwaysReconnect
			{
				get { return Transaction.AlwaysReconnect; }
				set { Transaction.AlwaysReconnect = value; }
			}

			/// <summary>
			/// Built once for this type and shared by every instance, since the metadata does not
			/// depend on which transaction is wrapped.
			/// </summary>
			private static readonly ObjectMetaInfo s_ObjectMetaInfo = new ObjectMetaInfo(typeof(InternalTransactionConnectModel));
			public ObjectMetaInfo ObjectMetaInfo => s_ObjectMetaInfo;
			public string ObjectName => Transaction.Name;
		}
		#endregion

		public TransactionViewModel ParentTransaction { get; }
		public TransactionConnectViewModel(TransactionViewModel parent, Transaction parentTransaction)
			: base(new InternalTransactionConnectModel(parentTransaction))
		{
			ParentTransaction = parent;
		}

		public override string ToolTip => FirstError ?? UIStrings.TransactionConnect;

		protected override void InnerValidate(IDictionary<string, string> errors)
		{
			base.InnerValidate(errors);
			// The type check skips the connection checks if Model is not this adapter.
			if (Model is InternalTransactionConnectModel model)
			{
				if (string.IsNullOrEmpty(model.Connection)) 
					errors[nameof(model.Connection)] = UIStrings.ConnectionNotSpecified;
				else
				{
					var repo = ParentTransaction.Repository;
					// For example, "Main" unknown to the connection manager and failing
					// IsNewlookUrl yields ConnectionNotDefined formatted with "Main".
					if (repo.ConnectionManager.Find(model.Connection) == null && !ixrinia.Utilities.Validate.IsNewlookUrl(model.Connection))
						errors[nameof(model.Connection)] = string.Format(UIStrings.ConnectionNotDefined, model.Connection);
				}
			}
		}
	}
}
