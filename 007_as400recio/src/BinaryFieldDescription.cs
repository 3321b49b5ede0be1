namespace as400recio
{
	/// <summary>
	/// A binary field (DDS type B) over AS400Bin2 or AS400Bin4; its length is the number of
	/// digits, not bytes.
	/// </summary>
	public class BinaryFieldDescription : FieldDescription
	{
		public BinaryFieldDescription(AS400DataType dataType, CString name, CString ddsName, int length) : base(dataType, name, ddsName)
		{
			length_ = length;
		}

		/// <summary>
		/// A Short for a 2-byte field, an Integer for a 4-byte field.
		/// </summary>
		public void setDFT(Number defaultValue)
		{
			if (defaultValue == null)
			{
				throw new NullPointerException("defaultValue");
			}
			defaultValue_ = defaultValue;
		}
	}
}
