/*
 * Node positions relative to another node, values 0 to 3; CHILD and its Browsable(false) alias
 * Child both equal LASTCHILD, 1, while CHILD itself carries no Browsable attribute.
 */
namespace ixrinia.Fields
{
    public enum TreeViewNodeRelationship
    {
        FIRSTCHILD,

        LASTCHILD, 
        CHILD = LASTCHILD,

        SORTCHILD,
            
        SIBLING,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] First = FIRSTCHILD,
        [System.ComponentModel.Browsable(false)] Child = CHILD,
        [System.ComponentModel.Browsable(false)] Sort = SORTCHILD,
        [System.ComponentModel.Browsable(false)] Sibling = SIBLING
    }


}
