/*
 * Lets property codes of any IConvertible type, such as an enum, be passed where a ushort code is
 * expected.
 */
using System;

namespace ixrinia.Utilities
{
    public static class ObjectAccessorExtensions
    {
        #region static methods

        public static bool HasPropertyValue<T>(this IObjectAccessor objectAccessor, T propertyCode)
            where T : IConvertible
        {
            // Values outside 0 to 65535 make Convert.ToUInt16 throw OverflowException.
            return objectAccessor.HasPropertyValue(Convert.ToUInt16(propertyCode));
        }

        #endregion
    }
}
