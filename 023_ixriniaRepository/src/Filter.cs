using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
	/// <summary>
	/// A recognition filter: text searched for in an area of the screen (all rows and columns when
	/// the positions are 0), optionally replaced, and the field classes given to the field that
	/// holds it and to its neighbours. A position type of 1 counts from the bottom or right edge.
	/// Like the web services it is stored as its XML form in UTF-16 with a trailing NUL, and the same
	/// &lt;Filter&gt; element is used for export and import.
	/// </summary>
	public class Filter : DbItem, IFilter, ILocales, ICopyable, ICloneable, IEquatable<Filter>
	{
		/// <summary>
		/// Screen limits used to turn relative positions into absolute ones during validation.
		/// </summary>
		private const int MAXROWS = 27;
		private const int MAXCOLS = 132;

		private List<uint> m_Locales = new List<uint>();

		public Filter()
		{
			m_Locales.Add(LocalesHelper.MakeLCID());
		}

		public Filter(XElement element)
		{
			Load(element);
		}

		public string SearchString { get; set; } = "";
		public SearchTypeOptions SearchType { get; set; }
		public int SearchTypeInt => (int)SearchType;
		public bool CaseSensitive { get; set; }
		public bool LeadingWildCard { get; set; }
		public bool TrailingWildCard { get; set; }

		public string ReplaceString { get; set; } = "";
		public ReplaceTypeOptions ReplaceType { get; set; }
		public int ReplaceTypeInt => (int)ReplaceType;

		public int StartRow { get; set; }
		public int StartRowType { get; set; }
		public int EndRow { get; set; }
		public int EndRowType { get; set; }
		public int StartColumn { get; set; }
		public int StartColumnType { get; set; }
		public int EndColumn { get; set; }
		public int EndColumnType { get; set; }

		public bool IsAllRows => StartRow == 0 && EndRow == 0;
		public bool IsAllColumns => StartColumn == 0 && EndColumn == 0;

		/// <summary>
		/// The class given to the field holding the text; Unknown leaves it as recognised.
		/// </summary>
		public FieldClass ThisType { get; set; }
		/// <summary>
		/// Whether the field holding the text is also marked as identifying the screen.
		/// </summary>
		public bool IsIdentifyMatched { get; set; }
		public FieldClass PreviousType { get; set; }
		public bool IsPreviousPadding { get; set; }
		public FieldClass NextType { get; set; }
		public bool IsNextPadding { get; set; }

		public IList<uint> Locales => m_Locales;

		public bool SupportsLocale(uint lcid)
		{
			return LocalesHelper.SupportsLocale(lcid, m_Locales);
		}

		string ILocales.ToString()
		{
			return string.Join(";", m_Locales);
		}

		#region XML

		public XElement ToXElement()
		{
			var element = new XElement("Filter",
				new XAttribute("search", SearchString ?? ""),
				new XAttribute("searchType", SearchType),
				new XAttribute("case", CaseSensitive),
				new XAttribute("leadingWildCard", LeadingWildCard),
				new XAttribute("trailingWildCard", TrailingWildCard),
				new XAttribute("replace", ReplaceString ?? ""),
				new XAttribute("replaceType", ReplaceType));

			if (!IsAllRows)
			{
				element.Add(new XElement("Rows",
					new XAttribute("start", StartRow), new XAttribute("startType", StartRowType),
					new XAttribute("end", EndRow), new XAttribute("endType", EndRowType)));
			}
			if (!IsAllColumns)
			{
				element.Add(new XElement("Columns",
					new XAttribute("start", StartColumn), new XAttribute("startType", StartColumnType),
					new XAttribute("end", EndColumn), new XAttribute("endType", EndColumnType)));
			}

			element.Add(new XElement("This", new XAttribute("class", (uint)ThisType), new XAttribute("identify", IsIdentifyMatched)),
				new XElement("Previous", new XAttribute("class", (uint)PreviousType), new XAttribute("padding", IsPreviousPadding)),
				new XElement("Next", new XAttribute("class", (uint)NextType), new XAttribute("padding", IsNextPadding)));

			var locales = new XElement("Locales");
			foreach (var lcid in m_Locales)
			{
				// As for the other rules, only the language ID is written.
				locales.Add(new XElement("Locale", new XAttribute("lcid", (short)lcid)));
			}
			element.Add(locales);
			return element;
		}

		/// <summary>
		/// Replaces everything but the key with the contents of a &lt;Filter&gt; element. Missing
		/// attributes and elements read as empty, false or 0, and a filter without locales applies
		/// to the current one.
		/// </summary>
		public void Load(XElement element)
		{
			if (element.Name != "Filter")
				throw new XmlException("Expecting <Filter> XML element");

			SearchString = (string)element.Attribute("search") ?? "";
			SearchType = ParseEnum((string)element.Attribute("searchType"), SearchTypeOptions.OneToScreen);
			CaseSensitive = (bool?)element.Attribute("case") ?? false;
			LeadingWildCard = (bool?)element.Attribute("leadingWildCard") ?? false;
			TrailingWildCard = (bool?)element.Attribute("trailingWildCard") ?? false;
			ReplaceString = (string)element.Attribute("replace") ?? "";
			ReplaceType = ParseEnum((string)element.Attribute("replaceType"), ReplaceTypeOptions.None);

			var rows = element.Element("Rows");
			StartRow = (int?)rows?.Attribute("start") ?? 0;
			StartRowType = (int?)rows?.Attribute("startType") ?? 0;
			EndRow = (int?)rows?.Attribute("end") ?? 0;
			EndRowType = (int?)rows?.Attribute("endType") ?? 0;

			var columns = element.Element("Columns");
			StartColumn = (int?)columns?.Attribute("start") ?? 0;
			StartColumnType = (int?)columns?.Attribute("startType") ?? 0;
			EndColumn = (int?)columns?.Attribute("end") ?? 0;
			EndColumnType = (int?)columns?.Attribute("endType") ?? 0;

			ThisType = (FieldClass)((uint?)element.Element("This")?.Attribute("class") ?? 0);
			IsIdentifyMatched = (bool?)element.Element("This")?.Attribute("identify") ?? false;
			PreviousType = (FieldClass)((uint?)element.Element("Previous")?.Attribute("class") ?? 0);
			IsPreviousPadding = (bool?)element.Element("Previous")?.Attribute("padding") ?? false;
			NextType = (FieldClass)((uint?)element.Element("Next")?.Attribute("class") ?? 0);
			IsNextPadding = (bool?)element.Element("Next")?.Attribute("padding") ?? false;

			m_Locales = new List<uint>();
			var locales = element.Element("Locales");
			if (locales != null)
			{
				foreach (var locale in locales.Elements("Locale"))
					m_Locales.Add(LocalesHelper.MakeLCIDFromLanguageID((ushort)(short)(int)locale.Attribute("lcid")));
			}
			if (m_Locales.Count == 0)
				m_Locales.Add(LocalesHelper.MakeLCID());
		}

		private static TEnum ParseEnum<TEnum>(string text, TEnum defaultValue) where TEnum : struct
		{
			return Enum.TryParse(text, out TEnum value) ? value : defaultValue;
		}

		#endregion

		#region DbItem

		public override byte[] Serialize()
		{
			return Encoding.Unicode.GetBytes(ToXElement().ToString(SaveOptions.DisableFormatting) + "\0");
		}

		protected override void InternalDeserialize(byte[] definition)
		{
			Deserializing = true;
			try
			{
				Load(XElement.Parse(Encoding.Unicode.GetString(definition).Trim('\0')));
			}
			finally
			{
				Deserializing = false;
			}
		}

		#endregion

		#region Copy and compare

		void ICopyable.CopyFrom(ICopyable item)
		{
			CopyFrom((Filter)item);
		}

		public void CopyFrom(Filter item)
		{
			SearchString = item.SearchString;
			SearchType = item.SearchType;
			CaseSensitive = item.CaseSensitive;
			LeadingWildCard = item.LeadingWildCard;
			TrailingWildCard = item.TrailingWildCard;
			ReplaceString = item.ReplaceString;
			ReplaceType = item.ReplaceType;
			StartRow = item.StartRow;
			StartRowType = item.StartRowType;
			EndRow = item.EndRow;
			EndRowType = item.EndRowType;
			StartColumn = item.StartColumn;
			StartColumnType = item.StartColumnType;
			EndColumn = item.EndColumn;
			EndColumnType = item.EndColumnType;
			ThisType = item.ThisType;
			IsIdentifyMatched = item.IsIdentifyMatched;
			PreviousType = item.PreviousType;
			IsPreviousPadding = item.IsPreviousPadding;
			NextType = item.NextType;
			IsNextPadding = item.IsNextPadding;
			m_Locales = new List<uint>(item.m_Locales);
		}

		public object Clone()
		{
			var clone = new Filter { DbTable = DbTable, Key = Key };
			clone.CopyFrom(this);
			return clone;
		}

		/// <summary>
		/// Filters are equal when everything but the key is equal.
		/// </summary>
		public bool Equals(Filter other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return XNode.DeepEquals(ToXElement(), other.ToXElement());
		}

		#endregion

		protected override void InnerValidate()
		{
			base.InnerValidate();

			if (string.IsNullOrEmpty(SearchString))
				Errors["SearchString"] = "Search string is mandatory.";

			// Relative rows count from the bottom: on 27 rows, relative 2 is row 26.
			int start = StartRowType > 0 ? MAXROWS + 1 - StartRow : StartRow;
			int end = EndRowType > 0 ? MAXROWS + 1 - EndRow : EndRow;
			if (end < start)
				Errors["StartRow"] = Errors["EndRow"] = "Invalid row range - the 'from' row must be less than the 'to' row.";

			start = StartColumnType > 0 ? MAXCOLS + 1 - StartColumn : StartColumn;
			end = EndColumnType > 0 ? MAXCOLS + 1 - EndColumn : EndColumn;
			if (end < start)
				Errors["StartColumn"] = Errors["EndColumn"] = "Invalid column range - the 'from' column must be less than the 'to' column.";
		}

		public override string ToString()
		{
			return SearchString;
		}
	}
}
