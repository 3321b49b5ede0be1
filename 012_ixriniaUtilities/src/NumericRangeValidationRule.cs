/*
 * A WPF validation rule that accepts a value only when its ToString text parses as an Int32 within
 * the optional MinValue and MaxValue bounds, both of them inclusive.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ixrinia.Utilities
{
	public class NumericRangeValidationRule : ValidationRule
	{
		public Int32? MinValue { get; set; }

		public Int32? MaxValue { get; set; }

		#region Constant Declarations

		public const String ItsNotANumber = "It's not a number.";
		public const String NumberTooLow = "Number must be greater or equal to '{0}'.";
		public const String NumberTooHigh = "Number must be less than or equal to '{0}'.";
		public const String NumberOutOfRange = "Number must be between '{0}' and '{1}'.";

		#endregion

		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			Int32 actualValue;
			// Text such as "1.5" or "abc" fails here, before any bound is checked.
			if (!Int32.TryParse(value.ToString(), out actualValue))
			{
				return new ValidationResult(false, ItsNotANumber);
			}

			// When both bounds are set, one combined message is used: with MinValue 1 and MaxValue
			// 10, the value 12 gives "Number must be between '1' and '10'.".
			if (MinValue.HasValue && MaxValue.HasValue)
			{
				if (actualValue < MinValue.Value || actualValue > MaxValue.Value)
				{
					return new ValidationResult(false, String.Format(NumberOutOfRange, new Object[] { MinValue.Value, MaxValue.Value }));
				}
			}

			// The single-bound checks below can only fail when just one bound is set, since the
			// combined check above already caught out-of-range values.
			if (MinValue.HasValue && actualValue < MinValue.Value)
			{
				return new ValidationResult(false, String.Format(NumberTooLow, new Object[] { MinValue.Value }));
			}

			if (MaxValue.HasValue && actualValue > MaxValue.Value)
			{
				return new ValidationResult(false, String.Format(NumberTooHigh, new Object[] { MaxValue.Value }));
			}

			return new ValidationResult(true, null);
		}
	}
}
