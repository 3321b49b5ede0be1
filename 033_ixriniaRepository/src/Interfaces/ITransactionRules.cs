/*
 * Gives every transaction and a lookup of one transaction by name.
 */
using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    public interface ITransactionRules
    {
        IEnumerable<ITransaction> Transactions { get; }

        ITransaction Find(string transactionName);
    }
}
