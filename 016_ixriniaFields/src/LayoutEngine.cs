namespace ixrinia.Fields
{
    using ixrinia.Objects;

    /// <summary>
    /// Values are stored numerically, so existing numbers must stay fixed when members are added.
    /// </summary>
    public enum LayoutEngine
    {
        LayoutClassic = 0, //Deprecating -> But keep and suppport backward compatibility

        //*********************************************************************************
        //When used as a token for command line, we MUST be able to pass "classic" as the token
        //*********************************************************************************
        LayoutClassicEnhanced = 1,

        /// <summary>
        /// Canvas layout is gated behind the named feature attribute.
        /// </summary>
        [FeatureAttribute("CanvasLayout")]
        LayoutCanvas = 2,

        //*********************************************************************************
        //When used as a token for command line, we MUST be able to pass "classicabsolute" as the token
        //*********************************************************************************
        LayoutClassicAbsolute = 3,

        // Names ixrinia.ApplicationContext (019) uses. None (not set) and Columnar are new values.
        None = -1,
        [System.ComponentModel.Browsable(false)] Classic = LayoutClassic,
        [System.ComponentModel.Browsable(false)] Canvas = LayoutCanvas,
        Columnar = 4
    }
}
