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
    }
}
