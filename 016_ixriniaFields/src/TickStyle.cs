namespace ixrinia.Fields
{
    /// <summary>
    /// The default, zero, puts ticks at the bottom or right.
    /// </summary>
    public enum TickStyle : short
    {
        TickBottomRight,

        TickTopLeft,

        TickBoth,

        TickNone,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] TopLeft = TickTopLeft,
        [System.ComponentModel.Browsable(false)] Both = TickBoth,
        [System.ComponentModel.Browsable(false)] None = TickNone,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] BottomRight = TickBottomRight
    }
}
