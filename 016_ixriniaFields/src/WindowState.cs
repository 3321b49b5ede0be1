namespace ixrinia.Fields
{
    /// <summary>
    /// Numbers are explicit and not contiguous.
    /// </summary>
    public enum WindowState
    {
        ShowHidden = 0,
        ShowNormal = 1,
        ShowMaximized = 3,
        ShowNormalNA = 4,
        ShowMinNoActive = 7
    }
}
