/*
 * Measures the pixel size of a string drawn in a given font, using the screen device context.
 */
using System;
using System.Drawing;
using ixrinia.Common;
using ixrinia.Utilities;
using ixrinia.Utilities.Fonts;

namespace ixrinia.ApplicationContext
{
    public class ClassicTextExtent : ITextExtent
    {
        public Size GetTextExtent(FontInfo fontInfo, String text)
        {
            // Null or empty text gives 0 by 0 without touching GDI.
            if (String.IsNullOrEmpty(text))
                return new Size();

            IntPtr hDC = Win32Pinvoke.GetDC(IntPtr.Zero);
            try
            {
                using (FontHandle font = new FontHandle(fontInfo.LogFont))
                {
                    IntPtr hFont = Win32Pinvoke.SelectObject(hDC, font.Handle);

                    Size size = new Size();
                    ResourceCache._GetTextExtentPoint(hDC, text, text.Length, ref size);

                    // The previous font is selected back before the temporary font is disposed,
                    // and the DC is released in finally.
                    if (IntPtr.Zero != hFont)
                        Win32Pinvoke.SelectObject(hDC, hFont);
                    return size;
                }
            }
            finally
            {
                Win32Pinvoke.ReleaseDC(IntPtr.Zero, hDC);
            }
        }
    }
}
