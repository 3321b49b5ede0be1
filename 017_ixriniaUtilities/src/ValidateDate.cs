/*
 * Checks whether text looks like a numeric date or like a date format pattern, taking the date
 * separator from the user's default locale and falling back to '/'. IsDate and IsDateFormat each
 * pull one token at a time from a private tokenizer, NextDateToken or NextFormatToken, into an
 * 82-char buffer that the tokenizer fills and ends with '\0'. An empty token ends the loop. Each
 * caller fixes the first separator it meets as the only separator allowed after that, counts day,
 * month, year and separator tokens, then judges those counts. IsDate returns a bool; IsDateFormat
 * returns one of the DF_ constants.
 */
using System;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A class to validate dates
    /// </summary>
    public class ValidateDate
    {
        /// <summary>
        /// The Date format completely invalid value.
        /// </summary>
        public const int DF_NONE = 0;

        /// <summary>
        /// The Date format incomplete value.
        /// </summary>
        public const int DF_INCOMPLETE = 1;

        /// <summary>
        /// The Date format complete value.
        /// </summary>
        public const int DF_COMPLETE = 2;

        /// <summary>
        /// A number's role comes only from its digit count: one digit counts as a day, two as a
        /// month and four as a year. So '12/12/2024' passes with two months and one year, while
        /// '123/1/2024' fails on its first token.
        /// </summary>
        public static bool IsDate(string text)
        {
            StringIterator pszInput = new StringIterator(text.ToCharArray());
            // Holds 81 token characters plus the '\0' that NextDateToken writes after them; the
            // tokenizer stops copying at offset 81, so the terminator always fits.
            var pszDateToken = new char[81 + 1];
            var pszDateSep = string.Empty;
            string pszLocalDateSep = null;
            // Set after each number and cleared after each separator, so a separator is only
            // accepted right after a number; '/1/12/2024' fails at its first token.
            bool fNeedSep = false;
            int cchToken;
            int cDay = 0, cMonth = 0, cYear = 0;
            int cSep = 0;

            // user default locale, date separator
            LocaleInfo.GetLocaleInfo(LocaleInfo.LOCALE_USER_DEFAULT, LocaleInfo.LOCALE_SDATE, out pszLocalDateSep, 5);
            if (string.IsNullOrEmpty(pszLocalDateSep))
            {
                pszLocalDateSep = "/";
            }

            NextDateToken(ref pszInput, pszDateToken, pszLocalDateSep);
            // The tokenizer writes an empty token once the input is used up, which ends this loop.
            while (pszDateToken[0] != '\0')
            {
                string token = pszDateToken.MakeString();

                if (string.CompareOrdinal(token, " ") == 0)
                {
                    // we don't care.
                }
                else if (string.IsNullOrEmpty(pszDateSep))
                {
                    // Before any separator has been seen, only '-', '/' or '.' can become the
                    // separator; any other token must be all digits.
                    if (string.CompareOrdinal(token, "-") != 0 && string.CompareOrdinal(token, "/") != 0 && string.CompareOrdinal(token, ".") != 0)
                    {
                        for (var iter = new StringIterator(pszDateToken); (bool)iter && (char)iter != '\0'; iter++)
                        {
                            if (!char.IsDigit((char)iter))
                            {
                                return false;
                            }
                        }

                        fNeedSep = true;
                        cchToken = token.Length;
                        // Lengths 3 and 5 or more are rejected outright, e.g. '123' or '20245'.
                        if (cchToken == 1)
                        {
                            cDay++;
                        }
                        else if (cchToken == 2)
                        {
                            cMonth++;
                        }
                        else if (cchToken == 4)
                        {
                            cYear++;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!fNeedSep)
                        {
                            return false;
                        }

                        // The first separator fixes the one that must be used for the rest of the
                        // text.
                        pszDateSep = token;
                        fNeedSep = false;
                        cSep++;
                    }
                }
                else if (string.CompareOrdinal(token, pszDateSep) == 0)
                {
                    if (!fNeedSep)
                    {
                        return false;
                    }

                    fNeedSep = false;
                    cSep++;
                }
                else
                {
                    // Once the separator is fixed, every other token must be all digits. So a
                    // second kind of separator, as in '1/12-2024', fails here because '-' is not a
                    // digit, and so does a doubled separator, because '//' arrives as one token.
                    for (var iter = new StringIterator(pszDateToken); (bool)iter && (char)iter != '\0'; iter++)
                    {
                        if (!char.IsDigit((char)iter))
                        {
                            return false;
                        }
                    }

                    fNeedSep = true;

                    cchToken = token.Length;
                    if (cchToken == 1)
                    {
                        cDay++;
                    }
                    else if (cchToken == 2)
                    {
                        cMonth++;
                    }
                    else if (cchToken == 4)
                    {
                        cYear++;
                    }
                    else
                    {
                        return false;
                    }
                }

                NextDateToken(ref pszInput, pszDateToken, pszLocalDateSep);
            }

            // A date needs exactly two separators; '1/12' fails here.
            if (cSep != 2)
            {
                return false;
            }

            // Exactly three numbers are required, so '1/12/2024/5' is rejected even though its
            // separator count is checked first.
            if (cDay + cMonth + cYear != 3)
            {
                return false;
            }

            // Two days are allowed because one-digit months count as days: '1/1/2024' passes,
            // '1/1/1' fails with three days, and '2024/2024/12' fails with two years.
            if (cDay > 2 || cYear > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Skips leading blanks, then copies one token into pszDateToken and moves the caller's
        /// iterator past it. A token is one of these: a run of one separator character, repeated
        /// locale separators, a run of digits, or a run of any other characters up to the next
        /// blank, separator or digit.
        /// </summary>
        private static void NextDateToken(ref StringIterator ppszBuffer, char[] pszDateToken, string pszLocaleDateSep)
        {
            StringIterator pszDateTokenIt = new StringIterator(pszDateToken);
            if ((char)ppszBuffer == ' ')
            {
                // Eat up any extra blanks
                while ((char)ppszBuffer == ' ')
                {
                    ppszBuffer++;
                }
            }

            if ((char)ppszBuffer == '/')
            {
                // A run of the same separator character forms a single token, so '//' reaches
                // IsDate as '//' and is rejected there.
                while (pszDateTokenIt.Offset < 81 && (char)ppszBuffer == '/')
                {
                    pszDateTokenIt.Value = (char)ppszBuffer++;
                    pszDateTokenIt++;
                }
            }
            else if ((char)ppszBuffer == '.')
            {
                while (pszDateTokenIt.Offset < 81 && (char)ppszBuffer == '.')
                {
                    pszDateTokenIt.Value = (char)ppszBuffer++;
                    pszDateTokenIt++;
                }
            }
            else if ((char)ppszBuffer == '-')
            {
                while (pszDateTokenIt.Offset < 81 && (char)ppszBuffer == '-')
                {
                    pszDateTokenIt.Value = (char)ppszBuffer++;
                    pszDateTokenIt++;
                }
            }
            else if (string.CompareOrdinal(ppszBuffer.ToString(), 0, pszLocaleDateSep, 0, pszLocaleDateSep.Length) == 0)
            {
                // This branch is only reached when the current character is not '/', '.' or '-'.
                // Each pass copies the whole locale separator and moves both iterators on by its
                // length.
                while (pszDateTokenIt.Offset < 81 && string.CompareOrdinal(ppszBuffer.ToString(), 0, pszLocaleDateSep, 0, pszLocaleDateSep.Length) == 0)
                {
                    pszDateTokenIt.Copy(pszLocaleDateSep);
                    pszDateTokenIt = pszDateTokenIt + pszLocaleDateSep.Length;
                    ppszBuffer = ppszBuffer + pszLocaleDateSep.Length;
                }
            }
            else if (char.IsDigit((char)ppszBuffer))
            {
                while (pszDateTokenIt.Offset < 81 && char.IsDigit((char)ppszBuffer))
                {
                    pszDateTokenIt.Value = (char)ppszBuffer++;
                    pszDateTokenIt++;
                }
            }
            else
            {
                // Collects characters that start no other kind of token; such a token holds no
                // digit and is never '-', '/' or '.', so IsDate rejects it in its digit check.
                while (pszDateTokenIt.Offset < 81 && (bool)ppszBuffer && (char)ppszBuffer != ' ' && (char)ppszBuffer != '/' && (char)ppszBuffer != '-' && (char)ppszBuffer != '.' && string.CompareOrdinal(ppszBuffer.ToString(), pszLocaleDateSep) != 0 && !char.IsDigit((char)ppszBuffer))
                {
                    pszDateTokenIt.Value = (char)ppszBuffer++;
                    pszDateTokenIt++;
                }
            }

            // When nothing was read, this writes '\0' at offset 0, giving the empty token that
            // stops the caller's loop.
            pszDateTokenIt.Value = '\0';
        }

        /// <summary>
        /// Accepts the field codes d or dd, m through mmmm, and yy or yyyy, in any letter case and
        /// any order. Between them it accepts '-', '/', '.' or the locale separator.
        /// </summary>
        public static int IsDateFormat(string text)
        {
            StringIterator pszInput = new StringIterator(text.ToCharArray());
            var pszDateToken = new char[81 + 1];
            var pszDateSep = string.Empty;
            string pszLocalDateSep = null;
            bool fNeedSep = false;
            int cDay = 0, cMonth = 0, cYear = 0;
            int cSep = 0;

            // user default locale, date separator
            LocaleInfo.GetLocaleInfo(LocaleInfo.LOCALE_USER_DEFAULT, LocaleInfo.LOCALE_SDATE, out pszLocalDateSep, 5);
            if (string.IsNullOrEmpty(pszLocalDateSep))
            {
                pszLocalDateSep = "/";
            }

            NextFormatToken(ref pszInput, pszDateToken, pszLocalDateSep);
            while (pszDateToken[0] != '\0')
            {
                string token = pszDateToken.MakeString();

                if (string.IsNullOrEmpty(pszDateSep))
                {
                    // Unlike IsDate, the locale separator can also become the fixed separator
                    // here.
                    if (string.CompareOrdinal(token, "-") != 0 && string.CompareOrdinal(token, "/") != 0 && string.CompareOrdinal(token, ".") != 0 && string.CompareOrdinal(token, pszLocalDateSep) != 0)
                    {
                        if (string.Compare(token, "d", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "dd", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            cDay++;
                            fNeedSep = true;
                        }
                        else if (string.Compare(token, "m", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "mm", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "mmm", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "mmmm", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            cMonth++;
                            fNeedSep = true;
                        }
                        else if (string.Compare(token, "yy", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "yyyy", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            cYear++;
                            fNeedSep = true;
                        }
                        else
                        {
                            return DF_NONE;
                        }
                    }
                    else
                    {
                        // A separator must follow a field code; 'dd//mm' never gets here because
                        // '//' is one token that matches nothing and falls to DF_NONE.
                        if (!fNeedSep)
                        {
                            return DF_NONE;
                        }

                        pszDateSep = token;
                        fNeedSep = false;
                        cSep++;
                    }
                }
                else if (string.CompareOrdinal(token, pszDateSep) == 0)
                {
                    if (!fNeedSep)
                    {
                        return DF_NONE;
                    }

                    fNeedSep = false;
                    cSep++;
                }
                else if (string.Compare(token, "d", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "dd", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    cDay++;
                    fNeedSep = true;
                }
                else if (string.Compare(token, "m", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "mm", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "mmm", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "mmmm", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    cMonth++;
                    fNeedSep = true;
                }
                else if (string.Compare(token, "yy", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(token, "yyyy", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    cYear++;
                    fNeedSep = true;
                }
                else
                {
                    // Reached by unknown codes such as 'ddd' or 'yyy', and by any separator other
                    // than the first one, e.g. 'dd/mm-yyyy'.
                    return DF_NONE;
                }

                NextFormatToken(ref pszInput, pszDateToken, pszLocalDateSep);
            }

            // 'dd/mm' and 'mm/yyyy' give DF_INCOMPLETE, and 'dd/mm/yyyy' gives DF_COMPLETE. A
            // separator count of zero is also accepted, so 'dd mm yyyy' and 'ddmmyyyy' are
            // complete, because blanks are skipped and letter runs split into tokens. 'dd/mm yyyy'
            // has one separator and three fields, so it returns DF_NONE, as does a day and year
            // with no month.
            if (cDay == 1 && cMonth == 1 && cYear == 0)
            {
                if (cSep == 1 || cSep == 0)
                {
                    return DF_INCOMPLETE;
                }
            }
            else if (cDay == 0 && cMonth == 1 && cYear == 1)
            {
                if (cSep == 1 || cSep == 0)
                {
                    return DF_INCOMPLETE;
                }
            }
            else if (cDay == 1 && cMonth == 1 && cYear == 1)
            {
                if (cSep == 2 || cSep == 0)
                {
                    return DF_COMPLETE;
                }
            }

            return DF_NONE;
        }

        /// <summary>
        /// Tokenizes the same way as NextDateToken, except that runs of 'y', 'm' or 'd' in either
        /// case take the place of digit runs. So 'DDmmYYYY' yields three tokens, while a mixed-case
        /// run such as 'dD' stays one token.
        /// </summary>
        private static void NextFormatToken(ref StringIterator ppszBuffer, char[] pszFormatToken, string pszLocaleDateSep)
        {
            StringIterator pszFormatTokenIt = new StringIterator(pszFormatToken);
            if ((char)ppszBuffer == ' ')
            {
                // Eat up any extra blanks
                while ((char)ppszBuffer == ' ')
                {
                    ppszBuffer++;
                }
            }

            if ((char)ppszBuffer == '/')
            {
                while (pszFormatTokenIt.Offset < 81 && (char)ppszBuffer == '/')
                {
                    pszFormatTokenIt.Value = (char)ppszBuffer++;
                    pszFormatTokenIt++;
                }
            }
            else if ((char)ppszBuffer == '.')
            {
                while (pszFormatTokenIt.Offset < 81 && (char)ppszBuffer == '.')
                {
                    pszFormatTokenIt.Value = (char)ppszBuffer++;
                    pszFormatTokenIt++;
                }
            }
            else if ((char)ppszBuffer == '-')
            {
                while (pszFormatTokenIt.Offset < 81 && (char)ppszBuffer == '-')
                {
                    pszFormatTokenIt.Value = (char)ppszBuffer++;
                    pszFormatTokenIt++;
                }
            }
            else if (string.CompareOrdinal(ppszBuffer.ToString(), 0, pszLocaleDateSep, 0, pszLocaleDateSep.Length) == 0)
            {
                while (pszFormatTokenIt.Offset < 81 && string.CompareOrdinal(ppszBuffer.ToString(), 0, pszLocaleDateSep, 0, pszLocaleDateSep.Length) == 0)
                {
                    pszFormatTokenIt.Copy(pszLocaleDateSep);
                    pszFormatTokenIt = pszFormatTokenIt + pszLocaleDateSep.Length;
                    ppszBuffer = ppszBuffer + pszLocaleDateSep.Length;
                }
            }
            else if (char.ToLower((char)ppszBuffer) == 'y')
            {
                while (pszFormatTokenIt.Offset < 81 && char.ToLower((char)ppszBuffer) == 'y')
                {
                    pszFormatTokenIt.Value = (char)ppszBuffer++;
                    pszFormatTokenIt++;
                }
            }
            else if (char.ToLower((char)ppszBuffer) == 'm')
            {
                while (pszFormatTokenIt.Offset < 81 && char.ToLower((char)ppszBuffer) == 'm')
                {
                    pszFormatTokenIt.Value = (char)ppszBuffer++;
                    pszFormatTokenIt++;
                }
            }
            else if (char.ToLower((char)ppszBuffer) == 'd')
            {
                while (pszFormatTokenIt.Offset < 81 && char.ToLower((char)ppszBuffer) == 'd')
                {
                    pszFormatTokenIt.Value = (char)ppszBuffer++;
                    pszFormatTokenIt++;
                }
            }
            else
            {
                // Collects characters that start no other kind of token; the result matches no
                // field code or separator, so IsDateFormat returns DF_NONE for it.
                while (pszFormatTokenIt.Offset < 81 && (bool)ppszBuffer && (char)ppszBuffer != ' ' && (char)ppszBuffer != '/' && (char)ppszBuffer != '-' && (char)ppszBuffer != '.' && string.CompareOrdinal(ppszBuffer.ToString(), 0, pszLocaleDateSep, 0, pszLocaleDateSep.Length) != 0 && char.ToLower((char)ppszBuffer) != 'y' && char.ToLower((char)ppszBuffer) != 'm' && char.ToLower((char)ppszBuffer) != 'd')
                {
                    pszFormatTokenIt.Value = (char)ppszBuffer++;
                    pszFormatTokenIt++;
                }
            }

            // An empty token here means the input is used up, and IsDateFormat stops reading.
            pszFormatTokenIt.Value = '\0';
        }
    }
}
