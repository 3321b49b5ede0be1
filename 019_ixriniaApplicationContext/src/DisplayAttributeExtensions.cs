/*
 * Builds two Win32 fonts from a DisplayAttribute. The first follows the attribute's bold, italic
 * and underline settings, and the second is the same font forced to underline. Both come from one
 * LOGFONT, sized from the screen's vertical DPI and given a character set derived from the user's
 * host code page. The screen device context is released in a finally block whether font creation
 * succeeds or throws.
 */
using ixrinia.Configuration;
using ixrinia.Utilities;
using System;

namespace ixrinia.ApplicationContext
{
    public static class DisplayAttributeExtensions
    {
        public static (FontHandle registeredFont, FontHandle containedFont) CreateFont(this DisplayAttribute displayAttribute, bool maintainRatio)
        {
            // Attributes without the Font flag return (null, null) before any device context is
            // taken.
            if (!displayAttribute.Flags.HasFlag(DisplayAttributeFlag.Font))
                return (null, null);

            var hdc = Win32Pinvoke.GetDC(IntPtr.Zero);
            var cultureInfo = new RegionInfo(); // the user's default locale
            var ccsid = CodePage.TranslateECPInfo(cultureInfo.HostCodePage);
            try
            {
                // With DisableSystemDpi on, 96 replaces the real DPI. At 96 DPI a 12-point font
                // gives MulDiv(12, 96, 72) = 16 pixels, and the negated height asks for character
                // height rather than cell height.
                var ydpi =    Features.DisableSystemDpi.IsEnabled ? 96 : Win32Pinvoke.GetDeviceCaps(hdc, (int)Win32Pinvoke.GettingDeviceCapFields.VERTICALDPI);

                var logFont = new Win32Pinvoke.LOGFONT
                {
                    lfWeight = displayAttribute.IsFontBold ? Win32Pinvoke.FontWeight.FW_BOLD : Win32Pinvoke.FontWeight.FW_NORMAL,
                    lfItalic = displayAttribute.IsFontItalic,
                    lfUnderline = displayAttribute.IsFontUnderline,
                    lfFaceName = String.IsNullOrEmpty(displayAttribute.FontName) ? "Courier New" : displayAttribute.FontName,
                    lfHeight = -Win32Pinvoke.MulDiv(displayAttribute.FontSize, ydpi, 72), // points to pixels
                    lfCharSet = (Win32Pinvoke.FontCharSet)ccsid,
                    lfQuality = Win32Pinvoke.FontQuality.DEFAULT_QUALITY,
                };

                // A failure is only traced, so callers must cope with either font being null.
                FontHandle registeredFont = null;
                FontHandle.TryCreateFontFallback(logFont, maintainRatio, ref registeredFont);
                if(registeredFont == null)
                    DebugSingleton.Trace("Unable to create font!");

                // The same LOGFONT is reused, so the second font differs from the first only in
                // being underlined.
                logFont.lfUnderline = true;

                FontHandle containedFont = null;
                FontHandle.TryCreateFontFallback(logFont, maintainRatio, ref containedFont);
                if (containedFont == null)
                    DebugSingleton.Trace("Unable to create underline font!");

               return (registeredFont, containedFont);
            }
            finally
            {
                Win32Pinvoke.ReleaseDC(IntPtr.Zero, hdc);
            }
        }
    }
}
