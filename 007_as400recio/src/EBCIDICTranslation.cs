using ixrinia.Utilities;

//- Utility class to do translate between unicode (winix) and EBCIDIC

namespace as400recio
{
	public class EBCIDICTranslation
	{
		public static void UnicodeToEbcdic( int ccsid, CString asciiString, CByteArray ebcdicString)
		{
			UnicodeToEbcdic(ccsid, new CString(asciiString), ebcdicString, 0);
		}
		
		/// <summary>
		/// The encoded bytes are copied into ebcdicArray starting at start. The array must already
		/// be big enough to hold them.
		/// </summary>
		public static void UnicodeToEbcdic( int ccsid, CString unicodeString, CByteArray ebcdicArray, int start)
		{
			// Translate the data to specified ebcidc string.
			byte[] ebcdicString = EBCDICTranscoders.ToBytes((short) ccsid, (unicodeString.c_str()));
			System.Array.Copy( ebcdicString, 0, ebcdicArray.GetData(), start, ebcdicString.Length );
		}
		
		public static CString EbcdicToUnicode( int ccsid, CByteArray ebcdicString)
		{
			return EbcdicToUnicode(ccsid, ebcdicString, 0, ebcdicString.GetSize());
		}

		public static CString EbcdicToUnicode( int ccsid, CByteArray ebcdicArray, int start, int length)
		{
			// ccsid is cast to short, so it must fit in 16 bits.
			return new CString( EBCDICTranscoders.ToString( (short) ccsid , ebcdicArray.GetData(), start, length ) );
		}

	    public static CString BinaryToUncode(CByteArray binaryString)
		{
			return BinaryToUncode(binaryString, 0, binaryString.GetSize());
		}
		
		// For this implementation just translate the given number of bytes of the binary data into CByteArray. 
		// This does not require any character set transformations. 
		public static CString BinaryToUncode(CByteArray binaryString, int start, int length)
		{
			CByteArray str = new CByteArray();
			str.SetSize(length);
			for (int index=0; index<length; index++)
				str[index] = binaryString[start+index];
			return new CString(new CString( str ));
		}
	}
}
