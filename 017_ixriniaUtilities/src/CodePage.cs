/*
 * Maps Windows OEM and ANSI code pages and EBCDIC CCSIDs to localized descriptions, Win32 charset
 * values and double-byte flags, using three static tables of CPDESC rows. The descriptions start
 * empty and are filled from string resources by LoadCodePageDesc, which most public lookups
 * trigger on first use through the s_CodePagesLoaded flag. Lookups scan a table linearly and take
 * the first match. Code-page-to-text, text-to-code-page and membership queries each come in OEM,
 * ANSI and EBCDIC variants. Charset translation and the validity checks fall back to the system
 * ANSI code page through Win32Pinvoke, and EBCDICCodePages filters the EBCDIC table through
 * IsValidECP.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.Generic;
using System.Security;
using ixrinia.Resources;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A utility class for the management and use of Win32 code pages and EBCDIC
    /// CCSIDs.
    /// </summary>
    public class CodePage
    {
        /// <summary>
        /// Several names share a value: CP_AUCP and CP_UCP are both 1200, HANGEUL_CHARSET and
        /// HANGUL_CHARSET are both 129, and CP_OEMCP and CP_INSTALLED are both 1. A lookup using
        /// either name of a pair therefore finds the same table rows.
        /// </summary>
        public const int CP_UNICODE = 65536;
        public const int CP_ECP = 0x0002;
        public const int CP_AUCP = 1200;
        /// <summary>
        /// CP_EUCP equals the CodePage of the last ECPDesc row. EBCDICCodePages drops that row
        /// unless CodePageOptions.Unicode is set, and IsUnicodeCodePage treats this value, along
        /// with 1200, as Unicode.
        /// </summary>
        public const int CP_EUCP = 13488;
        public const int CP_UCP = 1200;
        public const int ANSI_CHARSET = 0;
        public const int DEFAULT_CHARSET = 1;
        public const int SYMBOL_CHARSET = 2;
        public const int SHIFTJIS_CHARSET = 128;
        public const int HANGEUL_CHARSET = 129;
        public const int HANGUL_CHARSET = 129;
        public const int GB2312_CHARSET = 134;
        public const int CHINESEBIG5_CHARSET = 136;
        public const int OEM_CHARSET = 255;
        public const int JOHAB_CHARSET = 130;
        public const int HEBREW_CHARSET = 177;
        public const int ARABIC_CHARSET = 178;
        public const int GREEK_CHARSET = 161;
        public const int TURKISH_CHARSET = 162;
        public const int VIETNAMESE_CHARSET = 163;
        public const int THAI_CHARSET = 222;
        public const int EASTEUROPE_CHARSET = 238;
        public const int RUSSIAN_CHARSET = 204;
        public const int MAC_CHARSET = 77;
        public const int BALTIC_CHARSET = 186;
        public const int VER_PLATFORM_WIN32s = 0;
        public const int VER_PLATFORM_WIN32_WINDOWS = 1;
        /// <summary>
        /// Of the platform ids, only VER_PLATFORM_WIN32_NT is compared in this class: the IsValid
        /// methods skip their charset check when the OS reports it.
        /// </summary>
        public const int VER_PLATFORM_WIN32_NT = 2;
        public const int CP_ACP = 0;
        public const int CP_OEMCP = 1;
        /// <summary>
        /// CP_INSTALLED and CP_SUPPORTED are separate bits, so IsValid callers can pass either or
        /// both (3); the IsValid checks ignore any other bits.
        /// </summary>
        public const int CP_INSTALLED = 1;
        public const int CP_SUPPORTED = 2;

        /// <summary>
        /// Flags for EBCDICCodePages. Installed and Supported reuse the CP_INSTALLED and
        /// CP_SUPPORTED bits and Unicode equals CP_UNICODE, so values combine, e.g. Supported |
        /// Unicode.
        /// </summary>
        [Flags]
        public enum CodePageOptions
        {
            Installed = CP_INSTALLED,
            Supported = CP_SUPPORTED,
            Unicode = 65536,
        }

        /// <summary>
        /// Pairs a CCSID that has no ECPDesc row (CP1) with the ECPDesc code page that
        /// GetCorrectedECP substitutes for it (CP2).
        /// </summary>
        private struct ECPCORRECTION
        {
            public int CP1;
            public int CP2;
        }

        /// <summary>
        /// One table row. Text stays String.Empty until LoadCodePageDesc fills it from the Id
        /// resource. Charset holds one of the *_CHARSET constants, and Dbcs marks double-byte code
        /// pages. Because this is a struct, a row read through foreach is a copy, so only indexed
        /// writes change the table.
        /// </summary>
        public struct CPDESC
        {
            public string Text;
            public Strings Id;
            public int CodePage;
            public int Charset;
            public Boolean Dbcs;
        }

        /// <summary>
        /// OEM code-page rows, searched by code page or description in the OEM methods. The array
        /// reference is readonly, but its rows are mutable and are rewritten when the descriptions
        /// load.
        /// </summary>
        private static readonly CPDESC[] OEMCPDesc = new CPDESC[] {
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_437, CodePage = 437, Charset = ANSI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_737, CodePage = 737, Charset = GREEK_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_775, CodePage = 775, Charset = BALTIC_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_813, CodePage = 813, Charset = GREEK_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_819, CodePage = 819, Charset = ANSI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_850, CodePage = 850, Charset = ANSI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_851, CodePage = 851, Charset = GREEK_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_852, CodePage = 852, Charset = EASTEUROPE_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_855, CodePage = 855, Charset = RUSSIAN_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_857, CodePage = 857, Charset = TURKISH_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_858, CodePage = 858, Charset = ANSI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_860, CodePage = 860, Charset = ANSI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_861, CodePage = 861, Charset = ANSI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_863, CodePage = 863, Charset = ANSI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_865, CodePage = 865, Charset = ANSI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_866, CodePage = 866, Charset = RUSSIAN_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_869, CodePage = 869, Charset = GREEK_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_915, CodePage = 915, Charset = RUSSIAN_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_920, CodePage = 920, Charset = TURKISH_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_923, CodePage = 923, Charset = ANSI_CHARSET, Dbcs = false }
        };

        /// <summary>
        /// ANSI code-page rows. Order matters for GetACPCode(int), which returns the first row with
        /// a given charset. Row 1200 carries DEFAULT_CHARSET, so TranslateACPInfo resolves it
        /// through the system ANSI code page.
        /// </summary>
        private static readonly CPDESC[] ACPDesc = new CPDESC[] {
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_874, CodePage = 874, Charset = THAI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_932, CodePage = 932, Charset = SHIFTJIS_CHARSET, Dbcs = true },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_936, CodePage = 936, Charset = GB2312_CHARSET, Dbcs = true },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_949, CodePage = 949, Charset = HANGEUL_CHARSET, Dbcs = true },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_950, CodePage = 950, Charset = CHINESEBIG5_CHARSET, Dbcs = true },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1200, CodePage = 1200, Charset = DEFAULT_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1250, CodePage = 1250, Charset = EASTEUROPE_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1251, CodePage = 1251, Charset = RUSSIAN_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1252, CodePage = 1252, Charset = ANSI_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1253, CodePage = 1253, Charset = GREEK_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1254, CodePage = 1254, Charset = TURKISH_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1257, CodePage = 1257, Charset = BALTIC_CHARSET, Dbcs = false, },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1258, CodePage = 1258, Charset = VIETNAMESE_CHARSET, Dbcs = false },
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1361, CodePage = 1361, Charset = JOHAB_CHARSET, Dbcs = true }
        };

        /// <summary>
        /// EBCDIC CCSID rows, which also set the source and order of EBCDICCodePages. Several rows
        /// share a charset (930, 939, 1390 and 1399 are all SHIFTJIS_CHARSET). The final 13488 row
        /// carries DEFAULT_CHARSET, which sends TranslateECPInfo to its system fallback.
        /// </summary>
        private static readonly CPDESC[] ECPDesc = new CPDESC[] {
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_37, CodePage = 37, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_256, CodePage = 256, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_273, CodePage = 273, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_277, CodePage = 277, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_278, CodePage = 278, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_280, CodePage = 280, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_284, CodePage = 284, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_285, CodePage = 285, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_297, CodePage = 297, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_420, CodePage = 420, Charset = ARABIC_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_423, CodePage = 423, Charset = GREEK_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_500, CodePage = 500, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_838, CodePage = 838, Charset = THAI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_870, CodePage = 870, Charset = EASTEUROPE_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_871, CodePage = 871, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_875, CodePage = 875, Charset = GREEK_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_880, CodePage = 880, Charset = RUSSIAN_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_905, CodePage = 905, Charset = TURKISH_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_924, CodePage = 924, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_930, CodePage = 930, Charset = SHIFTJIS_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_933, CodePage = 933, Charset = HANGEUL_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_935, CodePage = 935, Charset = GB2312_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_937, CodePage = 937, Charset = CHINESEBIG5_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_939, CodePage = 939, Charset = SHIFTJIS_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1025, CodePage = 1025, Charset = RUSSIAN_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1026, CodePage = 1026, Charset = TURKISH_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1047, CodePage = 1047, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1112, CodePage = 1112, Charset = BALTIC_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1122, CodePage = 1122, Charset = BALTIC_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1130, CodePage = 1130, Charset = VIETNAMESE_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1140, CodePage = 1140, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1141, CodePage = 1141, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1142, CodePage = 1142, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1143, CodePage = 1143, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1144, CodePage = 1144, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1145, CodePage = 1145, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1146, CodePage = 1146, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1147, CodePage = 1147, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1148, CodePage = 1148, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1149, CodePage = 1149, Charset = ANSI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1153, CodePage = 1153, Charset = EASTEUROPE_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1154, CodePage = 1154, Charset = RUSSIAN_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1155, CodePage = 1155, Charset = TURKISH_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1160, CodePage = 1160, Charset = THAI_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1364, CodePage = 1364, Charset = JOHAB_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1371, CodePage = 1371, Charset = CHINESEBIG5_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1388, CodePage = 1388, Charset = GB2312_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1390, CodePage = 1390, Charset = SHIFTJIS_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_1399, CodePage = 1399, Charset = SHIFTJIS_CHARSET, Dbcs = true},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_4971, CodePage = 4971, Charset = GREEK_CHARSET, Dbcs = false},
            new CPDESC {Text = String.Empty, Id = Strings.CPDESC_ECP_13488, CodePage = 13488, Charset = DEFAULT_CHARSET, Dbcs = false}
        };

        /// <summary>
        /// Set by LoadCodePageDesc after all three tables have their Text filled. Nothing resets
        /// it, so later calls skip the load.
        /// </summary>
        static bool s_CodePagesLoaded = false;

        /// <summary>
        /// Checked in order by GetCorrectedECP. The CP1 values are distinct, and 1027, 1172 and
        /// 5035 all map to 939.
        /// </summary>
        private static readonly ECPCORRECTION[] ECPCorrections = new ECPCORRECTION[] {
            new ECPCORRECTION { CP1 = 833, CP2 = 933},
            new ECPCORRECTION { CP1 = 836, CP2 = 935},
            new ECPCORRECTION { CP1 = 290, CP2 = 930},
            new ECPCORRECTION { CP1 = 1027, CP2 = 939},
            new ECPCORRECTION { CP1 = 1172, CP2 = 939},
            new ECPCORRECTION { CP1 = 5026, CP2 = 930},
            new ECPCORRECTION { CP1 = 5035, CP2 = 939},
        };


        /// <summary>
        /// Wraps Win32Pinvoke.GetACP. Callers in this class cast the uint result to int before
        /// comparing it with table code pages.
        /// </summary>
        public static uint GetACP()
        {
            return Win32Pinvoke.GetACP();
        }

        /// <summary>
        /// Returns the loaded description of the OEM row with this code page, or text such as "999
        /// - Unsupported code page" when no row matches. A row whose Id is 0 would return an empty
        /// string.
        /// </summary>
        public static string GetOEMCPDesc(int iCodePage)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();

            foreach (var cp in OEMCPDesc)
            {
                if (iCodePage == cp.CodePage)
                {
                    return cp.Text;
                }
            }

            return String.Format("{0} - Unsupported code page", iCodePage);
        }

        /// <summary>
        /// Same lookup over ACPDesc, e.g. 1255, which has no row, yields "1255 - Unsupported code
        /// page".
        /// </summary>
        public static string GetACPDesc(int iCodePage)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();

            foreach (CPDESC cp in ACPDesc)
            {
                if (iCodePage == cp.CodePage)
                    return cp.Text;
            }

            return String.Format("{0} - Unsupported code page", iCodePage);
        }

        /// <summary>
        /// EBCDIC variant; the miss text says CCSID, e.g. "290 - Unsupported CCSID". Passing such a
        /// value through GetCorrectedECP first turns 290 into 930, which has a row.
        /// </summary>
        public static string GetECPDesc(int iCodePage)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();

            foreach (CPDESC cp in ECPDesc)
            {
                if (iCodePage == cp.CodePage)
                    return cp.Text;
            }

            return String.Format("{0} - Unsupported CCSID", iCodePage);
        }

        /// <summary>
        /// Reverse lookup: matches the whole description against the loaded Text with an ordinal,
        /// case-sensitive comparison. Text produced by GetOEMCPDesc for a listed code page
        /// round-trips; no match returns 0.
        /// </summary>
        public static int GetOEMCPCode(string pszDesc)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();

            foreach (CPDESC cp in OEMCPDesc)
            {
                if (String.CompareOrdinal(pszDesc, cp.Text) == 0)
                    return cp.CodePage;
            }


            return 0;
        }

        /// <summary>
        /// Same ordinal match over ACPDesc; a miss returns 0, which is also the value of CP_ACP.
        /// </summary>
        public static int GetACPCode(string pszDesc)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();

            foreach (CPDESC cp in ACPDesc)
            {
                if (String.CompareOrdinal(pszDesc, cp.Text) == 0)
                    return cp.CodePage;
            }


            return 0;
        }

        /// <summary>
        /// Returns the first ACPDesc code page whose charset matches, e.g. SHIFTJIS_CHARSET (128)
        /// gives 932 and DEFAULT_CHARSET gives 1200; an unmatched charset gives 0. Only Charset is
        /// read, so descriptions are not loaded here.
        /// </summary>
        public static int GetACPCode(int iCharset)
        {
            // ANSI_CHARSET is answered before the scan, which would otherwise reach the 1252 row;
            // the 0 returned equals CP_ACP.
            if (iCharset == ANSI_CHARSET)
                return 0;

            foreach (CPDESC cp in ACPDesc)
            {
                if (cp.Charset == iCharset)
                    return cp.CodePage;
            }


            return 0;
        }

        /// <summary>
        /// EBCDIC reverse lookup by exact ordinal description match; returns 0 when nothing
        /// matches.
        /// </summary>
        public static int GetECPCode(string pszDesc)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();

            foreach (CPDESC cp in ECPDesc)
            {
                if (String.CompareOrdinal(pszDesc, cp.Text) == 0)
                    return cp.CodePage;
            }


            return 0;
        }

        /// <summary>
        /// The membership tests ignore Text, yet still trigger the description load on the first
        /// call.
        /// </summary>
        public static bool IsOEMCP(int iCodePage)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();


            foreach (CPDESC cp in OEMCPDesc)
            {
                if (iCodePage == cp.CodePage)
                    return true;
            }

            return false;
        }

        public static bool IsACP(int iCodePage)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();


            foreach (CPDESC cp in ACPDesc)
            {
                if (iCodePage == cp.CodePage)
                    return true;
            }


            return false;
        }

        public static bool IsECP(int iCodePage)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();


            foreach (CPDESC cp in ECPDesc)
            {
                if (iCodePage == cp.CodePage)
                    return true;
            }


            return false;
        }

        /// <summary>
        /// Returns the Dbcs flag of the matching EBCDIC row, e.g. true for 930 and false for 37. A
        /// CCSID not in the table also gives false, so false does not mean the CCSID is known.
        /// </summary>
        public static bool IsDbcsECP(int iCodePage)
        {
            if (!s_CodePagesLoaded)
                LoadCodePageDesc();


            foreach (CPDESC cp in ECPDesc)
            {
                if (iCodePage == cp.CodePage)
                    return cp.Dbcs;
            }


            return false;
        }

        /// <summary>
        /// Maps a CCSID through ECPCorrections, e.g. 5026 becomes 930 and 1172 becomes 939. Any
        /// value not listed, including values that already have an ECPDesc row, is returned
        /// unchanged.
        /// </summary>
        public static int GetCorrectedECP(int iCodePage)
        {
            foreach (ECPCORRECTION corr in ECPCorrections)
            {
                if (corr.CP1 == iCodePage)
                    return corr.CP2;
            }


            return iCodePage;
        }

        /// <summary>
        /// Passes 0, which the overload replaces with the current ANSI code page.
        /// </summary>
        public static int GetDefaultECP()
        {
            return GetDefaultECP(0);
        }

        /// <summary>
        /// Finds the EBCDIC code page paired with an ANSI code page in
        /// LocaleInfo.FallbackLocaleInfo, defaulting to CCSID 37.
        /// </summary>
        public static int GetDefaultECP(int acp)
        {
            FALLBACKLOCALEINFO fallback = new FALLBACKLOCALEINFO();
        // An acp of 0 stands for the current ANSI code page, which is read from Win32 and cast
        // from uint.
        if (acp == 0)
        {
            acp = (int)GetACP();
        }
        //
        // Get default locale info given the ACP
        //
        foreach (FALLBACKLOCALEINFO loc in LocaleInfo.FallbackLocaleInfo)
        {
            // The first entry with this ANSI code page wins; later entries with the same value are
            // never seen.
            if (loc.iACP == acp)
            {
                fallback = loc;
                break;
            }
        }

        // When no entry matched, this reads the freshly constructed fallback. Either way, a value
        // of 0 yields CCSID 37.
        int iCP = fallback.Info.iEBCDICCP;

            // If we didn't get a valid CP from the fallback list just return CCSID 037
        if (iCP == 0)
            return 37;

        return iCP;
    }


    /// <summary>
    /// Returns the charset of the OEM row for this code page. If there is no such row, or the row's
    /// charset is DEFAULT_CHARSET, it asks Win32 TranslateCharsetInfo for the charset of the
    /// current ANSI code page, not of iCodePage. If that call fails, DEFAULT_CHARSET (1) is
    /// returned. For example, 866 gives RUSSIAN_CHARSET (204).
    /// </summary>
    public static int TranslateOEMCPInfo(int iCodePage)
    {
        // DEFAULT_CHARSET doubles as the not-found marker, so a row that stores it is treated like
        // a miss.
        int charset = CodePage.DEFAULT_CHARSET;

        if (!s_CodePagesLoaded)
            LoadCodePageDesc();

        foreach (CPDESC cp in OEMCPDesc)
        {
            if (iCodePage == cp.CodePage)
            {
                charset = cp.Charset;
                break;
            }
        }


        // If we still didn't find it just use the ACP charset values
        if (charset == CodePage.DEFAULT_CHARSET)
        {
            uint wCP = Win32Pinvoke.GetACP();
            Win32Pinvoke.CHARSETINFO ci;
            // TCI_SRCCODEPAGE makes the first argument a code page; ci is used only when the call
            // reports success.
            if (Win32Pinvoke.TranslateCharsetInfo(ref wCP, out ci, Win32Pinvoke.TCI_SRCCODEPAGE))
                charset = (int)ci.ciCharset;
        }

        return charset;
    }


    /// <summary>
    /// ACP variant of the same lookup and fallback. For example, 1251 gives 204, while 1200, stored
    /// with DEFAULT_CHARSET, resolves through the current ANSI code page.
    /// </summary>
    public static int TranslateACPInfo(int iCodePage)
    {
        int charset = CodePage.DEFAULT_CHARSET;

        if (!s_CodePagesLoaded)
            LoadCodePageDesc();

        foreach (CPDESC cp in ACPDesc)
        {
            if (iCodePage == cp.CodePage)
            {
                charset = cp.Charset;
                break;
            }
        }


        // If we still didn't find it just use the ACP charset values
        if (charset == CodePage.DEFAULT_CHARSET)
        {
            uint wCP = Win32Pinvoke.GetACP();
            Win32Pinvoke.CHARSETINFO ci;
            if (Win32Pinvoke.TranslateCharsetInfo(ref wCP, out ci, Win32Pinvoke.TCI_SRCCODEPAGE))
                charset = (int)ci.ciCharset;
        }

        return charset;
    }


    /// <summary>
    /// EBCDIC variant. For example, 935 gives GB2312_CHARSET (134), while 13488 and any unlisted
    /// CCSID resolve through the current ANSI code page.
    /// </summary>
    public static int TranslateECPInfo(int iCodePage)
    {
        int charset = CodePage.DEFAULT_CHARSET;

        if (!s_CodePagesLoaded)
            LoadCodePageDesc();

        foreach (CPDESC cp in ECPDesc)
        {
            if (iCodePage == cp.CodePage)
            {
                charset = cp.Charset;
                break;
            }
        }


        // If we still didn't find it just use the ACP charset values
        if (charset == CodePage.DEFAULT_CHARSET)
        {
            uint wCP = Win32Pinvoke.GetACP();
            Win32Pinvoke.CHARSETINFO ci;
            if (Win32Pinvoke.TranslateCharsetInfo(ref wCP, out ci, Win32Pinvoke.TCI_SRCCODEPAGE))
                charset = (int)ci.ciCharset;
        }

        return charset;
    }

    /// <summary>
    /// Lists the EBCDIC code pages that pass IsValidECP with CP_INSTALLED. Without the Unicode
    /// flag, the 13488 row is left out.
    /// </summary>
    public static IEnumerable<int> InstalledEBCDICCodePages()
    {
        return EBCDICCodePages(CodePageOptions.Installed);
    }

    /// <summary>
    /// Lazy iterator over ECPDesc in table order. Each enumeration re-runs the validity checks, and
    /// the descriptions load through IsValidECP on the first call.
    /// </summary>
    public static IEnumerable<int> EBCDICCodePages(CodePageOptions options)
    {
        foreach (var codePage in ECPDesc)
        {
            // The 13488 row is skipped unless CodePageOptions.Unicode is set.
            if (!options.HasFlag(CodePageOptions.Unicode) && (codePage.CodePage == CP_EUCP))
                continue;

            // Supported takes precedence: when both flags are set, only the CP_SUPPORTED check
            // runs, and with neither flag nothing is yielded.
            if (options.HasFlag(CodePageOptions.Supported))
            {
                if (IsValidECP(codePage.CodePage, CP_SUPPORTED))
                    yield return codePage.CodePage;
            }

            else if (options.HasFlag(CodePageOptions.Installed) && IsValidECP(codePage.CodePage, CP_INSTALLED))
                yield return codePage.CodePage;
        }
    }
    

    /// <summary>
    /// Reports whether an OEM code page is usable; it is false if the page has no OEMCPDesc row. A
    /// listed page is true unless the installed or supported bit is set and the platform is not NT.
    /// In that case its charset must be ANSI_CHARSET or equal the charset of the current ANSI code
    /// page.
    /// </summary>
    public static Boolean IsValidOEMCP(int iCodePage, ulong dwFlags)
        {
            // Read before the scan, even for code pages that turn out to be unlisted.
            var osVersionInfo = Win32Pinvoke.VersionInfo;

            if (!s_CodePagesLoaded)
                LoadCodePageDesc();

            foreach (CPDESC cp in OEMCPDesc)
            {
                if (cp.CodePage == iCodePage)
                {
                    // Either bit is enough. With dwFlags 0, the charset check is skipped and any
                    // listed page is valid.
                    if (CP_INSTALLED == (dwFlags & CP_INSTALLED) || CP_SUPPORTED == (dwFlags & CP_SUPPORTED))
                    {
                        if (osVersionInfo.dwPlatformId != VER_PLATFORM_WIN32_NT)
                        {
                            int iCharset = TranslateOEMCPInfo(iCodePage);
                            // Charset 0 (ANSI_CHARSET) is accepted whatever the current ANSI code
                            // page is.
                            if (iCharset == 0)
                                return true;

                            // For example, OEM 866 (204) is valid when the ANSI code page is 1251
                            // (204), and not valid on 1252 (0).
                            int iCharsetACP = TranslateACPInfo((int)GetACP());

                            return iCharset == iCharsetACP;
                        }
                    }


                    // Reached on NT, or when neither flag bit was given.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// ANSI variant of the same rule. On a non-NT system whose ANSI code page is 1252,
        /// IsValidACP(1250, CP_INSTALLED) compares 238 with 0 and returns false, while 1252 itself
        /// returns true.
        /// </summary>
        public static Boolean IsValidACP(int iCodePage, ulong dwFlags)
        {
            var osVersionInfo = Win32Pinvoke.VersionInfo;

            if (!s_CodePagesLoaded)
                LoadCodePageDesc();

            foreach (CPDESC cp in ACPDesc)
            {
                if (cp.CodePage == iCodePage)
                {
                    if (CP_INSTALLED == (dwFlags & CP_INSTALLED) || CP_SUPPORTED == (dwFlags & CP_SUPPORTED))
                    {
                        if (osVersionInfo.dwPlatformId != VER_PLATFORM_WIN32_NT)
                        {
                            int iCharset = TranslateACPInfo(iCodePage);
                            if (iCharset == 0)
                                return true;

                            int iCurrentACP = (int)GetACP();
                            int iCharsetACP = TranslateACPInfo(iCurrentACP);

                            return iCharset == iCharsetACP;
                        }
                    }


                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// EBCDIC variant, used by EBCDICCodePages. On non-NT, 930 (SHIFTJIS_CHARSET) passes only
        /// when the current ANSI code page's charset is also SHIFTJIS_CHARSET, as for 932.
        /// </summary>
        public static Boolean IsValidECP(int iCodePage, ulong dwFlags)
        {
            var osVersionInfo = Win32Pinvoke.VersionInfo;

            if (!s_CodePagesLoaded)
                LoadCodePageDesc();

            foreach (CPDESC cp in ECPDesc)
            {
                if (cp.CodePage == iCodePage)
                {
                    if (CP_INSTALLED == (dwFlags & CP_INSTALLED) || CP_SUPPORTED == (dwFlags & CP_SUPPORTED))
                    {
                        if (osVersionInfo.dwPlatformId != VER_PLATFORM_WIN32_NT)
                        {
                            int iCharset = TranslateECPInfo(iCodePage);
                            if (iCharset == 0)
                                return true;

                            int iCharsetACP = TranslateACPInfo((int)GetACP());

                            return iCharset == iCharsetACP;
                        }
                    }


                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills each row's Text from its Id resource, indexing the arrays so the struct rows are
        /// written in place; rows whose Id is 0 keep String.Empty. The flag is set only after all
        /// three tables are done, so if StringResource.Load throws, it stays false and the next
        /// lookup retries the whole load.
        /// </summary>
        private static void LoadCodePageDesc()
        {
            for (var i = 0; i < OEMCPDesc.Length; ++i)
            {
                if (OEMCPDesc[i].Id != 0)
                    OEMCPDesc[i].Text = StringResource.Load<Strings>(OEMCPDesc[i].Id);
            }

            for (var i = 0; i < ACPDesc.Length; ++i)
            {
                if (ACPDesc[i].Id != 0)
                    ACPDesc[i].Text = StringResource.Load<Strings>(ACPDesc[i].Id);
            }

            for (var i = 0; i < ECPDesc.Length; ++i)
            {
                if (ECPDesc[i].Id != 0)
                    ECPDesc[i].Text = StringResource.Load<Strings>(ECPDesc[i].Id);
            }

            s_CodePagesLoaded = true;
        }

        /// <summary>
        /// Indicates whether the specified code page is Unicode.
        /// </summary>
        /// <param name="codePage">Code page.</param>
        /// <returns></returns>
        public static bool IsUnicodeCodePage(int codePage)
        {
            // Only 1200 (CP_UCP, also CP_AUCP) and 13488 (CP_EUCP) count as Unicode; any other
            // value returns false.
            return (codePage == CodePage.CP_UCP) ||
                (codePage == CodePage.CP_EUCP);
        }
    }
}
