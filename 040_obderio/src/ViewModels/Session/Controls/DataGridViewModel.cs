/*
 * Builds the HTML table model of a grid field. The constructor positions and styles the table from
 * the field, then walks the field's rows in order: each visible header row becomes a heading row,
 * but only when column headers are shown, and each visible data row becomes a data row. Both kinds
 * of row are filled by the virtual CreateAllColumns and GenerateDataRow. These read the
 * visible-column list, which the constructor builds before the loop, so overrides called from this
 * constructor already see it set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using ixrinia.Fields;
using ixrinia.Utilities;
using obderio.Web.Configuration;
using obderio.Web.Extensions;

namespace obderio.ViewModels.Session.Controls
{
    /// <summary>
    /// A grid (subfile) as an HTML table: a heading row per header row of the grid and a row per
    /// data row, one cell per visible column; editable cells hold an edit box.
    /// </summary>
    public class DataGridViewModel : FieldViewModelBase<IDataGridField>
    {
        /// <summary>
        /// Visible columns in the grid's own order. Heading and data rows each add exactly one cell
        /// per entry, so every row of the table has the same number of cells.
        /// </summary>
        protected readonly List<IDataGridColumn> m_VisibleColumns;

        /// <summary>
        /// A grid that hides its columns gets DataGridColumnlessViewModel, which takes the concrete
        /// ixrinia.ApplicationContext.DataGridField. The field must then be of that class, or the
        /// cast throws InvalidCastException.
        /// </summary>
        public static DataGridViewModel FromContext(HttpContextBase httpContext, IDataGridField field)
        {
            var settings = httpContext.Session.HttpSettings();
            return field.ShowColumns
                ? new DataGridViewModel(httpContext.Request.Browser, settings, field)
                : new DataGridColumnlessViewModel(httpContext.Request.Browser, settings, (ixrinia.ApplicationContext.DataGridField)field);
        }

        public DataGridViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IDataGridField field)
            : base(browserCapabilities, httpSettings, field)
        {
            m_VisibleColumns = Field.Columns.Cast<IDataGridColumn>().Where(column => column.Visible).ToList();
            // Takes the height of the first row with a positive height; FirstOrDefault gives 0
            // when there is none. For row heights 0, 18 and 20 this gives 18.
            RowHeight = Field.Rows.Cast<IDataGridRow>().Select(row => row.Height).FirstOrDefault(height => height > 0);
            if (RowHeight <= 0)
            {
                // No row sets a height, so 16 pixels is used.
                RowHeight = 16;
            }

            Attributes.AppendCssClass(Field.CssDisplayCategoryName);
            Attributes.CssStyle["left"] = Field.Left + "px";
            Attributes.CssStyle["top"] = Field.Top + "px";
            Attributes.CssStyle["width"] = Field.Width + "px";
            Attributes.CssStyle["height"] = Field.Height + "px";
            Attributes.CssStyle.ApplyFont(Field);
            Attributes.SetToolTip(GetPropertyStringOrDefault("ToolTipText"));
            // A disabled grid gets no click handlers.
            if (Enabled)
            {
                SetClickEvents(Attributes);
            }

            // rowIndex counts every row in Field.Rows, hidden and header rows included, so
            // data-row holds the row's index in the field and not its position in the table. For
            // example, if row 0 is a header and headers are off, the first table row is tagged
            // "1".
            for (var rowIndex = 0; rowIndex < Field.Rows.Count; rowIndex++)
            {
                var row = Field.Rows[rowIndex];
                // Null or hidden rows add no table row at all.
                if (row == null || !row.Visible)
                {
                    continue;
                }

                TableRowViewModel tableRow;
                if (row.Header)
                {
                    if (!Field.ShowColumnHeaders)
                    {
                        continue;
                    }

                    tableRow = new TableHeaderRowViewModel();
                    CreateAllColumns(rowIndex, tableRow);
                }
                else
                {
                    tableRow = new TableRowViewModel();
                    tableRow.Attributes.AppendDataAttribute("row", rowIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    GenerateDataRow(row, tableRow);
                }

                Rows.Add(tableRow);
            }
        }

        public string Caption => Field.ShowCaption ? Field.CaptionText : null;

        public int RowHeight { get; }

        public List<TableRowViewModel> Rows { get; } = new List<TableRowViewModel>();

        /// <summary>
        /// One heading cell per visible column.
        /// </summary>
        protected virtual void CreateAllColumns(int rowIndex, TableRowViewModel headerRow)
        {
            foreach (var column in m_VisibleColumns)
            {
                var cell = new TableHeaderCellViewModel { Text = column.Text };
                cell.Style["background-color"] = Field.HeadingBackColor.ToHtmlColorString();
                cell.Style["color"] = Field.HeadingForeColor.ToHtmlColorString();
                headerRow.Cells.Add(cell);
            }
        }

        /// <summary>
        /// One cell per visible column: the cell's text, or an edit box when it takes input.
        /// </summary>
        protected virtual void GenerateDataRow(IDataGridRow dataGridRow, TableRowViewModel gridTableRow)
        {
            foreach (var column in m_VisibleColumns)
            {
                var cell = dataGridRow[column];
                if (cell == null)
                {
                    // A column with no cell still gets a cell, so the columns stay aligned. The
                    // non-breaking space keeps the empty cell from collapsing.
                    gridTableRow.Cells.Add(new TableDataCellViewModel { ColumnIndex = column.Index, HtmlText = new HtmlString("\u00A0") });
                    continue;
                }

                var cellViewModel = new DataGridCellViewModel(cell);
                // An edit box needs all four conditions: the cell is visible, it is not read-only,
                // the grid is enabled, and the cell's type takes input.
                if (cell.Visible && !cell.ReadOnly && Enabled && ixrinia.ApplicationContext.DataGridCell.IsEditableType(cell))
                {
                    var editor = new DataGridEditBoxViewModel(BrowserCapabilities, Field, cell);
                    cellViewModel.Add(editor);
                    // The row's first edit box becomes its default, unless the option column has
                    // one, which then replaces it. With edit boxes in columns 1 and 3 and column 3
                    // as the option column, the default is column 3's box.
                    if (column == Field.OptionColumnObject || gridTableRow.DefaultEditBox == null)
                    {
                        gridTableRow.DefaultEditBox = editor;
                    }
                }

                gridTableRow.Cells.Add(cellViewModel);
            }

            // Row colours are applied once every cell has been added.
            SetTableDataRowColors(gridTableRow, dataGridRow);
        }

        /// <summary>
        /// A row's own colours, where it sets them.
        /// </summary>
        protected void SetTableDataRowColors(TableRowViewModel gridTableRow, IDataGridRow dataGridRow)
        {
            // Colours are written only where the row sets them itself, so otherwise the table's
            // CSS decides.
            if (dataGridRow.HasPropertyValue("ForeColor"))
            {
                gridTableRow.Style["color"] = dataGridRow.ForeColor.ToHtmlColorString();
            }

            if (dataGridRow.HasPropertyValue("BackColor"))
            {
                gridTableRow.Style["background-color"] = dataGridRow.BackColor.ToHtmlColorString();
            }

            if (dataGridRow.IsAlternate)
            {
                gridTableRow.Attributes.AppendCssClass("alternate");
            }
        }
    }
}
