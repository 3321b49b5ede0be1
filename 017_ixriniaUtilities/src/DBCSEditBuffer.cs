/*
 * Holds a copy of a run of presentation-space cells and edits it while keeping shift-out (SO) and
 * shift-in (SI) markers consistent with the field's DbcsType. Each UInt32 cell keeps a character
 * in its low 16 bits and flag bits above. load builds the buffer from a PS array, adding or
 * dropping markers and padding with nulls. insert, overwrite and remove edit it in place:
 * getDbcsMode replays the markers to find the shift state at an index, and getFreeSpace checks for
 * room. normalize removes cells that break the field's rules, and save copies the cells back. A
 * full-width character takes two cells, the second holding ' '. m_Buffer stays null until load
 * runs, so any call that indexes the cells needs load first.
 */
namespace ixrinia.Utilities
{
    using System;

    /// <summary>
    /// Defines a DBCS edit buffer class to handle DBCS and SBCS string
    /// manipulation.
    /// </summary>
    public class DBCSEditBuffer : IDisposable
    {
        #region Private Members
        /// <summary>
        /// Code page passed to DBCS.IsDBCSCharacter and DBCS.IsFullWidthCharacter for every
        /// classification of a cell.
        /// </summary>
        private Int16 m_sHostPage;
        /// <summary>
        /// Selects the shift rules. DbcsGraphic starts in DBCS mode and stores no markers.
        /// DbcsOnly, and DbcsEither when cell 0 is SO, pin SO at cell 0 and SI at the last cell.
        /// DbcsNone rejects DBCS characters.
        /// </summary>
        private DbcsType m_DbcsType;
        /// <summary>
        /// Cell count. load sets it equal to the array length, and clear resets it to zero.
        /// </summary>
        private Int32 m_iLength;
        /// <summary>
        /// One entry per cell. setChar replaces only the low 16 bits, so flag bits survive
        /// character changes; whole-cell copies move the flags too.
        /// </summary>
        private UInt32[] m_Buffer;
        #endregion

        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of DBCSEditBuffer.
        /// </summary>
        /// <param name="sHostPage">Host code page.</param>
        /// <param name="fieldType">DBCS field type.</param>
        public DBCSEditBuffer(Int16 sHostPage, DbcsType fieldType)
        {
            m_sHostPage = sHostPage;
            m_DbcsType = fieldType;
            m_iLength = 0;

            // Null until load, so getChar, get, setChar and the editing methods fail if they are
            // called on a buffer built by the two-argument constructor alone.
            m_Buffer = null;
        }

        /// <summary>
        /// Initializes a new instance of the DBCSEditBuffer.
        /// </summary>
        /// <param name="sHostPage">Host code page.</param>
        /// <param name="fieldType">DBCS field type.</param>
        /// <param name="PS">Host presentation string to initialize from.</param>
        /// <param name="iOffset">Offset into the PS.</param>
        /// <param name="iLength">Length to initialize.</param>
        public DBCSEditBuffer(Int16 sHostPage, DbcsType fieldType, UInt32[] PS, Int32 iOffset, Int32 iLength)
        :
            this(sHostPage, fieldType)
        {
            // Reads PS[iOffset] through PS[iOffset + iLength - 1], so PS must hold at least that
            // many elements.
            load(PS, iOffset, iLength);
        }
        #endregion

        #region Public Destructor
        /// <summary>
        /// Defines a destructor for a DBCS edit buffer.
        /// </summary>
        ~DBCSEditBuffer()
        {
            // Dispose only drops the array reference. Unlike clear, it leaves m_iLength unchanged,
            // so getSize still reports the old length.
            Dispose();
        }

        /// <summary>
        /// Cleans up the resources.
        /// </summary>
        public void Dispose()
        {
            m_Buffer = null;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns a presentation buffer.
        /// </summary>
        /// <returns>UInt32 array of presentation buffer.</returns>
        public UInt32[] getBytes()
        {
            // Returns the live array and not a copy, so writes by the caller change this buffer.
            return m_Buffer;
        }

        /// <summary>
        /// Get the length of the edit buffer.
        /// </summary>
        /// <returns></returns>
        public Int32 getSize()
        {
            // Counts every cell, including markers and trailing nulls. getDataLength excludes the
            // trailing nulls.
            return m_iLength;
        }

        /// <summary>
        /// Gets a Unicode character at a specified position.
        /// </summary>
        /// <param name="iIndex">Position to obtain the Unicode character from.</param>
        /// <returns>Unicode character.</returns>
        public Char this[Int32 iIndex]
        {
            get
            {
                return getChar(iIndex);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the buffer is DBCS only.
        /// </summary>
        /// <returns>The value indicating if the edit buffer is Dbcs only.</returns>
        public Boolean isDbcsOnly()
        {
            // Groups DbcsGraphic with DbcsOnly. Several checks elsewhere test DbcsOnly by itself;
            // for example, load pins SO and SI only for DbcsOnly and DbcsEither.
            return (m_DbcsType == DbcsType.DbcsOnly || m_DbcsType == DbcsType.DbcsGraphic);
        }

        /// <summary>
        /// Gets a Unicode character at a specified position.
        /// </summary>
        /// <param name="iIndex">Position to obtain the Unicode character from.</param>
        /// <returns>Unicode character.</returns>
        public Char getChar(Int32 iIndex)
        {
            // The character is taken from the raw cell by HostHelper.PS_DBCHAR, not by masking
            // here.
            return HostHelper.PS_DBCHAR(m_Buffer[iIndex]);
        }

        /// <summary>
        /// Gets the host code.
        /// </summary>
        /// <param name="iIndex">Position to get.</param>
        /// <returns>Host code at position.</returns>
        public UInt32 get(Int32 iIndex)
        {
            return m_Buffer[iIndex];
        }

        /// <summary>
        /// Sets the Unicode character at a specified position.
        /// </summary>
        /// <param name="iIndex">Position to set code at.</param>
        /// <param name="cChar">Unicode character to set at position.</param>
        public void setChar(Int32 iIndex, Char cChar)
        {
            // Keeps the upper 16 bits and puts the character in the low 16. Then PS_NODATA is
            // cleared, and PS_NULLBYTE is set exactly when the character is '\0'. A cell written
            // with NullChar is therefore flagged as a null byte.
            m_Buffer[iIndex] = (m_Buffer[iIndex] & ~0xFFFFU) | cChar;
            m_Buffer[iIndex] &= ~HostHelper.PS_NODATA;
            if (cChar == 0)
            {
                m_Buffer[iIndex] |= HostHelper.PS_NULLBYTE;
            }
            else
            {
                m_Buffer[iIndex] &= ~HostHelper.PS_NULLBYTE;
            }
            m_Buffer[iIndex] &= ~HostHelper.PS_NODATA;
        }

        /// <summary>
        /// Clears out the edit buffer.
        /// </summary>
        public void clear()
        {
            // load calls this first, so a reload never reuses the old array.
            m_iLength = 0;
            m_Buffer = null;
        }

        /// <summary>
        /// Get the number of bytes occupied in the buffer.
        /// </summary>
        /// <returns>Number of bytes occupied in the buffer.</returns>
        public Int32 getDataLength()
        {
            Int32 i;

            // Scans back from the end past '\0' cells. Example: cells 'A','B','\0','\0' give 2. A
            // DbcsOnly field loaded by load ends in SI, so it reports its full length.
            i = m_iLength;
            while (i > 0)
            {
                if (getChar(i - 1) != '\0')
                    break;
                i--;
            }

            return i;
        }

        /// <summary>
        /// Attempts to fit enough data in to fill the end of a buffer.
        /// </summary>
        /// <remarks>
        /// If this is a branding field, we don't need to 
        /// allow for an SBCS or DBCS extra byte at the end.
        /// </remarks>
        /// <param name="iAfter">Number of bytes to end of field.</param>
        /// <returns>Number of bytes available in buffer.</returns>
        public Int32 getFreeSpace(Int32 iAfter)
        {
            // Returns the cells left after the larger of the last used cell and iAfter. The high
            // bit (bHighSet) is read from cell 0 only. Blanks and nulls never move iUsed, so
            // trailing blanks count as free space.
            Boolean bHighSet = (0x20000000U == (m_Buffer[0] & 0x20000000U));
            Boolean bDbcsMode = (m_DbcsType == DbcsType.DbcsGraphic);
            Boolean bSBCSSeen = false;
            Int32 iUsed = 0;
            Int32 iPSPos = 0;

            // iUNPos walks the buffer; iPSPos counts the positions the content would occupy,
            // including extra marker cells. The two can drift apart, as the DBCS branches show.
            for (Int32 iUNPos = 0; iUNPos < m_iLength; iUNPos++)
            {
                Char ch = getChar(iUNPos);
                iPSPos++;
                if (ch != ' ' && ch != DBCS.NullChar)
                {
                    // A DBCS space in a DBCS-only field skips its second cell but leaves iUsed
                    // alone, so full-width blanks also count as free.
                    if (ch == DBCS.Space && isDbcsOnly())
                    {
                        iUNPos++;
                        iPSPos++;
                    }
                    else
                        if (ch == DBCS.ShiftOutCharacter)
                        {
                            // Only an SO at cell 0 of a DbcsOnly field adds a cell. It also sets
                            // bSBCSSeen, so the closing SI will add one as well.
                            bDbcsMode = true;
                            if (iUNPos == 0 && m_DbcsType == DbcsType.DbcsOnly && iUNPos == 0 && isDbcsOnly())
                            {
                                bSBCSSeen = true;
                                iUsed++;
                            }
                        }
                        else
                            if (ch == DBCS.ShiftInCharacter)
                            {
                                // An SI leaves DBCS mode except in DbcsGraphic. It adds a cell
                                // only when an SO or a DBCS character has set bSBCSSeen.
                                if (m_DbcsType != DbcsType.DbcsGraphic)
                                {
                                    bDbcsMode = false;
                                    if (bSBCSSeen)
                                    {
                                        bSBCSSeen = false;
                                        iUsed++;
                                    }
                                }
                            }
                            else
                            {
                                // Any other character makes every position up to and including
                                // this one count as used.
                                iUsed = iPSPos;
                                if (bHighSet)
                                {
                                    // If the host field isn't empty.
                                    if (DBCS.IsFullWidthCharacter(m_sHostPage, ch))
                                    {
                                        // Advance over this DBCS.
                                        iUNPos++;
                                        iUsed++;
                                        iPSPos++;
                                    }
                                }
                                else
                                {
                                    // Without the high bit, a DBCS character reserves one extra
                                    // position. Example: a full-width character at cells 0–1 of a
                                    // DbcsNone field gives iUsed 2, and the loop resumes at cell
                                    // 2.
                                    if (DBCS.IsDBCSCharacter(m_sHostPage, ch))
                                    {
                                        iUsed++;
                                        iPSPos++;
                                        if (DBCS.IsFullWidthCharacter(m_sHostPage, ch))
                                            iUNPos++;

                                        if (m_DbcsType != DbcsType.DbcsGraphic)
                                            bSBCSSeen = true;
                                    }
                                }
                            }
                }
            }

            // In JBCS fields, will leave out second shift
            // if not seen. Need to add it in if the last
            // decoded character is DBCS.
            if (m_DbcsType != DbcsType.DbcsGraphic)
            {
                // A field still in DBCS mode at the end needs room for a closing SI that may not
                // be stored yet.
                if (bDbcsMode)
                    iUsed++;
            }

            // Example: m_iLength 10, iUsed 4 and iAfter 6 give 4 free cells.
            return (m_iLength - Math.Max(iUsed, iAfter));
        }

        /// <summary>
        /// Return the current shift state. Update the index into the editbuffer
        /// if necessary to avoid splitting a DBCS character.
        /// </summary>
        /// <param name="iIndex">Index into the edit buffer.</param>
        /// <returns>True if in DBCS mode, else false.</returns>
        public Boolean getDbcsMode(ref Int32 iIndex)
        {
            // Replays the markers from cell 0 up to iIndex, and moves iIndex off the second cell
            // of a pair. insert, overwrite and remove compare the moved index with the original to
            // detect a split.
            Int32 i;
            Boolean bDbcsMode = (m_DbcsType == DbcsType.DbcsGraphic);

            // In a DBCS-only field with SO at cell 0, pairs start at odd cells. On non-Unicode
            // pages an even index above 0 is the second half of a pair and moves back one; for
            // example, 4 becomes 3.
            if (!CodePage.IsUnicodeCodePage(m_sHostPage) && isDbcsOnly() && iIndex > 0 && (iIndex - 1) % 2 != 0)
                iIndex--;

            i = 0;
            while (i < iIndex)
            {
                // Cells with the PS_ATTRIBUTE flag are stepped over without changing the state. Load
                // copies such cells unchanged.
                if (i >= m_Buffer.Length || (m_Buffer[i] & HostHelper.PS_ATTRIBUTE) == 0)
                {
                    Char ch = getChar(i);
                    if (ch == DBCS.ShiftOutCharacter)
                        bDbcsMode = true;
                    else
                        if (ch == DBCS.ShiftInCharacter)
                            bDbcsMode = false;
                        else
                        {
                            // In a DBCS-only field the first character at cell 0 switches on DBCS
                            // mode, even without a stored SO.
                            if (!bDbcsMode && isDbcsOnly() && i == 0)
                                bDbcsMode = true;
                            // Skipping the second cell of a full-width character can carry i past
                            // iIndex.
                            if (DBCS.IsFullWidthCharacter(m_sHostPage, ch))
                                i++;
                        }
                }
                i++;
            }

            // Example: a full-width character at cells 2–3 with iIndex 3 leaves i at 4, so iIndex
            // becomes 4, just past the pair.
            if (i > iIndex)
                iIndex = iIndex + 1;

            return bDbcsMode;
        }

        /// <summary>
        /// Insert a Unicode character into the edit buffer.
        /// </summary>
        /// <param name="iIndex">Index at which to insert character.</param>
        /// <param name="ch">Unicode character to insert.</param>
        /// <returns>Index at which the Unicode character was insterted.</returns>
        public int insert(int iIndex, Char ch)
        {
            // Returns the index where the character was written, or -1 when the index, field type
            // or free space forbids the insert. It fills empty cells before the index, works out
            // how many cells the character and its markers need, shifts the tail right by that
            // width, then writes.
            Int32 j;
            Int32 iWidth;
            Boolean bDbcsMode;
            Boolean bHighSet;

            // Ensure first that the index is valid.
            if (iIndex < 0 || iIndex >= m_iLength)
                return -1;

            // Keeps the caller's index so a move made by getDbcsMode can be detected as a split.
            Int32 iInIndex = iIndex;
            bDbcsMode = getDbcsMode(ref iIndex);
            // The high bit is read at the adjusted index here. remove, normalize and getFreeSpace
            // read it from cell 0.
            bHighSet = (0x20000000U == (m_Buffer[iIndex] & 0x20000000U));

            // Check that we're not splitting a character pair.
            if (bDbcsMode && iIndex != iInIndex && getChar(iInIndex) != DBCS.NullChar)
                return -1;

            // Scan up to the current insertion point for empty fields.
            for (j = 0; j < iIndex; j++)
            {
                Char c = getChar(j);
                // An empty cell before the insertion point is filled through overwrite, so no null
                // gap is left before the new character. In DBCS-only fields an SI past cell 0 is
                // treated as empty too.
                if (c == DBCS.NullChar || (isDbcsOnly() && j != 0 && c == DBCS.ShiftInCharacter))
                {
                    Boolean bTrailerMode = getDbcsMode(ref j);
                    
                    // In DbcsEither, a blank first cell followed by a full-width insert is filled
                    // in DBCS mode, which makes the field DBCS.
                    if (j == 0 && m_DbcsType == DbcsType.DbcsEither && DBCS.IsFullWidthCharacter(m_sHostPage, ch))
                        bTrailerMode = true;

                    if (bTrailerMode)
                    {
                        j = overwrite(j, DBCS.Space);
                        if (j == -1)
                            return -1;
                        // Skips the second cell of the DBCS space just written.
                        j++;
                        bDbcsMode = true;
                    }
                    else
                    {
                        j = overwrite(j, ' ');
                        if (j == -1)
                            return -1;
                        bDbcsMode = false;
                    }
                    iIndex = Math.Max(iIndex, j + 1);
                }
            }

            // Count unused trailer spaces.
            if (DBCS.IsDBCSCharacter(m_sHostPage, ch) || ch == DBCS.ShiftOut)
            {
                // DbcsNone refuses DBCS characters. DbcsEither accepts them only when cell 0 is SO
                // or still empty.
                if (m_DbcsType == DbcsType.DbcsNone)
                    return -1;
                else
                    if (m_DbcsType == DbcsType.DbcsEither && getChar(0) != DBCS.ShiftOut && getChar(0) != DBCS.NullChar)
                        return -1;

                if (bHighSet)
                {
                    // With the high bit no markers are stored, so the width is just 2 for
                    // full-width and 1 otherwise.
                    iWidth = DBCS.IsFullWidthCharacter(m_sHostPage, ch) ? 2 : 1;
                }
                else
                {
                    // Inserting SO at an existing SO does nothing. Any other character retries
                    // just after the SO.
                    if (getChar(iIndex) == DBCS.ShiftOut)
                    {
                        if (ch == DBCS.ShiftOut)
                            return iIndex;
                        else
                        {
                            iIndex++;
                            return insert(iIndex, ch);
                        }
                    }
                    else
                    {
                        // Outside DBCS mode an SO and SI must also fit; for example, a full-width
                        // character then needs 4 cells.
                        iWidth = DBCS.IsFullWidthCharacter(m_sHostPage, ch) ? 2 : 1;
                        if (!bDbcsMode)
                            iWidth += 2;
                    }
                }
            }
            else
            {
                // SBCS characters are refused in DBCS-only and graphic fields, and in a DbcsEither
                // field that starts with SO when the index is past cell 0.
                if (isDbcsOnly() || m_DbcsType == DbcsType.DbcsGraphic)
                    return -1;
                else
                    if (m_DbcsType == DbcsType.DbcsEither && iIndex > 0 && getChar(0) == DBCS.ShiftOut)
                        return -1;

                if (getChar(iIndex) == DBCS.ShiftIn)
                {
                    if (ch == DBCS.ShiftIn)
                        return iIndex;
                    else
                    {
                        iIndex++;
                        return insert(iIndex, ch);
                    }
                }
                else
                {
                    // Inside DBCS mode an SBCS character needs an SI before it and an SO after it:
                    // 3 cells.
                    iWidth = 1;
                    if (bDbcsMode)
                        iWidth += 2;
                }
            }

            // Example: m_iLength 10, last used cell 6 and iIndex 2 give 4 free cells. A 4-cell
            // insert fits; a 5-cell one returns -1.
            int i1 = this.getFreeSpace(iIndex);
            if (iWidth + 0 > i1)
            {
                return -1;
            }
            // A trailing SI stays fixed at the last cell by ending the shift before it. If an SO
            // sits directly before that SI with nothing between them, the SO is nulled and the
            // shift covers the whole buffer again.
            int i2 = m_iLength;
            if (this.getChar(i2 - 1) == DBCS.ShiftInCharacter)
            {
                --i2;
                if (i2 > 0 && this.getChar(i2 - 1) == DBCS.ShiftOutCharacter)
                {
                    this.setChar(i2 - 1, DBCS.NullChar);
                    ++i2;
                }
            }
            j = i2 - 1;
            // Copies whole cells, flags included, from the back so no source cell is overwritten
            // before it is moved. The last iWidth cells of the range drop off; getFreeSpace has
            // confirmed they are unused.
            while (j >= (iIndex + iWidth))
            {
                this.m_Buffer[j] = this.m_Buffer[j - iWidth];
                --j;
            }
            if (DBCS.IsDBCSCharacter(this.m_sHostPage, ch))
            {
                // A new DBCS run opens with SO unless the high bit is set. iIndex is left on the
                // character itself.
                if (!(bDbcsMode || bHighSet))
                {
                    this.setChar(iIndex++, DBCS.ShiftOut);
                }
                this.setChar(iIndex, ch);
                if (DBCS.IsFullWidthCharacter(this.m_sHostPage, ch))
                {
                    // The second cell of a full-width character holds ' ', matching what load
                    // writes.
                    this.setChar(iIndex + 1, ' ');
                }
                if (!bHighSet)
                {
                    // For field types other than Graphic, Only and Either, an SI is written at
                    // iIndex + 2 when a new run was opened or the next cell is null. Only and
                    // Either instead keep their SI at the last cell.
                    if ((((this.m_DbcsType != DbcsType.DbcsGraphic) && (this.m_DbcsType != DbcsType.DbcsOnly)) && (this.m_DbcsType != DbcsType.DbcsEither)) && (!bDbcsMode || (this.getChar(iIndex + 2) == DBCS.NullChar)))
                    {
                        this.setChar(iIndex + 2, DBCS.ShiftInCharacter);
                    }
                    if ((this.m_DbcsType == DbcsType.DbcsOnly) || (this.m_DbcsType == DbcsType.DbcsEither))
                    {
                        this.setChar(this.m_iLength - 1, DBCS.ShiftInCharacter);
                    }
                }
            }
            else
            {
                // An SBCS character inside a DBCS run is written as SI, character, SO, and the
                // returned index points at the character.
                if (bDbcsMode)
                {
                    this.setChar(iIndex++, DBCS.ShiftInCharacter);
                }
                this.setChar(iIndex, ch);
                if (bDbcsMode)
                {
                    this.setChar(iIndex + 1, DBCS.ShiftOutCharacter);
                }
            }
            return iIndex;
        }

        /// <summary>
        /// Load the edit buffer from a presentation buffer.
        /// </summary>
        /// <param name="PS">Presentation string buffer to load from.</param>
        /// <param name="iOffset">Offset to load from in the PS.</param>
        /// <param name="iLength">Length to load.</param>
        public void load(UInt32[] PS, Int32 iOffset, Int32 iLength)
        {
            // iPSPos reads PS and iBufPos writes the buffer. They drift apart when redundant
            // markers are dropped (iBufPos--, so the loop increment reuses the slot) or when an SO
            // is added.
            Int32 iPSPos;
            Int32 iBufPos;
            UInt32 uCode = 0;
            Boolean bDbcsMode;

            clear();
            m_Buffer = new UInt32[iLength];
            m_iLength = iLength;
            // DbcsGraphic starts in DBCS mode and never keeps markers.
            bDbcsMode = (m_DbcsType == DbcsType.DbcsGraphic);

            for (iPSPos = 0, iBufPos = 0; iPSPos < iLength && iBufPos < iLength; iPSPos++, iBufPos++)
            {
                // Every cell is first copied raw. Attribute cells keep that copy and leave the
                // shift state unchanged.
                uCode = m_Buffer[iBufPos] = PS[iOffset + iPSPos];
                if ((uCode & HostHelper.PS_ATTRIBUTE) != 0)
                    continue;

                Char ch = HostHelper.PS_DBCHAR(uCode);
                // Cells flagged as null byte or no data are read as NullChar.
                if ((uCode & HostHelper.PS_NULLBYTE) != 0 || (uCode & HostHelper.PS_NODATA) != 0)
                    ch = DBCS.NullChar;

                // With the high bit set, the cell is kept and rewritten through setChar so its
                // flags match its character. No markers are inserted or dropped.
                if (0x20000000U == (uCode & 0x20000000U))
                {
                    m_Buffer[iBufPos] = uCode;
                    setChar(iBufPos, ch);
                }
                else
                    if (ch == DBCS.ShiftOut)
                    {
                        // An SO inside a run, or in a graphic field, is dropped.
                        if (bDbcsMode || m_DbcsType == DbcsType.DbcsGraphic)
                            iBufPos--;
                        else
                        {
                            // In DbcsOnly and DbcsEither only an SO at cell 0 is kept. A later SO
                            // is dropped without entering DBCS mode.
                            if (iBufPos != 0 && (m_DbcsType == DbcsType.DbcsOnly || m_DbcsType == DbcsType.DbcsEither))
                            {
                                iBufPos--;
                                continue;
                            }
                            bDbcsMode = true;
                        }
                    }
                    else
                        if (ch == DBCS.ShiftIn)
                        {
                            // An SI outside DBCS mode, or in a graphic field, is dropped.
                            if (!bDbcsMode || m_DbcsType == DbcsType.DbcsGraphic)
                                iBufPos--;
                            else
                            {
                                // In DbcsOnly, and in DbcsEither starting with SO, an SI is kept
                                // only at the last cell. An earlier SI is dropped and DBCS mode
                                // continues.
                                if (iBufPos != m_iLength - 1 && (m_DbcsType == DbcsType.DbcsOnly || (m_DbcsType == DbcsType.DbcsEither && getChar(0) == DBCS.ShiftOut)))
                                {
                                    iBufPos--;
                                    continue;
                                }
                                bDbcsMode = false;
                            }
                        }
                        else
                            if (DBCS.IsDBCSCharacter(m_sHostPage, ch))
                            {
                                // A DBCS character with no SO before it gets one written first,
                                // which pushes writes one cell ahead of reads.
                                if (!bDbcsMode)
                                {
                                    setChar(iBufPos++, DBCS.ShiftOut);
                                    bDbcsMode = true;
                                }

                                Int32 iWidth = DBCS.IsFullWidthCharacter(m_sHostPage, ch) ? 2 : 1;
                                // A character that no longer fits ends the copy; the remaining
                                // cells are nulled below.
                                if (m_iLength - iBufPos < iWidth)
                                    break;

                                m_Buffer[iBufPos] = uCode;
                                setChar(iBufPos, ch);
                                if (iWidth > 1)
                                {
                                    // The second cell takes the same raw flags, with ' ' as its
                                    // character.
                                    m_Buffer[++iBufPos] = uCode;
                                    setChar(iBufPos, ' ');
                                }

                                // When the write reaches the last cell and the source's last cell
                                // is SI, the last cell becomes SI again, so the closing marker
                                // survives the drift. The cell before it is blanked while in DBCS
                                // mode.
                                if (m_DbcsType != DbcsType.DbcsGraphic && iBufPos == iLength - 1 && HostHelper.PS_DBCHAR(PS[iOffset + (iLength - 1)]) == DBCS.ShiftIn)
                                {
                                    if (bDbcsMode)
                                        setChar(iBufPos - 1, ' ');
                                    setChar(iBufPos, DBCS.ShiftIn);
                                }

                                // The following source cell is taken as the pair's second half and
                                // skipped.
                                if (iWidth > 1)
                                    iPSPos++;
                            }
                            else
                            {
                                // An SBCS character in DBCS mode closes the run with SI, except in
                                // graphic fields, and except for nulls in DbcsOnly or SO-led
                                // DbcsEither fields, where the nulls stay inside the run.
                                if (bDbcsMode)
                                {
                                    Boolean bShiftIn = true;
                                    if (m_DbcsType == DbcsType.DbcsGraphic)
                                        bShiftIn = false;
                                    else
                                        if (ch == DBCS.NullChar)
                                        {
                                            if (m_DbcsType == DbcsType.DbcsOnly)
                                                bShiftIn = false;
                                            else
                                                if (m_DbcsType == DbcsType.DbcsEither && getChar(0) == DBCS.ShiftOut)
                                                    bShiftIn = false;
                                        }

                                    if (bShiftIn)
                                    {
                                        setChar(iBufPos++, DBCS.ShiftIn);
                                        bDbcsMode = false;
                                    }
                                }

                                // An added SI can push the write cursor past the end, and then the
                                // character is dropped.
                                if (iBufPos < m_iLength)
                                {
                                    m_Buffer[iBufPos] = uCode;
                                    setChar(iBufPos, ch);
                                }
                            }
            }

            // A trailing SO with nothing after it is removed by backing up over it.
            iBufPos = Math.Min(iBufPos, m_iLength);
            if (iBufPos > 0 && getChar(iBufPos - 1) == DBCS.ShiftOut)
                iBufPos--;

            // Padding cells reuse the flags of the last raw cell read.
            while (iBufPos < m_iLength)
            {
                m_Buffer[iBufPos] = uCode;
                setChar(iBufPos, DBCS.NullChar);
                iBufPos++;
            }

            // These fields end with SO at cell 0 and SI at the last cell whatever was read.
            if (m_DbcsType == DbcsType.DbcsOnly || (m_DbcsType == DbcsType.DbcsEither && getChar(0) == DBCS.ShiftOut))
            {
                setChar(0, DBCS.ShiftOut);
                setChar(m_iLength - 1, DBCS.ShiftIn);
            }
        }

        /// <summary>
        /// Overwrite the character at the specified position.
        /// </summary>
        /// <param name="iIndex">Index at which to insert character.</param>
        /// <param name="ch">Unicode character to insert.</param>
        /// <returns>Index at which the character was overwritten.</returns>
        public Int32 overwrite(Int32 iIndex, Char ch)
        {
            // Mirrors insert, but writes in place without shifting. It returns the index of the
            // written character or -1, and calls itself to step past markers and to fill blanks.
            Int32 iInIndex;
            Int32 j;
            Boolean bDbcsMode;
            Boolean bHighSet;
        
            if (iIndex < 0 || iIndex >= m_iLength)
                return -1;

            // Check that we're not splitting a character pair.
            iInIndex = iIndex;
            bDbcsMode = getDbcsMode(ref iIndex);
            bHighSet = (0x20000000U == (m_Buffer[iIndex] & 0x20000000U));

            // Check that we're not splitting a character pair.
            if (bDbcsMode && iIndex != iInIndex && getChar(iInIndex) != DBCS.NullChar)
                return -1;

            // Scan up to the current insertion point for empty fields.
            for (j = 0; j < iIndex; j++)
            {
                Char c = getChar(j);
                // Unlike insert, an SI at any cell, including cell 0, counts as empty in DBCS-only
                // fields.
                if (c == DBCS.NullChar || (isDbcsOnly() && c == DBCS.ShiftIn))
                {
                    Boolean bTrailerMode = getDbcsMode(ref j);

                    if (j == 0 && m_DbcsType == DbcsType.DbcsEither && DBCS.IsFullWidthCharacter(m_sHostPage, ch))
                        bTrailerMode = true;

                    if (bTrailerMode)
                    {
                        Int32 iTemp = overwrite(j, DBCS.Space);
                        if (iTemp == -1)
                            return -1;
                        // Steps past the second cell of the DBCS space just written.
                        j = iTemp + 1;
                        bDbcsMode = true;
                    }
                    else
                    {
                        j = overwrite(j, ' ');
                        if (j == -1)
                            return -1;
                        bDbcsMode = false;
                    }
                    iIndex = Math.Max(iIndex, j + 1);
                }
            }

            // Counts the positions the content before iIndex occupies, for the room check.
            // Example: without the high bit, a full-width character adds 2 and an SBCS character
            // 1; with it, a full-width character adds 1.
            Int32 iPSPos = 0;
            for (Int32 iUNPos = 0; iUNPos < iIndex; iUNPos++)
            {
                Char c = getChar(iUNPos);
                if (DBCS.IsDBCSCharacter(m_sHostPage, c))
                {
                    if (!bHighSet)
                        iPSPos++;
                    if (DBCS.IsFullWidthCharacter(m_sHostPage, c))
                        iUNPos++;
                }
                iPSPos++;
            }
            if (DBCS.IsDBCSCharacter(m_sHostPage, ch))
            {
                // Uses the same field-type rules for DBCS characters as insert.
                if (m_DbcsType == DbcsType.DbcsNone)
                    return -1;
                else
                    if (m_DbcsType == DbcsType.DbcsEither && getChar(0) != DBCS.ShiftOut && getChar(0) != DBCS.NullChar)
                        return -1;

                if (getChar(iIndex) == DBCS.ShiftOut)
                {
                    iIndex++; 
                    return overwrite(iIndex, ch);
                }

                // With the high bit or in DbcsGraphic, only the character's cells must fit.
                // Otherwise 3 cells are needed inside a run and 4 when an SO must also open one.
                // Example: m_iLength 10, iPSPos 7 and not in a run fail, since 3 < 4.
                Int32 iSize = (DBCS.IsFullWidthCharacter(m_sHostPage, ch)) ? 2 : 1;
                if (bHighSet || m_DbcsType == DbcsType.DbcsGraphic)
                {
                    if ((m_iLength - iPSPos) < iSize)
                        return -1;
                }
                else
                {
                    if (bDbcsMode)
                    {
                        if (m_iLength - iPSPos < 3)
                            return -1;
                    }
                    else
                    {
                        if (m_iLength - iPSPos < 4)
                            return -1;
                    }
                }

                // A run is opened here, or an SI at the index is replaced by the character.
                if (!bDbcsMode || getChar(iIndex) == DBCS.ShiftIn)
                {
                    if (!bDbcsMode && !bHighSet)
                        setChar(iIndex++, DBCS.ShiftOut);

                    // A separate SI is written after the character only for field types other than
                    // Graphic, Only and Either, and only when the next cell is not already SO.
                    Boolean bSepShift = false;
                    if ((m_iLength - iIndex) >= 2)
                        bSepShift = (getChar(iIndex + 1) != DBCS.ShiftOut);

                    if (m_DbcsType == DbcsType.DbcsGraphic || m_DbcsType == DbcsType.DbcsOnly || m_DbcsType == DbcsType.DbcsEither)
                        bSepShift = false;

                    setChar(iIndex, ch);
                    if (iSize > 1)
                        setChar(iIndex + 1, ' ');

                    // An SI goes at iIndex + 2. If that cell held SO, the SO moves to iIndex + 4
                    // with a blank at + 3, so the following run stays open.
                    if (bSepShift && !bHighSet)
                    {
                        Boolean bShift_Out = false;
                        if ((m_iLength - iIndex) >= 3)
                        {
                            bShift_Out = (getChar(iIndex + 2) == DBCS.ShiftOut);
                            setChar(iIndex + 2, DBCS.ShiftInCharacter);
                        }
                        if ((m_iLength - iIndex) >= 4)
                        {
                            if (getChar(iIndex + 3) == DBCS.ShiftIn)
                            {
                                setChar(iIndex + 3, ' ');
                            }
                            else
                                if (bShift_Out)
                                {
                                    setChar(iIndex + 3, ' ');
                                    if ((m_iLength - iIndex) >= 5)
                                        setChar(iIndex + 4, DBCS.ShiftOut);
                                }

                            // When the field ends in SI and no SO follows iIndex + 2, a space at
                            // iIndex + 4 becomes an SO.
                            if (getChar(m_iLength - 1) == DBCS.ShiftIn)
                            {
                                Boolean bShift = false;
                                for (Int32 i = iIndex + 2; i < m_iLength - 1; i++)
                                {
                                    if (getChar(i) == DBCS.ShiftOut)
                                        bShift = true;
                                }
                                Int32 jj = iIndex + 4;
                                if (getChar(jj) == ' ' && !bShift)
                                {
                                    setChar(iIndex + 3, ' ');
                                    setChar(jj, DBCS.ShiftOut);
                                }
                            }
                        }
                    }

                    // For DbcsOnly and DbcsEither the last cell is forced back to SI.
                    if (!bHighSet)
                    {
                        if (m_DbcsType == DbcsType.DbcsOnly || m_DbcsType == DbcsType.DbcsEither)
                        {
                            setChar(m_iLength - 1, DBCS.ShiftIn);
                        }
                    }
                }
                else
                {
                   
                        // Already inside a run, the character simply replaces the cells. A closing
                        // SI is added at iIndex + 2 only for the other field types, and only when
                        // that cell is null.
                        setChar(iIndex, ch);
                        if (iSize > 1)
                            setChar(iIndex + 1, ' ');

                        if (m_DbcsType != DbcsType.DbcsGraphic
                            && m_DbcsType != DbcsType.DbcsOnly
                            && m_DbcsType != DbcsType.DbcsEither
                            && getChar(iIndex + 2) == DBCS.NullChar)
                        {
                            
                                setChar(iIndex + 2, DBCS.ShiftInCharacter);
                        }
                       
                        if (m_DbcsType == DbcsType.DbcsOnly || m_DbcsType == DbcsType.DbcsEither)
                        {
                            setChar(m_iLength - 1, DBCS.ShiftInCharacter);
                        }

                }
            }
            else
            {
                // Markers bypass these field-type checks; ordinary SBCS characters follow the
                // insert rules.
                if (ch != DBCS.ShiftOut && ch != DBCS.ShiftIn)
                {
                    if (m_DbcsType == DbcsType.DbcsOnly || m_DbcsType == DbcsType.DbcsGraphic)
                        return -1;
                    if (m_DbcsType == DbcsType.DbcsEither && iIndex > 0 && getChar(0) == DBCS.ShiftOut)
                        return -1;
                }

                if (getChar(iIndex) == DBCS.ShiftIn)
                {
                    if (ch == DBCS.ShiftIn)
                        return iIndex;
                    else
                    {
                        iIndex++;
                        return overwrite(iIndex, ch);
                    }
                }
                else
                    if (bDbcsMode && ch != DBCS.ShiftOut && ch != DBCS.ShiftIn && m_iLength - iIndex < 2)
                        return -1;

                // Overwriting an SO with an SBCS character replaces the SO and blanks the next
                // cell. If a run followed, the SO is written again one or two cells later, and
                // spaces left in DBCS mode become DBCS spaces.
                if (getChar(iIndex) == DBCS.ShiftOut)
                {
                    if (ch == DBCS.ShiftOut)
                        return iIndex;

                    setChar(iIndex, ch);

                    Boolean bFound = (getChar(iIndex + 1) != DBCS.ShiftIn);
                    setChar(iIndex + 1, ' ');

                    if (iIndex < m_iLength - 2 && bFound && !bHighSet)
                    {
                        Int32 k;
                        Int32 number = 0;
                        for (j = iIndex; j < m_iLength; j++)
                        {
                            Char c = getChar(j);
                            if (DBCS.IsDBCSCharacter(m_sHostPage, c))
                            {
                                number += 2;
                                j++;
                            }
                            else
                            {
                                number++;
                            }
                            if (c == DBCS.ShiftOut)
                                break;
                        }

                        // Parity of the positions counted up to the next SO picks the offset.
                        // Example: a count of 4 puts the SO at iIndex + 2; a count of 3 puts it at
                        // iIndex + 1.
                        if ((number % 2) == 0)
                            k = 2;
                        else
                            k = 1;

                        setChar(iIndex + k, DBCS.ShiftOutCharacter);

                        for (j = iIndex + k + 1; j < m_iLength; j++)
                        {
                            if (getDbcsMode(ref j))
                            {
                                if (getChar(j) == ' ')
                                    overwrite(j, DBCS.Space);
                                j++;
                            }
                        }
                    }

                    return iIndex;
                }

                // Writing an SI inside a run blanks the next non-null cell. Another SBCS character
                // is written as SI then the character, with a new SO at + 2 unless an SI already
                // followed.
                if (bDbcsMode)
                {
                    if (ch == DBCS.ShiftIn)
                    {
                        setChar(iIndex, ch);
                        if (iIndex < m_iLength - 1 && getChar(iIndex + 1) != DBCS.NullChar)
                            setChar(iIndex + 1, ' ');
                    }
                    else
                    {
                        setChar(iIndex++, DBCS.ShiftIn);
                        setChar(iIndex, ch);
                        Boolean bFound = (getChar(iIndex + 1) != DBCS.ShiftIn);
                        setChar(iIndex + 1, ' ');

                        if (iIndex < m_iLength - 2 && bFound)
                            setChar(iIndex + 2, DBCS.ShiftOutCharacter);
                    }
                }
                else
                    setChar(iIndex, ch);
            }

            return iIndex;
        }

        /// <summary>
        /// Remove a character from the edit buffer.
        /// </summary>
        /// <param name="iIndex">Index at which to remove the character.</param>
        /// <returns>Index at which the character was removed.</returns>
        public int remove(int iIndex)
        {
            // Shifts the remaining cells left.
            return remove(iIndex, true);
        }

        /// <summary>
        /// Remove a character from the edit buffer.
        /// </summary>
        /// <param name="iIndex">Index at which to remove the character.</param>
        /// <param name="bShiftLeft">Flag indicating whether to shift the remaining characters left or not.</param>
        /// <returns>Index at which the character was removed.</returns>
        public int remove(int iIndex, bool bShiftLeft)
        {
            // Returns iIndex or -1. Any move by getDbcsMode counts as a split, whatever the cell
            // holds. Fixed markers are protected, then the cells are shifted or blanked, and a run
            // left open at the end of the data is closed with SI.
            Int32 iDelete;
            Boolean bDbcsMode;
            Boolean bHighSet;
            Char ch;
        
            if (iIndex < 0 || iIndex >= m_iLength)
                return -1;

            Int32 iInIndex = iIndex;
            bDbcsMode = getDbcsMode(ref iIndex);
            // The high bit is read from cell 0, as in normalize.
            bHighSet = (0x20000000U == (m_Buffer[0] & 0x20000000U));

            // Check that we're not splitting a character pair.
            if (iIndex != iInIndex)
                return -1;

            // DbcsOnly keeps its SO at cell 0. A DbcsEither SO at cell 0 goes only when cells 1 to
            // m_iLength - 2 are all null. A DbcsOpen SO goes only when the next cell is SI or
            // null, meaning the run is empty.
            if (getChar(iIndex) == DBCS.ShiftOut)
            {
                if (m_DbcsType == DbcsType.DbcsOnly && iIndex == 0)
                    return -1;
                else
                    if (m_DbcsType == DbcsType.DbcsEither && iIndex == 0)
                    {
                        for (Int32 i = 1; i < m_iLength - 1; i++)
                        {
                            if (getChar(i) != DBCS.NullChar)
                                return -1;
                        }
                    }
                    else
                        if (m_DbcsType == DbcsType.DbcsOpen && iIndex < m_iLength - 1 && getChar(iIndex + 1) != DBCS.ShiftIn && getChar(iIndex + 1) != DBCS.NullChar)
                            return -1;
            }

            // The last-cell SI of DbcsOnly and SO-led DbcsEither fields is fixed. In other field
            // types an SI inside a run can go only when an SO follows it.
            if (getChar(iIndex) == DBCS.ShiftIn)
            {
                if (iIndex == m_iLength - 1)
                {
                    if (m_DbcsType == DbcsType.DbcsOnly)
                        return -1;
                    else
                        if (m_DbcsType == DbcsType.DbcsEither && getChar(0) == DBCS.ShiftOut)
                            return -1;
                }
                else
                    if (bDbcsMode && !isDbcsOnly() && m_DbcsType != DbcsType.DbcsEither && m_DbcsType != DbcsType.DbcsGraphic && iIndex < m_iLength - 1 && getChar(iIndex + 1) != DBCS.ShiftOut)
                        return -1;
            }

            // A DbcsEither SO deletes the whole field. A marker followed by another marker deletes
            // both, and a full-width character deletes its 2 cells.
            iDelete = 1;
            ch = getChar(iIndex);
            if (!bHighSet && (ch == DBCS.ShiftOut || ch == DBCS.ShiftIn))
            {
                if (ch == DBCS.ShiftOut)
                    iDelete = m_DbcsType == DbcsType.DbcsEither ? m_iLength : 1;
                if (iDelete == 1 && iIndex < m_iLength - 1 && (getChar(iIndex + 1) == DBCS.ShiftIn || getChar(iIndex + 1) == DBCS.ShiftOut))
                    iDelete = 2;
            }
            else
                iDelete = DBCS.IsFullWidthCharacter(m_sHostPage, ch) ? 2 : 1;

            if (bShiftLeft)
            {
                // The shift stops before a fixed last-cell SI. With the high bit the whole buffer
                // shifts.
                Int32 iEnd = (m_DbcsType == DbcsType.DbcsOnly) ? (m_iLength - 1) : m_iLength;
                if (iIndex > 0 && m_DbcsType == DbcsType.DbcsEither && getChar(0) == DBCS.ShiftOut)
                    iEnd--;

                // The vacated cells take the removed cell's flags and a NullChar. Example:
                // DbcsOnly with 6 cells, removing a full-width pair at 1: cells 3–4 move to 1–2,
                // cells 3–4 are nulled, and cell 5 (SI) stays.
                UInt32 sOld = m_Buffer[iIndex];
                if (bHighSet)
                    iEnd = m_iLength;

                for (Int32 i = iIndex; i < (iEnd - iDelete); i++)
                    m_Buffer[i] = m_Buffer[i + iDelete];

                for (Int32 i = 0; i < iDelete; i++)
                {
                    m_Buffer[iEnd - i - 1] = sOld;
                    setChar(iEnd - i - 1, DBCS.NullChar);
                }
            }
            else
            {
                // The whole cell is replaced by the character code alone, so its flag bits are
                // cleared; in DBCS mode the next cell also gets ' '.
                m_Buffer[iIndex] = (UInt32)(bDbcsMode ? DBCS.Space : ' ');
                if (bDbcsMode)
                    m_Buffer[iIndex + 1] = (UInt32)' ';
            }

            if (!this.isDbcsOnly())
            {
                // If the data ends inside a run, an SI goes in the first cell after it.
                Int32 iDataLen = getDataLength();
                bDbcsMode = this.getDbcsMode(ref iDataLen);

                if (bDbcsMode)
                {
                    if (iDataLen < m_iLength)
                        setChar(iDataLen, DBCS.ShiftInCharacter);
                }
            }

            return iIndex;
        }

        /// <summary>
        /// Add SO/SI where needed and remove empty fields.
        /// </summary>
        public void normalize()
        {
            // Walks forward; each invalid cell is removed and i steps back so the cell shifted
            // into place is checked. The pass ends at the first null cell.
            Boolean bDbcsMode, bHighSet;
            Int32 j;

            bDbcsMode = (m_DbcsType == DbcsType.DbcsGraphic);
            bHighSet = (0x20000000U == (m_Buffer[0] & 0x20000000U));

            // Work forwards.
            for (Int32 i = 0; i < m_iLength; i++)
            {
                Char c = getChar(i);

                Boolean bValid = true;

                switch (c)
                {
                    // An SO is valid only outside a run, in field types that allow markers, and at
                    // cell 0 for DbcsOnly and DbcsEither.
                    case DBCS.ShiftOut:

                        if (bDbcsMode)
                            bValid = false;
                        if (m_DbcsType == DbcsType.DbcsGraphic || m_DbcsType == DbcsType.DbcsNone)
                            bValid = false;
                        if (m_DbcsType == DbcsType.DbcsOnly || m_DbcsType == DbcsType.DbcsEither)
                        {
                            if (i != 0)
                                bValid = false;
                        }
                        if (bValid)
                            bDbcsMode = true;

                        break;

                    // An SI is valid only inside a run, and only at the last cell for DbcsOnly and
                    // DbcsEither.
                    case DBCS.ShiftIn:

                        if (!bDbcsMode)
                            bValid = false;
                        if (m_DbcsType == DbcsType.DbcsGraphic || m_DbcsType == DbcsType.DbcsNone)
                            bValid = false;
                        if (m_DbcsType == DbcsType.DbcsOnly || m_DbcsType == DbcsType.DbcsEither)
                        {
                            if (i != m_iLength - 1)
                                bValid = false;
                        }
                        if (bValid)
                            bDbcsMode = false;

                        break;

                    case DBCS.NullChar:

                        // A null followed by real data is overwritten with a blank of the current
                        // mode. A lone trailing SI in DbcsOnly or SO-led DbcsEither fields does
                        // not count as data.
                        for (j = i + 1; j < m_iLength; j++)
                        {
                            if (getChar(j) != DBCS.NullChar)
                            {
                                if (j != m_iLength - 1 || (m_DbcsType != DbcsType.DbcsOnly && (m_DbcsType != DbcsType.DbcsEither || getChar(0) != DBCS.ShiftOut)))
                                {
                                    // Put something into this empty field.
                                    overwrite(i, bDbcsMode ? DBCS.Space : ' ');
                                    if (bDbcsMode)
                                    {
                                        i++;
                                    }
                                    break;
                                }
                            }
                        }

                        // With the loop increment, this ends the pass.
                        i = m_iLength - 1;

                        break;
                    
                    case ' ':

                        if (this.isDbcsOnly() || m_DbcsType == DbcsType.DbcsGraphic)
                        {
                            if (!CodePage.IsUnicodeCodePage(m_sHostPage))
                            {
                                // In DBCS-only or graphic fields on non-Unicode pages, two ' '
                                // cells become one DBCS space, with the second ' ' as its pair
                                // half.
                                if (i < m_iLength - 1 && getChar(i + 1) == ' ')
                                {
                                    // Convert to DBCS space.
                                    setChar(i, DBCS.Space);
                                    i++;
                                }
                            }
                        }

                        break;

                    default:

                        // A DBCS character is invalid in DbcsNone, in a DbcsEither not led by SO
                        // (past cell 0), or outside a run without the high bit. A valid full-width
                        // character skips its second cell.
                        if (DBCS.IsDBCSCharacter(m_sHostPage, c))
                        {
                            if (m_DbcsType == DbcsType.DbcsNone)
                                bValid = false;
                            if (m_DbcsType == DbcsType.DbcsEither && i > 0 && getChar(0) != DBCS.ShiftOut)
                                bValid = false;
                            if (!bDbcsMode && !bHighSet)
                                bValid = false;

                            if (bValid && DBCS.IsFullWidthCharacter(m_sHostPage, c))
                                i++;
                        }
                        else
                        {
                            // An SBCS character is invalid in DBCS-only or graphic fields, in
                            // SO-led DbcsEither fields past cell 0, and inside a run without the
                            // high bit.
                            if (this.isDbcsOnly() || m_DbcsType == DbcsType.DbcsGraphic)
                                bValid = false;
                            if (m_DbcsType == DbcsType.DbcsEither && i > 0 && getChar(0) == DBCS.ShiftOut)
                                bValid = false;
                            if (bDbcsMode && !bHighSet)
                                bValid = false;
                        }

                        break;
                }

                if (!bValid)
                {
                    // Shift fields left and reposition i to compensate.
                    remove(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Save the information to a presentation buffer.
        /// </summary>
        /// <param name="PS">Presentation string buffer to save to.</param>
        /// <param name="iOffset">Offset to save to in the PS.</param>
        /// <param name="iLength">Length of PS.</param>
        public void save(UInt32[] PS, Int32 iOffset, Int32 iLength)
        {
            Int32 k;

            // Cells map one to one onto PS positions; markers are not added or dropped as in load.
            // The full-width branch copies the pair's second cell itself, so each cell in range is
            // still copied once.
            for (k = 0; k < Math.Min(iLength, m_iLength); k++)
            {
                PS[iOffset + k] = m_Buffer[k];
                Char c = getChar(k);
                if (DBCS.IsFullWidthCharacter(m_sHostPage, c))
                {
                    k++;
                    if (k < Math.Min(iLength, m_iLength))
                        PS[iOffset + k] = m_Buffer[k];
                }
            }
        }
        #endregion
    }
}
