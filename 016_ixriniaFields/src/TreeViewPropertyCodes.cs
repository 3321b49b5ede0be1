namespace ixrinia.Fields
{
    /// <summary>
    /// Property codes of the tree view field, following the common FieldPropertyCodes; the numbers key the
    /// stored property streams, so existing numbers must not change.
    /// </summary>
    public enum TreeViewPropertyCodes
    {
        BORDERSTYLE = 1001,
        CHECKBOXES = 1002,
        HIDESELECTION = 1003,
        HOTTRACKING = 1004,
        ICONS = 1005,
        LABELEDIT = 1006,
        LASTITEMCLICKED = 1007,
        LASTCLICKEDNODE = 1008,
        LINESTYLE = 1009,
        NODES = 1010,
        ONAFTERLABELEDIT = 1011,
        ONBEFORELABELEDIT = 1012,
        ONCOLLAPSE = 1013,
        ONEXPAND = 1014,
        ONNODECHECK = 1015,
        ONNODECLICK = 1016,
        ONNODEDOUBLECLICK = 1017,
        STATEICONS = 1018,
        STYLE = 1019,
        XMLDATA = 1020
    }
}
