using System;
using System.Linq;
using System.Text;

namespace ixrinia.Communications
{
    /// <summary>
    /// Helper class for Hebrew and Arabic (RTL)
    /// </summary>
    public static class RightToLeftHelper
    {
        /// <summary>
        /// This character stands for a null byte in display text. FindParagraph keeps a run of it
        /// as its own group.
        /// </summary>
        const char CharNullByte = '\u25AB';

        /// <summary>
        /// Test to see if the given CCSID is Arabic
        /// </summary>
        /// <param name="ccsid"></param>
        /// <returns></returns>
        public static bool IsArabicCodePage(int ccsid)
        {
            switch (ccsid)
            {
                case 420:   /* IBM-420, Current host code page for Arabic countries/regions */
                case 425:   /* IBM-425, Current host code page for Arabic countries/regions */
                case 16804: /* IBM-16804, Arabic (Bilingual) */
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Test to see if the given CCSID is Hebrew
        /// </summary>
        /// <param name="ccsid"></param>
        /// <returns></returns>
        public static bool IsHebrewCodePage(int ccsid)
        {
            switch (ccsid)
            {
                case 424:   /* IBM-424, Current host code page for Hebrew countries/regions */
                case 12712: /* IBM-12712, Hebrew (Bilingual) */
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Test to see if the given CCSID is RTL
        /// </summary>
        /// <param name="ccsid"></param>
        /// <returns></returns>
        public static bool IsRightToLeftCodePage(int ccsid)
        {
            return IsArabicCodePage(ccsid) || IsHebrewCodePage(ccsid);
        }

        /// <summary>
        /// Test to see if the given Unicode character is RTL
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsRightToLeftCharacter(char ch)
        {
            // Zero-width space counts as right-to-left here, so it joins RTL runs and keeps them
            // from splitting.
            if (ch == '\u200b')
                return true;

            /* Arabic, Arabic Supplement, Arabic Extended-A, PresentationForm-A, PresentationForm-B,
                Rumi Numeral Symbols, Arabic Math Alpha */
            if ((ch >= '\u0600' && ch <= '\u06ff')
                || (ch >= '\u0750' && ch <= '\u077f')
                || (ch >= '\u08a0' && ch <= '\u08ff')
                || (ch >= '\ufb50' && ch <= '\ufdff')
                || (ch >= '\ufe70' && ch <= '\ufeff')
                || (ch >= 0x10e60 && ch <= 0x10e7f)
                || (ch >= 0x1ee00 && ch <= 0x1eeff))
            {
                return true;
            }

            /* Hebrew, Alphabetic PresentationForms */
            if ((ch >= '\u0590' && ch <= '\u05ff')
                || (ch >= '\ufb1d' && ch <= '\ufb4f'))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Test to see if the given string is RTL
        /// </summary>
        /// <remarks>
        /// RTL can be indicated by whether or not the string includes any RTL characters
        /// </remarks>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool IsRightToLeftString(string text)
        {
            if (text != null)
            {
                foreach (char ch in text)
                {
                    if (IsRightToLeftCharacter(ch))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This reorders text by splitting it into groups and prepending each group, so the group
        /// order is reversed. Only groups that start with a non-digit RTL character also have their
        /// characters reversed. LTR words and digit runs keep their inner order. For "abc אשר" the
        /// groups are "abc", " ", "אשר", and the output is the reversed Hebrew, then " ", then
        /// "abc". Null or empty input is returned as is.
        /// </summary>
        public static string ReverseText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            StringBuilder sb = new StringBuilder();
            int start = 0;
            while (start < text.Length)
            {
                // The length is at least 1 whenever start is within the text, so the loop always
                // advances.
                int len = FindParagraph(text, start);
                string sub = text.Substring(start, len);
                // The first character alone decides whether the whole group is reversed.
                char ch = sub[0];
                if (IsRightToLeftCharacter(ch) && !char.IsDigit(ch))
                {
                    char[] array = sub.ToCharArray();
                    Array.Reverse(array);
                    sub = new string(array);
                }
                sb.Insert(0, sub);
                start += len;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the length of the next group of text starting at the given index:
        /// a run of null bytes, a run of whitespace, or a run of characters of the same kind.
        /// Does not alter text contents.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        static int FindParagraph(string text, int start)
        {
            int index = start;
            int max = text.Length;
            char nullByte = RightToLeftHelper.CharNullByte;

            // skip leading nullbytes
            for (; index < max && text[index] == nullByte; index++)
                ;

            // if there were leading nullbytes, return that group
            if (index > start)
                return (index - start);

            // Skip over characters that match whitespace ruleset.
            while (index < max && char.IsWhiteSpace(text[index]))
                index++;

            // If there was whitespace, return that group.
            if (index > start)
                return (index - start);

            // At this point there is no beginning whitespace so
            // start over and determine the other case. In the case
            // for text like 'abc אשר 123 xyz', we want to split into these pieces...
            //     'abc', ' ', 'אשר', ' ', '123 xyz'
            if (index < max)
            {
                // The first non-space character fixes the group. ClassifyChar puts whitespace in
                // the LTR group, so "123 xyz" stays one group, and trailing spaces are trimmed
                // below.
                CharGroup group = ClassifyChar(text[index++]);
                while (index < max && ClassifyChar(text[index]) == group)
                    index++;
            }

            // Don't include trailing whitespace in our length.
            while (index > start && char.IsWhiteSpace(text[index - 1]))
                index--;

            return (index - start);
        }

        enum CharGroup
        {
            RtlDigits,
            RtlOther,
            LtrLettersDigits,
            LtrOther
        }

        /// <summary>
        /// RTL is tested before letters and digits, so an RTL digit falls in RtlDigits and never in
        /// the LTR group. Whitespace shares the LTR letters and digits group on purpose.
        /// </summary>
        static CharGroup ClassifyChar(char ch)
        {
            if (IsRightToLeftCharacter(ch))
            {
                return char.IsDigit(ch) ? CharGroup.RtlDigits : CharGroup.RtlOther;
            }

            if (char.IsLetterOrDigit(ch) || char.IsWhiteSpace(ch))
            {
                return CharGroup.LtrLettersDigits;
            }

            return CharGroup.LtrOther;
        }

        /// <summary>
        /// Change the direction in which a block of PS based text is processed
        /// Reverses: Gets the input buffer and reverse it in place
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public static void ReversePS(uint[] ps, int offset, int length)
        {
            // A temporary copy reverses only the slice from offset to offset plus length. The rest
            // of the array is left as it is.
            uint[] xlat = new uint[length];
            Array.Copy(ps, offset, xlat, 0, length);
            Array.Reverse(xlat);
            Array.Copy(xlat, 0, ps, offset, length);
        }

        /// <summary>
        /// Take a presentation space and shift all of the text to the right until all the spaces are gone from the right edge
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public static void ShiftTextRight(uint[] ps, int offset, int length)
        {
            // This counts trailing cells that have the 0x40000000 bit set, stopping at the first
            // cell without it.
            int count = 0;
            for (int ix = length - 1; ix >= 0; ix--)
            {
                if ((ps[offset + ix] & 0x40000000) != 0x40000000)
                {
                    break;
                }
                count++;
            }
            if (count > 0)
            {
                // The copy runs from the high end down, so each source cell is read before it is
                // overwritten.
                for (int ix = length - 1; ix >= count; ix--)
                {
                    ps[offset + ix] = ps[offset + ix - count];
                }
                for (int ix = 0; ix < count; ix++)
                {
                    // Cells vacated on the left keep their upper 16 bits, take character 32 in the
                    // low bits, and have the 0x40000000 bit set. For length 5 with 2 such trailing
                    // cells, cells 0 to 2 move to 2 to 4, and cells 0 and 1 become filler.
                    ps[offset + ix] = (ps[offset + ix] & 0xFFFF0000) | 32 | 0x40000000;
                }
            }
        }

        /// <summary>
        /// Convert presentation form of Unicode to common form.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ToCommonForm(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Normalize throws on invalid Unicode such as a lone surrogate. The input is then
            // returned unchanged.
            try
            {
                // Normalization form KC fully decomposes then recomposes
                // the incoming string using compatibility (to common) form.
                return text.Normalize(NormalizationForm.FormKC);
            }
            catch
            {
                return text;
            }
        }

        /// <summary>
        /// Converts common form of Unicode to presentation form.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ToPresentationForm(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // FormC only composes canonical equivalents, so compatibility forms removed by FormKC
            // are not brought back. Invalid input is returned unchanged.
            try
            {
                // Normalization form C decomposes incoming string then fully
                // recomposes the incoming string using canonical (to presentation) form.
                return text.Normalize(NormalizationForm.FormC);
            }
            catch
            {
                return text;
            }
        }
    }

}
