/*
 * Holds the eight characters of a box border and converts them to and from a UTF-16 text record,
 * an XML element and a display string. Characters, the position setters, CopyFrom and Deserialize
 * each replace or edit m_Characters and clear the cached string that Characters rebuilds on
 * demand. Spaces are written as '±' in the text record and turned back into spaces on reading. The
 * XML constructor accepts either form.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
namespace ixrinia.Repository
{
	public class Border : DbItem, ICopyable, IBorder, IEquatable<Border>
	{
		public const ulong BF_CHANGED = 1UL;
		public const ulong BF_DELETED = 2UL;
		public const ulong BF_LOCKED = 4UL;
		public const ulong BF_TEMPFLAGS = 65535UL;
		/// <summary>
		/// Positions are fixed: 0 top-left, 1 top-middle, 2 top-right, 3 middle-left, 4
		/// middle-right, 5 bottom-left, 6 bottom-middle, 7 bottom-right; a new border is eight
		/// spaces.
		/// </summary>
		private char[] m_Characters = { ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ' };
		/// <summary>
		/// Cache of new string(m_Characters), built lazily by Characters and reset to null whenever
		/// the array is replaced or edited.
		/// </summary>
		private string? m_CharactersString = null;
		public Border()
		{
		}
		/// <summary>
		/// Maps '±' in the chars attribute back to space; the Characters setter then rejects any
		/// value that is not exactly eight characters.
		/// </summary>
		public Border(XElement element)
		{
			if (element.Name != "Border")
			{
				throw new XmlException("Expecting <Border> XML element");
			}
			Characters = element.Attribute("chars").Value.Replace('±', ' ');
		}
		/// <summary>
		/// Returns the backing array itself, not a copy.
		/// </summary>
		public char[] RawCharacters
		{
			get
			{
				return m_Characters;
			}
		}
		public virtual string Characters
		{
			get
			{
				return m_CharactersString ?? (m_CharactersString = new string(m_Characters));
			}
			set
			{
				// One character per position; any other length throws ArgumentException and leaves
				// the border unchanged.
				if (value.Length != 8)
				{
					throw new ArgumentException();
				}
				m_Characters = value.ToCharArray();
				m_CharactersString = null;
			}
		}
		public virtual string DisplayCharacters
		{
			get
			{
				return Characters.Replace(' ', '█');
			}
		}
		/// <summary>
		/// Every position setter goes through here so the cached string is dropped along with the
		/// edit.
		/// </summary>
		private void SetCharacter(int index, char @char)
		{
			m_Characters[index] = @char;
			m_CharactersString = null;
		}
		public virtual char TopLeftCharacter
		{
			get
			{
				return m_Characters[0];
			}
			set
			{
				SetCharacter(0, value);
			}
		}
		public virtual char TopMiddleCharacter
		{
			get
			{
				return m_Characters[1];
			}
			set
			{
				SetCharacter(1, value);
			}
		}
		public virtual char TopRightCharacter
		{
			get
			{
				return m_Characters[2];
			}
			set
			{
				SetCharacter(2, value);
			}
		}
		public virtual char MiddleLeftCharacter
		{
			get
			{
				return m_Characters[3];
			}
			set
			{
				SetCharacter(3, value);
			}
		}
		public virtual char MiddleRightCharacter
		{
			get
			{
				return m_Characters[4];
			}
			set
			{
				SetCharacter(4, value);
			}
		}
		public virtual char BottomLeftCharacter
		{
			get
			{
				return m_Characters[5];
			}
			set
			{
				SetCharacter(5, value);
			}
		}
		public virtual char BottomMiddleCharacter
		{
			get
			{
				return m_Characters[6];
			}
			set
			{
				SetCharacter(6, value);
			}
		}
		public virtual char BottomRightCharacter
		{
			get
			{
				return m_Characters[7];
			}
			set
			{
				SetCharacter(7, value);
			}
		}

		public void CopyFrom(ICopyable item)
		{
			CopyFrom(item as Border);
		}
		/// <summary>
		/// Clones the source array so the two borders never share storage.
		/// </summary>
		internal void CopyFrom(Border item)
		{
			m_Characters = item.m_Characters.Clone() as char[];
			m_CharactersString = null;
		}
		/// <summary>
		/// Parses text such as 00000000,1200,"abcdefgh": the first eight characters are read as a
		/// hex number, an optional comma is skipped, the run of hex digits after it ("1200") is
		/// skipped, another optional comma is skipped, and the quoted part must yield exactly eight
		/// characters.
		/// </summary>
		public void Deserialize(string definition)
		{
			Deserializing = true;
			m_CharactersString = null;
			// Assume previous version file
			var token = definition.TrimStart();
			var colourToken = token.Substring(0, 8);
			ulong colour = ulong.Parse(colourToken, NumberStyles.AllowHexSpecifier);
			token = token.Substring(8).TrimStart();
			if (token[0] == ',')
			{
				token = token.Substring(1).TrimStart();
			}
			// Any letter in this run (hex A to F) marks the border invalid, which makes the method
			// throw at the end, after the characters have been stored.
			while (HexEncoding.IsHexDigit(token[0]))
			{
				// Deal with more recent format files with non-hex spurious characters added at the end
				if (char.IsLetter(token[0]))
				{
					IsInvalid = true;
				}
				token = token.Substring(1);
			}
			token = token.TrimStart();
			if (token[0] == ',')
			{
				token = token.Substring(1).TrimStart();
			}
			var characters = StringHelper.ParseQuotes(token, 0);
			
			// A shorter result is space-padded and stored before throwing, so the border keeps
			// eight usable characters; a longer one is stored as it is.
			if (characters.Length != 8)
			{
				// corrupted border so fix
				characters = characters.PadRight(8);
				m_Characters = characters.ToCharArray();
				throw new ArgumentException(definition);
			}
			m_Characters = characters.ToCharArray();
			// Double check for odd format file
			for (var i = 0; i < 8; i++)
			{
				// NUL and '±' both become space, reversing the substitution Serialize makes on the
				// way out.
				if (m_Characters[i] == '\u0000' || m_Characters[i] == '±')
				{
					m_Characters[i] = ' ';
				}
			}
			Deserializing = false;
			if (IsInvalid)
			{
				throw new Exception("invalid border");
			}
		}
		protected override void InternalDeserialize(byte[] bytes)
		{
			Deserializing = true;
			// Read as UTF-16, the same encoding Serialize writes.
			var definition = Encoding.Unicode.GetString(bytes);
			Deserialize(definition);
			Deserializing = false;
		}
		public override byte[] Serialize()
		{
			var result = new StringBuilder();
			ulong colour = 0;
			// Masking zero still yields zero, so the first field is written as 00000000.
			colour = colour & 0xffffffffffff0000UL;
			// $aarrggbb,1200,"¼═¿║║└═┘"
			result.Append(colour.ToString("X8"));	// Not really colour, but like colour attribute, and original Screen Designer writes it in hex
			result.Append(",");
			result.Append(1200.ToString());
			result.Append(",");
			var chars = new string(m_Characters);
			chars = chars.Replace(' ', '±');	// Need non-space for screen layout recognition
			result.Append(StringHelper.AddQuotes(chars));
			return Encoding.Unicode.GetBytes(result.ToString());
		}
		public bool Equals(Border? border)
		{
			if (border == null)
				return false;
			// Two borders are equal when their eight characters match; null is never equal.
			return ReferenceEquals(this, border) ? true : Characters == border?.Characters;
		}
		/// <summary>
		/// Writes the characters with plain spaces; the XML constructor reads this and the '±' form
		/// alike.
		/// </summary>
		public XElement ToXElement()
		{
			return
				new XElement("Border",
					new XAttribute("chars", Characters));
		}
		public override string ToString()
		{
			return DisplayCharacters;
		}
	}
}
