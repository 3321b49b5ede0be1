/*
 * Converts a WPF Color to a LookColor, passing red, green, blue, alpha.
 */
using System.Windows.Media;

namespace ixrinia.Utilities.UI
{
	public static class ColorExtensions
	{
		public static LookColor ToLookColor(this Color color)
		{
			return new LookColor(color.R, color.G, color.B, color.A);
		}
	}
}
