/*
 * Renders a data grid with no real columns: each grid row becomes one left-aligned table cell, and
 * the row's cells are laid out inside it as text at their host column positions. Header and data
 * rows both go through GenerateColumnlessRowCells, which adds that one cell and then picks a
 * header or data populator from the row's Header flag. Each populator walks the row's cells in
 * column order and threads a running text string through AppendHostColumnText, which returns the
 * non-breaking-space padding needed to reach the next cell's column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.Utilities;
using obderio.Web.Extensions;
using obderio.Web.Helpers;

namespace obderio.ViewModels.Session.Controls
{
    public class DataGridColumnlessViewModel : DataGridViewModel
    {
        public DataGridColumnlessViewModel( HttpBrowserCapabilitiesBase browserCapabilities, Web.Configuration.IHttpSettings httpSettings, DataGridField field )
            : base( browserCapabilities, httpSettings, field )
        {
        }

        /// <summary>
        /// Fills the header row from the grid row at rowIndex, so the header becomes one cell
        /// rather than one cell per column.
        /// </summary>
        protected override void CreateAllColumns( int rowIndex, TableRowViewModel headerRow )
        {
            var gridRow = Field.Rows[rowIndex];
            GenerateColumnlessRowCells( gridRow, headerRow );
        }

        protected override void GenerateDataRow( IDataGridRow dataGridRow, TableRowViewModel gridTableRow )
        {
            GenerateColumnlessRowCells( dataGridRow, gridTableRow );
        }

        private void GenerateColumnlessRowCells( IDataGridRow dataGridRow, TableRowViewModel gridTableRow )
        {
            TableCellViewModel cellViewModel;
            // The cell type follows the row view model's type, but the content chosen below
            // follows the grid row's Header flag; the two are decided independently.
            if( gridTableRow is TableHeaderRowViewModel )
                cellViewModel = new TableHeaderCellViewModel { CssClass = "look-subfileheading host-green" };
            else
                cellViewModel = new TableCellViewModel { CssClass = "look-subfiledata host-green" };
            gridTableRow.Cells.Add( cellViewModel );

            cellViewModel.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
            cellViewModel.Height = System.Web.UI.WebControls.Unit.Pixel( RowHeight );

            if( dataGridRow.Header )
            {
                PopulateColumnlessHeaderRowCell( dataGridRow, cellViewModel );
            }
            else
            {
                PopulateColumnlessDataRowCell( dataGridRow, gridTableRow, cellViewModel );
            }
        }

        private void PopulateColumnlessHeaderRowCell( IDataGridRow dataGridRow, TableCellViewModel gridTableCell )
        {
            gridTableCell.Style[ "background-color" ] = Field.HeadingBackColor.ToHtmlColorString();
            gridTableCell.Style[ "color" ] = Field.HeadingForeColor.ToHtmlColorString();

            // Visible columns are ordered by UnfoldedHostColumn and matched to this row's cells
            // through ColumnPtr; columns with no matching cell, and null cells, drop out.
            IEnumerable<IDataGridCell> iter =
                from column in m_VisibleColumns.OrderBy( column => column.UnfoldedHostColumn )
                join cell in dataGridRow on column equals cell?.ColumnPtr
                where cell != null
                select cell;

            string currentText = string.Empty;

            foreach( var iterator in iter )
            {
                string padding = string.Empty;
                string cellText = string.Empty;
                // Each cell overwrites the CSS class, so the single table cell ends up with the
                // class of the last cell in the order.
                gridTableCell.CssClass = iterator.CssClass;
                currentText = AppendHostColumnText( currentText, iterator, out padding, out cellText );

                if( !string.IsNullOrEmpty( padding ))
                    gridTableCell.Add( new HtmlTagViewModel { HtmlText = new HtmlString( padding ) } );

                if( !string.IsNullOrEmpty( cellText ))
                    gridTableCell.Add( CreateSpanTag( iterator, cellText ));
            }

            // A header row with no text still gets one non-breaking space so the cell is not left
            // empty.
            if( gridTableCell.Children.Count <= 0 )
            {
                gridTableCell.Add( new HtmlTagViewModel { HtmlText = new HtmlString( "\u00A0" ) } );
            }
        }

        private static HtmlTagViewModel CreateSpanTag( IDataGridCell cell, string cellText )
        {
            var foreColor = cell.ForeColor.ToHtmlColorString();
            var backColor = cell.BackColor.ToHtmlColorString();
            return new HtmlTagViewModel
            {
                Tag = System.Web.UI.HtmlTextWriterTag.Span,
                HtmlText = new HtmlString( HttpUtility.HtmlEncode( cellText ) ),
                Attributes =
                {
                    CssStyle =
                    {
                        [ System.Web.UI.HtmlTextWriterStyle.BackgroundColor ] = backColor,
                        [ System.Web.UI.HtmlTextWriterStyle.Color ] = foreColor
                    }
                }
            };
        }

        private void PopulateColumnlessDataRowCell( IDataGridRow dataGridRow, TableRowViewModel gridTableRow, TableCellViewModel gridTableCell )
        {
            // Each cell is cast to DataGridHostCell, so a row holding any other cell type throws
            // here; cells starting past the screen's PsCols, or whose host field aligns past it,
            // are left out.
            var iter = from cell in dataGridRow
                       let hostCell = (DataGridHostCell)cell
                       where hostCell.HostColumn <= Field.Screen.PsCols &&
                       hostCell.HostField.AlignColumn <= Field.Screen.PsCols
                       orderby hostCell.HostColumn
                       select hostCell;

            string currentText = string.Empty;
            int editableCellsLength = 0;
            // The row's default edit box goes to the editor on the option column, or, when the
            // grid has no option column, on the first editable cell in column order.
            var firstCell = Field.OptionColumnObject;
            foreach( var cell in iter )
            {
                gridTableCell.CssClass = cell.CssClass;

                if( cell.Length == 0 )
                    continue;

                string padding;
                string cellText = string.Empty;
                // Text and padding are computed before the editable check, so an editable cell
                // still advances currentText even though its padding and text are then dropped in
                // favour of the edit box.
                currentText = AppendHostColumnText( currentText, cell, out padding,
                                                    out cellText, editableCellsLength );

                if( DataGridCell.IsEditableType( cell ))
                {
                    if( firstCell == null )
                        firstCell = cell.ColumnPtr;

                    if( cell.Visible && !cell.ReadOnly )
                    {
                        var editor = new DataGridEditBoxViewModel( BrowserCapabilities, Field, cell );
                        if( firstCell == cell.ColumnPtr )
                            gridTableRow.DefaultEditBox = editor;
                        gridTableCell.Add( editor );
                        // Each edit box adds its length, at least 2, to the total that
                        // AppendHostColumnText subtracts from later target columns; a 1-character
                        // field counts as 2.
                        editableCellsLength += ( cell.Length < 2 ? 2 : cell.Length );
                        continue;
                    }
                }

                if( !string.IsNullOrEmpty( padding ))
                    gridTableCell.Add( new HtmlTagViewModel { HtmlText = new HtmlString( padding ) } );

                if( !string.IsNullOrEmpty( cellText ))
                    gridTableCell.Add( CreateSpanTag( cell, cellText ) );
            }

            SetTableDataRowColors( gridTableRow, dataGridRow );
        }

        private static string GetCellHtmlEncodedText( IDataGridCell cell )
        {
            // Invisible cells yield empty text, so callers add no span for them; HTML encoding
            // happens later in CreateSpanTag, not here.
            string cellText = "";
            if( cell.Visible)
            {
                cellText = cell.Text.StripDbcsShiftChars();
                // Spaces become U+00A0 so runs of blanks keep their width in HTML, and hyphens
                // become U+2212.
                cellText = cellText.Replace( ' ', '\x0a0' );
                cellText = cellText.Replace( '-', '−' );

                // In order to force right alignment the caption is 'DBCS shifted' and padded with spaces to its
                // length at the point of definition. The captions must be rendered in this way. Sorry.
                if( cell.Alignment == DataGridAlignment.Right )
                    cellText = cell.Text.PadLeft( cell.Length, '\x0a0' ).StripDbcsShiftChars().Replace( ' ', '\x0a0' ).Replace( '-', '−' );
            }
            return cellText;
        }

        /// <summary>
        /// Appends the text of the specified <paramref name="cell"/> at its logical host column position with
        /// respect to the specified <paramref name="currentText"/>. If returned
        /// <paramref name="padding"/> is not null or empty, it must be written before the <paramref name="cellText"/>
        /// is written.
        /// </summary>
        private string AppendHostColumnText( string currentText, IDataGridCell cell,
            out string padding, out string cellText, int editableCellsLength = 0 )
        {
            padding = String.Empty;
            cellText = string.Empty;
            // The target offset is the cell's host column minus the grid's; a cell left of the
            // grid or with empty text leaves currentText unchanged and returns empty padding and
            // text.
            int padding_length =  cell.HostColumn - Field.HostColumn;
            if( padding_length < 0 || cell.Text.Length <= 0 )
                return currentText;

            // Each DBCS character among the first padding_length characters of currentText lowers
            // the target by one, and the loop bound shrinks with it.
            for( int i = 0; i < padding_length; i++ )
                if( currentText != null && (i < currentText.Length ) &&  DBCS.IsDBCSCharacter( Field.Screen.CCSID, currentText[ i ] ) )
                    padding_length--;

            currentText = currentText ?? "";
            // Example: grid at host column 2, cell at column 10, currentText "ABC", no edit boxes:
            // the target is 8, so padding is 5 non-breaking spaces and currentText grows to 8
            // characters before the cell text is appended. If currentText already reaches the
            // target, no padding is produced.
            if( currentText.Length < padding_length - editableCellsLength)
            {
                char paddingChar = '\x0a0';
                padding += (new string( paddingChar, padding_length - currentText.Length - editableCellsLength )).GetDhtmlText();
                currentText = currentText.PadRight( padding_length - editableCellsLength, paddingChar );
            }
            cellText = GetCellHtmlEncodedText( cell );
            currentText += cellText;
            return currentText;
        }
    }
}
