/*
 * Converts a System.Drawing.Color to a LookColor, passing red, green, blue, then alpha.
 */
using System.Drawing;

namespace ixrinia.Utilities
{
    public static class ColorExtensions
    {
        public static LookColor ToLookColor(this Color color)
        {
            return new LookColor(color.R, color.G, color.B, color.A);
        }
    }
}
