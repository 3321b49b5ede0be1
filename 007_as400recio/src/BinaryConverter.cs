using System;
using System.Text;

namespace as400recio
{
	/// <summary>
	/// Conversions between values and the host's byte layouts: big-endian binary integers, IEEE
	/// floating point in big-endian order, and packed decimal (two digits a byte, the sign in the
	/// low half of the last byte: 0xF or 0xC positive, 0xD or 0xB negative).
	/// </summary>
	public static class BinaryConverter
	{
		public static short byteArrayToShort(CByteArray data, int offset)
		{
			return (short)((data[offset] << 8) | data[offset + 1]);
		}

		public static int byteArrayToUnsignedShort(CByteArray data, int offset)
		{
			return (data[offset] << 8) | data[offset + 1];
		}

		public static int byteArrayToInt(CByteArray data, int offset)
		{
			return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
		}

		public static void shortToByteArray(short value, CByteArray data, int offset)
		{
			unsignedShortToByteArray(value, data, offset);
		}

		public static void unsignedShortToByteArray(int value, CByteArray data, int offset)
		{
			data[offset] = (byte)(value >> 8);
			data[offset + 1] = (byte)value;
		}

		public static void intToByteArray(int value, CByteArray data, int offset)
		{
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}

		public static float byteArrayToFloat(CByteArray data, int offset)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(byteArrayToInt(data, offset)), 0);
		}

		public static void floatToByteArray(float value, CByteArray data, int offset)
		{
			intToByteArray(BitConverter.ToInt32(BitConverter.GetBytes(value), 0), data, offset);
		}

		public static double byteArrayToDouble(CByteArray data, int offset)
		{
			long bits = ((long)byteArrayToInt(data, offset) << 32) | (uint)byteArrayToInt(data, offset + 4);
			return BitConverter.Int64BitsToDouble(bits);
		}

		public static void doubleToByteArray(double value, CByteArray data, int offset)
		{
			long bits = BitConverter.DoubleToInt64Bits(value);
			intToByteArray((int)(bits >> 32), data, offset);
			intToByteArray((int)bits, data, offset + 4);
		}

		/// <summary>
		/// Reads a packed decimal of numDigits digits (numDigits / 2 + 1 bytes) with scale decimal
		/// places. A digit half byte above 9 or an unknown sign throws.
		/// </summary>
		public static Decimal packedByteArrayToDecimal(CByteArray data, int offset, int numDigits, int scale)
		{
			int byteLength = numDigits / 2 + 1;
			var digits = new StringBuilder(numDigits + 1);
			// An even digit count leaves the first half byte unused.
			for (int i = (numDigits % 2 == 0) ? 1 : 0; i < byteLength * 2 - 1; i++)
			{
				int nibble = (i % 2 == 0) ? data[offset + i / 2] >> 4 : data[offset + i / 2] & 0x0F;
				if (nibble > 9)
				{
					throw new ExtendedIllegalArgumentException("as400Value (packed digit)", ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);
				}
				digits.Append((char)('0' + nibble));
			}
			int sign = data[offset + byteLength - 1] & 0x0F;
			if (sign < 0x0A)
			{
				throw new ExtendedIllegalArgumentException("as400Value (packed sign)", ExtendedIllegalArgumentException.PARAMETER_VALUE_NOT_VALID);
			}
			return decimalFromDigits(digits.ToString(), scale, sign == 0x0D || sign == 0x0B);
		}

		/// <summary>
		/// Writes the digits of value as a packed decimal of numDigits digits and returns the byte
		/// count. The digits are taken as they stand, so value must carry the field's scale.
		/// </summary>
		public static int decimalToPackedByteArray(Decimal value, CByteArray data, int offset, int numDigits)
		{
			string digits = unscaledDigits(value, out bool negative);
			if (digits.Length > numDigits)
			{
				throw new ExtendedIllegalArgumentException(new CString("decimalValue (") + value.toString() + ")", ExtendedIllegalArgumentException.LENGTH_NOT_VALID);
			}
			int byteLength = numDigits / 2 + 1;
			digits = digits.PadLeft(byteLength * 2 - 1, '0');
			for (int i = 0; i < byteLength; i++)
			{
				int high = digits[i * 2] - '0';
				int low = (i == byteLength - 1) ? (negative ? 0x0D : 0x0F) : digits[i * 2 + 1] - '0';
				data[offset + i] = (byte)((high << 4) | low);
			}
			return byteLength;
		}

		/// <summary>
		/// The digits of value without sign or decimal point, leading zeros removed, and whether it
		/// is negative.
		/// </summary>
		internal static string unscaledDigits(Decimal value, out bool negative)
		{
			string text = value.toString().c_str();
			negative = text.StartsWith("-", StringComparison.Ordinal);
			var digits = new StringBuilder(text.Length);
			foreach (char ch in text)
			{
				if (ch >= '0' && ch <= '9')
				{
					digits.Append(ch);
				}
			}
			string result = digits.ToString().TrimStart('0');
			if (result.Length == 0)
			{
				negative = false;
			}
			return result;
		}

		/// <summary>
		/// Builds a Decimal from unscaled digits, putting the decimal point scale places from the
		/// right.
		/// </summary>
		internal static Decimal decimalFromDigits(string digits, int scale, bool negative)
		{
			digits = digits.PadLeft(scale + 1, '0');
			string text = scale > 0 ? digits.Substring(0, digits.Length - scale) + "." + digits.Substring(digits.Length - scale) : digits;
			if (negative && digits.TrimStart('0').Length > 0)
			{
				text = "-" + text;
			}
			return new Decimal(new CString(text));
		}
	}
}
