/*
 * Declares the Win32 entry points of user32, gdi32, kernel32 and shell32 that the program calls
 * through P/Invoke, with the constants, enums and structures whose layouts must match the native
 * ones byte for byte. Enums backed by byte map onto the BYTE fields of LOGFONT, so a whole LOGFONT
 * marshals as one block. Beyond the declarations there is little logic: the DeviceCap overload of
 * GetDeviceCaps, the RECT and SHFILEINFO constructors, LOGFONT.CreateEmpty, and VersionInfo.
 * VersionInfo fills an OSVERSIONINFO from GetVersionExW on NT and from Environment.OSVersion
 * elsewhere. GDI use pairs GetDC with ReleaseDC and selects back what SelectObject replaced before
 * releasing.
 */
using System;
using System.Runtime.InteropServices;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Win32 declarations (user32, gdi32, kernel32, shell32) shared by the parts, with the
    /// structures and constants that go with them.
    /// </summary>
    public static class Win32Pinvoke
    {
        #region constants

        /// <summary>
        /// Values for the dwFlags of TranslateCharsetInfo. They tell it whether lpSrc holds a
        /// character set, a code page or a font signature.
        /// </summary>
        public const uint TCI_SRCCHARSET = 1;
        public const uint TCI_SRCCODEPAGE = 2;
        public const uint TCI_SRCFONTSIG = 3;

        /// <summary>
        /// SHGetFileInfo flags. SHGFI_TYPENAME fills SHFILEINFO.szTypeName. With
        /// SHGFI_USEFILEATTRIBUTES and FILE_ATTRIBUTE_NORMAL, the call answers from the file name
        /// alone, so the file need not exist.
        /// </summary>
        public const uint SHGFI_TYPENAME = 0x000000400;
        public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        #endregion

        #region font enums

        /// <summary>LOGFONT weights (lfWeight is an int).</summary>
        public static class FontWeight
        {
            /// <summary>
            /// FW_DONTCARE leaves the weight to the font mapper. The named weights run in steps of
            /// 100, from 100 to 900.
            /// </summary>
            public const int FW_DONTCARE = 0;
            public const int FW_THIN = 100;
            public const int FW_EXTRALIGHT = 200;
            public const int FW_LIGHT = 300;
            public const int FW_NORMAL = 400;
            /// <summary>
            /// FW_REGULAR is an alias of FW_NORMAL (400). Normal and Bold below alias 400 and 700.
            /// </summary>
            public const int FW_REGULAR = 400;
            public const int FW_MEDIUM = 500;
            public const int FW_SEMIBOLD = 600;
            public const int FW_BOLD = 700;
            public const int FW_EXTRABOLD = 800;
            public const int FW_HEAVY = 900;
            public const int Normal = FW_NORMAL;
            public const int Bold = FW_BOLD;
        }

        /// <summary>
        /// Backed by byte to match LOGFONT.lfCharSet.
        /// </summary>
        public enum FontCharSet : byte
        {
            ANSI_CHARSET = 0,
            /// <summary>
            /// In a LOGFONT given to EnumFontFamiliesEx, DEFAULT_CHARSET lists the fonts of every
            /// charset.
            /// </summary>
            DEFAULT_CHARSET = 1,
            SYMBOL_CHARSET = 2,
            SHIFTJIS_CHARSET = 128,
            /// <summary>
            /// HANGEUL_CHARSET and HANGUL_CHARSET share the value 129. ToString on 129 may
            /// therefore give either name, so names don't round-trip reliably through this enum.
            /// </summary>
            HANGEUL_CHARSET = 129,
            HANGUL_CHARSET = 129,
            GB2312_CHARSET = 134,
            CHINESEBIG5_CHARSET = 136,
            OEM_CHARSET = 255,
            JOHAB_CHARSET = 130,
            HEBREW_CHARSET = 177,
            ARABIC_CHARSET = 178,
            GREEK_CHARSET = 161,
            TURKISH_CHARSET = 162,
            VIETNAMESE_CHARSET = 163,
            THAI_CHARSET = 222,
            EASTEUROPE_CHARSET = 238,
            RUSSIAN_CHARSET = 204,
            MAC_CHARSET = 77,
            BALTIC_CHARSET = 186,
        }

        public enum FontPrecision : byte
        {
            OUT_DEFAULT_PRECIS = 0,
            OUT_STRING_PRECIS = 1,
            OUT_CHARACTER_PRECIS = 2,
            OUT_STROKE_PRECIS = 3,
            OUT_TT_PRECIS = 4,
            OUT_DEVICE_PRECIS = 5,
            OUT_RASTER_PRECIS = 6,
            OUT_TT_ONLY_PRECIS = 7,
            OUT_OUTLINE_PRECIS = 8,
            OUT_SCREEN_OUTLINE_PRECIS = 9,
            OUT_PS_ONLY_PRECIS = 10,
        }

        /// <summary>
        /// The low four bits (CLIP_MASK, 0xF) hold a single precision value. The higher members are
        /// flags in the upper nibble: 16, 32, 64 and 128. For example, CLIP_DEFAULT_PRECIS combined
        /// with CLIP_LH_ANGLES is 16, which still fits the byte. The enum has no [Flags], so
        /// combined values print as numbers.
        /// </summary>
        public enum FontClipPrecision : byte
        {
            CLIP_DEFAULT_PRECIS = 0,
            CLIP_CHARACTER_PRECIS = 1,
            CLIP_STROKE_PRECIS = 2,
            CLIP_MASK = 0xf,
            CLIP_LH_ANGLES = 1 << 4,
            CLIP_TT_ALWAYS = 2 << 4,
            CLIP_DFA_DISABLE = 4 << 4,
            CLIP_EMBEDDED = 8 << 4,
        }

        /// <summary>
        /// Byte-backed to match lfQuality. Default, Draft and Proof alias the first three values.
        /// </summary>
        public enum FontQuality : byte
        {
            DEFAULT_QUALITY = 0,
            DRAFT_QUALITY = 1,
            PROOF_QUALITY = 2,
            NONANTIALIASED_QUALITY = 3,
            ANTIALIASED_QUALITY = 4,
            CLEARTYPE_QUALITY = 5,
            CLEARTYPE_NATURAL_QUALITY = 6,
            Default = DEFAULT_QUALITY,
            Draft = DRAFT_QUALITY,
            Proof = PROOF_QUALITY,
        }

        /// <summary>
        /// Pitch sits in the low bits and the family in the upper nibble; for example,
        /// VARIABLE_PITCH | FF_SWISS = 2 | 32 = 34. Family members are numbers, not independent
        /// bits. FF_MODERN (48) equals FF_ROMAN | FF_SWISS, so HasFlag(FF_ROMAN) is also true for a
        /// modern font. Compare (value &amp; FF_MASK) with the family instead.
        /// </summary>
        [Flags]
        public enum FontPitchAndFamily : byte
        {
            DEFAULT_PITCH = 0,
            FIXED_PITCH = 1,
            VARIABLE_PITCH = 2,
            MONO_FONT = 8,
            FF_DONTCARE = 0 << 4,
            FF_ROMAN = 1 << 4,
            FF_SWISS = 2 << 4,
            FF_MODERN = 3 << 4,
            FF_SCRIPT = 4 << 4,
            FF_DECORATIVE = 5 << 4,
            FF_MASK = 0xF0,
        }

        /// <summary>
        /// nIndex values for GetDeviceCaps. LOGPIXELSX and LOGPIXELSY give pixels per logical inch,
        /// the usual factor for turning point sizes into pixels with MulDiv.
        /// </summary>
        public enum DeviceCap
        {
            HORZRES = 8,
            VERTRES = 10,
            BITSPIXEL = 12,
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
        }

        /// <summary>
        /// Holds the same numbers as DeviceCap under a second type. The GetDeviceCaps overload
        /// takes DeviceCap, so a DeviceCaps value needs a cast to int or to DeviceCap.
        /// </summary>
        public enum DeviceCaps
        {
            HORZRES = DeviceCap.HORZRES,
            VERTRES = DeviceCap.VERTRES,
            BITSPIXEL = DeviceCap.BITSPIXEL,
            LOGPIXELSX = DeviceCap.LOGPIXELSX,
            LOGPIXELSY = DeviceCap.LOGPIXELSY,
        }

        /// <summary>
        /// These carry the same numbers as LOGPIXELSX (88) and LOGPIXELSY (90).
        /// </summary>
        public enum GettingDeviceCapFields
        {
            HORIZONTALDPI = 88,
            VERTICALDPI = 90,
        }

        /// <summary>
        /// Indices for GetSystemMetrics. Only these seven are named; any other metric must be
        /// passed as a cast number.
        /// </summary>
        public enum SystemMetric
        {
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1,
            SM_CXVSCROLL = 2,
            SM_CYHSCROLL = 3,
            SM_CYCAPTION = 4,
            SM_CXBORDER = 5,
            SM_CYBORDER = 6,
        }

        /// <summary>
        /// SMTO_ABORTIFHUNG makes SendMessageTimeout return at once when the target thread appears
        /// hung. SMTO_BLOCK keeps the caller from handling other messages while it waits.
        /// </summary>
        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
        }

        #endregion

        #region structures

        /// <summary>
        /// A class rather than a struct, so GetObject can take it by reference with [Out] and fill
        /// it in place. The marshalled layout is the 92-byte LOGFONTW: five ints (20 bytes), eight
        /// one-byte fields (8) and 32 UTF-16 characters (64).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            /// <summary>
            /// Marshalled as one byte to match the native BYTE. The default four-byte bool would
            /// shift every later field.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool lfItalic;
            [MarshalAs(UnmanagedType.U1)]
            public bool lfUnderline;
            [MarshalAs(UnmanagedType.U1)]
            public bool lfStrikeOut;
            public FontCharSet lfCharSet;
            public FontPrecision lfOutPrecision;
            public FontClipPrecision lfClipPrecision;
            public FontQuality lfQuality;
            public FontPitchAndFamily lfPitchAndFamily;
            /// <summary>
            /// An inline buffer of 32 UTF-16 characters, including the terminating null. At most 31
            /// characters of a face name survive marshalling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName = string.Empty;

            /// <summary>
            /// A LOGFONT with every field zero and an empty face name (any font of the charset).
            /// </summary>
            public static LOGFONT CreateEmpty()
            {
                // Height and weight stay 0, which leaves the size and the weight to the font
                // mapper.
                return new LOGFONT { lfCharSet = FontCharSet.DEFAULT_CHARSET };
            }
        }

        /// <summary>
        /// Matches TEXTMETRICW. With CharSet.Unicode, the char fields marshal as two-byte WCHAR, so
        /// the field order must stay as it is for GetTextMetrics to fill the struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TEXTMETRIC
        {
            public int tmHeight;
            public int tmAscent;
            public int tmDescent;
            public int tmInternalLeading;
            public int tmExternalLeading;
            public int tmAveCharWidth;
            public int tmMaxCharWidth;
            public int tmWeight;
            public int tmOverhang;
            public int tmDigitizedAspectX;
            public int tmDigitizedAspectY;
            public char tmFirstChar;
            public char tmLastChar;
            public char tmDefaultChar;
            public char tmBreakChar;
            public byte tmItalic;
            public byte tmUnderlined;
            public byte tmStruckOut;
            public byte tmPitchAndFamily;
            public byte tmCharSet;
        }

        /// <summary>
        /// The TEXTMETRIC fields followed by four extra fields. The leading part must stay
        /// identical to TEXTMETRIC.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NEWTEXTMETRIC
        {
            public int tmHeight;
            public int tmAscent;
            public int tmDescent;
            public int tmInternalLeading;
            public int tmExternalLeading;
            public int tmAveCharWidth;
            public int tmMaxCharWidth;
            public int tmWeight;
            public int tmOverhang;
            public int tmDigitizedAspectX;
            public int tmDigitizedAspectY;
            public char tmFirstChar;
            public char tmLastChar;
            public char tmDefaultChar;
            public char tmBreakChar;
            public byte tmItalic;
            public byte tmUnderlined;
            public byte tmStruckOut;
            public byte tmPitchAndFamily;
            public byte tmCharSet;
            public uint ntmFlags;
            public uint ntmSizeEM;
            public uint ntmCellHeight;
            public uint ntmAvgWidth;
        }

        /// <summary>
        /// Inline arrays of exactly four and two uints (16 and 8 bytes).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FONTSIGNATURE
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public uint[] fsUsb;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public uint[] fsCsb;
        }

        /// <summary>
        /// The per-font data that EnumFontFamiliesEx passes for TrueType fonts: the metrics, then
        /// the font signature.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NEWTEXTMETRICEX
        {
            public NEWTEXTMETRIC ntmTm;
            public FONTSIGNATURE ntmFontSig;
        }

        /// <summary>
        /// The font record passed to the EnumFontFamiliesEx callback. The three name buffers hold
        /// 64, 32 and 32 UTF-16 characters, each including the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ENUMLOGFONTEX
        {
            public LOGFONT elfLogFont;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string elfFullName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string elfStyle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string elfScript;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CHARSETINFO
        {
            public uint ciCharset;
            public uint ciACP;
            public FONTSIGNATURE fs;
        }

        /// <summary>
        /// Win32 RECT, with right and bottom exclusive. RECT(0, 0, 10, 5) covers 10 by 5 pixels.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
        }

        /// <summary>
        /// dwOSVersionInfoSize must be set before GetVersionExW. With the 128-character UTF-16
        /// buffer, the marshalled size is 5 × 4 + 128 × 2 = 276 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFO
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;

            /// <summary>
            /// The bool argument is ignored. It only selects a constructor that starts both strings
            /// empty rather than null.
            /// </summary>
            public SHFILEINFO(bool _)
            {
                hIcon = IntPtr.Zero;
                iIcon = 0;
                dwAttributes = 0;
                szDisplayName = string.Empty;
                szTypeName = string.Empty;
            }
        }

        /// <summary>
        /// Low-level keyboard hook data. dwExtraInfo is pointer-sized (ULONG_PTR), hence UIntPtr,
        /// so the layout holds in both 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public uint flags;
            public uint time;
            public UIntPtr dwExtraInfo;
        }

        #endregion

        #region functions

        /// <summary>
        /// EnumFontFamiliesEx calls this once per font. Returning nonzero continues the enumeration
        /// and zero stops it; lParam is passed through unchanged. The marshaller keeps the passed
        /// delegate alive only for the duration of the call.
        /// </summary>
        public delegate int EnumFontExDelegate(ref ENUMLOGFONTEX lpelfe, ref NEWTEXTMETRICEX lpntme, int FontType, IntPtr lParam);

        /// <summary>
        /// Computes nNumber × nNumerator / nDenominator with a 64-bit intermediate and rounds to
        /// nearest. For example, MulDiv(10, 96, 72) = 13 (13.33 rounded). It returns -1 on overflow
        /// or when nDenominator is 0.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int MulDiv(int nNumber, int nNumerator, int nDenominator);

        [DllImport("kernel32.dll")]
        public static extern uint GetACP();

        /// <summary>
        /// Milliseconds since system start as a 64-bit count, so it doesn't wrap after 49.7 days as
        /// GetTickCount does.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern ulong GetTickCount64();

        /// <summary>
        /// Private: callers go through VersionInfo, which sets the size field first.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetVersionExW")]
        private static extern bool GetVersionEx(ref OSVERSIONINFO osvi);

        /// <summary>
        /// The Windows version record (dwPlatformId 2 is VER_PLATFORM_WIN32_NT).
        /// </summary>
        public static OSVERSIONINFO VersionInfo
        {
            get
            {
                // A new record is built on every read. GetVersionExW only accepts the buffer when
                // the size field is set.
                var info = new OSVERSIONINFO { dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO)) };
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    GetVersionEx(ref info);
                }
                else
                {
                    // Off NT, the record comes from Environment.OSVersion. dwPlatformId takes the
                    // PlatformID number, dwBuildNumber stays 0 and szCSDVersion stays null.
                    info.dwPlatformId = (int)Environment.OSVersion.Platform;
                    info.dwMajorVersion = Environment.OSVersion.Version.Major;
                    info.dwMinorVersion = Environment.OSVersion.Version.Minor;
                }
                return info;
            }
        }

        /// <summary>
        /// dwFlags takes one of the TCI_ constants to say what lpSrc holds. The answer arrives in
        /// lpCs.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool TranslateCharsetInfo(ref uint lpSrc, out CHARSETINFO lpCs, uint dwFlags);

        /// <summary>
        /// A DC from GetDC must be returned with ReleaseDC for the same window. IntPtr.Zero gets
        /// the DC of the whole screen.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Returns the object that was selected before. That object should be selected back before
        /// the DC is released.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// The enum overload only casts to the int index of the native call.
        /// </summary>
        public static int GetDeviceCaps(IntPtr hdc, DeviceCap nIndex)
        {
            return GetDeviceCaps(hdc, (int)nIndex);
        }

        /// <summary>
        /// cbBuffer is the buffer size; for LOGFONT that is Marshal.SizeOf(typeof(LOGFONT)) = 92.
        /// With [Out] on the class, the marshaller copies the native result back into the object
        /// passed in.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetObjectW")]
        public static extern int GetObject(IntPtr hgdiobj, int cbBuffer, [Out] LOGFONT lpvObject);

        /// <summary>
        /// SetLastError keeps the error code, so after a false result Marshal.GetLastWin32Error
        /// tells why.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetTextMetricsW", SetLastError = true)]
        public static extern bool GetTextMetrics(IntPtr hdc, out TEXTMETRIC lptm);

        /// <summary>
        /// lpLogfont is a raw pointer. The caller marshals a LOGFONT into unmanaged memory and
        /// frees it after the call. Its lfCharSet and lfFaceName choose which fonts are listed.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumFontFamiliesExW")]
        public static extern int EnumFontFamiliesEx(IntPtr hdc, IntPtr lpLogfont, EnumFontExDelegate lpEnumFontFamExProc, IntPtr lParam, uint dwFlags);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetric smIndex);

        /// <summary>
        /// Returns a COLORREF laid out as 0x00BBGGRR, so red is the low byte.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetSysColor(int nIndex);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        /// <summary>
        /// An hwndChildAfter of IntPtr.Zero starts at the first child, and a null class or title
        /// matches any window. Passing the last result back in walks through all matches.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Returns 0 on failure or timeout, with the error in Marshal.GetLastWin32Error. The
        /// message result arrives in lpdwResult, and uTimeout is in milliseconds.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint SendMessageTimeout(IntPtr hWnd, uint Msg, uint wParam, uint lParam, SendMessageTimeoutFlags fuFlags, uint uTimeout, out uint lpdwResult);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, uint uMapType);

        /// <summary>
        /// Returns false and sets lprcDst to an empty rectangle when the two rectangles don't
        /// overlap.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool IntersectRect(out RECT lprcDst, ref RECT lprcSrc1, ref RECT lprcSrc2);

        [DllImport("user32.dll")]
        public static extern bool IsRectEmpty(ref RECT lprc);

        /// <summary>
        /// cbFileInfo must be Marshal.SizeOf(typeof(SHFILEINFO)). psfi is filled in place as uFlags
        /// asks.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        #endregion
    }
}
