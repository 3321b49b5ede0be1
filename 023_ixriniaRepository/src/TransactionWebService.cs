namespace ixrinia.Repository
{
	/// <summary>
	/// The web service a transaction offers when it has a web service name: calling it plays the
	/// transaction. Its arguments are the transaction's input fields, followed by its output fields
	/// typed "output". It is built from the transaction and is not stored on its own.
	/// </summary>
	public class TransactionWebService : WebService
	{
		public TransactionWebService(Transaction transaction)
		{
			TransactionName = transaction.Name;
			Name = transaction.WebServiceName;
			ReturnType = "String";
			foreach (var name in transaction.InputFieldNames)
				AddArgument(name, "String");
			foreach (var name in transaction.OutputFieldNames)
				AddArgument(name, "output");
			IsChanged = false;
		}

		/// <summary>
		/// The name of the transaction played by this web service.
		/// </summary>
		public string TransactionName { get; }

		public override string Type => "Transaction";
	}
}
