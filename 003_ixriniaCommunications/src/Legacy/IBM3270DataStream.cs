/*
 * Implements a terminal screen model on top of HostDataStream, turning inbound host buffers into
 * screen cells, fields and cursor moves, and key presses into outbound replies. Screen cells whose
 * value lies in 32–63 are treated as field attribute positions everywhere in this class. m_fft
 * holds the field table: createField adds entries while a write is parsed, and checkFieldLengths
 * sizes them once the write ends. write_structured_field splits a structured-field buffer and
 * hands each piece to an sf_ handler, and those handlers erase, resize or call ctlr_write. Most
 * methods take HostDataStream.Lock on this instance, and m_iWritepos is the shared position that
 * order handling, writec and newpos move.
 */
using ixrinia.Utilities;
using System.Runtime.InteropServices;

namespace ixrinia.Communications.Legacy
{
    public partial class IBM3270DataStream : HostDataStream
    {
        /// <summary>
        /// Runs the base key handling first, then maps selected key indices to an attention byte
        /// sent through sendaid. Indices 18–46, 49, 52 and 53 have a mapping. Indices 52 and 53
        /// send the same bytes as 24 and 25. Any other index, including 47, 48, 50 and 51, gets
        /// only the base handling.
        /// </summary>
        public unsafe override void ProcessKey(int iIdx)
        {
            using (new HostDataStream.Lock(this))
            {
                base.ProcessKey(iIdx);
                switch (iIdx)
                {
                    case 18:
                        this.sendaid(241);
                        break;
                    case 19:
                        this.sendaid(242);
                        break;
                    case 20:
                        this.sendaid(243);
                        break;
                    case 21:
                        this.sendaid(244);
                        break;
                    case 22:
                        this.sendaid(245);
                        break;
                    case 23:
                        this.sendaid(246);
                        break;
                    case 24:
                        this.sendaid(247);
                        break;
                    case 25:
                        this.sendaid(248);
                        break;
                    case 26:
                        this.sendaid(249);
                        break;
                    case 27:
                        this.sendaid(122);
                        break;
                    case 28:
                        this.sendaid(123);
                        break;
                    case 29:
                        this.sendaid(124);
                        break;
                    case 30:
                        this.sendaid(193);
                        break;
                    case 31:
                        this.sendaid(194);
                        break;
                    case 32:
                        this.sendaid(195);
                        break;
                    case 33:
                        this.sendaid(196);
                        break;
                    case 34:
                        this.sendaid(197);
                        break;
                    case 35:
                        this.sendaid(198);
                        break;
                    case 36:
                        this.sendaid(199);
                        break;
                    case 37:
                        this.sendaid(200);
                        break;
                    case 38:
                        this.sendaid(201);
                        break;
                    case 39:
                        this.sendaid(74);
                        break;
                    case 40:
                        this.sendaid(75);
                        break;
                    case 41:
                        this.sendaid(76);
                        break;
                    case 42:
                        this.sendaid(109);
                        break;
                    case 43:
                        this.sendaid(125);
                        break;
                    case 44:
                        this.sendaid(108);
                        break;
                    case 45:
                        this.sendaid(110);
                        break;
                    case 46:
                        this.sendaid(107);
                        break;
                    case 49:
                        this.sendaid(126);
                        break;
                    case 52:
                        this.sendaid(247);
                        break;
                    case 53:
                        this.sendaid(248);
                        break;
                }
            }
        }

        /// <summary>
        /// Moves the write position with wraparound on m_Client.ScreenSize rather than
        /// m_iRows*m_iCols. For a 1920-cell screen, 100 is stored as is and 1925 becomes 5. A
        /// negative position leaves m_iWritepos unchanged.
        /// </summary>
        public unsafe override void newpos(int pos)
        {
            using (new HostDataStream.Lock(this))
            {
                if (pos >= 0 && pos < m_Client.ScreenSize)
                {
                    m_iWritepos = pos;
                }
                else if (pos >= m_Client.ScreenSize)
                {
                    m_iWritepos = pos % m_Client.ScreenSize;
                }
            }
        }

        /// <summary>
        /// Records the attention byte, marks the operator status as updated and the stream as busy,
        /// and ends insert mode and the active field before sending modified fields.
        /// </summary>
        public unsafe override void sendaid(byte code)
        {
            using (new HostDataStream.Lock(this))
            {
                m_ucAid = code;
                m_bOIAUpdated = true;
                base.SetIsBusy(true);
                m_bActiveField = false;
                m_bInsert = false;
                // The last read command is 6 right after ctlr_write has processed a host write, so
                // the first argument to sendmodified depends on whether a write came in since the
                // last send. The command is reset to 0 afterwards, so a second key press without a
                // new write takes the other branch.
                int lastReadCommand = base.getLastReadCommand();
                if (lastReadCommand == 6)
                {
                    base.sendmodified(0, 1, 1, true);
                }
                else
                {
                    base.sendmodified(1, 1, 1, true);
                }
                base.setLastReadCommand(0);
            }
        }

        /// <summary>
        /// Sends the contents of field f, optionally preceded by its buffer address. The range
        /// starts at FieldStart and ends at FieldEnd minus one, which is treated as the last cell.
        /// For example, with start 80 and end 90 the last cell is 89, and 10 cells are sent.
        /// </summary>
        public unsafe override void sendfield(int f, [MarshalAs(UnmanagedType.U1)] bool convNulls, [MarshalAs(UnmanagedType.U1)] bool stripNulls, [MarshalAs(UnmanagedType.U1)] bool sendSBA)
        {
            using (new HostDataStream.Lock(this))
            {
                FieldFormatWordStruct fieldFormatWordStruct = default(FieldFormatWordStruct);
                int fieldStart = m_fft.FieldStart(f);
                if (sendSBA)
                {
                    this.sendSBA(fieldStart);
                }
                fieldFormatWordStruct = m_fft.FFW(f);
                int fieldEnd = m_fft.FieldEnd(f) - 1;
                // For shift-edit value 7 the last cell is never sent. If that cell holds 96, the
                // cell before it keeps its low four bits and takes 0xD in the upper bits, so 0xF5
                // becomes 0xD5.
                if (fieldFormatWordStruct.FieldShiftEdit == 7u)
                {
                    if (m_screen[fieldEnd] == 96)
                    {
                        ushort value = (ushort)(0xD0 | (m_screen[base.PrevPos(fieldEnd)] & 0xF));
                        m_screen[base.PrevPos(fieldEnd)] = value;
                    }
                    fieldEnd = base.PrevPos(fieldEnd);
                }
                // Trailing zero cells are trimmed by walking back from the end. The method returns
                // without sending data only when every cell from start to end is zero. If only the
                // first cell is nonzero, exactly one cell is sent.
                if (stripNulls && !base.transparentData(f) && m_screen[fieldEnd] == 0)
                {
                    do
                    {
                        if (fieldEnd == fieldStart)
                        {
                            return;
                        }
                        fieldEnd = base.PrevPos(fieldEnd);
                    }
                    while (m_screen[fieldEnd] == 0);
                }
                // The count passed to both senders is inclusive of both ends. Transparent-data
                // fields always go through sendscr, even when convNulls is set.
                if (convNulls && !base.transparentData(f))
                {
                    base.putcnvnull(fieldStart, fieldEnd - fieldStart + 1);
                }
                else
                {
                    base.sendscr(fieldStart, fieldEnd - fieldStart + 1, false, false);
                }
            }
        }

        /// <summary>
        /// Delegates directly to sendBuffAddr and does not take the lock itself.
        /// </summary>
        public unsafe override void sendSBA(int address)
        {
            this.sendBuffAddr(address);
        }

        /// <summary>
        /// Sends the bytes gathered in m_DSPTBuff, with m_iDSPTBuffLoc as the count, and flushes
        /// the client. It then resets the fill count to 0 so the next record starts at the front of
        /// the buffer.
        /// </summary>
        public unsafe override void sendEndRecord([MarshalAs(UnmanagedType.U1)] bool SetErrorFlag)
        {
            using (new HostDataStream.Lock(this))
            {
                this.SendToClient(m_DSPTBuff, m_iDSPTBuffLoc);
                m_Client.Flush();
                m_iDSPTBuffLoc = 0;
            }
        }

        /// <summary>
        /// Returns true unconditionally for this stream type.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override bool needSendFields()
        {
            return true;
        }

        /// <summary>
        /// Builds the reported terminal type from one of two Module1 members, chosen by whether the
        /// client reports CouldBe27x132.
        /// </summary>
        public unsafe override string getTerminalType()
        {
            using (new HostDataStream.Lock(this))
            {
                if (m_Client.CouldBe27x132)
                {
                    return new string(Module1.bz);
                }
                return new string(Module1.ce);
            }
        }

        /// <summary>
        /// Has an empty body, so special records produce no output from this stream.
        /// </summary>
        protected override void sendSpecialRecord(byte flags, byte[] pData, int iDataLen)
        {
        }

        /// <summary>
        /// Returns the next buffer address with wraparound on the current m_iRows by m_iCols size.
        /// On a 24x80 screen, 1919 becomes 0.
        /// </summary>
        private int incBA(int ba)
        {
            return (ba + 1) % (this.m_iRows * this.m_iCols);
        }

        /// <summary>
        /// Returns the previous buffer address with wraparound. On a 24x80 screen, 0 becomes 1919
        /// and 5 becomes 4.
        /// </summary>
        private int decBA(int ba)
        {
            int result;
            if (ba != 0)
            {
                result = ba - 1;
            }
            else
            {
                result = this.m_iRows * this.m_iCols - 1;
            }
            return result;
        }

        /// <summary>
        /// Parses one host write buffer. buf[0] is the command byte and is not inspected here.
        /// buf[1] is the control byte. The orders and data start at buf[2]. Buffers shorter than 2
        /// bytes only clear the busy state. A truncated order returns from the method straight
        /// away, which skips the control-byte processing, the status resets and the field sizing
        /// done after the loop.
        /// </summary>
        private unsafe void ctlr_write(byte* buf, int buflen, [MarshalAs(UnmanagedType.U1)] bool erase)
        {
            using (new HostDataStream.Lock(this))
            {
                base.SetIsBusy(false);
                if (buflen < 2)
                {
                    return;
                }

                // The three defaults are reset at the start of every write, so a default set by
                // one write never carries into the next.
                this.m_ucDefaultFg = 0;
                this.m_ucDefaultGr = 0;
                this.m_ucDefaultCs = 0;
                this.m_bTracePrimed = true;
                // The field table header is reset when erasing or when control bit 0x40 is set,
                // and the screen is cleared only when erasing. The reply mode is reset only when
                // both conditions hold.
                if (erase || (buf[1] & 0x40) != 0)
                {
                    if (erase)
                    {
                        base.ClearScreen();
                    }
                    FTHead head = default(FTHead);
                    base.FftSetHeader(head, '\a');
                }
                if ((buf[1] & 0x40) != 0 && erase)
                {
                    this.m_ucReplyMode = 0;
                }
                // Control bit 0x01 clears every modified-data tag in the field table.
                if ((buf[1] & 0x01) != 0)
                {
                    this.m_bScreenChanged = true;
                    this.m_fft.ClearAllMDT();
                }

                // lastWasOrder is false after a data byte, and lastTabWrapped is true after a
                // tab-like move wrapped to 0. Together they decide whether the byte-5 handling
                // pads the skipped cells with nulls.
                bool lastWasOrder = true;
                bool lastTabWrapped = false;
                byte* end = buf + buflen;
                for (byte* ptr = buf + 2; ptr < buf + buflen; ptr++)
                {
                    byte b = *ptr;
                    switch (b)
                    {
                        // A zero byte is written as 64, and it counts as data for the padding rule
                        // below.
                        case 0:
                            base.writec(64);
                            lastWasOrder = false;
                            lastTabWrapped = false;
                            break;
                        case 5:
                            {
                                if (this.m_screen[this.m_iWritepos] >= 32u && this.m_screen[this.m_iWritepos] <= 63u && (this.m_screen[this.m_iWritepos] & 0x20) == 0)
                                {
                                    int nextPos = this.m_iWritepos + 1;
                                    this.m_iWritepos = nextPos;
                                    this.newpos(nextPos);
                                    lastTabWrapped = false;
                                    lastWasOrder = true;
                                    break;
                                }
                                // next_unprotected returns 0 when no field qualifies. A target
                                // below the current position means the search wrapped, so the
                                // target is forced to 0.
                                int target = this.next_unprotected(this.m_iWritepos);
                                int current = this.m_iWritepos;
                                if (target < current)
                                {
                                    target = 0;
                                }
                                // When the previous byte was data or the last tab wrapped, the
                                // cells between the current position and the target are filled
                                // with nulls through writec. The target becomes m_iWritepos
                                // directly afterwards in either case.
                                if (!lastWasOrder || lastTabWrapped)
                                {
                                    if (current != target)
                                    {
                                        while (this.m_screen[current] < 32u || this.m_screen[this.m_iWritepos] > 63u)
                                        {
                                            base.writec(0);
                                            current = this.m_iWritepos;
                                            if (current == target)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (target == 0)
                                    {
                                        lastTabWrapped = true;
                                    }
                                }
                                this.m_iWritepos = target;
                                lastWasOrder = true;
                                break;
                            }
                        // Steps over the byte that follows and advances the write position by one
                        // cell without writing anything.
                        case 8:
                            ptr++;
                            this.newpos(this.m_iWritepos + 1);
                            lastWasOrder = false;
                            lastTabWrapped = false;
                            break;
                        // Each of these bytes moves the write position one cell forward without
                        // writing, and it counts as an order for the padding rule.
                        case 12:
                        case 13:
                        case 21:
                        case 25:
                        case 28:
                        case 30:
                        case 63:
                        case 255:
                            this.newpos(this.m_iWritepos + 1);
                            lastWasOrder = true;
                            lastTabWrapped = false;
                            break;
                        // This order needs the order byte plus a two-byte address. The address is
                        // decoded by IBM3270CodeTable.Decode and then passed through newpos, so an
                        // out-of-range value wraps instead of failing.
                        case 17:
                            {
                                if (end - ptr < 3)
                                {
                                    return;
                                }
                                ptr += 2;
                                int address = IBM3270CodeTable.Decode(*(ptr - 1), *ptr);
                                this.newpos(address);
                                lastWasOrder = true;
                                lastTabWrapped = false;
                                break;
                            }
                        // Clears input cells from the write position up to, but not including, the
                        // decoded end address, and rejects end addresses beyond the screen. If the
                        // end address equals the start, the do-while runs once round the whole
                        // screen.
                        case 18:
                            {
                                if (end - ptr < 3)
                                {
                                    return;
                                }
                                ptr += 2;
                                int endAddress = IBM3270CodeTable.Decode(*(ptr - 1), *ptr);
                                if (endAddress >= this.m_iRows * this.m_iCols)
                                {
                                    return;
                                }
                                int pos = this.m_iWritepos;
                                int attrPos = pos;
                                // Walks backwards to the attribute cell that governs the start
                                // position. If no attribute cell is found after a full lap (n
                                // reaches the screen size), the screen is treated as one
                                // unprotected area.
                                int n = 0;
                                while ((this.m_screen[attrPos] < 32u || this.m_screen[attrPos] > 63u) && n < this.m_iRows * this.m_iCols)
                                {
                                    attrPos = this.decBA(attrPos);
                                    n++;
                                }
                                bool unprotected = n == this.m_iRows * this.m_iCols || this.isUnprotectedAttr(attrPos);
                                this.m_bScreenChanged = true;
                                // Crossing an attribute cell switches the protection state to that
                                // field's. Only cells in unprotected fields are set to 0, and
                                // attribute cells themselves are never changed.
                                do
                                {
                                    if (this.m_screen[pos] >= 32u && this.m_screen[pos] <= 63u)
                                    {
                                        unprotected = this.isUnprotectedAttr(pos);
                                    }
                                    else if (unprotected)
                                    {
                                        this.m_screen[pos] = 0;
                                    }
                                    pos = this.incBA(pos);
                                }
                                while (pos != endAddress);
                                this.newpos(endAddress);
                                lastWasOrder = true;
                                lastTabWrapped = false;
                                break;
                            }
                        // Places the cursor at the write position and makes it the master
                        // insert-cursor address. Clearing m_bFindHome makes wcc use this address
                        // instead of searching for the first input field.
                        case 19:
                            base.SetCursor(this.m_iWritepos);
                            this.m_iMasterICaddr = this.m_iWritepos;
                            this.m_bFindHome = false;
                            lastWasOrder = true;
                            lastTabWrapped = false;
                            break;
                        // Takes one attribute byte and creates a field at the write position. The
                        // length argument counts the bytes after the attribute byte: with buflen
                        // 10 and ptr at buf+4, it is 10 + (−4) − 1 = 5, covering buf[5..9].
                        case 29:
                            if (end - ptr < 2)
                            {
                                return;
                            }
                            ptr++;
                            this.createField(ptr + 1, (int)(buflen + (buf - ptr) - 1), *ptr, 0, 0, false);
                            lastWasOrder = true;
                            lastTabWrapped = false;
                            break;
                        // Needs a type byte and a value byte, both of which are consumed. Type 65
                        // keeps the low three bits of the value as the default graphic attribute.
                        // Type 0 resets all three defaults. Type 67 sets the character-set default
                        // to 1 only for value 241. Type 66 and unknown types change nothing.
                        case 40:
                            {
                                if (end - ptr < 3)
                                {
                                    return;
                                }
                                ptr++;
                                byte attributeType = *ptr;
                                if (attributeType != 66)
                                {
                                    if (attributeType == 65)
                                    {
                                        this.m_ucDefaultGr = (byte)(*(ptr + 1) & 0x07);
                                    }
                                    else if (attributeType == 0)
                                    {
                                        this.m_ucDefaultFg = 0;
                                        this.m_ucDefaultGr = 0;
                                        this.m_ucDefaultCs = 0;
                                    }
                                    else if (attributeType == 67)
                                    {
                                        this.m_ucDefaultCs = (byte)((*(ptr + 1) == 241) ? 1 : 0);
                                    }
                                }
                                ptr++;
                                lastWasOrder = true;
                                lastTabWrapped = false;
                                break;
                            }
                        case 41:
                            {
                                if (end - ptr < 2)
                                {
                                    return;
                                }
                                // A count byte is followed by that many type/value pairs. The
                                // check requires all pairs to lie inside the buffer: with ptr on
                                // the count byte, end − ptr must exceed twice the count.
                                ptr++;
                                byte pairCount = *ptr;
                                if (end - ptr <= pairCount * 2)
                                {
                                    return;
                                }
                                byte fa = 0;
                                byte efaGr = 0;
                                bool allowDbcs = false;
                                for (uint remaining = pairCount; remaining > 0u; remaining--)
                                {
                                    ptr += 2;
                                    switch (*(ptr - 1))
                                    {
                                        case 192:
                                            fa = *ptr;
                                            break;
                                        // Value 244 on type 65 supplies 192 as the attribute byte
                                        // only when no type-192 pair has set one yet. A later
                                        // type-192 pair still overrides it, so the pair order
                                        // matters.
                                        case 65:
                                            efaGr = *ptr;
                                            if (efaGr == 244 && fa == 0)
                                            {
                                                fa = 192;
                                            }
                                            break;
                                        case 254:
                                            allowDbcs = (*ptr == 1);
                                            break;
                                    }
                                }
                                // Creates the field from the gathered values with efa_fg 0. ptr
                                // now sits on the last value byte, so the length counts only the
                                // bytes after the final pair.
                                this.createField(ptr + 1, (int)(buflen + (buf - ptr) - 1), fa, efaGr, 0, allowDbcs);
                                lastWasOrder = true;
                                lastTabWrapped = false;
                                break;
                            }
                        // Same count-and-pairs layout and bounds check as the order above. When
                        // the write position holds an attribute cell, the pairs are stepped over
                        // two bytes at a time without changing any state, and the position
                        // advances. Otherwise ptr skips all pairs at once.
                        case 44:
                            {
                                if (end - ptr < 2)
                                {
                                    return;
                                }
                                ptr++;
                                byte pairCount = *ptr;
                                if (end - ptr <= pairCount * 2)
                                {
                                    return;
                                }
                                if (this.m_screen[this.m_iWritepos] >= 32u && this.m_screen[this.m_iWritepos] <= 63u)
                                {
                                    if (pairCount == 0)
                                    {
                                        this.newpos(this.m_iWritepos + 1);
                                    }
                                    else
                                    {
                                        uint remaining = pairCount;
                                        do
                                        {
                                            ptr++;
                                            byte attributeType = *ptr;
                                            if (attributeType == 192)
                                            {
                                                ptr++;
                                            }
                                            else if (attributeType == 66)
                                            {
                                                ptr++;
                                            }
                                            else if (attributeType == 65)
                                            {
                                                ptr++;
                                            }
                                            else if (attributeType == 67)
                                            {
                                                ptr++;
                                            }
                                            else
                                            {
                                                ptr++;
                                            }
                                            remaining -= 1u;
                                        }
                                        while (remaining > 0u);
                                    }
                                    this.newpos(this.m_iWritepos + 1);
                                }
                                else
                                {
                                    ptr += pairCount * 2;
                                }
                                lastWasOrder = true;
                                lastTabWrapped = false;
                                break;
                            }
                        // Repeats one character up to a decoded stop address. It needs the order
                        // byte, a two-byte address and the character. If the character byte is 8,
                        // the byte after it is used instead, and that byte must lie inside the
                        // buffer.
                        case 60:
                            {
                                if (end - ptr < 4)
                                {
                                    return;
                                }
                                ptr += 2;
                                int stopAddress = IBM3270CodeTable.Decode(*(ptr - 1), *ptr);
                                ptr++;
                                if (*ptr == 8)
                                {
                                    ptr++;
                                    if (ptr >= end)
                                    {
                                        return;
                                    }
                                }
                                if (stopAddress >= this.m_iRows * this.m_iCols)
                                {
                                    return;
                                }
                                // When the stop address is at or behind the write position, the
                                // fill first runs until m_iWritepos reads 0 or the screen size,
                                // and then continues from there to the stop address.
                                if (stopAddress <= this.m_iWritepos)
                                {
                                    int pos;
                                    do
                                    {
                                        base.writec((ushort)(*ptr));
                                        pos = this.m_iWritepos;
                                    }
                                    while (pos < this.m_iRows * this.m_iCols && pos > 0);
                                }
                                // The do-while writes the character at least once before the
                                // position is compared with the stop address.
                                do
                                {
                                    base.writec((ushort)(*ptr));
                                }
                                while (this.m_iWritepos < stopAddress);
                                lastWasOrder = true;
                                lastTabWrapped = false;
                                break;
                            }
                        // Bytes of 64 and above are written as screen data, and 14 and 15 are also
                        // written. Other low bytes not handled above are dropped, but they still
                        // count as data for the padding rule.
                        default:
                            if (b >= 64)
                            {
                                base.writec((ushort)b);
                            }
                            else if (b == 14 || b == 15)
                            {
                                base.writec((ushort)b);
                            }
                            lastWasOrder = false;
                            lastTabWrapped = false;
                            break;
                    }
                }

                if (this.m_bWccKeyboardRestore)
                {
                    this.m_ucAid = 96;
                }
                // Applies the control byte only after all orders have been processed. It then
                // records last read command 6, which sendaid checks, and clears the busy and error
                // states.
                this.wcc(buf[1]);
                base.setLastReadCommand(6);
                this.m_bOIAUpdated = true;
                base.SetIsBusy(false);
                this.m_bSysReqSaveBusy = false;
                this.m_bCharWaiting = false;
                this.m_bKeyFail = false;
                this.m_bSysErr = false;
                this.m_bSysReqState = false;
                this.m_bInsert = false;
                this.m_bPreHelpErrorState = false;
                this.m_bMsgWait = false;
                // An erasing write with no orders, where buflen is 2, leaves the screen as one
                // field at position 0. convertAttributeTo5250 gives 58 for 196, and the field is
                // unprotected because bit 0x20 is clear. The write position is saved and restored
                // around it because createField writes the attribute at m_iWritepos.
                if (buflen == 2 && erase)
                {
                    int savedWritepos = this.m_iWritepos;
                    this.m_iWritepos = 0;
                    this.createField(null, this.m_iRows * this.m_iCols, 196, 0, 0, false);
                    this.m_iWritepos = savedWritepos;
                }

                // Sizes every field that this write created.
                this.checkFieldLengths();
            }
        }

        /// <summary>
        /// Empties the field table, then clears the data cells of certain fields on a formatted
        /// screen, or the whole screen otherwise. In both cases it finishes by passing key index 48
        /// through ProcessKey, which has no case for it here, so only the base handling runs.
        /// </summary>
        private void ctlr_erase_all_unprotected()
        {
            using (new HostDataStream.Lock(this))
            {
                base.FftClear();
                FTHead head = default(FTHead);
                base.FftSetHeader(head, '\a');
                base.SetIsBusy(false);
                this.m_bScreenChanged = true;
                if (this.m_bFormatted)
                {
                    // Looks for the first attribute cell. If a full lap finds none, baddr wraps to
                    // 0 and the walk starts there.
                    int baddr = 0;
                    while (this.m_screen[baddr] < 32u || this.m_screen[baddr] > 63u)
                    {
                        baddr = this.incBA(baddr);
                        if (baddr == 0)
                        {
                            break;
                        }
                    }
                    int sbaddr = baddr;
                    bool cursorSet = false;
                    // Visits fields one attribute cell at a time until it returns to the starting
                    // attribute. Fields whose attribute cell has bit 0x20 clear get their tag bit
                    // cleared and their data cells overwritten with nulls. Other fields are
                    // skipped. The cursor goes to the first data cell of the first cleared field,
                    // or to 0 if none was cleared.
                    do
                    {
                        if ((this.m_screen[baddr] & 0x20) == 0)
                        {
                            this.mdt_clear(baddr);
                            do
                            {
                                baddr = this.incBA(baddr);
                                if (!cursorSet)
                                {
                                    base.SetCursor(baddr);
                                    cursorSet = true;
                                }
                                if (this.m_screen[baddr] < 32u || this.m_screen[baddr] > 63u)
                                {
                                    this.m_iWritepos = baddr;
                                    base.writec(0);
                                }
                            }
                            while (this.m_screen[baddr] < 32u || this.m_screen[baddr] > 63u);
                        }
                        else
                        {
                            do
                            {
                                baddr = this.incBA(baddr);
                            }
                            while (this.m_screen[baddr] < 32u || this.m_screen[baddr] > 63u);
                        }
                    }
                    while (baddr != sbaddr);
                    if (!cursorSet)
                    {
                        base.SetCursor(0);
                    }
                }
                else
                {
                    this.ctlr_clear(true);
                }
                this.ProcessKey(48);
            }
        }

        /// <summary>
        /// Clears the screen and the field table, then switches size if the requested mode differs
        /// from the current one. alt selects m_iMaxRows by m_iMaxCols. Leaving alt selects 24x80
        /// only when the maximum exceeds it, so with a 24x80 maximum the size stays as it was.
        /// </summary>
        private void ctlr_erase([MarshalAs(UnmanagedType.U1)] bool alt)
        {
            using (new HostDataStream.Lock(this))
            {
                base.SetIsBusy(false);
                this.ctlr_clear(true);
                base.ClearScreen();
                base.FftClear();
                FTHead head = default(FTHead);
                base.FftSetHeader(head, '\a');
                if (alt != this.m_bScreenAlt)
                {
                    if (alt)
                    {
                        this.m_iRows = this.m_iMaxRows;
                        this.m_iCols = this.m_iMaxCols;
                    }
                    else if (this.m_iMaxRows > 24 || this.m_iMaxCols > 80)
                    {
                        this.m_iRows = 24;
                        this.m_iCols = 80;
                    }
                    this.m_bScreenAlt = alt;
                }
            }
        }

        /// <summary>
        /// Resets the screen buffer, the cursor, the write position, the formatted flag and the
        /// defaults. m_WTD_MC_addr is set to −1 and m_iSscpStart to 0.
        /// </summary>
        private void ctlr_clear([MarshalAs(UnmanagedType.U1)] bool can_snap)
        {
            using (new HostDataStream.Lock(this))
            {
                this.m_screen.Reset();
                this.m_bScreenChanged = true;
                this.m_WTD_MC_addr = -1;
                base.SetCursor(0);
                this.m_iWritepos = 0;
                this.m_bFormatted = false;
                this.m_ucDefaultFg = 0;
                this.m_ucDefaultGr = 0;
                this.m_iSscpStart = 0;
            }
        }

        /// <summary>
        /// Fills every cell with 64 and homes the cursor and write position, leaving the screen
        /// marked as unformatted.
        /// </summary>
        private void ctlr_blanks()
        {
            using (new HostDataStream.Lock(this))
            {
                this.m_screen.Fill(64);
                this.m_bScreenChanged = true;
                base.SetCursor(0);
                this.m_iWritepos = 0;
                this.m_bFormatted = false;
            }
        }

        /// <summary>
        /// Looks up the field starting after the attribute cell, passing position + 1 to Fld as
        /// elsewhere in this class. It returns true only if such a field exists and its Bypass bit
        /// is 0.
        /// </summary>
        private bool isUnprotectedAttr(int attrPos)
        {
            int field = this.m_fft.Fld((uint)(attrPos + 1));
            return field >= 0 && this.m_fft.FFW(field).Bypass == 0;
        }

        /// <summary>
        /// Clears only bit 0 of the attribute cell, so 59 becomes 58 and 58 is left as is.
        /// </summary>
        private void mdt_clear(int screenpos)
        {
            using (new HostDataStream.Lock(this))
            {
                if ((this.m_screen[screenpos] & 1) != 0)
                {
                    ushort value = (ushort)(this.m_screen[screenpos] & 0xFFFE);
                    this.m_screen[screenpos] = value;
                }
            }
        }

        /// <summary>
        /// Maps an attribute byte plus extended graphic and foreground values onto one screen
        /// attribute value. Display bits fa &amp; 0xC equal to 12 always give 47. Otherwise the
        /// base value is 32 when fa bit 0x20 is set and 58 when it is clear. Display bits 8 with no
        /// foreground give 34 or 40 instead. A listed foreground value replaces the base value.
        /// </summary>
        private int convertAttributeTo5250(byte fa, byte efa_gr, byte efa_fg)
        {
            using (new HostDataStream.Lock(this))
            {
                int display = fa & 0xC;
                if (display == 12)
                {
                    return 47;
                }
                bool isProtected = (fa & 0x20) != 0;
                byte attribute = (byte)(isProtected ? 32 : 58);
                if (display == 8 && efa_fg == 0)
                {
                    attribute = (byte)(isProtected ? 34 : 40);
                }
                else
                {
                    switch (efa_fg)
                    {
                        case 1:
                            attribute = 52;
                            break;
                        case 2:
                            attribute = 40;
                            break;
                        case 4:
                            attribute = 32;
                            break;
                        case 6:
                            attribute = 50;
                            break;
                        case 7:
                            attribute = 34;
                            break;
                        case 9:
                            attribute = 62;
                            break;
                        case 15:
                            attribute = 34;
                            break;
                    }
                }
                // Graphic value 244 adds 4 unless the low three bits are 3. For example, fa 0x60
                // with graphic 244 gives 32, and then 36.
                if (efa_gr == 244 && (attribute & 7) != 3)
                {
                    attribute = (byte)(attribute + 4);
                }
                return attribute;
            }
        }

        /// <summary>
        /// Builds the field format word from fa. Bit 0x10 selects shift edit 3. A zero fa or bit
        /// 0x20 sets Bypass, which makes the field protected for isUnprotectedAttr and
        /// next_unprotected. The field is registered one cell past the write position with length
        /// 1, and checkFieldLengths later fixes the real length.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool createField(byte* buf, int len, byte fa, byte efa_gr, byte efa_fg, [MarshalAs(UnmanagedType.U1)] bool allowDbcs)
        {
            using (new HostDataStream.Lock(this))
            {
                FieldFormatWordStruct fieldFormatWordStruct = default(FieldFormatWordStruct);
                FieldControlWordStruct fieldControlWordStruct = default(FieldControlWordStruct);
                SenseErrorCode senseErrorCode = default(SenseErrorCode);
                byte attribute = (byte)this.convertAttributeTo5250(fa, efa_gr, efa_fg);
                fieldFormatWordStruct.FieldShiftEdit = (((fa & 0x10) != 0) ? 3u : 0u);
                fieldFormatWordStruct.ModifiedDataTag = 0u;
                fieldFormatWordStruct.DupEnable = 0u;
                fieldFormatWordStruct.Bypass = ((fa == 0 || (fa & 0x20) != 0) ? 1u : 0u);
                fieldFormatWordStruct.codeid = 1u;
                fieldFormatWordStruct.RightAdjFill = 0u;
                fieldFormatWordStruct.MandatoryEnter = 0u;
                fieldFormatWordStruct.Reserved = 0u;
                fieldFormatWordStruct.MakeUpperCase = 0u;
                fieldFormatWordStruct.FieldExitRequired = 0u;
                fieldFormatWordStruct.AutoEnter = 0u;
                int field = base.addField(fieldFormatWordStruct, (uint)(this.m_iWritepos + 1), 1u, attribute, ref senseErrorCode);
                // The attribute is written at the write position even when addField fails, so the
                // screen shows the attribute although no field entry exists.
                base.writec((ushort)attribute);
                if (field == -1)
                {
                    return false;
                }
                if ((fa & 1) != 0)
                {
                    this.m_fft.SetMDT(field);
                }
                // The first field created while the master insert-cursor address is still 0 sets
                // that address to its first data cell.
                if (this.m_iMasterICaddr == 0)
                {
                    this.m_iMasterICaddr = this.m_iWritepos + 1;
                }

                fieldControlWordStruct.fcwType = 0u;
                fieldControlWordStruct.sequence = 0u;
                fieldControlWordStruct.codeid = 2u;
                FieldControlWord fcw = new FieldControlWord(fieldControlWordStruct);
                this.m_fft.AddFCW(field, fcw);
                // Every field gets one control word of type 0. With allowDbcs a second one of type
                // 2 and sequence 3 is added, reusing the same struct with codeid 2.
                if (allowDbcs)
                {
                    fieldControlWordStruct.fcwType = 2u;
                    fieldControlWordStruct.sequence = 3u;
                    FieldControlWord dbcsFcw = new FieldControlWord(fieldControlWordStruct);
                    this.m_fft.AddFCW(field, dbcsFcw);
                }
                return true;
            }
        }

        /// <summary>
        /// For each field, counts the cells from its start up to the next attribute cell or the end
        /// of the screen. That count becomes both the field length and the input length: a field
        /// starting at 81 with the next attribute at 91 gets length 10. Entries indexed between
        /// this field and the one found at the stop position are removed. The loop ends when
        /// NextField returns a negative index.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool checkFieldLengths()
        {
            using (new HostDataStream.Lock(this))
            {
                if (m_fft.Count == 0)
                {
                    return true;
                }
                int field = 0;
                do
                {
                    int fieldStart = m_fft.FieldStart(field);
                    int i = fieldStart;
                    while (i < m_Client.Rows * m_Client.Columns && (m_screen[i] < 32 || m_screen[i] >= 64))
                    {
                        ITelnetClient client = m_Client;
                        int columns = m_Client.Columns;
                        int rows = client.Rows;
                        if (i >= rows * columns)
                        {
                            break;
                        }
                        i++;
                    }
                    int length = i - fieldStart;
                    m_fft.SetFieldLength(field, length);
                    m_fft.SetFieldInputLength(field, length);
                    int nextField = m_fft.NextField(i);
                    int removeIndex = field + 1;
                    if (removeIndex < nextField)
                    {
                        do
                        {
                            m_fft.RemoveField(removeIndex);
                            removeIndex++;
                        }
                        while (removeIndex < nextField);
                    }
                    field = m_fft.NextField(i);
                }
                while (field >= 0);
                return true;
            }
        }

        /// <summary>
        /// Control bit 2 requests the alarm and bit 1 requests keyboard restore, so 0x06 sets both.
        /// The busy state is read before it is cleared, and that earlier value decides where the
        /// cursor goes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool wcc(byte cByte)
        {
            using (new HostDataStream.Lock(this))
            {
                this.m_bWccSoundAlarm = ((cByte & 4) >> 2) != 0;
                this.m_bWccKeyboardRestore = ((cByte & 2) >> 1) != 0;
                bool wasBusy = base.isBusy();
                if (!this.m_bPreHelpErrorState && base.isBusy())
                {
                    this.m_bOIAUpdated = true;
                    base.SetIsBusy(false);
                    this.m_bSysReqSaveBusy = false;
                }
                int cursor;
                // After a busy period the cursor moves either home or to the master insert-cursor
                // address. Home is the start of the first input field, or 0 if there is none.
                // Without a busy period the current cursor is kept.
                if (wasBusy)
                {
                    if (this.m_bFindHome)
                    {
                        int homePos;
                        int firstInput = this.m_fft.FirstInputField();
                        if (firstInput != -1)
                        {
                            homePos = this.m_fft.FieldStart(firstInput);
                        }
                        else
                        {
                            homePos = 0;
                        }
                        cursor = homePos;
                        this.m_iMasterICaddr = homePos;
                    }
                    else
                    {
                        cursor = this.m_iMasterICaddr;
                    }
                }
                else
                {
                    cursor = base.getCursor();
                }
                base.newCursor(cursor);
                if (this.m_bWccSoundAlarm)
                {
                    OnKeyAlarm((KeyAlarmType)1);
                }
            }
            return true;
        }

        /// <summary>
        /// Searches forward from the address after baddr0, with wraparound, for an attribute cell
        /// whose field has Bypass 0 and whose next cell is not another attribute. It returns that
        /// next cell, the field's first data cell. If a full lap finds none, it returns 0, the same
        /// value as a field at address 0.
        /// </summary>
        private int next_unprotected(int baddr0)
        {
            using (new HostDataStream.Lock(this))
            {
                int baddr = baddr0;
                do
                {
                    baddr = this.incBA(baddr);
                    if (this.m_screen[baddr] < 32u || this.m_screen[baddr] > 63u || this.m_fft.FFW(this.m_fft.Fld((uint)(baddr + 1))).Bypass != 0u)
                    {
                        continue;
                    }
                    int next = this.incBA(baddr);
                    if (this.m_screen[next] >= 32u && this.m_screen[next] <= 63u)
                    {
                        continue;
                    }
                    return next;
                }
                while (baddr != baddr0);
                return 0;
            }
        }

        /// <summary>
        /// Sends attention byte 96 with the cursor address, then the screen contents, and ends the
        /// record.
        /// </summary>
        private void sendSaveScreen()
        {
            using (new HostDataStream.Lock(this))
            {
                this.sendAIDaddr(96, base.getCursor());
                this.sendScreenContents();
                this.sendEndRecord(false);
            }
        }

        /// <summary>
        /// Writes an attribute description for the cell at pos into pData and returns the number of
        /// bytes written. An unprotected field gives 6 bytes: 41, count 2, a 65 pair and a 192
        /// pair. A protected cell, or one outside any field, gives 2 bytes: 29 and one value.
        /// Callers must provide room for 6 bytes.
        /// </summary>
        private unsafe int convertAttributeFrom5250(byte attr, byte* pData, int pos)
        {
            using (new HostDataStream.Lock(this))
            {
                int field = this.m_fft.Fld((uint)(pos + 1));
                FieldFormatWordStruct fieldFormatWordStruct = this.m_fft.FFW(field);
                int attributes = base.MapAttribute((char)attr) << 16;
                byte* ptr;
                if (field >= 0 && fieldFormatWordStruct.Bypass == 0u)
                {
                    *pData = 41;
                    ptr = pData + 1;
                    *ptr = 2;
                    ptr++;
                    *ptr = 65;
                    ptr++;
                    // The mapped attribute bits are checked in a fixed priority, and the first
                    // match picks the graphic value. When none match, the value is 240.
                    if ((attributes & 134217728) != 0)
                    {
                        *ptr = 241;
                        ptr++;
                    }
                    else if ((attributes & 33554432) != 0)
                    {
                        *ptr = 242;
                        ptr++;
                    }
                    else if ((attributes & 67108864) != 0)
                    {
                        *ptr = 244;
                        ptr++;
                    }
                    else
                    {
                        *ptr = 240;
                        ptr++;
                    }
                    *ptr = 192;
                    ptr++;
                    *ptr = (byte)((fieldFormatWordStruct.FieldShiftEdit != 5u) ? 201 : 217);
                    ptr++;
                }
                else
                {
                    *pData = 29;
                    ptr = pData + 1;
                    *ptr = (byte)((HostHelper.PS_COLOR((uint)attributes) != 2) ? 249 : 244);
                    ptr++;
                }
                return (int)(ptr - pData);
            }
        }

        /// <summary>
        /// Skips the command byte, then reads each structured field. A field starts with a
        /// big-endian two-byte length and has its ID at offset 2. For example, 00 04 03 00 is a
        /// 4-byte field with ID 3, handed to sf_erase_reset. Length 0 means the rest of the buffer.
        /// A length below 3 or beyond the remaining bytes stops parsing.
        /// </summary>
        private unsafe pds write_structured_field(byte* buf, int buflen)
        {
            using (new HostDataStream.Lock(this))
            {
                pds result = pds.PDS_OKAY_NO_OUTPUT;
                bool badCommand = false;
                byte* ptr = buf + 1;
                buflen--;
                if (buflen <= 0)
                {
                    return result;
                }
                do
                {
                    if (buflen < 2)
                    {
                        return (result == pds.PDS_OKAY_NO_OUTPUT) ? pds.PDS_BAD_CMD : result;
                    }
                    ushort fieldLength = (ushort)(*ptr * 256 + *(ptr + 1));
                    if (fieldLength == 0)
                    {
                        fieldLength = (ushort)buflen;
                    }
                    if (fieldLength < 3)
                    {
                        return (result == pds.PDS_OKAY_NO_OUTPUT) ? pds.PDS_BAD_CMD : result;
                    }
                    if (fieldLength > buflen)
                    {
                        return (result == pds.PDS_OKAY_NO_OUTPUT) ? pds.PDS_BAD_CMD : result;
                    }
                    pds status;
                    switch (*(ptr + 2))
                    {
                        case 1:
                            status = this.sf_read_part(ptr, fieldLength);
                            break;
                        case 3:
                            status = this.sf_erase_reset(ptr, fieldLength);
                            break;
                        case 9:
                            status = this.sf_set_reply_mode(ptr, fieldLength);
                            break;
                        case 12:
                            status = this.sf_create_partition(ptr, fieldLength);
                            break;
                        case 64:
                            status = this.sf_outbound_ds(ptr, fieldLength);
                            break;
                        default:
                            status = pds.PDS_BAD_CMD;
                            break;
                    }
                    // Statuses at or above PDS_OKAY_NO_OUTPUT are merged into the result with
                    // bitwise OR, so one output-producing field marks the whole buffer. Lower
                    // statuses only record that a bad field occurred.
                    if (status >= pds.PDS_OKAY_NO_OUTPUT)
                    {
                        result |= status;
                    }
                    else
                    {
                        badCommand = true;
                    }
                    ptr += fieldLength;
                    buflen -= fieldLength;
                }
                while (buflen > 0);
                // A bad field yields PDS_BAD_CMD only if no field produced anything beyond
                // no-output. Otherwise the merged result wins.
                if (!badCommand)
                {
                    return result;
                }
                if (result != pds.PDS_OKAY_NO_OUTPUT)
                {
                    return result;
                }
                return pds.PDS_BAD_CMD;
            }
        }

        /// <summary>
        /// Accepts only a 4-byte field. Type byte 0 erases to the normal size and 128 erases to the
        /// alternate size. Any other value is rejected.
        /// </summary>
        private unsafe pds sf_erase_reset(byte* buf, int buflen)
        {
            using (new HostDataStream.Lock(this))
            {
                if (buflen != 4)
                {
                    return pds.PDS_BAD_CMD;
                }
                int type = (int)buf[3];
                if (type == 0)
                {
                    this.ctlr_erase(false);
                    return pds.PDS_OKAY_NO_OUTPUT;
                }
                if (type == 128)
                {
                    this.ctlr_erase(true);
                    return pds.PDS_OKAY_NO_OUTPUT;
                }
                return pds.PDS_BAD_CMD;
            }
        }

        /// <summary>
        /// Requires at least 5 bytes and partition byte 0. Only modes 0, 1 and 2 are stored in
        /// m_ucReplyMode, and anything else is rejected without changing it.
        /// </summary>
        private unsafe pds sf_set_reply_mode(byte* buf, int buflen)
        {
            using (new HostDataStream.Lock(this))
            {
                if (buflen < 5)
                {
                    return pds.PDS_BAD_CMD;
                }
                if (buf[3] != 0)
                {
                    return pds.PDS_BAD_CMD;
                }
                byte mode = buf[4];
                if (mode == 0 || mode == 1 || mode == 2)
                {
                    this.m_ucReplyMode = mode;
                    return pds.PDS_OKAY_NO_OUTPUT;
                }
                return pds.PDS_BAD_CMD;
            }
        }

        /// <summary>
        /// Requires partition byte 0. The command byte at offset 4 selects the action. ctlr_write
        /// receives the bytes from that command byte onward, so it sees the command at [0] and the
        /// control byte at [1]. A 5-byte field has no control byte, so writing is skipped for it.
        /// </summary>
        private unsafe pds sf_outbound_ds(byte* buf, int buflen)
        {
            using (new HostDataStream.Lock(this))
            {
                if (buflen < 5)
                {
                    return pds.PDS_BAD_CMD;
                }
                if (buf[3] != 0)
                {
                    return pds.PDS_BAD_CMD;
                }
                byte* ptr = buf + 4;
                switch (*ptr)
                {
                    case 111:
                        this.ctlr_erase_all_unprotected();
                        break;
                    // These two commands erase with the current alternate-size state before
                    // writing, so the screen size is kept.
                    case 126:
                        this.ctlr_erase(this.m_bScreenAlt);
                        if (buflen > 5)
                        {
                            this.ctlr_write(ptr, buflen - 4, true);
                        }
                        break;
                    case 241:
                        if (buflen > 5)
                        {
                            this.ctlr_write(ptr, buflen - 4, false);
                        }
                        break;
                    case 245:
                        this.ctlr_erase(this.m_bScreenAlt);
                        if (buflen > 5)
                        {
                            this.ctlr_write(ptr, buflen - 4, true);
                        }
                        break;
                    default:
                        return pds.PDS_BAD_CMD;
                }
                return pds.PDS_OKAY_NO_OUTPUT;
            }
        }

        /// <summary>
        /// Checks only the optional partition byte and the flags byte. The upper nibble of the
        /// flags must be 0 or 2 and the lower nibble at most 2. The only effect is homing the
        /// cursor and the write position.
        /// </summary>
        private unsafe pds sf_create_partition(byte* buf, int buflen)
        {
            using (new HostDataStream.Lock(this))
            {
                if (buflen > 3 && buf[3] != 0)
                {
                    return pds.PDS_BAD_CMD;
                }
                if (buflen > 4)
                {
                    byte flags = buf[4];
                    byte partitionType = (byte)(flags >> 4);
                    if (partitionType != 0 && partitionType != 2)
                    {
                        return pds.PDS_BAD_CMD;
                    }
                    if ((flags & 0xF) > 2)
                    {
                        return pds.PDS_BAD_CMD;
                    }
                }
                base.SetCursor(0);
                this.m_iWritepos = 0;
                return pds.PDS_OKAY_NO_OUTPUT;
            }
        }

        /// <summary>
        /// Sends the pending record and then marks the stream busy.
        /// </summary>
        private void query_reply_end()
        {
            using (new HostDataStream.Lock(this))
            {
                this.sendEndRecord(false);
                base.SetIsBusy(true);
            }
        }

        /// <summary>
        /// Converts a status to a readable label, using "Unknown" for any other value, and writes
        /// it to the debug trace.
        /// </summary>
        private void TraceStatus(pds status)
        {
            using (new HostDataStream.Lock(this))
            {
                string text = "Unknown";
                switch (status)
                {
                    case pds.PDS_BAD_ADDR:
                        text = "Bad address";
                        break;
                    case pds.PDS_BAD_CMD:
                        text = "Bad command";
                        break;
                    case pds.PDS_OKAY_NO_OUTPUT:
                        text = "Okay; No output";
                        break;
                    case pds.PDS_OKAY_OUTPUT:
                        text = "Okay; Has output";
                        break;
                }
                DebugSingleton.Trace((LogCategory)4096, "IBM3270DataStream status: {0}", new object[]
                {
                    text
                });
            }
        }

        private int m_iModelNum;

        /// <summary>
        /// True while the alternate screen size is in use. Only ctlr_erase changes it.
        /// </summary>
        private bool m_bScreenAlt;

        private bool m_bAltBuffer;

        /// <summary>
        /// When false, erasing the unprotected fields clears the whole screen instead. ctlr_clear
        /// and ctlr_blanks reset it.
        /// </summary>
        private bool m_bFormatted;

        private bool m_bScreenChanged;

        private int m_iFirstChanged;

        private int m_iLastChanged;

        /// <summary>
        /// Holds the mode accepted by sf_set_reply_mode. An erasing write with control bit 0x40
        /// resets it to 0.
        /// </summary>
        private byte m_ucReplyMode;

        private bool m_bTracePrimed;

        /// <summary>
        /// Defaults set by the byte-40 order. They are reset at the start of every write and by
        /// ctlr_clear.
        /// </summary>
        private byte m_ucDefaultFg;

        private byte m_ucDefaultGr;

        private byte m_ucDefaultCs;

        private int m_iSscpStart;

        /// <summary>
        /// Set from control bit 1 by wcc, and read after the order loop of the next write.
        /// </summary>
        private bool m_bWccKeyboardRestore;

        private bool m_bWccSoundAlarm;

        private bool m_bQrInProgress;

        /// <summary>
        /// Outgoing record bytes. m_iDSPTBuffLoc is the fill count that sendEndRecord sends and
        /// then resets.
        /// </summary>
        private unsafe byte* m_DSPTBuff;

        private int m_iDSPTBuffLoc;

        private unsafe byte* m_pOb;

        private unsafe byte* m_inBuff;

        private ushort m_bufferLengthReceived;

        /// <summary>
        /// Current screen dimensions, used for address wraparound and range checks in the order
        /// handling.
        /// </summary>
        private int m_iRows;
        private int m_iCols;
        /// <summary>
        /// Alternate screen size used by ctlr_erase when alt is requested.
        /// </summary>
        private int m_iMaxRows;
        private int m_iMaxCols;
        private int m_iOvRows;
        private int m_iOvCols;
    }
}
