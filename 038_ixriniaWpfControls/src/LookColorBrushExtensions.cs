using System.Windows;
using System.Windows.Media;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Gradient brushes of a LookColor.
    /// </summary>
    internal static class LookColorBrushExtensions
    {
        /// <summary>
        /// A frozen left-to-right gradient from the colour to a lighter tint of it, as a caption
        /// bar is drawn; null for a null colour.
        /// </summary>
        public static Brush ToHorizontalGradientBrush(this LookColor color)
        {
            if (color == null)
            {
                return null;
            }

            Color start = color.ToMediaColor();
            var brush = new LinearGradientBrush(start, Material.LighterColor(start, 0.5), new Point(0, 0.5), new Point(1, 0.5));
            brush.Freeze();
            return brush;
        }
    }
}
