using System;

namespace as400recio
{
	/// <summary>
	/// MFC-style string with value semantics. An instance never changes: the editing members
	/// (MakeUpper, Trim, ...) return a new CString, as an MFC CString copied on assignment would
	/// behave. Substring takes a begin and an end index, as the translated Java code expects.
	/// == and != compare the text.
	/// </summary>
	public class CString : CObject, IComparable<CString>
	{
		private readonly string m_Value;

		public CString()
		{
			m_Value = string.Empty;
		}

		public CString(string value)
		{
			m_Value = value ?? string.Empty;
		}

		public CString(CString value)
		{
			m_Value = value?.m_Value ?? string.Empty;
		}

		public CString(char ch, int repeat)
		{
			m_Value = new string(ch, repeat);
		}

		/// <summary>
		/// One character per byte, up to the first zero byte (the bytes are a C string).
		/// </summary>
		public CString(CByteArray bytes)
		{
			var chars = new char[bytes.GetSize()];
			int length = 0;
			while (length < chars.Length && bytes[length] != 0)
			{
				chars[length] = (char)bytes[length];
				length++;
			}
			m_Value = new string(chars, 0, length);
		}

		public static implicit operator CString(string value)
		{
			return value == null ? null : new CString(value);
		}

		public string c_str()
		{
			return m_Value;
		}

		public int GetLength()
		{
			return m_Value.Length;
		}

		public bool IsEmpty()
		{
			return m_Value.Length == 0;
		}

		public char GetAt(int index)
		{
			return m_Value[index];
		}

		/// <summary>
		/// The character at index narrowed to its low byte, for the one-letter type codes.
		/// </summary>
		public char AsciiCharAt(int index)
		{
			return (char)(m_Value[index] & 0xFF);
		}

		public CString Left(int count)
		{
			return new CString(m_Value.Substring(0, Math.Min(Math.Max(count, 0), m_Value.Length)));
		}

		public CString Right(int count)
		{
			count = Math.Min(Math.Max(count, 0), m_Value.Length);
			return new CString(m_Value.Substring(m_Value.Length - count));
		}

		public CString Substring(int beginIndex)
		{
			return new CString(m_Value.Substring(beginIndex));
		}

		/// <summary>
		/// The characters from beginIndex up to, not including, endIndex.
		/// </summary>
		public CString Substring(int beginIndex, int endIndex)
		{
			return new CString(m_Value.Substring(beginIndex, endIndex - beginIndex));
		}

		public int IndexOf(char ch, int start = 0)
		{
			return m_Value.IndexOf(ch, start);
		}

		public int IndexOf(string text, int start = 0)
		{
			return m_Value.IndexOf(text, start, StringComparison.Ordinal);
		}

		public int LastIndexOf(string text)
		{
			return m_Value.LastIndexOf(text, StringComparison.Ordinal);
		}

		public CString Trim()
		{
			return new CString(m_Value.Trim());
		}

		public CString TrimLeft()
		{
			return new CString(m_Value.TrimStart());
		}

		public CString TrimRight()
		{
			return new CString(m_Value.TrimEnd());
		}

		public CString MakeUpper()
		{
			return new CString(m_Value.ToUpperInvariant());
		}

		public int Compare(string text)
		{
			return string.CompareOrdinal(m_Value, text);
		}

		public bool Equals(string text)
		{
			return string.Equals(m_Value, text, StringComparison.Ordinal);
		}

		public bool Equals(CString text)
		{
			return !ReferenceEquals(text, null) && Equals(text.m_Value);
		}

		public bool EqualsIgnoreCase(string text)
		{
			return string.Equals(m_Value, text, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return obj is CString other ? Equals(other) : obj is string text && Equals(text);
		}

		public override int GetHashCode()
		{
			return m_Value.GetHashCode();
		}

		public int CompareTo(CString other)
		{
			return ReferenceEquals(other, null) ? 1 : string.CompareOrdinal(m_Value, other.m_Value);
		}

		public override string ToString()
		{
			return m_Value;
		}

		public static bool operator ==(CString lhs, CString rhs)
		{
			if (ReferenceEquals(lhs, rhs))
			{
				return true;
			}
			return !ReferenceEquals(lhs, null) && lhs.Equals(rhs);
		}

		public static bool operator !=(CString lhs, CString rhs)
		{
			return !(lhs == rhs);
		}

		public static CString operator +(CString lhs, CString rhs)
		{
			return new CString(lhs?.m_Value + rhs?.m_Value);
		}

		public static CString operator +(CString lhs, string rhs)
		{
			return new CString(lhs?.m_Value + rhs);
		}

		public static CString operator +(string lhs, CString rhs)
		{
			return new CString(lhs + rhs?.m_Value);
		}
	}
}
