/*
 * Tab strip position as short values 0 to 3: top, bottom, left, right. Only the left and right
 * values carry the SupportedSkin attribute for the WPF skin; the Top, Bottom, Left and Right
 * aliases reuse the same numbers.
 */
namespace ixrinia.Fields
{

    using ixrinia.Objects;

    public enum TabAlignment : short
    {

        TabAlignTop,
        TabAlignBottom,

        [SupportedSkin(Skins.WPF)]
        TabAlignLeft,

        [SupportedSkin(Skins.WPF)]
        TabAlignRight,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Bottom = TabAlignBottom,
        [System.ComponentModel.Browsable(false)] Left = TabAlignLeft,
        [System.ComponentModel.Browsable(false)] Right = TabAlignRight,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Top = TabAlignTop
    }
}
