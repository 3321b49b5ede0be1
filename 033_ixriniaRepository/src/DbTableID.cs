namespace ixrinia.Repository
{
    /// <summary>
    /// Values start at 1 and are stored, so never renumber existing entries.
    /// </summary>
    public enum DbTableID : int
    {
        Info          = 1,
        ScreenIDs     = 2,
        ScreenPS      = 3,
        ScreenProperties = 4,
        Macros        = 5,
        Actions       = 6,
        Filters       = 7,
        Borders       = 8,
        SubMarkers    = 9,
        CheckValues   = 10,
        Connections   = 11,
        WebServices   = 12,
        Transactions   = 13,
        ScreenRevisions = 14

    }
}
