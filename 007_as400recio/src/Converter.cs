using System.Collections.Concurrent;
using ixrinia.Utilities;

namespace as400recio
{
	/// <summary>
	/// Text conversion between Unicode and one host CCSID, over the EBCDIC transcoders. CCSID 0
	/// stands for the host CCSID set with setHostCcsid (37 until then); CCSID 65535 marks binary
	/// data that is not translated unless binary-as-character is asked for.
	/// </summary>
	public class Converter
	{
		public const int BINARY_CCSID = 65535;
		private const int DEFAULT_HOST_CCSID = 37;

		private static readonly ConcurrentDictionary<int, Converter> s_Converters = new ConcurrentDictionary<int, Converter>();
		private static int s_HostCcsid = DEFAULT_HOST_CCSID;

		private readonly int m_Ccsid;

		private Converter(int ccsid)
		{
			m_Ccsid = ccsid;
		}

		public static void setHostCcsid(int ccsid)
		{
			s_HostCcsid = ccsid > 0 ? ccsid : DEFAULT_HOST_CCSID;
		}

		public static Converter getConverter(int ccsid)
		{
			return s_Converters.GetOrAdd(ccsid, c => new Converter(c));
		}

		public int getCcsid()
		{
			return m_Ccsid == 0 ? s_HostCcsid : m_Ccsid;
		}

		/// <summary>
		/// Binary data (CCSID 65535) is translated with the host CCSID when binaryAsChar is set,
		/// and otherwise returned one character per byte.
		/// </summary>
		public string byteArrayToString(CByteArray data, int offset, int length, bool binaryAsChar)
		{
			int ccsid = getCcsid();
			if (ccsid == BINARY_CCSID)
			{
				if (!binaryAsChar)
				{
					var chars = new char[length];
					for (int i = 0; i < length; i++)
					{
						chars[i] = (char)data[offset + i];
					}
					return new string(chars);
				}
				ccsid = s_HostCcsid;
			}
			return EBCDICTranscoders.ToString((short)ccsid, data.GetData(), offset, length);
		}

		public byte[] stringToByteArray(string text)
		{
			int ccsid = getCcsid();
			if (ccsid == BINARY_CCSID)
			{
				var bytes = new byte[text.Length];
				for (int i = 0; i < text.Length; i++)
				{
					bytes[i] = (byte)text[i];
				}
				return bytes;
			}
			return EBCDICTranscoders.ToBytes((short)ccsid, text);
		}
	}
}
