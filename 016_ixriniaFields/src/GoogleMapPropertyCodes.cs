namespace ixrinia.Fields
{
    /// <summary>
    /// Property codes of the Google map field, following the common FieldPropertyCodes; the numbers key the
    /// stored property streams, so existing numbers must not change.
    /// </summary>
    public enum GoogleMapPropertyCodes
    {
        Draggable = 1001,
        DesignerLatitude = 1002,
        Latitude = 1003,
        DesignerLongitude = 1004,
        Longitude = 1005,
        Maptype = 1006,
        DesignerMarkerToolTipText = 1007,
        MarkerToolTipText = 1008,
        MaxZoomLevel = 1009,
        MinZoomLevel = 1010,
        OnZoom = 1011,
        ShowMapType = 1012,
        ShowPan = 1013,
        ShowScale = 1014,
        ShowStreetView = 1015,
        ShowZoom = 1016,
        ZoomLevel = 1017,
        DesignerStreet1 = 1018,
        Street1 = 1019,
        DesignerStreet2 = 1020,
        Street2 = 1021,
        DesignerStreet3 = 1022,
        Street3 = 1023,
        DesignerStreet4 = 1024,
        Street4 = 1025,
        DesignerCity = 1026,
        City = 1027,
        DesignerState = 1028,
        State = 1029,
        DesignerZipCode = 1030,
        ZipCode = 1031,
        DesignerCountry = 1032,
        Country = 1033
    }
}
