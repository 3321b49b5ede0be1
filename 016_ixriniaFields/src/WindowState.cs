/*
 * Window show states with gapped values 0, 1, 3, 4 and 7. Browsable(false) aliases map Hidden,
 * Normal, Restored, Maximized and Minimized onto them; ShowNormalNA, 4, has no alias.
 */
namespace ixrinia.Fields
{
    public enum WindowState
    {
        ShowHidden = 0,
        ShowNormal = 1,
        ShowMaximized = 3,
        ShowNormalNA = 4,
        ShowMinNoActive = 7,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Hidden = ShowHidden,
        [System.ComponentModel.Browsable(false)] Normal = ShowNormal,
        [System.ComponentModel.Browsable(false)] Restored = ShowNormal,
        [System.ComponentModel.Browsable(false)] Maximized = ShowMaximized,
        [System.ComponentModel.Browsable(false)] Minimized = ShowMinNoActive
    }
}
