/*
 * Wraps a GDI font handle that each instance owns as its own copy, obtained through DuplicateFont
 * when it is constructed. Info fetches a FontInfo from ResourceCache on first access and keeps it.
 * GetDefaultFont builds a 9-point Tahoma font once and hands out the same instance afterwards.
 * Both Dispose and the finalizer release the font through ReleaseFont.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using static ixrinia.Utilities.Win32Pinvoke;
using ixrinia.Common;
using ixrinia.Utilities.Fonts;

namespace ixrinia.Utilities
{
    public partial class FontHandle : IDisposable
    {
        static private FontHandle s_DefaultLogFont;
        unsafe private void* m_hFont;
        FontInfo m_FontInfo;

        [DllImport("kernel32.dll")]
        private static extern int MulDiv(int nNumber, int nNumerator, int nDenominator);

        public static FontHandle GetDefaultFont()
        {
            if (null == s_DefaultLogFont)
            {
                LOGFONT lf = new LOGFONT();
                int logPixelsY;

                // The screen device context is released once the resolution has been read.
                IntPtr hScreenDC = Win32Pinvoke.GetDC(IntPtr.Zero);
                // With the DisableSystemDpi feature on, 96 is used in place of the screen's
                // vertical pixels per inch.
                if (Features.DisableSystemDpi.IsEnabled)
                {
                    logPixelsY = 96;
                }
                else
                {
                    logPixelsY = Win32Pinvoke.GetDeviceCaps(hScreenDC, (int)DeviceCaps.LOGPIXELSY);
                }

                lf.lfFaceName = "Tahoma";
                // Converts 9 points to pixels and rounds. At 96 dpi MulDiv(9, 96, 72) gives 12, so
                // lfHeight is -12; at 120 dpi it gives 15. A negative height asks GDI to match the
                // character height rather than the cell height.
                lf.lfHeight = -MulDiv(9, logPixelsY, 72);
                lf.lfWeight = FontWeight.FW_NORMAL;
                lf.lfItalic = false;
                lf.lfCharSet = FontCharSet.DEFAULT_CHARSET;
                lf.lfOutPrecision = FontPrecision.OUT_DEFAULT_PRECIS;
                lf.lfClipPrecision = FontClipPrecision.CLIP_CHARACTER_PRECIS;
                lf.lfQuality = FontQuality.ANTIALIASED_QUALITY;
                lf.lfPitchAndFamily = FontPitchAndFamily.VARIABLE_PITCH;

                Win32Pinvoke.ReleaseDC(IntPtr.Zero, hScreenDC);
                // Cached in a static field, so later calls return this same instance.
                s_DefaultLogFont = new FontHandle(lf);
            }

            return s_DefaultLogFont;
        }

        public static FontHandle Copy(FontHandle font)
        {
            if (null == font)
                return null;

            // The constructor duplicates the handle, so the copy does not share the source's
            // handle.
            return new FontHandle(font.Handle);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool TryCreateFontFallback(
            LOGFONT lfNew,
            [MarshalAs(UnmanagedType.U1)] bool maintainAspectRatio,
            ref FontHandle fontHandle)
        {
            IntPtr buffer =
                Marshal.AllocHGlobal(Marshal.SizeOf<LOGFONT>(lfNew));

            // The buffer is freshly allocated, so there is no old structure to free (fDeleteOld
            // false). The finally block frees the buffer even if the overload throws.
            Marshal.StructureToPtr(lfNew, buffer, false);

            try
            {
                return TryCreateFontFallback(
                    buffer,
                    maintainAspectRatio,
                    ref fontHandle);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public unsafe FontHandle(void* hFont)
        {
            m_hFont = DuplicateFont(hFont);
        }

        public unsafe FontHandle(IntPtr fontHandle)
        {
            m_hFont = DuplicateFont(fontHandle.ToPointer());
        }

        ~FontHandle()
        {
            Dispose(false);
        }

        unsafe public IntPtr Handle
        {
            get
            {
                // GC.KeepAlive stops the finalizer from releasing the font while the pointer is
                // being read.
                IntPtr ret = new IntPtr(m_hFont);

                GC.KeepAlive(this);

                return ret;
            }
        }

        public FontInfo Info
        {
            get
            {
                // Fetched once from ResourceCache, which returns one shared FontInfo per handle.
                if (null == m_FontInfo)
                {
                    IntPtr myHandle = Handle;
                    m_FontInfo = ResourceCache.GetFontInfo(myHandle);
                }
                
                GC.KeepAlive(this);
                
                return m_FontInfo;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseFont();
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after the explicit release keeps ReleaseFont from running a
            // second time on the finalizer thread.
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }
    }
}
