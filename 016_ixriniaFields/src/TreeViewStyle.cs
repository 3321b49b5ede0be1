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
        TreeViewLinesPlusPictureText
    }
}
