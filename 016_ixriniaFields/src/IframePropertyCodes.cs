namespace ixrinia.Fields
{
    /// <summary>
    /// Property codes of the inline frame field, following the common FieldPropertyCodes; the numbers key the
    /// stored property streams, so existing numbers must not change.
    /// </summary>
    public enum IframePropertyCodes
    {
        URL = 1001
    }
}
