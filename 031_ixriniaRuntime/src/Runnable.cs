/*
 * Holds the shared metadata of a macro or script and moves it between three forms: the binary
 * record that RunnableReader parses and Serialize writes, an XML element, and field copies of
 * another instance. Serialize writes a size-checked header, then the property block, then whatever
 * SaveExtra adds, and subclasses extend SaveProps, SaveExtra and Load for their own parts. Flags
 * holds the bits behind IsScript, IsLocal and ShowInMenu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Linq;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using DateTime = System.DateTime;
using ValueType = ixrinia.Objects.ValueType;

namespace ixrinia.Runtime
{
    [System.Diagnostics.DebuggerDisplay("Runnable(Name: {Name})")]
	public abstract class Runnable : IRunnable, ICloneable, ICopyable, IEquatable<Runnable>
	{
		public virtual string Key { get; set; }

		/// <summary>
		/// Rebuilds a 64-bit file time from the FILETIME halves. The low half is cast to uint so
		/// that a stored -1 adds 0xFFFFFFFF instead of subtracting one.
		/// </summary>
		private static DateTime BytesToDateTime(byte[] fileTimeBytes)
		{
			var fileTimeBuffer = MarshalHelper.RawDeserialize<System.Runtime.InteropServices.ComTypes.FILETIME>(fileTimeBytes);
			return DateTime.FromFileTime(((long) fileTimeBuffer.dwHighDateTime << 32) + (uint)fileTimeBuffer.dwLowDateTime);
		}

		/// <summary>
		/// Inverse of BytesToDateTime: the file time is split into its upper and lower 32 bits,
		/// with the int casts keeping only the bits that fit, and the struct is serialized raw.
		/// </summary>
		private static byte[] DateTimeToBytes(DateTime dateTime)
		{
			System.Runtime.InteropServices.ComTypes.FILETIME fileTimeBuffer = default(System.Runtime.InteropServices.ComTypes.FILETIME);
			var fileTimeLong = dateTime.ToFileTime();
			fileTimeBuffer.dwHighDateTime = (int) (fileTimeLong >> 32);
			fileTimeBuffer.dwLowDateTime = (int) fileTimeLong;
			return MarshalHelper.RawSerialize(fileTimeBuffer);
		}

		/// <summary>
		/// The string properties start empty rather than null, and both dates start at the current
		/// UTC time.
		/// </summary>
		protected Runnable()
		{
			Name = string.Empty;
			Group = string.Empty;
			Icon = string.Empty;
			Author = string.Empty;
			Company = string.Empty;
			Comments = string.Empty;
			ShortCutKey = string.Empty;
			DateCreated = DateTime.UtcNow;
			DateModified = DateTime.UtcNow;
			ModifiedBy = string.Empty;
			OriginalModifiedBy = string.Empty;

		}

		/// <summary>
		/// Splits at dots. "Report.Main" gives "Report" and "Main" and returns true. "A.B.C" gives
		/// "A" and "B" and returns false, because there are more than two parts. With no dot, the
		/// whole string is the name and the label is empty.
		/// </summary>
		public static bool SplitRunnableName(string runnable, out string runnableName, out string labelOrFunction)
		{
			runnableName = runnable;
			labelOrFunction = string.Empty;

			var splitName = runnable.Split('.');

			if (splitName.Length > 0)
			{
				runnableName = splitName[0];
			}
			if (splitName.Length > 1)
			{
				labelOrFunction = splitName[1];
			}

			return splitName.Length <= 2;
		}

		/// <summary>
		/// Fills the fields from a parsed property map. Optional string properties missing from the
		/// map keep their current values, which are empty strings on a fresh instance.
		/// </summary>
		protected virtual void Load(string name, RunnableFlags flags, RunnableReader.PropertyMap propBag)
		{
			Name = name;
			Flags = flags;

			if (propBag.TryGetValue(RunnablePropertyCodes.GROUP, out var tuple))
			{
				Group = (string)tuple.Value;
			}

			if (propBag.TryGetValue(RunnablePropertyCodes.ICON, out tuple))
			{
				Icon = (string)tuple.Value;
			}

			if (propBag.TryGetValue(RunnablePropertyCodes.AUTHOR, out tuple))
			{
				Author = (string)tuple.Value;
			}

			if (propBag.TryGetValue(RunnablePropertyCodes.COMPANY, out tuple))
			{
				Company = (string)tuple.Value;
			}

			if (propBag.TryGetValue(RunnablePropertyCodes.COMMENTS, out tuple))
			{
				Comments = (string)tuple.Value;
			}

			if (propBag.TryGetValue(RunnablePropertyCodes.SHORTCUTKEY, out tuple))
			{
				ShortCutKey = (string)tuple.Value;
			}

			if (propBag.TryGetValue(RunnablePropertyCodes.MODIFIEDBY, out tuple))
			{
				ModifiedBy = (string)tuple.Value;
			}

			DateCreated = DateTime.UtcNow;
			DateModified = DateTime.UtcNow;

			// Load the property create first
			if (propBag.TryGetValue(RunnablePropertyCodes.DATECREATED, out tuple))
			{
				DateCreated = BytesToDateTime((byte[])tuple.Value);
			}

			// Then load 'date last modified'
			if (propBag.TryGetValue(RunnablePropertyCodes.DATEMODIFIED, out tuple))
			{
				DateModified = BytesToDateTime((byte[]) tuple.Value);
			}
			else
			{
				// With no stored modification date, the record counts as unmodified since
				// creation.
				DateModified = DateCreated;
			}

			// Snapshot of the loaded ModifiedBy, kept apart so later edits to ModifiedBy can be
			// compared against it.
			OriginalModifiedBy = ModifiedBy;
		}

		/// <summary>
		/// The header must state the property count before the properties. So the name and
		/// properties are first written to a temporary stream, which is read back to count entries.
		/// Only then are the header, the property bytes and the SaveExtra output written, in that
		/// order.
		/// </summary>
		public byte[] Serialize()
		{
			BufferWriter fullBufferWriter = new BufferWriter();

			using (var propertyBuffer = new MemoryStream())
			{
				using (var propBufferWriter = new BufferWriter(propertyBuffer))
				using (var propertyWriter = new PropertyWriter(propBufferWriter))
				{
					SaveName(propertyWriter);
					SaveProps(propertyWriter);
				}

				short numProps = 0;
				propertyBuffer.Seek(0, SeekOrigin.Begin);

				using (var propertyReader = new PropertyReader(new BufferReader(propertyBuffer)))
				{
					while (!propertyReader.Eof())
					{
						// Each value has to be read to move past it to the next header; only the
						// count is kept.
						propertyReader.NextHeader().ReadValue();
						numProps++;
					}
				}

				SaveHeader(fullBufferWriter, numProps);
				fullBufferWriter.Write(propertyBuffer.ToArray());
				SaveExtra(fullBufferWriter);

				return fullBufferWriter.Buffer;
			}
		}

		/// <summary>
		/// Parses the buffer with RunnableReader and loads the result. The returned count excludes
		/// the name and, for non-script records, includes the source entry the reader adds.
		/// </summary>
		public int Deserialize(byte[] _buffer)
		{
			RunnableReader bufferReader = new RunnableReader(new BufferReader(new MemoryStream(_buffer)));
			Load(bufferReader.Name, bufferReader.Flags, bufferReader.Properties);
			return bufferReader.Properties.Count;
		}

		public string Name { get; set; }

		public string Group { get; set; }

		public string Icon { get; set; }

		public string Author { get; set; }

		public string Company { get; set; }

		public string Comments { get; set; }

		public DateTime DateCreated { get; private set; }

		public DateTime DateModified { get; set; }

		public string ModifiedBy { get; set; }

		public string OriginalModifiedBy { get; set; }

		/// <summary>
		/// A set HIDESMARTCLIENT bit means hidden, so this is true when that bit is clear. The
		/// setter only flips the bit when the value actually changes.
		/// </summary>
		public bool ShowInMenu
		{
			// Note, double negative
			get => 0 == (Flags & RunnableFlags.HIDESMARTCLIENT);

			set
			{
				if (value != ShowInMenu)
				{
					if (value)
					{
						Flags &= ~RunnableFlags.HIDESMARTCLIENT;
					}
					else
					{
						Flags |= RunnableFlags.HIDESMARTCLIENT;
					}
				}
			}
		}

		public string ShortCutKey { get; set; }

		public virtual bool IsScript => (0 != (Flags & RunnableFlags.SCRIPT));

		public bool IsLocal
		{
			get => (0 != (Flags & RunnableFlags.LOCAL));

			set
			{
				if (value)
				{
					Flags |= RunnableFlags.LOCAL;
				}
				else
				{
					Flags &= ~RunnableFlags.LOCAL;
				}
			}
		}

		protected RunnableFlags Flags { get; set; }

		/// <summary>
		/// Only the upper 16 flag bits are written, and RunnableReader masks the same way, so the
		/// lower 16 never survive a round trip. The reader uses sSize to reject a header of the
		/// wrong size.
		/// </summary>
		protected virtual void SaveHeader(BufferWriter bufferWriter, short props)
		{
			var macRec = new MACREC
			{
				sSize = (short) Marshal.SizeOf(typeof(MACREC)),
				dwFlags = Flags & unchecked((RunnableFlags)0xFFFF0000),
				sProps = props
			};

			bufferWriter.Write(MarshalHelper.RawSerialize(macRec));
		}

		protected virtual void SaveName(PropertyWriter propertyWriter)
		{
			// Written as an ordinary property, but RunnableReader pulls it out of the map and
			// exposes it as Name instead.
			propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.NAME, (byte) ValueType.VALTYPE_STRING4, new Value(Name));
		}

		/// <summary>
		/// Both dates and ModifiedBy are always written. The other strings are written only when
		/// non-empty, so Load keeps its defaults for them when they are absent.
		/// </summary>
		protected virtual void SaveProps(PropertyWriter propertyWriter)
		{
			/* Date created */
			var dateTimeBytes = DateTimeToBytes(DateCreated);

			propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.DATECREATED, (byte)ValueType.VALTYPE_BYTE, new Value(dateTimeBytes));

			/* Date Modified */
			dateTimeBytes = DateTimeToBytes(DateModified);
			propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.DATEMODIFIED, (byte)ValueType.VALTYPE_BYTE, new Value(dateTimeBytes));

			/* ModifiedBy */
			propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.MODIFIEDBY, (byte)ValueType.VALTYPE_STRING4, new Value(ModifiedBy));

			if (!string.IsNullOrEmpty(Group))
			{
				propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.GROUP, (byte)ValueType.VALTYPE_STRING4, new Value(Group));
			}

			if (!string.IsNullOrEmpty(Icon))
			{
				propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.ICON, (byte)ValueType.VALTYPE_STRING4, new Value(Icon));
			}

			if (!string.IsNullOrEmpty(Author))
			{
				propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.AUTHOR, (byte)ValueType.VALTYPE_STRING4, new Value(Author));
			}

			if (!string.IsNullOrEmpty(Company))
			{
				propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.COMPANY, (byte)ValueType.VALTYPE_STRING4, new Value(Company));
			}

			if (!string.IsNullOrEmpty(Comments))
			{
				propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.COMMENTS, (byte)ValueType.VALTYPE_STRING4, new Value(Comments));
			}

			if (!string.IsNullOrEmpty(ShortCutKey))
			{
				propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.SHORTCUTKEY, (byte)ValueType.VALTYPE_STRING4, new Value(ShortCutKey));
			}
		}

		protected virtual void SaveExtra(BufferWriter bufferWriter)
		{
			// The base record ends with an empty string; subclasses override this to append their
			// own data after the properties.
			bufferWriter.Write(string.Empty);
		}

		/// <summary>
		/// Copies every base field, including Flags. An argument that is not a Runnable throws
		/// ArgumentException.
		/// </summary>
		public virtual void Copy(IRunnable runnable)
		{
			if (runnable is Runnable copyable)
			{
				Name = copyable.Name;
				Group = copyable.Group;
				Icon = copyable.Icon;
				Author = copyable.Author;
				Company = copyable.Company;
				Comments = copyable.Comments;
				ShortCutKey = copyable.ShortCutKey;
				DateCreated = copyable.DateCreated;
				DateModified = copyable.DateModified;
				ModifiedBy = copyable.ModifiedBy;
				OriginalModifiedBy = copyable.OriginalModifiedBy;
				Flags = copyable.Flags;
			}
			else
			{
				throw new ArgumentException($"Incompatible type '{runnable.GetType().FullName}'.");
			}
		}
		#region Xml serialization

		/// <summary>
		/// The root is named Script or Macro according to the SCRIPT flag and carries a fixed
		/// version attribute. Dates are written in UTC. Optional elements appear only when set, and
		/// HideSmartClient appears only when the item is hidden.
		/// </summary>
		public virtual XElement ToXElement()
		{
			var macroContainer = new XElement(IsScript ? "Script" : "Macro",
				new XAttribute("name", Name),
				new XAttribute("version", "10.0"),
				new XElement("Author", Author),
				new XElement("Company", Company),
				new XElement("DateCreated", DateCreated.ToUniversalTime()),
				new XElement("DateModified", DateModified.ToUniversalTime()),
				new XElement("ModifiedBy", ModifiedBy)
				);

			if (!string.IsNullOrEmpty(Comments)) macroContainer.Add(new XElement("Comments", Comments));
			if (!string.IsNullOrEmpty(Group)) macroContainer.Add(new XElement("Group", Group));
			if (!string.IsNullOrEmpty(Icon)) macroContainer.Add(new XElement("Icon", Icon));
			if (!ShowInMenu) macroContainer.Add(new XElement("HideSmartClient", !ShowInMenu));		// yeah, double negative
			if (!string.IsNullOrEmpty(ShortCutKey)) macroContainer.Add(new XElement("ShortCutKey", ShortCutKey));
			
			return macroContainer;
		}

		/// <summary>
		/// Name, Author, Company and ModifiedBy become empty when absent. Dates that are missing or
		/// unparsable keep their current values, and absent optional elements leave their fields
		/// unchanged.
		/// </summary>
		public virtual void FromXElement(XElement element)
		{
			Name = element.Attribute("name")?.Value ?? string.Empty;
			Author = element.Element("Author")?.Value ?? string.Empty;
			Company = element.Element("Company")?.Value ?? string.Empty;

			if (DateTime.TryParse(element.Element("DateCreated")?.Value ?? string.Empty, out var date)) DateCreated = date;
			if (DateTime.TryParse(element.Element("DateModified")?.Value ?? string.Empty, out date)) DateModified = date;

			ModifiedBy = element.Element("ModifiedBy")?.Value ?? string.Empty;
			OriginalModifiedBy = ModifiedBy;

			if (element.Element("Comments") != null) Comments = element.Element("Comments")?.Value ?? string.Empty;
			if (element.Element("Group") != null) Group = element.Element("Group")?.Value ?? string.Empty;
			if (element.Element("Icon") != null) Icon = element.Element("Icon")?.Value ?? string.Empty;
			if (element.Element("HideSmartClient") != null)
			{
				if (bool.TryParse(element.Element("HideSmartClient")?.Value ?? string.Empty, out var hidden)) ShowInMenu = !hidden;
			}
			if (element.Element("ShortCutKey") != null) ShortCutKey = element.Element("ShortCutKey")?.Value ?? string.Empty;
		}
		#endregion

		/// <summary>
		/// Equality is reference identity only; two runnables with the same fields are not equal.
		/// </summary>
		public virtual bool Equals(Runnable other)
		{
			return other != null && ReferenceEquals(this, other);
		}

		public override string ToString()
		{
			return !string.IsNullOrEmpty(Name) ? Name : "<Unnamed>";
		}

		#region ICopyable Implementation

		/// <summary>
		/// Unlike Copy, an item that is not a Runnable is ignored without an exception.
		/// </summary>
		public void CopyFrom(ICopyable item)
		{
			if (item is Runnable runnablecItem)
			{
				Copy(runnablecItem);
			}
		}

		#endregion

		#region ICloneable Implementation

		public abstract object Clone();

		#endregion

		/// <summary>
		/// Anything that is not a Macro is cast to Script, so any other Runnable subclass throws
		/// InvalidCastException here.
		/// </summary>
		public static List<string> GetFunctions(Runnable runnable)
		{
			return runnable is Macro macro ? GetMacroLabels(macro) : GetScriptFunctions((Script)runnable);
		}

		/// <summary>
		/// Collects "MacroName.Label" for each non-comment action with a non-blank label, in action
		/// order. Returns null rather than an empty list when there are none.
		/// </summary>
		public static List<string> GetMacroLabels(Macro macro)
		{
			List<string> labels = new List<string>();

			foreach (var action in macro.Actions)
			{
				if (!action.IsComment && !string.IsNullOrWhiteSpace(action.Label))
				{
					labels.Add(macro.Name + "." + action.Label);
				}
			}

			return labels.Count > 0 ? labels : null;
		}

		/// <summary>
		/// Looks for lines starting with "function ", or with "sub " for VBScript, ignoring case
		/// and leading whitespace. For "  Function Foo(a)" the text after the keyword is "Foo(a)";
		/// it is cut at the first '(', space, tab or line break to "Foo", giving "Name.Foo".
		/// Returns null when nothing is found.
		/// </summary>
		public static List<string> GetScriptFunctions(IScript script)
		{
			List<string> funcs = new List<string>();
			foreach (string s in script.Source.Split('\n'))
			{
				string lineTrimed = s.TrimStart();
				string funct = string.Empty;
				if (lineTrimed.StartsWith(@"function ", StringComparison.OrdinalIgnoreCase))
				{
					funct = lineTrimed.Substring(9);
				}
				else if (script.ScriptLanguage == @"VBScript" && lineTrimed.StartsWith(@"sub ", StringComparison.OrdinalIgnoreCase))
				{
					funct = lineTrimed.Substring(4);
				}

				if (!string.IsNullOrWhiteSpace(funct))
				{
					int pos = funct.IndexOfAny(new[] {'(', ' ', '\r', '\t', '\n'});
					if (pos >= 0)
					{
						funct = funct.Substring(0, pos);
					}

					if (!string.IsNullOrWhiteSpace(funct))
					{
						funcs.Add(script.Name + "." + funct.Trim());
					}
				}
			}

			return funcs.Count > 0 ? funcs : null;
		}
    }
}
