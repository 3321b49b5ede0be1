/*
 * Turns an IDataTable into text for client-side charting. ToJavascriptArray builds a JavaScript
 * array literal whose first element holds the column descriptors and whose later elements are the
 * rows, with each cell read by column name. ToGoogleDataTableJson copies only the requested
 * columns into a Google.DataTable.Net.Wrapper table, converting each cell to the type its column
 * needs, and returns that table's JSON. The private helpers do the string quoting, backslash
 * escaping and the mapping from column type to .NET type.
 */
using Google.DataTable.Net.Wrapper;
using Newtonsoft.Json;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ixrinia.ApplicationContext
{
    public static class DataTableExtensions
    {
        public static string ToJavascriptArray(this IDataTable dataTable)
        {
            var sb = new StringBuilder();
            sb.Append("["); // start

            // headers  (type in columns should be "string", "number"
            // ['Rows/Alert Sequence Number', 'Seconds/Sequence Exec Time', ...
            sb.Append("[");
            var columnsStrings = new List<string>();
            foreach (var column in dataTable.Columns)
            {
                // Each header becomes an object literal such as {id: 'qty', label: 'Quantity',
                // type: 'number'}. Every part goes through ToJavascriptString, so quotes and
                // HTML-sensitive characters are escaped.
                columnsStrings.Add($"{{id: {ToJavascriptString(column.Name)}, label: {ToJavascriptString(column.Caption)}, type: {ToJavascriptString(column.DataType)}}}");
            }
            sb.Append(String.Join(",", columnsStrings));
            sb.Append("]"); //end

            // sample rows
            // ['2004',  1000,      400],
            var rowStrings = new List<string>();
            foreach (var row in dataTable.Rows)
            {
                var sbi = new StringBuilder();
                sbi.Append("["); // start
                var cellValues = new List<string>();
                foreach (var column in dataTable.Columns)
                {
                    // Only string cells are single-quoted. Other values are written as JSON
                    // literals, so numbers are culture-invariant and nulls become null.
                    if (row[column.Name] is string)
                    {
                        cellValues.Add(ToJavascriptString(row[column.Name]));
                    }
                    else
                    {
                        cellValues.Add(JsonConvert.SerializeObject(row[column.Name]));
                    }
                }
                sbi.Append(String.Join(",", cellValues));
                sbi.Append("]"); // end
                rowStrings.Add(sbi.ToString());
            }

            // The comma between the header array and the first row is written only when there are
            // rows. An empty table therefore yields [[...headers...]] with no trailing comma.
            if (rowStrings.Count > 0)
            {
                sb.Append(",");
            }
            sb.Append(String.Join(",", rowStrings));
            sb.Append("]"); // end
            return sb.ToString();
        }

        /// <summary>
        /// Copies only the columns named in columnNameTypeValuePairs that also exist in the table,
        /// in the order of the pairs, and gives each the ColumnType paired with it. Names are
        /// matched exactly and case-sensitively, and unknown names are skipped.
        /// </summary>
        public static string ToGoogleDataTableJson(this IDataTable dataTable, params KeyValuePair<string, ColumnType>[] columnNameTypeValuePairs)
        {
            var dataTableWrapper = new Google.DataTable.Net.Wrapper.DataTable();
            foreach (var columnKeyPair in columnNameTypeValuePairs)
            {
                var column = dataTable.Columns.FirstOrDefault(pair => pair.Name == columnKeyPair.Key);
                if(column != null)
                {
                    dataTableWrapper.AddColumn(new Column(columnKeyPair.Value, column.Name, column.Caption));
                }
            }
            foreach (var row in dataTable.Rows)
            {
                var newRow = dataTableWrapper.NewRow();
                foreach(var column in dataTableWrapper.Columns)
                {
                    var targetType = ResolveTargetType(column.ColumnType);
                    // column.Id holds the source column's Name, passed to the Column constructor
                    // above, so the source row is indexed by its original name.
                    var fromValue = row[column.Id];
                    object toValue;
                    var cell = new Cell();

                    // When conversion fails, the cell is still added with no value. Every row thus
                    // keeps one cell per wrapper column, and cells stay aligned with their
                    // columns.
                    if (Value.Converter.TryConvert(fromValue, targetType, out toValue))
                    {
                        if(toValue is string)
                        {
                            // Backslashes in converted strings are doubled before storing; for
                            // example, C:\temp becomes C:\\temp.
                            cell.Value = EscapeBackSlashes((string)toValue);
                        }
                        else
                        {
                            cell.Value = toValue;
                        }
                    }

                    newRow.AddCell(cell);
                }
                dataTableWrapper.AddRow(newRow);
            }
            return dataTableWrapper.GetJson();
        }

        private static string ToJavascriptString(object value)
        {
            // Convert.ToString turns null into an empty string. Json.NET then wraps the text in
            // single quotes and escapes quotes and HTML characters, so O'Neil becomes a
            // single-quoted literal with its apostrophe escaped.
            return JsonConvert.ToString(Convert.ToString(value), '\'', StringEscapeHandling.EscapeHtml);
        }

        private static object EscapeBackSlashes(string convertedValue)
        {
           return convertedValue.Replace("\\", "\\\\");
        }

        private static Type ResolveTargetType(ColumnType columnType)
        {
            Type targetType;
            switch (columnType)
            {
                case ColumnType.String:
                    targetType = typeof(string);
                    break;
                case ColumnType.Number:
                    // Number maps to double, so fractional values are kept.
                    targetType = typeof(double);
                    break;
                case ColumnType.Boolean:
                    targetType = typeof(bool);
                    break;
                case ColumnType.Date:
                // All three date-like column types convert to DateTime.
                case ColumnType.Datetime:
                case ColumnType.Timeofday:
                    targetType = typeof(DateTime);
                    break;
                default:
                    // Any ColumnType outside the listed cases throws, which aborts the whole
                    // ToGoogleDataTableJson call.
                    throw new ArgumentOutOfRangeException();
            }

            return targetType;
        }
    }
}
