// Stand-in for the Google.DataTable.Net.Wrapper package, which is not served here. It holds only
// what ixrinia.ApplicationContext's chart fields call: a table of typed columns and rows of cells
// written out as Google Visualization DataTable JSON ({"cols":[...],"rows":[{"c":[{"v":...}]}]}).
// String values are quoted with their double quotes escaped; backslashes are written as given
// (the caller doubles them). Dates are written as "Date(y,m,d,h,mi,s)" with a zero-based month.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Google.DataTable.Net.Wrapper
{
    /// <summary>
    /// The Google chart column types.
    /// </summary>
    public enum ColumnType
    {
        Boolean,
        Number,
        String,
        Date,
        Datetime,
        Timeofday
    }

    public class Column
    {
        public Column(ColumnType columnType, string id, string label)
        {
            ColumnType = columnType;
            Id = id;
            Label = label;
        }

        public ColumnType ColumnType { get; }

        public string Id { get; }

        public string Label { get; }
    }

    public class Cell
    {
        public Cell()
        {
        }

        public Cell(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    public class Row
    {
        private readonly List<Cell> m_Cells = new List<Cell>();

        public IEnumerable<Cell> Cells => m_Cells;

        public void AddCell(Cell cell)
        {
            m_Cells.Add(cell);
        }
    }

    public class DataTable
    {
        private readonly List<Column> m_Columns = new List<Column>();
        private readonly List<Row> m_Rows = new List<Row>();

        public IEnumerable<Column> Columns => m_Columns;

        public IEnumerable<Row> Rows => m_Rows;

        public void AddColumn(Column column)
        {
            m_Columns.Add(column);
        }

        public Row NewRow()
        {
            return new Row();
        }

        public void AddRow(Row row)
        {
            m_Rows.Add(row);
        }

        public string GetJson()
        {
            var sb = new StringBuilder("{\"cols\":[");
            for (int i = 0; i < m_Columns.Count; i++)
            {
                var column = m_Columns[i];
                if (i > 0) sb.Append(',');
                sb.Append("{\"type\":\"").Append(TypeName(column.ColumnType)).Append('"');
                sb.Append(",\"id\":").Append(Quote(column.Id));
                sb.Append(",\"label\":").Append(Quote(column.Label));
                sb.Append('}');
            }
            sb.Append("],\"rows\":[");
            for (int r = 0; r < m_Rows.Count; r++)
            {
                if (r > 0) sb.Append(',');
                sb.Append("{\"c\":[");
                int c = 0;
                foreach (var cell in m_Rows[r].Cells)
                {
                    if (c++ > 0) sb.Append(',');
                    sb.Append(cell?.Value == null ? "null" : "{\"v\":" + Write(cell.Value) + "}");
                }
                sb.Append("]}");
            }
            sb.Append("]}");
            return sb.ToString();
        }

        private static string TypeName(ColumnType type)
        {
            switch (type)
            {
                case ColumnType.Boolean: return "boolean";
                case ColumnType.Number: return "number";
                case ColumnType.Date: return "date";
                case ColumnType.Datetime: return "datetime";
                case ColumnType.Timeofday: return "timeofday";
                default: return "string";
            }
        }

        private static string Write(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case DateTime d:
                    return string.Format(CultureInfo.InvariantCulture, "\"Date({0},{1},{2},{3},{4},{5})\"",
                        d.Year, d.Month - 1, d.Day, d.Hour, d.Minute, d.Second);
                case string s:
                    return Quote(s);
                case IFormattable f when value.GetType().IsPrimitive || value is decimal:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return Quote(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }
}
