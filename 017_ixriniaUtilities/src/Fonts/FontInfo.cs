/*
 * Reads a GDI font's logical description and text metrics once, through the screen device context,
 * and keeps the derived sizes as read-only properties. The constructor selects the font into the
 * display DC, copies its LOGFONT, queries the metrics, restores the previous font and releases the
 * DC, then computes widths, height and point size. HtmlGenericFamilyName maps the family bits to a
 * CSS generic family.
 */
using System.Runtime.InteropServices;

namespace ixrinia.Utilities.Fonts;

public class FontInfo
{
    #region Constructor

    public FontInfo(IntPtr fontHandle)
    {
        IntPtr hdcDisplay = Win32Pinvoke.GetDC(IntPtr.Zero);

        IntPtr hObject = fontHandle;
        IntPtr hOldFont = Win32Pinvoke.SelectObject(hdcDisplay, hObject);

        LogFont = new Win32Pinvoke.LOGFONT();
        Win32Pinvoke.GetObject(fontHandle, Marshal.SizeOf(typeof(Win32Pinvoke.LOGFONT)), LogFont);

        // On failure the DC is released before throwing, so it is not held after a failed metrics
        // query.
        if (!Win32Pinvoke.GetTextMetrics(hdcDisplay, out var tm))
        {
            Win32Pinvoke.ReleaseDC(IntPtr.Zero, hdcDisplay);
            throw new Win32Exception(
                win32ErrorCode: (uint)Marshal.GetLastWin32Error(),
                description: "Cannot get text metrics for font.");
        }

        if (hOldFont != IntPtr.Zero)
        {
            Win32Pinvoke.SelectObject(hdcDisplay, hOldFont);
        }

        // This must run before ReleaseDC because GetDeviceCaps needs the DC; with DisableSystemDpi
        // on, a fixed 96 pixels per inch replaces the display's vertical DPI.
        int logPixels = Features.DisableSystemDpi.IsEnabled ? 96
            : Win32Pinvoke.GetDeviceCaps(hdcDisplay, Win32Pinvoke.DeviceCap.LOGPIXELSY);

        Win32Pinvoke.ReleaseDC(IntPtr.Zero, hdcDisplay);

        // Internal leading is excluded, so the height is the em height used for the point size.
        CharHeight = tm.tmHeight - tm.tmInternalLeading;
        CharAvgWidth = tm.tmAveCharWidth;

        // In TEXTMETRIC a set low pitch bit means variable pitch, so a clear bit marks a
        // fixed-pitch font whose widths all equal the average.
        if ((tm.tmPitchAndFamily & 1) != 1)
        {
            CharUpperCaseWidth = tm.tmAveCharWidth;
            CharMaxWidth = tm.tmAveCharWidth;
        }
        else
        {
            // Integer arithmetic, e.g. an average of 7 gives 21 / 2 = 10.
            CharUpperCaseWidth = tm.tmAveCharWidth * 3 / 2;
            CharMaxWidth = tm.tmMaxCharWidth;
        }

        PitchAndFamily = tm.tmPitchAndFamily;
        // Example: a height of 16 at 96 DPI gives 16 * 72 / 96 = 12 points.
        PointSize = (int)Math.Round((CharHeight * 72.0) / logPixels);
    }

    #endregion //Constructor

    #region Properties

    public int CharAvgWidth { get; }
    public int CharUpperCaseWidth { get; }
    public int CharMaxWidth { get; }
    public int CharHeight { get; }
    public int PointSize { get; }
    public byte PitchAndFamily { get; }
    public Win32Pinvoke.LOGFONT LogFont { get; }

    public bool IsBold => LogFont.lfWeight >= Win32Pinvoke.FontWeight.FW_BOLD;
    public bool IsItalic => LogFont.lfItalic;
    public bool IsUnderlined => LogFont.lfUnderline;

    public string FamilyName => LogFont.lfFaceName;

    #region //HTML related properties

    public string HtmlGenericFamilyName
    {
        get
        {
            // The mask keeps the family nibble and drops the pitch bits; any unlisted family gives
            // an empty string.
            return (Win32Pinvoke.FontPitchAndFamily)(byte)(this.PitchAndFamily & 0xF0) switch
            {
                Win32Pinvoke.FontPitchAndFamily.FF_ROMAN => "serif",
                Win32Pinvoke.FontPitchAndFamily.FF_SWISS => "sans-serif",
                Win32Pinvoke.FontPitchAndFamily.FF_MODERN => "monospace",
                Win32Pinvoke.FontPitchAndFamily.FF_SCRIPT => "cursive",
                Win32Pinvoke.FontPitchAndFamily.FF_DECORATIVE => "fantasy",
                _ => string.Empty,
            };
        }
    }

    #endregion

    #endregion //Properties
}
