using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
	/// <summary>
	/// The stored transactions, looked up by name. The export writes an index of names, and each
	/// transaction is exported to a file of its own beside it.
	/// </summary>
	public class TransactionRules : ITransactionRules
	{
		private readonly DbItemCollection<Transaction> m_Transactions;
		private readonly IDispatcher m_Dispatcher;

		public TransactionRules(IRepositoryView<Transaction> transactionsView, IDispatcher dispatcher)
		{
			m_Transactions = new DbItemCollection<Transaction>(transactionsView);
			m_Dispatcher = dispatcher;
		}

		public DbItemCollection<Transaction> Transactions => m_Transactions;

		IEnumerable<ITransaction> ITransactionRules.Transactions => m_Transactions.Where(transaction => !transaction.IsDeleted);

		/// <summary>
		/// Names match regardless of case; deleted transactions are not found.
		/// </summary>
		public Transaction Find(string transactionName)
		{
			return m_Transactions.FirstOrDefault(transaction => !transaction.IsDeleted &&
				string.Compare(transaction.Name, transactionName, StringComparison.OrdinalIgnoreCase) == 0);
		}

		ITransaction ITransactionRules.Find(string transactionName) => Find(transactionName);

		/// <summary>
		/// Adds a new transaction; it is written by the next Save. A name already used is refused.
		/// </summary>
		public void Add(Transaction transaction)
		{
			if (Find(transaction.Name) != null)
				throw new InvalidOperationException($"A transaction named '{transaction.Name}' already exists.");
			transaction.IsChanged = true;
			m_Transactions.AddItem(transaction);
		}

		public void Delete(Transaction transaction)
		{
			m_Transactions.DeleteItem(transaction);
		}

		public void Save()
		{
			if (m_Transactions.SaveItems())
			{
				m_Transactions.Resynchronise();
			}
		}

		public void LoadItems()
		{
			m_Transactions.LoadItems();
		}

		public XElement Export()
		{
			var element = new XElement("Transactions", new XAttribute("version", "10.0"));
			foreach (var transaction in m_Transactions.Where(transaction => !transaction.IsDeleted))
			{
				element.Add(new XElement("Transaction", new XAttribute("name", transaction.Name)));
			}
			return element;
		}

		/// <summary>
		/// Reads each transaction the index names from "&lt;name&gt;.xml" in importPath. A stored
		/// transaction of the same name is kept when its modified date is the same, and replaced
		/// otherwise; stored transactions the index does not name are deleted.
		/// </summary>
		public void Import(XElement element, ImportCallback callback, string importPath)
		{
			if (element.Name != "Transactions")
			{
				throw new XmlException("Expecting <Transactions> XML tag");
			}

			var importedItems =
				from transactionElement in element.Elements("Transaction")
				select FromFile(Path.Combine(importPath, PathHelper.ValidFileName((string)transactionElement.Attribute("name") + ".xml")));

			Importer.Import(m_Transactions, importedItems,
				(existing, imported) => existing.DateModified == imported.DateModified,
				callback, m_Dispatcher);

			m_Dispatcher.Invoke((Action)Save);
		}

		private static Transaction FromFile(string fileName)
		{
			var transaction = new Transaction();
			transaction.Load(XDocument.Load(fileName).Root);
			return transaction;
		}

		public override string ToString()
		{
			return "Transactions";
		}
	}
}
