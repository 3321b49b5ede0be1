/*
 * Type-test built-ins that each examine args[0] and return a boolean Value. Any type they do not
 * handle gives false, so none of them returns an error. Only IsDate, IsNumeric and IsURL parse or
 * validate string text. The others look at the Value's type and, for strings and arrays, at their
 * length. Unlike the rest, IsNumeric also takes the runtime environment, which it queries for the
 * number separators to use.
 */
using System;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
namespace ixrinia.ApplicationContext.Builtin
{
    public class InspectionFunctions
    {
        public static ixrinia.Objects.Value IsDate(FunctionArguments args)
        {
            Value result = Objects.Value.From(false);
            // Native date values count as dates. Strings count when DateTimeConverter parses them,
            // with or without a time part, and the parsed value is then discarded.
            if (args[0].IsDateTime)
            {
                result = Objects.Value.From(true);
            }
            else if (args[0].Type == ixrinia.Objects.Value.vType.String)
            {
                DateTimeResult eResult;
                System.DateTime dt;
                eResult = DateTimeConverter.TryParse((string)args[0], out dt);
                if ((eResult == DateTimeResult.eOk) || (eResult == DateTimeResult.eOkWithoutTime))
                {
                    result = Objects.Value.From(true);
                }
            }
            return result;
        }
        public static ixrinia.Objects.Value IsEmpty(FunctionArguments args)
        {
            Value result = Objects.Value.From(false);
            switch (args[0].Type)
            {
                // Unknown, a zero-length String or FormattedString, and a null or zero-count array
                // are empty. Every other type gives false, including numeric zero.
                case ixrinia.Objects.Value.vType.Unknown:
                    result = Objects.Value.From(true);
                    break;
                case ixrinia.Objects.Value.vType.String:
                case ixrinia.Objects.Value.vType.FormattedString:
                    {
                        string pString = (string)args[0];
                        if (pString.Length == 0)
                        {
                            result = Objects.Value.From(true);
                        }

                    }
                    break;
                case ixrinia.Objects.Value.vType.Array:
                    {
                        ixrinia.Objects.VArray pArray = (ixrinia.Objects.VArray)args[0];
                        if (pArray == null || pArray.Count == 0)
                        {
                            result = Objects.Value.From(true);
                        }
                    }
                    break;
            }
            return result;
        }
        public static ixrinia.Objects.Value IsError(FunctionArguments args)
        {
            Value result = Objects.Value.From(false);
            if (args[0].Type == ixrinia.Objects.Value.vType.Error)
            {
                result = Objects.Value.From(true);
            }
            return result;
        }
        public static ixrinia.Objects.Value IsNull(FunctionArguments args)
        {
            Value result = Objects.Value.From(false);
            // Only the Unknown type counts as null. An empty string is therefore not null here,
            // although IsEmpty reports it as empty.
            if (args[0].Type == ixrinia.Objects.Value.vType.Unknown)
            {
                result = Objects.Value.From(true);
            }
            return result;
        }
        public static ixrinia.Objects.Value IsNumeric(ixrinia.Runtime.IRuntimeEnvironment runtimeEnvironment, FunctionArguments args)
        {
            Value result = Objects.Value.From(false);
            // Values already of a numeric type pass at once. Only String values are parsed, and
            // any other type gives false.
            if (args[0].IsNumeric)
            {
                result = Objects.Value.From(true);
            }
            else if (args[0].Type == Value.vType.String)
            {
                string number = (string)args[0];
                Value activeForm;
                string decSymbol, digitSymbol;
                // The separators come from the active form when evaluating "App.ActiveForm" yields
                // an object implementing IScreen, so the text is checked against that screen's
                // symbols. Otherwise the user's default locale supplies the decimal and thousands
                // marks.
                if (runtimeEnvironment.TryCalculateText("App.ActiveForm", out activeForm) && activeForm.IsObject && (Value.Converter.ToObject(activeForm) is ixrinia.Fields.IScreen))
                {
                    ixrinia.Fields.IScreen frm = (ixrinia.Fields.IScreen)Value.Converter.ToObject(activeForm);
                    decSymbol = frm.DecimalSymbol;
                    digitSymbol = frm.DigitGroupingSymbol;
                }
                else
                {
                    RegionInfo info = new RegionInfo(Locale.UserDefaultLCID);
                    decSymbol = info.Decimal;
                    digitSymbol = info.Thousand;
                }
                if (ixrinia.Utilities.Validate.IsNumber(number, decSymbol, digitSymbol))
                {
                    result = Objects.Value.From(true);
                }
            }
            return result;
        }
        public static ixrinia.Objects.Value IsSpaces(FunctionArguments args)
        {
            Value result = Objects.Value.From(false);
            if (args[0].Type == Value.vType.String)
            {
                // string.IsNullOrWhiteSpace treats a zero-length string as spaces too, so "" gives
                // true. Non-string types give false.
                result = Objects.Value.From(string.IsNullOrWhiteSpace((string)args[0]));
            }
            return result;
        }
        public static ixrinia.Objects.Value IsURL(FunctionArguments args)
        {
            Value result = Objects.Value.From(false);
            if (args[0].Type == Value.vType.String)
            {
                if (ixrinia.Utilities.Validate.IsUrl((string)args[0]))
                {
                    result = Objects.Value.From(true);
                }
            }
            return result;
        }
    }
}
