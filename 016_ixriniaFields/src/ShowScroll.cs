/*
 * Scroll bar visibility as three values: 0 automatic, 1 always, 2 never. Browsable(false) aliases
 * map Auto, Automatic and AsNeeded to 0, SHOW_ALWAYS and Yes to 1, and SHOW_NEVER, None and No to
 * 2, so None means never shown rather than unset.
 */
namespace ixrinia.Fields
{

    public enum ShowScroll
    {

        ShowScrollAuto,
        ShowScrollAlways,
        ShowScrollNever,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Auto = ShowScrollAuto,
        [System.ComponentModel.Browsable(false)] SHOW_ALWAYS = ShowScrollAlways,
        [System.ComponentModel.Browsable(false)] SHOW_NEVER = ShowScrollNever,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] None = ShowScrollNever,
        [System.ComponentModel.Browsable(false)] No = ShowScrollNever,
        [System.ComponentModel.Browsable(false)] Automatic = ShowScrollAuto,
        [System.ComponentModel.Browsable(false)] AsNeeded = ShowScrollAuto,
        [System.ComponentModel.Browsable(false)] Yes = ShowScrollAlways
    }

}
