namespace obderio.ViewModels.Session.Controls
{
    using System.Collections.Generic;
    using System.Web.UI;

    /// <summary>
    /// A row of a grid table; its cells are written by the grid partial.
    /// </summary>
    public class TableRowViewModel : HtmlTagViewModel
    {
        public TableRowViewModel()
        {
            Tag = HtmlTextWriterTag.Tr;
        }

        public List<TableCellViewModel> Cells { get; } = new List<TableCellViewModel>();

        /// <summary>
        /// Gets or sets the edit box that gets the row's input by default (the option column's).
        /// </summary>
        public DataGridEditBoxViewModel DefaultEditBox { get; set; }
    }

    /// <summary>
    /// A heading row of a grid table.
    /// </summary>
    public class TableHeaderRowViewModel : TableRowViewModel
    {
        public TableHeaderRowViewModel()
        {
            AppendClass(this, "look-gridheading");
        }

        internal static void AppendClass(HtmlTagViewModel tag, string cssClass)
        {
            tag.CssClass = string.IsNullOrEmpty(tag.CssClass) ? cssClass : tag.CssClass + " " + cssClass;
        }
    }

    /// <summary>
    /// A cell of a grid table.
    /// </summary>
    public class TableCellViewModel : HtmlTagViewModel
    {
        public TableCellViewModel()
        {
            Tag = HtmlTextWriterTag.Td;
        }
    }

    /// <summary>
    /// A heading cell of a grid table.
    /// </summary>
    public class TableHeaderCellViewModel : TableCellViewModel
    {
        public TableHeaderCellViewModel()
        {
            Tag = HtmlTextWriterTag.Th;
        }
    }

    /// <summary>
    /// A data cell of a grid table, in the column of the grid it shows.
    /// </summary>
    public class TableDataCellViewModel : TableCellViewModel
    {
        public int ColumnIndex
        {
            get => int.TryParse(Attributes["data-column"], out var index) ? index : -1;
            set => Attributes["data-column"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
