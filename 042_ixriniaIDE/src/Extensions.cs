/*
 * Adds small helpers to collections: a check that every element validates, an emptiness test and a
 * left fold.
 */
using ixrinia.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ixrinia.IDE
{
    public static class Extensions
    {
        /// <summary>
        /// Stops at the first element whose Validate returns false, so later elements are not
        /// checked. An empty collection gives true.
        /// </summary>
        public static bool Validate<T>(this ICollection<T> collection) where T : IDataValidator
        {
            foreach (T value in collection)
            {
                IDataValidator validator = value;
                if (!validator.Validate())
                {
                    return false;
                }
            }

            return true;
        }

        public static Boolean Empty<TValueType>(this ICollection<TValueType> collection)
        {
            return collection.Count <= 0;
        }

        public delegate TValueType BinaryOp<TValueType, T>(TValueType value, T obj);

        /// <summary>
        /// Folds from the left, starting at defaultValue. With (acc, x) =&gt; acc + (int)x, a
        /// default of 0 and the collection {1, 2, 3}, the result is 6. An empty collection returns
        /// defaultValue.
        /// </summary>
        public static TValueType Accumulate<TValueType>(this ICollection collection, BinaryOp<TValueType, Object> binary_op, TValueType defaultValue)
        {
            TValueType returnValue = defaultValue;
            foreach (object value in collection)
            {
                returnValue = binary_op(returnValue, value);
            }
            return returnValue;
        }
    }
}
