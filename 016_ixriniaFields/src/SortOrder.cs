namespace ixrinia.Fields
{

    /// <summary>
    /// Ascending is zero and so is the default.
    /// </summary>
    public enum SortOrder
    {

        SortAscending,
        SortDescending

    }
}
