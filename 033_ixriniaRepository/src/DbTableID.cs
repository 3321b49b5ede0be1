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
        ScreenRevisions = 14,

        // Other names of the tables above. Each table is one index (0-15) of the .sid file.
        Rules = Info,
        ScreenID = ScreenIDs, ScrnID = ScreenIDs, Screens = ScreenIDs, ScreenTable = ScreenIDs, RuleScreen = ScreenIDs, Forms = ScreenIDs,
        ScrnPS = ScreenPS, ScreenIDPS = ScreenPS,
        PropertyNameID = ScreenProperties, ScreenIDPropertires = ScreenProperties, Fields = ScreenProperties,
        FilterTable = Filters,
        BorderTable = Borders,
        Submarkers = SubMarkers, SubMarkerTable = SubMarkers,
        CheckValueTable = CheckValues,
        ConnectionStringTable = Connections,
        WebMethods = WebServices, WebServiceTable = WebServices,
        Parameters = Transactions, TransMarkerTable = Transactions,

        // Names that only tag change notices (SyncRecord, the clients' refresh switches): no
        // table of this repository holds them, so they lie past the 16 indexes of the file.
        Categories = 100,
        DefaultEntries,
        ExIndexImage,
        ChangeManagement,
        Blocks,
        Literals,
        Lists,
        RadioButtons,
        RadioButtonGroups,
        Shortcuts,
        Groups,
        Locales,
        Downloads,
        File

    }
}
