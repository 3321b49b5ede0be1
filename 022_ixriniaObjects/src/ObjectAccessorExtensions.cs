/*
 * Lets a property code of any IConvertible type, such as an enum, be checked by converting it to
 * UInt16. Codes outside 0 to 65535 make Convert.ToUInt16 throw OverflowException.
 */
using System;

namespace ixrinia.Objects
{
    public static class ObjectAccessorExtensions
    {
        public static bool HasPropertyValue<T>(this IObjectAccessor objectAccessor, T propertyCode) where T : IConvertible
        {
            return objectAccessor.HasPropertyValue(Convert.ToUInt16(propertyCode));
        }
    }
}
