namespace ixrinia.Configuration
{
    /// <summary>
    /// The kinds of screen item that have a display attribute of their own, one per entry of
    /// <see cref="DspAttr256.Defaults"/> and in the same order. The values index the attribute
    /// table of a <see cref="GraphicalAppearanceScheme"/>, whose size is the number of names
    /// here, so every value from 0 up has exactly one name.
    /// </summary>
    public enum DisplayCategory
    {
        BACKGROUND = 0,
        UNKNOWNSTATIC = 1,
        UNKNOWNTEXT = 2,
        FIXEDSTATIC = 3,
        FIXEDTEXT = 4,
        UNKNOWNUNPROTECTED = 5,
        UNKNOWNPROTECTED = 6,
        FIXEDUNPROTECTED = 7,
        FIXEDPROTECTED = 8,
        UNKNOWNPROTECTEDNONNUMERIC = 9,
        FIXEDPROTECTEDNONNUMERIC = 10,
        FIELDHIGHLIGHT = 11,
        FIELDHIGHLIGHTSTATIC = 12,
        FIELDHIGHLIGHTPROTECTED = 13,
        SELECTIONBAR = 14,
        KEYBOARDSTATUS = 15,
        GRIDTITLE = 16,
        GRIDHEADING = 17,
        GRIDCOLUMNHEADING = 18,
        GRIDDATA = 19,
        GRIDIMPROPER = 20,
        SUBFILE = 21,
        RULER = 22,
        GRIDENABLED = 23,
        EXTENDED = 24,
        NONDISPLAY = 25,
        CELLRULER = 26,
        GRID = 27
    }
}
