namespace as400recio
{
	/// <summary>
	/// MFC-style byte array: the buffer type of data streams, records and converters.
	/// </summary>
	public class CByteArray : CArray<byte>
	{
	}
}
