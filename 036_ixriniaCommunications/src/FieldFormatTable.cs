/*
 * Keeps an ordered table of up to 1024 screen fields. Each field has a start offset, an end, an
 * input length, an attribute byte, a format word, up to eight control words, a code page and a
 * direction flag. AddField keeps entries sorted by start offset: it trims any earlier field that
 * runs past the new start and shifts later entries up, and RemoveField shifts them back down. Fld,
 * NextField and PreviousField depend on that order. A master modified-data flag sits beside the
 * per-field flags, and AddField and SetMDT raise it when they store a set field flag.
 */
namespace ixrinia.Communications
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using Utilities;

    public class FieldFormatTable : ICloneable
    {
        /// <summary>
        /// Capacity of the table; AddField reports FieldFormatTableOverflow instead of growing past
        /// it.
        /// </summary>
        public const int FFWS_MAX = 1024;

        /// <summary>
        /// A struct kept in an array, so members are changed in place through m_FormatTable[i];
        /// changing a copied-out entry would leave the table untouched.
        /// </summary>
        private struct FormatTableEntry
        {
            public const int FCWS_MAX = 8;

            public uint FieldStart;

            public uint FieldEnd;

            public uint InputLength;

            public byte FieldAttr;

            public FieldFormatWordStruct Ffw;

            /// <summary>
            /// How many Fcws slots are filled, from 0 to FCWS_MAX; FCW and NextFieldInSequence read
            /// only that many.
            /// </summary>
            public int FcwsUsed;

            public short Ccsid;

            public bool IsRightToLeft;

            private FieldControlWordStruct[] m_Fcws;
            /// <summary>
            /// Created on first read. Reading it through an array element stores the new array in
            /// that element, so each entry owns its own array and the shifts in AddField,
            /// RemoveField and Clone copy contents between arrays instead of sharing them.
            /// </summary>
            public FieldControlWordStruct[] Fcws
            {
                get { return m_Fcws ?? (m_Fcws = new FieldControlWordStruct[FCWS_MAX]); }
            }
        }

        /// <summary>
        /// Only the first m_FieldFormatWordsUsed slots are live, and they stay sorted by
        /// FieldStart; slots past that count keep stale data until overwritten.
        /// </summary>
        private readonly FormatTableEntry[] m_FormatTable = new FormatTableEntry[FFWS_MAX];

        private int m_FieldFormatWordsUsed;

        /// <summary>
        /// Read by MasterMDT; SetMasterMDTCleanup rebuilds it from the field flags and Clear resets
        /// it to false.
        /// </summary>
        private bool m_MasterModifiedDataTag; // iSeries MDT that can be set/reset
                                              // independantly of the field MDTs

        // ------------------------------------ PROPERTIES -------------------------------------

        public int Count => m_FieldFormatWordsUsed;

        /// <summary>
        /// Builds a FieldInfo snapshot of one entry, with Length taken as FieldEnd minus
        /// FieldStart, so start 80 and end 100 give Length 20. Only an index at or past Count is
        /// checked here; a negative index reaches the array and throws there.
        /// </summary>
        public FieldInfo this[int index]
        {
            get
            {
                if (index >= Count)
                    throw new IndexOutOfRangeException();

                FormatTableEntry field = m_FormatTable[index];

                int start = (int)field.FieldStart;
                int end = (int)field.FieldEnd;

                var fieldInfo = new FieldInfo { Start = start, Length = (end - start), InputLength = (int)field.InputLength, CCSID = field.Ccsid, Ffw = new FieldFormatWord(field.Ffw), IsRightToLeft = field.IsRightToLeft };

                int fcwNumber = 0;
                fieldInfo.FcwDBCS = null;
                // Walks the control words from the first while their codeid is 2 and keeps the
                // first one whose fcwType is 2 as FcwDBCS; it stays null if none qualifies before
                // the walk stops.
                for (var fldFcw = FCW(index, fcwNumber); 2 == fldFcw.codeid; fldFcw = FCW(index, ++fcwNumber))
                {
                    if (2 == fldFcw.fcwType)
                    {
                        fieldInfo.FcwDBCS = new FieldControlWord(fldFcw);
                        break;
                    }
                }

                return fieldInfo;
            }
        }

        // ------------------------------------ METHODS ---------------------------------------

        public int AddField(FieldFormatWord ffw, uint iFldStart, uint iFldLen, byte fieldAttr)
        {
            SenseErrorCode senseInfo;
            return AddField(ffw, iFldStart, iFldLen, fieldAttr, out senseInfo);
        }

        /// <summary>
        /// Returns the index of the field starting at iFldStart, or -1 with
        /// FieldFormatTableOverflow when the table is full. A field that already starts there only
        /// gets its format word replaced, keeping its length, attribute and control words.
        /// </summary>
        public int AddField(FieldFormatWord ffw, uint iFldStart, uint iFldLen, byte fieldAttr, out SenseErrorCode senseInfo)
        {
            int iFld = FldExact(iFldStart);

            if (-1 != iFld)
            {
                m_FormatTable[iFld].Ffw = ffw.Ffw;
                if (ffw.Ffw.ModifiedDataTag == 1)
                    SetMasterMDT();
                senseInfo = SenseErrorCode.Proper;
                return iFld;
            }

            int insert;
            // Scans for the first entry starting at or after iFldStart, which becomes the insert
            // point. An earlier entry whose end lies past the new start is cut back: start 10, end
            // 15 with a new field at 12 becomes end 11.
            for (insert = 0; insert < m_FieldFormatWordsUsed; insert++)
            {
                if (m_FormatTable[insert].FieldStart < iFldStart)
                {
                    if (m_FormatTable[insert].FieldEnd > iFldStart)
                        m_FormatTable[insert].FieldEnd = iFldStart - 1;
                }
                else
                {
                    // Exact matches were handled above, so this entry starts later; it and every
                    // entry after it move up one slot to open the insert slot.
                    if (m_FieldFormatWordsUsed < FFWS_MAX)
                    {
                        // Shift other FieldInfos in array to make room
                        for (int i = m_FieldFormatWordsUsed; i > insert; i--)
                        {
                            m_FormatTable[i].FieldStart = m_FormatTable[i - 1].FieldStart;
                            m_FormatTable[i].FieldEnd = m_FormatTable[i - 1].FieldEnd;
                            m_FormatTable[i].InputLength = m_FormatTable[i - 1].InputLength;
                            m_FormatTable[i].FieldAttr = m_FormatTable[i - 1].FieldAttr;
                            m_FormatTable[i].Ffw = m_FormatTable[i - 1].Ffw;
                            m_FormatTable[i].FcwsUsed = m_FormatTable[i - 1].FcwsUsed;
                            m_FormatTable[i].Ccsid = m_FormatTable[i - 1].Ccsid;
                            m_FormatTable[i].IsRightToLeft = m_FormatTable[i - 1].IsRightToLeft;
                            // Copies the control word contents into the next entry's own array
                            // rather than handing over the reference.
                            m_FormatTable[i - 1].Fcws.CopyTo(m_FormatTable[i].Fcws, 0);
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

            // Reached when the scan ran past every entry of a full table without finding a later
            // start, so the new field would land beyond the last slot.
            if (insert >= FFWS_MAX)
            {
                senseInfo = SenseErrorCode.FieldFormatTableOverflow;
                return -1;
            }

            // Increment number of fields before adding this one
            m_FieldFormatWordsUsed++;

            m_FormatTable[insert].FieldStart = iFldStart;
            // FieldEnd is start plus length, so FieldLength later returns iFldLen, and InputLength
            // starts equal to it.
            m_FormatTable[insert].FieldEnd = iFldStart + iFldLen;
            m_FormatTable[insert].InputLength = iFldLen;

            m_FormatTable[insert].FieldAttr = fieldAttr;
            m_FormatTable[insert].Ffw = ffw.Ffw;

            // Every member is reset here because the slot may still hold a stale or shifted
            // entry's data.
            m_FormatTable[insert].Ccsid = 0;
            m_FormatTable[insert].IsRightToLeft = false;

            if (ffw.Ffw.ModifiedDataTag == 1)
                SetMasterMDT();

            m_FormatTable[insert].FcwsUsed = 0;
            // Only the first FcwsUsed words are ever read, but all eight are reset to the Null
            // word so no old control words linger in the slot.
            for (int i = 0; i < FormatTableEntry.FCWS_MAX; i++)
            {
                m_FormatTable[insert].Fcws[i] = FieldControlWordStruct.Null;
            }

            senseInfo = SenseErrorCode.Proper;
            return insert;
        }

        public int AddFCW(int iFld, FieldControlWord fcw)
        {
            SenseErrorCode senseInfo;
            return AddFCW(iFld, fcw, out senseInfo);
        }

        /// <summary>
        /// Appends a control word to field iFld and returns 0, or -1 when the word is rejected. An
        /// out-of-range index returns 0 with Proper and stores nothing. Once FCWS_MAX words are
        /// held, further ones are not stored but are still checked.
        /// </summary>
        public int AddFCW(int iFld, FieldControlWord fcw, out SenseErrorCode senseInfo)
        {
            senseInfo = SenseErrorCode.Proper;

            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
                return 0;

            if (m_FormatTable[iFld].FcwsUsed < FormatTableEntry.FCWS_MAX)
                m_FormatTable[iFld].Fcws[m_FormatTable[iFld].FcwsUsed++] = fcw.Fcw;

            // Check for Conditional NL
            if (fcw.Fcw.fcwType == 31)
            {
                if (fcw.Fcw.sequence != 0xA0 && fcw.Fcw.sequence != 0x40)
                {
                    senseInfo = SenseErrorCode.InvalidStartFieldAttribute;
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Empties the table by count only; AddField rewrites every member of a slot it reuses, so
        /// the old data never surfaces.
        /// </summary>
        public void Clear()
        {
            m_MasterModifiedDataTag = false;
            m_FieldFormatWordsUsed = 0;
        }

        public void ClearAllMDT()
        {
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
                m_FormatTable[i].Ffw.ModifiedDataTag = 0;
            m_MasterModifiedDataTag = true;
        }

        /// <summary>
        /// Clears the field flag only on fields whose Bypass bit is 0 and leaves the master flag as
        /// it was.
        /// </summary>
        public void ClearNonBypassMDT()
        {
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                if (0 == m_FormatTable[i].Ffw.Bypass)
                    m_FormatTable[i].Ffw.ModifiedDataTag = 0;
            }
        }

        /// <summary>
        /// Copies the count, the master flag and each live entry into a new table. Control word
        /// arrays are copied by content, so later changes to the clone do not reach this table.
        /// </summary>
        public virtual object Clone()
        {
            var table = new FieldFormatTable { m_FieldFormatWordsUsed = m_FieldFormatWordsUsed, m_MasterModifiedDataTag = m_MasterModifiedDataTag };

            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                table.m_FormatTable[i].FieldStart = m_FormatTable[i].FieldStart;
                table.m_FormatTable[i].FieldEnd = m_FormatTable[i].FieldEnd;
                table.m_FormatTable[i].InputLength = m_FormatTable[i].InputLength;
                table.m_FormatTable[i].FieldAttr = m_FormatTable[i].FieldAttr;
                table.m_FormatTable[i].Ffw = m_FormatTable[i].Ffw;
                table.m_FormatTable[i].FcwsUsed = m_FormatTable[i].FcwsUsed;
                table.m_FormatTable[i].Ccsid = m_FormatTable[i].Ccsid;
                table.m_FormatTable[i].IsRightToLeft = m_FormatTable[i].IsRightToLeft;
                m_FormatTable[i].Fcws.CopyTo(table.m_FormatTable[i].Fcws, 0);
            }

            return table;
        }

        /// <summary>
        /// Returns a copy of the field's format word, or FieldFormatWordStruct.Null for a bad
        /// index; changing the copy does not change the table.
        /// </summary>
        public FieldFormatWordStruct FFW(int iFld)
        {
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
                return FieldFormatWordStruct.Null;

            return m_FormatTable[iFld].Ffw;
        }

        /// <summary>
        /// Returns FieldControlWordStruct.Null when either index is out of range, including a slot
        /// at or past FcwsUsed, so callers can read words by number without their own bounds
        /// checks.
        /// </summary>
        public FieldControlWordStruct FCW(int iFld, int fcwNumber)
        {
            if ((iFld >= 0 && iFld < m_FieldFormatWordsUsed) && (fcwNumber >= 0 && fcwNumber < m_FormatTable[iFld].FcwsUsed))
            {
                return m_FormatTable[iFld].Fcws[fcwNumber];
            }
            return FieldControlWordStruct.Null;
        }

        /// <summary>
        /// Returns the first field whose range holds offset, counting both FieldStart and FieldEnd
        /// as inside, or -1 when none does. For a field at 10 with length 5, offsets 10 through 15
        /// match.
        /// </summary>
        public int Fld(uint offset)
        {
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                if (m_FormatTable[i].FieldStart <= offset && m_FormatTable[i].FieldEnd >= offset)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Matches only a field that starts exactly at offset; AddField uses this to tell an update
        /// from an insert.
        /// </summary>
        public int FldExact(uint offset)
        {
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                if (m_FormatTable[i].FieldStart == offset)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// An out-of-range index yields the fallback byte 0x20 instead of throwing.
        /// </summary>
        public byte FieldAttr(int iFld)
        {
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
                return 0x20;

            return m_FormatTable[iFld].FieldAttr;
        }

        public int FieldStart(int index)
        {
            if (index < 0 || index >= m_FieldFormatWordsUsed)
                return -1;
            return (int)m_FormatTable[index].FieldStart;
        }

        public int FieldEnd(int index)
        {
            if (index < 0 || index >= m_FieldFormatWordsUsed)
                return -1;
            return (int)m_FormatTable[index].FieldEnd;
        }

        public int FieldLength(int index)
        {
            if (index < 0 || index >= m_FieldFormatWordsUsed)
                return 0;
            return (int)(m_FormatTable[index].FieldEnd - m_FormatTable[index].FieldStart);
        }

        /// <summary>
        /// Moves FieldEnd to FieldStart plus iLength and leaves InputLength and neighbouring
        /// entries as they were. Returns false only for a bad index.
        /// </summary>
        public bool SetFieldLength(int iFld, int iLength)
        {
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
                return false;

            if ((int)(m_FormatTable[iFld].FieldEnd - m_FormatTable[iFld].FieldStart) == iLength)
                return true;

            m_FormatTable[iFld].FieldEnd = m_FormatTable[iFld].FieldStart + (uint)iLength;
            return true;
        }

        public int FieldInputLength(int index)
        {
            if (index < 0 || index >= m_FieldFormatWordsUsed)
                return 0;
            return (int)m_FormatTable[index].InputLength;
        }

        /// <summary>
        /// Changes only the input length; the field's extent in FieldStart and FieldEnd stays the
        /// same.
        /// </summary>
        public bool SetFieldInputLength(int iFld, int iLength)
        {
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
                return false;

            m_FormatTable[iFld].InputLength = (uint)iLength;
            return true;
        }

        /// <summary>
        /// Returns null when no field holds offset, else the indexer's snapshot of the first field
        /// that does.
        /// </summary>
        public FieldInfo FindFieldInfoByOffset(uint offset)
        {
            int position = Fld(offset);

            if (position < 0 || position >= Count)
                return null;

            return this[position];
        }

        /// <summary>
        /// Returns the first field in start order whose Bypass bit is 0, or -1 when every field is
        /// bypassed or the table is empty.
        /// </summary>
        public int FirstInputField()
        {
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                if (m_FormatTable[i].Ffw.Bypass == 0)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Because entries are sorted by start, the first one starting after cursor is the nearest
        /// following field. Returns -1 when the cursor is at or past the last start.
        /// </summary>
        public int NextField(int cursor)
        {
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                if ((int)m_FormatTable[i].FieldStart > cursor)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// A control word of type 0 overrides the order: its sequence value is 1-based, so 3 yields
        /// index 2, and 255 yields -1. Without such a word the next index follows, or -1 from the
        /// last field. iFld must be a live index, since the loop reads the entry before any check.
        /// </summary>
        public int NextFieldInSequence(int iFld)
        {
            // See if there is a "jump" defined in currrent field
            for (var i = 0; i < m_FormatTable[iFld].FcwsUsed; i++)
            {
                FieldControlWordStruct fcw = m_FormatTable[iFld].Fcws[i];
                if (fcw.fcwType == 0)
                {
                    if (fcw.sequence != 255)
                        return (int)fcw.sequence - 1;
                    return -1;
                }
            }

            if (iFld < Count - 1)
                return iFld + 1;

            return -1;
        }

        /// <summary>
        /// Scans backward for the last field starting before cursor minus 1 and wraps to the last
        /// field when none does. With starts 5, 20 and 40, cursor 22 gives index 1 but cursor 21
        /// gives index 0, since 20 is not below 20. An empty table gives -1.
        /// </summary>
        public int PreviousField(int cursor)
        {
            for (int i = m_FieldFormatWordsUsed - 1; i >= 0; i--)
            {
                if ((int)m_FormatTable[i].FieldStart < cursor - 1)
                    return i;
            }

            return m_FieldFormatWordsUsed - 1;
        }

        /// <summary>
        /// Shifts every later entry down one slot over the removed one. Returns false for an empty
        /// table or a bad index; the slot just past the new count keeps stale data.
        /// </summary>
        public bool RemoveField(int field)
        {
            int count = m_FieldFormatWordsUsed;

            if (count == 0)
                return false;

            if (field < 0 || field >= count)
                return false;

            m_FieldFormatWordsUsed--;

            for (int i = field; i < count - 1; i++)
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
        /// Sets the field flag and the master flag together; an out-of-range index changes neither.
        /// </summary>
        public void SetMDT(int iFld)
        {
            if (iFld >= 0 && iFld < m_FieldFormatWordsUsed)
            {
                m_FormatTable[iFld].Ffw.ModifiedDataTag = 1;
                m_MasterModifiedDataTag = true;
            }
        }

        public bool MasterMDT()
        {
            return m_MasterModifiedDataTag;
        }

        public void SetMasterMDT()
        {
            m_MasterModifiedDataTag = true;
        }

        /// <summary>
        /// Rebuilds the master flag from the fields: it starts false and becomes true if any live
        /// field has its flag at 1.
        /// </summary>
        public void SetMasterMDTCleanup()
        {
            m_MasterModifiedDataTag = false;
            for (int i = 0; i < m_FieldFormatWordsUsed; i++)
            {
                if (m_FormatTable[i].Ffw.ModifiedDataTag == 1)
                    SetMasterMDT();
            }
        }

        /// <summary>
        /// 0 is both the value AddField stores for a new field and the value returned for a bad
        /// index.
        /// </summary>
        public short CodePage(int iFld)
        {
            if (iFld < 0 || iFld >= m_FieldFormatWordsUsed)
                return 0;
            return m_FormatTable[iFld].Ccsid;
        }

        public void SetCodePage(int iFld, short ccsid)
        {
            if (iFld >= 0 && iFld < m_FieldFormatWordsUsed)
            {
                m_FormatTable[iFld].Ccsid = ccsid;
            }
        }

        public bool IsRightToLeft(int fld)
        {
            if (fld < 0 || fld >= m_FieldFormatWordsUsed)
                return false;
            return m_FormatTable[fld].IsRightToLeft;
        }

        public void SetRightToLeft(int fld, bool rightToLeft)
        {
            if (fld >= 0 && fld < m_FieldFormatWordsUsed)
            {
                m_FormatTable[fld].IsRightToLeft = rightToLeft;
            }
        }
    }
}
