namespace ixrinia.Fields
{
    /// <summary>
    /// Display mode of a list view, numbered implicitly from zero in declaration order.
    /// </summary>
    public enum ListViewView
    {
        ViewIcon,
        ViewSmallIcon,
        ViewList,
        ViewReport,
    }
}
