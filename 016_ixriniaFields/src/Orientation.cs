namespace ixrinia.Fields
{

    /// <summary>
    /// Implicit values, zero for horizontal and one for vertical.
    /// </summary>
    public enum Orientation
    {

        OrientHorizontal,
        OrientVertical,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Horizontal = OrientHorizontal,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Vertical = OrientVertical
    }
}
