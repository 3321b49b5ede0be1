using System;

namespace ixrinia.Communications
{
    /// <summary>
    /// Fixed-size table of up to FFWS_MAX (1024) fields. AddField keeps the entries sorted by
    /// ascending start offset, and Fld, NextField and PreviousField rely on that order. The master
    /// MDT records whether any field has been flagged as modified.
    /// </summary>
    public class FieldFormatTable : ICloneable
    {
        public const int FFWS_MAX = 1024; // Max number of field format words supported

        /// <summary>
        /// Assigning this struct copies its value fields but only the reference to the Fcws array.
        /// That is why AddField and Clone copy the control words element by element instead of
        /// assigning whole entries.
        /// </summary>
        private struct FormatTableEntry
        {
            public const int FCWS_MAX = 8;

            public UInt32 FieldStart;	    // Offset to start of formatted area
            /// <summary>
            /// Set to FieldStart plus the length, so length is FieldEnd - FieldStart. Fld treats
            /// FieldEnd as part of the field.
            /// </summary>
            public UInt32 FieldEnd;		    // Offset to end of formatted area
            public UInt32 InputLength;      // Input length

            public Byte FieldAttr;
            public FieldFormatWordStruct Ffw;

            /// <summary>
            /// Never above FCWS_MAX (8). AddFCW drops any words past that count.
            /// </summary>
            public int FcwsUsed;           // The number of Fcws used in this field format
            private FieldControlWordStruct[] m_Fcws;

            public FieldControlWordStruct[] Fcws
            {
                // The array is created on first use. Reached through m_FormatTable[i] it is stored
                // in the table slot itself. Reached through a copied entry it is stored only on
                // the copy.
                get { return m_Fcws ?? (m_Fcws = new FieldControlWordStruct[FCWS_MAX]); }
            }
            public Int16 Ccsid;           // Code page
            public bool IsRightToLeft;      // RTL input?
        };

        private int m_FieldFormatWordsUsed;
        private bool m_MasterModifiedDataTag;

        private readonly FormatTableEntry[] m_FormatTable = new FormatTableEntry[FFWS_MAX];

        public int Count { get { return m_FieldFormatWordsUsed; } }
        public FieldInfo this[int index]
        {
            get
            {
                // A negative index also throws IndexOutOfRangeException, from the array access
                // itself.
                if (index >= Count) { throw new IndexOutOfRangeException(); }
                var formatTableEntry = m_FormatTable[index];
                var fieldInfo = new FieldInfo();
                int iStart = (int)formatTableEntry.FieldStart;
                int iEnd = (int)formatTableEntry.FieldEnd;
                fieldInfo.Start = iStart;
                fieldInfo.Length = iEnd - iStart;
                fieldInfo.InputLength = (int)formatTableEntry.InputLength;
                fieldInfo.CCSID = formatTableEntry.Ccsid;
                fieldInfo.Ffw = new FieldFormatWord(formatTableEntry.Ffw);
                fieldInfo.IsRightToLeft = formatTableEntry.IsRightToLeft;

                int iFcw = 0;
                // Stays null when the field has no DBCS word, which FieldInfo.DBCSType reports as
                // None.
                fieldInfo.FcwDBCS = null;
                FieldControlWordStruct fcw = FCW(index, iFcw);
                // Only the leading run of words with code id 0x02 is searched. The first one of
                // type 0x02 is used and any later ones are ignored.
                while (fcw.codeid == 0x02)
                {
                    if (fcw.fcwType == 0x02)
                    {
                        fieldInfo.FcwDBCS = new FieldControlWord(fcw);
                        break;
                    }
                    fcw = FCW(index, ++iFcw);
                }

                return fieldInfo;
            }
        }
        /// <summary>
        /// Add a new field format to the Field Format Table.
        /// </summary>
        /// <param name="ffw">The FFW data</param>
        /// <param name="iFldStart">The start position of the field</param>
        /// <param name="iFldLen">The length of the field</param>
        /// <param name="fieldAttr">New field attribute</param>
        /// <returns>The index value of the field in the table</returns>
        public int AddField(FieldFormatWord ffw, UInt32 iFldStart, UInt32 iFldLen, byte fieldAttr)
        {
            SenseErrorCode senseInfo;
            return AddField(ffw, iFldStart, iFldLen, fieldAttr, out senseInfo);
        }
        /// <summary>
        /// Add a new field format to the Field Format Table.
        /// </summary>
        /// <param name="ffw">The FFW data</param>
        /// <param name="iFldStart">The start position of the field</param>
        /// <param name="iFldLen">The length of the field</param>
        /// <param name="fieldAttr">New field attribute</param>
        /// <param name="senseInfo">Error code that will be reported up on exception</param>
        /// <returns>The index value of the field in the table</returns>
        public int AddField(FieldFormatWord ffw, UInt32 iFldStart, UInt32 iFldLen, byte fieldAttr, out SenseErrorCode senseInfo)
        {
            int iRC;

            // When a field already starts at this offset, only its FFW is replaced. Its length,
            // input length, attribute, control words, code page and direction stay as they were,
            // and the length argument is ignored.
            if ((iRC = FldExact(iFldStart)) != -1)
            {
                m_FormatTable[iRC].Ffw = ffw.Ffw;

                FieldFormatWordStruct tmpF = ffw.Ffw;
                // A set MDT in the new FFW raises the master MDT, but a clear MDT never lowers it.
                if (tmpF.ModifiedDataTag == 1)
                {
                    SetMasterMDT();
                }
                senseInfo = SenseErrorCode.Proper;
                return (iRC);
            }

            int i;
            for (i = 0; i < m_FieldFormatWordsUsed; i++)  	/* for each of the current field format words */
            {
                // Fields starting before the new one are clipped so they end just before it. For
                // example, an existing field 10..30 plus a new field at 20 with length 5 becomes
                // 10..19 and 20..25.
                if (m_FormatTable[i].FieldStart < iFldStart) 	/* if first part of character attribute follows field format */
                {									/*   word start */
                                                    /* end of field constrained by another word */
                    if (m_FormatTable[i].FieldEnd > iFldStart)
                        m_FormatTable[i].FieldEnd = iFldStart - 1;
                }
                else									/* add a new field format word */
                {
                    // This is the first entry starting after the new field, because exact matches
                    // were handled above. Entries i onward move up one slot to free slot i.
                    if (m_FieldFormatWordsUsed < FFWS_MAX)
                    {
                        for (int j = m_FieldFormatWordsUsed; j > i; j--)
                        {
                            m_FormatTable[j].FieldStart = m_FormatTable[j - 1].FieldStart;
                            m_FormatTable[j].FieldEnd = m_FormatTable[j - 1].FieldEnd;
                            m_FormatTable[j].InputLength = m_FormatTable[j - 1].InputLength;
                            m_FormatTable[j].FieldAttr = m_FormatTable[j - 1].FieldAttr;
                            m_FormatTable[j].Ffw = m_FormatTable[j - 1].Ffw;
                            m_FormatTable[j].FcwsUsed = m_FormatTable[j - 1].FcwsUsed;
                            m_FormatTable[j].Ccsid = m_FormatTable[j - 1].Ccsid;
                            m_FormatTable[j].IsRightToLeft = m_FormatTable[j - 1].IsRightToLeft;
                            // The control words are copied into the next slot's own array, so the
                            // two slots never share one.
                            m_FormatTable[j - 1].Fcws.CopyTo(m_FormatTable[j].Fcws, 0);
                        }
                    }
                    else
                    {
                        senseInfo = SenseErrorCode.FieldFormatTableOverflow;
                        return -1;
                    }
                    break;
                }
            }

            // Handles the append case, where the loop ran past every entry without finding a later
            // start.
            if (i >= FFWS_MAX)
            {
                senseInfo = SenseErrorCode.FieldFormatTableOverflow;
                return -1;
            }
            // Indexes returned earlier for fields at or after i are now one too low.
            m_FieldFormatWordsUsed++;

            m_FormatTable[i].FieldStart = iFldStart;
            m_FormatTable[i].FieldEnd = iFldStart + iFldLen;
            // The input length starts out equal to the field length.
            m_FormatTable[i].InputLength = iFldLen;
            m_FormatTable[i].FieldAttr = fieldAttr;
            m_FormatTable[i].Ffw = ffw.Ffw;
            // Slot i still holds the values of the entry that was shifted up, so every field is
            // reset here.
            m_FormatTable[i].Ccsid = 0;
            m_FormatTable[i].IsRightToLeft = false;

            FieldFormatWordStruct c = ffw.Ffw;
            if (c.ModifiedDataTag == 1)
            {
                SetMasterMDT();
            }
            m_FormatTable[i].FcwsUsed = 0;
            // Same reason: the shifted-out entry's control words must not stay attached to the new
            // field.
            for (int j = 0; j < FormatTableEntry.FCWS_MAX; j++)	/* clear field control words */
            {
                m_FormatTable[i].Fcws[j] = FieldControlWordStruct.Null;
            }
            senseInfo = SenseErrorCode.Proper;
            return (i);
        }
        /// <summary>
        /// Add a new Field Control Word to the Field Format Table
        /// </summary>
        /// <param name="iFld">The field index value</param>
        /// <param name="fcw">The FCW data to be added</param>
        /// <returns>Completion code</returns>
        public int AddFCW(int iFld, FieldControlWord fcw)
        {
            SenseErrorCode senseInfo;
            return AddFCW(iFld, fcw, out senseInfo);
        }
        /// <summary>
        /// Add a new Field Control Word to the Field Format Table
        /// </summary>
        /// <param name="iFld">The field index value</param>
        /// <param name="fcw">The FCW data to be added</param>
        /// <param name="senseInfo">Error code to be reported upon exception</param>
        /// <returns>Completion code</returns>
        public int AddFCW(int iFld, FieldControlWord fcw, out SenseErrorCode senseInfo)
        {
            senseInfo = SenseErrorCode.Proper;
            // An unknown field index is ignored and reported as success (0, Proper).
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
            {
                return (0);
            }
            // Past FCWS_MAX the word is dropped without an error.
            if (m_FormatTable[iFld].FcwsUsed < FormatTableEntry.FCWS_MAX)
            {
                m_FormatTable[iFld].Fcws[m_FormatTable[iFld].FcwsUsed++] = fcw.Fcw;
            }
            // The word has already been stored at this point, so it stays in the field even when
            // -1 is returned.
            if (fcw.Fcw.fcwType == 0x1f)
            {
                if (fcw.Fcw.sequence != 0xa0 && fcw.Fcw.sequence != 0x40)
                {
                    senseInfo = SenseErrorCode.InvalidStartFieldAttribute;
                    return -1;
                }
            }
            return (0);
        }
        /// <summary>
        /// Clears the Field Format Table and its Master Modified Data Tag
        /// </summary>
        public void Clear()
        {
            // The entries stay in the array. AddField resets every field of a slot before reusing
            // it.
            m_MasterModifiedDataTag = false;
            m_FieldFormatWordsUsed = 0;
        }

        /// <summary>
        /// Clears all Modified Data Tags, and sets the Master Modified Tag
        /// </summary>
        public void ClearAllMDT()
        {
            for (int iFld = 0; iFld < m_FieldFormatWordsUsed; iFld++)
            {
                m_FormatTable[iFld].Ffw.ModifiedDataTag = 0;
            }
            m_MasterModifiedDataTag = true;
        }

        /// <summary>
        /// Clears the Modified Data Tags of non-bypass fields
        /// </summary>
        public void ClearNonBypassMDT()
        {
            // The master MDT is left unchanged. SetMasterMDTCleanup recomputes it from the fields.
            for (int iFld = 0; iFld < m_FieldFormatWordsUsed; iFld++)
            {
                if (m_FormatTable[iFld].Ffw.Bypass == 0)
                {
                    m_FormatTable[iFld].Ffw.ModifiedDataTag = 0;
                }
            }
        }

        /// <summary>
        /// Clone the Field Format Table
        /// </summary>
        /// <returns>A new Field Format Table</returns>
        public virtual object Clone()
        {
            // The object initializer can set private fields because it runs inside the same class.
            var ffcp = new FieldFormatTable
            {
                m_FieldFormatWordsUsed = m_FieldFormatWordsUsed,
                m_MasterModifiedDataTag = m_MasterModifiedDataTag
            };
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                ffcp.m_FormatTable[i].FieldStart = m_FormatTable[i].FieldStart;
                ffcp.m_FormatTable[i].FieldEnd = m_FormatTable[i].FieldEnd;
                ffcp.m_FormatTable[i].InputLength = m_FormatTable[i].InputLength;
                ffcp.m_FormatTable[i].FieldAttr = m_FormatTable[i].FieldAttr;
                ffcp.m_FormatTable[i].Ffw = m_FormatTable[i].Ffw;
                ffcp.m_FormatTable[i].FcwsUsed = m_FormatTable[i].FcwsUsed;
                ffcp.m_FormatTable[i].Ccsid = m_FormatTable[i].Ccsid;
                ffcp.m_FormatTable[i].IsRightToLeft = m_FormatTable[i].IsRightToLeft;
                // The clone receives its own control-word arrays, so changing one table's words
                // does not affect the other.
                m_FormatTable[i].Fcws.CopyTo(ffcp.m_FormatTable[i].Fcws, 0);
            }
            return ffcp;
        }

        /// <summary>
        /// Get the Field Format Word for a field (given the field)
        /// </summary>
        /// <param name="iFld">The index of the requested FFW in the table</param>
        /// <returns>The FFW for the field (given the field)</returns>
        public FieldFormatWordStruct FFW(int iFld)
        {
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed) { return FieldFormatWordStruct.Null; }
            return (m_FormatTable[iFld].Ffw);
        }

        /// <summary>
        /// Get the nth Field Control Word for a field
        /// </summary>
        /// <param name="iFld">The index of the requested FFW in the table</param>
        /// <param name="fcwNumber">Which FCW's value</param>
        /// <returns>The FCW for the field for the given FCW index</returns>
        public FieldControlWordStruct FCW(int iFld, int fcwNumber)
        {
            // Bounded by FcwsUsed rather than FCWS_MAX, so cleared slots past the used count read
            // as Null.
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed || fcwNumber < 0 || fcwNumber >= m_FormatTable[iFld].FcwsUsed) return FieldControlWordStruct.Null;
            return (m_FormatTable[iFld].Fcws[fcwNumber]);
        }

        /// <summary>
        /// Get the field containing a buffer address
        /// </summary>
        /// <param name="offset">Location</param>
        /// <returns>-1 for none</returns>
        public int Fld(UInt32 offset)
        {
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                // FieldEnd counts as inside the field. AddField clips earlier fields to end before
                // the next start, so the first match in start order is the containing field.
                if (m_FormatTable[i].FieldStart <= offset && m_FormatTable[i].FieldEnd >= offset)
                {
                    return (i);
                }
            }
            return (-1);
        }

        /// <summary>
        /// Get the field starting exactly at a buffer address
        /// </summary>
        /// <param name="offset">Location in the buffer</param>
        /// <returns>-1 for none</returns>
        public int FldExact(UInt32 offset)
        {
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                if (m_FormatTable[i].FieldStart == offset)
                {
                    return (i);
                }
            }
            return (-1);
        }

        /// <summary>
        /// Returns the Field Attribute
        /// </summary>
        /// <param name="iFld">The index of the attribute</param>
        /// <returns>The attribute (iFld)</returns>
        public byte FieldAttr(int iFld)
        {
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
            {
                // An out-of-range index returns 0x20 instead of throwing.
                return (0x20);
            }
            return (byte)(m_FormatTable[iFld].FieldAttr);
        }

        /// <summary>
        /// Get the start of the field
        /// </summary>
        /// <param name="index">The field</param>
        /// <returns>The start of the field</returns>
        public int FieldStart(int index)
        {
            if (index < 0 || index >= m_FieldFormatWordsUsed)
            {
                return -1;
            }
            return (int)m_FormatTable[index].FieldStart;
        }

        /// <summary>
        /// Get the end of the field
        /// </summary>
        /// <param name="index">The field</param>
        /// <returns>The end of the field</returns>
        public int FieldEnd(int index)
        {
            if (index < 0 || index >= m_FieldFormatWordsUsed)
            {
                return -1;
            }
            return (int)m_FormatTable[index].FieldEnd;
        }

        /// <summary>
        /// Get the length of the field
        /// </summary>
        /// <param name="index">The field</param>
        /// <returns>The length of the field</returns>
        public int FieldLength(int index)
        {
            if (index < 0 || index >= m_FieldFormatWordsUsed)
            {
                return (0);
            }
            return (int)(m_FormatTable[index].FieldEnd - m_FormatTable[index].FieldStart);
        }

        /// <summary>
        /// Set the length of a field
        /// </summary>
        /// <param name="iFld">The field</param>
        /// <param name="iLength">The length</param>
        /// <returns></returns>
        public bool SetFieldLength(int iFld, int iLength)
        {
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
            {
                return (false);
            }
            // Returning early when the length is unchanged leaves FieldEnd untouched.
            if ((int)(m_FormatTable[iFld].FieldEnd - m_FormatTable[iFld].FieldStart) == iLength)
            {
                return (true);
            }
            // Start 100 with length 20 gives end 120. A negative length wraps when cast to UInt32.
            m_FormatTable[iFld].FieldEnd = m_FormatTable[iFld].FieldStart + (UInt32)iLength;
            return (true);
        }

        /// <summary>
        /// Get the input length for the field
        /// </summary>
        /// <param name="index">The field</param>
        /// <returns>The input length</returns>
        public int FieldInputLength(int index)
        {
            if (index < 0 || index >= m_FieldFormatWordsUsed)
            {
                return (0);
            }
            return (int)(m_FormatTable[index].InputLength);
        }

        /// <summary>
        /// Set the input length of a field
        /// </summary>
        /// <param name="iFld">The field</param>
        /// <param name="iLength">The length</param>
        /// <returns></returns>
        public bool SetFieldInputLength(int iFld, int iLength)
        {
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
            {
                return (false);
            }
            m_FormatTable[iFld].InputLength = (UInt32)iLength;
            return (true);
        }

        public FieldInfo FindFieldInfoByOffset(UInt32 offset)
        {
            int iFld = Fld(offset);

            if (iFld < 0 || iFld >= Count)
            {
                return null;
            }

            return this[iFld];
        }

        /// <summary>
        /// Get the field ordinal of the first input (non-bypass) field in the format table
        /// </summary>
        /// <returns>The field ordinal of the first input (non-bypass) field</returns>
        public int FirstInputField()
        {
            for (int iFld = 0; iFld < m_FieldFormatWordsUsed; iFld++)
            {
                if (m_FormatTable[iFld].Ffw.Bypass == 0)
                {
                    return (iFld);
                }
            }
            return (-1);
        }

        /// <summary>
        /// Get the next field after the cursor.
        /// </summary>
        /// <param name="cursor">Current cursor position</param>
        /// <returns>-1 on fail</returns>
        public int NextField(int cursor)
        {
            // Returns the first field starting strictly after the cursor, or -1 at the end of the
            // table, with no wrap to the first field.
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                if ((int)m_FormatTable[i].FieldStart > cursor)
                {
                    return (i);
                }
            }
            return (-1);
        }

        /// <summary>
        /// Get the next field in the field tab sequence
        /// </summary>
        /// <param name="iFld">The field relative to the field tab sequence</param>
        /// <returns>The field after iFld in the field tab sequence</returns>
        public int NextFieldInSequence(int iFld)
        {
            // iFld is not range-checked, so callers must pass an index below Count.
            for (int i = 0; i < m_FormatTable[iFld].FcwsUsed; i++)
            {
                FieldControlWordStruct tmpF = m_FormatTable[iFld].Fcws[i];
                // A resequence word (type 0x00) names the next field as a 1-based number, so
                // sequence 3 gives index 2. A sequence of 0xFF returns -1 to end the tab sequence.
                if (tmpF.fcwType == 0x00)
                {
                    return tmpF.sequence != 0xFF ? (int)tmpF.sequence - 1 : -1;
                }
            }
            // Without a resequence word, tabbing follows table order and stops (-1) after the last
            // field.
            if (iFld < Count - 1)
            {
                return iFld + 1;
            }
            return -1;
        }

        /// <summary>
        /// Get the previous field in the table
        /// </summary>
        /// <param name="cursor">Current cursor position used as a reference to find the previous field</param>
        /// <returns>The last field if none precedes the cursor</returns>
        public int PreviousField(int cursor)
        {
            for (int i = m_FieldFormatWordsUsed - 1; i >= 0; i--)
            {
                // The field must start at least two positions before the cursor. With the cursor
                // at 50, a field at 48 qualifies and one at 49 does not.
                if ((int)m_FormatTable[i].FieldStart < (cursor - 1))
                {
                    return (i);
                }
            }
            // Wraps to the last field when none qualifies. An empty table returns -1.
            return (m_FieldFormatWordsUsed - 1);
        }

        /// <summary>
        /// Function used to remove a FFW from the table
        /// </summary>
        /// <param name="field">The field to remove</param>
        /// <returns></returns>
        public bool RemoveField(int field)
        {
            int used = m_FieldFormatWordsUsed;
            if ((used == 0) || (field >= (used)))
                return false;

            // The master MDT is not recomputed after a removal.
            m_FieldFormatWordsUsed--;
            for (int i = field; i < (used-1); i++)
            {
                m_FormatTable[i].FieldStart = m_FormatTable[i + 1].FieldStart;
                m_FormatTable[i].FieldEnd = m_FormatTable[i + 1].FieldEnd;
                m_FormatTable[i].InputLength = m_FormatTable[i + 1].InputLength;
                m_FormatTable[i].FieldAttr = m_FormatTable[i + 1].FieldAttr;
                m_FormatTable[i].Ffw = m_FormatTable[i + 1].Ffw;
                m_FormatTable[i].FcwsUsed = m_FormatTable[i + 1].FcwsUsed;
                m_FormatTable[i].Ccsid = m_FormatTable[i + 1].Ccsid;
                m_FormatTable[i].IsRightToLeft = m_FormatTable[i + 1].IsRightToLeft;
                m_FormatTable[i + 1].Fcws.CopyTo(m_FormatTable[i].Fcws, 0);
            }

            return true;
        }

        /// <summary>
        /// Set the Modified Data Tag for a field
        /// </summary>
        /// <param name="iFld">The index of the field</param>
        public void SetMDT(int iFld)
        {
            if (iFld >= 0 && iFld < m_FieldFormatWordsUsed)
            {
                m_FormatTable[iFld].Ffw.ModifiedDataTag = 1;
                m_MasterModifiedDataTag = true;
            }
        }

        /// <summary>
        /// Return the status of the Master Modified field (true is set, false if not)
        /// </summary>
        /// <returns></returns>
        public bool MasterMDT()
        {
            return m_MasterModifiedDataTag;
        }

        /// <summary>
        /// Set the Master Modified Data Tag
        /// </summary>
        public void SetMasterMDT()
        {
            m_MasterModifiedDataTag = true;
        }

        /// <summary>
        /// Recalculate the Master Modified Data Tag from the Modified Data Tags of the fields
        /// </summary>
        public void SetMasterMDTCleanup()
        {
            m_MasterModifiedDataTag = false;
            for (int iFld = 0; iFld < m_FieldFormatWordsUsed; iFld++)
            {
                if (m_FormatTable[iFld].Ffw.ModifiedDataTag == 1)
                {
                    SetMasterMDT();
                }
            }
        }

        /// <summary>
        /// Get the code page of the field
        /// </summary>
        /// <param name="iFld">The field to check</param>
        /// <returns>The code page for the field</returns>
        public short CodePage(int iFld)
        {
            // An out-of-range index reads as code page 0, and SetCodePage ignores it.
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed) return 0;
            return m_FormatTable[iFld].Ccsid;
        }

        /// <summary>
        /// Set the code page of the field
        /// </summary>
        /// <param name="iFld">The field to set the code to</param>
        /// <param name="ccsid">The code page for the field</param>
        public void SetCodePage(int iFld, short ccsid)
        {
            if (iFld >= 0 && iFld < m_FieldFormatWordsUsed) m_FormatTable[iFld].Ccsid = ccsid;
        }


        /// <summary>
        /// Returns if the field is right to left
        /// </summary>
        /// <param name="fld">The field to check</param>
        /// <returns>True if it is, False if it isn't</returns>
        public bool IsRightToLeft(int fld)
        {
            if (fld < 0 || fld >= m_FieldFormatWordsUsed) return false;
            return m_FormatTable[fld].IsRightToLeft;
        }

        /// <summary>
        /// Sets the field as a right to left field
        /// </summary>
        /// <param name="fld">The field to check</param>
        /// <param name="rightToLeft">true if it is, false if it isn't</param>
        public void SetRightToLeft(int fld, bool rightToLeft)
        {
            if (fld >= 0 && fld < m_FieldFormatWordsUsed) m_FormatTable[fld].IsRightToLeft = rightToLeft;
        }
    }
}
