using System.Text;

namespace as400recio
{
	/// <summary>
	/// Host zoned decimal: one digit a byte (zone 0xF in the high half), the sign in the zone of
	/// the last byte (0xF or 0xC positive, 0xD or 0xB negative). 1 to 31 digits, scale 0 to digits.
	/// </summary>
	public class AS400ZonedDecimal : AS400DataType
	{
		private static readonly Decimal defaultValue = new Decimal(0);

		private readonly int digits_;
		private readonly int scale_;

		public AS400ZonedDecimal(int numDigits, int numDecimalPositions)
		{
			if (numDigits < 1 || numDigits > 31)
			{
				throw new ExtendedIllegalArgumentException(new CString("numDigits (") + numDigits.ToString() + ")", ExtendedIllegalArgumentException.RANGE_NOT_VALID);
			}
			if (numDecimalPositions < 0 || numDecimalPositions > numDigits)
			{
				throw new ExtendedIllegalArgumentException(new CString("numDecimalPositions (") + numDecimalPositions.ToString() + ")", ExtendedIllegalArgumentException.RANGE_NOT_VALID);
			}
			digits_ = numDigits;
			scale_ = numDecimalPositions;
		}

		public int getNumberOfDigits()
		{
			return digits_;
		}

		public int getNumberOfDecimalPositions()
		{
			return scale_;
		}

		public override int getByteLength()
		{
			return digits_;
		}

		public override char getFieldType()
		{
			return 'S';
		}

		public override CObject getDefaultValue()
		{
			return defaultValue;
		}

		public override CObject getNewDefaultValue()
		{
			return new Decimal(0);
		}

		/// <summary>
		/// A value with fewer decimal places than the field is filled out with zeros; more decimal
		/// places, or more integer digits than the field holds, throw.
		/// </summary>
		public override int toBytes(CObject cppValue, CByteArray as400Value, int offset = 0)
		{
			Decimal value = cppValue as Decimal;
			if (value == null)
			{
				throw new NullPointerException("Decimal object not received in toBytes");
			}
			if (value.scale() > scale_)
			{
				throw new ExtendedIllegalArgumentException(new CString("decimalValue (") + value.toString() + ")", ExtendedIllegalArgumentException.LENGTH_NOT_VALID);
			}
			string digits = BinaryConverter.unscaledDigits(value, out bool negative);
			if (digits.Length > 0)
			{
				digits += new string('0', scale_ - value.scale());
			}
			if (digits.Length > digits_)
			{
				throw new ExtendedIllegalArgumentException(new CString("decimalValue (") + value.toString() + ")", ExtendedIllegalArgumentException.LENGTH_NOT_VALID);
			}
			digits = digits.PadLeft(digits_, '0');
			for (int i = 0; i < digits_; i++)
			{
				int zone = (i == digits_ - 1 && negative) ? 0xD0 : 0xF0;
				as400Value[offset + i] = (byte)(zone | (digits[i] - '0'));
			}
			return digits_;
		}

		public override void toObject(ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false)
		{
			var digits = new StringBuilder(digits_);
			for (int i = 0; i < digits_; i++)
			{
				int digit = as400Value[offset + i] & 0x0F;
				if (digit > 9)
				{
					throw new ExtendedIllegalArgumentException("as400Value (zoned digit)", ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);
				}
				digits.Append((char)('0' + digit));
			}
			int sign = as400Value[offset + digits_ - 1] >> 4;
			Decimal value = BinaryConverter.decimalFromDigits(digits.ToString(), scale_, sign == 0x0D || sign == 0x0B);
			if (cppValue is Decimal current)
			{
				current.CopyFrom(value);
			}
			else
			{
				cppValue = value;
			}
		}
	}
}
