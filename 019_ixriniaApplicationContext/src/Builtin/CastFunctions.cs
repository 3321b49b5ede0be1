/*
 * Script conversion functions. Each one reads only the first argument and turns it into the target
 * type through Value's explicit conversion operators, then wraps the result again. CDate is the
 * exception: it keeps dates as they are, parses strings and converts everything else. CCur and
 * CDec both convert through decimal but build their results differently.
 */
using System;
using ixrinia.Objects;
using ixrinia.Utilities;
using DateTime = System.DateTime;

namespace ixrinia.ApplicationContext.Builtin
{
    /// <summary>
    /// 一些基础内建函数
    /// </summary>
    public class CastFunctions
    {
        /// <summary>
        /// 转成布尔值
        /// </summary>
        public static Value CBool(FunctionArguments args)
        {
            Value ret;
            // The result is always a new boolean Value, whatever type the argument was converted
            // from.
            if ((bool)(args[0]))
            {
                ret = Value.From(true);
            }
            else
            {
                ret = Value.From(false);
            }
            return ret;
        }

        public static Value CCur(FunctionArguments args)
        {
            // This is the same decimal conversion as CDec, but the result is built with
            // FromCurrency rather than From.
            return Value.FromCurrency((decimal)(args[0]));
        }

        /// <summary>
        /// 转成日期值
        /// </summary>
        public static Value CDate(FunctionArguments args)
        {
            // A value that is already a date is returned as the same Value, so its format is kept.
            if (args[0].IsDateTime)
            {
                return args[0];
            }
            else if (args[0].IsString)
            {
                // Strings go through FromDate instead of the generic DateTime cast.
                return Value.FromDate((string)(args[0]));
            }
            // Any other type is cast to DateTime and tagged with DateTimeResult.DisplayFormat.
            return new Value((DateTime)args[0], DateTimeResult.DisplayFormat);
        }

        /// <summary>
        /// 转成double类型
        /// </summary>
        public static Value CDbl(FunctionArguments args)
        {
            return Value.From((double)(args[0]));
        }

        /// <summary>
        /// 转成decimal类型
        /// </summary>
        public static Value CDec(FunctionArguments args)
        {
            return Value.From((decimal)(args[0]));
        }

        /// <summary>
        /// 转成整数
        /// </summary>
        public static Value CInt(FunctionArguments args)
        {
            // The integer result is a 64-bit long, not an int.
            return Value.From((long)(args[0]));
        }

        /// <summary>
        /// 转成字符串
        /// </summary>
        public static Value CStr(FunctionArguments args)
        {
            return Value.From((string)(args[0]));
        }

        /// <summary>
        /// 转成无符整数
        /// </summary>
        public static Value CUInt(FunctionArguments args)
        {
            // The value is converted with Value's unsigned 64-bit cast.
            return Value.From((ulong)(args[0]));
        }
    }
}
