namespace ixrinia.Fields
{
    /// <summary>
    /// CHILD is an alias for LASTCHILD, so SORTCHILD is 2 and SIBLING is 3.
    /// </summary>
    public enum TreeViewNodeRelationship
    {
        FIRSTCHILD,

        LASTCHILD, 
        CHILD = LASTCHILD,

        SORTCHILD,
            
        SIBLING
    }


}
