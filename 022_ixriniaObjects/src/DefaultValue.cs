using System;

namespace ixrinia.Objects
{
    /// <summary>
    /// The value a property of a type holds when nothing was set.
    /// </summary>
    public static class DefaultValue
    {
        /// <summary>
        /// A new zero value for value types (0, false, the first enum value of 0), null for
        /// reference types.
        /// </summary>
        public static object GetDefaultValue(Type type)
        {
            return type != null && type.IsValueType && !type.ContainsGenericParameters ? Activator.CreateInstance(type) : null;
        }
    }
}
