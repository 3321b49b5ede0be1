namespace ixrinia.Fields
{
    /// <summary>
    /// Selects which part of an item a list view search compares against.
    /// </summary>
    public enum ListViewFind
    {
        Text = 0,
        SubItem = 1,
        Tag = 2,
        // Name ixrinia.ApplicationContext (019) uses: the search in the sub-items.
        [System.ComponentModel.Browsable(false)] Value = SubItem
    }
}
