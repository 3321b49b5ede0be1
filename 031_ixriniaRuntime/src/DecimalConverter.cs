using System;

namespace ixrinia.Runtime
{
	/// <summary>
	/// Converts a double to a decimal without throwing: NaN, infinities and values outside the
	/// decimal range fail.
	/// </summary>
	internal static class DecimalConverter
	{
		public static bool TryFromDouble(double value, out decimal result)
		{
			result = 0m;
			if (double.IsNaN(value) || double.IsInfinity(value) || value > (double)decimal.MaxValue || value < (double)decimal.MinValue)
			{
				return false;
			}
			try
			{
				result = (decimal)value;
				return true;
			}
			catch (OverflowException)
			{
				return false;
			}
		}
	}
}
