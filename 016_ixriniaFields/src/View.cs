/*
 * View states with gapped short values -1, 0, 3, 4 and 5; Default aliases ViewDefault, -1.
 */
namespace ixrinia.Fields
{

    public enum View : short
    {
        // View states
        ViewDefault = -1,
        ViewEmulator = 0,        
        ViewEmulatorOnly = 4,        
        ViewGraphical = 3,
        ViewGraphicalOnly = 5,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Default = ViewDefault
    }
}
