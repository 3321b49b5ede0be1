using System;
using ixrinia.Utilities;

/// <summary>
/// Reversible keyed encoding of strings into upper-case hex with a 16-bit additive checksum.
/// </summary>
public class Crypt
{	// Constants
	private const int PrefixPadding = 6;
	private const int PostfixPadding = 3;
	private const int ShortPasswordLength = 10;
	private const int LongPasswordLength = 246;

	/// <summary>
	/// Short buffer: 6 + 10 + 3 = 19 chars. Long buffer: 6 + 246 + 3 = 255. A password over 246
	/// chars does not fit, and CopyTo throws.
	/// </summary>
	private const int ShortEncodedPasswordLength = PrefixPadding + ShortPasswordLength + PostfixPadding;
	private const int LongEncodedPasswordLength = PrefixPadding + LongPasswordLength + PostfixPadding;

	private const int PASSWORD_SEED = 8;

	// Implementation
	#region Public Implementation

	// Encode for storage
	public static void Encode(ref string data, int iSeed)
	{	data = Encode( data, iSeed );
	}

	// Decode for use
	public static bool Decode(ref string data, int iSeed)
	{	return Decode( ref data, data.Length, iSeed );
	}

	// Encode a password
	public static void EncodePassword(ref string password)
	{	char[] m;

		// 
		// Allocate buffer for encoded password
		//
		if( password.Length <= ShortPasswordLength )
		{	m = new char[ShortEncodedPasswordLength];
		}	else
		{	m = new char[LongEncodedPasswordLength];
		}

		//
		// Pre-fill buffer with blanks
		//
		for( int i=0; i < m.Length; i++ )
		{	if( m[i] == 0 )
			{	m[i] = ' ';
			}
		}

		//
		// Copy it into the middle
		//
		password.CopyTo(0, m, 6, password.Length );

			//
			// Fill rest with random fluff
			//
			Random rnd = new Random();

			// Random prefix chars in 0..255 make the same password encode differently each time.
			// Decoding drops them.
			for( int i=0; i < 6; i++)
			{	m[i] = (char)(rnd.Next() % 256);
			}

			if( password.Length >= ShortPasswordLength )
			{	for( int i=LongEncodedPasswordLength - 3; i < m.Length; i++ )
				{	m[i] = (char)(rnd.Next() % 256);
				}
			}

		//
		// Make it a clear string
		//
		string sOutput = new string( m );

		//
		// Encode with our seed
		//
		password = Encode( sOutput, PASSWORD_SEED );

		return;
	}

	// Decodes a password
	public static void DecodePassword(ref string decodedPassword)
	{	//
		// Decode it
		//
		Decode( ref decodedPassword, PASSWORD_SEED );

		//
		// Grab the actual password
		//
		if( decodedPassword.Length < PrefixPadding + 3 )
		{	return;
		}

		// Removes the six-char prefix and the three-char postfix, then the blank fill. A password
		// that ends in spaces loses those spaces.
		decodedPassword = decodedPassword.Substring( 6 );
		decodedPassword = decodedPassword.Substring(0, decodedPassword.Length - PostfixPadding );
		decodedPassword = decodedPassword.TrimEnd(new Char[] { ' ' });
	}
	#endregion

	#region Private Implementation

	// Implementation

	// Encode for storage
	private static string Encode(string szData, int iKey)
	{	int iLength = szData.Length;
		int iHash;
		char ch;

		char cNextModifier;

		//
		// Loop through each char, encode it and
		// calculate a hash.  The output starts with "00"
		// and the hash is appended at the end.
		//
		string szOutput = "00";

		iHash = 0;
		cNextModifier = (char)0x3039;

		for (int i = 0; i < iLength; i++)
		{	ch = szData[i];

			// Char arithmetic wraps modulo 65536. The position term makes repeated input chars
			// encode differently.
			ch = (char) (ch + (ushort)((i+1) * iKey));

			ch+= cNextModifier;

			iHash = (iHash + ch);

			// Each char becomes exactly four hex digits, so the output is 2 + 4n + 4 chars. For
			// example, 19 chars become 82.
			szOutput += string.Format("{0:X04}",(int)ch );

			// The next modifier comes from the encoded char, so the decoder can rebuild it from
			// the input alone.
			cNextModifier = (char) ( ch * iKey );
		}

		// generate the hash (checksum)
		szOutput += string.Format("{0:X04}",(int)(ushort)iHash );

		return szOutput;

	}

	// Gets a hex number from the input string
	private static UInt32 GetHex(StringIterator p, int iSize)
	{	int i;
		UInt32 uiValue = 0;

		// Only digits and upper-case A-F give correct values. Any other char yields a wrong value
		// without an error.
		for( i=0; i < iSize; i++)
		{	if( char.IsDigit( (char)p ) )
			{	uiValue = uiValue * 16 + (uint)((char)p - '0');
			}	else
			{	uiValue = uiValue * 16 + (uint)((char)p - 'A') + 10;
			}

			p++;
		}

		return uiValue;
	}

	/// <summary>
	/// Decode for use.
	/// </summary>
	private static bool Decode(ref string strData, int iLen, int iKey)
	{	int iHash;
		char ch,chTestCh, chRealChar;

		System.Text.StringBuilder builder = new System.Text.StringBuilder();

		char chNextModifier;

		if( iLen == 0 )
		{	return true;
		}

		//
		// Data without the "00" prefix was encoded as ANSI
		//
		if (string.CompareOrdinal(strData.Substring(0, 2), "00") != 0)
		{	return DecodeAnsi(ref strData, iLen / 2, iKey);
		}

		//
		// Verify encoding length
		//
		if( strData.Length != iLen )
		{	return false;
		}

		//
		// Get real hash
		//
		char[] chArray = strData.ToCharArray();
		// The last four hex digits hold the checksum. The decode loop stops before them.
		StringIterator p = new StringIterator( chArray, iLen - 4 );
		StringIterator end = new StringIterator( chArray, chArray.Length - 4 );

		ch = (char) GetHex( p, 4 );

		//
		// Check hash of input
		//
		iHash = 0;

		//
		// Go through input
		//
		p = new StringIterator( chArray, 2 );
		chNextModifier = (char)0x3039;

		// Reads four hex digits per char, between the "00" prefix and the checksum.
		for( int i=0; p != end; i++)
		{	//
			// Get value, accumulate hash
			//
			chTestCh = (char) GetHex( p, 4);

			p+=4;
			iHash += chTestCh;

			//
			// Move to real byte, decode, accumulate string.
			//
			chRealChar = chNextModifier;
			// Taken from the encoded value before subtraction, mirroring Encode.
			chNextModifier = (char) ( chTestCh * iKey );
			chRealChar = (char)(chTestCh - chRealChar);

			chRealChar = (char)(chRealChar - ((i + 1)  * iKey));

			builder.Append( chRealChar );
		}

		//
		// Check checksum
		//
		if ( (ushort)iHash != ch)
		{	return false;
		}

		//
		// Output it
		//
		strData = builder.ToString();

		return true;
	}

	// Decodes a string that was encoded as ANSI instead of unicode
	private static bool DecodeAnsi(ref string szData, int iLen, int iKey)
	{	int iHash;
		byte ch,chTestCh, chRealChar;
		// Holds at most 100 decoded bytes plus a terminator.
		byte[] chOut = new byte[101];

		//
		// Verify encoding length
		//
		if( szData.Length != iLen )
		{	return false;
		}

		//
		// Get real hash
		//
		char[] chArray = szData.ToCharArray();
		StringIterator p = new StringIterator( chArray, iLen - 2 );

		ch = (byte) GetHex( p, 2 );

		//
		// Check hash of input
		//
		iHash = 0;
		p.Value = '\0';

		//
		// Go through input
		//
		p = new StringIterator( chArray );
		byte chPrev = 0;
		int i;

		for( i=0; (bool)p; i++)
		{	//
			// Get value, accumulate hash
			//
			chTestCh = (byte) GetHex( p, 2);

			p+=2;
			iHash += chTestCh;

			//
			// Move to real byte, decode, accumulate ASCII string.
			//
			chRealChar = chPrev;
			chPrev = chTestCh;

			// The first byte has no previous-byte modifier.
			if( i > 0 )
			{	chTestCh -= chRealChar;
			}

			chTestCh -= (byte)( ( i+1 ) * iKey );

			chOut[i] = chTestCh;
		}

		chOut[i] = 0;

		//
		// Check hash
		//
		if ( (byte)iHash != ch)
		{	return false;
		}

		szData = new string(System.Text.Encoding.Unicode.GetChars(chOut));

		return true;
	}

	#endregion
}
