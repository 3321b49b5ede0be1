/*
 * Measures the pixel size of a string in a given font by laying it out in an unconstrained WPF
 * TextBlock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Common;
using ixrinia.Utilities.Fonts;
using ixrinia.WpfControls;

namespace ixrinia.IDE.Helpers
{
    public class TextExtent : ITextExtent
    {
        public System.Drawing.Size GetTextExtent(FontInfo fontInfo, string text)
        {
            var useGlyphs = new TextBlock();
            useGlyphs.Text = text;
            useGlyphs.FontFamily = new FontFamily(fontInfo.FamilyName);
            // The point size goes through ControlViewModelBase.ConvertFontPointsToPixels before
            // being used as the WPF font size.
            useGlyphs.FontSize = ControlViewModelBase.ConvertFontPointsToPixels(fontInfo.PointSize);
            useGlyphs.FontWeight = fontInfo.IsBold ? FontWeights.Bold : FontWeights.Normal;
            // Infinite available space lets the text take its natural single-block size without
            // wrapping or clipping.
            useGlyphs.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The size is rounded up so the text is not clipped; for example, 12.3 by 15.96
            // becomes 13 by 16.
            return new System.Drawing.Size((int)Math.Ceiling(useGlyphs.DesiredSize.Width), (int)Math.Ceiling(useGlyphs.DesiredSize.Height));
        }
    }
}
