/*
 * Declares the contract for one cell of a data grid and a lookup of cells by two indexes. A cell
 * links back to its column and row through ColumnPtr and RowPtr and carries its own positions
 * (CellIndex, RowIndex, HostRow, HostColumn). Its look, content and editing flags are read-only
 * apart from BackColor, ForeColor, Text and IsChecked.
 */
using System;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Fields
{
    public interface IDataGridCell : IObjectAccessor
    {
        LookColor BackColor { get; set; }
        int CellIndex { get; }
        IDataGridColumn ColumnPtr { get; }
        string CssClass { get; }
        Boolean? IsChecked { get; set; }
        Int32 Length { get; }
        DataGridAlignment Alignment { get; }
        String[] ComboBoxValues { get; }
        Int32 DecimalPlaces { get; }
        Boolean Enabled { get; }
        Int32 FieldID { get; }
        LookColor ForeColor { get; set; }
        Format Format { get; }
        UInt32 HostAttributes { get; }
        Int32 HostColumn { get; }
        Int32 HostRow { get; }
        Int32 ImageIndex { get; }
        Boolean IsAutoEnter { get; }
        Boolean IsInHeader { get; }
        Boolean IsRightToLeft { get; }
        Boolean ReadOnly { get; }
        Int32 RowIndex { get; }
        IDataGridRow RowPtr { get; }
        Boolean UpperCase { get; }
        String Text { get; set; }
        Boolean TriStateCheckBox { get; }
        DataGridCellType Type { get; }
        Boolean Visible { get; }

        void OnChange();
        /// <summary>
        /// The row declares the same pair of Resolve methods with the same flag, so color
        /// resolution can be asked for at cell or row level.
        /// </summary>
        LookColor ResolveBackColor(Boolean useGridForDefaultValues);
        LookColor ResolveForeColor(Boolean useGridForDefaultValues);
    }
    public interface IDataGridCells
    {
        /// <summary>
        /// The row index comes first and the cell position within that row second.
        /// </summary>
        IDataGridCell this[int row, int cell] { get; }
    }
}
