namespace ixrinia.Fields
{
    /// <summary>
    /// Normal is zero; the rest are drawn text effects.
    /// </summary>
    public enum TextStyle : short
    {
        TextNormal,
        TextEngrave,
        TextEmboss,
        TextShadow,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Normal = TextNormal,
        [System.ComponentModel.Browsable(false)] BoldTextShadow = TextEngrave,
        [System.ComponentModel.Browsable(false)] BoldTextHilite = TextEmboss,
        [System.ComponentModel.Browsable(false)] BoldTextDropShadow = TextShadow,

        // Names ixrinia.ApplicationContext (019) uses. BlackKanji is a new value.
        [System.ComponentModel.Browsable(false)] None = TextNormal,
        [System.ComponentModel.Browsable(false)] Flat = TextNormal,
        [System.ComponentModel.Browsable(false)] Raised = TextEmboss,
        BlackKanji = 4
    }


}
