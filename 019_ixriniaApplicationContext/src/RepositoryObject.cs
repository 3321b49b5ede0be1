/*
 * Exposes a repository to script code under the object name "Repository", with its open
 * transactions as a Collection of TransactionObject wrappers. The meta info is built once for the
 * type and shared by every instance.
 */
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using System.ComponentModel;

namespace ixrinia.ApplicationContext
{
    [DisplayName("Repository")]
    public class RepositoryObject : IObjectMetaInfoAccessor
    {
        private readonly IRepository m_RepositoryInstance;

        private const string Repository = "Repository";

        private static readonly ObjectMetaInfo
            StaticObjectMetaInfo = new ObjectMetaInfo(typeof(RepositoryObject));

        public RepositoryObject(IRepository repositoryInstance)
        {
            m_RepositoryInstance = repositoryInstance;
        }

        #region [Properties] --------------------------------------------------

        #region [PropertyCode.PrivateTransactions (TransactionCollection)]

        /// <summary>
        /// Returns the open transactions in the repository.
        /// </summary>
        [PropertyCode(RepositoryPropertyCodes.PrivateTransactions)]
        [DisplayName("Transactions")]
        public Collection Transactions
        {
            get
            {
                // A new collection is built on every read, so two reads return distinct
                // collections and reflect any transactions opened or closed in between.
                return CreateTransactionCollection();
            }
        }

        #endregion [PropertyCode.PrivateTransactions (TransactionCollection)]

        #endregion [Properties] --------------------------------------------------

        #region [Private Methods]

        private Collection CreateTransactionCollection()
        {
            var collection = new Collection();

            // Items keep the order in which the repository's transaction list enumerates them; an
            // empty list gives an empty collection.
            foreach (ITransaction transaction in m_RepositoryInstance.Transactions.Transactions)
            {
                collection.Add(new TransactionObject(transaction));
            }

            return collection;
        }

        #endregion [Private Methods]

        /// <summary>
        /// Returns the static instance, so every RepositoryObject reports the same meta info.
        /// </summary>
        public ObjectMetaInfo ObjectMetaInfo => StaticObjectMetaInfo;

        public string ObjectName => Repository;
    }
}
