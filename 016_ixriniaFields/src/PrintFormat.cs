namespace ixrinia.Fields
{

    /// <summary>
    /// Starts at one, so zero is not a valid format.
    /// </summary>
    public enum PrintFormat
    {

        PrintImage = 1,

        PrintText = 2,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Text = PrintText,
        // The runtime client's (037) name for printing what is shown: the screen image.
        [System.ComponentModel.Browsable(false)] Auto = PrintImage,
        // The SmartFrame's (015) name for the same: print the screen image.
        [System.ComponentModel.Browsable(false)] PrintScreen = PrintImage,
    }

}
