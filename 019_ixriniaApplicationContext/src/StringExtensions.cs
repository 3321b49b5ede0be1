/*
 * Trims strings: surrounding double quotes are removed only when what remains is a URL, and one
 * trailing character is removed if it matches the given one.
 */
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext;

public static class StringExtensions
{
    public static string TrimQuotesFromUrls(this string value)
    {
        string strValue = value.Trim(['"']);
        if (!Validate.IsUrl(strValue))
        {
            return value;
        }

        return strValue;
    }

    public static string TrimLastCharacter(this string theString, char theChar)
    {
        // Removes at most one character, so "a;;" with ';' gives "a;".
        if (string.IsNullOrEmpty(theString) || theString[theString.Length - 1] != theChar)
        {
            return theString;
        }

        return theString.Substring(0, theString.Length - 1);
    }
}
