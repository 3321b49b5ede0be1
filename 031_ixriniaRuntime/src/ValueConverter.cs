using System;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Converts the numbers scripts and property records hold into the enums of the objects they set.
    /// </summary>
    public static class ValueConverter
    {
        /// <summary>
        /// The enum member of that value; a value the enum does not name is kept as it is.
        /// </summary>
        public static T ToEnum<T>(long value) where T : struct
        {
            return (T)Enum.ToObject(typeof(T), value);
        }
    }
}
