using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Linq;

using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Version;

namespace ixrinia.Communications
{
    /// <summary>
    /// Represents a host terminal screen, including its <see cref="PS" />,
    /// <see cref="FieldFormatTable" />, and <see cref="RegionInfo" />.
    /// </summary>
    public class HostScreenData : ICloneable
    {
        /// <summary>
        /// Constructors and Load always replace this object; they never edit it in place.
        /// </summary>
        private PresentationSpace m_PS;
        private FieldFormatTable m_FieldFormatTable;
        private RegionInfo m_RegionInfo;
        private int m_Cursor;
        private int m_HomeCursor;

        /// <summary>
        /// Keyword codes returned by ParseType. They sit at the top of the ushort range so they
        /// cannot collide with FC_UNKNOWN, which is zero and routes a line to the field-definition
        /// branch.
        /// </summary>
        private const ushort FC_NEWLOOK = 0xFFFF;
        private const ushort FC_RECOGLEVEL = 0xFFFE;
        private const ushort FC_WINPOS = 0xFFFD;
        private const ushort FC_PSDATA = 0xFFFA;
        private const ushort FC_INVALID = 0xFFF9;
        private const ushort FC_CODEPAGE = 0xFFF8;
        private const ushort FC_HOSTPAGE = 0xFFF7;
        private const ushort FC_LOCALE = 0xFFF6;
        private const ushort FC_HOMECURSOR = 0xFFF5;
        private const ushort FC_ERRORLINE = 0xFFF4;
        /// <summary>
        /// These two are ints above the FC_* ushort block, but the switch in ParseLine casts to
        /// ushort and they still match exactly.
        /// </summary>
        private const int FC_NEWTEXT = 0x2000;
        private const int FC_NEWATTR = 0x1000;
        private const ushort FC_UNKNOWN = 0;

        /// <summary>
        /// Creates an empty instance.
        /// </summary>
        /// <returns>A <see cref="HostScreenData" /> instance.</returns>
        public static HostScreenData CreateEmpty()
        {
            return new HostScreenData();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HostScreenData" /> class.
        /// </summary>
        public HostScreenData() : this(24, 80, new RegionInfo()) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HostScreenData" /> class.
        /// </summary>
        /// <param name="rows">Number of rows.</param>
        /// <param name="columns">Number of columns.</param>
        public HostScreenData(int rows, int columns) : this(rows, columns, new RegionInfo()) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HostScreenData" /> class.
        /// </summary>
        /// <param name="rows">Number of rows.</param>
        /// <param name="columns">Number of columns.</param>
        /// <param name="regionInfo">A <see cref="RegionInfo" />.</param>
        public HostScreenData(int rows, int columns, RegionInfo regionInfo)
        {
            m_PS = new PresentationSpace(columns, rows);
            m_FieldFormatTable = new FieldFormatTable();
            m_RegionInfo = regionInfo;
            WinRow = 0;
            WinCol = 0;
            WinHeight = rows;
            WinWidth = columns;
            Cursor = 0;
            HomeCursor = 0;
            ErrorLine = -1;
            Status = StatusIndicators.None;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HostScreenData" /> class.
        /// </summary>
        /// <param name="presentationSpace">A <see cref="PresentationSpace" />.</param>
        /// <param name="regionInfo">A <see cref="RegionInfo" />.</param>
        /// <param name="iErrLine">The error line.</param>
        /// <param name="iCursor">The cursor.</param>
        /// <param name="iHomeCursor">The home cursor.</param>
        public HostScreenData(PresentationSpace presentationSpace, RegionInfo regionInfo, int iErrLine, int iCursor, int iHomeCursor)
            : this(presentationSpace, new FieldFormatTable(), regionInfo, iErrLine, iCursor, iHomeCursor) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HostScreenData" /> class.
        /// </summary>
        /// <param name="presentationSpace">A <see cref="PresentationSpace" />.</param>
        /// <param name="fieldFormatTable">A <see cref="FieldFormatTable" />.</param>
        /// <param name="regionInfo">A <see cref="RegionInfo" />.</param>
        /// <param name="iErrLine">The error line.</param>
        /// <param name="iCursor">The cursor.</param>
        /// <param name="iHomeCursor">The home cursor.</param>
        public HostScreenData(
            PresentationSpace presentationSpace,
            FieldFormatTable fieldFormatTable,
            RegionInfo regionInfo,
            int iErrLine,
            int iCursor,
            int iHomeCursor)
        {
            // Only the presentation space is copied here. The field table and region info are
            // stored as passed in, so the caller decides whether to share or clone them.
            m_PS = new PresentationSpace(presentationSpace);
            m_FieldFormatTable = fieldFormatTable;
            m_RegionInfo = regionInfo;
            WinRow = 0;
            WinCol = 0;
            WinHeight = presentationSpace.Rows;
            WinWidth = presentationSpace.Columns;
            Cursor = iCursor;
            HomeCursor = iHomeCursor;
            ErrorLine = iErrLine;
            Status = StatusIndicators.None;

            // Go through and place any missing FFW for Columns with RTL attribute.
            CheckRightToLeftFields();

            int length = presentationSpace.Length;

            // Cursor fallback: an out-of-range cursor falls back to the home cursor. If the home
            // cursor is also outside 0..Length-1, both become 0. On 24x80 the valid range is
            // 0..1919, so a cursor of 1920 with a home cursor of 85 gives 85.
            if (iCursor < 0 || iCursor >= length)
            {
                Cursor = iHomeCursor;

                if (iHomeCursor < 0 || iHomeCursor >= length)
                {
                    Cursor = 0;
                    HomeCursor = 0;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HostScreenData" /> class.
        /// </summary>
        /// <param name="hostScreenData">A <see cref="HostScreenData" /> to copy.</param>
        protected HostScreenData(HostScreenData hostScreenData)
            : this(hostScreenData.PS, hostScreenData.FieldFormatTable.Clone() as FieldFormatTable, hostScreenData.RegionInfo, hostScreenData.ErrorLine, hostScreenData.Cursor, hostScreenData.HomeCursor)
        {
            // If the original object has the IsFromHost set, we assume that the current object is not
            //  a direct copy, but has been somehow changed, so we should clear the IsFromHost flag.
            // Cloned objects, used to create a reference point for detecting input field changes, shoud be false.
            IsFromHost = false;
        }

        /// <summary>
        /// Loads a <see cref="HostScreenData" /> instance from a .nl file.
        /// </summary>
        /// <param name="filename">Name of the .nl file.</param>
        /// <returns>The new instance.</returns>
        public static HostScreenData LoadFromFile(string filename)
        {
            // A 0x0 screen is only a placeholder. Load rebuilds the presentation space from the
            // file header's rows and columns.
            HostScreenData hostScreenData = new HostScreenData(0, 0) { ErrorLine = 0 };
            hostScreenData.Load(filename);

            return hostScreenData;
        }

        /// <summary>
        /// Gets the Presentation Space.
        /// </summary>
        /// <value>A <see cref="PresentationSpace" />.</value>
        public PresentationSpace PS
        {
            get { return m_PS; }
            protected set { m_PS = value; }
        }

        /// <summary>
        /// Gets the FieldFormatTable.
        /// </summary>
        /// <value>A FieldFormatTable.</value>
        public FieldFormatTable FieldFormatTable
        {
            get { return m_FieldFormatTable; }
            protected set { m_FieldFormatTable = value; }
        }

        /// <summary>
        /// Filename of the screen, if loaded from a file (and never saved as a file).
        /// </summary>
        public string FileName { get; protected set; }

        /// <summary>
        /// Gets the RegionInfo.
        /// </summary>
        /// <value>A <see cref="RegionInfo" />.</value>
        public RegionInfo RegionInfo
        {
            get { return m_RegionInfo; }
            protected set { m_RegionInfo = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is blank.
        /// </summary>
        /// <value><c>true</c> if this instance is blank; otherwise, <c>false</c>.</value>
        public virtual bool IsBlank
        {
            get
            {
                // Any field definition at all makes the screen non-blank, even when every cell
                // holds a space.
                if (m_FieldFormatTable.Count != 0)
                {
                    return false;
                }

                // A blank cell must match this value exactly in its lower 30 bits, with a space
                // (0x20) as the character. The mask ignores only the top two bits.
                const uint UnprotectedSpaceAttr = 0x00620020;
                const uint UnprotectedSpaceMask = 0x3FFFFFFF;

                // A 0x0 screen with no fields counts as blank, because the loop never runs.
                for (int i = 0; i < m_PS.Length; i++)
                {
                    if ((m_PS[i] & UnprotectedSpaceMask) != UnprotectedSpaceAttr)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Determines whether this HostScreenData was read from host (when the IsFromHost flag is set), or if it
        ///  was created in client (automated, etc.)
        /// </summary>
        public bool IsFromHost { get; protected set; }

        /// <summary>
        /// Gets or sets the error line.
        /// </summary>
        /// <value>The error line.</value>
        public int ErrorLine { get; protected set; }

        /// <summary>
        /// Gets or sets the cursor.
        /// </summary>
        /// <value>The cursor.</value>
        public int Cursor
        {
            get
            {
                // Negative stored values are clamped on read only. The field itself can still hold
                // a negative number, as HomeCursor can.
                if (m_Cursor < 0)
                {
                    // Make sure the cursor is never negative.
                    return 0;
                }
                return m_Cursor;
            }
            protected set { m_Cursor = value; }
        }

        /// <summary>
        /// Gets or sets the home cursor.
        /// </summary>
        /// <value>The home cursor.</value>
        public int HomeCursor
        {
            get
            {
                if (m_HomeCursor < 0)
                {
                    // Make sure the cursor is never negative.
                    return 0;
                }
                return m_HomeCursor;
            }
            protected set { m_HomeCursor = value; }
        }

        /// <summary>
        /// Gets or sets the window row.
        /// </summary>
        /// <value>The window row.</value>
        public int WinRow { get; protected set; }

        /// <summary>
        /// Gets or sets the window col.
        /// </summary>
        /// <value>The window col.</value>
        public int WinCol { get; protected set; }

        /// <summary>
        /// Gets or sets the window width.
        /// </summary>
        /// <value>The window width.</value>
        public int WinWidth { get; protected set; }

        /// <summary>
        /// Gets or sets the window height.
        /// </summary>
        /// <value>The window height.</value>
        public int WinHeight { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the host screen is a popup.
        /// </summary>
        /// <value><c>true</c> if this instance is popup; otherwise, <c>false</c>.</value>
        public bool IsPopup { get; protected set; }

        /// <summary>
        /// Gets or sets a bit field containing status indicators.
        /// </summary>
        /// <value>The status.</value>
        public StatusIndicators Status { get; protected set; }

        /// <summary>
        /// Field format words are keyed by linear offset. Row 2, column 10 on an 80-column screen
        /// gives 2*80+10 = 170. The length is passed through unchanged, and the builder path
        /// passes 0.
        /// </summary>
        private void AddFieldFormatWord(int row, int column, uint length, FieldFormatWord ffw, params FieldControlWord[] fcws)
        {
            // Add this field format word to the list
            int dwOffset = row * PS.Columns + column;
            int fld = m_FieldFormatTable.AddField(ffw, (uint)dwOffset, length, 0);

            foreach (FieldControlWord fcw in fcws)
            {
                m_FieldFormatTable.AddFCW(fld, fcw);
            }
        }

        /// <summary>
        /// Parses an .nl file header and returns the rows and columns in the file.
        /// </summary>
        /// <param name="filename">Name of the .nl file.</param>
        /// <returns>HostScreenHeader</returns>
        public static HostScreenHeader ParseHeader(string filename)
        {
            byte[] bytes;

            try
            {
                // Only the first line is read, so the header can be inspected without parsing the
                // whole file. An empty file yields null, which is turned into the same "does not
                // exist or is in use" error as an open failure.
                using (StreamReader nlStream = new StreamReader(filename, Encoding.ASCII))
                {
                    // The line is re-encoded as UTF-16 so the shared ParseHeader overload can read
                    // it with the same Unicode reader that Load uses.
                    bytes = Encoding.Convert(Encoding.ASCII, Encoding.Unicode,
                              Encoding.ASCII.GetBytes(nlStream.ReadLine() ?? throw new InvalidOperationException()));
                }
            }
            catch (Exception)
            {
                throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_5091_191, filename);
            }

            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                using (StreamReader reader = new StreamReader(memoryStream, Encoding.Unicode))
                {
                    return ParseHeader(filename, reader);
                }
            }
        }

        /// <summary>
        /// Parses the header.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="reader">The reader.</param>
        /// <returns>Returns a parsed HostScreenHeader that contains information from the file header.</returns>
        /// <exception cref="NewlookRuntimeEnumException{Strings}">NNL_0000_136: Incorrect file format for '{0}'.</exception>
        protected static HostScreenHeader ParseHeader(string filename, StreamReader reader)
        {
            // The first two characters must be "NL". The expected shape is
            // "NL,<version>,<type>,<rows>,<columns>".
            if (ReadType(reader) != "NL")
            {
                throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_0000_136, filename);
            }

            ParseComma(reader);

            double version = ParseVersion(reader);

            // Reads the type token up to its comma. The comma is consumed by the loop, so the
            // ParseComma that follows finds nothing and returns false.
            char c = (char)reader.Read();

            StringBuilder sb = new StringBuilder();
            // Just to eat the next character slightly faster
            for (; !reader.EndOfStream && c != ','; c = (char)reader.Read())
            {
                sb.Append(c);
            }

            ParseComma(reader);

            int rows = (int)ParseNum(reader, true);
            int columns = (int)ParseNum(reader, false);

            return new HostScreenHeader(version, sb.ToString(), rows, columns);
        }

        /// <summary>
        /// Validates the header.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="header">The header.</param>
        /// <exception cref="NewlookRuntimeEnumException{Strings}">NNL_0000_132: The header is invalid.</exception>
        protected virtual void ValidateHeader(string filename, HostScreenHeader header)
        {
            int x;

            // The type token must be numeric and equal to 5250. The version must be between 1.5
            // and NLFILEVERSIONNUMBER. Rows must be 24 to 27 and columns 80 to 132. Anything else
            // is reported as an invalid header.
            if (!int.TryParse(header.Type, out x))
            {
                throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_0000_132, filename);
            }
            else if (header.Version > NewlookVersion.NLFILEVERSIONNUMBER || header.Version < 1.5 || x != 5250)
            {
                throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_0000_132, filename);
            }
            else if (header.Rows < 24 || header.Rows > 27 ||
                header.Columns < 80 || header.Columns > 132)
            {
                throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_0000_132, filename);
            }
        }

        /// <summary>
        /// Loads the specified filename.  Shall be called from its descendent <see cref="T:ixrinia.Communications.HostScreen" />.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <exception cref="NewlookRuntimeEnumException{Strings}">NNL_5091_191: File {0} does not exist or is in use.</exception>
        protected virtual void Load(string filename)
        {
            byte[] bytes;

            try
            {
                // Non-ASCII bytes are not rejected. Encoding.Convert first maps them to '?', and
                // the loop below then puts the raw byte back.
                byte[] fileBytes = File.ReadAllBytes(filename);
                bytes = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, fileBytes);

                // ASCII is one byte per character and UTF-16 little-endian is two, so input byte i
                // lands at output index i*2 (the low byte). Writing the raw byte there turns a
                // byte 0x80..0xFF into the character U+0080..U+00FF. LoadPSData31 later recovers
                // that byte with a (byte) cast.
                for (int i = 0; i < fileBytes.Length; i++)
                {
                    if ((fileBytes[i] & 0x80) != 0)
                    {
                        // If char is not ASCII, make bytes[i] the high-order char
                        bytes[i * 2] = fileBytes[i];
                    }
                }
            }
            catch (Exception)
            {
                throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_5091_191, filename);
            }

            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                using (StreamReader reader = new StreamReader(memoryStream, Encoding.Unicode))
                {
                    m_RegionInfo = Load(filename, reader);
                    uint dwCurrentLocale = Locale.UserDefaultLCID;

                    // A file locale whose sublanguage is 63 is replaced by the current user
                    // locale, but only when both share the same primary language. Every other file
                    // locale is kept as written.
                    if (LocaleInfo.PRIMARYLANGID(LocaleInfo.LANGIDFROMLCID(m_RegionInfo.Locale)) ==
                        LocaleInfo.PRIMARYLANGID(LocaleInfo.LANGIDFROMLCID(dwCurrentLocale)))
                    {
                        if (LocaleInfo.SUBLANGID(LocaleInfo.LANGIDFROMLCID(m_RegionInfo.Locale)) == 63)
                        {
                            RegionInfo.UpdateLocale(ref m_RegionInfo, dwCurrentLocale);
                        }
                    }

                    // Go through and place any missing FFW for Columns with RTL attribute.
                    CheckRightToLeftFields();
                }
            }

            // FileName is set only after a successful load. GetFieldInfo uses it to choose its
            // lookup path.
            FileName = filename;
        }

        /// <summary>
        /// Loads the specified filename.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="reader">The reader.</param>
        /// <returns>The RegionInfo found in the file.</returns>
        private RegionInfo Load(string filename, StreamReader reader)
        {
            RegionInfo regionInfo = new RegionInfo();
            HostScreenHeader header = ParseHeader(filename, reader);

            ValidateHeader(filename, header);

            // The presentation space and window are sized from the header before any line is
            // parsed. WP and PS lines are checked against these dimensions.
            PS = new PresentationSpace(header.Columns, header.Rows);
            WinRow = 0;
            WinCol = 0;
            WinWidth = header.Columns;
            WinHeight = header.Rows;

            while (!reader.EndOfStream)
            {
                // Whitespace between lines is skipped here. A file that ends in blank lines
                // therefore stops cleanly instead of being parsed as another keyword.
                ParseWhitespace(reader);

                if (reader.EndOfStream)
                {
                    break;
                }

                // A false result, given for an invalid WP window, ends parsing silently. Lines
                // after it, including PS data, are not read.
                if (!ParseLine(filename, reader, header.Version, ref regionInfo))
                {
                    break;
                }
            }

            return regionInfo;
        }

        /// <summary>
        /// Saves to the specified filename.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <exception cref="NewlookRuntimeEnumException{Strings}">NNL_0000_133: The file could not be written.</exception>
        public virtual void Save(string filename)
        {
            try
            {
                // The writer is ASCII, so any non-ASCII character in region strings (date format,
                // currency, separators) is written as '?'.
                using (StreamWriter writer = new StreamWriter(filename, false, Encoding.ASCII))
                {
                    Save(writer);
                }
            }
            catch (Exception)
            {
                throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_0000_133, filename);
            }
        }

        /// <summary>
        /// Writes the NL file header.
        /// </summary>
        /// <param name="writer">Output writer.</param>
        protected virtual void SaveHeader(StreamWriter writer)
        {
            // Version 10.0 is above 3.1, so reloading keeps the 0-based rows and columns written
            // in UN lines. It is also at least 6.0, so no code-page conversion runs.
            writer.Write("NL,{0},5250,{1},{2}\r\n", "10.0", PS.Rows, PS.Columns);
        }

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="saveAsXml">if set to <c>true</c> [save as XML].</param>
        public virtual void Save(StreamWriter writer, bool saveAsXml = false)
        {
            SaveHeader(writer);
            // The client code page is always written as 1200. ConvertPSData returns at once for
            // 1200, so saved cell characters load back unchanged.
            writer.Write("CC,{0}\r\n", 1200);
            writer.Write("HC,{0}\r\n", RegionInfo.HostCodePage);
            writer.Write("LC,{0},{1},\"{2}\",\"{3}\",\"{4}\",\"{5}\"\r\n",
                            RegionInfo.Locale, (uint)RegionInfo.Calendar, RegionInfo.DateFormat,
                            RegionInfo.Currency, RegionInfo.Decimal, RegionInfo.Thousand);

            if (IsPopup)
            {
                // WP is written 1-based with inclusive end points. WinRow 4 with WinHeight 10
                // becomes "5,...,14", and ParseLine turns that back into 14-5+1 = 10.
                writer.Write("WP,{0},{1},{2},{3}\r\n",
                    WinRow + 1, WinCol + 1, WinRow + WinHeight, WinCol + WinWidth);
            }

            FieldFormatTable fieldFormatTable = FieldFormatTable;

            for (int i = 0; i < fieldFormatTable.Count; ++i)
            {
                int fieldFirst = fieldFormatTable.FieldStart(i);
                int col = fieldFirst % PS.Columns;
                // This is a linear offset split into row and column. On 80 columns, offset 170
                // gives column 10 and row 2.
                int row = (fieldFirst - col) / PS.Columns;
                int fieldLength = fieldFormatTable.FieldLength(i);
                int fieldLast = fieldFormatTable.FieldEnd(i);
                FieldFormatWordStruct ffw = fieldFormatTable.FFW(i);

                StringBuilder fcws = new StringBuilder();

                // Control words are read until the table returns FieldControlWordStruct.Null. A
                // field with none writes just the F word.
                for (int j = 0; ; j++)
                {
                    FieldControlWordStruct fcw = fieldFormatTable.FCW(i, j);

                    if (fcw.Equals(FieldControlWordStruct.Null))
                    {
                        break;
                    }

                    fcws.Append(string.Format(",C{0:X4}", fcw.RawValue));
                }

                // ParseLine reads the length back as the third number.
                writer.Write("UN,{0},{1},{2},F{3:X4}{4}\r\n",
                    row, col, fieldLength, ffw.RawValue, fcws.ToString());
            }

            // HO must come before PS. The PS branch falls back to HomeCursor when the saved cursor
            // is out of range, so HomeCursor has to be known first.
            writer.Write("HO,{0}\r\n", HomeCursor);
            writer.Write("EL,{0}\r\n", ErrorLine);
            SavePSData(writer);
        }

        /// <summary>
        /// Gets information about the field at the specified row and column.
        /// </summary>
        /// <param name="row">0-based row.</param>
        /// <param name="column">0-based column.</param>
        /// <returns>The <see cref="FieldInfo"/>, or null.</returns>
        /// <exception cref="HostException">Row or column is out of range.</exception>
        public FieldInfo GetFieldInfo(int row, int column)
        {
            uint dwOffset = (uint)(row * PS.Columns + column);
            return GetFieldInfo(dwOffset);
        }

        /// <summary>
        /// Gets information about the field at the specified offset.
        /// </summary>
        /// <param name="offset">0-based offset.</param>
        /// <returns>The FieldInfo, or null.</returns>
        /// <exception cref="HostException">Row or column is out of range.</exception>
        public FieldInfo GetFieldInfo(uint offset)
        {
            // Screens loaded from a file are looked up by offset alone, with no range check. Other
            // screens throw for offsets past the last cell.
            if (!string.IsNullOrEmpty(FileName))
            {
                return m_FieldFormatTable.FindFieldInfoByOffset(offset);
            }

            // The offset is unsigned, so a negative row or column wraps to a large value and lands
            // here too. On 24x80 the largest accepted offset is 1919.
            if (offset > (uint)(m_PS.Rows * m_PS.Columns - 1))
            {
                throw new HostException(HostError.RowColumnInvalidCombination);
            }

            int fld = m_FieldFormatTable.Fld(offset);

            if (fld < 0)
            {
                return null;
            }

            return m_FieldFormatTable[fld];
        }

        /// <summary>
        /// Extracts text the host screen at the specified position.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="col">The column.</param>
        /// <param name="iLen">The length of text to extract.</param>
        /// <returns>The text.</returns>
        public string ExtractText(int row, int col, int iLen)
        {
            // Text is read linearly, so a length past the row end continues on the next row.
            int dwCol = col;
            int dwOffset = row * m_PS.Columns + dwCol;

            StringBuilder sb = new StringBuilder(string.Empty, iLen);

            for (int i = 0; i < iLen; i++)
            {
                char c = m_PS.Char(dwOffset + i);

                // An empty cell reads as a space. The 0xFFFF and 0xFFFE shift markers placed by
                // AddStaticField produce no character, so the result can be shorter than iLen.
                if (c == 0)
                {
                    sb.Append(" ");
                }
                else if (c != 0xFFFF && c != 0xFFFE)
                {
                    sb.Append(c);

                    // A double-byte character occupies two cells, so the second cell is skipped.
                    // It counts toward iLen but adds nothing to the text.
                    if (DBCS.IsDBCSCharacter(m_RegionInfo.HostCodePage, c))
                    {
                        i++;
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>The cloned instance.</returns>
        public virtual HostScreenData Clone()
        {
            return new HostScreenData(this);
        }

        /// <summary>
        /// Parses the line.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="reader">The reader.</param>
        /// <param name="dVersion">The version.</param>
        /// <param name="regionInfo">The RegionInfo found in the file.</param>
        /// <returns>
        ///   <c>true</c> if the line was read to the end; otherwise, <c>false</c> (usually caused by an invalid window position).
        /// </returns>
        /// <exception cref="NewlookRuntimeEnumException{Strings}">NNL_0000_132: The file content is invalid.</exception>
        protected virtual bool ParseLine(string filename, TextReader reader, double dVersion, ref RegionInfo regionInfo)
        {
            // Every line starts with a two-letter keyword and a comma. Unknown keywords map to
            // FC_INVALID and fail the whole load.
            ushort keyWord = (ushort)ParseType(reader);
            int row, column;

            switch (keyWord)
            {
                case FC_INVALID:
                    DebugSingleton.Trace(LogCategory.Error, "Invalid data in NL file: " + reader.ReadLine());
                    throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_0000_132, filename);

                case FC_WINPOS:
                    {
                        int winRow = (int)ParseNum(reader, true);
                        int winCol = (int)ParseNum(reader, true);
                        int winEndRow = (int)ParseNum(reader, true);
                        int winEndCol = (int)ParseNum(reader, false);

                        // WP values are 1-based and inclusive. The end must be strictly after the
                        // start, and no value may exceed the screen size. A failing check returns
                        // false, which stops Load.
                        if ((winEndRow <= winRow) || (winEndCol <= winCol))
                        {
                            return false;
                        }

                        if ((winRow < 0) || (winEndRow < 0) || (winCol < 0) || (winEndCol < 0))
                        {
                            return false;
                        }

                        if ((winRow > PS.Rows) || (winEndRow > PS.Rows) || (winCol > PS.Columns) || (winEndCol > PS.Columns))
                        {
                            return false;
                        }

                        // Converts to a 0-based origin with an inclusive size. "5,10,14,60" gives
                        // WinRow 4, WinCol 9, height 10 and width 51.
                        WinRow = winRow - 1;
                        WinCol = winCol - 1;
                        WinHeight = winEndRow - winRow + 1;
                        WinWidth = winEndCol - winCol + 1;
                        IsPopup = true;
                        return true;
                    }

                case FC_CODEPAGE:
                    // Whichever of CC and HC appears later decides the host code page. For pre-6.0
                    // files, CC also derives a default host page because those files carry no HC
                    // line.
                    RegionInfo.UpdateClientCodePage(ref regionInfo, (short)ParseNum(reader, false));

                    // Portability: In previous version, host codepage is not set in the file
                    if (dVersion < 6.0)
                    {
                        RegionInfo.UpdateHostCodePage(ref regionInfo, (short)CodePage.GetDefaultECP(regionInfo.ClientCodePage));
                    }
                    // After the value, the default branch tries to read three more numbers. The
                    // next line starts with a keyword, so they read as 0, and with no comma
                    // following, no field is added.
                    goto default;

                case FC_HOSTPAGE:
                    RegionInfo.UpdateHostCodePage(ref regionInfo, (short)ParseNum(reader, false));
                    goto default;

                case FC_HOMECURSOR:
                    HomeCursor = (short)ParseNum(reader, false);
                    goto default;

                case FC_ERRORLINE:
                    ErrorLine = (short)ParseNum(reader, false);
                    goto default;

                case FC_LOCALE:
                    // ParseNum consumes the comma after the locale. The locale value 0xFFFF is
                    // replaced by the user default locale.
                    RegionInfo.UpdateLocale(ref regionInfo, (uint)ParseNum(reader, true));

                    if (regionInfo.Locale == 0xFFFF)
                    {
                        RegionInfo.UpdateLocale(ref regionInfo, Locale.UserDefaultLCID);
                    }

                    // Portability: LC keyword is sometimes incomplete
                    int c = reader.Peek();
                    // When a quote follows the locale directly, the calendar number is absent and
                    // calendar 1 is assumed. The four quoted strings are then read in a fixed
                    // order.
                    if (c != -1 && (char)c == '"')
                    {
                        RegionInfo.UpdateCalendar(ref regionInfo, (short)1);
                    }
                    else
                    {
                        RegionInfo.UpdateCalendar(ref regionInfo, (short)ParseNum(reader, true));
                    }

                    RegionInfo.UpdateDateFormat(ref regionInfo, ParseText(reader));
                    ParseComma(reader);
                    RegionInfo.UpdateCurrency(ref regionInfo, ParseText(reader));
                    ParseComma(reader);
                    RegionInfo.UpdateDecimal(ref regionInfo, ParseText(reader));
                    ParseComma(reader);
                    RegionInfo.UpdateThousand(ref regionInfo, ParseText(reader));
                    return true;

                case FC_NEWATTR:
                case FC_NEWTEXT:
                    // XT and XA lines are read only to move past them. Their values are not
                    // stored.
                    ParseNum(reader, true);
                    ParseNum(reader, true);

                    if (keyWord == FC_NEWTEXT)
                    {
                        ParseText(reader);
                    }
                    return true;

                case FC_RECOGLEVEL:
                    ParseNum(reader, false);
                    return true;

                case FC_PSDATA:
                    {
                        int cursorOffset = (int)ParseNum(reader, true);

                        // Status always starts as system-ready and application-ready. Busy, locked
                        // and message-waiting are added from the three flags that follow the
                        // cursor.
                        Status = StatusIndicators.SysReady | StatusIndicators.AppReady;

                        if (ParseNum(reader, true) != 0)
                        {
                            Status |= StatusIndicators.Busy;
                        }

                        if (ParseNum(reader, true) != 0)
                        {
                            Status |= StatusIndicators.Locked;
                        }

                        if (ParseNum(reader, false) != 0)
                        {
                            Status |= StatusIndicators.MsgWaiting;
                        }

                        // Skip last line.
                        reader.ReadLine()?.TrimStart(new char[] { ' ', '\r', '\n' });

                        // Read in the attribute / color values.
                        uint[] ps;
                        // Files at version 3.1 or below use the three-section layout in
                        // LoadPSData31. Later files use four byte planes.
                        if (dVersion <= 3.1)
                        {
                            ps = LoadPSData31(reader);

                            if (ps == null)
                            {
                                DebugSingleton.Trace(LogCategory.Error, "Invalid PS attrs/color data in NL file.");
                                throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_0000_132, filename);
                            }
                        }
                        else
                        {
                            ps = LoadPSData(reader);

                            if (ps == null)
                            {
                                DebugSingleton.Trace(LogCategory.Error, "Invalid PS attrs/color data in NL file.");
                                throw new NewlookRuntimeEnumException<Strings>(Strings.NNL_0000_132, filename);
                            }
                        }

                        // Portability: if dstcsid != 1200
                        if (dVersion < 6.0)
                        {
                            ConvertPSData(ps, regionInfo.ClientCodePage);
                        }

                        PS = new PresentationSpace(PS.Columns, PS.Rows, ps);
                        Cursor = cursorOffset;

                        // This is the same fallback as the constructor: cursor, then HomeCursor,
                        // then 0 for both.
                        if (Cursor < 0 || Cursor >= PS.Length)
                        {
                            Cursor = HomeCursor;

                            if (Cursor < 0 || Cursor >= PS.Length)
                            {
                                Cursor = 0;
                                HomeCursor = 0;
                            }
                        }
                    }
                    return true;

                default:
                    // The field-definition branch reads row, column and length. What follows is
                    // a comma list of A and F items.
                    row = (int)ParseNum(reader, true);
                    column = (int)ParseNum(reader, true);
                    uint length = (uint)ParseNum(reader, false);

                    // Check the main app is old
                    if (dVersion <= 3.1)
                    {
                        // Reduce the row and column by 1 since old ".nl" files are 1-based.
                        row--;
                        column--;
                    }

                    // ParseAlign consumes an "A<num>,<num>" item; otherwise ParseFFW is tried,
                    // and the loop stops at the first item that is neither.
                    while (ParseComma(reader))
                    {
                        if (!ParseAlign(reader) && !ParseFFW(reader, row, column, length))
                        {
                            break;
                        }
                    }
                    return true;
            }
        }

        /// <summary>
        /// Reads four hex planes of Rows x Columns bytes, lowest byte first. Each byte is shifted
        /// into its place in the cell. This must mirror SavePSData.
        /// </summary>
        private uint[] LoadPSData(TextReader reader)
        {
            uint[] ps = new uint[PS.Length];

            for (int i = 0; i < sizeof(uint); i++)
            {
                int nShift = i * 8;

                for (int r = 0; r < PS.Rows; r++)
                {
                    int nIndex = r * PS.Columns;

                    for (int c = 0; c < PS.Columns; c++)
                    {
                        byte b = (byte)ParseHex(reader);
                        ps[nIndex] |= (uint)b << nShift;
                        ++nIndex;
                    }

                    // Trailing spaces and one line break end each row. A missing line break is
                    // tolerated.
                    SkipSpaces(reader);
                    ParseNewLine(reader);
                }
            }

            return ps;
        }

        // Read from older versions that used a different ordering
        private uint[] LoadPSData31(TextReader reader)
        {
            uint[] ps = new uint[PS.Length];

            // We got unsigned char for characters between 0x80 and 0xFF so we read it separately

            // Read the characters
            for (int r = 0; r < PS.Rows; r++)
            {
                int dwIndex = r * PS.Columns;

                for (int c = 0; c < PS.Columns; ++c)
                {
                    // Each cell is a single character. Bytes 0x80..0xFF arrive as U+0080..U+00FF
                    // because of the mapping in Load, so the (byte) cast recovers the original
                    // byte.
                    char ch = (char)reader.Read();

                    // Convert the character
                    ps[dwIndex] = this.ConvertCharV31((byte)ch);
                    ++dwIndex;
                }

                reader.ReadLine();
            }

            // Read rest of the extended character attributes from PSDataNL
            for (int r = 0; r < PS.Rows; r++)
            {
                int dwIndex = r * PS.Columns;

                for (int c = 0; c < PS.Columns; c++)
                {
                    byte b = (byte)ParseHex(reader);

                    // Add the new extended data into the existing
                    ps[dwIndex] |= this.ConvertExtendedAttributeV31(b);
                    ++dwIndex;
                }

                reader.ReadLine();
            }

            // Read the attribute color
            for (int r = 0; r < PS.Rows; r++)
            {
                int dwIndex = r * PS.Columns;

                for (int c = 0; c < PS.Columns; c++)
                {
                    byte b = (byte)ParseHex(reader);

                    // Convert AC and add color into the existing
                    ps[dwIndex] |= this.ConvertColorV31(b);
                    ++dwIndex;
                }

                reader.ReadLine();
            }

            // Fix the attr of the whole PS
            uint dwColor = 0x600000;

            for (int r = 0; r < PS.Rows; r++)
            {
                int dwIndex = r * PS.Columns;

                for (int c = 0; c < PS.Columns; c++)
                {
                    if ((ps[dwIndex] & 0x100000u) == 0x100000u)
                    {
                        ps[dwIndex] = this.VerifyAttr(ps[dwIndex]);
                        // The mask clears bit 0x100000 and the character word. Copying the color
                        // into plain cells therefore never turns them into attribute cells or
                        // changes their character.
                        dwColor = ps[dwIndex] & 0xFFEF0000u;
                    }
                    else
                    {
                        ps[dwIndex] |= dwColor;
                    }

                    ++dwIndex;
                }
            }

            return ps;
        }

        /// <summary>
        /// A byte with the top bit set is an attribute cell, not a character. It becomes 0x100020,
        /// an attribute with a space character. Bit 0x40 adds 0x200000 and bit 0x20 adds 0x400000.
        /// So 0xE0 gives 0x700020, and 0x41 stays the character 'A'.
        /// </summary>
        private uint ConvertCharV31(byte c)
        {
            uint dwAttr = (uint)c;

            if (0x80 == (c & 0x80))
            {
                dwAttr = 0x100020;

                if (0x40 == (c & 0x40))
                {
                    dwAttr |= 0x200000;
                }

                if (0x20 == (c & 0x20))
                {
                    dwAttr |= 0x400000;
                }
            }

            return dwAttr;
        }

        /// <summary>
        /// Maps source bits to extended attribute bits: 0x80 to 0x2000000, 0x40 to 0x4000000, 0x20
        /// to 0x8000000 and 0x10 to 0x800000. For example, 0xA0 gives 0xA000000.
        /// </summary>
        private uint ConvertExtendedAttributeV31(byte c)
        {
            uint dwExtendedData = 0;

            if (0x80 == (c & 0x80))
            {
                dwExtendedData |= 0x2000000;
            }

            if (0x40 == (c & 0x40))
            {
                dwExtendedData |= 0x4000000;
            }

            if (0x20 == (c & 0x20))
            {
                dwExtendedData |= 0x8000000;
            }

            if (0x10 == (c & 0x10))
            {
                dwExtendedData |= 0x800000;
            }

            return dwExtendedData;
        }

        /// <summary>
        /// The low nibble becomes the color in bits 16 to 19. When that nibble is zero and bits
        /// 0x70 are all set, 0x70 shifted by 12 is used with 0x2000000 added instead. So 0x07 gives
        /// 0x70000, and 0x70 gives 0x2070000.
        /// </summary>
        private uint ConvertColorV31(byte c)
        {
            uint dwColor = (uint)((c & 0x0F) << 16);

            if (dwColor == 0 && 0x70 == (c & 0x70))
            {
                dwColor = (uint)((c & 0x70) << 12);
                dwColor |= 0x2000000;
            }

            return dwColor;
        }

        private void ConvertPSData(uint[] ps, short sCodePage)
        {
            // Code page 1200 means the data is already UTF-16, so nothing is converted.
            if (sCodePage == 1200)
            {
                return;
            }

            Encoding encoding = Encoding.ASCII;

            try
            {
                // An unknown or unsupported code page falls back to ASCII instead of failing the
                // load.
                encoding = Encoding.GetEncoding(sCodePage);
            }
            catch
            {
                encoding = Encoding.ASCII;
            }

            for (int r = 0; r < PS.Rows; r++)
            {
                int nIndex = r * PS.Columns;

                for (int c = 0; c < PS.Columns; c++)
                {
                    var hostChar = HostHelper.PS_CHAR(ps[nIndex]);

                    // Convert the data into the selected encoding page
                    var hostCharBytes = encoding.GetBytes(new char[] { hostChar });

                    // Convert the encoded data into Unicode
                    byte[] unicodeBytes = Encoding.Convert(encoding, Encoding.Unicode, hostCharBytes);
                    string unicodeString = Encoding.Unicode.GetString(unicodeBytes);

                    // Only the low 16 bits (the character) are replaced. The attribute and color
                    // bits are kept.
                    ps[nIndex] = (uint)((ps[nIndex] & 0xFFFF0000) | unicodeString[0]);

                    ++nIndex;
                }
            }
        }

        // Make sure we don't overwrite the attribute
        private uint VerifyAttr(uint dwAttr)
        {
            // Bit 0x800000 is kept only for colors 6 and 5, and bit 0x8000000 only for color 4.
            // Both are cleared for any other color.
            if (0x800000u == (dwAttr & 0x800000u) &&
                 (HostHelper.PS_COLOR(dwAttr) != 6) &&
                 (HostHelper.PS_COLOR(dwAttr) != 5))
            {
                dwAttr &= 0xFF7FFFFFu;
            }
            if (0x8000000u == (dwAttr & 0x8000000u) &&
                 (HostHelper.PS_COLOR(dwAttr) != 4))
            {
                dwAttr &= 0xF7FFFFFFu;
            }

            return dwAttr;
        }

        private static string ReadType(TextReader reader)
        {
            ParseWhitespace(reader);
            char[] chars = new char[2];
            // Always reads exactly two characters. At end of stream the unread slots stay '\0',
            // which no keyword matches.
            reader.ReadBlock(chars, 0, 2);

            return new string(chars);
        }

        private int ParseType(TextReader reader)
        {
            int keyWord;
            switch (ReadType(reader))
            {
                case "NL":
                    keyWord = FC_NEWLOOK;
                    break;
                case "WP":
                    keyWord = FC_WINPOS;
                    break;
                case "RL":
                    keyWord = FC_RECOGLEVEL;
                    break;
                case "PS":
                    keyWord = FC_PSDATA;
                    break;
                case "CC":
                    keyWord = FC_CODEPAGE;
                    break;
                case "HC":
                    keyWord = FC_HOSTPAGE;
                    break;
                case "LC":
                    keyWord = FC_LOCALE;
                    break;
                case "XT":
                    keyWord = FC_NEWTEXT;
                    break;
                case "XA":
                    keyWord = FC_NEWATTR;
                    break;
                // These keywords all describe fields. They share FC_UNKNOWN so the default branch
                // parses them.
                case "UN":
                case "IG":
                case "TI":
                case "FX":
                case "DF":
                case "SI":
                case "FK":
                case "IN":
                case "HT":
                case "OP":
                case "MH":
                case "MI":
                case "MD":
                case "ME":
                case "PR":
                case "FM":
                case "OU":
                case "EF":
                case "ML":
                case "CB":
                case "RB":
                case "CX":
                case "CH":
                case "CD":
                case "CP":
                case "CE":
                case "ER":
                case "EM":
                case "SF":
                case "SH":
                case "SC":
                case "SM":
                case "SO":
                case "SD":
                case "LN":
                case "$E":
                case "FP":
                case "DA":
                case "NU":
                case "UR":
                case "GB":
                case "BM":
                case "PB":
                case "HY":
                case "PE":
                case "PC":
                    keyWord = FC_UNKNOWN;
                    break;
                case "HO":
                    keyWord = FC_HOMECURSOR;
                    break;
                case "EL":
                    keyWord = FC_ERRORLINE;
                    break;
                default:
                    return FC_INVALID;
            }

            // The comma after the keyword is consumed here, so each branch starts at the first
            // value.
            ParseComma(reader);

            return keyWord;
        }

        /// <summary>
        /// Determines whether the specified char is X digit.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns>
        ///   <c>true</c> if the specified c is X digit; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsXDigit(char c)
        {
            if ('0' <= c && c <= '9')
            {
                return true;
            }
            else if ('a' <= c && c <= 'f')
            {
                return true;
            }
            else if ('A' <= c && c <= 'F')
            {
                return true;
            }
            return false;
        }

        private static void SkipSpaces(TextReader reader)
        {
            // Skips only spaces, not line breaks. Hex readers use it so a row boundary is not
            // crossed by accident.
            char c = (char)reader.Peek();

            while (' ' == c)
            {
                reader.Read();
                c = (char)reader.Peek();
            }
        }

        private static void ParseWhitespace(TextReader reader)
        {
            char c = (char)reader.Peek();

            // Line breaks are skipped too. At end of stream Peek gives -1, which casts to U+FFFF,
            // which is not whitespace, so the loop ends.
            while (char.IsWhiteSpace(c))
            {
                reader.Read();
                c = (char)reader.Peek();
            }
        }

        private static void ParseNewLine(TextReader reader)
        {
            char c = (char)reader.Peek();

            if (c == '\r')
            {
                reader.Read();
                c = (char)reader.Peek();
            }

            if (c == '\n')
            {
                reader.Read();
            }
        }

        /// <summary>
        /// A non-A item is left unread and reports false. An A item is consumed and reports true.
        /// </summary>
        private static bool ParseAlign(TextReader reader)
        {
            ParseWhitespace(reader);

            if ((ushort)reader.Peek() != 'A')
            {
                return false;
            }

            reader.Read();

            ParseNum(reader, true);
            ParseNum(reader, false);

            return true;
        }

        private bool ParseFFW(TextReader reader, int row, int column, uint length)
        {
            ParseWhitespace(reader);

            char c = (char)reader.Peek();

            if (c != 'F')
            {
                return false;
            }

            reader.Read();

            // A format word is four hex digits. When more hex digits follow, they replace the
            // first four, so only the last group counts: "F12345678" gives 0x5678.
            ushort ffw = (ushort)(ParseHex(reader) << 8);
            ffw |= ParseHex(reader);

            c = (char)reader.Peek();

            if (IsXDigit(c)) // ch is not ','
            {
                ffw = (ushort)(ParseHex(reader) << 8);
                ffw |= ParseHex(reader);
            }

            FieldFormatWord fieldFormatWord = new FieldFormatWord(ffw);
            List<FieldControlWord> fcws = new List<FieldControlWord>();

            c = (char)reader.Peek();

            while (c == ',')
            {
                reader.Read();

                // Each control word must be written as ",C" plus hex. Anything else ends the item
                // with false and no field is added.
                if ('C' != reader.Read())
                {
                    return false;
                }

                ffw = (ushort)(ParseHex(reader) << 8);
                ffw |= ParseHex(reader);

                c = (char)reader.Peek();

                if (IsXDigit(c)) // ch != ','
                {
                    ffw = (ushort)(ParseHex(reader) << 8);
                    ffw |= ParseHex(reader);
                }

                var fcw = new FieldControlWord(ffw);

                fcws.Add(fcw);
            }

            AddFieldFormatWord(row, column, length, fieldFormatWord, fcws.ToArray());
            return true;
        }

        private static string ParseText(TextReader reader)
        {
            // Text must start with a double quote. Otherwise an empty string is returned after one
            // character is consumed.
            char c = (char)reader.Read();

            if (c != '"')
            {
                return string.Empty;
            }

            c = (char)reader.Read();

            StringBuilder sb = new StringBuilder();

            for (; c != '\0'; c = (char)reader.Read())
            {
                // A doubled quote stands for one quote character. A line break before the closing
                // quote makes the whole value empty.
                if (c == '\"')
                {
                    if ((ushort)reader.Peek() != '\"')
                    {
                        break;
                    }
                    else
                    {
                        c = (char)reader.Read();
                    }
                }
                else if (c == '\r' || c == '\n')
                {
                    return string.Empty;
                }

                sb.Append(c);
            }

            // After the closing quote, one more character is consumed, usually the comma that
            // follows.
            if (c == '"')
            {
                c = (char)reader.Read();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads an optional '-' and then decimal digits. No digits means 0. A trailing comma is
        /// consumed only when bComma is true.
        /// </summary>
        private static long ParseNum(TextReader reader, bool bComma)
        {
            ParseWhitespace(reader);

            long lNum = 0;
            int nFactor = 1;
            char ch = (char)reader.Peek();

            if (ch == '-')
            {
                reader.Read();
                ch = (char)reader.Peek();
                nFactor = -1;
            }

            while (ch >= '0' && ch <= '9')
            {
                lNum = (lNum * 10) + (ch - '0');
                reader.Read();
                ch = (char)reader.Peek();
            }

            if (bComma)
            {
                ParseComma(reader);
            }

            return lNum * nFactor;
        }

        private static ushort ParseHex(TextReader reader)
        {
            SkipSpaces(reader);

            StringBuilder sb = new StringBuilder();
            char c = (char)reader.Peek();

            // Reads exactly two hex digits. If either is missing, 0 is returned, and a first digit
            // already read stays consumed.
            for (int i = 0; i < 2; i++)
            {
                if (char.IsDigit(c) || IsXDigit(c))
                {
                    sb.Append(c);
                }
                else
                {
                    return 0;
                }

                reader.Read();
                c = (char)reader.Peek();
            }

            return Convert.ToUInt16(sb.ToString(), 16);
        }

        /// <summary>
        /// Reads the version as decimal digits with one decimal point. "3.1" gives 3 + 1/10 and
        /// "10.0" gives 10. Any later dot is ignored.
        /// </summary>
        private static double ParseVersion(TextReader reader)
        {
            double version = 0;
            int divisor = 0;

            ParseWhitespace(reader);

            char c = (char)reader.Peek();

            while ((c >= '0' && c <= '9') || c == '.')
            {
                if (c == '.')
                {
                    if (divisor == 0)
                    {
                        divisor = 10;
                    }
                }
                else
                {
                    if (divisor == 0)
                    {
                        version = (version * 10) + (c - '0');
                    }
                    else
                    {
                        version += (double)(c - '0') / divisor;
                        divisor *= 10;
                    }
                }

                reader.Read();
                c = (char)reader.Peek();
            }

            ParseComma(reader);

            return version;
        }

        private static bool ParseComma(TextReader reader)
        {
            ParseWhitespace(reader);

            if ((ushort)reader.Peek() != ',')
            {
                return false;
            }

            reader.Read();

            return true;
        }

        private void SavePSData(StreamWriter writer)
        {
            // Only busy, locked and message-waiting are saved. The ready flags are set again on
            // load.
            writer.Write("PS,{0},{1},{2},{3}\r\n", Cursor,
                (Status.IsBusy() ? 1 : 0),
                (Status.IsLocked() ? 1 : 0),
                (Status.HasMsgWaiting() ? 1 : 0));

            // Write the hostCharacter part of the data first
            for (int byteIndex = 0; byteIndex < Marshal.SizeOf(typeof(uint)); ++byteIndex)
            {
                int nShift = byteIndex * 8;
                uint mask = unchecked((uint)(255 << nShift));

                for (int r = 0; r < PS.Rows; r++)
                {
                    int n = r * PS.Columns;

                    for (int c = 0; c < PS.Columns; ++c)
                    {
                        byte b = (byte)((PS[n] & mask) >> nShift);
                        writer.Write("{0:X2}", b);
                        ++n;
                    }

                    writer.Write("\r\n");
                }
            }
        }

        /// <summary>
        /// Finds runs between attribute cells that should be right-to-left and marks their field as
        /// right-to-left. Input runs with no field entry get a bypass field so the flag has
        /// somewhere to live. Called from the constructor, from Load and from Builder.Build.
        /// </summary>
        private void CheckRightToLeftFields()
        {
            if (m_PS == null)
                return;

            int cLength = m_PS.Length;
            int rightToLeftFieldStart = -1;  // Attribute which changes RightToLeft status.
            uint prevCharAttr = 0x500000; // Attr for protected field.

            int cPos = 0;
            while (cPos < cLength)
            {
                // Each pass handles one run from cPos up to the next attribute cell. Its length is
                // the distance between them.
                rightToLeftFieldStart = m_PS.NextAttribute(cPos);
                int rightToLeftFieldLen = rightToLeftFieldStart - cPos;

                // An attribute cell just before the run defines its attributes. Otherwise the
                // previous run's value, or the initial 0x500000, carries over.
                if (cPos > 0 && (m_PS[cPos - 1] & 0x100000u) == 0x100000u)
                {
                    // If this is a new field, we remember the attributes so that the
                    // next non-attribute character's attribute will be set to this
                    // field's attribute.
                    prevCharAttr = m_PS[cPos - 1];
                }

                bool isRightToLeft = false;
                int fld = FieldFormatTable.Fld((uint)cPos);
                if (fld >= 0)
                {
                    // There is an FFW for the cPos position.
                    isRightToLeft = FieldFormatTable.IsRightToLeft(fld);

                    // When bit 0x400000 is clear in the run's attribute, the field is marked
                    // right-to-left only when two conditions hold: the host code page is
                    // right-to-left and the field's shift-edit code is 4. When the bit is set, the
                    // run's characters decide.
                    if ((prevCharAttr & 0x400000u) != 0x400000u)
                    {
                        if (RightToLeftHelper.IsRightToLeftCodePage(RegionInfo.HostCodePage))
                        {
                            // E.g. when prevCharAttr is unprotected and host codepage is 420
                            // if the shiftedit code(Part of MDT) is 4(KatanaShift) then isRightToLeft is true.
                            if (FieldFormatTable.FFW(fld).FieldShiftEdit == 4u)
                            {
                                isRightToLeft = true;
                            }
                        }
                    }
                    else
                    {
                        isRightToLeft = IsRightToLeft(prevCharAttr, cPos, rightToLeftFieldStart);
                    }
                }
                else
                {
                    // No FFW for cPos is found, this field is not a protected data, i.e. input field.
                    isRightToLeft = IsRightToLeft(prevCharAttr, cPos, rightToLeftFieldStart);

                    if (isRightToLeft)
                    {
                        // We need to place an invalid FFW to put the RightToLeft attribute in.
                        FieldFormatWord temp = new FieldFormatWord();
                        temp.IsBypass = true;   // This will make the FFW invalid.  Mark this field as bypass.
                        // The new field covers exactly this run. It carries the attribute byte of
                        // the preceding attribute cell.
                        fld = FieldFormatTable.AddField(temp, (uint)cPos, (uint)rightToLeftFieldLen, (byte)HostHelper.PS_ATTR(prevCharAttr));
                    }
                }

                if ((fld >= 0) && isRightToLeft)
                {
                    FieldFormatTable.SetRightToLeft(fld, true);
                    // Text should have been placed at the start of the data field.
                    RightToLeftHelper.ShiftTextRight(m_PS.Attributes, cPos, rightToLeftFieldLen);
                }

                // Moves past the attribute cell that ended this run.
                cPos = rightToLeftFieldStart + 1;
            }
        }

        private bool IsRightToLeft(uint fieldAttr, int fieldStart, int fieldEnd)
        {
            // Only runs whose attribute has bit 0x400000 set are checked. One right-to-left
            // character anywhere in the run is enough.
            if ((fieldAttr & 0x400000u) == 0x400000u)
            {
                for (int i = fieldStart; i < fieldEnd; i++)
                {
                    // Check if it is a right to left character.
                    if (RightToLeftHelper.IsRightToLeftCharacter(HostHelper.PS_CHAR(m_PS[i])))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        ///   Provides a subfile column builder.
        /// </summary>
        public class SubfileColumnBuilder
        {
            /// <summary>
            /// Gets the subfile builder.
            /// </summary>
            /// <value>The subfile builder.</value>
            public SubfileBuilder SubfileBuilder { get; }

            /// <summary>
            /// Gets the row.
            /// </summary>
            /// <value>The row.</value>
            public int Row { get; }

            /// <summary>
            /// Gets the row offset.
            /// </summary>
            /// <value>The row offset.</value>
            public int RowOffset { get; private set; }

            /// <summary>
            /// Gets the column.
            /// </summary>
            /// <value>The column.</value>
            public int Column { get; }

            /// <summary>
            /// Gets the width of the column.
            /// </summary>
            /// <value>The width of the column.</value>
            public int ColumnWidth { get; }

            internal SubfileColumnBuilder(SubfileBuilder subfileBuilder, int row, int column, int columnWidth)
            {
                SubfileBuilder = subfileBuilder;
                Row = row;
                RowOffset = 0;
                ColumnWidth = columnWidth;
                Column = column;
            }

            /// <summary>
            /// Adds a static text cell.
            /// </summary>
            /// <param name="text">The cell text.</param>
            /// <returns>The column builder.</returns>
            public SubfileColumnBuilder Cell(string text)
            {
                // A cell is one character narrower than the column, which leaves a gap before the
                // next column.
                SubfileBuilder
                    .Builder.AddStaticField(Row + RowOffset, Column, (uint)(ColumnWidth - 1), text);
                RowOffset += 1;

                return this;
            }

            /// <summary>
            /// Adds an editable cell.
            /// </summary>
            /// <param name="text">The initial text.</param>
            /// <param name="dbcsType">Type of the DBCS.</param>
            /// <returns>The column builder.</returns>
            public SubfileColumnBuilder EditableCell(string text = "", DbcsType dbcsType = DbcsType.Neither)
            {
                SubfileBuilder
                    .Builder.AddEntryField(Row + RowOffset, Column, (uint)(ColumnWidth - 1), text, dbcsType);
                RowOffset += 1;

                return this;
            }

            /// <summary>
            /// Ends the column and returns back to the subfile builder.
            /// </summary>
            /// <returns>The subfile builder.</returns>
            public SubfileBuilder EndColumn()
            {
                return SubfileBuilder;
            }
        }

        /// <summary>
        ///   Provides a subfile content builder.
        /// </summary>
        public class SubfileBuilder
        {
            /// <summary>
            /// Gets the builder.
            /// </summary>
            /// <value>The builder.</value>
            public Builder Builder { get; }

            /// <summary>
            /// Gets the columns.
            /// </summary>
            /// <value>The columns.</value>
            public List<SubfileColumnBuilder> Columns { get; }

            /// <summary>
            /// Gets the host row.
            /// </summary>
            /// <value>The host row.</value>
            public int HostRow { get; }

            /// <summary>
            /// Gets the host column.
            /// </summary>
            /// <value>The host column.</value>
            public int HostColumn { get; }

            /// <summary>
            /// Gets the host column offset.
            /// </summary>
            /// <value>The host column offset.</value>
            public int HostColumnOffset { get; private set; }

            internal SubfileBuilder(Builder builder, int startRow)
            {
                Builder = builder;
                HostRow = startRow;
                HostColumn = 0;
                HostColumnOffset = 0;
                Columns = new List<SubfileColumnBuilder>();
            }

            /// <summary>
            /// Adds a new column.  The width of the first cell is used as a column width.
            /// </summary>
            /// <param name="columnWidth">The column width.</param>
            /// <param name="cellContent">The cell content.</param>
            /// <returns>The column builder.</returns>
            public SubfileColumnBuilder AddColumn(int columnWidth, params string[] cellContent)
            {
                Builder builder = Builder;
                int column = HostColumn + HostColumnOffset;
                int row = HostRow;

                foreach (string item in cellContent)
                {
                    // Header cells are cut to the column width. Data cells start on the row after
                    // the last header, passed as the column's Row.
                    builder.AddStaticField(row, column, (uint)Math.Min(item.Length, columnWidth), item, HostColors.White);
                    builder.PS.SetColor(column, row, HostColors.White);
                    row += 1;
                }

                // Columns are placed columnWidth + 2 apart. Width 10 puts columns at 0, 12, 24 and
                // so on.
                HostColumnOffset += columnWidth + 2;
                Columns.Add(new SubfileColumnBuilder(this, row, column, columnWidth));
                return Columns.Last();
            }

            /// <summary>
            /// Adds a new row.
            /// </summary>
            /// <param name="rowOffset">The offset to the content row.</param>
            /// <param name="cellContent">The cell content.</param>
            /// <returns>The subfile builder.</returns>
            public SubfileBuilder AddRow(int rowOffset, params string[] cellContent)
            {
                Builder builder = Builder;
                int row = HostRow + rowOffset;
                int column = HostColumn;

                foreach (string item in cellContent)
                {
                    builder.AddStaticField(row, column, (uint)item.Length, item, HostColors.White);
                    builder.PS.SetColor(column, row, HostColors.White);
                    column += item.Length + 1;
                }

                return this;
            }

            /// <summary>
            /// Ends the subfile with a standard 'More..' marker.
            /// </summary>
            /// <returns>The builder.</returns>
            public Builder EndWithMarker()
            {
                // Enumerable.Max throws on an empty sequence, so at least one column must be added
                // first. Column rows are absolute; the marker row is an offset from HostRow.
                int markerRow = Columns
                    .Select(column => column.Row + column.RowOffset - HostRow)
                    .Max();
                return EndWithMarker(markerRow, "More...");
            }

            /// <summary>
            /// Ends the subfile with a standard 'More..' marker.
            /// </summary>
            /// <param name="rowOffset">The marker row offset.</param>
            /// <param name="markerText">The marker text.</param>
            /// <returns>The builder.</returns>
            public Builder EndWithMarker(int rowOffset, string markerText = "More...")
            {
                int row = HostRow + rowOffset;
                Builder builder = Builder;

                // The marker is right-aligned with two cells spare. "More..." on 80 columns starts
                // at column 80 - 7 - 2 = 71.
                int column = builder.PS.Columns - markerText.Length - 2;
                builder.AddStaticField(row, column, markerText, HostColors.White);
                builder.PS.SetColor(column, row, HostColors.White);

                return builder;
            }
        }

        /// <summary>
        ///   Provides a predicte screen builder.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Gets the host screen.
            /// </summary>
            /// <value>The host screen.</value>
            HostScreenData HostScreenData { get; }

            /// <summary>
            /// Gets a value indicating whether this instance is blank.
            /// </summary>
            /// <value><c>true</c> if this instance is blank; otherwise, <c>false</c>.</value>
            public bool IsBlank { get { return HostScreenData.IsBlank; } }

            /// <summary>
            ///   Gets or sets the <see cref="FieldFormatTable"/>.
            /// </summary>
            /// <value>The input fields.</value>
            public FieldFormatTable FieldFormatTable
            {
                get { return HostScreenData.FieldFormatTable; }
                set { HostScreenData.FieldFormatTable = value; }
            }

            /// <summary>
            ///   Gets or sets the <see cref="PresentationSpace"/>.
            /// </summary>
            /// <value>The presentation space.</value>
            public PresentationSpace PS
            {
                get { return HostScreenData.PS; }
                // The assigned space is copied, so later changes to the caller's object do not
                // reach the screen.
                set { HostScreenData.PS = new PresentationSpace(value); }
            }

            /// <summary>
            /// Gets or sets the cursor.
            /// </summary>
            /// <value>The cursor.</value>
            public int Cursor
            {
                get { return HostScreenData.Cursor; }
                set { HostScreenData.Cursor = value; }
            }

            /// <summary>
            /// Gets or sets the error line.
            /// </summary>
            /// <value>The error line.</value>
            public int ErrorLine
            {
                get { return HostScreenData.ErrorLine; }
                set { HostScreenData.ErrorLine = value; }
            }

            /// <summary>
            /// Gets or sets the home cursor.
            /// </summary>
            /// <value>The home cursor.</value>
            public int HomeCursor
            {
                get { return HostScreenData.HomeCursor; }
                set { HostScreenData.HomeCursor = value; }
            }

            /// <summary>
            /// Determines whether this HostScreenData was read from host (when the IsFromHost flag is set), or if it
            ///  was created in client (automated, etc.)
            /// </summary>
            public bool IsFromHost
            {
                get { return HostScreenData.IsFromHost; }
                set { HostScreenData.IsFromHost = value; }
            }

            /// <summary>
            /// Gets or sets the RegionInfo.
            /// </summary>
            /// <value>The region information.</value>
            public RegionInfo RegionInfo
            {
                get { return HostScreenData.RegionInfo; }
                set { HostScreenData.RegionInfo = value; }
            }

            /// <summary>
            /// Gets or sets a bit field containing status indicators.
            /// </summary>
            /// <value>The status.</value>
            public StatusIndicators Status
            {
                get { return HostScreenData.Status; }
                set { HostScreenData.Status = value; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Builder"/> class.
            /// </summary>
            public Builder()
            {
                HostScreenData = new HostScreenData();
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Builder"/> class.
            /// </summary>
            /// <param name="hostScreenData">The host screen data.</param>
            public Builder(HostScreenData hostScreenData)
            {
                // Builds on a clone, so the screen passed in is never modified.
                HostScreenData = hostScreenData.Clone();
            }

            /// <summary>
            /// Gets the host screen and repairs the internal consitency (if needed).
            /// </summary>
            /// <returns>The host screen.</returns>
            public HostScreenData Build()
            {
                // Runs the right-to-left repair over everything added, then returns the same
                // instance. Further builder calls still change it.
                HostScreenData.CheckRightToLeftFields();
                return HostScreenData;
            }

            /// <summary>
            ///   Adds a title (a static text provided with white color).
            /// </summary>
            /// <param name="row">The row.</param>
            /// <param name="column">The column.</param>
            /// <param name="titleText">The title text.</param>
            /// <returns>The context.</returns>
            /// <exception cref="ArgumentOutOfRangeException">Row is out of range.</exception>
            public HostScreenData.Builder AddTitle(int row, int column, string titleText)
            {
                AddStaticField(row, column, titleText, HostColors.White);
                return this;
            }

            /// <summary>
            ///   Adds a set of numbered menu items (textual with a green color).
            /// </summary>
            /// <param name="row">The first row.</param>
            /// <param name="column">The column.</param>
            /// <param name="menuItems">The menu items.</param>
            public void AddNumberedMenuItems(int row, int column, params string[] menuItems)
            {
                // Host screen layout rules should be already checked when building the host screen
                // but anyway, our own API should be requested to follow them, thus the check for
                // maximum possible.
                if (row + menuItems.Length > 24)
                {
                    throw new ArgumentException("Too many menu items.", nameof(menuItems));
                }

                for (int i = 0; i < menuItems.Length; ++i)
                {
                    // Items are numbered from 1 in the form "1. text", one per row.
                    string fieldContent = $"{i + 1}. {menuItems[i]}";

                    AddStaticField(row, column, fieldContent);
                    row += 1;
                }
            }

            /// <summary>
            /// Adds a subfile builder.
            /// </summary>
            /// <param name="rowStart">The start row.</param>
            /// <returns>The subfile builder.</returns>
            public SubfileBuilder AddSubfile(int rowStart)
            {
                return new SubfileBuilder(this, rowStart);
            }

            /// <summary>
            /// Adds a dummy subfile.
            /// </summary>
            /// <param name="rowStart">The start row.</param>
            /// <param name="rows">The number of rows.</param>
            /// <param name="columns">The number of columns.</param>
            /// <returns>The builder.</returns>
            public Builder AddDummySubfile(int rowStart, int rows, int columns)
            {
                // Implementation notes:
                //  - Each row identifies its content; i.e. the content of the first column starts with 0,
                //    the second with 1 etc. This is because we don't have access to "correct" data provider from here.
                //    so when you review the resulting screens, please take it into account.

                SubfileBuilder subfile = AddSubfile(rowStart);

                // At least one column is needed because the first column is always added below.
                if (columns < 1)
                {
                    throw new ArgumentException("columns");
                }

                // Every column is 10 wide with two header rows, so data cells start at rowStart +
                // 2. Each cell shows its row index.
                var column1Builder = subfile.AddColumn(10, "Opt", "SubColumn1");

                for (int row = 0; row < rows; ++row)
                {
                    column1Builder.Cell(row.ToString());
                }

                // All the other columns
                for (int column = 1; column < columns; ++column)
                {
                    string cell1 = "Column" + (column + 1).ToString();
                    string cell2 = "SubColumn" + (column + 1).ToString();
                    var columnBuilder = subfile.AddColumn(10, cell1, cell2);

                    for (int row = 0; row < rows; ++row)
                    {
                        columnBuilder.Cell(row.ToString());
                    }
                }

                return subfile.EndWithMarker();
            }

            /// <summary>
            ///   Adds an input field with a standard 5250 look and feel.
            /// </summary>
            /// <param name="row">The row.</param>
            /// <param name="column">The column.</param>
            /// <param name="length">The length.</param>
            /// <param name="text">The text.</param>
            /// <param name="dbcsType">Type of the DBCS.</param>
            /// <param name="rightToLeft">Rendering direction.</param>
            /// <returns>The context.</returns>
            /// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
            /// <exception cref="ArgumentOutOfRangeException">Value is out of range.</exception>
            public HostScreenData.Builder AddEntryField(int row, int column, uint length, string text, DbcsType dbcsType, bool rightToLeft = false)
            {
                AddEntryField(
                    row, column, length, text,
                    HostColors.Green, HostAttributes.Underline, HostAttributes.Protected,
                    dbcsType, rightToLeft);
                return this;
            }

            /// <summary>
            ///   Adds an input field.
            /// </summary>
            /// <param name="row">The row.</param>
            /// <param name="column">The column.</param>
            /// <param name="length">The length.</param>
            /// <param name="text">The text.</param>
            /// <param name="color">The color.</param>
            /// <param name="addAttributes">Additional attributes to set.</param>
            /// <param name="removeAttributes">Attributes to remove.</param>
            /// <param name="dbcsType">Type of the DBCS.</param>
            /// <param name="rightToLeft">Rendering direction.</param>
            /// <returns>The context.</returns>
            /// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
            /// <exception cref="ArgumentOutOfRangeException">Parameter value is out of range.</exception>
            /// <exception cref="ArgumentException">Text length is lower than <paramref name="length"/>.</exception>
            public HostScreenData.Builder AddEntryField(
                    int row, int column, uint length, string text, HostColors color = HostColors.Green,
                    HostAttributes addAttributes = HostAttributes.Underline,
                    HostAttributes removeAttributes = HostAttributes.Protected,
                    DbcsType dbcsType = DbcsType.Neither,
                    bool rightToLeft = false)
            {
                // The cell at column is the opening attribute. Data occupies column+1 through
                // column+length, and a closing attribute goes right after. For column 10 with
                // length 8, that means an attribute at 10, data in 11..18 and an attribute at 19.
                PS.AddAttributes(column, row, HostAttributes.Attribute | addAttributes);
                PS.RemoveAttributes(column, row, removeAttributes);

                int currentColumn = column + 1;
                int currentRow = row;

                for (uint i = 0; i < length; ++i)
                {
                    // Unused cells are filled with '\0', which ExtractText reads back as spaces.
                    var ch = i < text.Length ? text[(int)i] : '\0';
                    PS.SetChar(currentColumn, currentRow, ch);
                    PS.AddAttributes(currentColumn, currentRow, addAttributes);
                    PS.RemoveAttributes(currentColumn, currentRow, removeAttributes);
                    PS.SetColor(currentColumn, currentRow, color);
                    ++currentColumn;
                }

                PS.AddAttributes(currentColumn, currentRow, HostAttributes.Attribute | addAttributes);

                FieldControlWord fcw = new FieldControlWord(dbcsType);
                FieldFormatWord ffw = new FieldFormatWord();

                // If the input field is set to right to left.
                if (rightToLeft)
                {
                    ffw.FieldShiftEdit = FieldShiftEditCodes.KatakanaShift;
                }

                // The format word is keyed to the first data cell, not the attribute cell. On 80
                // columns, row 5 and column 10 give offset 411, the same offset the lookup below
                // uses.
                HostScreenData.AddFieldFormatWord(row, column + 1, length, ffw, fcw);

                if (rightToLeft)
                {
                    int offset = row * PS.Columns + column + 1;
                    int fld = HostScreenData.FieldFormatTable.Fld((uint)offset);
                    if (fld >= 0)
                    {
                        HostScreenData.FieldFormatTable.SetRightToLeft(fld, true);
                    }
                }

                return this;
            }

            /// <summary>
            ///   Adds a static field (textual with a green color).
            /// </summary>
            /// <param name="row">The row.</param>
            /// <param name="column">The column.</param>
            /// <param name="text">The text.</param>
            /// <returns>The context.</returns>
            /// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
            /// <exception cref="ArgumentOutOfRangeException">Value is out of range.</exception>
            /// <exception cref="ArgumentException">Text length is lower than <paramref name="column"/>.</exception>
            public HostScreenData.Builder AddStaticField(int row, int column, string text)
            {
                return AddStaticField(row, column, (uint)text.Length, text, false);
            }

            /// <summary>
            ///   Adds a static field (textual with a provided color).
            /// </summary>
            /// <param name="row">The row.</param>
            /// <param name="column">The column.</param>
            /// <param name="text">The text.</param>
            /// <param name="color">The color.</param>
            /// <returns>The context.</returns>
            /// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
            /// <exception cref="ArgumentOutOfRangeException">Value is out of range.</exception>
            /// <exception cref="ArgumentException">Text length is lower than <paramref name="column"/>.</exception>
            public HostScreenData.Builder AddStaticField(int row, int column, string text, HostColors color)
            {
                return AddStaticField(row, column, (uint)text.Length, text, color);
            }

            /// <summary>
            ///   Adds a static field (textual with a green color).
            /// </summary>
            /// <param name="row">The row.</param>
            /// <param name="column">The column.</param>
            /// <param name="length">The length.</param>
            /// <param name="text">The text.</param>
            /// <param name="rightToLeft">if set to <c>true</c> [right to left].</param>
            /// <returns>The context.</returns>
            /// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
            /// <exception cref="ArgumentOutOfRangeException">Parameter value is out of range.</exception>
            /// <exception cref="ArgumentException">Text length is lower than <paramref name="length"/>.</exception>
            public HostScreenData.Builder AddStaticField(int row, int column, uint length, string text, bool rightToLeft = false)
            {
                if (rightToLeft)
                {
                    // Right-to-left text is reversed and then padded on the left to the field
                    // length, so it lines up with the right edge of the field.
                    text = RightToLeftHelper.ReverseText(text);
                    // Pad the start of the string with spaces. This is required to place the field correctly.
                    text = text.PadLeft((int)length);
                }
                HostScreenData.Builder hostBuilder = AddStaticField(row, column, length, text, HostColors.Green);

                if (rightToLeft)
                {
                    // Need to add a invalid FFW to set RightToLeft flag.
                    HostScreenData.AddFieldFormatWord(row, column + 1, length, new FieldFormatWord());

                    int offset = row * PS.Columns + column + 1;
                    int fld = HostScreenData.FieldFormatTable.Fld((uint)offset);
                    HostScreenData.FieldFormatTable.SetRightToLeft(fld, true);
                }

                return hostBuilder;
            }

            /// <summary>
            ///   Adds a static field (textual with a provided color).
            /// </summary>
            /// <param name="row">The row.</param>
            /// <param name="column">The column.</param>
            /// <param name="length">The length.</param>
            /// <param name="text">The text.</param>
            /// <param name="color">The color.</param>
            /// <returns>The context.</returns>
            /// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
            /// <exception cref="ArgumentOutOfRangeException">Parameter value is out of range.</exception>
            /// <exception cref="ArgumentException">Text length is lower than <paramref name="length"/>.</exception>
            public HostScreenData.Builder AddStaticField(int row, int column, uint length, string text, HostColors color)
            {
                // Rows up to 24 and columns up to 80 pass, so the check does not rule out writing
                // past a 24x80 screen.
                if (row > 24)
                {
                    throw new ArgumentOutOfRangeException(nameof(row));
                }

                if (column > 80)
                {
                    throw new ArgumentOutOfRangeException(nameof(column));
                }

                int offset = row * PS.Columns + column;
                PS.AddAttributes(offset, HostAttributes.Attribute | HostAttributes.Display | HostAttributes.Protected);
                ++offset;
                bool doubleByteMode = false;

                for (uint i = 0; i < length; ++i)
                {
                    // Handle the tricks for nicer display of DBCS
                    char pchCurrent = (i < text.Length) ? text[(int)i] : ' ';
                    // U+25BA starts double-byte mode and U+25C4 ends it. They are stored as the
                    // 0xFFFF and 0xFFFE markers that ExtractText skips. Inside the mode, every
                    // character gets an extra space cell. So "►AB◄" with length 4 fills six cells:
                    // FFFF, A, space, B, space, FFFE.
                    if (pchCurrent == '\u25BA')
                    {
                        PS.SetChar(offset, '\uFFFF');
                        PS.AddAttributes(offset, HostAttributes.Display | HostAttributes.Protected);
                        PS.SetColor(offset, color);
                        ++offset;
                        doubleByteMode = true;
                    }
                    else if (pchCurrent == '\u25C4')
                    {
                        PS.SetChar(offset, '\uFFFE');
                        PS.AddAttributes(offset, HostAttributes.Display | HostAttributes.Protected);
                        PS.SetColor(offset, color);
                        ++offset;
                        doubleByteMode = false;
                    }
                    else
                    {
                        PS.SetChar(offset, pchCurrent);
                        PS.AddAttributes(offset, HostAttributes.Display | HostAttributes.Protected);
                        PS.SetColor(offset, color);
                        ++offset;

                        if (doubleByteMode)
                        {
                            PS.SetChar(offset, ' ');
                            PS.AddAttributes(offset, HostAttributes.Display | HostAttributes.Protected);
                            PS.SetColor(offset, color);
                            ++offset;
                        }
                    }
                }

                // The closing attribute follows the last cell written, which can be past column +
                // length in double-byte mode.
                PS.AddAttributes(offset, HostAttributes.Attribute | HostAttributes.Display | HostAttributes.Protected);

                return this;
            }

            /// <summary>
            ///   Adds a green popup border.
            /// </summary>
            /// <param name="left">The left column.</param>
            /// <param name="top">The top row.</param>
            /// <param name="right">The right column.</param>
            /// <param name="bottom">The bottom row.</param>
            /// <returns>The context.</returns>
            public HostScreenData.Builder AddPopupBorder(int left, int top, int right, int bottom)
            {
                return AddPopupBorder(left, top, right, bottom, HostColors.Green);
            }

            /// <summary>
            ///   Adds a popup border.
            /// </summary>
            /// <param name="left">The left column.</param>
            /// <param name="top">The top row.</param>
            /// <param name="right">The right column.</param>
            /// <param name="bottom">The bottom row.</param>
            /// <param name="color">The border color.</param>
            public HostScreenData.Builder AddPopupBorder(int left, int top, int right, int bottom, HostColors color)
            {
                // The top and bottom edges fill only the cells strictly between left and right.
                // The corner columns are covered by the row loop below.
                for (int column = left + 1; column < right; ++column)
                {
                    PS.AddAttributes(column, top, HostAttributes.Display | HostAttributes.Protected | HostAttributes.Reverse);
                    PS.SetColor(column, top, color);
                    PS.AddAttributes(column, bottom, HostAttributes.Display | HostAttributes.Protected | HostAttributes.Reverse);
                    PS.SetColor(column, bottom, color);
                }

                for (int row = top; row <= bottom; ++row)
                {
                    // Each row gets this layout: an attribute cell at left, a reverse border cell
                    // at left+1, a reverse border cell at right-1, and a closing attribute at
                    // right. Inner rows also get attributes at left+2 and right-2 that bound the
                    // content.
                    PS.AddAttributes(left, row, HostAttributes.Attribute | HostAttributes.Display | HostAttributes.Protected | HostAttributes.Reverse);
                    PS.AddAttributes(left + 1, row, HostAttributes.Display | HostAttributes.Protected | HostAttributes.Reverse);
                    PS.SetColor(left + 1, row, color);
                    if (row != top && row != bottom)
                    {
                        PS.AddAttributes(left + 2, row, HostAttributes.Attribute | HostAttributes.Display | HostAttributes.Protected);
                        PS.AddAttributes(right - 2, row, HostAttributes.Attribute | HostAttributes.Display | HostAttributes.Protected | HostAttributes.Reverse);
                    }
                    PS.AddAttributes(right - 1, row, HostAttributes.Display | HostAttributes.Protected | HostAttributes.Reverse);
                    PS.SetColor(right - 1, row, color);
                    PS.AddAttributes(right, row, HostAttributes.Attribute | HostAttributes.Display | HostAttributes.Protected);
                }

                return this;
            }

            /// <summary>
            /// Adds a custom field format word.
            /// </summary>
            /// <param name="row">The input position row.</param>
            /// <param name="column">The input position column.</param>
            /// <param name="ffw">The field format word.</param>
            /// <param name="fcws">The field control words.</param>
            /// <returns>The context.</returns>
            /// <exception cref="ArgumentNullException">The parameter '<paramref name="ffw" />' is null.</exception>
            public HostScreenData.Builder AddFieldFormatWord(int row, int column, FieldFormatWord ffw, params FieldControlWord[] fcws)
            {
                // The field is stored with length 0, the same as fields read from a file.
                HostScreenData.AddFieldFormatWord(row, column, 0, ffw, fcws);
                return this;
            }
        }
    }
}
