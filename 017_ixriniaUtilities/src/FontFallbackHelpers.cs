/*
 * Queries installed GDI fonts through EnumFontFamiliesEx on a screen device context. Each public
 * lookup marshals a LOGFONT filter and a FONTENUMDATA block into unmanaged memory and passes the
 * block as lParam. The callback reads that block for each enumerated font, may change it, and
 * writes it back. After enumeration the caller reads the final FaceName and frees both blocks and
 * the DC in finally. The bool FindFallbackFont retries the single search with progressively
 * relaxed pitch bits, and the existence checks remember their answers in the static dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ixrinia.Utilities // Alias to ixrinia.Utilities
{
    public class FontFallbackHelpers
    {
        /// <summary>
        /// Caches both true and false results, so a missing font is not enumerated again; nothing
        /// here removes entries, so a result lasts for the process lifetime.
        /// </summary>
        public static Dictionary<(string FaceName, byte Charset), bool> s_FontExists = new Dictionary<(string FaceName, byte Charset), bool>();
        public static Dictionary<string, bool> s_TrueTypeFontExists = new Dictionary<string, bool>();

        #region Font Enumeration

        /// <summary>
        /// Passed between the enumerator and the callbacks: PitchAndFamily carries the requested
        /// bits in, and FaceName carries the chosen face out, empty until a callback sets it.
        /// </summary>
        private struct FONTENUMDATA
        {
            public string FaceName;
            public byte PitchAndFamily; // Win32Pinvoke.FontPitchAndFamily
        }

        /// <summary>
        /// Returning 1 continues the enumeration and returning 0 stops it. A font is skipped if it
        /// is vertical, or if its MONO_FONT or FIXED_PITCH bit differs from the request. A font
        /// whose FF_MASK family bits also match is taken and ends the search. Otherwise, the first
        /// font that passed the pitch tests is kept as the fallback.
        /// </summary>
        private static int FindFallbackCallback(ref Win32Pinvoke.ENUMLOGFONTEX lpelfe, ref Win32Pinvoke.NEWTEXTMETRICEX lpntme, int FontType, IntPtr lParam)
        {
            Win32Pinvoke.LOGFONT logFont = lpelfe.elfLogFont;
            Win32Pinvoke.NEWTEXTMETRIC ntmTm = lpntme.ntmTm;
            IntPtr lParamCopy = lParam;
            // The state lives in unmanaged memory between callbacks, so it is read back on every
            // call.
            FONTENUMDATA fontData = (FONTENUMDATA)Marshal.PtrToStructure(lParamCopy, typeof(FONTENUMDATA));

            try
            {
                // first priority is determined on the font is not a vertical font
                if (logFont.lfFaceName[0] == '@')
                {
                    // This is a vertical font; skip it.
                    return 1;
                }

                // second priority is determined on the pitch (mono)
                if ((fontData.PitchAndFamily & (byte)Win32Pinvoke.FontPitchAndFamily.MONO_FONT) != (ntmTm.tmPitchAndFamily & (byte)Win32Pinvoke.FontPitchAndFamily.MONO_FONT))
                {
                    // this font does not have matching font pitch
                    return 1;
                }

                // third priority is determined on the pitch (fixed)
                if ((fontData.PitchAndFamily & (byte)Win32Pinvoke.FontPitchAndFamily.FIXED_PITCH) != (ntmTm.tmPitchAndFamily & (byte)Win32Pinvoke.FontPitchAndFamily.FIXED_PITCH))
                {
                    // this font does not have matching font pitch
                    return 1;
                }

                // And finally, is the style closest to the face?
                if ((fontData.PitchAndFamily & (byte)Win32Pinvoke.FontPitchAndFamily.FF_MASK) == (ntmTm.tmPitchAndFamily & (byte)Win32Pinvoke.FontPitchAndFamily.FF_MASK))
                {
                    // A full family match overwrites any earlier fallback face.
                    fontData.FaceName = logFont.lfFaceName;

                    // we found a very good match
                    return 0;
                }

                // Only the first font that passes the pitch tests is kept; later partial matches
                // do not replace it.
                if (String.IsNullOrEmpty(fontData.FaceName)) // if we don't have a fallback font yet
                {
                    fontData.FaceName = logFont.lfFaceName;  // set this one as the best known value
                }
            }
            finally
            {
                // Runs on every return path, including the early skips, so the block always holds
                // the latest state. fDeleteOld is true so the string marshaled on the previous
                // call is freed before the new one is written.
                Marshal.StructureToPtr(fontData, lParamCopy, true);
            }

            // keep on enumerating but this one was not a great fit
            return 1;
        }


        /// <summary>
        ///  Find fallback font for specified charset and pitch and family
        /// </summary>
        /// <param name="charset">Font character set</param>
        public static string FindFallbackFont(byte charset, byte pitchAndFamily)
        {
            // The DC is released in finally whether or not enumeration succeeds.
            IntPtr hDC = Win32Pinvoke.GetDC(IntPtr.Zero);

            // Find a fallback font with the charset appropriate for the language.
            Win32Pinvoke.LOGFONT logFont = Win32Pinvoke.LOGFONT.CreateEmpty();
            // Only the charset is put into the filter, so enumeration is narrowed by character set
            // and not by face.
            logFont.lfCharSet = (Win32Pinvoke.FontCharSet)charset;
            IntPtr logFontPtr = Marshal.AllocHGlobal(Marshal.SizeOf(logFont));
            Marshal.StructureToPtr(logFont, logFontPtr, false);

            FONTENUMDATA fontData = new FONTENUMDATA();
            fontData.PitchAndFamily = pitchAndFamily;

            IntPtr fontDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FONTENUMDATA)));
            // fDeleteOld is false because the freshly allocated block holds nothing to free yet.
            Marshal.StructureToPtr(fontData, fontDataPtr, false);

            try
            {
                Win32Pinvoke.EnumFontFamiliesEx(hDC, logFontPtr, FindFallbackCallback, fontDataPtr, 0);
                // If no font passed the pitch tests, FaceName is still null and callers receive
                // null.
                fontData = (FONTENUMDATA)Marshal.PtrToStructure(fontDataPtr, typeof(FONTENUMDATA));
                return fontData.FaceName;
            }
            finally
            {
                // DestroyStructure frees the marshaled string inside each block, so it must run
                // before FreeHGlobal releases the block itself.
                Marshal.DestroyStructure(fontDataPtr, typeof(FONTENUMDATA));
                Marshal.FreeHGlobal(fontDataPtr);
                Marshal.DestroyStructure(logFontPtr, typeof(Win32Pinvoke.LOGFONT));
                Marshal.FreeHGlobal(logFontPtr);
                Win32Pinvoke.ReleaseDC(IntPtr.Zero, hDC);
            }
        }

        /// <summary>
        /// Tries up to four pitch combinations from strictest to loosest, and the first non-blank
        /// face wins. A fixed-pitch request tries MONO and FIXED, then MONO without FIXED, then
        /// FIXED without MONO, then neither. A request without FIXED_PITCH runs only the second and
        /// fourth searches.
        /// </summary>
        public static bool FindFallbackFont(byte bCharset, byte bPitchAndFamily, out string faceName)
        {
            faceName = null;

            int nPitchFamily = 0;
            string fallbackFont = null;

            if ((bPitchAndFamily & (byte)Win32Pinvoke.FontPitchAndFamily.FIXED_PITCH) != 0)
            {
                // Starting from the caller's byte keeps its family bits, so only the two pitch
                // bits change between attempts.
                nPitchFamily = bPitchAndFamily;
                nPitchFamily |= (int)Win32Pinvoke.FontPitchAndFamily.MONO_FONT;
                nPitchFamily |= (int)Win32Pinvoke.FontPitchAndFamily.FIXED_PITCH;
                // The int is cast back to byte because the extra bits were ORed in as int.
                fallbackFont = FindFallbackFont(bCharset, (byte)nPitchFamily);

                /* 1 */
                if (!String.IsNullOrWhiteSpace(fallbackFont))
                {
                    faceName = fallbackFont;
                    return true;
                }
            }

            nPitchFamily = bPitchAndFamily;
            nPitchFamily |= (int)Win32Pinvoke.FontPitchAndFamily.MONO_FONT;
            // Clearing FIXED_PITCH here allows proportional fonts that still have the MONO_FONT
            // bit.
            nPitchFamily &= ~(int)Win32Pinvoke.FontPitchAndFamily.FIXED_PITCH;
            fallbackFont = FindFallbackFont(bCharset, (byte)nPitchFamily);

            /* 2 */
            if (!String.IsNullOrWhiteSpace(fallbackFont))
            {
                faceName = fallbackFont;
                return true;
            }

            if ((bPitchAndFamily & (byte)Win32Pinvoke.FontPitchAndFamily.FIXED_PITCH) != 0)
            {
                nPitchFamily = bPitchAndFamily;
                nPitchFamily &= ~(int)Win32Pinvoke.FontPitchAndFamily.MONO_FONT;
                nPitchFamily |= (int)Win32Pinvoke.FontPitchAndFamily.FIXED_PITCH;
                fallbackFont = FindFallbackFont(bCharset, (byte)nPitchFamily);

                /* 3 */
                if (!String.IsNullOrWhiteSpace(fallbackFont))
                {
                    faceName = fallbackFont;
                    return true;
                }
            }

            nPitchFamily = bPitchAndFamily;
            nPitchFamily &= ~(int)Win32Pinvoke.FontPitchAndFamily.MONO_FONT;
            nPitchFamily &= ~(int)Win32Pinvoke.FontPitchAndFamily.FIXED_PITCH;
            // With both bits cleared, only fonts that have neither bit pass the callback's pitch
            // checks.
            fallbackFont = FindFallbackFont(bCharset, (byte)nPitchFamily);

            /* 4 */
            if (!String.IsNullOrWhiteSpace(fallbackFont))
            {
                faceName = fallbackFont;
                return true;
            }

            // faceName stays null when all attempts fail.
            return false;
        }

        #endregion

        #region TrueType Font

        /// <summary>
        /// Any font the filtered enumeration reports proves the face exists, so every callback
        /// records its face and enumeration continues.
        /// </summary>
        private static int FontExistsCallback(ref Win32Pinvoke.ENUMLOGFONTEX lpelfe, ref Win32Pinvoke.NEWTEXTMETRICEX lpntme, int FontType, IntPtr lParam)
        {
            Win32Pinvoke.LOGFONT logFont = lpelfe.elfLogFont;
            IntPtr lParamCopy = lParam;
            FONTENUMDATA fontData = (FONTENUMDATA)Marshal.PtrToStructure(lParamCopy, typeof(FONTENUMDATA));

            try
            {
                fontData.FaceName = logFont.lfFaceName;
            }
            finally
            {
                Marshal.StructureToPtr(fontData, lParamCopy, true);
            }

            // Keep on enumerating.
            return 1;
        }

        /// <summary>
        /// Check if a specific font exists.
        /// </summary>
        /// <param name="faceName">Font name to look for</param>
        /// <param name="charset">Font character set</param>
        public static bool FontExists(string faceName, byte charset)
        {
            // A cached answer for this face and charset pair skips the GDI enumeration entirely.
            if (s_FontExists.TryGetValue((faceName, charset), out var result))
                return result;

            IntPtr hDC = Win32Pinvoke.GetDC(IntPtr.Zero);

            Win32Pinvoke.LOGFONT logFont = Win32Pinvoke.LOGFONT.CreateEmpty();
            // Setting the face name limits enumeration to that face, so a non-blank result means
            // it exists in the given charset.
            logFont.lfFaceName = faceName;
            logFont.lfCharSet = (Win32Pinvoke.FontCharSet)charset;
            IntPtr logFontPtr = Marshal.AllocHGlobal(Marshal.SizeOf(logFont));
            Marshal.StructureToPtr(logFont, logFontPtr, false);

            FONTENUMDATA fontData = new FONTENUMDATA();
            IntPtr fontDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FONTENUMDATA)));
            Marshal.StructureToPtr(fontData, fontDataPtr, false);

            try
            {
                Win32Pinvoke.EnumFontFamiliesEx(hDC, logFontPtr, FontExistsCallback, fontDataPtr, 0);
                fontData = (FONTENUMDATA)Marshal.PtrToStructure(fontDataPtr, typeof(FONTENUMDATA));
                result = !string.IsNullOrWhiteSpace(fontData.FaceName);

                // The result is cached only after enumeration completes; if an exception is
                // thrown, nothing is cached.
                s_FontExists[(faceName, charset)] = result;
                return result;
            }
            finally
            {
                Marshal.DestroyStructure(fontDataPtr, typeof(FONTENUMDATA));
                Marshal.FreeHGlobal(fontDataPtr);
                Marshal.DestroyStructure(logFontPtr, typeof(Win32Pinvoke.LOGFONT));
                Marshal.FreeHGlobal(logFontPtr);
                Win32Pinvoke.ReleaseDC(IntPtr.Zero, hDC);
            }
        }

        /// <summary>
        /// Records a face only when the enumerated entry is TrueType, so the existence of
        /// non-TrueType variants does not count.
        /// </summary>
        private static int TrueTypeFontExistsCallback(ref Win32Pinvoke.ENUMLOGFONTEX lpelfe, ref Win32Pinvoke.NEWTEXTMETRICEX lpntme, int FontType, IntPtr lParam)
        {
            Win32Pinvoke.LOGFONT logFont = lpelfe.elfLogFont;
            IntPtr lParamCopy = lParam;
            FONTENUMDATA fontData = (FONTENUMDATA)Marshal.PtrToStructure(lParamCopy, typeof(FONTENUMDATA));

            try
            {
                if (FontType == 0x4) // Type == True Type
                    fontData.FaceName = logFont.lfFaceName;
            }
            finally
            {
                Marshal.StructureToPtr(fontData, lParamCopy, true);
            }

            // Keep on enumerating.
            return 1;
        }

        /// <summary>
        /// Check if a specific True Type font exists.
        /// </summary>
        /// <param name="faceName">Font name to look for</param>
        public static bool TrueTypeFontExists(string faceName)
        {
            // The cache is keyed by face name alone, since no charset is put into this filter.
            if (s_TrueTypeFontExists.TryGetValue(faceName, out var result))
                return result;

            IntPtr hDC = Win32Pinvoke.GetDC(IntPtr.Zero);

            Win32Pinvoke.LOGFONT logFont = Win32Pinvoke.LOGFONT.CreateEmpty();
            logFont.lfFaceName = faceName;
            IntPtr logFontPtr = Marshal.AllocHGlobal(Marshal.SizeOf(logFont));
            Marshal.StructureToPtr(logFont, logFontPtr, false);

            FONTENUMDATA fontData = new FONTENUMDATA();
            IntPtr fontDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FONTENUMDATA)));
            Marshal.StructureToPtr(fontData, fontDataPtr, false);

            try
            {
                Win32Pinvoke.EnumFontFamiliesEx(hDC, logFontPtr, TrueTypeFontExistsCallback, fontDataPtr, 0);
                fontData = (FONTENUMDATA)Marshal.PtrToStructure(fontDataPtr, typeof(FONTENUMDATA));
                result = !string.IsNullOrWhiteSpace(fontData.FaceName);

                // Stores false as well as true, so later calls for a face without a TrueType
                // variant skip enumeration.
                s_TrueTypeFontExists[faceName] = result;
                return result;
            }
            finally
            {
                Marshal.DestroyStructure(fontDataPtr, typeof(FONTENUMDATA));
                Marshal.FreeHGlobal(fontDataPtr);
                Marshal.DestroyStructure(logFontPtr, typeof(Win32Pinvoke.LOGFONT));
                Marshal.FreeHGlobal(logFontPtr);
                Win32Pinvoke.ReleaseDC(IntPtr.Zero, hDC);
            }
        }

        #endregion

    }


}
