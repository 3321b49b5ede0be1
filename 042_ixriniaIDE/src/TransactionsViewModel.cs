/*
 * Ties the repository's transaction list into the shared editing of item collections. The base
 * class receives the transaction rules and their Transactions list, along with a factory that
 * wraps each model in a plain DbItemViewModel. CreateNew supplies a blank Transaction.
 */
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.RuntimeClient;

namespace ixrinia.IDE
{
    /// <summary>
    /// Lists the recorded transactions of the repository (new, duplicate, delete, reorder, save).
    /// </summary>
    public class TransactionsViewModel : DbItemCollectionViewModel<Transaction, DbItemViewModel<Transaction>>
    {
        public TransactionsViewModel(IDetailsPaneViewModel detailsPane, TransactionRules transactionRules)
            : base(detailsPane, transactionRules, transactionRules.Transactions, model => new DbItemViewModel<Transaction>(model))
        {
        }

        public override string Title => UIStrings.SelectorBarTransactions;

        public override bool IsViewOfRepository => true;

        protected override Transaction CreateNew()
        {
            return new Transaction();
        }
    }
}
