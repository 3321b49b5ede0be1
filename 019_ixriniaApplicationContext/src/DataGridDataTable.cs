using ixrinia.Fields.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Fields;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Snapshot of a data grid taken once at construction; every row is built up front, so the
    /// table never loads more later and reports itself complete.
    /// </summary>
    public class DataGridDataTable : IDataTable
    {
        /// <summary>
        /// Initializes DataGridDataTable
        /// </summary>
        /// <param name="gridField">The data grid whose columns and non-header rows fill the table.</param>
        public DataGridDataTable(IDataGridField gridField)
        {
            List<IDataRow> rows = new List<IDataRow>();

            List<IDataColumn> columns = new List<IDataColumn>();

            columns.AddRange(gridField.Columns.Select(column => new DataGridDataColumn(column)));

            foreach (var dataGridRow in gridField.Rows)
            {
                var rowValues = new Dictionary<string, object>();
                // Null rows and header rows are dropped, so Rows can be shorter than the grid's
                // row list.
                if (dataGridRow != null && !dataGridRow.Header)
                {
                    foreach (var column in gridField.Columns)
                    {
                        // A missing cell gives null rather than throwing. Two columns with the
                        // same name share one key, so the later column's text wins.
                        rowValues[column.Name] = dataGridRow[column] != null ? dataGridRow[column].Text : null;
                    }
                    rows.Add(new DataGridDataRow(rowValues));
                }
            }

            Columns = columns;
            Rows = rows;
        }

        /// <summary>
        /// Get all rows from the table
        /// </summary>
        public IReadOnlyList<IDataRow> Rows { get; }

        /// <summary>
        /// Get the list of columns from the table.
        /// </summary>
        public IReadOnlyList<IDataColumn> Columns { get; }

        /// <summary>
        /// Get is data has been completely extracted
        /// </summary>
        public bool IsComplete
        {
            get { return true; }
        }

        /// <summary>
        /// Gets list of rows inside the table. The data is always complete,
        /// so the rows are returned directly.
        /// </summary>
        /// <returns>List of rows</returns>
        public Task<IEnumerable<IDataRow>> GetRowsAsync(CancellationToken cancellationToken)
        {
            // Returns the prebuilt rows without awaiting, so the cancellation token is never
            // checked.
            return Task.FromResult<IEnumerable<IDataRow>>(Rows);
        }
    }
}
