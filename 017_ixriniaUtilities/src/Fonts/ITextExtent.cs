/*
 * Measures the size a string takes when drawn in a given font.
 */
using System.Drawing;

namespace ixrinia.Utilities.Fonts;

public interface ITextExtent
{
    Size GetTextExtent(FontInfo fontInfo, string text);
}
