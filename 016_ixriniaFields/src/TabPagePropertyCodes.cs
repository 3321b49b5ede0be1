namespace ixrinia.Fields
{
    /// <summary>
    /// Property codes of the tab page field, following the common FieldPropertyCodes; the numbers key the
    /// stored property streams, so existing numbers must not change.
    /// </summary>
    public enum TabPagePropertyCodes
    {
        HOVERIMGINDEX = 1001,
        IMGINDEX = 1002,
        INDEX = 1003,
        SELECTIMGINDEX = 1004
    }
}
