using System;
using System.Drawing;
using System.Runtime.InteropServices;

using ixrinia.Utilities;
using static ixrinia.Utilities.Win32Pinvoke;

namespace ixrinia.Common
{
    public partial class ResourceCache
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetTextExtentPoint32W")]
        private static extern bool GetTextExtentPoint32(IntPtr hdc, string lpString, int c, out Size lpSize);

        /// <summary>
        /// Creates (or reuses from the cache) a font for the LOGFONT. When its face does not exist
        /// for its character set, the face is replaced by the fallback font of that character set
        /// and pitch. The line argument is accepted like the file and line of the other wrappers
        /// and not used. Returns null when no font could be created.
        /// </summary>
        public static unsafe void* CreateFontFallback(LOGFONT plf, int iLine)
        {
            if (null == plf)
                return null;

            LOGFONT lf = new LOGFONT();
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LOGFONT)));
            try
            {
                // Works on a copy, so the caller's LOGFONT keeps the face it asked for.
                Marshal.StructureToPtr(plf, buffer, false);
                Marshal.PtrToStructure(buffer, lf);
                Marshal.DestroyStructure(buffer, typeof(LOGFONT));

                byte charset = (byte)lf.lfCharSet;
                if (String.IsNullOrEmpty(lf.lfFaceName) || !FontFallbackHelpers.FontExists(lf.lfFaceName, charset))
                {
                    string fallback = FontFallbackHelpers.FindFallbackFont(charset, (byte)lf.lfPitchAndFamily);
                    if (!String.IsNullOrEmpty(fallback))
                        lf.lfFaceName = fallback;
                }

                Marshal.StructureToPtr(lf, buffer, false);
                try
                {
                    return createFontIndirect(buffer.ToPointer(), null, iLine);
                }
                finally
                {
                    Marshal.DestroyStructure(buffer, typeof(LOGFONT));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The size of the first <paramref name="length"/> characters of the text in the font
        /// selected into the device context.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool _GetTextExtentPoint(IntPtr hDC, string text, int length, ref Size size)
        {
            if (String.IsNullOrEmpty(text) || length <= 0)
            {
                size = new Size();
                return true;
            }

            if (!GetTextExtentPoint32(hDC, text, Math.Min(length, text.Length), out Size extent))
                return false;

            size = extent;
            return true;
        }

        public static void clearAllResources()
        {
            ClearAllResources();
        }
    }
}
