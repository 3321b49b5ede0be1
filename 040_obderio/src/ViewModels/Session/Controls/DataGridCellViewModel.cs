/*
 * Presents one data grid cell as a table cell model. The constructor copies the cell's column
 * index, CSS class, editability marker, colours and alignment into attributes and styles once.
 * Text is computed again on every read from the wrapped cell. Numeric cells pass their text
 * through unchanged and unencoded, because RawText is true for them, while other cells are
 * reshaped for display. Colour styles come from the cell's own explicit value first, and from a
 * resolved colour only when the row sets none.
 */
namespace obderio.ViewModels.Session.Controls
{
	using System.Web.UI.WebControls;

	using obderio.Web.Extensions;
	using ixrinia.ApplicationContext;
	using ixrinia.Fields;
	using ixrinia.Utilities;

	public class DataGridCellViewModel : TableDataCellViewModel
    {
        public override bool RawText
        {
            get
            {
                // Numeric cells are emitted as raw HTML by HtmlText, and every other cell type is
                // HTML-encoded. Only the getter is overridden, so the cell type alone decides
                // this.
                return this.Cell.Type == DataGridCellType.Numeric;
            }
        }

        public const string EntryCapableCssClass = "entry-capable";

        private IDataGridCell Cell { get; set; }

        public DataGridCellViewModel(IDataGridCell cell)
        {
            Cell = cell;
            ColumnIndex = cell.ColumnPtr.Index;
            CssClass = cell.CssClass;

	        // The class is appended after CssClass is assigned, because assigning CssClass
	        // replaces the whole class attribute.
	        if (DataGridCell.IsEditableType(cell) && !cell.ReadOnly)
	        {
				this.Attributes.AppendCssClass(EntryCapableCssClass);
			}

			// Apply optional HTML style sheets
            ApplyHtmlForeColor();
            ApplyHtmlBackColor();

            // Apply optional HTML alignment.
            switch (cell.Alignment)
            {
                // Unknown alignment values fall back to Left in the default branch, so the
                // HorizontalAlign setter never receives a value it would reject.
                case DataGridAlignment.Left:
                    HorizontalAlign = HorizontalAlign.Left;
                    break;
                case DataGridAlignment.Center:
                    HorizontalAlign = HorizontalAlign.Center;
                    break;
                case DataGridAlignment.Right:
                    HorizontalAlign = HorizontalAlign.Right;
                    break;
                default:
                    HorizontalAlign = HorizontalAlign.Left;
                    break;
            }
        }

        public override string Text
        {
            get
            {
                string cellText = null;
                // A hidden cell and a cell with empty text both fall through to the non-breaking
                // space below.
                if (!string.IsNullOrEmpty(Cell.Text) && this.Cell.Visible)
                {
                    if (this.RawText)
                    {
                        // Numeric text is returned untouched, with no character replacement or
                        // padding.
                        cellText = Cell.Text;
                    }
                    else
                    {
                        // Remove DBCS shift characters
                        string s = Cell.Text.StripDbcsShiftChars();

                        // Replace regular spaces with NBSP
                        s = s.Replace(' ', '\u00A0');

                        // Apply minus replacement
                        s = s.Replace('-', '−');

                        // Pad the text to line up on the decimal point
                        s = AlignTextToDecimalPoint(Cell, s);
                        // For other cells, DBCS shift characters are removed first. Ordinary
                        // spaces then become U+00A0 so HTML does not collapse them, and hyphens
                        // become the minus sign U+2212 before decimal padding, so "-1 200" becomes
                        // "−1 200" with a non-breaking space.
                        cellText = s;
                    }
                }

                // if no text is provided, we need to register NBSP to neutralize &nbsp as for columns with blank titles
                if (string.IsNullOrEmpty(cellText))
                {
                    // A single non-breaking space keeps the rendered cell from being empty.
                    cellText = "\u00A0";
                }

                return cellText;
            }
        }

        private void ApplyHtmlForeColor()
        {
            // An explicitly set cell ForeColor wins. If only the row sets one, nothing is written
            // here. Otherwise the resolved colour is used when it is not null.
            if (Cell.HasPropertyValue("ForeColor"))
            {
                Style["color"] = Cell.ForeColor.ToHtmlColorString();
            }
            else if (!Cell.RowPtr.HasPropertyValue("ForeColor"))
            {
                LookColor cellForeColor = Cell.ResolveForeColor(false);
                if (cellForeColor != null)
                {
                    Style["color"] = cellForeColor.ToHtmlColorString();
                }
            }
        }

        private void ApplyHtmlBackColor()
        {
            // Same precedence as the foreground colour, applied to background-color.
            if (Cell.HasPropertyValue("BackColor"))
            {
                Style["background-color"] = Cell.BackColor.ToHtmlColorString();
            }
            else if (!Cell.RowPtr.HasPropertyValue("BackColor"))
            {
                LookColor cellBackColor = Cell.ResolveBackColor(false);
                if (cellBackColor != null)
                {
                    Style["background-color"] = cellBackColor.ToHtmlColorString();
                }
            }
        }

        /// <summary>
        /// Pads right-aligned text on the right with non-breaking spaces. The length it subtracts
        /// runs from the point to the end and includes the point: "12.5" has the point at index 2,
        /// so 4 - 2 = 2, and with DecimalPlaces 3 one space is added. Text with no point,
        /// DecimalPlaces 0 or another alignment is returned unchanged.
        /// </summary>
        private static string AlignTextToDecimalPoint(IDataGridCell cell, string cellText)
        {
            var decimalPointPosition = cellText.IndexOf('.');
            if (decimalPointPosition != -1)
            {
                var numberOfDigitsAfterDecimalPoint = cellText.Length - decimalPointPosition;
                if (cell.DecimalPlaces != 0 && numberOfDigitsAfterDecimalPoint < cell.DecimalPlaces)
                {
                    var paddingCharCount = cell.DecimalPlaces - numberOfDigitsAfterDecimalPoint;
                    if (cell.Alignment == DataGridAlignment.Right)
                    {
                        cellText = cellText.PadRight(cellText.Length + paddingCharCount, '\u00A0');
                    }
                }
            }
            return cellText;
        }
    }
}
