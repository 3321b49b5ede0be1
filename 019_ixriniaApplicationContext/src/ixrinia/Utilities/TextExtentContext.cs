using System.Drawing;
using ixrinia.Utilities.Fonts;

namespace ixrinia.Utilities
{
    /// <summary>
    /// The text measuring services the screen layout uses. Current is the service the program has
    /// registered as <see cref="TextExtent.Current"/>; IgnoreFontWidth counts every character with
    /// the font's average width, so wide (more than 80 column) screens keep to the character grid.
    /// </summary>
    public static class TextExtentContext
    {
        public static ITextExtent Current => TextExtent.Current;

        public static ITextExtent IgnoreFontWidth { get; } = new AverageWidthTextExtent();

        private sealed class AverageWidthTextExtent : ITextExtent
        {
            public Size GetTextExtent(FontInfo fontInfo, string text)
            {
                if (fontInfo == null || string.IsNullOrEmpty(text))
                    return new Size();
                return new Size(text.Length * fontInfo.CharAvgWidth, fontInfo.CharHeight);
            }
        }
    }
}
