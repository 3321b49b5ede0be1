/*
 * Turns plain text into HTML fragments for display. BuildHtmlString walks the text once: it
 * converts line breaks to <br>, ¶ to <p> and runs of spaces to non-breaking spaces, and it either
 * encodes every other character or hands it to a caller's function. EncodeTextWithMnumonic strips
 * ampersand markers, underlines the marked character and reports it as an access key, which
 * GetMnumonic returns on its own. GetDhtmlText makes the same line, paragraph and space
 * substitutions inside the string but leaves other characters unencoded.
 */
using System;
using System.Text;
using System.Web;

namespace obderio.Web.Helpers
{
    /// <summary>
    /// Helper methods for processing data to be displayed in HTML page
    /// </summary>
    public static class HtmlStringHelper
    {
        private const char PararagraphChar = '¶'; //182
        private const char NonBreakSpaceChar = '\u00A0'; //160

        /// <summary>
        /// Returns the character as-is, with no encoding. It fits the Func&lt;char, string&gt;
        /// parameter of BuildHtmlString, so markup characters pass through.
        /// </summary>
        public static string AllowHtml(char currentChar)
        {
            return Convert.ToString(currentChar);
        }

        /// <summary>
        /// Returns processed HTML text string.
        /// Private characters like hard space, end of line characters, etc. are processed 
        /// </summary>
        /// <param name="textToUpdate">Text to check for HTML suitability</param>
        public static string BuildHtmlString(this string textToUpdate)
        {
            return BuildHtmlString(textToUpdate, null);
        }

        /// <summary>
        /// Returns processed HTML text string.
        /// Private characters like hard space, end of line characters, etc. are processed 
        /// </summary>
        /// <param name="textToUpdate">Text to check for HTML suitability</param>
        /// <param name="extendedCharProcessingFunc">Override function for characters extended processing (be default HTML encoding is used)</param>
        public static string BuildHtmlString(this string textToUpdate, Func<char, string> extendedCharProcessingFunc)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < textToUpdate.Length; i++)
            {
                // A CRLF pair yields one <br>, and i++ skips its LF; a lone CR or LF is handled
                // below and gets its own <br>.
                if (textToUpdate.Substring(i).StartsWith("\r\n",StringComparison.Ordinal))
                {
                    sb.Append("<br>");
                    i++;
                    continue;
                }
                switch (textToUpdate[i])
                {
                    // A space becomes a non-breaking space when it starts the text or touches
                    // another space or U+00A0. So "a  b" keeps both gaps visible, while a single
                    // space between words stays breakable.
                    case ' ':
                        bool processAsNonBreakingSpace = false;
                        if (i == 0)
                        {
                            processAsNonBreakingSpace = true;
                        }
                        else if (((i < textToUpdate.Length - 1) && ((' ' == textToUpdate[i + 1]) || ((char)160 == textToUpdate[i + 1]))) ||
                            ((i > 0) && ((' ' == textToUpdate[i - 1]) || ((char)160 == textToUpdate[i - 1]))))
                        {
                            processAsNonBreakingSpace = true;
                        }

                        if (processAsNonBreakingSpace)
                        {
                            sb.Append(HttpUtility.HtmlEncode(NonBreakSpaceChar.ToString()));
                        }
                        else
                        {
                            sb.Append(textToUpdate[i]);
                        }
                        break;
                    // Each ¶ emits an opening paragraph tag; no closing </p> is written here.
                    case PararagraphChar:
                        sb.Append("<p>");
                        break;
                    case '\r':
                        sb.Append("<br>");
                        break;
                    case '\n':
                        sb.Append("<br>");
                        break;
                    default:
                        // Without an override the character is HTML-encoded, so "<" becomes
                        // "&lt;"; with an override, the function's output is appended unchanged.
                        if (extendedCharProcessingFunc == null)
                        {
                            sb.Append(HttpUtility.HtmlEncode(textToUpdate[i]));
                        }
                        else
                        {
                            sb.Append(extendedCharProcessingFunc(textToUpdate[i]));
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        public static string EncodeTextWithMnumonic(this string textToUpdate)
        {
            return EncodeTextWithMnumonic(textToUpdate, HttpUtility.HtmlEncode);
        }

        public static string EncodeTextWithMnumonic(this string textToUpdate, Func<string,string> htmlEncodeFunc)
        {
            string accessKey;
            return EncodeTextWithMnumonic(textToUpdate, htmlEncodeFunc, out accessKey);
        }

        /// <summary>
        /// A lone &amp; marks the next character as the access key, and &amp;&amp; stands for a
        /// literal ampersand. For example, "Save &amp;&amp; E&amp;xit" becomes "Save &amp;amp;
        /// E&lt;u&gt;x&lt;/u&gt;it" with accessKey "X". Empty or null text returns an empty string
        /// with no key.
        /// </summary>
        public static string EncodeTextWithMnumonic(this string textToUpdate, Func<string,string> htmlEncodeFunc, out string accessKey)
        {
            accessKey = string.Empty;
            if (string.IsNullOrEmpty(textToUpdate))
            {
                return string.Empty;
            }
            //first remove any double-ampersands, and noting the location of the jotkey indicator ampersand
            int pos = 0;
            var noJotkeyChar = -1;
            while (pos < textToUpdate.Length)
            {
                // Removing the & shifts the next character into pos, and pos++ then steps past it.
                // So the second & of a pair survives as literal text and is never read as a
                // marker. An & in the last position stays. If several single & appear, the last
                // one sets the key.
                if (('&' == textToUpdate[pos]) && (pos + 1 < textToUpdate.Length))
                {
                    if ('&' != textToUpdate[pos + 1])
                    {
                        noJotkeyChar = pos;
                    }
                    textToUpdate = textToUpdate.Substring(0, pos) + textToUpdate.Substring(pos + 1);
                }
                pos++;
            }
            if (-1 != noJotkeyChar)
            {
                accessKey = textToUpdate[noJotkeyChar].ToString().ToUpper();
                // The text on each side of the key passes through htmlEncodeFunc, while the key
                // character itself is placed between the <u> tags directly.
                textToUpdate = htmlEncodeFunc(textToUpdate.Substring(0, noJotkeyChar)) +
                    "<u>" + textToUpdate[noJotkeyChar] + "</u>" + htmlEncodeFunc(textToUpdate.Substring(noJotkeyChar + 1));
            }
            else
            {
                textToUpdate = htmlEncodeFunc(textToUpdate);
            }
            return textToUpdate;
        }

        public static string GetMnumonic(this string text)
        {
            string accessKey;
            EncodeTextWithMnumonic(text, HttpUtility.HtmlEncode, out accessKey);
            return accessKey;
        }

        /// <summary>
        /// Unlike BuildHtmlString, this edits the string in place and inserts the raw U+00A0
        /// character rather than an entity. Other characters, including &lt; and &amp;, are left as
        /// they are.
        /// </summary>
        public static string GetDhtmlText(this string text)
        {
            string textToUpdate = text;
            if (string.IsNullOrEmpty(textToUpdate))
            {
                return textToUpdate;
            }

            // The loop keeps scanning over inserted markup such as "<br>", but those characters
            // match no branch, so they pass through untouched.
            for (int i = 0; i < textToUpdate.Length; i++)
            {
                if (' ' == textToUpdate[i])
                {
                    bool processAsNonBreakingSpace = false;
                    if (i == 0)
                    {
                        processAsNonBreakingSpace = true;
                    }
                    else if (((i < textToUpdate.Length-1) && ((' ' == textToUpdate[i + 1]) || ((char)160 == textToUpdate[i + 1]))) ||
                        ((i > 0) && ((' ' == textToUpdate[i-1]) || ((char)160 == textToUpdate[i-1]))) )
                    {
                        processAsNonBreakingSpace = true;
                    }

                    if (processAsNonBreakingSpace)
                    {
                        textToUpdate = textToUpdate.Remove(i, 1);
                        textToUpdate = textToUpdate.Insert(i, "\u00A0");
                    }
                }
                else if ((char)182 == textToUpdate[i])
                {
                    textToUpdate = textToUpdate.Remove(i, 1);
                    textToUpdate = textToUpdate.Insert(i, "<p>");
                }
                else if ('\r' == textToUpdate[i])
                {
                    // A CR removes itself and any LF right after it, so CRLF, a lone CR and a lone
                    // LF each become one <br>.
                    textToUpdate = textToUpdate.Remove(i, 1);
                    if ((i < textToUpdate.Length) && ('\n' == textToUpdate[i]))
                    {
                        textToUpdate = textToUpdate.Remove(i, 1);
                    }
                    textToUpdate = textToUpdate.Insert(i, "<br>");
                }
                else if ('\n' == textToUpdate[i])
                {
                    textToUpdate = textToUpdate.Remove(i, 1);
                    textToUpdate = textToUpdate.Insert(i, "<br>");
                }
            }
            return textToUpdate;
        }
    }
}
