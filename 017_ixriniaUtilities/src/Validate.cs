using Microsoft.Win32;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A class to validate strings
    /// </summary>
    public class Validate
    {
        /// <summary>
        /// The max path len
        /// </summary>
        private const int MAXPATHLEN = 260;

        /// <summary>
        /// Check to see if string in an URL
        /// </summary>
        /// <param name="text">imput string</param>
        /// <returns>whether or not the string is an URL</returns>
        public static bool IsUrl(string text)
        {
            // Null and empty input is never a URL, so the registry is not queried for it.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // Known schemes are tried first through Url.Crack; the registry lookup below runs only
            // when none of them match.
            if (IsNewlookUrl(text))
            {
                return true;
            }

            if (IsBrowserUrl(text))
            {
                return true;
            }

            if (IsFTPUrl(text))
            {
                return true;
            }

            if (IsDDMUrl(text))
            {
                return true;
            }

            // At most MAXPATHLEN (260) characters are searched for the colon, so a scheme name can
            // be no longer than that.
            string str = text;
            if (str.Length > MAXPATHLEN)
            {
                str = str.Substring(0, MAXPATHLEN);
            }

            int colon = str.IndexOf(':');
            if (colon < 0)
            {
                return false;
            }
            // "foo:" and "foo: bar" are rejected: text must follow the colon with no space after
            // it.
            if (colon == str.Length - 1 || str[colon + 1] == ' ')
            {
                return false;
            }

            str = str.Substring(0, colon);
            // A scheme only counts when a class key with that name exists and has a "URL Protocol"
            // value.
            RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(str);
            if (key != null)
            {
                if (key.GetValue("URL Protocol") != null)
                {
                    // The index now moves through the full text, not the truncated copy, skipping
                    // up to two slashes of either kind after the colon.
                    colon++;
                    if (colon < text.Length)
                    {
                        if (text[colon] == '/' || text[colon] == '\\')
                        {
                            colon++;
                        }
                    }
                    if (colon < text.Length)
                    {
                        if (text[colon] == '/' || text[colon] == '\\')
                        {
                            colon++;
                        }
                    }
                    if (colon < text.Length && (text[colon] != ' ' && text[colon] != '/' && text[colon] != '\\'))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check if string is a browser URL
        /// This includes HTTP/HTTPS/FILE
        /// </summary>
        /// <param name="text">input string</param>
        /// <returns>whether or not the string is a browser URL</returns>
        public static bool IsBrowserUrl(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // Url.Crack returns null when it cannot parse the text, and that counts as not a URL.
            Url url = Url.Crack(text);
            if (url == null)
            {
                return false;
            }

            if (url.Scheme == UrlScheme.FILE ||
                 url.Scheme == UrlScheme.HTTP ||
                 url.Scheme == UrlScheme.HTTPS)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if string is a ddm URL
        /// </summary>
        /// <param name="text">input string</param>
        /// <returns>whether or not the string is a ddm URL</returns>
        public static bool IsDDMUrl(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Url url = Url.Crack(text);
            if (url == null)
            {
                return false;
            }

            if (url.Scheme == UrlScheme.DDM ||
                 url.Scheme == UrlScheme.DDMS)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if string is a file URL
        /// </summary>
        /// <param name="text">input string</param>
        /// <returns>whether or not the string is a file URL</returns>
        public static bool IsFileUrl(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Url url = Url.Crack(text);
            if (url == null)
            {
                return false;
            }

            if (url.Scheme != UrlScheme.FILE)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if string is a FTP URL
        /// </summary>
        /// <param name="text">input string</param>
        /// <returns>whether or not the string is a FTP URL</returns>
        public static bool IsFTPUrl(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Url url = Url.Crack(text);
            if (url == null)
            {
                return false;
            }

            if (url.Scheme == UrlScheme.FTP ||
                 url.Scheme == UrlScheme.FTPS)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if string is a newlook URL
        /// This includes TN5250/TN3270/NL5250/NL3270
        /// </summary>
        /// <param name="text">input string</param>
        /// <returns>whether or not the string is a newlook URL</returns>
        public static bool IsNewlookUrl(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Url url = Url.Crack(text);
            if (url == null)
            {
                return false;
            }

            // Terminal schemes in the NL and TN families for 5250 and 3270, plus their secure and
            // other variants.
            if (url.Scheme == UrlScheme.NL5250 ||
                 url.Scheme == UrlScheme.NL5250S ||
                 url.Scheme == UrlScheme.NL5250P ||
                 url.Scheme == UrlScheme.NL5250PS ||
                 url.Scheme == UrlScheme.TN5250 ||
                 url.Scheme == UrlScheme.TN5250S ||
                 url.Scheme == UrlScheme.NL5250SNA ||
                 url.Scheme == UrlScheme.NL3270 ||
                 url.Scheme == UrlScheme.NL3270S ||
                 url.Scheme == UrlScheme.TN3270 ||
                 url.Scheme == UrlScheme.TN3270S)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// check if the string contains all numeric characters
        /// also account for format and remove those if found
        /// unformatted numbers include for exmpl: 999A, 999d, 999.99/ 999.99/A1 999.99&
        /// </summary>
        /// <param name="text">input string</param>
        /// <param name="decimalSymbol">decimal symbol</param>
        /// <param name="thousandSymbol">thousand symbol</param>
        /// <returns>whether or not the string is numeric</returns>
        public static bool IsNumber(string text, string decimalSymbol, string thousandSymbol)
        {
            // Null text throws here, because TrimStart is called before any null check.
            string str = text.TrimStart();
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            // At most one sign or suffix is removed: a trailing CR or DR, or two trailing blanks
            // when the text starts with a blank, else one trailing space, '+', '-' or '%', else
            // one leading space, '+' or '-'.
            if (str.Length >= 3 &&
                 (str.EndsWith("CR", System.StringComparison.InvariantCultureIgnoreCase) ||
                   str.EndsWith("DR", System.StringComparison.InvariantCultureIgnoreCase)))
            {
                str = str.Substring(0, str.Length - 2);
            }
            else if (str.Length >= 3 && text[0] == ' ' && str.EndsWith("  "))
            {
                str = str.Substring(0, str.Length - 2);
            }
            else if (str.Length >= 2)
            {
                if (str.EndsWith(" ") ||
                     str.EndsWith("+") ||
                     str.EndsWith("-") ||
                     str.EndsWith("%"))
                {
                    str = str.Substring(0, str.Length - 1);
                }
                else
                {
                    if (str.StartsWith(" ") ||
                         str.StartsWith("+") ||
                         str.StartsWith("-"))
                    {
                        str = str.Substring(1);
                    }
                }
            }

            // Each remaining character must be a digit or appear somewhere in decimalSymbol or
            // thousandSymbol, and repeats are allowed, so "1.2.3" passes with "." as the decimal
            // symbol.
            for (int index = 0; index < str.Length; index++)
            {
                if (!char.IsDigit(str[index]) && decimalSymbol.IndexOf(str[index]) < 0 && thousandSymbol.IndexOf(str[index]) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// check if the string contains all numeric characters and is signed
        /// also account for format and remove those if found
        /// signed unformatted numbers include for exmpl: -999, -999-, -999.99+/-999.99+/-1 999.99-
        /// </summary>
        /// <param name="text">input string</param>
        /// <param name="decimalSymbol">decimal symbol</param>
        /// <param name="thousandSymbol">thousand symbol</param>
        /// <returns>whether or not the string is numeric</returns>
        public static bool IsSignedNumber(string text, string decimalSymbol, string thousandSymbol)
        {
            string str = text.TrimStart();
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            // Unlike IsNumber, '%' is not accepted, and a sign or suffix is required; for example
            // "999" fails while "999-" and "-999" pass.
            if (str.Length >= 3 &&
                 (str.EndsWith("CR", System.StringComparison.InvariantCultureIgnoreCase) ||
                   str.EndsWith("DR", System.StringComparison.InvariantCultureIgnoreCase)))
            {
                str = str.Substring(0, str.Length - 2);
            }
            else if (str.Length >= 3 && text[0] == ' ' && str.EndsWith("  "))
            {
                str = str.Substring(0, str.Length - 2);
            }
            else if (str.Length >= 2)
            {
                if (str.EndsWith(" ") ||
                     str.EndsWith("+") ||
                     str.EndsWith("-"))
                {
                    str = str.Substring(0, str.Length - 1);
                }
                else
                {
                    if (str.StartsWith(" ") ||
                         str.StartsWith("+") ||
                         str.StartsWith("-"))
                    {
                        str = str.Substring(1);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                // A single trimmed character has no room for a sign, so it is never a signed
                // number.
                return false;
            }

            for (int index = 0; index < str.Length; index++)
            {
                if (!char.IsDigit(str[index]) && decimalSymbol.IndexOf(str[index]) < 0 && thousandSymbol.IndexOf(str[index]) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// check if string is a valid:
        /// 1. Name: Same as javascript rule for identifier except that $ is not valid since $ is reserved by NW.
        /// Camel-case variables should start with an uppercase character.
        /// 2. CSS class: same as above except that - and space are also valid.
        /// </summary>
        /// <param name="text">input string</param>
        /// <param name="acceptedPunctuations">accepted punctuation chars</param>
        /// <returns>whether or not the string is valid</returns>
        public static bool IsValidDefault(string text, params char[] acceptedPunctuations)
        {
            // Null is invalid but the empty string is valid, so an empty name or class is
            // accepted.
            if (text == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            // Only the first character may not be a digit; digits later in the string are fine.
            if (char.IsDigit(text[0]))
            {
                return false;
            }

            for (int index = 0; index < text.Length; index++)
            {
                // Letters and digits follow char's Unicode rules, so non-ASCII letters also pass.
                if (!char.IsLetterOrDigit(text[index]) && text[index] != '_')
                {
                    var isAcceptedPunctuationFound = false;
                    var isSpaceAcceptedAndFound = false;
                    acceptedPunctuations.ForEach(x =>
                    {
                        if (text[index] == x)
                        {
                            isAcceptedPunctuationFound = true;
                            if (x == ' ')
                            {
                                isSpaceAcceptedAndFound = true;
                            }
                        }
                    });

                    // When space is an accepted character, a digit may not follow a space, so "a
                    // 1b" is rejected as a class list.
                    if (isSpaceAcceptedAndFound)
                    {
                        if (index + 1 < text.Length)
                        {
                            if (char.IsDigit(text[index + 1]))
                            {
                                return false;
                            }
                        }
                    }

                    if (!isAcceptedPunctuationFound)
                    {
                        return false;
                    }
                }
            }

            // The length limit is checked only after the character scan, so an over-long string
            // with a bad character fails at the scan instead.
            if (text.Length > 255)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Names allow only letters, digits and underscore.
        /// </summary>
        public static bool IsValidName(string text)
        {
            return IsValidDefault(text);
        }

        /// <summary>
        /// CSS classes also allow space and hyphen.
        /// </summary>
        public static bool IsValidCss(string text)
        {
            return IsValidDefault(text, ' ', '-');
        }
    }
}
