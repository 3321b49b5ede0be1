using System;
using System.Windows.Media;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// The colours of the Material skin. Primary and Secondary come from the display settings;
	/// the "On" colours (text on a colour) follow them. CreateBrush gives a control's own colour
	/// when it has one, else the skin colour made lighter (positive factor) or darker (negative).
	/// </summary>
	public static class Material
	{
		public static Color PrimaryColor { get; set; } = Color.FromRgb(0x62, 0x00, 0xEE);

		public static Color SecondaryColor { get; set; } = Color.FromRgb(0x03, 0xDA, 0xC6);

		public static Color BackgroundColor { get; set; } = Colors.White;

		public static Color SurfaceColor { get; set; } = Colors.White;

		public static Color BorderColor { get; set; } = Color.FromRgb(0x9E, 0x9E, 0x9E);

		public static Color OnPrimaryColor => GetBestOnColor(PrimaryColor);

		public static Color OnSecondaryColor => GetBestOnColor(SecondaryColor);

		public static Color OnBackgroundColor => GetBestOnColor(BackgroundColor);

		public static Color OnSurfaceColor => GetBestOnColor(SurfaceColor);

		/// <summary>
		/// The light tint of the primary colour under a hovered item.
		/// </summary>
		public static Brush HoverBackgroundBrush => CreateBrush(null, PrimaryColor, 0.9);

		/// <summary>
		/// A frozen brush of the border colour.
		/// </summary>
		public static Brush BorderBrush => CreateBrush(null, BorderColor);

		/// <summary>
		/// A frozen brush of color when it is set; else of background, lightened by
		/// backgroundOpacity when positive and darkened by its size when negative.
		/// </summary>
		public static Brush CreateBrush(LookColor color = null, Color background = default(Color), double backgroundOpacity = 0)
		{
			Color brushColor;
			if (color != null)
				brushColor = color.ToMediaColor();
			else if (backgroundOpacity > 0)
				brushColor = LighterColor(background, backgroundOpacity);
			else if (backgroundOpacity < 0)
				brushColor = DarkerColor(background, -backgroundOpacity);
			else
				brushColor = background;

			var brush = new SolidColorBrush(brushColor);
			brush.Freeze();
			return brush;
		}

		/// <summary>
		/// Moves each channel the given fraction (0 to 1) of the way to white.
		/// </summary>
		public static Color LighterColor(Color color, double factor)
		{
			factor = Clamp(factor);
			return Color.FromArgb(color.A,
				(byte)Math.Round(color.R + (255 - color.R) * factor),
				(byte)Math.Round(color.G + (255 - color.G) * factor),
				(byte)Math.Round(color.B + (255 - color.B) * factor));
		}

		/// <summary>
		/// Moves each channel the given fraction (0 to 1) of the way to black.
		/// </summary>
		public static Color DarkerColor(Color color, double factor)
		{
			factor = Clamp(factor);
			return Color.FromArgb(color.A,
				(byte)Math.Round(color.R * (1 - factor)),
				(byte)Math.Round(color.G * (1 - factor)),
				(byte)Math.Round(color.B * (1 - factor)));
		}

		/// <summary>
		/// Black on light colours, white on dark ones (by relative luminance).
		/// </summary>
		public static Color GetBestOnColor(Color color)
		{
			double luminance = (0.2126 * color.R + 0.7152 * color.G + 0.0722 * color.B) / 255;
			return luminance > 0.5 ? Colors.Black : Colors.White;
		}

		private static double Clamp(double factor) => factor < 0 ? 0 : (factor > 1 ? 1 : factor);
	}
}
