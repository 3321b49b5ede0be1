/*
 * Script built-in functions for working with arrays. Each one takes the call's argument list and
 * returns a Value. A wrong argument count or type comes back as an error Value rather than an
 * exception. UBound asks the array itself for the bound of one dimension.
 */
using ixrinia.Objects;
using System;
using System.Linq;

namespace ixrinia.ApplicationContext.Builtin
{
    /// <summary>
    /// 各种数组函数
    /// </summary>
    public class ArrayFunctions
    {
        public static Value CArray(FunctionArguments args)
        {
            return Value.MakeError();
        }

        public static Value CString(FunctionArguments args)
        {
            return Value.MakeError();
        }

        public static Value UBound(FunctionArguments args)
        {
            // UBound needs exactly two arguments: the array and a dimension, which may be null.
            if (2 != args.Count)
            {
                return Value.MakeError();
            }
            if (!args[0].IsArray)
            {
                return Value.MakeError();
            }
            // The script dimension is 1-based and the VArray index is 0-based. A null dimension
            // selects the first dimension, and an integer 2 becomes index 1.
            int dimIndex = 0;
            if (args[1].IsNull)
            {
                dimIndex = 0;
            }
            else if (args[1].IsInteger)
            {
                dimIndex = (int)(args[1]) - 1;
            }
            else
            {
                return Value.MakeError();
            }
            // The IsArray check above makes this cast to VArray valid.
            return Value.From(((VArray)(args[0])).UpperBound(dimIndex));
        }

        /// <summary>
        /// 是否数组
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static Value IsArray(FunctionArguments args)
        {
            return Value.From(args[0].IsArray);
        }
    }
}
