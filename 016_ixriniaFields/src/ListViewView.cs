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

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] LargeIcon = ViewIcon,
        [System.ComponentModel.Browsable(false)] Details = ViewReport,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Report = ViewReport
    }
}
