/*
 * Models a search marker: a search string with wildcard and case flags, a search type, a row and
 * column window, a list of locale IDs, and page up/down flags. The marker converts to and from two
 * forms: a comma-separated text definition held as UTF-16 bytes (Serialize, then Deserialize
 * through InternalDeserialize), and a <Marker> XML element (the XElement constructor and
 * ToXElement). Each row and column bound is kept as a magnitude plus a type, 0 for absolute and 1
 * for relative; the text form writes a relative bound as a negative number. InnerValidate turns
 * relative bounds into absolute positions against fixed maxima before it checks their order.
 * Equals and CopyFrom cover the same set of fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class SubMarker : DbItem, ICopyable, ISubMarker, ILocales, IEquatable<SubMarker>
    {
        /// <summary>
        /// Grid sizes used only by InnerValidate, to turn a relative row or column into an absolute
        /// one: relative n becomes MAX + 1 - n, so relative row 1 is row 27.
        /// </summary>
        private const int MAXROWS = 27;
        private const int MAXCOLS = 132;

        private const ulong SMF_CHANGED = (ulong)0x0000000000000001;
        private const ulong SMF_DELETED = (ulong)0x0000000000000002;
        private const ulong SMF_LOCKED = (ulong)0x0000000000000004;

        /// <summary>
        /// Mask for the low 16 bits, which Serialize clears from the flags word before it writes
        /// that word.
        /// </summary>
        private const ulong SMF_TEMPFLAGS = (ulong)0x000000000000ffff;

        /// <summary>
        /// Delegates to the uint constructor with the default LCID, so a new marker starts with one
        /// locale.
        /// </summary>
        public SubMarker()
            : this(LocalesHelper.MakeLCID()) { }

        /// <summary>
        /// Empty by default; InnerValidate reports an empty search string as an error.
        /// </summary>
        public string SearchString { get; set; } = "";

        /// <summary>
        /// Whether to enable page up when the marker position is in view.
        /// </summary>
        public bool EnablePageUp { get; set; } = true;

        /// <summary>
        /// Whether to enable page down when the marker position is in view.
        /// </summary>
        public bool EnablePageDown { get; set; } = true;

        /// <summary>
        /// LCIDs the marker applies to. Both constructors leave at least one entry, and Deserialize
        /// clears the list and refills it from the definition.
        /// </summary>
        private List<uint> m_Locales = new List<uint>();

        /// <summary>
        /// An LCID that is not a valid installed locale is replaced by the default, so the stored
        /// locale is always one of those two.
        /// </summary>
        public SubMarker(uint lcid)
        {
            if (!Locale.IsValidInstalledLocale(lcid))
            {
                lcid = LocalesHelper.MakeLCID();
            }
            m_Locales.Add(lcid);
        }

        /// <summary>
        /// The search, case, match, pageUp and pageDown attributes are required, and reading .Value
        /// from a missing one throws. Rows, Columns and Locales are optional; a missing Rows or
        /// Columns element leaves the start at 0, which IsAllRows and IsAllColumns read as the
        /// whole range.
        /// </summary>
        public SubMarker(XElement element)
        {
            if (element.Name != "Marker")
            {
                throw new XmlException("Expecting <Marker> XML element");
            }

            SearchString = element.Attribute("search").Value;
            CaseSensitive = bool.Parse(element.Attribute("case").Value);
            // Setting MatchType sets both wildcard flags, because the match type has no storage of
            // its own.
            MatchType = EnumHelper<MatchTypeOptions>.Parse(element.Attribute("match").Value);

            EnablePageUp = bool.Parse(element.Attribute("pageUp").Value);
            EnablePageDown = bool.Parse(element.Attribute("pageDown").Value);

            // Rows
            {
                XElement rowsElement = element.Element("Rows");
                if (rowsElement != null)
                {
                    StartRow = int.Parse(rowsElement.Attribute("start").Value);
                    StartRowType = int.Parse(rowsElement.Attribute("startType").Value);
                    EndRow = int.Parse(rowsElement.Attribute("end").Value);
                    EndRowType = int.Parse(rowsElement.Attribute("endType").Value);
                }
            }

            // Columns
            {
                XElement columnsElement = element.Element("Columns");
                if (columnsElement != null)
                {
                    StartColumn = int.Parse(columnsElement.Attribute("start").Value);
                    StartColumnType = int.Parse(columnsElement.Attribute("startType").Value);
                    EndColumn = int.Parse(columnsElement.Attribute("end").Value);
                    EndColumnType = int.Parse(columnsElement.Attribute("endType").Value);
                }
            }

            // Locales
            {
                XElement localesElement = element.Element("Locales");
                if (localesElement != null)
                {
                    foreach (XElement localeElement in localesElement.Descendants("Locale"))
                    {
                        // Only the low 16 bits of the attribute, the language ID, are kept.
                        // MakeLCIDFromLanguageID expands them back into a full LCID, which mirrors
                        // the (short) truncation in ToXElement.
                        short languageID = (short)(int)localeElement.Attribute("lcid");
                        m_Locales.Add(LocalesHelper.MakeLCIDFromLanguageID((ushort)languageID));
                    }
                }
                // With no Locale elements the marker falls back to the default locale, so the list
                // is never left empty.
                if (m_Locales.Count == 0)
                {
                    m_Locales.Add(LocalesHelper.MakeLCID());
                }
            }
        }

        /// <summary>
        /// The marker start row.
        /// </summary>
        public int StartRow { get; set; }

        /// <summary>
        /// The marker start row type (0 = absolute, 1 = relative).
        /// </summary>
        public int StartRowType { get; set; }

        /// <summary>
        /// The marker end row.
        /// </summary>
        public int EndRow { get; set; }

        /// <summary>
        /// The marker end row type (0 = absolute, 1 = relative).
        /// </summary>
        public int EndRowType { get; set; }

        /// <summary>
        /// A start of 0 means "all rows". The setter acts only when the value changes, and it then
        /// sets both bounds to 0, or to row 1 through row 1, so an existing range is kept when the
        /// value already matches.
        /// </summary>
        public bool IsAllRows
        {
            get
            {
                return StartRow == 0;
            }
            set
            {
                if (value != IsAllRows)
                {
                    StartRow = value ? 0 : 1;
                    EndRow = value ? 0 : 1;
                }
            }
        }

        public bool IsSomeRows
        {
            get
            {
                return StartRow != 0;
            }
        }

        /// <summary>
        /// The marker start column
        /// </summary>
        public int StartColumn { get; set; }

        /// <summary>
        /// The marker start column type (0 = absolute, 1 = relative).
        /// </summary>
        public int StartColumnType { get; set; }

        /// <summary>
        /// The marker end column.
        /// </summary>
        public int EndColumn { get; set; }

        /// <summary>
        /// The marker end column type (0 = absolute, 1 = relative).
        /// </summary>
        public int EndColumnType { get; set; }

        /// <summary>
        /// Works like IsAllRows, but on StartColumn and EndColumn.
        /// </summary>
        public bool IsAllColumns
        {
            get
            {
                return StartColumn == 0;
            }
            set
            {
                if (value != IsAllColumns)
                {
                    StartColumn = value ? 0 : 1;
                    EndColumn = value ? 0 : 1;
                }
            }
        }

        public bool IsSomeColumns
        {
            get
            {
                return StartColumn != 0;
            }
        }

        public bool LeadingWildCard { get; set; }

        public bool TrailingWildCard { get; set; }

        /// <summary>
        /// Derived from the two wildcard flags: leading only, trailing only, both
        /// (CompleteWildcard) or neither (Exact). The setter throws ArgumentException for any other
        /// enum value.
        /// </summary>
        public MatchTypeOptions MatchType
        {
            get
            {
                if (LeadingWildCard)
                {
                    if (TrailingWildCard)
                        return MatchTypeOptions.CompleteWildcard;
                    else
                        return MatchTypeOptions.LeadingWildcardOnly;
                }
                else
                {
                    if (TrailingWildCard)
                        return MatchTypeOptions.TrailingWildcardOnly;
                    else
                        return MatchTypeOptions.Exact;
                }
            }
            set
            {
                switch (value)
                {
                    case MatchTypeOptions.Exact:
                        LeadingWildCard = false;
                        TrailingWildCard = false;
                        break;
                    case MatchTypeOptions.LeadingWildcardOnly:
                        LeadingWildCard = true;
                        TrailingWildCard = false;
                        break;
                    case MatchTypeOptions.TrailingWildcardOnly:
                        LeadingWildCard = false;
                        TrailingWildCard = true;
                        break;
                    case MatchTypeOptions.CompleteWildcard:
                        LeadingWildCard = true;
                        TrailingWildCard = true;
                        break;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Written as its integer value. Deserialize reads it back from one character, so only
        /// values 0 through 9 survive the text form.
        /// </summary>
        public SearchTypeOptions SearchType { get; set; }

        /// <summary>
        /// Walks the text definition from left to right in the order Serialize writes it. Before
        /// each field it trims whitespace and an optional comma. If the buffer runs out before the
        /// last field is reached, indexing inBuffer[0] throws.
        /// </summary>
        public void Deserialize(string definition)
        {
            Deserializing = true;

            string inBuffer = definition.TrimStart();

            // Reads the 8-hex-digit flags word; non-hex input throws FormatException, and the
            // value is not stored.
            ulong.Parse(inBuffer.Substring(0, 8), NumberStyles.AllowHexSpecifier);
            inBuffer = inBuffer.Substring(8).TrimStart();

            if (inBuffer[0] == ',')
            {
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            // Skips the next field, where Serialize writes the Unicode code page (1200). Any hex
            // letter in that field sets IsInvalid, and the method throws once the whole definition
            // has been read.
            while (HexEncoding.IsHexDigit(inBuffer[0]))
            {
                if (Char.IsLetter(inBuffer[0]))
                    IsInvalid = true;

                inBuffer = inBuffer.Substring(1);
            }

            // NOTE: This has been left as the chapters in the manual imply rather than how MKMARKER in 
            // looktools.exe actually performs the parse.
            inBuffer = inBuffer.TrimStart();
            if (inBuffer[0] == ',')
            {
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            // A '*' before the quoted text marks a leading wildcard. Without one the flag keeps
            // whatever value it already had, and the same holds for the trailing '*' and the 'C'
            // flag.
            if (inBuffer[0] == '*')
            {
                LeadingWildCard = true;
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            int charCount;
            // charCount returns how many characters the quoted token used, so the buffer can move
            // past it.
            SearchString = StringHelper.ParseQuotes(inBuffer, 0, out charCount);
            inBuffer = inBuffer.Substring(charCount).TrimStart();

            if (inBuffer[0] == '*')
            {
                TrailingWildCard = true;
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            if (inBuffer[0] == 'C')
            {
                CaseSensitive = true;
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            if (inBuffer[0] == ',')
            {
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            try
            {
                // Takes one character as the search type, so '2' gives 2. Any character is
                // accepted, and only a missing character is rethrown as ArgumentException.
                SearchType = (SearchTypeOptions)(inBuffer[0] - '0');
                inBuffer = inBuffer.Substring(1).TrimStart();
            }
            catch (Exception)
            {
                throw new ArgumentException("definition");
            }

            if (inBuffer[0] == ',')
            {
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            // Locales run up to the next comma and are separated by ';'. For "9;12,r..." the parts
            // are "9" and "12"; each is parsed as a language ID and expanded into an LCID. The
            // first part that fails to parse ends the list.
            m_Locales.Clear();
            string[] locales = inBuffer.Split(',');
            if (locales.Length > 0)
            {
                string[] parts = locales[0].Split(';');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (inBuffer[0] == ';')
                    {
                        inBuffer = inBuffer.Substring(1).TrimStart();
                    }

                    try
                    {
                        uint lcid = LocalesHelper.MakeLCIDFromLanguageID((ushort)StringHelper.ParseInt(
                            parts[i], 0, out charCount));
                        m_Locales.Add(lcid);
                    }
                    catch (Exception)
                    {
                        break;
                    }

                    // Moves the buffer by the characters consumed from this part, so the ';' check
                    // at the top of the loop lines up with the next part.
                    inBuffer = inBuffer.Substring(charCount);
                }
            }

            if (inBuffer[0] == ',')
            {
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            // Optional row clause "r<start>[:<end>]"; with a single number the end equals the
            // start. A negative number means relative, so "r3:-2" gives StartRow 3 with type 0 and
            // EndRow 2 with type 1.
            if (inBuffer[0] == 'r')
            {
                inBuffer = inBuffer.Substring(1);

                int rowStart = StringHelper.ParseInt(inBuffer, 0, out charCount);
                int rowEnd = rowStart;
                inBuffer = inBuffer.Substring(charCount);

                if (inBuffer[0] == ':')
                {
                    inBuffer = inBuffer.Substring(1);
                    rowEnd = StringHelper.ParseInt(inBuffer, 0, out charCount);
                    inBuffer = inBuffer.Substring(charCount);
                }

                StartRow = Math.Abs(rowStart);
                EndRow = Math.Abs(rowEnd);
                StartRowType = (rowStart < 0) ? 1 : 0;
                EndRowType = (rowEnd < 0) ? 1 : 0;
            }

            if (inBuffer[0] == ',')
            {
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            // Optional column clause "c<start>[:<end>]", decoded in the same way as the row
            // clause.
            if (inBuffer[0] == 'c')
            {
                inBuffer = inBuffer.Substring(1);

                int colStart = StringHelper.ParseInt(inBuffer, 0, out charCount);
                int colEnd = colStart;
                inBuffer = inBuffer.Substring(charCount);

                if (inBuffer[0] == ':')
                {
                    inBuffer = inBuffer.Substring(1);
                    colEnd = StringHelper.ParseInt(inBuffer, 0, out charCount);
                    inBuffer = inBuffer.Substring(charCount);
                }

                StartColumn = Math.Abs(colStart);
                EndColumn = Math.Abs(colEnd);
                StartColumnType = (colStart < 0) ? 1 : 0;
                EndColumnType = (colEnd < 0) ? 1 : 0;
            }

            if (inBuffer[0] == ',')
            {
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            // Any nonzero number turns paging on. Page down is the last field, so nothing after it
            // is read.
            EnablePageUp = StringHelper.ParseInt(inBuffer, 0, out charCount) != 0;
            inBuffer = inBuffer.Substring(charCount);

            if (inBuffer[0] == ',')
            {
                inBuffer = inBuffer.Substring(1).TrimStart();
            }

            EnablePageDown = StringHelper.ParseInt(inBuffer, 0) != 0;

            Deserializing = false;

            // The error is raised only after every field has been parsed and Deserializing has
            // been cleared.
            if (IsInvalid)
            {
                throw new Exception("invalid subfile marker");
            }
        }

        protected override void InternalDeserialize(byte[] bytes)
        {
            Deserializing = true;

            // Decodes the bytes as UTF-16 to match the encoding Serialize uses.
            string deserialized = Encoding.Unicode.GetString(bytes);
            Deserialize(deserialized);

            Deserializing = false;
        }

        /// <summary>
        /// Builds a definition such as 00000000,1200,*&lt;quoted
        /// search&gt;C,0,&lt;locales&gt;,r3:-2,c1:80,1,1. The '*', the 'C', and the row and column
        /// clauses appear only when they apply, and each clause ends with its own comma.
        /// </summary>
        public override byte[] Serialize()
        {
            StringBuilder sb = new StringBuilder();

            // The flags word is always zero at this point, so the first field is always written as
            // "00000000".
            ulong Flags = 0;
            Flags &= ~SMF_TEMPFLAGS;

            sb.Append(Flags.ToString("X8"));

            sb.Append(",");

            sb.Append(Encoding.Unicode.CodePage.ToString());

            sb.Append(",");

            if (LeadingWildCard)
            {
                sb.Append("*");
            }
            sb.Append(StringHelper.AddQuotes(this.SearchString, '"'));
            if (TrailingWildCard)
            {
                sb.Append("*");
            }

            if (CaseSensitive)
            {
                sb.Append("C");
            }

            sb.Append(",");

            sb.Append(((int)SearchType).ToString());

            sb.Append(",");

            for (int i = 0; i < m_Locales.Count; i++)
            {
                // The (short) cast keeps only the language ID, which Deserialize expands back into
                // an LCID. The ';' goes only between entries.
                sb.Append(((short)m_Locales[i]).ToString());
                if ((m_Locales.Count != 1) && (i != (m_Locales.Count - 1)))
                {
                    sb.Append(";");
                }
            }

            sb.Append(",");

            // A relative bound is written as its negative, which Deserialize reads back as type 1.
            // When both bounds are 0, meaning all rows, the clause is left out.
            int start = (StartRowType == 0) ? this.StartRow : -this.StartRow;
            int end = (EndRowType == 0) ? this.EndRow : -this.EndRow;
            if ((start != 0) || (end != 0))
            {
                sb.Append(String.Format("r{0}:{1},", start, end));
            }

            // Columns are encoded the same way as rows.
            int startCol = (StartColumnType == 0) ? StartColumn : -StartColumn;
            int endCol = (EndColumnType == 0) ? EndColumn : -EndColumn;
            if ((startCol != 0) || (end != 0))
            {
                sb.Append(String.Format("c{0}:{1},", startCol, endCol));
            }

            // Page flags are written as 1 or 0 and read back as "nonzero means true".
            sb.Append(EnablePageUp ? "1" : "0");
            sb.Append(",");
            sb.Append(EnablePageDown ? "1" : "0");

            return Encoding.Unicode.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Determines whether the specified object is equal to this one.
        /// </summary>
        public bool Equals(SubMarker other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            if (SearchString != other.SearchString) return false;

            // Compares every stored field. SequenceEqual makes the order of the locales matter, so
            // the same LCIDs in a different order count as different markers.
            if (SearchString != other.SearchString ||
                SearchType != other.SearchType ||
                StartRow != other.StartRow ||
                StartRowType != other.StartRowType ||
                EndRow != other.EndRow ||
                EndRowType != other.EndRowType ||
                StartColumn != other.StartColumn ||
                StartColumnType != other.StartColumnType ||
                EndColumn != other.EndColumn ||
                EndColumnType != other.EndColumnType ||
                LeadingWildCard != other.LeadingWildCard ||
                TrailingWildCard != other.TrailingWildCard ||
                CaseSensitive != other.CaseSensitive ||
                EnablePageUp != other.EnablePageUp ||
                EnablePageDown != other.EnablePageDown ||
                !m_Locales.SequenceEqual(other.m_Locales))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the attributes that the XElement constructor requires. The Rows and Columns
        /// elements are added only when the range is not the whole grid, which matches the
        /// constructor's treatment of a missing element as start 0.
        /// </summary>
        public XElement ToXElement()
        {
            XElement markerElement = new XElement("Marker", 
                new XAttribute("search", SearchString),
                new XAttribute("case", CaseSensitive),
                new XAttribute("match", MatchType),
                new XAttribute("pageUp", EnablePageUp),
                new XAttribute("pageDown", EnablePageDown));

            if (!IsAllRows)
            {
                markerElement.Add(
                    new XElement("Rows",
                        new XAttribute("start", StartRow),
                        new XAttribute("startType", StartRowType),
                        new XAttribute("end", EndRow),
                        new XAttribute("endType", EndRowType)
                    )
                );
            }

            if (!IsAllColumns)
            {
                markerElement.Add(
                    new XElement("Columns",
						new XAttribute("start", StartColumn),
						new XAttribute("startType", StartColumnType),
						new XAttribute("end", EndColumn),
						new XAttribute("endType", EndColumnType)
					)
				);
            }

            // Each locale is written as its 16-bit language ID. An ID of -1 (0xFFFF) is skipped,
            // and the Locales element is left out if no entries remain.
            if (Locales.Count > 0)
            {
                XElement localesElement = new XElement("Locales");

                foreach (uint lcid in m_Locales)
                {
                    short languageID = (short)lcid;
                    if (languageID != -1)
                    {
                        localesElement.Add(new XElement("Locale", new XAttribute("lcid", languageID)));
                    }
                }
                if (localesElement.HasElements)
                {
                    markerElement.Add(localesElement);
                }
            }

            return markerElement;
        }

        /// <summary>
        /// A non-SubMarker argument becomes null through "as", and CopyFrom then fails when it
        /// reads the first field.
        /// </summary>
        void ICopyable.CopyFrom(ICopyable item)
        {
            this.CopyFrom(item as SubMarker);
        }

        public void CopyFrom(SubMarker item)
        {
            StartRow = item.StartRow;
            EndRow = item.EndRow;
            StartRowType = item.StartRowType;
            EndRowType = item.EndRowType;
            StartColumn = item.StartColumn;
            EndColumn = item.EndColumn;
            StartColumnType = item.StartColumnType;
            EndColumnType = item.EndColumnType;
            LeadingWildCard = item.LeadingWildCard;
            TrailingWildCard = item.TrailingWildCard;
            CaseSensitive = item.CaseSensitive;
            SearchType = item.SearchType;
            SearchString = item.SearchString;
            EnablePageUp = item.EnablePageUp;
            EnablePageDown = item.EnablePageDown;
            // Copies the locale list instead of sharing it, so later edits to either marker do not
            // change the other.
            m_Locales = new List<uint>(item.m_Locales);
        }

        /// <summary>
        /// Returns the live list, so callers who add or remove entries change this marker directly.
        /// </summary>
        public IList<uint> Locales
        {
            get
            {
                return m_Locales;
            }
        }

        public bool SupportsLocale(uint lcid)
        {
            return LocalesHelper.SupportsLocale(lcid, m_Locales);
        }

        /// <summary>
        /// Joins the full LCIDs after a leading comma: the locales 5 and 7 give ",5;7". An empty
        /// list gives an empty string, because removing the last character of "," leaves nothing.
        /// </summary>
        string ILocales.ToString()
        {
            string lang = ",";
            foreach(uint lcid in m_Locales)
            {
                lang += String.Format("{0};", lcid);
            }

            return lang.Substring(0, lang.Length - 1);
        }

        /// <summary>
        /// Checks the range order after converting each bound to an absolute position. A relative
        /// start of 5 becomes 27 + 1 - 5 = 23; an absolute end of 10 is less than that, so all four
        /// row keys get the error.
        /// </summary>
        protected override void InnerValidate()
        {
            if (String.IsNullOrEmpty(this.SearchString))
            {
                Errors["SearchString"] = "Search string is mandatory.";
            }

            int start = (StartRowType > 0) ? MAXROWS + 1 - StartRow : StartRow;
            int end = (EndRowType > 0) ? MAXROWS + 1 - EndRow : EndRow;
            if (end < start)
            {
                string msg = "Invalid row range - the 'from' row must be less than the 'to' row.";
                Errors["StartRow"] = msg;
                Errors["EndRow"] = msg;
                Errors["StartRowType"] = msg;
                Errors["EndRowType"] = msg;
            }

            start = StartColumnType > 0 ? (MAXCOLS + 1) - StartColumn : StartColumn;
            end = EndColumnType > 0 ? (MAXCOLS + 1) - EndColumn : EndColumn;
            if (end < start)
            {
                string msg = "Invalid column range - the 'from' column must be less than the 'to' column.";
                Errors["StartColumn"] = msg;
                Errors["EndColumn"] = msg;
                Errors["StartColumnType"] = msg;
                Errors["EndColumnType"] = msg;
            }
        }

        /// <summary>
        /// Returns the search string, which is the marker's display text.
        /// </summary>
        public override string ToString()
        {
            return SearchString;
        }
    }
}
