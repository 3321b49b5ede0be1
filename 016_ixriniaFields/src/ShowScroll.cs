namespace ixrinia.Fields
{

    /// <summary>
    /// Auto is zero and so is the default.
    /// </summary>
    public enum ShowScroll
    {

        ShowScrollAuto,
        ShowScrollAlways,
        ShowScrollNever

    }

}
