/*
 * Builds the runtime's catalog of built-in functions. Each entry pairs a name, a category string,
 * a delegate and a list of parameter descriptors. The Bind overloads adapt typed static methods to
 * one uniform Func<Value[], Value> shape, and can capture extra context such as the runtime
 * environment, the repository or the environment's Dispatcher. RegisterBuiltins is an iterator, so
 * no Function or delegate is built until the caller enumerates it. Each parameter type is a Value
 * type constant, optionally OR'd with the OPT or REP bit.
 */
using Autofac;
using ixrinia.ApplicationContext.Builtin;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using System;
using System.Collections.Generic;

namespace ixrinia.ApplicationContext
{
    public static class ApplicationBuiltins
    {
        /// <summary>
        /// OPT and REP are distinct single bits, 4096 = 1 &lt;&lt; 12 and 8192 = 1 &lt;&lt; 13, so
        /// either can be OR'd onto a Value type constant and tested on its own. For example, DATE |
        /// OPT keeps the DATE bits and adds bit 12. This only stays unambiguous while no Value type
        /// constant uses either bit.
        /// </summary>
        const int OPT = 4096;
        const int REP = 8192;

        /// <summary>
        /// The returned closure does the binding at call time: each call wraps the raw Value array
        /// in a FunctionArguments and passes back the target's result unchanged.
        /// </summary>
        public static Func<Value[], Value> Bind(Func<FunctionArguments, Value> function)
            => (parameters) =>
            {
                // A fresh FunctionArguments is created on every invocation, so no wrapper instance
                // is shared between two calls of the same built-in.
                return function(new FunctionArguments(parameters));
            };

        /// <summary>
        /// arg1 is captured once, when Bind runs, and the same reference goes to every later call.
        /// RegisterBuiltins uses this to hand the runtime environment to IsNumeric, Format and
        /// Field.
        /// </summary>
        public static Func<Value[], Value> Bind<TArg1>(Func<TArg1, FunctionArguments, Value> function, TArg1 arg1)
            => (parameters) =>
            {
                return function(arg1, new FunctionArguments(parameters));
            };

        /// <summary>
        /// Captures two context values ahead of the argument wrapper. The SQL entry uses this
        /// overload with the repository and the environment's Dispatcher.
        /// </summary>
        public static Func<Value[], Value> Bind<TArg1, TArg2>(Func<TArg1, TArg2, FunctionArguments, Value> function, TArg1 arg1, TArg2 arg2)
            => (parameters) =>
            {
                return function(arg1, arg2, new FunctionArguments(parameters));
            };

        /// <summary>
        /// Every enumeration of the result runs the body again, building new Function objects and
        /// new closures. A caller that enumerates twice therefore gets two separate sets. Entries
        /// come out in source order, grouped by category string.
        /// </summary>
        public static IEnumerable<Function> RegisterBuiltins(IRuntimeEnvironment environment, IRepository repository)
        {
            // Each conversion entry takes a single ANY parameter, so type checking of the operand
            // is left to the CastFunctions target rather than to the descriptor.
            yield return new Function("CBool", "Conversion", Bind(CastFunctions.CBool), new Parameter(Value.ANY, "expression"));
            yield return new Function("CCur", "Conversion", Bind(CastFunctions.CCur), new Parameter(Value.ANY, "expression"));
            yield return new Function("CDate", "Conversion", Bind(CastFunctions.CDate), new Parameter(Value.ANY, "expression"));
            yield return new Function("CDbl", "Conversion", Bind(CastFunctions.CDbl), new Parameter(Value.ANY, "expression"));
            yield return new Function("CDec", "Conversion", Bind(CastFunctions.CDec), new Parameter(Value.ANY, "expression"));
            yield return new Function("CInt", "Conversion", Bind(CastFunctions.CInt), new Parameter(Value.ANY, "expression"));
            yield return new Function("CStr", "Conversion", Bind(CastFunctions.CStr), new Parameter(Value.ANY, "expression"));
            yield return new Function("CUInt", "Conversion", Bind(CastFunctions.CUInt), new Parameter(Value.ANY, "expression"));

            // Both Date parameters carry the OPT bit, as do both parameters of Time below.
            yield return new Function("Date", "Date & Time", Bind(DateTimeFunctions.Date), new Parameter(Value.DATE | OPT, "date"), new Parameter(Value.STRING | OPT, "format"));
            yield return new Function("DateAdd", "Date & Time", Bind(DateTimeFunctions.DateAdd), new Parameter(Value.INTEGER, "interval"), new Parameter(Value.INTEGER, "number"), new Parameter(Value.DATE, "date"));
            yield return new Function("DateDiff", "Date & Time", Bind(DateTimeFunctions.DateDiff), new Parameter(Value.INTEGER, "interval"), new Parameter(Value.DATE, "date1"), new Parameter(Value.DATE, "date2"));
            yield return new Function("Day", "Date & Time", Bind(DateTimeFunctions.Day), new Parameter(Value.DATE, "date"));
            yield return new Function("Hour", "Date & Time", Bind(DateTimeFunctions.Hour), new Parameter(Value.DATE, "time"));
            yield return new Function("IsLeapYear", "Date & Time", Bind(DateTimeFunctions.IsLeapYear), new Parameter(Value.DATE, "date"));
            yield return new Function("Julian", "Date & Time", Bind(DateTimeFunctions.Julian), new Parameter(Value.DATE, "date"));
            yield return new Function("Minute", "Date & Time", Bind(DateTimeFunctions.Minute), new Parameter(Value.DATE, "time"));
            yield return new Function("Month", "Date & Time", Bind(DateTimeFunctions.Month), new Parameter(Value.DATE, "date"));
            // Now is declared with no Parameter descriptors, so its descriptor list is empty.
            yield return new Function("Now", "Date & Time", Bind(DateTimeFunctions.Now));
            yield return new Function("Second", "Date & Time", Bind(DateTimeFunctions.Second), new Parameter(Value.DATE, "time"));
            yield return new Function("Time", "Date & Time", Bind(DateTimeFunctions.Time), new Parameter(Value.DATE | OPT, "time"), new Parameter(Value.STRING | OPT, "format"));
            yield return new Function("Week", "Date & Time", Bind(DateTimeFunctions.Week), new Parameter(Value.DATE, "date"));
            yield return new Function("WeekDay", "Date & Time", Bind(DateTimeFunctions.WeekDay), new Parameter(Value.DATE, "date"));
            yield return new Function("Year", "Date & Time", Bind(DateTimeFunctions.Year), new Parameter(Value.DATE, "date"));

            // The category comes from the string argument, not from the implementing class.
            // IsArray and UBound are implemented in ArrayFunctions but are filed under
            // "Inspection".
            yield return new Function("IsArray", "Inspection", Bind(ArrayFunctions.IsArray), new Parameter(Value.ANY, "expression"));
            yield return new Function("IsDate", "Inspection", Bind(InspectionFunctions.IsDate), new Parameter(Value.STRING, "string"));
            yield return new Function("IsEmpty", "Inspection", Bind(InspectionFunctions.IsEmpty), new Parameter(Value.STRING, "string"));
            yield return new Function("IsError", "Inspection", Bind(InspectionFunctions.IsError), new Parameter(Value.ANY, "expression"));
            yield return new Function("IsNull", "Inspection", Bind(InspectionFunctions.IsNull), new Parameter(Value.ANY, "expression"));
            // This is the first entry to use the one-argument Bind overload. The environment
            // captured here is the same object that RegisterBuiltins received.
            yield return new Function("IsNumeric", "Inspection", Bind(InspectionFunctions.IsNumeric, environment), new Parameter(Value.STRING, "string"));
            yield return new Function("IsSpaces", "Inspection", Bind(InspectionFunctions.IsSpaces), new Parameter(Value.STRING, "string"));
            yield return new Function("IsURL", "Inspection", Bind(InspectionFunctions.IsURL), new Parameter(Value.STRING, "string"));
            // The dimension parameter carries the OPT bit; the array parameter is typed with the
            // ARRAY constant.
            yield return new Function("UBound", "Inspection", Bind(ArrayFunctions.UBound), new Parameter(Value.ARRAY, "array"), new Parameter(Value.INTEGER | OPT, "dimension"));

            yield return new Function("AbbrevLocale", "International", Bind(InternationalFunctions.AbbrevLocale), new Parameter(Value.INTEGER, "localeid"));
            yield return new Function("LangID", "International", Bind(InternationalFunctions.LangID), new Parameter(Value.INTEGER, "localeid"));
            yield return new Function("Locale", "International", Bind(InternationalFunctions.Locale), new Parameter(Value.INTEGER, "localeid"));
            yield return new Function("SubLangID", "International", Bind(InternationalFunctions.SubLangID), new Parameter(Value.INTEGER, "localeid"));

            // Maths parameters use either NUMBER or DOUBLE. Abs, Fix, Int, Max, Min, Round, Sgn
            // and Sqr take NUMBER, while Atn, Cos, Exp, Log, Sin and Tan take DOUBLE.
            yield return new Function("Abs", "Maths", Bind(MathFunctions.Abs), new Parameter(Value.NUMBER, "number"));
            yield return new Function("Atn", "Maths", Bind(MathFunctions.Atn), new Parameter(Value.DOUBLE, "number"));
            yield return new Function("Cos", "Maths", Bind(MathFunctions.Cos), new Parameter(Value.DOUBLE, "angle"));
            yield return new Function("Exp", "Maths", Bind(MathFunctions.Exp), new Parameter(Value.DOUBLE, "number"));
            yield return new Function("Fix", "Maths", Bind(MathFunctions.Fix), new Parameter(Value.NUMBER, "number"));
            yield return new Function("Int", "Maths", Bind(MathFunctions.Int), new Parameter(Value.NUMBER, "number"));
            yield return new Function("Log", "Maths", Bind(MathFunctions.Log), new Parameter(Value.DOUBLE, "number"));
            yield return new Function("Max", "Maths", Bind(MathFunctions.Max), new Parameter(Value.NUMBER, "number1"), new Parameter(Value.NUMBER, "number2"));
            yield return new Function("Min", "Maths", Bind(MathFunctions.Min), new Parameter(Value.NUMBER, "number1"), new Parameter(Value.NUMBER, "number2"));
            // Rnd is the only Maths entry whose single parameter carries the OPT bit.
            yield return new Function("Rnd", "Maths", Bind(MathFunctions.Rnd), new Parameter(Value.INTEGER | OPT, "number"));
            yield return new Function("Round", "Maths", Bind(MathFunctions.Round), new Parameter(Value.NUMBER, "number"));
            yield return new Function("Sgn", "Maths", Bind(MathFunctions.Sgn), new Parameter(Value.NUMBER, "number"));
            yield return new Function("Sin", "Maths", Bind(MathFunctions.Sin), new Parameter(Value.DOUBLE, "angle"));
            yield return new Function("Sqr", "Maths", Bind(MathFunctions.Sqr), new Parameter(Value.NUMBER, "number"));
            yield return new Function("Tan", "Maths", Bind(MathFunctions.Tan), new Parameter(Value.DOUBLE, "angle"));

            // The REP bit is set only on the last descriptor here; the leading index and choice1
            // descriptors are plain.
            yield return new Function("Choose", "Program Flow", Bind(FlowFunctions.Choose), new Parameter(Value.INTEGER, "index"), new Parameter(Value.ANY, "choice1"), new Parameter(Value.ANY | REP, "choice2"));
            yield return new Function("Description", "Program Flow", Bind(FlowFunctions.Description), new Parameter(Value.INTEGER, "index"), new Parameter(Value.STRING, "list"));
            yield return new Function("IIf", "Program Flow", Bind(FlowFunctions.IIf), new Parameter(Value.NUMBER, "expr"), new Parameter(Value.ANY, "truepart"), new Parameter(Value.ANY, "falsepart"));
            // The descriptor pattern matches Choose: one leading value followed by value1, then
            // value2 with the REP bit.
            yield return new Function("In", "Program Flow", Bind(FlowFunctions.In), new Parameter(Value.ANY, "expr"), new Parameter(Value.ANY, "value1"), new Parameter(Value.ANY | REP, "value2"));
            yield return new Function("Lookup", "Program Flow", Bind(FlowFunctions.Lookup), new Parameter(Value.STRING, "value"), new Parameter(Value.STRING, "list"));
            // Here the REP bit sits on expression2, which is followed by one more plain
            // descriptor, value2, so the REP-marked parameter is not the last one in the list.
            yield return new Function("Switch", "Program Flow", Bind(FlowFunctions.Switch), new Parameter(Value.NUMBER, "expression1"), new Parameter(Value.ANY, "value1"), new Parameter(Value.NUMBER | REP, "expression2"), new Parameter(Value.ANY, "value2"));
            yield return new Function("Value", "Program Flow", Bind(FlowFunctions.Value), new Parameter(Value.INTEGER, "index"), new Parameter(Value.STRING, "list"));

            yield return new Function("Asc", "String", Bind(StringFunctions.Asc), new Parameter(Value.STRING, "string"));
            yield return new Function("Chr", "String", Bind(StringFunctions.Chr), new Parameter(Value.INTEGER, "number"));
            yield return new Function("CSet", "String", Bind(StringFunctions.CSet), new Parameter(Value.STRING, "string"), new Parameter(Value.INTEGER, "length"));
            // Format is the only String entry that captures the environment; the other String
            // functions are bound with the no-context overload.
            yield return new Function("Format", "String", Bind(StringFunctions.Format, environment), new Parameter(Value.DOUBLE, "number"), new Parameter(Value.STRING, "format"));
            // InStr has OPT on its first descriptor (start) and its last one (case), with the two
            // required strings between them.
            yield return new Function("InStr", "String", Bind(StringFunctions.InStr), new Parameter(Value.INTEGER | OPT, "start"), new Parameter(Value.STRING, "string1"), new Parameter(Value.STRING, "string2"), new Parameter(Value.BOOLEAN | OPT, "case"));
            yield return new Function("LCase", "String", Bind(StringFunctions.LCase), new Parameter(Value.STRING, "string"));
            yield return new Function("Left", "String", Bind(StringFunctions.Left), new Parameter(Value.STRING, "string"), new Parameter(Value.INTEGER, "length"));
            yield return new Function("Len", "String", Bind(StringFunctions.Len), new Parameter(Value.STRING, "string"));
            yield return new Function("LSet", "String", Bind(StringFunctions.LSet), new Parameter(Value.STRING, "string"), new Parameter(Value.INTEGER, "length"));
            // LTrim, RTrim and Trim share one shape: a required string plus a character parameter
            // that carries the OPT bit.
            yield return new Function("LTrim", "String", Bind(StringFunctions.LTrim), new Parameter(Value.STRING, "string"), new Parameter(Value.STRING | OPT, "character"));
            // Mid's length carries the OPT bit while start does not.
            yield return new Function("Mid", "String", Bind(StringFunctions.Mid), new Parameter(Value.STRING, "string"), new Parameter(Value.INTEGER, "start"), new Parameter(Value.INTEGER | OPT, "length"));
            yield return new Function("Replace", "String", Bind(StringFunctions.Replace), new Parameter(Value.STRING, "string"), new Parameter(Value.STRING, "find"), new Parameter(Value.STRING, "replace"));
            yield return new Function("Right", "String", Bind(StringFunctions.Right), new Parameter(Value.STRING, "string"), new Parameter(Value.INTEGER, "length"));
            yield return new Function("RSet", "String", Bind(StringFunctions.RSet), new Parameter(Value.STRING, "string"), new Parameter(Value.INTEGER, "length"));
            yield return new Function("RTrim", "String", Bind(StringFunctions.RTrim), new Parameter(Value.STRING, "string"), new Parameter(Value.STRING | OPT, "character"));
            yield return new Function("Space", "String", Bind(StringFunctions.Space), new Parameter(Value.INTEGER, "length"));
            // String takes the length first and the string second, the reverse of Left, Right,
            // LSet, RSet and CSet.
            yield return new Function("String", "String", Bind(StringFunctions.String), new Parameter(Value.INTEGER, "length"), new Parameter(Value.STRING, "string"));
            yield return new Function("TCase", "String", Bind(StringFunctions.TCase), new Parameter(Value.STRING, "string"));
            yield return new Function("Trim", "String", Bind(StringFunctions.Trim), new Parameter(Value.STRING, "string"), new Parameter(Value.STRING | OPT, "character"));
            yield return new Function("UCase", "String", Bind(StringFunctions.UCase), new Parameter(Value.STRING, "string"));

            yield return new Function("Environ", "System", Bind(SystemFunctions.Environ), new Parameter(Value.ANY, "name"));
            // The first parameter's name contains a slash, "name/row", and its type is ANY. The
            // column parameter that follows carries the OPT bit.
            yield return new Function("Field", "System", Bind(SystemFunctions.Field, environment), new Parameter(Value.ANY, "name/row"), new Parameter(Value.INTEGER | OPT, "column"));
            yield return new Function("IsAppRunning", "System", Bind(SystemFunctions.IsAppRunning), new Parameter(Value.STRING, "application"));
            yield return new Function("QBColor", "System", Bind(SystemFunctions.QBColor), new Parameter(Value.INTEGER, "index"));
            // The function name registered here is "RGB" while the target method is
            // SystemFunctions.Rgb, so the registered name need not match the method name.
            yield return new Function("RGB", "System", Bind(SystemFunctions.Rgb), new Parameter(Value.INTEGER, "red"), new Parameter(Value.INTEGER, "green"), new Parameter(Value.INTEGER, "blue"));
            yield return new Function("Shell", "System", Bind(SystemFunctions.Shell), new Parameter(Value.STRING, "command"), new Parameter(Value.INTEGER | OPT, "windowstyle"));
            // environment.Dispatcher is read when enumeration reaches this entry, not when SQL is
            // later invoked. The closure keeps whatever Dispatcher object the property returned at
            // that moment.
            yield return new Function("SQL", "System", Bind(SystemFunctions.SQL, repository, environment.Dispatcher), new Parameter(Value.STRING, "connection"), new Parameter(Value.STRING, "statement"));
        }
    }
}
