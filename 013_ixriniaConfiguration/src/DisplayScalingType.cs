namespace ixrinia.Configuration
{
    /// <summary>
    /// How the display is sized to its window; stored as a number in [Display Scaling] Type.
    /// Several names stand for one mode because callers name them differently.
    /// </summary>
    public enum DisplayScalingType
    {
        /// <summary>Shown at its design size.</summary>
        None = 0,

        /// <summary>Scaled to fill the window, keeping the aspect ratio when that is asked for.</summary>
        Stretch = 1,
        Auto = Stretch,
        Proportional = Stretch,
        StretchProportionally = Stretch,

        /// <summary>Scaled so the rows and columns fit the window.</summary>
        Window = 2,
        Resize = Window,

        /// <summary>Scaled by the fixed percentage of the settings.</summary>
        Fixed = 3,
        FixedPercentage = Fixed
    }
}
