namespace ixrinia.Fields
{

    /// <summary>
    /// Short backed, with Segmented as zero and the default.
    /// </summary>
    public enum Scrolling : short
    {
        Segmented,
        Smooth,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Percent = Smooth,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] None = Segmented
    }

}
