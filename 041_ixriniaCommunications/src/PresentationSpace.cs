/*
 * Holds a host screen as a row-major array of 32-bit cells, one per position, with offset = row *
 * Columns + column. Each cell keeps its character in the low 16 bits and its attribute and color
 * bits above them; the setters change only their own bits by masking. Attribute-flagged cells
 * start fields, and PropagateAttributeBits copies selected bits from each such cell onto the cells
 * that follow it. SearchRow matches a screen-ID pattern against one row using a jump table from
 * CreateSearchJumpTable, and Print draws the grid as text.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class PresentationSpace
    {

        /// <summary>
        /// Minimum number of columns of the presentation space.
        /// </summary>
        public const int MINCOLS = 80;

        /// <summary>
        /// Minimum number of rows of the presentation space.
        /// </summary>
        public const int MINROWS = 24;

        /// <summary>
        /// Maximum number of columns of the presentation space.
        /// </summary>
        public const int MAXCOLS = 132;

        /// <summary>
        /// Maximum number of rows of the presentation space.
        /// </summary>
        public const int MAXROWS = 27;

        /// <summary>
        /// Default attribute for presentation space. Value = (BYTEATTR)'  '.
        /// </summary>
        public const uint DefaultAttribute = 2153906208;

        /// <summary>
        /// Inverse of CalculateOffset. Example with 80 columns: pos 165 gives column 5, row 2. With
        /// no columns it returns (0,0) instead of dividing by zero.
        /// </summary>
        public Position CalculatePoint(uint pos)
        {
            if (Columns > 0)
            {
                return new Position
                {
                    Column = (int)pos % Columns,
                    Row = (int)pos / Columns
                };
            }

            return new Position
            {
                Column = 0,
                Row = 0
            };
        }

        /// <summary>
        /// No bounds check: a column past the row end spills into the next row. Example with 80
        /// columns: column 5, row 2 gives 165.
        /// </summary>
        public uint CalculateOffset(int column, int row)
        {
            return (uint)(row * Columns + column);
        }

        /// <summary>
        /// Builds the failure table of a Knuth–Morris–Pratt search over the pattern's characters.
        /// Entry k says which pattern index to try after a mismatch at k, and -1 means restart past
        /// the current cell. Equal characters share their predecessor's entry, so a known mismatch
        /// is not retried. Example: "AAB" gives -1, -1, 1.
        /// </summary>
        int[] CreateSearchJumpTable(string match, int iSize)
        {
            // Sized MAXCOLS + 2, so patterns of up to that many characters fit.
            var jumptable = new int[PresentationSpace.MAXCOLS + 2];

            // Create the search jump table.
            int indexj = -1, indexk = 0;

            jumptable[0] = -1;
            // Entries are filled up to the last pattern index; an empty pattern leaves only the
            // leading -1.
            iSize = Math.Min(match.Length - 1, iSize);

            while (indexk < iSize)
            {
                while
                (
                    indexj > -1 && match[indexk] != match[indexj]
                )
                {
                    indexj = jumptable[indexj];
                }

                indexk++;
                indexj++;

                if (match[indexk] == match[indexj])
                {
                    jumptable[indexk] = jumptable[indexj];
                }
                else
                {
                    jumptable[indexk] = indexj;
                }
            }

            return jumptable;
        }

        /// <summary>
        /// Backing cell array; Attributes exposes it directly, so callers share it.
        /// </summary>
        uint[] m_PS;

        public PresentationSpace(int columns, int rows)
        {
            Columns = columns;
            Rows = rows;

            // Filled directly rather than through the indexer, so DefaultAttribute is stored
            // without the top-bit mask.
            m_PS = Enumerable.Repeat(DefaultAttribute, Columns * Rows).ToArray();
        }

        /// <summary>
        /// Copies the caller's array, so later changes to it do not affect this instance, then
        /// propagates attribute bits.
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
        /// Copies the cells as they are, without running PropagateAttributeBits again.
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
            // Every write through the indexer clears bit 31; writes that go straight to m_PS (the
            // array constructors, CopyFrom, PropagateAttributeBits and the Attributes array) keep
            // it.
            set => m_PS[index] = value & 0x7fffffff;
        }

        public uint this[int row, int column]
        {
            // Takes the row first, unlike the column-first overloads of the helpers below.
            get => this[row * Columns + column];
            set => this[row * Columns + column] = value;
        }

        #region Public Properties

        public int Columns { get; private set; }

        public int Rows { get; private set; }

        public int Length => Rows * Columns;

        public uint[] Attributes => m_PS;

        #endregion

        #region Implementation

        public ReadOnlyCell Cell(int offset)
        {
            var cellAttribute = this[offset];

            return new ReadOnlyCell(cellAttribute);
        }

        public ReadOnlyCell Cell(int row, int column)
        {
            return Cell(row * Columns + column);
        }

        /// <summary>
        /// True only when every bit of the mask is set, so a combined mask needs all of its flags.
        /// </summary>
        public static bool HasAttribute(HostAttribute cell, HostAttributes attribute)
        {
            return (cell.ToUInt32() & (uint)attribute) == (uint)attribute;
        }

        public bool HasAttribute(int offset, HostAttributes attribute)
        {
            return HasAttribute(new HostAttribute(this[offset]), attribute);
        }

        public bool HasAttribute(int column, int row, HostAttributes attribute)
        {
            return HasAttribute(new HostAttribute(this[row, column]), attribute);
        }

        /// <summary>
        /// Returns the first attribute cell at or after offset, or Length when there is none.
        /// </summary>
        public int NextAttribute(int offset)
        {
            while (offset < Length)
            {
                if (this.HasAttribute(offset, HostAttributes.Attribute))
                {
                    break;
                }

                offset++;
            }

            return offset;
        }

        /// <summary>
        /// Returns the column where the pattern first matches within iStartCol..iEndCol of the row,
        /// both inclusive, or -1. Matching works per cell: an attribute cell matches IDC_PROTATTR
        /// if protected and IDC_ENTRYATTR otherwise. A non-attribute cell inside an unprotected
        /// field matches IDC_ENTRYCHAR, and inside a protected field the cell's character must be
        /// equal.
        /// </summary>
        public int SearchRow(string strMatch, int iRow, int iStartCol, int iEndCol)
        {
            const uint sda_match_att = 0x00500000;

            // Attribute governing the start cell; the fallback value is used when no attribute
            // cell precedes it.
            var attr_position = sda_match_att;

            // Scans backward from the start cell, itself included, to the nearest attribute cell,
            // so the first cells are judged by their own field's protection.
            for (var i = (int)CalculateOffset(iStartCol, iRow); i >= 0; i--)
            {
                if (this.HasAttribute(i, HostAttributes.Attribute))
                {
                    attr_position = m_PS[i];
                    break;
                }
            }

            var matchLen = strMatch.Length;
            var ally = CreateSearchJumpTable(strMatch, matchLen);

            var startOffset = CalculateOffset(iStartCol, iRow);
            var endOffset = CalculateOffset(iEndCol, iRow);

            int matchIndex = 0;

            for (var index = startOffset; index <= endOffset; index++)
            {
                var psChar = m_PS[index];

                while (matchIndex > -1)
                {
                    bool bcomparisonDone;

                    if (HasAttribute(new HostAttribute(psChar), HostAttributes.Attribute))
                    {
                        // Later cells in the row are judged by the newest attribute cell.
                        attr_position = psChar;
                        if (HasAttribute(new HostAttribute(psChar), HostAttributes.Protected))
                        {
                            bcomparisonDone = strMatch[matchIndex] == ScreenIDCharacters.IDC_PROTATTR;
                        }
                        else
                        {
                            bcomparisonDone = strMatch[matchIndex] == ScreenIDCharacters.IDC_ENTRYATTR;
                        }
                    }
                    else
                    {
                        if (!HasAttribute(new HostAttribute(attr_position), HostAttributes.Protected))
                        {
                            bcomparisonDone = strMatch[matchIndex] == ScreenIDCharacters.IDC_ENTRYCHAR;
                        }
                        else
                        {
                            bcomparisonDone = strMatch[matchIndex] == HostHelper.PS_CHAR(psChar);
                        }
                    }

                    if (bcomparisonDone)
                    {
                        break;
                    }

                    // On a mismatch, fall back through the jump table; reaching -1 ends the loop,
                    // and the increment below restarts the pattern at 0 with the next cell.
                    matchIndex = ally[matchIndex];
                }

                matchIndex++;
                if (matchIndex >= matchLen)
                {
                    // Converts the end of the match back to its start. Example: a 3-character
                    // pattern first completing at column 12 returns column 10.
                    return CalculatePoint(index + 1 - (uint)matchIndex).Column;
                }
            }

            return -1;
        }

        /// <summary>
        /// Keeps each cell's upper 16 bits and replaces only the character; text continues onto the
        /// following rows and is cut at the end of the space. Example with 80 columns: "ABCD" at
        /// column 78 puts C and D in columns 0 and 1 of the next row.
        /// </summary>
        public void SetText(int column, int row, string text)
        {
            var offset = row * Columns + column;
            var maxlength = Rows * Columns;
            for (int i = 0; i < text.Length && offset < maxlength; i++, offset++)
            {
                var cell = this[offset];
                cell &= 0xFFFF0000;
                cell |= text[i];
                this[offset] = cell;
            }
        }

        public void SetCell(int offset, HostAttribute cell)
        {
            this[offset] = cell.ToUInt32();
        }

        public void AddAttributes(int offset, HostAttributes attribute)
        {
            this[offset] |= (uint)attribute;
        }

        public void AddAttributes(int column, int row, HostAttributes attribute)
        {
            this[row, column] |= (uint)attribute;
        }

        public void SetChar(int offset, char _char)
        {
            this[offset] = (this[offset] & 0xFFFF0000) | _char;
        }

        public void SetChar(int column, int row, char _char)
        {
            this[row, column] = (this[row, column] & 0xFFFF0000) | _char;
        }
        /// <summary>
        /// Clears bits 16 to 18 and writes the color there, so only color values 0 to 7 stay inside
        /// that field.
        /// </summary>
        public void SetColor(int offset, HostColors color)
        {
            this[offset] = (this[offset] & 0xFFF8FFFF) | ((uint)color << 16);
        }

        public void SetColor(int column, int row, HostColors color)
        {
            this[row, column] = (this[row, column] & 0xFFF8FFFF) | ((uint)color << 16);
        }

        public void RemoveAttributes(int offset, HostAttributes attribute)
        {
            this[offset] &= ~(uint)attribute;
        }

        public void RemoveAttributes(int column, int row, HostAttributes attribute)
        {
            this[row, column] &= ~(uint)attribute;
        }

        public char Char(int offset)
        {
            return HostHelper.PS_DBCHAR(this[offset]);
        }
        public char Char(int column, int row)
        {
            return HostHelper.PS_DBCHAR(this[row, column]);
        }

        public HostColors Color(int column, int row)
        {
            return (HostColors)HostHelper.PS_COLOR(this[row, column]);
        }

        /// <summary>
        /// Both header strings are cut to Columns, so a space wider than the headers throws. Each
        /// cell becomes one character; the tests run in order, and the first that matches decides
        /// the glyph.
        /// </summary>
        public void Print(TextWriter textWriter)
        {
            const string COLUMN_HEADER = "          1         2         3         4         5         6         7         8         9         0         1         2         3 ";
            const string COLUMN_HEADER_TENS = "012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901";

            textWriter.WriteLine("   " + COLUMN_HEADER.Substring(0, Columns));
            textWriter.WriteLine("   " + COLUMN_HEADER_TENS.Substring(0, Columns));

            textWriter.WriteLine("  " + '┌' + new String('─', Columns) + '┐');

            for (var row = 0; row < Rows; row++)
            {
                var sb = new StringBuilder();
                for (var column = 0; column < Columns; column++)
                {
                    int offset = (int)CalculateOffset(column, row);
                    // Same mask that PropagateAttributeBits treats as the attribute-cell flag, so
                    // attribute cells are drawn as one of two markers.
                    if ((this[offset] & 1048576U) == 1048576U)
                    {
                        if ((this[offset] & 4194304U) == 4194304U)
                        {
                            sb.Append('◘');
                        }
                        else
                        {
                            sb.Append('◙');
                        }
                    }
                    else if ((this[offset] & 2147483648U)== 2147483648U)
                    {
                        sb.Append('░');
                    }
                    else if ((this[offset] & 1073741824) == 1073741824)
                    {
                        sb.Append('◦');
                    }
                    else
                    {
                        char ch = HostHelper.PS_CHAR(this[offset]);
                        switch (ch)
                        {
                            // Character codes U+FFFE and U+FFFF are shown as « and », and NUL
                            // prints as a space.
                            case '\uFFFE':
                                sb.Append('«');
                                continue;
                            case '\uFFFF':
                                sb.Append('»');
                                continue;
                            default:
                                if (ch == 0)
                                {
                                    ch = ' ';
                                }
                                if (ch == ' ')
                                {
                                    if ((this[offset] & 33554432) == 33554432)
                                    {
                                        ch = '░';
                                    }
                                }
                                else if ((this[offset] & 2097152) != 2097152)
                                {
                                    ch = '●';
                                }
                                sb.Append(ch);
                                continue;
                        }
                    }
                }

                // Row number right-aligned in two places, framed by vertical bars.
                textWriter.WriteLine("{0,2}{1}{2}{1}", row, '│', sb.ToString());
            }

            textWriter.WriteLine("  " + '└' + new String('─', Columns) + '┘');
            textWriter.Flush();
        }

        /// <summary>
        /// Copies into the existing array without resizing, masking or propagating; a longer source
        /// throws, and a shorter one leaves the remaining cells as they were.
        /// </summary>
        public void CopyFrom(uint[] ps)
        {
            ps.CopyTo(m_PS, 0);
        }

        /// <summary>
        /// Propagate the protection and color bits of each attribute cell to the following cells of the PS
        /// that don't have the attribute bit set.
        /// </summary>
        public void PropagateAttributeBits()
        {
            // Mask of the bits copied from an attribute cell to the cells after it; all other bits
            // of those cells, including the character, are kept.
            const uint SDA_Propagate = 0x0FE70000;

            // Attributes are set, or initialized to a default value depending onthe attribute bit, in the recent location.
            var recentLocation = 0x00720000; // default values.

            // Example: cells [attribute A, x, y, attribute B, z] leave A and B unchanged, give x
            // and y A's masked bits and give z B's; cells before A take the default value's bits.
            // Writes go straight to m_PS, bypassing the indexer.
            for (uint i = 0; i < m_PS.Length; i++)
            {
                var cellAttributes = m_PS[i];

                if ((cellAttributes & 0x00100000) != 0)
                {
                    recentLocation = (int)cellAttributes;
                }
                else
                {
                    cellAttributes &= (~SDA_Propagate);
                    cellAttributes |= ((uint)recentLocation & SDA_Propagate);
                    m_PS[i] = cellAttributes;
                }
            }
        }
        #endregion

        /// <summary>
        /// Snapshot of one cell value that reads its flags through HostAttribute and has no
        /// setters.
        /// </summary>
        public class ReadOnlyCell
        {
            private HostAttribute HostAttribute { get; }

            public ReadOnlyCell(uint dwCell = 7471104)
            {
                HostAttribute = new HostAttribute(dwCell);
            }

            public HostAttribute ToHostAttribute()
            {
                return new HostAttribute(ToUInt32());
            }

            /// <summary>
            /// Low 16 bits of the cell.
            /// </summary>
            public char Character => (char)(ToUInt32() & 0xFFFF);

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

        public struct Position
        {
            public int Column;
            public int Row;
        }
    }
}
