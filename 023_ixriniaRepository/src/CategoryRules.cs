/*
 * Holds recognition and show options as bools and converts them to two storage forms.
 * CategoryRulesOptions packs the bools into four 16-bit flag words for a binary record and unpacks
 * them on Deserialize, each word passing through a flags property and an Int16 wrapper.
 * CategoryRules derives from it, saves that same instance through a RepositoryItemWrapper, and
 * exports or imports the options as a <Categories> XML element, saving once after an import.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Utilities;
namespace ixrinia.Repository
{
	/// <summary>
	/// The bools are the stored state; the flag properties build their words from them on each read
	/// and set them on each write.
	/// </summary>
	public class CategoryRulesOptions : Interfaces.ICategoryRules, IBinarySerializable
	{
		/// <summary>
		/// Raised while Deserialize reads the record and lowered once all four words have been
		/// applied.
		/// </summary>
		public bool Deserializing { get; set; }
		public bool IsInvalid { get { return false; } } // Never should be
		public bool ShowFieldMarkers { get; set; } = false;
		public bool ShowOutputBorders { get; set; } = false;
		public bool ShowAdvancedIgnoreUnderline { get; set; } = false;
		/// <summary>
		/// Starts from All and clears the bit of each recognition option that is false, so with
		/// every option at its default of true the result is All; any bits in All beyond these
		/// fourteen stay set.
		/// </summary>
		private Interfaces.RecogniseFlags RecogniseFlags
		{
			get
			{
				Interfaces.RecogniseFlags flags = Interfaces.RecogniseFlags.All; // Default values
				if (RecogniseSubfiles == false)
				{
					flags &= ~Interfaces.RecogniseFlags.Subfiles;
				}
				if (RecogniseMenus == false)
				{
					flags &= ~Interfaces.RecogniseFlags.Menus;
				}
				if (RecogniseMLEs == false)
				{
					flags &= ~Interfaces.RecogniseFlags.MLEs;
				}
				if (RecogniseComboBoxes == false)
				{
					flags &= ~Interfaces.RecogniseFlags.ComboBoxes;
				}
				if (RecogniseDateFields == false)
				{
					flags &= ~Interfaces.RecogniseFlags.DateFields;
				}
				if (RecogniseRadioButtons == false)
				{
					flags &= ~Interfaces.RecogniseFlags.RadioButtons;
				}
				if (RecogniseCheckBoxes == false)
				{
					flags &= ~Interfaces.RecogniseFlags.CheckBoxes;
				}
				if (RecogniseURLs == false)
				{
					flags &= ~Interfaces.RecogniseFlags.URLs;
				}
				if (RecogniseSpinButtons == false)
				{
					flags &= ~Interfaces.RecogniseFlags.SpinButtons;
				}
				if (RecognisePromptButtons == false)
				{
					flags &= ~Interfaces.RecogniseFlags.PromptButtons;
				}
				if (RecogniseHyperlinks == false)
				{
					flags &= ~Interfaces.RecogniseFlags.Hyperlinks;
				}
				if (RecogniseCommandEntryFields == false)
				{
					flags &= ~Interfaces.RecogniseFlags.CommandEntry;
				}
				if (RecogniseLines == false)
				{
					flags &= ~Interfaces.RecogniseFlags.Lines;
				}
				if (RecogniseNumericFields == false)
				{
					flags &= ~Interfaces.RecogniseFlags.NumericFields;
				}
				return flags;
			}
			set
			{
				// Each option is true only when its masked bit equals that flag's enum value, so
				// these literal masks must match RecogniseFlags; for a word of 0x0003 the first
				// two comparisons see 1 and 2 and the other twelve see 0.
				RecogniseSubfiles = ((int)value & 0x0001) == (int)Interfaces.RecogniseFlags.Subfiles;
				RecogniseMenus = ((int)value & 0x0002) == (int)Interfaces.RecogniseFlags.Menus;
				RecogniseMLEs = ((int)value & 0x0004) == (int)Interfaces.RecogniseFlags.MLEs;
				RecogniseComboBoxes = ((int)value & 0x0008) == (int)Interfaces.RecogniseFlags.ComboBoxes;
				RecogniseDateFields = ((int)value & 0x0010) == (int)Interfaces.RecogniseFlags.DateFields;
				RecogniseRadioButtons = ((int)value & 0x0020) == (int)Interfaces.RecogniseFlags.RadioButtons;
				RecogniseCheckBoxes = ((int)value & 0x0040) == (int)Interfaces.RecogniseFlags.CheckBoxes;
				RecogniseURLs = ((int)value & 0x0080) == (int)Interfaces.RecogniseFlags.URLs;
				RecogniseSpinButtons = ((int)value & 0x0100) == (int)Interfaces.RecogniseFlags.SpinButtons;
				RecognisePromptButtons = ((int)value & 0x0200) == (int)Interfaces.RecogniseFlags.PromptButtons;
				RecogniseHyperlinks = ((int)value & 0x0400) == (int)Interfaces.RecogniseFlags.Hyperlinks;
				RecogniseCommandEntryFields = ((int)value & 0x0800) == (int)Interfaces.RecogniseFlags.CommandEntry;
				RecogniseLines = ((int)value & 0x1000) == (int)Interfaces.RecogniseFlags.Lines;
				RecogniseNumericFields = ((int)value & 0x2000) == (int)Interfaces.RecogniseFlags.NumericFields;
			}
		}
		/// <summary>
		/// Narrowed to Int16 for the record; the setter goes through UInt16 so a negative word
		/// keeps its 16-bit pattern, e.g. -1 becomes 0xFFFF rather than a sign-extended value.
		/// </summary>
		private Int16 RecogniseFlagsInt
		{
			get
			{
				return (Int16)((int)RecogniseFlags);
			}
			set
			{
				RecogniseFlags = (Interfaces.RecogniseFlags)(UInt16)value;
			}
		}
		/// <summary>
		/// Starts at zero and sets a bit per option, but AutoDetectDateFormats is stored inverted,
		/// its bit set only when the option is false; the defaults (all true) give IgnoreUnwritten
		/// and ReadOnlyControls with that bit clear.
		/// </summary>
		private Interfaces.RecogniseAdvancedFlags RecogniseAdvancedFlags
		{
			get
			{
				Interfaces.RecogniseAdvancedFlags flags = (Interfaces.RecogniseAdvancedFlags)0;
				if (RecogniseAdvancedIgnoreUnwritten == true)
				{
					flags |= Interfaces.RecogniseAdvancedFlags.IgnoreUnwritten;
				}
				if (RecogniseAdvancedReadOnlyControls == true)
				{
					flags |= Interfaces.RecogniseAdvancedFlags.ReadOnlyControls;
				}
				if (AutoDetectDateFormats == false)
				{
					flags |= Interfaces.RecogniseAdvancedFlags.AutoDetectDateFormats;
				}
				return flags;
			}
			set
			{
				RecogniseAdvancedIgnoreUnwritten = ((int)value & 0x0001) == (int)Interfaces.RecogniseAdvancedFlags.IgnoreUnwritten;
				RecogniseAdvancedReadOnlyControls = ((int)value & 0x0002) == (int)Interfaces.RecogniseAdvancedFlags.ReadOnlyControls;
				// The negation mirrors the getter: when the masked bit matches the enum value the
				// option becomes false, otherwise it becomes true.
				AutoDetectDateFormats = !(((int)value & 0x0100) == (int)Interfaces.RecogniseAdvancedFlags.AutoDetectDateFormats);
			}
		}
		private Int16 RecogniseAdvancedFlagsInt
		{
			get
			{
				return (Int16)((int)RecogniseAdvancedFlags);
			}
			set
			{
				RecogniseAdvancedFlags = (Interfaces.RecogniseAdvancedFlags)(UInt16)value;
			}
		}
		/// <summary>
		/// The four options that default to true are cleared from All when false, while
		/// FieldMarkers and OutputBorders, which default to false, are added when true.
		/// </summary>
		private Interfaces.ShowFlags ShowFlags
		{
			get
			{
				Interfaces.ShowFlags flags = Interfaces.ShowFlags.All; // Default is Show Result by Design
				if (ShowTitle == false)
				{
					flags &= ~Interfaces.ShowFlags.Title;
				}
				if (ShowScreenInfo == false)
				{
					flags &= ~Interfaces.ShowFlags.ScreenInfo;
				}
				if (ShowSubfileOptions == false)
				{
					flags &= ~Interfaces.ShowFlags.SubfileOptions;
				}
				if (ShowFieldChoices == false)
				{
					flags &= ~Interfaces.ShowFlags.FieldChoices;
				}
				if (ShowFieldMarkers == true)
				{
					flags |= Interfaces.ShowFlags.FieldMarkers;
				}
				if (ShowOutputBorders == true)
				{
					flags |= Interfaces.ShowFlags.OutputBorders;
				}
				return flags;
			}
			set
			{
				// Masks follow bit positions rather than declaration order: FieldChoices 0x01,
				// FieldMarkers 0x02, SubfileOptions 0x04, ScreenInfo 0x08, OutputBorders 0x10,
				// Title 0x20.
				ShowTitle = ((int)value & 0x0020) == (int)Interfaces.ShowFlags.Title;
				ShowScreenInfo = ((int)value & 0x0008) == (int)Interfaces.ShowFlags.ScreenInfo;
				ShowSubfileOptions = ((int)value & 0x0004) == (int)Interfaces.ShowFlags.SubfileOptions;
				ShowFieldChoices = ((int)value & 0x0001) == (int)Interfaces.ShowFlags.FieldChoices;
				ShowFieldMarkers = ((int)value & 0x0002) == (int)Interfaces.ShowFlags.FieldMarkers;
				ShowOutputBorders = ((int)value & 0x0010) == (int)Interfaces.ShowFlags.OutputBorders;
			}
		}
		private Int16 ShowFlagsInt
		{
			get
			{
				return (Int16)((int)ShowFlags);
			}
			set
			{
				ShowFlags = (Interfaces.ShowFlags)(UInt16)value;
			}
		}
		/// <summary>
		/// Only IgnoreUnderline is carried in this word, tested with mask 0x0002 on reading.
		/// </summary>
		private Interfaces.ShowAdvancedFlags ShowAdvancedFlags
		{
			get
			{
				Interfaces.ShowAdvancedFlags flags = 0;
				if (ShowAdvancedIgnoreUnderline == true)
				{
					flags |= Interfaces.ShowAdvancedFlags.IgnoreUnderline;
				}
				return flags;
			}
			set
			{
				ShowAdvancedIgnoreUnderline = ((int)value & 0x0002) == (int)Interfaces.ShowAdvancedFlags.IgnoreUnderline;
			}
		}
		private Int16 ShowAdvancedFlagsInt
		{
			get
			{
				return (Int16)(ShowAdvancedFlags);
			}
			set
			{
				ShowAdvancedFlags = (Interfaces.ShowAdvancedFlags)((UInt16)value);
			}
		}
		/// <summary>
		/// Reads a version word and ignores its value, then the four option words in the order
		/// Serialize writes them; the trailing filler is not read, and fewer than ten bytes makes
		/// BinaryReader throw EndOfStreamException.
		/// </summary>
		public void Deserialize(byte[] bytes)
		{
			using (var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(bytes)))
			{
				Deserializing = true;
				var version = reader.ReadInt16(); // Assume 10 or greater
				RecogniseFlagsInt = reader.ReadInt16();
				ShowFlagsInt = reader.ReadInt16();
				RecogniseAdvancedFlagsInt = reader.ReadInt16();
				ShowAdvancedFlagsInt = reader.ReadInt16();
				Deserializing = false;
			}
		}
		/// <summary>
		/// Layout is a version word, then the recognise, show, advanced-recognise and advanced-show
		/// words, then zero filler: 2 + 8 + 60 = 70 bytes. Deserialize reads the words back in this
		/// same order.
		/// </summary>
		public byte[] Serialize()
		{
			var bytes = new List<byte>();
			bytes.AddRange(BitConverter.GetBytes((Int16)70)); // version 7.0
			bytes.AddRange(BitConverter.GetBytes(RecogniseFlagsInt));
			bytes.AddRange(BitConverter.GetBytes(ShowFlagsInt));
			bytes.AddRange(BitConverter.GetBytes(RecogniseAdvancedFlagsInt));
			bytes.AddRange(BitConverter.GetBytes(ShowAdvancedFlagsInt));
			bytes.AddRange(new byte[60]); // Filler
			return bytes.ToArray();
		}

		// Recognition
		public bool RecogniseSubfiles { get; set; } = true;
		public bool RecogniseMenus { get; set; } = true;
		public bool RecogniseMLEs { get; set; } = true;
		public bool RecogniseComboBoxes { get; set; } = true;
		public bool RecogniseDateFields { get; set; } = true;
		public bool RecogniseRadioButtons { get; set; } = true;
		public bool RecogniseCheckBoxes { get; set; } = true;
		public bool RecogniseURLs { get; set; } = true;
		public bool RecogniseSpinButtons { get; set; } = true;
		public bool RecognisePromptButtons { get; set; } = true;
		public bool RecogniseHyperlinks { get; set; } = true;
		public bool RecogniseCommandEntryFields { get; set; } = true;
		public bool RecogniseLines { get; set; } = true;
		public bool RecogniseNumericFields { get; set; } = true;

		// Recognition advanced
		public bool RecogniseAdvancedIgnoreUnwritten { get; set; } = true;
		public bool RecogniseAdvancedReadOnlyControls { get; set; } = true;
		/// <summary>
		/// In the binary record this is kept as an inverted bit in the advanced-recognise word.
		/// </summary>
		public bool AutoDetectDateFormats { get; set; } = true;

		// Show
		public bool ShowTitle { get; set; } = true;
		public bool ShowScreenInfo { get; set; } = true;
		public bool ShowSubfileOptions { get; set; } = true;
		public bool ShowFieldChoices { get; set; } = true;
	}
	/// <summary>
	/// Adds persistence and XML transfer: the wrapper is built over this same instance and the
	/// given view, and Save hands off to it.
	/// </summary>
	public class CategoryRules : CategoryRulesOptions
	{
		private readonly RepositoryItemWrapper<CategoryRulesOptions> m_CategoryRulesOptionsWrapper;
		private readonly IDispatcher m_Dispatcher;
		public CategoryRules(IRepositoryItemView<CategoryRulesOptions> categoryRulesOptionsView, IDispatcher dispatcher)
		{
			m_CategoryRulesOptionsWrapper = new RepositoryItemWrapper<CategoryRulesOptions>(this, categoryRulesOptionsView);
			m_Dispatcher = dispatcher;
		}
		public void Save()
		{
			m_CategoryRulesOptionsWrapper.Save();
		}		
		/// <summary>
		/// Writes each option as an element whose text is the bool in XML form (true or false),
		/// which bool.Parse in Import reads back; the advanced recognition options sit inside
		/// &lt;Recognition&gt; and IgnoreUnderline inside &lt;Show&gt;.
		/// </summary>
		public XElement ToXElement()
		{
			return
				new XElement("Categories",
					// Recognition
					new XElement("Recognition",
						new XElement("Subfiles", RecogniseSubfiles),
						new XElement("Menus", RecogniseMenus),
						new XElement("MLEs", RecogniseMLEs),
						new XElement("ComboBoxes", RecogniseComboBoxes),
						new XElement("DateFields", RecogniseDateFields),
						new XElement("RadioButtons", RecogniseRadioButtons),
						new XElement("CheckBoxes", RecogniseCheckBoxes),
						new XElement("URLs", RecogniseURLs),
						new XElement("SpinButtons", RecogniseSpinButtons),
						new XElement("PromptButtons", RecognisePromptButtons),
						new XElement("Hyperlinks", RecogniseHyperlinks),
						new XElement("CommandEntry", RecogniseCommandEntryFields),
						new XElement("Lines", RecogniseLines),
						new XElement("NumericFields", RecogniseNumericFields),
						new XElement("IgnoreUnwritten", RecogniseAdvancedIgnoreUnwritten),	// Advanced
						new XElement("ReadOnlyControls", RecogniseAdvancedReadOnlyControls), // Advanced
						new XElement("AutoDetectDateFormats", AutoDetectDateFormats)
						),
					// Show
					new XElement("Show",
						new XElement("Title", ShowTitle),
						new XElement("ScreenInfo", ShowScreenInfo),
						new XElement("SubfileOptions", ShowSubfileOptions),
						new XElement("FieldChoices", ShowFieldChoices),
						new XElement("FieldMarkers", ShowFieldMarkers),
						new XElement("OutputBorders", ShowOutputBorders),
						new XElement("IgnoreUnderline", ShowAdvancedIgnoreUnderline)
						)
					);
		}
		/// <summary>
		/// A null element is ignored and a wrong root throws XmlException. Inside each section that
		/// is present, every child is required except AutoDetectDateFormats, which falls back to
		/// true, and bool.Parse throws FormatException on text other than true or false.
		/// </summary>
		public void Import(XElement element)
		{
			if (element == null)
				return;
			if (element.Name != "Categories")
			{
				throw new XmlException("Expecting <Categories> XML tag");
			}
			// NB: an element is only imported if present as it could be XP20 or XPerience legacy file instead!
			var xRecognition = element.Element("Recognition");
			if (xRecognition != null)
			{
				RecogniseSubfiles = bool.Parse(xRecognition.Element("Subfiles").Value);
				RecogniseMenus = bool.Parse(xRecognition.Element("Menus").Value);
				RecogniseMLEs = bool.Parse(xRecognition.Element("MLEs").Value);
				RecogniseComboBoxes = bool.Parse(xRecognition.Element("ComboBoxes").Value);
				RecogniseDateFields = bool.Parse(xRecognition.Element("DateFields").Value);
				RecogniseRadioButtons = bool.Parse(xRecognition.Element("RadioButtons").Value);
				RecogniseCheckBoxes = bool.Parse(xRecognition.Element("CheckBoxes").Value);
				RecogniseURLs = bool.Parse(xRecognition.Element("URLs").Value);
				RecogniseSpinButtons = bool.Parse(xRecognition.Element("SpinButtons").Value);
				RecognisePromptButtons = bool.Parse(xRecognition.Element("PromptButtons").Value);
				RecogniseHyperlinks = bool.Parse(xRecognition.Element("Hyperlinks").Value);
				RecogniseCommandEntryFields = bool.Parse(xRecognition.Element("CommandEntry").Value);
				RecogniseLines = bool.Parse(xRecognition.Element("Lines").Value);
				RecogniseNumericFields = bool.Parse(xRecognition.Element("NumericFields").Value);				// Advanced				
				RecogniseAdvancedIgnoreUnwritten = bool.Parse(xRecognition.Element("IgnoreUnwritten").Value);
				RecogniseAdvancedReadOnlyControls = bool.Parse(xRecognition.Element("ReadOnlyControls").Value);
				AutoDetectDateFormats = bool.Parse(xRecognition.Element("AutoDetectDateFormats")?.Value ?? "true");
			}
			// Show
			var xShow = element.Element("Show");
			if (xShow != null)
			{
				ShowTitle = bool.Parse(xShow.Element("Title").Value);
				ShowScreenInfo = bool.Parse(xShow.Element("ScreenInfo").Value);
				ShowSubfileOptions = bool.Parse(xShow.Element("SubfileOptions").Value);
				ShowFieldChoices = bool.Parse(xShow.Element("FieldChoices").Value);
				ShowFieldMarkers = bool.Parse(xShow.Element("FieldMarkers").Value);
				ShowOutputBorders = bool.Parse(xShow.Element("OutputBorders").Value);
				ShowAdvancedIgnoreUnderline = bool.Parse(xShow.Element("IgnoreUnderline").Value);
			}
			// Only want one save
			m_Dispatcher.Invoke(() => Save());
		}
		public override string ToString()
		{
			return "Categories";
		}
	}
}
