/*
 * Labels four kinds of change; Added and Removed both carry the description "Modified".
 */
using System.ComponentModel;

namespace ixrinia.IDE
{
    public enum ChangeOperation
    {
        [Description("Modified")]
        Added,
        [Description("Modified")]
        Removed,
        [Description("Added Field")]
        AddedField,
        [Description("Removed Field")]
        RemovedField,
    }
}
