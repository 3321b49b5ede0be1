namespace ixrinia.Fields
{
    using ixrinia.Objects;


    /// <summary>
    /// Obsolete members stay so stored values still map, and each has a replacement noted beside
    /// it.
    /// </summary>
    public enum ListViewBorderStyle
    {
        None,
        Simple,
        [NewlookObsolete(true)]
        Edge3D, //<- obsolete. use "None".

        [NewlookObsolete(true)]
        FixedSingleEdge3D, //<- obsolete. use "Simple".

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Single = Simple
    }
}
