/*
 * Defines the editing operations for a transaction, which is built as steps that hold paths, and
 * paths that hold changes. Each level can be added empty, built from a screen, key or field, or
 * rebuilt from an XML element. It can then be removed or moved up or down. Named transactions are
 * created, opened, validated, saved and deleted through the same interface.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ixrinia.Repository;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	public interface ITransactionEditor
	{
		/// <summary>
		/// Raised when a step is added, so listeners can react without polling EditTransaction.
		/// </summary>
		event EventHandler<StepAddedEventArgs> StepAdded;

		Transaction EditTransaction { get; }
		IEnumerable<Transaction> Transactions { get; }
		bool AddActiveScreen();
		TransactionStep AddStep();
		TransactionStep AddStep(Screen screen);
		/// <summary>
		/// These overloads build the item from an XML element instead of live screen data.
		/// </summary>
		TransactionStep AddStep(XElement stepElement);
		TransactionPath AddPath(TransactionStep step);
		TransactionPath AddPath(TransactionStep step, VirtualKey key);
		TransactionPath AddPath(TransactionStep step, XElement pathElement);
		TransactionChange AddChange(TransactionStep step, TransactionPath path);
		TransactionChange AddChange(TransactionStep step, TransactionPath path, Field field);
		TransactionChange AddChange(TransactionStep step, TransactionPath path, XElement changeElement);
		void UpdateChange(TransactionChange step, Field field);
		bool DeleteTransaction(string strName);
		void LoadTransaction(XElement transactionElement);
		void NewTransaction(string transactionName = "");
		bool OpenTransaction(string transactionName);
		bool RemoveChange(TransactionPath path, TransactionChange change);
		bool RemovePath(TransactionStep step, TransactionPath path);
		bool RemoveStep(TransactionStep step);
		bool ReorderChange(TransactionPath path, TransactionChange change, Direction direction);
		bool ReorderPath(TransactionStep step, TransactionPath path, Direction direction);
		bool ReorderStep(TransactionStep step, Direction direction);
		bool SaveTransaction(string transactionName);
		bool ValidateName(string name, out string errorMessage);
	}
}
