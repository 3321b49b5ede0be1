namespace ixrinia.Utilities
{
    using System;
    using System.Linq;

    /// <summary>
    /// Defines DBCS properties and methods.
    /// </summary>
    public class DBCS
    {
        #region Public Constants
        /// <summary>
        /// Character used in DBCS bitmaps to indicate shift in.
        /// </summary>
        public const char ShiftIn = '\xfffe';

        /// <summary>
        /// Character used in DBCS bitmaps to indicate shift out.
        /// </summary>
        public const char ShiftOut = '\xffff';

        /// <summary>
        /// Unicode double byte space character.
        /// </summary>
        public const char Space = '\x3000';

        /// <summary>
        /// Empty byte used in DBCS fields.
        /// </summary>
        public const char NullChar = '\0';
        #endregion

        #region Public members
        /// <summary>
        /// Gets the shift out character.
        /// </summary>
        public static char ShiftOutCharacter
        {
            get 
            { 
                return ShiftOut;
            }
        }

        /// <summary>
        /// Gets the shift in character.
        /// </summary>
        public static char ShiftInCharacter
        {
            get
            {
                return ShiftIn;
            }
        }

        /// <summary>
        /// Gets the space character.
        /// </summary>
        public static char SpaceCharacter
        {
            get
            {
                return Space;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Determines whether a Unicode character is a DBCS character.
        /// </summary>
        /// <param name="codePage">Code page to use for the character.</param>
        /// <param name="ch">Character to test for.</param>
        /// <returns>True if the character is a DBCS character.</returns>
        public static bool IsFullWidthCharacter(int codePage, char ch)
        {
            // Width is only asked of DBCS characters, so SO/SI and every single-byte character on
            // a host code page return false here.
            if (!DBCS.IsDBCSCharacter(codePage, ch))
                return false;

            // On Unicode code pages every character but SO/SI counts as DBCS, so the ranges below
            // pick out the ones that still take one cell.
            if (CodePage.IsUnicodeCodePage(codePage))
            {
                // Special cases.
                if (ch == ShiftOut || ch == ShiftIn)
                    return false;

                // Halfwidth.
                // Latin.
                if (ch >= '\x0000' && ch <= '\x00ff')
                    return false;

                // Thai.
                if (ch >= '\x0e01' && ch <= '\x0e5b')
                    return false;

                // Halfwidth Katakana.
                if (ch >= '\xff61' && ch <= '\xff9f')
                    return false;

                // Halfwidth Hangul.
                if (ch >= '\xffa0' && ch <= '\xffdc')
                    return false;

                // Halfwidth Symbols.
                if (ch >= '\xffe8' && ch <= '\xffee')
                    return false;

                // Euro.
                if (ch == '\x20ac')
                    return false;

                // Greek.
                if (ch >= '\x0391' && ch <= '\x03a9')
                    return false;

                // Further ranges and single characters that also take one cell on Unicode code
                // pages.
                if (ch >= '\x0374' && ch <= '\x03fb')
                    return false;

                if (ch >= '\x1f00' && ch <= '\x1ffe')
                    return false;

                if (ch >= '\x0400' && ch <= '\x04ff')
                    return false;

                if (ch == '\x130' || ch == '\x131' || ch == '\x11e' || ch == '\x11f' || ch == '\x15e' || ch == '\x15f' || ch == '\x20a4')
                    return false;

                // Slavic
                if (ch == '\x104' || ch == '\x105' || (ch >= '\x118' && ch <= '\x11b') || ch == '\x16e' || ch == '\x16f' ||
                    ch == '\x10c' || ch == '\x10d' || ch == '\x10f' || ch == '\x165' || ch == '\x139' || ch == '\x13a' ||
                    ch == '\x147' || ch == '\x148' || ch == '\x154' || ch == '\x155' || (ch >= '\x158' && ch <= '\x161') ||
                    ch == '\x17d' || ch == '\x17e')
                    return false;

                // Euro.
                if (ch == '\x152' || ch == '\x153' || ch == '\x20a3')
                    return false;

                // Peseta symbol.
                if (ch == '\x20a7')
                    return false;

                // Lira symbol.
                if (ch == '\x20a4')
                    return false;
            }

            // On a host code page every DBCS character is full width.
            return true;
        }

        /// <summary>
        /// Determines whether a Unicode character is a DBCS character.
        /// </summary>
        /// <param name="codePage">Code page use for the character.</param>
        /// <param name="ch">Character to test for.</param>
        /// <returns>True if the character is a DBCS character.</returns>
        public static bool IsDBCSCharacter(int codePage, char ch)
        {
            bool bUnsupported;

            // The markers are never DBCS characters, whatever the code page.
            if (ch == ShiftOutCharacter || ch == ShiftInCharacter)
                return false;

            // On Unicode code pages the cell count is left to IsFullWidthCharacter.
            if (CodePage.IsUnicodeCodePage(codePage))
                return true;

            try
            {
                // A nonzero high byte in the host code means a two-byte code, so 0x00C1 counts as
                // single byte and 0x4281 as double. The unchecked cast lets code page numbers
                // above 32767 wrap instead of throwing.
                if ((EBCDICTranscoders.UtoE(unchecked((short)codePage), ch, out bUnsupported) & 0xff00) != 0)
                    return true;
            }
            catch (ApplicationException)
            {
            }

            // A conversion that throws ApplicationException is treated as single byte.
            return false;
        }

        /// <summary>
        /// Convert a string into upper case.
        /// </summary>
        /// <param name="hostCodePage">Host code page to use.</param>
        /// <param name="str">String to convert to uppser case.</param>
        /// <returns>String converted to upper case.</returns>
        public static string ToUpperCase(int hostCodePage, string str)
        {
            // Only single-byte characters pass through char.ToUpper, which follows the current
            // culture. On a Unicode code page every character but SO/SI counts as DBCS, so the
            // text comes back unchanged. A null string throws.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (char ch in str)
            {
                if (!DBCS.IsDBCSCharacter(hostCodePage, ch))
                    sb.Append(char.ToUpper(ch));
                else
                    sb.Append(ch);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Calculates the length of a Unicode string in bytes.
        /// </summary>
        /// <param name="hostCodePage">Host code page.</param>
        /// <param name="text">Text containing the string to calculcate.</param>
        /// <returns>Number of bytes.</returns>
        public static int ByteLength(int hostCodePage, string text)
        {
            // Counts the SO and SI bytes around each DBCS run.
            return DBCS.ByteLength(hostCodePage, text, true);
        }

        /// <summary>
        /// Calculates the length of a Unicode string in bytes.
        /// </summary>
        /// <param name="codePage">Host code page.</param>
        /// <param name="text">Text to calculate.</param>
        /// <param name="bUseSOSI">Flag indicating whether to use SOSI or not.</param>
        /// <returns>Lenght of text in bytes.</returns>
        public static int ByteLength(int codePage, string text, bool bUseSOSI)
        {
            int iLen = 0;
            bool bStarted;

            // Null and empty both give zero.
            if (String.IsNullOrEmpty(text))
                return 0;

            // Form C composes a base letter and a combining mark into one character, so they count
            // once. Text holding SO/SI markers is measured as it stands.
            if (!text.Any(value => value == ShiftIn || value == ShiftOut))
                text = text.Normalize(System.Text.NormalizationForm.FormC);

            // Unicode code pages have no shift bytes, so the text counts as if already inside a
            // DBCS run.
            bStarted = CodePage.IsUnicodeCodePage(codePage) ? true : false;
            if (CodePage.IsUnicodeCodePage(codePage))
                bUseSOSI = false;

            foreach (char ch in text)
            {
                // Example on a host code page with SO/SI: "A", two DBCS characters, then "B" gives
                // 1 + 1 + 4 + 1 + 1 = 8 bytes; without SO/SI it is 6.
                if (DBCS.IsDBCSCharacter(codePage, ch))
                {
                    if (!bStarted)
                    {
                        if (bUseSOSI)
                        {
                            // One byte for the SO that opens the run.
                            iLen++;
                        }
                        bStarted = true;
                    }
                    // Since VS2003 will always convert DBCS, need to store 2 bytes.
                    iLen += 2;
                }
                else
                {
                    switch (ch)
                    {
                        // bit of a fudge for rich text special characters
                        // from the data dictionary for labels
                        case '\n':
                        // CR and LF add nothing and do not close a DBCS run.
                        case '\r':
                            continue;
                    }
                    if (bStarted)
                    {
                        if (bUseSOSI)
                        {
                            // One byte for the SI that closes the run.
                            iLen++;
                        }
                        bStarted = false;
                    }
                    iLen++;
                }
            }

            // Text that ends inside a run still needs its closing SI.
            if (bStarted && bUseSOSI)
            {
                iLen++;
            }

            return iLen;
        }

        /// <summary>
        /// Gets the length of a Unicode string in
        /// host characters.
        /// </summary>
        /// <param name="codePage">Host code code page.</param>
        /// <param name="text">Text containing the string to calculate.</param>
        /// <returns>Number of host characters.</returns>
        public static int UnicodeLength(int codePage, string text)
        {
            int iLen = 0;

            if (String.IsNullOrEmpty(text))
                return 0;

            // Same composition rule as ByteLength.
            if (!text.Any(value => value == ShiftIn || value == ShiftOut))
                text = text.Normalize(System.Text.NormalizationForm.FormC);

            foreach (char ch in text)
            {
                switch (ch)
                {
                    // bit of a fudge for rich text special characters
                    // from the data dictionary for labels.
                    case '\n':
                    case '\r':
                        continue;
                }
                // One cell per character and two for full width, so "A" followed by one full-width
                // character gives 3.
                iLen++;
                if (DBCS.IsFullWidthCharacter(codePage, ch))
                    iLen++;
            }

            return iLen;
        }
        #endregion
    }
}
