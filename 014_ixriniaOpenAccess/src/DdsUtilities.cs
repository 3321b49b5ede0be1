using System;
using System.Text;
using ixrinia.Communications;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
    /// <summary>
    /// Reads DDS keyword values, for example the "03 'Exit'" of CF03(03 'Exit'), the parameter list
    /// "&amp;ROW &amp;COL" of CSRLOC or "(*COLOR BLU) (*CHAR '...:::.:')" of WDWBORDER, and checks DDS
    /// names. Every parser starts at index, skips blanks and leaves index after what it read.
    /// </summary>
    public static class DdsUtilities
    {
        private const int MaxDdsNameLength = 10;

        /// <summary>
        /// The next parameter: the inside of a parenthesised group as written, a quoted string
        /// without its quotes, or a word up to a blank or parenthesis. Empty at the end.
        /// </summary>
        public static string ParseParameter(string value, ref int index)
        {
            if (value == null)
            {
                return string.Empty;
            }
            SkipBlanks(value, ref index);
            if (index >= value.Length)
            {
                return string.Empty;
            }

            if (value[index] == '(')
            {
                int start = ++index;
                int depth = 1;
                bool quoted = false;
                for (; index < value.Length; index++)
                {
                    char ch = value[index];
                    if (ch == '\'')
                    {
                        quoted = !quoted;
                    }
                    else if (!quoted && ch == '(')
                    {
                        depth++;
                    }
                    else if (!quoted && ch == ')' && --depth == 0)
                    {
                        break;
                    }
                }
                string group = value.Substring(start, index - start).Trim();
                if (index < value.Length)
                {
                    index++;
                }
                return group;
            }

            if (value[index] == '\'')
            {
                return ParseQuotedString(value, ref index);
            }

            return ParseWord(value, ref index);
        }

        /// <summary>
        /// A quoted string without its quotes, with '' read as one quote; an unquoted value is read
        /// as a word.
        /// </summary>
        public static string ParseQuotedString(string value, ref int index)
        {
            if (value == null)
            {
                return string.Empty;
            }
            SkipBlanks(value, ref index);
            if (index >= value.Length)
            {
                return string.Empty;
            }
            if (value[index] != '\'')
            {
                return ParseWord(value, ref index);
            }

            var text = new StringBuilder();
            for (index++; index < value.Length; index++)
            {
                if (value[index] == '\'')
                {
                    if (index + 1 < value.Length && value[index + 1] == '\'')
                    {
                        text.Append('\'');
                        index++;
                        continue;
                    }
                    index++;
                    break;
                }
                text.Append(value[index]);
            }
            return text.ToString();
        }

        /// <summary>
        /// The next token: a quoted string (without quotes) or a word such as &amp;WDWTITLE.
        /// </summary>
        public static string ParseToken(string value, ref int index)
        {
            return ParseQuotedString(value, ref index);
        }

        /// <summary>
        /// True, with index after it, when the next word is match; otherwise index stays.
        /// </summary>
        public static bool ParseMatch(string value, ref int index, string match)
        {
            int position = index;
            SkipBlanks(value, ref position);
            if (string.CompareOrdinal(value, position, match, 0, match.Length) != 0)
            {
                return false;
            }
            int end = position + match.Length;
            if (end < value.Length && !char.IsWhiteSpace(value[end]) && value[end] != '(' && value[end] != ')')
            {
                return false;
            }
            index = end;
            return true;
        }

        /// <summary>
        /// The response indicator that leads a keyword value ("03 'Exit'" gives 3), 0 when there is
        /// none; unparsed gets the rest. A number outside 01-99 is logged and gives 0.
        /// </summary>
        public static int ParseIndicator(string value, out string unparsed, ILogger logger)
        {
            unparsed = value ?? string.Empty;
            int index = 0;
            SkipBlanks(unparsed, ref index);
            int start = index;
            while (index < unparsed.Length && char.IsDigit(unparsed[index]))
            {
                index++;
            }
            if (index == start)
            {
                return 0;
            }

            int number = int.Parse(unparsed.Substring(start, index - start));
            unparsed = unparsed.Substring(index).Trim();
            if (number < 1 || number > 99)
            {
                logger?.Error("OA: Invalid indicator: " + number);
                return 0;
            }
            return number;
        }

        /// <summary>
        /// Sets the colour named by the next word (BLU, GRN, PNK, RED, TRQ, WHT, YLW).
        /// </summary>
        public static bool ParseColor(string value, ref int index, ref HostAttribute hostAttribute)
        {
            int position = index;
            HostColors color;
            switch (ParseWord(value, ref position))
            {
                case "BLU": color = HostColors.Blue; break;
                case "GRN": color = HostColors.Green; break;
                case "PNK": color = HostColors.Pink; break;
                case "RED": color = HostColors.Red; break;
                case "TRQ": color = HostColors.Turquoise; break;
                case "WHT": color = HostColors.White; break;
                case "YLW": color = HostColors.Yellow; break;
                default: return false;
            }
            hostAttribute.Color = color;
            index = position;
            return true;
        }

        /// <summary>
        /// Sets the display attribute named by the next word (BL, CS, HI, ND, PR, RI, UL). Nothing
        /// left to read counts as read.
        /// </summary>
        public static bool ParseDisplayAttribute(string value, ref int index, ref HostAttribute hostAttribute)
        {
            int position = index;
            SkipBlanks(value, ref position);
            if (position >= value.Length)
            {
                index = position;
                return true;
            }
            switch (ParseWord(value, ref position))
            {
                case "BL": hostAttribute.IsBlinking = true; break;
                case "CS": hostAttribute.IsColumnSeparators = true; break;
                case "HI": hostAttribute.IsHighIntensity = true; break;
                case "ND": hostAttribute.IsDisplay = false; break;
                case "PR": hostAttribute.IsProtected = true; break;
                case "RI": hostAttribute.IsReverseImage = true; break;
                case "UL": hostAttribute.IsUnderlined = true; break;
                default: return false;
            }
            index = position;
            return true;
        }

        /// <summary>
        /// The attributes as an attribute cell, which is how borders and window titles carry them.
        /// </summary>
        public static HostAttribute NormalizeAttributes(HostAttribute hostAttribute)
        {
            HostAttribute result = hostAttribute;
            result.IsAttribute = true;
            return result;
        }

        /// <summary>
        /// A DDS name has 1 to 10 characters: A-Z, $, # or @ first, then also 0-9 and _.
        /// </summary>
        public static bool ValidateDdsName(string name, out string message)
        {
            message = null;
            if (string.IsNullOrEmpty(name))
            {
                message = "A name is required.";
                return false;
            }
            if (name.Length > MaxDdsNameLength)
            {
                message = $"'{name}' is longer than {MaxDdsNameLength} characters.";
                return false;
            }
            for (int i = 0; i < name.Length; i++)
            {
                char ch = name[i];
                bool valid = (ch >= 'A' && ch <= 'Z') || ch == '$' || ch == '#' || ch == '@' || (i > 0 && ((ch >= '0' && ch <= '9') || ch == '_'));
                if (!valid)
                {
                    message = $"'{name}' is not a valid name: character '{ch}' is not allowed at position {i + 1}.";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An identifier made from a DDS name: characters other than letters, digits and _ become _,
        /// and a leading digit gets a _ before it.
        /// </summary>
        public static string CreateValidNameFromDdsName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "_";
            }
            var result = new StringBuilder(name.Length + 1);
            if (char.IsDigit(name[0]))
            {
                result.Append('_');
            }
            foreach (char ch in name)
            {
                result.Append(char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_');
            }
            return result.ToString();
        }

        private static void SkipBlanks(string value, ref int index)
        {
            while (index < value.Length && char.IsWhiteSpace(value[index]))
            {
                index++;
            }
        }

        private static string ParseWord(string value, ref int index)
        {
            SkipBlanks(value, ref index);
            int start = index;
            while (index < value.Length && !char.IsWhiteSpace(value[index]) && value[index] != '(' && value[index] != ')')
            {
                index++;
            }
            return value.Substring(start, index - start);
        }

        /// <summary>
        /// The meta info a control of a form generated from DDS shows. Nothing in the code says
        /// what a generated form changes in it, so the meta info of the control's class is kept.
        /// </summary>
        public static ixrinia.Objects.ObjectMetaInfo CustomizeMetaInfo(ixrinia.Objects.ObjectMetaInfo metaInfo)
        {
            return metaInfo;
        }
    }
}
