namespace ixrinia.Fields
{
    /// <summary>
    /// Property codes of the list view field, following the common FieldPropertyCodes; the numbers key the
    /// stored property streams, so existing numbers must not change.
    /// </summary>
    public enum ListViewPropertyCodes
    {
        ALLOWCOLUMNREORDER = 1001,
        ARRANGE = 1002,
        BORDERSTYLE = 1003,
        CHECKBOXES = 1004,
        COLUMNHEADERS = 1005,
        FULLROWSELECT = 1006,
        GRIDLINES = 1007,
        HIDECOLUMNHEADERS = 1008,
        HIDESELECTION = 1009,
        HOTTRACKING = 1010,
        ICONS = 1011,
        LABELEDIT = 1012,
        LABELWRAP = 1013,
        LASTCOLUMNCLICKED = 1014,
        LASTCLICKEDCOLUMN = 1015,
        LASTITEMCLICKED = 1016,
        LASTCLICKEDITEM = 1017,
        LISTITEMS = 1018,
        MULTISELECT = 1019,
        ONAFTERLABELEDIT = 1020,
        ONBEFORELABELEDIT = 1021,
        ONCOLUMNCLICK = 1022,
        ONITEMCHECK = 1023,
        ONITEMCLICK = 1024,
        ONITEMDBLCLICK = 1025,
        SMALLICONS = 1026,
        SORTED = 1027,
        SORTKEY = 1028,
        SORTORDER = 1029,
        STATEICONS = 1030,
        VIEW = 1031,
        XMLDATA = 1032
    }
}
