/*
 * Tab control property codes numbered 1001 to 1013 without gaps. SmartNavPropertyCodes uses the
 * same numbers for other properties, such as 1001 being IMAGELIST here and NAVGROUP there.
 * SCROLLOPPOSITE, SHOWTOOLTIPS and OBJECT have no readable alias.
 */
namespace ixrinia.Fields
{
    public enum TabControlPropertyCodes
    {

        IMAGELIST = 1001,

        TABSTYLE = 1002,

        ALIGNMENT = 1003,

        HOTTRACK = 1004,

        MULTILINE = 1005,

        SCROLLOPPOSITE = 1006,

        SHOWTOOLTIPS = 1007,

        SIZEMODE = 1008,

        ONSELCHANGING = 1009,

        ONSELCHANGED = 1010,

        TABPAGES = 1011,

        ACTIVEPAGEINDEX = 1012,

        OBJECT = 1013,

        // Names callers use for the codes above; each stands for the code it names.
        ActivePageIndex = ACTIVEPAGEINDEX,
        Alignment = ALIGNMENT,
        HotTrack = HOTTRACK,
        ImageList = IMAGELIST,
        MultiLine = MULTILINE,
        OnSelChanged = ONSELCHANGED,
        OnSelChanging = ONSELCHANGING,
        SizeMode = SIZEMODE,
        TabPages = TABPAGES,
        TabStyle = TABSTYLE,
    }
}
