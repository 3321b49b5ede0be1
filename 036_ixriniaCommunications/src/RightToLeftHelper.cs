/*
 * Helpers for right-to-left text: code page checks, character classification and a run-based
 * reversal from logical to visual order. ReverseText cuts the text into runs with FindParagraph,
 * which groups characters by ClassifyChar. It prepends each run so the run order is reversed, and
 * reverses characters only inside runs that start with a right-to-left non-digit. The uint-array
 * helpers reverse or right-align a slice of cells in place, and the normalisation helpers fall
 * back to the input on failure.
 */
using System;
using System.Text;

namespace ixrinia.Communications
{
    public static class RightToLeftHelper
    {
        private const char CharNullByte = '▫';
        private enum CharGroup
        {
            RtlDigits, RtlOther,
            LtrLettersDigits, LtrOther
        }

        /// <summary>
        /// Plain equality checks against a fixed set of CCSIDs; any other value, including zero,
        /// returns false.
        /// </summary>
        public static bool IsArabicCodePage(int ccsid)
        {
            return(ccsid == 420 || ccsid == 425 || ccsid == 16804);
        }

        public static bool IsHebrewCodePage(int ccsid)
        {
            return(ccsid == 424 || ccsid == 12712);
        }

        public static bool IsRightToLeftCodePage(int ccsid)
        {
            return(IsArabicCodePage(ccsid) || IsHebrewCodePage(ccsid));
        }

        public static bool IsRightToLeftCharacter(char ch)
        {
            // U+200B counts as right-to-left here, so a string holding only that character is
            // treated as right-to-left text.
            if (ch == '\u200B')
                return true;

            if ((ch >= 0x0600 && ch <= 0x06FF) ||   // Arabic
                (ch >= 0x0750 && ch <= 0x077F) ||   // Arabic Supplement
                (ch >= 0x08A0 && ch <= 0x08FF) ||   // Arabic Extended-A
                (ch >= 0xFB50 && ch <= 0xFDCF) ||   // Arabic Presentation Forms-A
                (ch >= 0xFE70 && ch <= 0xFEFF) ||   // Arabic Presentation Forms-B
                (ch >= 0x10E60 && ch <= 0x10E7F) ||  // Rumi Numeral Symbols
                (ch >= 0x1EE00 && ch <= 0x1EEFF))    // Arabic Mathematical Alphabetic Symbols
            {
                return true;
            }

            if ((ch >= 0x0590 && ch <= 0x05FF) ||   // Hebrew
                (ch >= 0xFB1D && ch <= 0xFB4F))     // Hebrew Presentation Forms
            {
                return true;
            }

            return false;
        }

        public static bool IsRightToLeftString(string text)
        {
            // Null or empty text returns false; one matching character anywhere is enough.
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

        public static string ReverseText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var reversed = new StringBuilder();
            int start = 0;

            while (start < text.Length)
            {
                // Each call returns at least one character while start is inside the text, so the
                // loop always advances.
                int paragraphLength = FindParagraph(text, start);
                string paragraph = text.Substring(start, paragraphLength);
                char ch = paragraph[0];

                if (IsRightToLeftCharacter(ch) && !char.IsDigit(ch))
                {
                    char[] charArray = paragraph.ToCharArray();
                    Array.Reverse(charArray);
                    paragraph = new string(charArray);
                }

                // Example: Hebrew letters אב followed by " ab" split into the runs "אב", " " and
                // "ab". The first is reversed to "בא", and with each run inserted at the front the
                // result is "ab בא".
                reversed.Insert(0, paragraph);
                start += paragraphLength;
            }

            return reversed.ToString();
        }

        private static int FindParagraph(string text, int start)
        {
            int index;
            int length = text.Length;

            // A stretch of ▫ characters forms its own run, and failing that a stretch of
            // whitespace does.
            for (index = start; index < length && text[index] == '▫'; index++)
            {
                // Skip.
            }

            if (index > start)
                return index - start;

            while (index < length && char.IsWhiteSpace(text[index]))
            {
                ++index;
            }

            if (index > start)
                return index - start;

            if (index >= length)
                return index - start;

            // Whitespace is classed with left-to-right letters and digits, so a left-to-right run
            // swallows embedded spaces; trailing spaces are trimmed back off below and become a
            // separate whitespace run.
            CharGroup group = ClassifyChar(text[index++]);

            // Read the paragraph.

            while (index < length && ClassifyChar(text[index]) == group)
            {
                ++index;
            }

            // Trim trailing spaces.

            while (index > start && char.IsWhiteSpace(text[index - 1]))
            {
                --index;
            }

            return index - start;
        }

        private static CharGroup ClassifyChar(char ch)
        {
            // Right-to-left digits such as Arabic-Indic digits form their own group, so they split
            // from surrounding letters and ReverseText does not reverse them.
            if (RightToLeftHelper.IsRightToLeftCharacter(ch))
            {
                if (!char.IsDigit(ch))
                    return CharGroup.RtlOther;

                return CharGroup.RtlDigits;
            }

            if (char.IsLetterOrDigit(ch) || char.IsWhiteSpace(ch))
                return CharGroup.LtrLettersDigits;

            return CharGroup.LtrOther;
        }

        public static void ReversePS(uint[] ps, int offset, int length)
        {
            // Reverses ps[offset..offset+length) in place through a temporary copy; an
            // out-of-range slice throws from the first Array.Copy before ps changes.
            var subarray = new uint[length];
            Array.Copy(ps, offset, subarray, 0, length);
            Array.Reverse(subarray);
            Array.Copy(subarray, 0, ps, offset, length);
        }

        public static void ShiftTextRight(uint[] ps, int offset, int length)
        {
            int nulls = 0;
            uint asciiSpace = 32;
            uint asciiReversed = 1 << 30;

            // Counts trailing cells with bit 30 set, stopping at the first cell without it.
            for (int i = length - 1; i >= 0; --i)
            {
                if ((ps[offset + i] & asciiReversed) != asciiReversed)
                    break;
                ++nulls;
            }

            // Example: length 5 with the last two cells flagged gives nulls 2. Cells 0–2 move to
            // 2–4, and cells 0 and 1 keep their bits above 16, get 32 in the low 16 bits and gain
            // bit 30. If every cell is flagged, nothing moves and all cells are rewritten this
            // way.
            if (nulls > 0)
            {
                for (int i = length - 1; i >= nulls; --i)
                {
                    ps[offset + i] = ps[offset + i - nulls];
                }

                for (int i = 0; i < nulls; ++i)
                {
                    ps[offset + i] = (ps[offset + i] & ~0xFFFFU) | asciiSpace | asciiReversed;
                }
            }
        }

        public static string ToCommonForm(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Compatibility composition (NFKC); any exception returns the input unchanged.
            try
            {
                return text.Normalize(NormalizationForm.FormKC);
            }
            catch
            {
                return text;
            }
        }

        public static string ToPresentationForm(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            try
            {
                return text.Normalize(NormalizationForm.FormC);
            }
            catch
            {
                return text;
            }
        }
    }
}
