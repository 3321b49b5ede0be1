/*
 * Holds prompt button settings: a buddy property, key and value, plus a button image and caption.
 * PromptButtonOptions reads and writes them as a fixed-size Unicode record, padding each string
 * with zero chars to its slot. PromptButtonRules adds XML export and import and hands Save, Load,
 * Unlock and lock status to a repository item wrapper. Import saves through the dispatcher after
 * it updates the values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Utilities;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Repository
{
	public class PromptButtonOptions : IBinarySerializable
	{
		/// <summary>
		/// The image slot holds this many chars plus one terminator.
		/// </summary>
		private const short MAXPATHLEN = 260;
		
		/// <summary>
		/// Key codes and their names; code 0 maps to an empty name. The table is static and shared
		/// by all instances.
		/// </summary>
		private static Dictionary<int, string> m_KeyConstants = new Dictionary<int, string>
		{
			{0x00, ""},
			{0xF6, "KeyAttn"},
			{0x0C, "KeyClear"},
			{0x0D, "KeyEnter"},
			{0x2F, "KeyHelp"},
			{0xCF, "KeyHomeField"},
			{0x22, "KeyPageDown"},
			{0x21, "KeyPageUp"},
			{0x2A, "KeyPrint"},
			{0xC3, "KeyReset"},
			{0xC1, "KeySysReq"},
			{0xC2, "KeyTestReq"},
			{0x70, "KeyF1"},
			{0x71, "KeyF2"},
			{0x72, "KeyF3"},
			{0x73, "KeyF4"},
			{0x74, "KeyF5"},
			{0x75, "KeyF6"},
			{0x76, "KeyF7"},
			{0x77, "KeyF8"},
			{0x78, "KeyF9"},
			{0x79, "KeyF10"},
			{0x7A, "KeyF11"},
			{0x7B, "KeyF12"},
			{0x7C, "KeyF13"},
			{0x7D, "KeyF14"},
			{0x7E, "KeyF15"},
			{0x7F, "KeyF16"},
			{0x80, "KeyF17"},
			{0x81, "KeyF18"},
			{0x82, "KeyF19"},
			{0x83, "KeyF20"},
			{0x84, "KeyF21"},
			{0x85, "KeyF22"},
			{0x86, "KeyF23"},
			{0x87, "KeyF24"},
			{0xFD, "KeyPA1"},
			{0xD0, "KeyPA2"},
			{0xD1, "KeyPA3"}
		};
		
		/// <summary>
		/// A new read-only view over the shared table is made on each access.
		/// </summary>
		public ReadOnlyDictionary<int, string> KeyConstants => new ReadOnlyDictionary<int, string>(m_KeyConstants);

		// Deserialize and Serialize are very order / structure specific
		public string BuddyProperty { get; set; } = "";
		/// <summary>
		/// The default 0x73 is the table entry named KeyF4.
		/// </summary>
		public int BuddyKey { get; set; } = 0x73;
		public string BuddyValue { get; set; } = "";
		public string ButtonImage { get; set; } = "";
		public string ButtonCaption { get; set; } = "";

		public bool Deserializing { get; set; }

		public bool IsInvalid => false;

		public void Deserialize(byte[] bytes)
		{
			Deserializing = true;

			using (var br = new BinaryReader(new MemoryStream(bytes)))
			{
				// Each 512-byte slot holds 256 UTF-16 chars; the image slot holds (260+1)*2 = 522
				// bytes. The reader consumes 2062 bytes and ignores the 60-byte tail that
				// Serialize writes.
				BuddyProperty = Encoding.Unicode.GetString(br.ReadBytes(512));
				BuddyKey = br.ReadInt32();
				BuddyValue = Encoding.Unicode.GetString(br.ReadBytes(512));
				ButtonImage = Encoding.Unicode.GetString(br.ReadBytes((MAXPATHLEN+1)*2));
				ButtonCaption = Encoding.Unicode.GetString(br.ReadBytes(512));
			}

			// Zero padding is removed here after all slots are read.
			BuddyProperty = StringHelper.TrimNullAndExtract(BuddyProperty);
			BuddyValue = StringHelper.TrimNullAndExtract(BuddyValue);
			ButtonImage = StringHelper.TrimNullAndExtract(ButtonImage);
			ButtonCaption = StringHelper.TrimNullAndExtract(ButtonCaption);

			Deserializing = false;
		}

		public byte[] Serialize()
		{
			using (var bw = new BinaryWriter(new MemoryStream()))
			{
				bw.Write(Encoding.Unicode.GetBytes(BuddyProperty));
				// The string plus padding fills 256 chars. Example: "Help" gives 8 bytes plus 252
				// zero chars, 512 bytes in all. A string of 256 chars gets no terminator, and a
				// longer one makes the array size negative.
				bw.Write(Encoding.Unicode.GetBytes(new char[256-BuddyProperty.Length])); //zero term
				bw.Write(BuddyKey);
				bw.Write(Encoding.Unicode.GetBytes(BuddyValue));
				bw.Write(Encoding.Unicode.GetBytes(new char[256-BuddyValue.Length])); //zero term
				bw.Write(Encoding.Unicode.GetBytes(ButtonImage));
				// The image slot pads to 261 chars, so a path of 261 chars or more does not fit.
				bw.Write(Encoding.Unicode.GetBytes(new char[(MAXPATHLEN+1)-ButtonImage.Length])); //zero term
				bw.Write(Encoding.Unicode.GetBytes(ButtonCaption));
				bw.Write(Encoding.Unicode.GetBytes(new char[256-ButtonCaption.Length])); //zero term
				// Trailing zero bytes complete the record, making 2122 bytes in all.
				bw.Write(new byte[60]);
				return ((MemoryStream)bw.BaseStream).ToArray();
			}
		}
	}

	public class PromptButtonRules : PromptButtonOptions, IPromptButtonRules
	{
		private readonly RepositoryItemWrapper<PromptButtonOptions> m_PromptButtonOptionsWrapper;
		private readonly IDispatcher m_Dispatcher;

		public PromptButtonRules(IRepositoryItemView<PromptButtonOptions> promptButtonRulesView, IDispatcher dispatcher)
		{
			m_PromptButtonOptionsWrapper = new RepositoryItemWrapper<PromptButtonOptions>(this, promptButtonRulesView);
			m_Dispatcher = dispatcher;
		}
		
		public XElement Export()
		{
			// The version attribute is written but not read by Import.
			var element = new XElement("PromptButtons", new XAttribute("version", "10.0"));
			element.Add(new XElement("Buddy", new XAttribute("property", BuddyProperty), new XAttribute("key", BuddyKey), new XAttribute("value", BuddyValue)));
			element.Add(new XElement("Button", new XAttribute("image", ButtonImage), new XAttribute("caption", ButtonCaption)));
			return element;
		}
		
		public void Import(XElement element)
		{
			if (element.Name != "PromptButtons") throw new XmlException("Expecting <PromptButtons> XML tag");

			var buddy = element.Element("Buddy");
			// A missing Buddy or Button element leaves its values unchanged.
			if (buddy != null)
			{
				BuddyProperty = buddy.Attribute("property").Value;
				BuddyKey = int.Parse(buddy.Attribute("key").Value);
				BuddyValue = buddy.Attribute("value").Value;
			}

			var btn = element.Element("Button");
			if (btn != null)
			{
				ButtonImage = btn.Attribute("image").Value;
				ButtonCaption = btn.Attribute("caption").Value;
			}
			
			// The save is routed through the dispatcher after all values are set.
			m_Dispatcher.Invoke(new Action(Save)); 
		}

		public void Save()
		{
			m_PromptButtonOptionsWrapper.Save();
		}

		/// <summary>
		/// Whether the rules hold changes not yet saved.
		/// </summary>
		public bool IsChanged { get; set; }

		/// <summary>
		/// Taken from the wrapper, not tracked by this class.
		/// </summary>
		public bool IsLockedByUs => m_PromptButtonOptionsWrapper.IsLockedByUs;

		public void Unlock() => m_PromptButtonOptionsWrapper.Unlock();

		/// <summary>
		/// Reads the options again from the repository, dropping edits that were not saved.
		/// </summary>
		public void Load() => m_PromptButtonOptionsWrapper.Load();

		public override string ToString()
		{
			return "Prompt Buttons";
		}
	}
}
