using System;

namespace as400recio
{
	/// <summary>
	/// Host text of a fixed byte length in a CCSID. The value is a CString; toBytes pads it with
	/// the CCSID's blank and cuts it at the byte length, toObject returns all the characters,
	/// trailing blanks included. The type letter is the DDS data type the field was made from
	/// (A, E, G, J, L, O, T or Z).
	/// </summary>
	public class AS400Text : AS400DataType
	{
		private static readonly CString defaultValue = new CString();

		private readonly int length_;
		private readonly int ccsid_;
		private readonly char type_;

		public AS400Text(int length, int ccsid, char type)
		{
			if (length < 0)
			{
				throw new ExtendedIllegalArgumentException(new CString("length (") + Integer.toString(length) + ")", ExtendedIllegalArgumentException.RANGE_NOT_VALID);
			}
			length_ = length;
			ccsid_ = ccsid;
			type_ = type;
		}

		public int getCcsid()
		{
			return Converter.getConverter(ccsid_).getCcsid();
		}

		public override int getByteLength()
		{
			return length_;
		}

		public override char getFieldType()
		{
			return type_;
		}

		public override CObject getDefaultValue()
		{
			return defaultValue;
		}

		public override CObject getNewDefaultValue()
		{
			return new CString();
		}

		public override int toBytes(CObject cppValue, CByteArray as400Value, int offset = 0)
		{
			CString text = cppValue as CString;
			if (text == null)
			{
				throw new NullPointerException("CString not received in toBytes");
			}
			Converter converter = Converter.getConverter(ccsid_);
			byte[] bytes = converter.stringToByteArray(text.c_str());
			int count = Math.Min(bytes.Length, length_);
			Array.Copy(bytes, 0, as400Value.GetData(), offset, count);
			byte[] blank = converter.stringToByteArray(" ");
			for (int i = count; i < length_; i++)
			{
				as400Value[offset + i] = blank[(i - count) % blank.Length];
			}
			return length_;
		}

		public override void toObject(ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false)
		{
			cppValue = new CString(Converter.getConverter(ccsid_).byteArrayToString(as400Value, offset, length_, bFlag));
		}
	}
}
