namespace ixrinia.Fields
{

    /// <summary>
    /// Ascending is zero and so is the default.
    /// </summary>
    public enum SortOrder
    {

        SortAscending,
        SortDescending,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Ascending = SortAscending,

        // Names ixrinia.ApplicationContext (019) uses. None (unsorted) is a new value.
        None = 2
    }
}
