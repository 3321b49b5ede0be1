using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Database
{
    /// <summary>
    ///  Represents the data for a row in a data table.
    /// </summary>
    public class DatabaseDataRow : IDataRow
    {
        private readonly IEnumerable<IDataColumn> m_Columns;
        private readonly IDictionary<string, Value> m_RowData;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseDataRow"/>.
        /// </summary>
        /// <param name="columns">
        /// The column information to associate to the row data.
        /// </param>
        /// <param name="rowData">
        /// The data associated to the row for each column.
        /// </param>
        public DatabaseDataRow(IEnumerable<IDataColumn> columns, IDictionary<string, Value> rowData)
        {
            m_Columns = columns;
            m_RowData = rowData;
        }

        /// <summary>
        /// Retrieves the data in the row ordered by column name.
        /// </summary>
        /// <returns>
        /// An enumeratable set of data items.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // Values come back sorted by column name, not in field order. Columns with no entry in
            // the row data are skipped, so the count can be less than the column count.
            return m_Columns.OrderBy(column => column.Name)
                .Join(
                    m_RowData,
                    column => column.Name,
                    pair => pair.Key,
                    (column, pair) => pair.Value
                    )
                .GetEnumerator() as IEnumerator;
        }

        /// <summary>
        /// Retrieves the value of the given column name in the current row.
        /// </summary>
        /// <param name="name">
        /// The name of the column.
        /// </param>
        public object this[string name] => m_RowData[name];
    }
}
