using System.Windows.Media;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// WPF forms of a LookColor (system colours resolve to their current RGB).
	/// </summary>
	public static class LookColorExtensions
	{
		/// <summary>
		/// The colour as a WPF colour, alpha included; a null colour gives transparent black.
		/// </summary>
		public static Color ToMediaColor(this LookColor color)
		{
			return color == null ? default(Color) : Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		/// <summary>
		/// A frozen brush of the colour, or null for a null colour.
		/// </summary>
		public static SolidColorBrush ToSolidColorBrush(this LookColor color)
		{
			if (color == null)
				return null;

			var brush = new SolidColorBrush(color.ToMediaColor());
			brush.Freeze();
			return brush;
		}
	}
}
