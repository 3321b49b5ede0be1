/*
 * Locale built-ins that take a numeric locale identifier in args[0], reinterpret it as uint, and
 * read names or language IDs from LocaleInfo.
 */
using System;
using ixrinia.Objects;
using ixrinia.Utilities;
namespace ixrinia.ApplicationContext.Builtin
{
	public class InternationalFunctions
	{
        public static ixrinia.Objects.Value AbbrevLocale(FunctionArguments args)
        {
            Value result;

            string pResult = null;
            // A zero return from GetLocaleInfo means the lookup failed and yields an error.
            // Otherwise the name is returned upper-cased.
            if (LocaleInfo.GetLocaleInfo((uint)(int)args[0], 3, out pResult, 256) != 0)
            {
                result = Objects.Value.From(pResult.ToUpper());
            }
            else
            {
                result = Objects.Value.MakeError();
            }
            return result;
        }
        public static ixrinia.Objects.Value LangID(FunctionArguments args)
        {
            // Extracts the language ID from the locale ID and returns its primary part; SubLangID
            // below returns the sub-language part.
            return Objects.Value.From((long)LocaleInfo.PRIMARYLANGID(LocaleInfo.LANGIDFROMLCID((uint)(int)args[0])));
        }
        public static ixrinia.Objects.Value Locale(FunctionArguments args)
        {
            return Objects.Value.From(LocaleInfo.GetLocaleDescription((uint)(int)args[0]));
        }
        public static ixrinia.Objects.Value SubLangID(FunctionArguments args)
        {
            return Objects.Value.From((long)LocaleInfo.SUBLANGID(LocaleInfo.LANGIDFROMLCID((uint)(int)args[0])));
        }
	}
}
