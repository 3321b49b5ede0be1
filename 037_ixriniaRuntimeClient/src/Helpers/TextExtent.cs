/*
 * Measures how big a string renders in WPF for a font description. It builds a throwaway TextBlock
 * from the family name, point size converted to pixels and bold flag, lets WPF measure it without
 * limits, and rounds up to whole pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Common;
using ixrinia.Utilities.Fonts;
using ixrinia.WpfControls;
using Size = System.Drawing.Size;

namespace ixrinia.RuntimeClient.Helpers
{
    public class TextExtent : ITextExtent
    {
        #region Implementation of ITextExtent

        public Size GetTextExtent(FontInfo fontInfo, string text)
        {
            var textBlock = new TextBlock
                            {
                                Text = text,
                                FontFamily = new FontFamily(fontInfo.FamilyName),
                                FontSize = ControlViewModelBase.ConvertFontPointsToPixels(fontInfo.PointSize),
                                FontWeight = fontInfo.IsBold ? FontWeights.Bold : FontWeights.Normal
                            };

            // Infinite bounds let the block report its unconstrained size rather than one fitted
            // to a limit.
            textBlock.Measure( new System.Windows.Size( double.PositiveInfinity, double.PositiveInfinity ) );

            // Rounding up keeps fractional sizes from being cut short, so a width of 12.2 becomes
            // 13.
            return new Size( ( int ) Math.Ceiling( textBlock.DesiredSize.Width ), ( int ) Math.Ceiling( textBlock.DesiredSize.Height ) );
        }

        #endregion
    }
}
