/*
 * Presents a dictionary of column values as a row without copying it, so later dictionary changes
 * show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Fields.Interfaces;

namespace ixrinia.ApplicationContext
{
    public class DataGridDataRow : IDataRow
    {
        private readonly IDictionary<String, object> m_RowData;

        public DataGridDataRow(IDictionary<String, object> rowData)
        {
            m_RowData = rowData;
        }

        /// <summary>
        /// Yields only the values, in the dictionary's enumeration order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_RowData
                .Select(pair => pair.Value)
                .GetEnumerator();
        }

        public object this[String name] => m_RowData[name];
    }
}
