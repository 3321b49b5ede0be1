/*
 * Read-only lists of rows and columns, an IsComplete flag, and an asynchronous, cancellable way to
 * get rows.
 */
namespace ixrinia.Fields.Interfaces
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IDataTable
    {
        IReadOnlyList<IDataRow> Rows { get; }
        IReadOnlyList<IDataColumn> Columns { get; }
        bool IsComplete { get; }

        Task<IEnumerable<IDataRow>> GetRowsAsync(CancellationToken cancellationToken);
    }
}
