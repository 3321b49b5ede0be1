using System;
using System.Drawing;

namespace ixrinia.Utilities.Fonts
{
    public partial class TextExtent
    {
        /// <summary>
        /// Estimates the size from the font's metrics: upper-case letters count with the
        /// upper-case width, every other character with the average width; the height is one line.
        /// A program that can measure (GDI, WPF) registers its own service as Current.
        /// </summary>
        public Size GetTextExtent(FontInfo fontInfo, string text)
        {
            if (fontInfo == null || String.IsNullOrEmpty(text))
                return new Size();

            int width = 0;
            foreach (char ch in text)
                width += Char.IsUpper(ch) ? fontInfo.CharUpperCaseWidth : fontInfo.CharAvgWidth;

            return new Size(width, fontInfo.CharHeight);
        }
    }
}
