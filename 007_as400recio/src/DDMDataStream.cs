namespace as400recio
{
	/// <summary>
	/// One DDM data stream structure (DSS) as it goes over the wire: a 6-byte header (2-byte
	/// length, 0xD0, format byte, 2-byte request correlator) followed by one object, whose first
	/// 4 bytes are its own length and code point. In the format byte the low half is the DSS type
	/// (1 request, 2 reply, 3 object), 0x40 marks that another DSS of the chain follows and 0x10
	/// that it has the same correlator.
	/// </summary>
	public class DDMDataStream : Object
	{
		public const int HEADER_LENGTH = 6;
		public const int TYPE_REQUEST = 1;
		public const int TYPE_OBJECT = 3;
		private const int CHAINED = 0x40;
		private const int SAME_CORRELATOR = 0x10;

		public CByteArray data_ = new CByteArray();

		public DDMDataStream()
		{
		}

		public DDMDataStream(CByteArray data)
		{
			data_ = data;
		}

		/// <summary>
		/// A stream of size bytes whose header holds the length, the DDM id and the type.
		/// </summary>
		public DDMDataStream(int size, int type)
		{
			data_.SetSize(size);
			set16bit(size, 0);
			data_[2] = 0xD0;
			data_[3] = (byte)type;
		}

		public int get16bit(int offset)
		{
			return BinaryConverter.byteArrayToUnsignedShort(data_, offset);
		}

		public void set16bit(int value, int offset)
		{
			BinaryConverter.unsignedShortToByteArray(value, data_, offset);
		}

		public int get32bit(int offset)
		{
			return BinaryConverter.byteArrayToInt(data_, offset);
		}

		public void set32bit(int value, int offset)
		{
			BinaryConverter.intToByteArray(value, data_, offset);
		}

		public int getLength()
		{
			return get16bit(0);
		}

		/// <summary>
		/// The code point of the object the stream carries, 0 when it has none.
		/// </summary>
		public int getCodePoint()
		{
			return data_.GetSize() >= HEADER_LENGTH + 4 ? get16bit(8) : 0;
		}

		public int getCorrelation()
		{
			return get16bit(4);
		}

		public void setCorrelation(int correlation)
		{
			set16bit(correlation, 4);
		}

		public bool isChained()
		{
			return (data_[3] & CHAINED) != 0;
		}

		/// <summary>
		/// Marks that another DSS with the same correlator follows this one.
		/// </summary>
		public void setIsChained(bool chained)
		{
			data_[3] = (byte)(chained ? data_[3] | CHAINED | SAME_CORRELATOR : data_[3] & ~(CHAINED | SAME_CORRELATOR));
		}
	}
}
