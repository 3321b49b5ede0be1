/*
 * Defines a list view field whose column headers and items sit in two get-only collections. It
 * covers display mode (View, Arrange), selection, sorting, label editing, icon strings, dropped
 * files and event handler strings. The last click is kept twice: as get-only indexes
 * (LastColumnClicked, LastItemClicked) and as settable objects (LastClickedColumn,
 * LastClickedItem).
 */
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Utilities;
using System;

namespace ixrinia.Fields
{
    public interface IListViewField: IField, IFontFacet,
        IObjectAccessor, IObjectMetaInfoAccessor
    {
        Boolean AllowColumnReorder { get; set; }
        Boolean AllowDrop { get; set; }
        Arrange Arrange { get; set; }
        LookColor BackColor { get; set; }
        ListViewBorderStyle BorderStyle { get; set; }
        Boolean CheckBoxes { get; set; }
        IListViewColumnHeaderCollection ColumnHeaders { get; }
        Collection DroppedFiles { get; set; }
        IListViewItem FirstVisibleItem { get; set; }
        LookColor ForeColor { get; set; }
        Boolean FullRowSelect { get; set; }
        Boolean GridLines { get; set; }
        Boolean HideColumnHeaders { get; set; }
        Boolean HideSelection { get; set; }
        Boolean HotTracking { get; set; }
        String Icons { get; set; }
        Int32 LastColumnClicked { get; }
        IListViewColumnHeader LastClickedColumn { get; set; }
        Int32 LastItemClicked { get; }
        IListViewItem LastClickedItem { get; set; }
        IListViewItemCollection ListItems { get; }
        Boolean LabelEdit { get; set; }
        Boolean LabelWrap { get; set; }
        Boolean MultiSelect { get; set; }
        String OnAfterLabelEdit { get; set; }
        String OnBeforeLabelEdit { get; set; }
        String OnClick { get; set; }
        String OnColumnClick { get; set; }
        String OnDrop { get; set; }
        String OnGotFocus { get; set; }
        String OnLostFocus { get; set; }
        String OnItemCheck { get; set; }
        String OnItemClick { get; set; }
        String OnItemDblClick { get; set; }
        String SmallIcons { get; set; }
        Boolean Sorted { get; set; }
        Int32 SortKey { get; set; }
        SortOrder SortOrder { get; set; }
        String StateIcons { get; set; }
        ListViewView View { get; set; }

        void Click();
        /// <summary>
        /// EnsureVisible returns nothing here, whereas the data grid's EnsureVisible returns a
        /// Boolean; both take the row index before the column index.
        /// </summary>
        void EnsureVisible(Int32 rowIndex, Int32 columnIndex);
        /// <summary>
        /// By default the match type is ListViewFind.Text, startAt is null and matchPartial is
        /// false, so FindItem(text) alone asks for an exact text match. startAt is typed Object.
        /// </summary>
        Int32 FindItem(String match, ListViewFind matchType = ListViewFind.Text, Object startAt = null, Boolean matchPartial = false);
        Int32 GetFirstVisible();
        Boolean Refresh();
    }
}
