/*
 * Holds a host screen as a flat array of 32-bit cells in row-major order, where the low 16 bits
 * carry the character and the upper bits carry attributes and color. Writes through the indexer
 * clear bit 31, and every helper that edits characters, colors or attributes goes through it.
 * Coordinates convert to offsets as row * Columns + column, and most methods do not check bounds.
 * SearchRow matches a pattern against a row using screen ID codes for field attributes and entry
 * cells. PropagateAttributeBits copies the masked attribute bits from each attribute cell onto the
 * cells that follow it.
 */
using ixrinia.Utilities;
using System;
using System.IO;
using System.Linq;

namespace ixrinia.Communications
{
    public class PresentationSpace
    {
        /// <summary>
        /// Size bounds for a screen; the constructors do not enforce them.
        /// </summary>
        public const int MINCOLS = 80;

        public const int MINROWS = 24;

        public const int MAXCOLS = 132;

        public const int MAXROWS = 27;

        /// <summary>
        /// Fill value for every cell of a new space; it is written directly to the array, so its
        /// bit 31 stays set until a cell is written through the indexer.
        /// </summary>
        public const uint DefaultAttribute = 0x80620020;

        public const char DupChar = '–';//EN DASH

        /// <summary>
        /// Example with 80 columns: pos 165 gives column 5, row 2. A space with no columns returns
        /// (0, 0) instead of dividing by zero.
        /// </summary>
        public PresentationSpace.Position CalculatePoint(uint pos)
        {
            if (Columns > 0)
            {
                return new PresentationSpace.Position
                {
                    Column = (int)pos % Columns,
                    Row = (int)pos / Columns
                };
            }
            else
                return new PresentationSpace.Position
                {
                    Column = 0,
                    Row = 0
                };
        }

        /// <summary>
        /// No range check; with 80 columns, column 5 and row 2 give 165.
        /// </summary>
        public uint CalculateOffset(int column, int row)
        {
            return (uint)(row * Columns + column);
        }

        /// <summary>
        /// Builds a KMP failure table for at most iSize positions of match. After a mismatch at
        /// index i, the search continues at jumpTable[i], and -1 means start over at the next cell.
        /// When match[index] equals match[num], that entry is skipped forward to jumpTable[num].
        /// Example for "AAB": the table begins -1, -1, 1.
        /// </summary>
        private int[] CreateSearchJumpTable(string match, int iSize)
        {
            int[] jumpTable = new int[134];
            int num;
            jumpTable[0] = num = -1;
            int index = 0;
            iSize = Math.Min(match.Length - 1, iSize);
            while (index < iSize)
            {
                for (; num > -1 && match[index] != match[num]; num = jumpTable[num])
                    ;
                ++index;
                ++num;
                jumpTable[index] = match[index] == match[num] ? jumpTable[num] : num;
            }
            return jumpTable;
        }

        public PresentationSpace(int columns, int rows)
        {
            Columns = columns;
            Rows = rows;
            m_PS = Enumerable.Repeat(DefaultAttribute, Columns * Rows).ToArray();
        }

        /// <summary>
        /// The caller's array is copied, then attribute bits are propagated so each cell reflects
        /// its field attribute.
        /// </summary>
        public PresentationSpace(int columns, int rows, uint[] ps)
        {
            Columns = columns;
            Rows = rows;
            m_PS = new uint[ps.Length];
            ps.CopyTo(m_PS, 0);
            PropagateAttributeBits();
        }

        /// <summary>
        /// Copies the cells as they are, without propagating attributes again.
        /// </summary>
        public PresentationSpace(PresentationSpace ps)
        {
            Columns = ps.Columns;
            Rows = ps.Rows;
            m_PS = new uint[ps.m_PS.Length];
            ps.m_PS.CopyTo(m_PS, 0);
        }

        public uint this[int index]
        {
            get => m_PS[index];
            // Bit 31 is cleared on every write, so values read back never have it set, except
            // untouched cells from the default fill or from CopyFrom.
            set => m_PS[index] = value & 0x7FFFFFFFu;
        }

        public uint this[int row, int column]
        {
            // Column is not checked against Columns, so a column past the row end addresses the
            // next row.
            get => this[row * Columns + column];
            set => this[row * Columns + column] = value;
        }

#pragma warning disable IDE1006 // Naming Styles
        public int Columns { get; }
#pragma warning restore IDE1006 // Naming Styles

#pragma warning disable IDE1006 // Naming Styles
        public int Rows { get; }
#pragma warning restore IDE1006 // Naming Styles

#pragma warning disable IDE1006 // Naming Styles
        public int Length => Rows * Columns;
#pragma warning restore IDE1006 // Naming Styles

        /// <summary>
        /// Returns the live backing array; writes to it bypass the bit-31 masking of the indexer.
        /// </summary>
        public uint[] Attributes => m_PS;

        /// <summary>
        /// The cell wraps the value read at call time, so later changes to this space do not affect
        /// it.
        /// </summary>
        public ReadOnlyCell Cell(int offset) => new ReadOnlyCell(this[offset]);
        public ReadOnlyCell Cell(int row, int column) => new ReadOnlyCell(this[row, column]);
        /// <summary>
        /// True only when every bit of attribute is set in the cell.
        /// </summary>
        public static bool HasAttribute(HostAttribute cell, HostAttributes attribute) => ((int)cell.ToUInt32() & (int)attribute) == (int)attribute;
        public bool HasAttribute(int offset, HostAttributes attribute) => HasAttribute(new HostAttribute(this[offset]), attribute);
        public bool HasAttribute(int column, int row, HostAttributes attribute) => HasAttribute(new HostAttribute(this[row, column]), attribute);

        /// <summary>
        /// Returns the first attribute cell at or after offset, or Length if there is none.
        /// </summary>
        public int NextAttribute(int offset)
        {
            for (; offset < Length; ++offset)
            {
                if (HasAttribute(offset, HostAttributes.Attribute))
                    return offset;
            }
            return offset;
        }

        /// <summary>
        /// Walks back from the start cell to find the attribute that governs it; if none is found,
        /// 0x500000 is used. Attribute cells match IDC_PROTATTR or IDC_ENTRYATTR, depending on
        /// their Protected bit. Cells in a protected field match their own character, and cells in
        /// an unprotected field match only IDC_ENTRYCHAR. Returns the match's starting column, or
        /// -1.
        /// </summary>
        public int SearchRow(string strMatch, int iRow, int iStartCol, int iEndCol)
        {
            uint windowAttr = 0x500000U;

            int attrOffset;
            for (attrOffset = (int)CalculateOffset(iStartCol, iRow); attrOffset >= 0 && !HasAttribute(attrOffset, HostAttributes.Attribute); --attrOffset)
                ;
            if (attrOffset >= 0)
                windowAttr = m_PS[attrOffset];
            int length = strMatch.Length;
            int[] jumpTable = CreateSearchJumpTable(strMatch, length);
            uint startOffset = CalculateOffset(iStartCol, iRow);
            uint endOffset = CalculateOffset(iEndCol, iRow);
            int matchIndex = 0;
            uint offset = startOffset;
            while (offset <= endOffset)
            {
                // On a mismatch, matchIndex falls back through the table; at -1 the pattern
                // restarts at the next cell.
                while (matchIndex > -1)
                {
                    uint scrAttr = m_PS[offset];
                    bool flag;
                    if (HasAttribute(new HostAttribute(scrAttr), HostAttributes.Attribute))
                    {
                        windowAttr = scrAttr;
                        flag = strMatch[matchIndex] == (HasAttribute(new HostAttribute(scrAttr), HostAttributes.Protected) ? ScreenIDCharacters.IDC_PROTATTR : ScreenIDCharacters.IDC_ENTRYATTR);
                    }
                    else
                        flag = HasAttribute(new HostAttribute(windowAttr), HostAttributes.Protected) ? strMatch[matchIndex] == HostHelper.PS_CHAR(scrAttr) : strMatch[matchIndex] == ScreenIDCharacters.IDC_ENTRYCHAR;
                    if (flag)
                        break;
                    matchIndex = jumpTable[matchIndex];
                }
                ++matchIndex;
                ++offset;
                if (matchIndex >= length)
                    return CalculatePoint(offset - (uint)matchIndex).Column;
            }
            return -1;
        }

        /// <summary>
        /// Replaces only the low 16 bits of each cell and keeps its attributes. Text continues onto
        /// following rows and is cut off at the end of the space.
        /// </summary>
        public void SetText(int column, int row, string text)
        {
            int start = row * Columns + column;
            int end = Rows * Columns;
            int textIndex = 0;
            int offset = start;
            while (textIndex < text.Length && offset < end)
            {
                uint attributes = this[offset] & 4294901760U;
                this[offset++] = attributes | (uint)text[textIndex++];
            }
        }

        /// <summary>
        /// Reads length characters from the start offset, continuing across row ends; it does not
        /// stop at the end of the space.
        /// </summary>
        public string GetText(int column, int row, int length)
        {
            char[] chArray = new char[length];
            int charIndex = 0;
            int start = (int)CalculateOffset(column, row);
            for (int index = start; index < start + length; ++index)
            {
                chArray[charIndex] = Char(index);
                ++charIndex;
            }
            return new string(chArray);
        }

        public void SetCell(int offset, HostAttribute cell) => this[offset] = cell.ToUInt32();

        public void AddAttributes(int offset, HostAttributes attribute) => this[offset] |= (uint)attribute;

        public void AddAttributes(int column, int row, HostAttributes attribute) => this[row, column] |= (uint)attribute;

        /// <summary>
        /// The high 16 bits are kept and the character replaces the low 16.
        /// </summary>
        public void SetChar(int offset, char _char) => this[offset] = (this[offset] & 4294901760U) | (uint)_char;

        public void SetChar(int column, int row, char _char) => this[row, column] = (uint)((int)(this[row, column] & 4294901760U) | (int)_char);

        /// <summary>
        /// The mask -458753 clears bits 16 to 18, and the color is then ORed in at bit 16, so only
        /// colors up to 7 stay within those bits.
        /// </summary>
        public void SetColor(int offset, HostColors color) => this[offset] = (uint)((int)this[offset] & -458753 | ((int)(ushort)color << 16));

        public void SetColor(int column, int row, HostColors color) => this[row, column] = (uint)((int)this[row, column] & -458753 | ((int)(ushort)color << 16));

        public void RemoveAttributes(int offset, HostAttributes attribute) => this[offset] &= ~(uint)attribute;

        public void RemoveAttributes(int column, int row, HostAttributes attribute) => this[row, column] &= ~(uint)attribute;

        public char Char(int offset) => HostHelper.PS_DBCHAR(this[offset]);

        public char Char(int column, int row) => HostHelper.PS_DBCHAR(this[row, column]);

        public HostColors Color(int column, int row) => (HostColors)HostHelper.PS_COLOR(this[row, column]);

        /// <summary>
        /// Writes column rulers, a box frame and one line per row. Attribute cells are drawn as ◘
        /// (protected) or ◙, no-data cells as ░, and null-byte cells as ◦. The rulers are fixed
        /// strings cut to Columns, so Columns must not exceed their length.
        /// </summary>
        public void Print(TextWriter textWriter)
        {
            textWriter.WriteLine("   {0}", "          1         2         3         4         5         6         7         8         9         0         1         2         3 ".Substring(0, Columns));
            textWriter.WriteLine("   {0}", "012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901".Substring(0, Columns));
            textWriter.WriteLine("  ┌{0}┐", new string('─', Columns));
            for (int row = 0; row < Rows; ++row)
            {
                var builder = new System.Text.StringBuilder();
                for (int column = 0; column < Columns; ++column)
                {
                    int offset = (int)CalculateOffset(column, row);
                    if (HasAttribute(offset, HostAttributes.Attribute))
                    {
                        if (HasAttribute(offset, HostAttributes.Protected))
                            builder.Append('◘');
                        else
                            builder.Append('◙');
                    }
                    else if (HasAttribute(offset, HostAttributes.NoData))
                        builder.Append('░');
                    else if (HasAttribute(offset, HostAttributes.NullByte))
                        builder.Append('◦');
                    else
                    {
                        char ch = HostHelper.PS_CHAR(m_PS[offset]);
                        // The values FFFE and FFFF are drawn as « and » instead of the character.
                        if (ch != '\uFFFE')
                        {
                            if (ch != '\uFFFF')
                            {
                                // A null is shown as a space, a space with reverse image as ░, and
                                // any other character without the display bit as ●.
                                if (ch == '\0')
                                    ch = ' ';
                                if ((int)ch == 32)
                                {
                                    if (HasAttribute(offset, HostAttributes.Reverse))
                                        ch = '░';
                                }
                                else if (!HasAttribute(offset, HostAttributes.Display))
                                    ch = '●';
                                builder.Append(ch);
                            }
                            else
                                builder.Append('»');
                        }
                        else
                            builder.Append('«');
                    }
                }
                textWriter.WriteLine("{0,2}│{1}│", row, builder.ToString());
            }
            textWriter.WriteLine("  └{0}┘", new string('─', Columns));
            textWriter.Flush();
        }

        /// <summary>
        /// Copies without masking or propagation; ps must not be longer than the space.
        /// </summary>
        public void CopyFrom(uint[] ps) => ps.CopyTo(m_PS, 0);

        /// <summary>
        /// Returns a copy, unlike Attributes.
        /// </summary>
        public uint[] ToArray() => m_PS.ToArray();

        /// <summary>
        /// Cells with bit 0x100000 become the current base, and every other cell takes the base's
        /// bits under 0x0FE70000 while keeping the rest, including its character. Cells before the
        /// first base use 0x720000. Example: base 0x00530000 turns 0x00620041 into 0x00430041.
        /// </summary>
        public void PropagateAttributeBits()
        {
            uint baseAttr = 0x720000;
            const uint attrMask = 0x0FE70000;

            for (int i = 0; i < m_PS.Length; ++i)
            {
                uint c = m_PS[i];
                if ((c & 0x100000u) != 0)
                {
                    baseAttr = c;
                    continue;
                }
                c &= ~attrMask;
                c |= baseAttr & attrMask;
                m_PS[i] = c;
            }
        }

        private readonly uint[] m_PS;

        /// <summary>
        /// Read-only view of one cell value; a new instance defaults to 0x720000. Character is the
        /// raw low 16 bits, unlike Char, which goes through PS_DBCHAR.
        /// </summary>
        public class ReadOnlyCell
        {
            private HostAttribute HostAttribute { get; }

            public ReadOnlyCell(uint dwCell = 0x720000) => HostAttribute = new HostAttribute(dwCell);
            public HostAttribute ToHostAttribute() => new HostAttribute(ToUInt32());
            public char Character => (char)(ToUInt32() & (uint)ushort.MaxValue);
            public HostColors Color => HostAttribute.Color;
            public bool IsAttribute => HostAttribute.IsAttribute;
            public bool IsBlinking => HostAttribute.IsBlinking;
            public bool IsColumnSeparators => HostAttribute.IsColumnSeparators;
            public bool IsDbcsGraphic => HostAttribute.IsDbcsGraphic;
            public bool IsDisplay => HostAttribute.IsDisplay;
            public bool IsHighIntensity => HostAttribute.IsHighIntensity;
            public bool IsNoData => HostAttribute.IsNoData;
            public bool IsNullByte => HostAttribute.IsNullByte;
            public bool IsProtected => HostAttribute.IsProtected;
            public bool IsReverseImage => HostAttribute.IsReverseImage;
            public bool IsUnderlined => HostAttribute.IsUnderlined;
            public bool IsUnicodeData => HostAttribute.IsUnicodeData;
            public uint ToUInt32() => HostAttribute.ToUInt32();
            public bool IsFullWidth(int ccsid) => DBCS.IsFullWidthCharacter(ccsid, Character);
        }

        /// <summary>
        /// Mutable pair returned by CalculatePoint.
        /// </summary>
        public struct Position
        {
            public int Column;
            public int Row;
        }
    }
}
