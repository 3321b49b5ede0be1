/*
 * A non-generic IList of function keys that also enumerates as IFunctionKeyField, so foreach
 * yields typed keys. Add builds a key from a name, text and an Int32 key.
 */
using System;
using System.Collections.Generic;
using ixrinia.Objects;
namespace ixrinia.Fields
{
    public interface IFunctionKeyCollection : System.Collections.IList, IEnumerable<IFunctionKeyField>
    {
        IFunctionKeyField Add(String name, String text, Int32 iKey);
        void Remove(IFunctionKeyField functionKey);
        void Move(Int32 oldIndex, Int32 newIndex);
    }
}
