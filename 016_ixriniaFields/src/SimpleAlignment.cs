namespace ixrinia.Fields
{
    /// <summary>
    /// Values 4 and 6 are explicit numbers; they are not a run from zero.
    /// </summary>
    public enum SimpleAlignment : short
    {
        AlignLeft = 4,
        AlignRight = 6,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Right = AlignRight,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Left = AlignLeft,
        [System.ComponentModel.Browsable(false)] Low = AlignLeft,
        [System.ComponentModel.Browsable(false)] High = AlignRight
    }
}
