using System;

namespace ixrinia.Communications
{
    /// <summary>
    /// This class provides extended methods for working with arrays.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Sizes the array.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data">The data.</param>
        /// <param name="index">The start index.</param>
        /// <param name="length">The length.</param>
        /// <returns>A sized array.</returns>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            // Throws if index plus length passes the end of data; a length of zero gives an empty
            // array.
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
