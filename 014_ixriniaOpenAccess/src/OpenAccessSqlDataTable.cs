/*
 * Builds an in-memory table from an XML query result. The constructor reads column definitions
 * from the header and one row per row element, so all data is present once the table is
 * constructed. Each row keeps its cell text in document order. It finds a value by the position of
 * the named column in the table's Columns list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;

// ReSharper disable once CheckNamespace
namespace ixrinia.OpenAccess
{
	public class OpenAccessSqlDataTable : IDataTable
	{
		public IReadOnlyList<IDataRow> Rows { get; private set; }
		public IReadOnlyList<IDataColumn> Columns { get; private set; }

		public bool IsComplete => true;

		public OpenAccessSqlDataTable(XDocument document)
		{
			LoadFrom(document);
		}

		public Task<IEnumerable<IDataRow>> GetRowsAsync(CancellationToken cancellationToken)
		{
			throw new NotSupportedException();
		}

		public int ConvertOpenAccessDataType(string dataType)
		{
			return -1;
		}

		private class OpenAccessSqlDataColumn : IDataColumn
		{
			public string Name { get; set; }
			public string Caption { get; set; }
			public int DataType { get; set; }
			public int Length { get; set; }
			public int? Precision { get; set; }
		}

		public class OpenAccessSqlDataRow : IDataRow, IEnumerable
		{
			private readonly IDataTable m_DataTable;
			private readonly IReadOnlyList<object> m_Values;

			public OpenAccessSqlDataRow(IDataTable dataTable, IEnumerable<object> values)
			{
				m_DataTable = dataTable;
				m_Values = values.ToList();
			}

			public IEnumerator GetEnumerator()
			{
				return m_Values.GetEnumerator();
			}

			public object this[string name]
			{
				get
				{
					// The match is exact and case-sensitive. The column's position indexes the
					// cell list, so cells must follow the same order as the header columns.
					int index = m_DataTable.Columns.FindIndex(column => column.Name == name);
					if (index < 0)
						throw new KeyNotFoundException();

					return m_Values[index];
				}
			}
		}

		private void LoadFrom(XDocument document)
		{
			// Each descendant element of SQL/header becomes a column named by its local name. A
			// missing or non-numeric length attribute makes int.Parse throw, failing construction.
			Columns = document.XPathSelectElements("SQL/header").Descendants().Where(column => column != null).Select(column => new OpenAccessSqlDataColumn
			{
				Name       = column.Name.LocalName,
				DataType   = ConvertOpenAccessDataType((string)column.Attribute("type")),
				Length     = int.Parse((string)column.Attribute("length"))
			}).ToList();

			// Cells keep only their text content, so every value is a string.
			Rows = document.XPathSelectElements("SQL/rows/row")
				.Select(row => new OpenAccessSqlDataRow(this, row.Descendants().Select(cell => cell.Value)))
				.ToList();
		}
	}
}
