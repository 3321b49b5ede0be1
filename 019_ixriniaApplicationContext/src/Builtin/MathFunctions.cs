/*
 * Numeric built-ins that branch on the Value type of their argument. Int, UInt, Float, Decimal,
 * Currency and String are the types accepted. A String is converted with a double cast and gives a
 * double result, while other types give an error Value. Fix, Int and Round return Int and UInt
 * inputs unchanged, and Decimal or Currency inputs stay in decimal arithmetic. Rnd is the only
 * function with state: a shared generator and the last value drawn, both held in static fields.
 */
using System;
using ixrinia.Objects;
namespace ixrinia.ApplicationContext.Builtin
{
    public class MathFunctions
    {
        public static ixrinia.Objects.Value Abs(FunctionArguments args)
        {
            // Int values are negated by hand and stay Int. A String becomes the absolute value of
            // its double. Unknown and UInt values are returned as they came, since UInt cannot be
            // negative.
            Value result = args[0];
            switch (result.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                    long iValue = (long)result;
                    if (iValue < 0)
                    {
                        iValue = -iValue;
                    }
                    result = Objects.Value.From(iValue);
                    break;
                case ixrinia.Objects.Value.vType.Float:
                    result = Objects.Value.From(Math.Abs((double)result));
                    break;
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                    result = Objects.Value.From(Math.Abs((decimal)result));
                    break;
                case ixrinia.Objects.Value.vType.String:
                    result = Objects.Value.From(Math.Abs((double)result));
                    break;
                case ixrinia.Objects.Value.vType.Unknown:
                case ixrinia.Objects.Value.vType.UInt:
                    // Leave alone
                    break;
                default:
                    result = Objects.Value.MakeError();
                    break;
            }

            return result;
        }
        public static ixrinia.Objects.Value Atn(FunctionArguments args)
        {
            Value arg = args[0];

            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                case ixrinia.Objects.Value.vType.Float:
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.String:
                    // Math.Atan returns radians. Decimal and Currency pass through double, so
                    // decimal digits beyond double precision are lost.
                    arg = Objects.Value.From(Math.Atan((double)arg));
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }

            return arg;
        }
        public static ixrinia.Objects.Value Cos(FunctionArguments args)
        {
            Value arg = args[0];

            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                case ixrinia.Objects.Value.vType.Float:
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.String:
                    // Angles are in radians, as Math.Cos expects.
                    arg = Objects.Value.From(Math.Cos((double)arg));
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }

            return arg;
        }
        public static ixrinia.Objects.Value Exp(FunctionArguments args)
        {
            Value arg = args[0];

            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                case ixrinia.Objects.Value.vType.Float:
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.String:
                    // Large inputs give positive infinity from Math.Exp rather than an error.
                    arg = Objects.Value.From(Math.Exp((double)arg));
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }

            return arg;
        }
        public static ixrinia.Objects.Value Fix(FunctionArguments args)
        {
            Value arg = args[0];

            // Fix truncates toward zero, using Floor for non-negative values and Ceiling for
            // negative ones. So 2.7 gives 2 and -2.7 gives -2.
            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Float:
                    if ((double)arg >= 0)
                    {
                        arg = Objects.Value.From(Math.Floor((double)arg));
                    }
                    else
                    {
                        arg = Objects.Value.From(Math.Ceiling((double)arg));
                    }
                    break;
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.Decimal:
                    {
                        decimal dec = (decimal)arg;
                        if (dec >= 0)
                        {
                            arg = Objects.Value.From(Math.Floor(dec));
                        }
                        else
                        {
                            arg = Objects.Value.From(Math.Ceiling(dec));
                        }
                    }
                    break;
                case ixrinia.Objects.Value.vType.String:
                    {
                        // The string is converted to a double Value first and then truncated the
                        // same way as a Float.
                        arg = Objects.Value.From((double)arg);
                        if ((double)arg >= 0)
                        {
                            arg = Objects.Value.From(Math.Floor((double)arg));
                        }
                        else
                        {
                            arg = Objects.Value.From(Math.Ceiling((double)arg));
                        }
                    }
                    break;
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                    // Leave value as is
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }
            return arg;
        }
        public static ixrinia.Objects.Value Int(FunctionArguments args)
        {
            Value arg = args[0];

            // Unlike Fix, Int always floors, so 2.7 gives 2 but -2.7 gives -3.
            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Float:
                    arg = Objects.Value.From(Math.Floor((double)arg));
                    break;
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.Decimal:
                    arg = Objects.Value.From(Math.Floor((decimal)arg));
                    break;
                case ixrinia.Objects.Value.vType.String:
                    arg = Objects.Value.From(Math.Floor((double)arg));
                    break;
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                    // Leave value as is
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }
            return arg;
        }
        public static ixrinia.Objects.Value Log(FunctionArguments args)
        {
            Value arg = args[0];
            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                case ixrinia.Objects.Value.vType.Float:
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.String:
                    // The argument is converted to double first. Zero and negative inputs give an
                    // error instead of Math.Log's negative infinity or NaN. Math.Log is the
                    // natural logarithm, so Log(1) is 0.
                    arg = Objects.Value.From((double)arg);
                    if ((double)arg > 0)
                    {
                        arg = Objects.Value.From(Math.Log((double)arg));
                    }
                    else
                    {
                        arg = Objects.Value.MakeError();
                    }
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }
            return arg;
        }
        public static ixrinia.Objects.Value Max(FunctionArguments args)
        {
            Value arg1 = args[0];
            Value arg2 = args[1];
            // Each argument is promoted against the other so both share one type before the
            // switch. The switch then branches on arg1's type alone.
            arg1 = arg1.PromoteType(arg2);
            arg2 = arg2.PromoteType(arg1);

            Value result;
            switch (arg1.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                    result = Objects.Value.From(Math.Max((long)arg1, (long)arg2));
                    break;
                case ixrinia.Objects.Value.vType.UInt:
                    // ulong comparison keeps values above long's range in order.
                    result = Objects.Value.From(Math.Max((ulong)arg1, (ulong)arg2));
                    break;
                case ixrinia.Objects.Value.vType.Float:
                    result = Objects.Value.From(Math.Max((double)arg1, (double)arg2));
                    break;
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                    {
                        decimal v1 = (decimal)arg1;
                        decimal v2 = (decimal)arg2;
                        // Decimal and Currency return the original promoted Value rather than a
                        // new one, so its type is kept. On a tie, arg2 is returned.
                        if (decimal.Compare(v1, v2) == 1)
                        {
                            result = arg1;
                        }
                        else
                        {
                            result = arg2;
                        }
                    }
                    break;
                case ixrinia.Objects.Value.vType.String:
                    // Strings are compared as numbers, not as text, so Max("9", "10") gives 10.
                    result = Objects.Value.From(Math.Max((double)arg1, (double)arg2));
                    break;
                default:
                    result = Objects.Value.MakeError();
                    break;
            }

            return result;
        }
        public static ixrinia.Objects.Value Min(FunctionArguments args)
        {
            Value arg1 = args[0];
            Value arg2 = args[1];
            arg1 = arg1.PromoteType(arg2);
            arg2 = arg2.PromoteType(arg1);

            Value result;
            switch (arg1.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                    result = Objects.Value.From(Math.Min((long)arg1, (long)arg2));
                    break;
                case ixrinia.Objects.Value.vType.UInt:
                    result = Objects.Value.From(Math.Min((ulong)arg1, (ulong)arg2));
                    break;
                case ixrinia.Objects.Value.vType.Float:
                    result = Objects.Value.From(Math.Min((double)arg1, (double)arg2));
                    break;
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                    {
                        decimal v1 = (decimal)arg1;
                        decimal v2 = (decimal)arg2;
                        // On a tie Min returns arg1, where Max returns arg2.
                        if (decimal.Compare(v1, v2) == 1)
                        {
                            result = arg2;
                        }
                        else
                        {
                            result = arg1;
                        }
                    }
                    break;
                case ixrinia.Objects.Value.vType.String:
                    result = Objects.Value.From(Math.Min((double)arg1, (double)arg2));
                    break;
                default:
                    result = Objects.Value.MakeError();
                    break;
            }

            return result;
        }
        public static ixrinia.Objects.Value Rnd(FunctionArguments args)
        {
            Value arg = args[0];

            // One time-seeded Random is shared across calls, so successive calls continue a single
            // sequence.
            Random pRand = s_Rand;

            // Only a numeric or null argument is accepted. Null behaves like a positive argument
            // and draws the next number from the shared generator.
            if (!arg.IsNumeric && !arg.IsNull)
            {
                arg = Objects.Value.MakeError();
                return arg;
            }

            if (arg.Type != Value.vType.Unknown)
            {
                // Zero repeats the last number returned, which is 0 before the first draw.
                if ((long)arg == 0)
                {
                    arg = Objects.Value.From(s_fLastRnd);
                    return arg;
                }
                else if ((long)arg < 0)
                {
                    // A negative argument seeds a fresh generator with that value, so Rnd(-3)
                    // returns the same number every time, and the shared generator does not
                    // advance.
                    pRand = new Random((int)arg);
                }
            }

            // A System.Random instance must not be used from several threads at once, so draws on
            // the shared one are serialised here.
            lock (pRand)
            {
                arg = Objects.Value.From(pRand.NextDouble());
            }
            // Remembered for a later Rnd(0); a draw from a negative seed also replaces it.
            s_fLastRnd = (double)arg;
            return arg;
        }
        public static ixrinia.Objects.Value Round(FunctionArguments args)
        {
            Value arg = args[0];

            switch (args[0].Type)
            {
                case ixrinia.Objects.Value.vType.Float:
                    {
                        double dv = (double)arg;
                        // Float rounding goes half away from zero. 2.5 splits into 2 and fraction
                        // 0.5, giving 3; -2.5 has fraction -0.5 and gives -3; 2.4 stays 2.
                        double fv = ModFraction(dv);
                        // Math.Truncate drops the fraction toward zero and keeps the full double
                        // range.
                        dv = Math.Truncate(dv);
                        if (fv >= .5)
                        {
                            dv += 1;
                        }
                        else if (fv <= -.5)
                        {
                            dv -= 1;
                        }

                        arg = Objects.Value.From(dv);

                    }
                    break;
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.Decimal:
                    // Decimal, Currency and String use Math.Round's default midpoint-to-even rule.
                    // So 2.5 gives 2 on these paths, while a Float 2.5 gives 3.
                    arg = Objects.Value.From(Math.Round((decimal)arg, 0));
                    break;
                case ixrinia.Objects.Value.vType.String:
                    arg = Objects.Value.From(Math.Round((double)arg));
                    break;
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                    // Leave alone
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }

            return arg;
        }
        public static ixrinia.Objects.Value Sgn(FunctionArguments args)
        {
            Value arg = args[0];

            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                    // Zero counts as positive, so Sgn returns only 1 or -1 as an Int64, never 0.
                    if ((long)arg >= 0)
                    {
                        arg = Objects.Value.From((Int64)1);
                    }
                    else
                    {
                        arg = Objects.Value.From((Int64)(-1));
                    }
                    break;
                case ixrinia.Objects.Value.vType.UInt:
                    // UInt values cannot be negative, so they always map to 1.
                    arg = Objects.Value.From((Int64)1);
                    break;
                case ixrinia.Objects.Value.vType.Float:
                    if ((double)arg >= 0)
                    {
                        arg = Objects.Value.From((Int64)1);
                    }
                    else
                    {
                        arg = Objects.Value.From((Int64)(-1));
                    }
                    break;
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.Decimal:
                    if (Math.Sign((decimal)arg) < 0)
                    {
                        arg = Objects.Value.From((Int64)(-1));
                    }
                    else
                    {
                        arg = Objects.Value.From((Int64)1);
                    }
                    break;
                case ixrinia.Objects.Value.vType.String:
                    if ((double)arg >= 0)
                    {
                        arg = Objects.Value.From((Int64)1);
                    }
                    else
                    {
                        arg = Objects.Value.From((Int64)(-1));
                    }
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }

            return arg;
        }
        public static ixrinia.Objects.Value Sin(FunctionArguments args)
        {
            Value arg = args[0];

            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                case ixrinia.Objects.Value.vType.Float:
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.String:
                    arg = Objects.Value.From(Math.Sin((double)arg));
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }

            return arg;
        }
        public static ixrinia.Objects.Value Sqr(FunctionArguments args)
        {
            Value arg = args[0];

            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                case ixrinia.Objects.Value.vType.Float:
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.String:
                    {
                        double dv = (double)arg;
                        // Negative inputs give an error instead of NaN.
                        if (dv >= 0)
                        {
                            arg = Objects.Value.From(Math.Sqrt(dv));
                        }
                        else
                        {
                            arg = Objects.Value.MakeError();
                        }
                        break;
                    }
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }

            return arg;
        }
        public static ixrinia.Objects.Value Tan(FunctionArguments args)
        {
            Value arg = args[0];

            switch (arg.Type)
            {
                case ixrinia.Objects.Value.vType.Int:
                case ixrinia.Objects.Value.vType.UInt:
                case ixrinia.Objects.Value.vType.Float:
                case ixrinia.Objects.Value.vType.Decimal:
                case ixrinia.Objects.Value.vType.Currency:
                case ixrinia.Objects.Value.vType.String:
                    // Near odd multiples of pi/2 the result is a very large number rather than an
                    // error.
                    arg = Objects.Value.From(Math.Tan((double)arg));
                    break;
                default:
                    arg = Objects.Value.MakeError();
                    break;
            }

            return arg;
        }

        /// <summary>
        /// Last Rnd result, shared by all callers and read back by Rnd(0); it starts at 0.
        /// </summary>
        private static double s_fLastRnd = 0;
        /// <summary>
        /// Generator shared by every Rnd call without a negative argument. Being readonly, it stays
        /// the same lock object for every call in Rnd.
        /// </summary>
        private static readonly Random s_Rand = new Random();
        /// <summary>
        /// Returns the signed fractional part: 2.7 gives 0.7, and -2.7 gives -(2.7 - 2) = -0.7. The
        /// sign thus follows the input, which Round's half tests depend on.
        /// </summary>
        private static double ModFraction(double value)
        {
            if (System.Math.Sign(value) < 0)
            {
                return -(Math.Abs(value) - Math.Floor(Math.Abs(value)));
            }
            return value - Math.Floor(value);
        }

    }
}
