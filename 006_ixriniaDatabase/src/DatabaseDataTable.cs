using ixrinia.Fields.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Database
{
    /// <summary>
    /// Represents the data located within a table of a data source (database).
    /// </summary>
    public class DatabaseDataTable : IDataTable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseDataTable"/>.
        /// </summary>
        /// <param name="recordSet">
        /// The data record from which to create the table.
        /// </param>
        public DatabaseDataTable(IDbRecordSet recordSet)
        {
            List<IDataRow> tableRows = new List<IDataRow>();
            List<IDataColumn> tableColumns = new List<IDataColumn>();

            var fields = recordSet.Fields.ToList();
            // Columns are taken from the fields once, before the loop, so the column set is fixed
            // for every row.
            tableColumns.AddRange(fields.Select(field => new DatabaseDataColumn(field)));
            while (!recordSet.EOF)
            {
                // The field list from before the loop is reused while at BOF. Each later row takes
                // a fresh snapshot of the current record.
                if (!recordSet.BOF) fields = recordSet.Fields.ToList();
                // Matching is by name, so a field with no column is dropped. Duplicate column
                // names would make ToDictionary throw.
                var tableRow = tableColumns.Join(
                    fields,
                    column => column.Name,
                    field => field.Name,
                    (column, field) => new {Name = column.Name, Value = field.Value})
                    .ToDictionary(pair => pair.Name, pair => pair.Value);
                tableRows.Add(new DatabaseDataRow(tableColumns, tableRow));
                // All rows are read eagerly here, which is why IsComplete is always true.
                recordSet.Move(DBMoveOption.NEXT);
            }

            Rows = tableRows;
            Columns = tableColumns;
        }

        /// <summary>
        /// The set of rows for this table.
        /// </summary>
        public IReadOnlyList<IDataRow> Rows { get; private set; }
        /// <summary>
        /// The set of columns represented in the table.
        /// </summary>
        public IReadOnlyList<IDataColumn> Columns { get; private set; }
        /// <summary>
        /// This option is not used in the database data.
        /// </summary>
        public bool IsComplete => true;
        /// <summary>
        /// This function will not return any data and returns null results.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<IEnumerable<IDataRow>> GetRowsAsync(CancellationToken cancellationToken)
        {
            // Callers must use Rows. This never returns a task with rows in it.
            return Task.FromResult<IEnumerable<IDataRow>>(null);
        }
    }
}
