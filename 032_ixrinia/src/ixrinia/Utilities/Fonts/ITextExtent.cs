using ixrinia.Common;
using System.Drawing;
namespace ixrinia.Utilities.Fonts
{
    /// <summary>
    /// Text size estimation service
    /// </summary>
    public interface ITextExtent
    {
        /// <summary>
        /// Provisional implementation of a service which estimates the size of providede text strings.
        /// </summary>
        /// <param name="fontInfo">font reference information derived from the text node for a text element</param>
        Size GetTextExtent(FontInfo fontInfo, string text);
    }
}
