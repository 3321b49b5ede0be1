using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Observables;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Database
{
    /// <summary>
    /// Represents a observable set of data to stream through an observer from a database data source connection.
    /// </summary>
    public class DatabaseDataSource : AsyncObservableItem<IDataTable>, IDataSource, IObservable<IDataTable>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseDataSource"/>.
        /// </summary>
        /// <param name="dispatcher">
        /// The central dispatcher for the process.
        /// </param>
        /// <param name="dbConnection">
        /// The database connection to the data source.
        /// </param>
        /// <param name="source">
        /// The source data to retrieve in the form of a SQL query.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token to be provided in case the retrieval operation needs to end prematurely.
        /// </param>
        public DatabaseDataSource(IDispatcher dispatcher, IDbConnection dbConnection, string source, CancellationToken cancellationToken)
            : base(dispatcher)
        {
            // Loading starts during construction, and observers receive the single table once it
            // has been produced.
            ExecuteAsync(() => GetTableAsync(dbConnection, source, cancellationToken));
        }

        protected async Task<IDataTable> GetTableAsync(
            IDbConnection dbConnection,
            string source,
            CancellationToken cancellationToken
        ) {
            await dbConnection.ConnectAsync(cancellationToken).ConfigureAwait(false);
            // The record set is kept so Dispose can release it. It is only set after the connect
            // succeeds.
            m_DbRecordSet = await dbConnection
                .OpenAsync("DataSet", source, cancellationToken).ConfigureAwait(false);
            return new DatabaseDataTable(m_DbRecordSet);
        }


        protected override void Dispose(bool disposing)
        {
            // The base is disposed before the record set, so the base teardown must not depend on
            // the record set.
            base.Dispose(disposing);
            if (m_DbRecordSet != null)
            {
                m_DbRecordSet.Dispose();
                m_DbRecordSet = null;
            }
        }

        /// <summary>
        /// The current record being processed/retrieved.
        /// </summary>
        private IDbRecordSet m_DbRecordSet;
    }
}
