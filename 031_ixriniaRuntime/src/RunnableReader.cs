/*
 * Decodes the binary runnable record: a fixed-size header holding the flags and property count,
 * then that many properties, then, for macros, UTF-16 source filling the rest of the buffer. The
 * name property goes into Name. Every other property goes into a map keyed by property code, which
 * Runnable.Load consumes.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
	/// <summary>
	/// The property code and type are kept privately; only the decoded value is exposed, under two
	/// names.
	/// </summary>
	public struct CodeTypeValueTuple
	{
		private ushort prop;      // property code
		private ushort type;      // data type

		public CodeTypeValueTuple(ushort _prop, ushort _type, Value value)
		{
			prop = _prop;
			type = _type;
			Value = value;
		}

		public Value Value { get; }

		public Value ValueStruct => Value;
	}

	public class RunnableReader
	{
		public class PropertyMap : Dictionary<RunnablePropertyCodes, CodeTypeValueTuple>
		{
		}

		public string Name { get; }

		public bool IsScript => (0 != (Flags & RunnableFlags.SCRIPT));

		public bool IsMacro => !IsScript;

		public RunnableFlags Flags { get; }

		public PropertyMap Properties { get; }

		public RunnableReader(BufferReader bufferReader)
		{
			Properties = new PropertyMap();
			MACREC macRec = ReadMacroRecord(bufferReader);
			// Only the upper 16 flag bits are kept, matching what Runnable.SaveHeader writes.
			Flags = macRec.dwFlags & unchecked((RunnableFlags)0xFFFF0000);

			using (var propertyReader = new PropertyReader(bufferReader))
			{
				for (int propNum = 0; propNum < macRec.sProps; propNum++)
				{
					PropertyHeader header = propertyReader.NextHeader();
					// Only property versions 0 and 1 are accepted; any other version throws
					// RunnableCorruptException.
					if (1 != header.Version() && header.Version() != 0)
					{
						throw new RunnableCorruptException();
					}

					// RunnableName is a special case, get it out of the way first and skip to the next iteration
					if (header.Code() == (int)RunnablePropertyCodes.NAME)
					{
						Name = header.ReadText();
						continue;
					}

					var code = (RunnablePropertyCodes)header.Code();
					// A repeated code overwrites the earlier entry, so the map holds the last
					// value for each code.
					Properties[code] = new CodeTypeValueTuple((ushort)header.Code(), (ushort)header.Type(), header.ReadValue());
				}

				if ((Flags & RunnableFlags.SCRIPT) != RunnableFlags.SCRIPT)
				{
					// Macros store code directly in the file after the property block
					var rawBufferData = bufferReader.ReadBlock(bufferReader.Remaining);

					string strSource = Encoding.Unicode.GetString(rawBufferData);

					Properties[RunnablePropertyCodes.SCRIPTCODE] = new CodeTypeValueTuple(
						(int)RunnablePropertyCodes.SCRIPTCODE, (int)ValueType.VALTYPE_STRING4, new Value(strSource));
				}
			}
		}

		private RunnableReader()
		{
			Properties = new PropertyMap();

			// No source, treat it as an empty VBScript script
			Flags = RunnableFlags.SCRIPT;
			Properties[RunnablePropertyCodes.SCRIPTCODE] = new CodeTypeValueTuple(
				(int)RunnablePropertyCodes.SCRIPTCODE, (int)ValueType.VALTYPE_STRING4, new Value(string.Empty));
			Properties[RunnablePropertyCodes.SCRIPTLANG] = new CodeTypeValueTuple(
				(int)RunnablePropertyCodes.SCRIPTLANG, (int)ValueType.VALTYPE_STRING4, new Value("VBScript"));
		}

		/// <summary>
		/// Reads and checks only the header, which advances the reader past it.
		/// </summary>
		public static RunnableFlags ReadFlags(BufferReader bufferReader)
		{
			MACREC macRec = ReadMacroRecord(bufferReader);
			return macRec.dwFlags & unchecked((RunnableFlags)0xFFFF0000);
		}

		/// <summary>
		/// Throws RunnableCorruptException when the stored size field differs from the marshalled
		/// struct size.
		/// </summary>
		private static MACREC ReadMacroRecord(BufferReader bufferReader)
		{
			MACREC macRec = MarshalHelper.RawDeserialize<MACREC>(bufferReader.ReadBlock(Marshal.SizeOf(typeof(MACREC))));

			// check macro header to verify struct size
			if (Marshal.SizeOf(typeof(MACREC)) != macRec.sSize)
			{
				throw new RunnableCorruptException();
			}

			return macRec;
		}
	}
}
