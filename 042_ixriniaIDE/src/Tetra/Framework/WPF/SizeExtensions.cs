using System.Windows;

namespace Tetra.Framework.WPF
{
  /// <summary>
  /// Arithmetic helpers for sizes.
  /// </summary>
  internal static class SizeExtensions
  {
    /// <summary>
    /// Returns a size whose width and height are this size's less the given size's.
    /// </summary>
    public static Size Subtract(this Size thisSize, Size size)
    {
      // Size's constructor throws on a negative width or height, so size must not exceed thisSize
      // in either dimension.
      return new Size(thisSize.Width - size.Width, thisSize.Height - size.Height);
    }
  }
}
