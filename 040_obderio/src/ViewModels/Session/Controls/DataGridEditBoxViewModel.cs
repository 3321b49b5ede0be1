namespace obderio.ViewModels.Session.Controls
{
    using System.Globalization;
    using System.Web;
    using System.Web.UI;

    using obderio.Web.Extensions;

    using ixrinia.Fields;

    /// <summary>
    /// The input of an editable grid cell. It is posted as "Cells.row_column" below the grid's
    /// name, which FieldModelBinder writes back into the cell.
    /// </summary>
    public class DataGridEditBoxViewModel : ViewModelBase
    {
        public DataGridEditBoxViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IDataGridField field, IDataGridCell cell)
            : base(browserCapabilities)
        {
            Tag = HtmlTextWriterTag.Input;
            Attributes["type"] = "text";
            Attributes["name"] = CellName(cell);
            Attributes["value"] = ixrinia.Utilities.StringHelper.StripDbcsShiftChars(cell.Text);
            Attributes.AppendCssClass("look-grideditbox");
            Attributes.AppendCssClass(cell.CssClass);
            Attributes.AppendDataAttribute("row", cell.RowIndex.ToString(CultureInfo.InvariantCulture));
            Attributes.AppendDataAttribute("column", cell.ColumnPtr.Index.ToString(CultureInfo.InvariantCulture));
            Attributes.SetMaxLength(cell.Length);
            Attributes.CssStyle["width"] = (cell.Length < 2 ? 2 : cell.Length).ToString(CultureInfo.InvariantCulture) + "ch";
            if (cell.UpperCase)
            {
                Attributes.IsUpperCase();
            }

            Attributes.SetFormat(cell.Format);
            if (!field.Enabled || !cell.Enabled)
            {
                Attributes.Disabled();
            }
        }

        /// <summary>
        /// The name of a cell's input below its grid: "Cells.3_2" for row 3, column 2.
        /// </summary>
        public static string CellName(IDataGridCell cell)
        {
            return string.Format(CultureInfo.InvariantCulture, "Cells.{0}_{1}", cell.RowIndex, cell.ColumnPtr.Index);
        }
    }
}
