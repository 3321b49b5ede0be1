namespace ixrinia.Fields
{
    /// <summary>
    /// Group codes begin at 1002, so they overlap the control codes below; the enum type alone
    /// tells them apart.
    /// </summary>
    public enum SmartNavGroupPropertyCodes
    {
        IMGINDEX = 1002,

        INDEX = 1003,

        TOOLTIP = 1004,

        SELECTIMGINDEX = 1005,

        HOVERIMGINDEX = 1006,

        KEY = 1007,

        // Names callers use for the codes above; each stands for the code it names.
        Index = INDEX,
    }

    /// <summary>
    /// Tab strip codes begin at 1001, above ScreenPropertyCodes.USER, which is 1000.
    /// </summary>
    public enum SmartNavPropertyCodes
    {
        NAVGROUP = 1001,

        ACTIVEGROUPINDEX = 1002,

        IMAGELIST = 1003,

        TABSTYLE = 1004,

        ALIGNMENT = 1005,

        HOTTRACK = 1006,

        MULTILINE = 1007,

        SCROLLOPPOSITE = 1008,

        SHOWTOOLTIPS = 1009,

        SIZEMODE = 1010,

        ONSELCHANGING = 1011,

        ONSELCHANGED = 1012,

        OBJECT = 1013,

        // Names callers use for the codes above; each stands for the code it names.
        ActiveGroupIndex = ACTIVEGROUPINDEX,
        Groups = NAVGROUP,
        OnSelChanged = ONSELCHANGED,
        OnSelChanging = ONSELCHANGING,

    }
}
