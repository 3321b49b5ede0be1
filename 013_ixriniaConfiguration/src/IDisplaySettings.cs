using System.ComponentModel;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    /// <summary>
    /// Display options: skin, scaling, menu and background pictures and the appearance schemes.
    /// </summary>
    public interface IDisplaySettings : INotifyPropertyChanged
    {
        string Skin { get; set; }
        LookColor MaterialPrimaryColor { get; set; }
        LookColor MaterialSecondaryColor { get; set; }

        bool Maintain24x80FontAspectRatio { get; set; }
        bool Maintain27x132FontAspectRatio { get; set; }
        LayoutCompatibilityMode LayoutCompatibility { get; set; }
        short AspectOptions { get; set; }
        bool HideDataGridThumb { get; }

        DisplayScalingType ScalingType { get; set; }
        bool IsScalingFixed { get; }
        int ScalingPercentage { get; set; }
        bool UseV9ServerSideScaling { get; set; }

        bool MenuUseMaskColor { get; set; }
        bool MenuUseOptionNumbers { get; set; }
        LookColor MenuMaskColor { get; set; }
        string MenuNormal { get; set; }
        string MenuHover { get; set; }
        string MenuDown { get; set; }
        string MenuDisabled { get; set; }

        string BgPicture { get; set; }
        PictureAlignment BgAlignment { get; set; }
        PictureColor BgColor { get; set; }
        PictureQuality BgQuality { get; set; }
        PictureSize BgSize { get; set; }
        PictureTile BgTile { get; set; }
        int BgOpacity { get; set; }
        bool BgUseMaskColor { get; set; }
        LookColor BgMaskColor { get; set; }

        /// <summary>
        /// Scheme names come in current and last pairs. Dsp names go with graphical schemes and Scr
        /// names with emulator schemes.
        /// </summary>
        string CurrentDspSchemeName { get; set; }
        string LastDspSchemeName { get; set; }
        string ClassicSchemeName { get; set; }
        string MaterialSchemeName { get; set; }
        string CurrentScrSchemeName { get; set; }
        string LastScrSchemeName { get; set; }

        /// <summary>
        /// The scheme named by CurrentDspSchemeName, or the solution's own scheme.
        /// </summary>
        GraphicalAppearanceScheme CurrentDisplayScheme { get; }

        EmulatorAppearanceScheme CurrentEmulatorScheme { get; }

        /// <summary>
        /// The two New methods create a scheme under the given name, one for the graphical kind and
        /// one for the emulator kind.
        /// </summary>
        GraphicalAppearanceScheme NewGraphicalAppearanceScheme(string name);

        EmulatorAppearanceScheme NewEmulatorAppearanceScheme(string name);

        bool DeleteEmulatorAppearanceScheme(EmulatorAppearanceScheme scrScheme);
    }
}
