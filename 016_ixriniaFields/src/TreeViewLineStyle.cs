namespace ixrinia.Fields
{
    /// <summary>
    /// Chooses which connecting lines a tree view draws.
    /// </summary>
    public enum TreeViewLineStyle
    {
        TreeViewTreeLines,
        TreeViewRootLines,

        // Names ixrinia.ApplicationContext (019) uses. None is a new value.
        None = 2
    }
}
