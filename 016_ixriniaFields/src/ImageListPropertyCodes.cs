namespace ixrinia.Fields
{
    /// <summary>
    /// Property codes of the image list field, following the common FieldPropertyCodes; the numbers key the
    /// stored property streams, so existing numbers must not change.
    /// </summary>
    public enum ImageListPropertyCodes
    {
        IMAGEHEIGHT = 1001,
        IMAGEWIDTH = 1002,
        IMAGES = 1003,
        USEMASKCOLOR = 1004
    }
}
