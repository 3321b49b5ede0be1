namespace ixrinia.Fields
{
    /// <summary>
    /// Values are positional, so the unused members must stay to keep the later numbers.
    /// </summary>
    public enum TreeViewStyle
    {
        TreeViewTextOnly,
        TreeViewPictureText,
        TreeViewPlusMinusText, //Not used
        TreeViewPlusPictureText, //Not used
        TreeViewLines,
        TreeViewLinesPictureText,
        TreeViewLinesPlusMinusText,
        TreeViewLinesPlusPictureText,

        // Names ixrinia.ApplicationContext (019) uses. Standard is the default style (lines, plus/minus, picture and text).
        [System.ComponentModel.Browsable(false)] Standard = TreeViewLinesPlusPictureText
    }
}
