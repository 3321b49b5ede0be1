/*
 * Copies a grid column's name, length and text (as caption) at construction, so later changes to
 * the column don't show. DataType is fixed at 0 and Precision is null.
 */
using System;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;

namespace ixrinia.ApplicationContext
{
    public class DataGridDataColumn : IDataColumn
    {
        public DataGridDataColumn(IDataGridColumn column)
        {
            Name = column.Name;
            Caption = column.Text;
            Length = column.Length;
            DataType = 0;
            Precision = null;
        }

        public String Name { get; }
        public String Caption { get; }
        public int DataType { get; }
        public int Length { get; }
        public int? Precision { get; }
    }
}
