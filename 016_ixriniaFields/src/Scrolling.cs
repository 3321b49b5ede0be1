namespace ixrinia.Fields
{

    /// <summary>
    /// Short backed, with Segmented as zero and the default.
    /// </summary>
    public enum Scrolling : short
    {
        Segmented,
        Smooth
    }

}
