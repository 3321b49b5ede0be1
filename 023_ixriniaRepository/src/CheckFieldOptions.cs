/*
 * Holds two check-field options and stores them as one 16-bit flag word after a version word,
 * padded with zero bytes. CheckOptionFlags converts between the bools and that word.
 */
using System;
using ixrinia.Utilities;
namespace ixrinia.Repository
{
	public class CheckFieldOptions : IBinarySerializable
	{
		public bool Deserializing { get; private set; }
		public bool IsInvalid { get { return false; } } // Never should be
		public bool UseExplicitChoices { get; set; } = true;
		public bool UseTriState { get; set; } = false;
		public virtual Interfaces.CheckOptionFlags CheckOptionFlags
		{
			get
			{
				Interfaces.CheckOptionFlags flags = 0;
				if (UseExplicitChoices)
				{
					flags |= Interfaces.CheckOptionFlags.UseMatchValues;
				}
				if (UseTriState)
				{
					flags |= Interfaces.CheckOptionFlags.UseTriState;
				}
				return flags;
			}
			set
			{
				// Tests fixed bits 0x0001 and 0x0004, so the getter's UseMatchValues and
				// UseTriState must have those values to round-trip; e.g. 5 sets both options, 4
				// only UseTriState.
				UseExplicitChoices = (1 == ((int)value & 0x0001));
				UseTriState = (4 == ((int)value & 0x0004));
			}
		}
		public void Deserialize(byte[] bytes)
		{
			using (var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(bytes)))
			{
				Deserializing = true;
				var version = reader.ReadInt16(); // Assume 10 or greater
				CheckOptionFlags = (Interfaces.CheckOptionFlags)reader.ReadInt16();
				Deserializing = false;
			}
		}
		/// <summary>
		/// Produces 2 + 2 + 64 = 68 bytes; Deserialize discards the version word and reads only the
		/// flag word.
		/// </summary>
		public byte[] Serialize()
		{
			var bytes = new System.Collections.Generic.List<byte>();
			bytes.AddRange(BitConverter.GetBytes((Int16)68)); // version 6.8
			bytes.AddRange(BitConverter.GetBytes((Int16)(int)CheckOptionFlags));
			bytes.AddRange(new byte[64]); // Filler
			return bytes.ToArray();
		}
	}
}
