using System;
using System.Runtime.InteropServices;

using static ixrinia.Utilities.Win32Pinvoke;
using ixrinia.Common;

namespace ixrinia.Utilities
{
    public partial class FontHandle
    {
        /// <summary>
        /// A font for the LOGFONT, with the fallback face when its own face is missing.
        /// </summary>
        public unsafe FontHandle(LOGFONT logFont)
        {
            m_hFont = ResourceCache.CreateFontFallback(logFont, 0);
        }

        /// <summary>
        /// Takes over a font handle that already counts as one use in the cache.
        /// </summary>
        private unsafe FontHandle(void* hFont, bool owned)
        {
            m_hFont = owned ? hFont : DuplicateFont(hFont);
        }

        /// <summary>
        /// Creates a font for the LOGFONT at <paramref name="lplf"/> (with the fallback face when
        /// its face is missing). With <paramref name="maintainAspectRatio"/> the width is left to
        /// GDI so the glyphs keep their proportions. On success the new font is stored in
        /// <paramref name="fontHandle"/>.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool TryCreateFontFallback(
            IntPtr lplf,
            [MarshalAs(UnmanagedType.U1)] bool maintainAspectRatio,
            ref FontHandle fontHandle)
        {
            if (IntPtr.Zero == lplf)
                return false;

            LOGFONT lf = new LOGFONT();
            Marshal.PtrToStructure(lplf, lf);
            if (maintainAspectRatio)
                lf.lfWidth = 0;

            void* hFont = ResourceCache.CreateFontFallback(lf, 0);
            if (null == hFont)
                return false;

            fontHandle = new FontHandle(hFont, true);
            return true;
        }

        /// <summary>
        /// Registers one more use of the font: a font of the same LOGFONT from the cache, so each
        /// FontHandle releases its own use. Returns null for a handle that is no font.
        /// </summary>
        private static unsafe void* DuplicateFont(void* hFont)
        {
            if (null == hFont)
                return null;

            LOGFONT lf = new LOGFONT();
            if (0 == GetObject(new IntPtr(hFont), Marshal.SizeOf(typeof(LOGFONT)), lf))
                return null;

            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LOGFONT)));
            try
            {
                Marshal.StructureToPtr(lf, buffer, false);
                void* hDuplicate = ResourceCache.createFontIndirect(buffer.ToPointer(), null, 0);
                Marshal.DestroyStructure(buffer, typeof(LOGFONT));
                return hDuplicate;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Gives this handle's use of the font back to the cache; the GDI font is deleted with
        /// its last use.
        /// </summary>
        private unsafe void ReleaseFont()
        {
            void* hFont = m_hFont;
            m_hFont = null;
            if (null != hFont)
                ResourceCache.deleteFont(hFont, null, 0);
        }
    }
}
