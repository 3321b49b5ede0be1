namespace ixrinia.Fields
{
    /// <summary>
    /// Chooses which connecting lines a tree view draws.
    /// </summary>
    public enum TreeViewLineStyle
    {
        TreeViewTreeLines,
        TreeViewRootLines
    }
}
