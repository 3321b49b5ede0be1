using System;

namespace ixrinia.Fields
{
    /// <summary>
    /// A field with a position in an ordered collection of its parent, such as a tab page.
    /// </summary>
    public interface IIndexedField
    {
        Int32 Index { get; set; }
    }
}
