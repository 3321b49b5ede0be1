namespace ixrinia.Fields
{
    /// <summary>
    /// Property codes of the HTML field, following the common FieldPropertyCodes; the numbers key the
    /// stored property streams, so existing numbers must not change.
    /// </summary>
    public enum HtmlPropertyCodes
    {
        Html = 1001,
        ShowVertScrollBar = 1002,
        ShowHorzScrollBar = 1003
    }
}
