using System.Runtime.InteropServices;
using ixrinia.Utilities;
using ixrinia.CommunicationsX;

namespace ixrinia.Communications
{
    public partial class IBM3270DataStream : HostDataStream
    {
        
        /// <summary>
        /// With disposing true, the managed cleanup runs first, and base.Dispose(true) sits in a
        /// finally block so the base class is still cleaned up if DisposeManaged throws. With
        /// false, as from a finalizer, only the base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeManaged();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        
        /// <summary>
        /// Current number of rows. Multiplied by m_iCols, it is the buffer size that incBA and
        /// decBA wrap at and that the erase-to and repeat-to orders check addresses against. newpos
        /// and checkFieldLengths use the client's own size instead.
        /// </summary>
        private int m_iRows;
        
        private int m_iCols;
        
        /// <summary>
        /// Alternate screen size. ctlr_erase(true) copies it into m_iRows and m_iCols.
        /// </summary>
        private int m_iMaxRows;
        
        private int m_iMaxCols;
        
        private int m_iOvRows;
        
        private int m_iOvCols;
        
        private int m_iModelNum;
        
        /// <summary>
        /// Whether the alternate size is active. ctlr_erase changes the row and column counts only
        /// when it is asked for the other mode, and sf_outbound_ds passes this value back in to
        /// keep the current size.
        /// </summary>
        private bool m_bScreenAlt;
        
        private bool m_bAltBuffer;
        
        /// <summary>
        /// ctlr_erase_all_unprotected scans attributes only when this is true and otherwise clears
        /// the whole screen. ctlr_clear and ctlr_blanks set it to false.
        /// </summary>
        private bool m_bFormatted;
        
        /// <summary>
        /// Set to true whenever a method here rewrites screen bytes or clears modified flags.
        /// </summary>
        private bool m_bScreenChanged;
        
        private int m_iFirstChanged;
        
        private int m_iLastChanged;
        
        /// <summary>
        /// Reply mode from sf_set_reply_mode, always 0, 1 or 2. ctlr_write resets it to 0 when an
        /// erasing write also has bit 64 set in its control byte.
        /// </summary>
        private byte m_ucReplyMode;
        
        private bool m_bTracePrimed;
        
        /// <summary>
        /// Default foreground, graphics and character-set values set by the set-attribute order in
        /// ctlr_write. They are reset at the start of every write, and ctlr_clear resets the first
        /// two.
        /// </summary>
        private byte m_ucDefaultFg;
        
        private byte m_ucDefaultGr;
        
        private byte m_ucDefaultCs;
        
        private int m_iSscpStart;
        
        /// <summary>
        /// Taken from bit 2 of the last control byte processed by wcc. ctlr_write reads it before
        /// it calls wcc for the current record.
        /// </summary>
        private bool m_bWccKeyboardRestore;
        
        /// <summary>
        /// Taken from bit 4 of the last control byte. When it is set, wcc raises the key alarm.
        /// </summary>
        private bool m_bWccSoundAlarm;
        
        private bool m_bQrInProgress;
        
        private unsafe byte* m_pOb;
        
        private unsafe byte* m_inBuff;
        
        private ushort m_bufferLengthReceived;
        
        private void DisposeManaged()
        {
        }
        
        /// <summary>
        /// Runs the base key handling first, then turns selected key indices into AID bytes through
        /// sendaid. Any index not listed below, such as 48, which ctlr_erase_all_unprotected passes
        /// in, gets only the base handling.
        /// </summary>
        public override void ProcessKey(int iIdx)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                base.ProcessKey(iIdx);
                switch (iIdx)
                {
                    // Indices 18 to 26 send the consecutive bytes 0xF1 to 0xF9, so index 20 sends
                    // 0xF3.
                    case 18:
                    {
                        this.sendaid((byte)0xF1);
                        break;
                    }

                    case 19:
                    {
                        this.sendaid((byte)0xF2);
                        break;
                    }

                    case 20:
                    {
                        this.sendaid((byte)0xF3);
                        break;
                    }

                    case 21:
                    {
                        this.sendaid((byte)0xF4);
                        break;
                    }

                    case 22:
                    {
                        this.sendaid((byte)0xF5);
                        break;
                    }

                    case 23:
                    {
                        this.sendaid((byte)0xF6);
                        break;
                    }

                    case 24:
                    {
                        this.sendaid((byte)0xF7);
                        break;
                    }

                    case 25:
                    {
                        this.sendaid((byte)0xF8);
                        break;
                    }

                    case 26:
                    {
                        this.sendaid((byte)0xF9);
                        break;
                    }

                    // Indices 27 to 29 send 0x7A, 0x7B and 0x7C.
                    case 27:
                    {
                        this.sendaid((byte)0x7A);
                        break;
                    }

                    case 28:
                    {
                        this.sendaid((byte)0x7B);
                        break;
                    }

                    case 29:
                    {
                        this.sendaid((byte)0x7C);
                        break;
                    }

                    // Indices 30 to 38 send 0xC1 to 0xC9 in order, so index 34 sends 0xC5.
                    case 30:
                    {
                        this.sendaid((byte)0xC1);
                        break;
                    }

                    case 31:
                    {
                        this.sendaid((byte)0xC2);
                        break;
                    }

                    case 32:
                    {
                        this.sendaid((byte)0xC3);
                        break;
                    }

                    case 33:
                    {
                        this.sendaid((byte)0xC4);
                        break;
                    }

                    case 34:
                    {
                        this.sendaid((byte)0xC5);
                        break;
                    }

                    case 35:
                    {
                        this.sendaid((byte)0xC6);
                        break;
                    }

                    case 36:
                    {
                        this.sendaid((byte)0xC7);
                        break;
                    }

                    case 37:
                    {
                        this.sendaid((byte)0xC8);
                        break;
                    }

                    case 38:
                    {
                        this.sendaid((byte)0xC9);
                        break;
                    }

                    // Indices 39 to 41 send 0x4A to 0x4C.
                    case 39:
                    {
                        this.sendaid((byte)0x4A);
                        break;
                    }

                    case 40:
                    {
                        this.sendaid((byte)0x4B);
                        break;
                    }

                    case 41:
                    {
                        this.sendaid((byte)0x4C);
                        break;
                    }

                    // Indices 42 to 46 map to bytes that are not consecutive, so each one must be
                    // kept as listed.
                    case 42:
                    {
                        this.sendaid((byte)0x6D);
                        break;
                    }

                    case 43:
                    {
                        this.sendaid((byte)0x7D);
                        break;
                    }

                    case 44:
                    {
                        this.sendaid((byte)0x6C);
                        break;
                    }

                    case 45:
                    {
                        this.sendaid((byte)0x6E);
                        break;
                    }

                    case 46:
                    {
                        this.sendaid((byte)0x6B);
                        break;
                    }

                    // Indices 47, 48, 50 and 51 have no case, so they send nothing from this
                    // method.
                    case 49:
                    {
                        this.sendaid((byte)0x7E);
                        break;
                    }

                    // Indices 52 and 53 send the same bytes as indices 24 and 25.
                    case 52:
                    {
                        this.sendaid((byte)0xF7);
                        break;
                    }

                    case 53:
                    {
                        this.sendaid((byte)0xF8);
                        break;
                    }

                }
            }
        }
        
        /// <summary>
        /// Positions from 0 up to ScreenSize minus 1 are stored as given. Larger values wrap by
        /// modulo: with ScreenSize 1920, a position of 1925 becomes 5. A negative position falls
        /// into the empty branch and leaves m_iWritepos unchanged.
        /// </summary>
        public override void newpos(int pos)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                if ((pos >= 0) && (pos < this.m_Client.ScreenSize))
                {
                    this.m_iWritepos = pos;
                }
                else if (pos < this.m_Client.ScreenSize)
                {
                }
                else
                {
                    this.m_iWritepos = pos % this.m_Client.ScreenSize;
                }
            }
        }
        
        /// <summary>
        /// Records the AID and marks the status area as updated, sets busy, and ends field entry
        /// and insert mode before it sends the modified fields.
        /// </summary>
        protected override void sendaid(byte code)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                this.m_ucAid = code;
                this.m_bOIAUpdated = true;
                this.SetIsBusy(true);
                this.m_bActiveField = false;
                this.m_bInsert = false;
                // ctlr_write leaves LastReadCommand at 6, so only the first AID after a host write
                // passes false as the first argument. The reset to 0 below makes later AIDs take
                // the true branch.
                if (this.LastReadCommand != 6)
                {
                    this.sendmodified(true, true, true, true);
                }
                else
                {
                    this.sendmodified(false, true, true, true);
                }
                this.LastReadCommand = 0;
            }
        }
        
        /// <summary>
        /// Sends the bytes of field f from its first position to the position before FieldEnd. It
        /// may first send a buffer address for the field start, and it may trim the field's end
        /// before sending the contents raw or with nulls converted.
        /// </summary>
        protected unsafe override void sendfield(int f, [MarshalAs(UnmanagedType.U1)] bool convNulls, [MarshalAs(UnmanagedType.U1)] bool stripNulls, [MarshalAs(UnmanagedType.U1)] bool sendSBA)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                FieldFormatWordStruct fld;
                int endpos;
                int startpos = this.m_fft.FieldStart(f);
                if (sendSBA)
                {
                    this.sendSBA(startpos);
                }
                fld = this.m_fft.FFW(f);
                endpos = (this.m_fft.FieldEnd(f) - 1);
                // For shift edit 7, the field's last position is left out of the send. If that
                // position holds 96, the low four bits of the byte before it are kept and 208 is
                // ORed in first.
                if (fld.FieldShiftEdit == 7)
                {
                    if (this.m_screen[endpos] == 96)
                    {
                        this.m_screen[this.PrevPos(endpos)] = (byte)((this.m_screen[this.PrevPos(endpos)] & 15) | 208);
                    }
                    endpos = this.PrevPos(endpos);
                }
                // Trailing zero bytes are trimmed by walking backward from the end. A field that
                // is zero back to its start sends nothing more and returns, even when its buffer
                // address has already been sent.
                if (stripNulls && !this.transparentData(f) && (this.m_screen[endpos] == 0))
                {
                    do
                    {
                        if (endpos == startpos)
                        {
                            return;
                        }
                        endpos = this.PrevPos(endpos);
                    }
                    while (this.m_screen[endpos] == 0);
                }
                // The length is inclusive. For example, start 100 with a trimmed end of 104 sends
                // 5 bytes.
                if ((convNulls && !this.transparentData(f)))
                {
                    this.putcnvnull(startpos, ((endpos - startpos) + 1));
                }
                else
                {
                    this.sendscr(startpos, ((endpos - startpos) + 1), false, false);
                }
            }
        }
        
        protected override void sendSBA(int address)
        {
            this.sendBuffAddr(address);
        }
        
        /// <summary>
        /// Sends the bytes collected so far in m_DSPTBuff, flushes the client, and resets the fill
        /// position to 0 so the next record starts at the beginning of the buffer.
        /// </summary>
        protected unsafe override void sendEndRecord([MarshalAs(UnmanagedType.U1)] bool SetErrorFlag)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                this.SendToClient(this.m_DSPTBuff, this.m_iDSPTBuffLoc);
                this.m_Client.Flush();
                this.m_iDSPTBuffLoc = 0;
            }
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool needSendFields()
        {
            return true;
        }
        
        /// <summary>
        /// Chooses between two module strings depending on whether the client reports that it could
        /// run at the larger screen size.
        /// </summary>
        public override unsafe string getTerminalType()
        {
            using (new HostDataStreamBase.Lock(this))
            {
                if (this.m_Client.CouldBe27x132)
                {
                    return new string(Module1.et);
                }
                return new string(Module1.ey);
            }
        }
        
        protected unsafe override void sendSpecialRecord(byte flags, byte[] pData, int iDataLen)
        {
        }
        
        /// <summary>
        /// Steps one position forward and wraps at rows times columns. With 24 by 80, position 1919
        /// goes to 0.
        /// </summary>
        private int incBA(int ba)
        {
            return ((ba + 1) 
                        % (this.m_iRows * this.m_iCols));
        }
        
        /// <summary>
        /// Steps one position back, and position 0 wraps to the last position, which is 1919 for 24
        /// by 80.
        /// </summary>
        private int decBA(int ba)
        {
            if ((ba != 0))
            {
                return (ba - 1);
            }
            else
            {
                return ((this.m_iRows * this.m_iCols) - 1);
            }
        }
        
        /// <summary>
        /// buf[0] is the command byte and buf[1] is the control byte that wcc applies at the end,
        /// so the orders start at buf[2]. Records shorter than 2 bytes are dropped before any state
        /// changes. An order whose operands run past the end returns at once, which skips the wcc
        /// step and the field re-measuring.
        /// </summary>
        private unsafe void ctlr_write(byte* buf, int buflen, [MarshalAs(UnmanagedType.U1)] bool erase)
        {
            byte order;
            bool lastCmd;
            bool lastZpt;
            byte* p;
            byte* end;
            using (new HostDataStreamBase.Lock(this))
            {
                this.SetIsBusy(false);
                if ((buflen < 2))
                {
                    return;
                }
                end = (buf + buflen);
                // The default attributes belong to a single write, so they go back to 0 before the
                // orders are read.
                this.m_ucDefaultFg = 0;
                this.m_ucDefaultGr = 0;
                this.m_ucDefaultCs = 0;
                this.m_bTracePrimed = true;
                if (erase)
                {
                    this.ClearScreen();
                }
                // Either an erase or bit 64 of the control byte resets the field table header, but
                // the reply mode is cleared only when both are present.
                if (erase || ((buf[1] & 64) != 0))
                {
                    this.FftSetHeader(this.m_FTHeader, (char)7);
                }
                if ((((buf[1] & 64) != 0) 
                            && (erase != false)))
                {
                    this.m_ucReplyMode = 0;
                }
                // Bit 1 of the control byte clears the modified flag of every field before any new
                // fields are created.
                if (((buf[1] & 1) != 0))
                {
                    this.m_bScreenChanged = true;
                    this.m_fft.ClearAllMDT();
                }
                // lastCmd records whether the previous item was an order rather than a character.
                // lastZpt records whether the last tab-style order landed on address 0. The
                // order-5 case uses both flags to decide whether to null-fill.
                lastCmd = true;
                lastZpt = false;
                for (p = (buf + 2); p < (buf + buflen); p = (p + 1))
                {
                    order = *p;
                    switch (order)
                    {
                        // These control bytes take a buffer position but write nothing into it, so
                        // the write position only advances.
                        case 255:
                        case 12:
                        case 13:
                        case 21:
                        case 25:
                        case 28:
                        case 30:
                        case 63:
                        {
                            this.newpos((this.m_iWritepos + 1));
                            lastCmd = true;
                            lastZpt = false;
                            break;
                        }

                        // A 0 byte is stored as 64 and counts as character data for the order-5
                        // logic.
                        case 0:
                        {
                            this.writec(64);
                            lastCmd = false;
                            lastZpt = false;
                            break;
                        }

                        // If the current position holds an attribute byte in the range 32 to 63
                        // with bit 32 clear, the order steps one position. Otherwise it moves to
                        // the first data position of the next unprotected field. A result that
                        // wrapped behind the current position becomes 0.
                        case 5:
                        {
                            if (((this.m_screen[this.m_iWritepos] >= 32) 
                                        && (this.m_screen[this.m_iWritepos] <= 63)) 
                                        && ((this.m_screen[this.m_iWritepos] & 32) == 0))
                            {
                                int nextPos = (this.m_iWritepos + 1);
                                this.m_iWritepos = nextPos;
                                this.newpos(nextPos);
                                lastZpt = false;
                                lastCmd = true;
                            }
                            else
                            {
                                int nextAddr = this.next_unprotected(this.m_iWritepos);
                                int startAddr = this.m_iWritepos;
                                if ((nextAddr < startAddr))
                                {
                                    nextAddr = 0;
                                }
                                // After character data, or after an earlier wrap to 0, the order
                                // writes zeros from the write position until it meets an attribute
                                // byte or reaches the target. For example, from position 10 with a
                                // target of 40 and no attribute in between, positions 10 to 39 are
                                // zeroed.
                                if (((lastCmd == false) 
                                            || lastZpt))
                                {
                                    if ((startAddr != nextAddr))
                                    {
                                        while ((this.m_screen[this.m_iWritepos] < 32) 
                                                    || (this.m_screen[this.m_iWritepos] > 63))
                                        {
                                            this.writec(0);
                                            if ((this.m_iWritepos == nextAddr))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if ((nextAddr == 0))
                                    {
                                        lastZpt = true;
                                    }
                                }
                                else
                                {
                                    lastZpt = false;
                                }
                                this.m_iWritepos = nextAddr;
                                lastCmd = true;
                            }
                            break;
                        }

                        // Consumes the byte that follows the order without looking at it and
                        // advances one position.
                        case 8:
                        {
                            p = (p + 1);
                            this.newpos((this.m_iWritepos + 1));
                            lastCmd = false;
                            lastZpt = false;
                            break;
                        }

                        // Needs two address bytes after the order. IBM3270CodeTable.Decode
                        // combines the high and low bytes into a buffer address, and newpos wraps
                        // any value past the screen size.
                        case 17:
                        {
                            if (((end - p) < 3))
                            {
                                return;
                            }
                            p = (p + 2);
                            byte addrLow = *p;
                            byte addrHigh = *(p - 1);
                            int bufferAddr = IBM3270CodeTable.Decode(addrHigh, addrLow);
                            this.newpos(bufferAddr);
                            lastCmd = true;
                            lastZpt = false;
                            break;
                        }

                        // Zeros the non-attribute bytes of unprotected fields from the write
                        // position up to the decoded address, but not at it. An address at or past
                        // rows times columns abandons the rest of the record.
                        case 18:
                        {
                            if (((end - p) < 3))
                            {
                                return;
                            }
                            p = (p + 2);
                            byte addrLow = *p;
                            byte addrHigh = *(p - 1);
                            int eraseTo = IBM3270CodeTable.Decode(addrHigh, addrLow);
                            if ((eraseTo >= (this.m_iRows * this.m_iCols)))
                            {
                                return;
                            }
                            int pos = this.m_iWritepos;
                            int size = (this.m_iRows * this.m_iCols);
                            int attrPos = pos;
                            int n = 0;
                            // Scans backward, at most one full screen, for the attribute byte that
                            // governs the starting position. When no attribute exists at all, n
                            // reaches size and the area is treated as unprotected.
                            while (((this.m_screen[attrPos] < 32) 
                                        || (this.m_screen[attrPos] > 63)) 
                                        && (n < size))
                            {
                                attrPos = this.decBA(attrPos);
                                n = (n + 1);
                            }
                            bool unprot = ((n == size) || this.isUnprotectedAttr(attrPos));
                            this.m_bScreenChanged = true;
                            // The unprotected state is updated at each attribute byte passed on
                            // the way. If the target equals the start, the loop goes once around
                            // the whole buffer.
                            do
                            {
                                if (((this.m_screen[pos] >= 32) 
                                            && (this.m_screen[pos] <= 63)))
                                {
                                    unprot = this.isUnprotectedAttr(pos);
                                }
                                else if (unprot)
                                {
                                    this.m_screen[pos] = 0;
                                }
                                pos = this.incBA(pos);
                            }
                            while ((pos != eraseTo));
                            this.newpos(eraseTo);
                            lastCmd = true;
                            lastZpt = false;
                            break;
                        }

                        // Puts the cursor at the write position and also records it as the
                        // insert-cursor address. Clearing m_bFindHome makes wcc use this address
                        // instead of looking for the first input field.
                        case 19:
                        {
                            this.SetCursor(this.m_iWritepos);
                            this.m_iMasterICaddr = this.m_iWritepos;
                            this.m_bFindHome = false;
                            lastCmd = true;
                            lastZpt = false;
                            break;
                        }

                        // Reads one attribute byte and creates a field there. The length passed is
                        // the number of bytes after that attribute byte. createField stores the
                        // converted attribute and moves the write position on.
                        case 29:
                        {
                            if (((end - p) < 2))
                            {
                                return;
                            }
                            p = (p + 1);
                            this.createField((p + 1), (int)(buflen + (buf - p) - 1), *p, 0, 0, false);
                            lastCmd = true;
                            lastZpt = false;
                            break;
                        }

                        // Reads a type byte and a value byte. Type 65 keeps the low three bits of
                        // the value as the default graphics value, type 0 resets all three
                        // defaults, type 67 selects character set 1 only for value 0xF1, and type
                        // 66 is ignored. Two operand bytes are always consumed.
                        case 40:
                        {
                            if (((end - p) < 3))
                            {
                                return;
                            }
                            p = (p + 1);
                            order = *p;
                            if ((order != 66))
                            {
                                if ((order == 65))
                                {
                                    this.m_ucDefaultGr = ((byte)(*(p + 1) & 7));
                                }
                                else if ((order == 0))
                                {
                                    this.m_ucDefaultFg = 0;
                                    this.m_ucDefaultGr = 0;
                                    this.m_ucDefaultCs = 0;
                                }
                                else if ((order == 67))
                                {
                                    int charSet = (*(p + 1) == 0xF1) ? 1 : 0;
                                    this.m_ucDefaultCs = ((byte)(charSet));
                                }
                            }
                            p = (p + 1);
                            lastCmd = true;
                            lastZpt = false;
                            break;
                        }

                        // Reads a pair count, then type and value pairs. There must be more than
                        // twice the count of bytes left after the count byte, or the record is
                        // abandoned.
                        case 41:
                        {
                            if (((end - p) < 2))
                            {
                                return;
                            }
                            p = (p + 1);
                            byte pairCount = *p;
                            if (((end - p) <= (((int)pairCount) * 2)))
                            {
                                return;
                            }
                            byte fa = 0;
                            byte efaGr = 0;
                            bool allowDbcs = false;
                            int count = ((int)pairCount);
                            if ((0 < count))
                            {
                                uint remaining = ((uint)(count));
                                do
                                {
                                    p = (p + 2);
                                    byte attrType = *(p - 1);
                                    // Type 0xC0 gives the base attribute. Type 65 gives the
                                    // graphics value, and 0xF4 also gives a base attribute of 0xC0
                                    // when none has been seen yet. Type 0xFE enables double-byte
                                    // input when its value is 1. A later 0xC0 pair replaces an
                                    // earlier one.
                                    if ((attrType == 0xC0))
                                    {
                                        fa = *p;
                                    }
                                    else if ((attrType == 65))
                                    {
                                        order = *p;
                                        efaGr = order;
                                        if (((order == 0xF4) 
                                                    && (fa == 0)))
                                        {
                                            fa = 0xC0;
                                        }
                                    }
                                    else if ((attrType == 0xFE))
                                    {
                                        allowDbcs = (*p == 1);
                                    }
                                    
                                    remaining = (remaining - 1);
                                }
                                while (remaining > 0);
                            }
                            // Length example: with buflen 10 and p at buf+5, the field receives 4
                            // as the count of remaining bytes.
                            this.createField((p + 1), (int)(buflen + (buf - p) - 1), fa, efaGr, 0, allowDbcs);
                            lastCmd = true;
                            lastZpt = false;
                            break;
                        }

                        // The pair list is only skipped and the stored attributes are not changed.
                        // When the write position holds an attribute byte, the pairs are stepped
                        // over two bytes at a time and the position advances by one. Otherwise the
                        // pairs are skipped and the position stays where it is.
                        case 44:
                        {
                            if (((end - p) < 2))
                            {
                                return;
                            }
                            p = (p + 1);
                            byte pairCount = *p;
                            if (((end - p) <= (((int)pairCount) * 2)))
                            {
                                return;
                            }
                            if (((this.m_screen[this.m_iWritepos] >= 32) 
                                        && (this.m_screen[this.m_iWritepos] <= 63)))
                            {
                                if ((pairCount == 0))
                                {
                                    this.newpos((this.m_iWritepos + 1));
                                }
                                else
                                {
                                    int count = ((int)pairCount);
                                    if ((0 < count))
                                    {
                                        uint remaining = ((uint)(count));
                                        do
                                        {
                                            p = (p + 1);
                                            order = *p;
                                            if ((order == 0xC0))
                                            {
                                                p = (p + 1);
                                            }
                                            else if ((order == 66))
                                            {
                                                p = (p + 1);
                                            }
                                            else if ((order == 65))
                                            {
                                                p = (p + 1);
                                            }
                                            else if ((order == 67))
                                            {
                                                p = (p + 1);
                                            }
                                            else
                                            {
                                                p = (p + 1);
                                            }
                                            
                                            remaining = (remaining - 1);
                                        }
                                        while (remaining > 0);
                                    }
                                }
                                this.newpos((this.m_iWritepos + 1));
                            }
                            else
                            {
                                int count = ((int)pairCount);
                                p = (p + (count * 2));
                            }
                            lastCmd = true;
                            lastZpt = false;
                            break;
                        }

                        // Needs a two-byte address followed by the character to repeat. A byte of
                        // 8 before the character is skipped. An address at or past rows times
                        // columns, or a record with no character left, ends processing.
                        case 60:
                        {
                            if (((end - p) < 4))
                            {
                                return;
                            }
                            p = (p + 2);
                            byte addrLow = *p;
                            byte addrHigh = *(p - 1);
                            int repeatTo = IBM3270CodeTable.Decode(addrHigh, addrLow);
                            p = (p + 1);
                            if ((*p == 8))
                            {
                                p = (p + 1);
                            }
                            if ((p >= end))
                            {
                                return;
                            }
                            if ((repeatTo >= (this.m_iRows * this.m_iCols)))
                            {
                                return;
                            }
                            // When the target is at or before the write position, the first loop
                            // fills to the end of the buffer until the position comes back to 0,
                            // and the second loop then fills up to the target. For example, in 24
                            // by 80 from 1900 to a target of 5, the first loop fills 1900 to 1919
                            // and the second fills 0 to 4.
                            if ((repeatTo <= this.m_iWritepos))
                            {
                                int pos;
                                do
                                {
                                    this.writec(*p);
                                    pos = this.m_iWritepos;
                                }
                                while (((pos 
                                            < (this.m_iRows * this.m_iCols)) 
                                            && (0 < pos)));
                            }
                            do
                            {
                                this.writec(*p);
                            }
                            while ((this.m_iWritepos < repeatTo));
                            lastCmd = true;
                            lastZpt = false;
                            break;
                        }

                        // Bytes of 64 and above, plus 14 and 15, are stored as characters. Other
                        // values below 64 are dropped without moving the write position.
                        default:
                        {
                            if ((order >= 64))
                            {
                                this.writec(order);
                            }
                            else if (((order == 14) 
                                        || (order == 15)))
                            {
                                this.writec(order);
                            }
                            lastCmd = false;
                            lastZpt = false;
                            break;
                        }

                    }
                }
                // This flag still holds the value from the previous control byte, because wcc for
                // this record runs only afterward.
                if ((this.m_bWccKeyboardRestore != false))
                {
                    this.m_ucAid = 0x60;
                }
                // The control byte is applied after the orders, so any insert-cursor address set
                // by this record is there for wcc to use.
                this.wcc(buf[1]);
                this.LastReadCommand = 6;
                this.m_bOIAUpdated = true;
                this.SetIsBusy(false);
                this.m_bSysReqSaveBusy = false;
                this.m_bCharWaiting = false;
                this.m_bKeyFail = false;
                this.m_bSysErr = false;
                this.m_bSysReqState = false;
                this.m_bInsert = false;
                this.m_bPreHelpErrorState = false;
                this.m_bMsgWait = false;
                // An erasing write with no orders leaves one field covering the whole buffer, with
                // its attribute at position 0. Attribute 0xC4 has bit 32 clear, so the field is
                // unprotected, and it converts to the stored value 0x3A. The write position is
                // restored afterward.
                if (((buflen == 2) 
                            && (erase != false)))
                {
                    int savedPos = this.m_iWritepos;
                    this.m_iWritepos = 0;
                    this.createField(null, (this.m_iRows * this.m_iCols), 0xC4, 0, 0, false);
                    this.m_iWritepos = savedPos;
                }
                // Fields created or overwritten by this record get their lengths recomputed from
                // where the attribute bytes now sit.
                this.checkFieldLengths();
            }
        }
        
        /// <summary>
        /// Empties the field table and resets its header. On a formatted screen it then zeros
        /// unprotected data and clears modified flags, working only from the attribute bytes on the
        /// screen. It finishes by running the base key handling for index 48.
        /// </summary>
        private unsafe void ctlr_erase_all_unprotected()
        {
            bool cursorSet;
            byte attr;
            using (new HostDataStreamBase.Lock(this))
            {
                this.FftClear();
                this.FftSetHeader(this.m_FTHeader, (char)7);
                this.SetIsBusy(false);
                this.m_bScreenChanged = true;
                if (this.m_bFormatted)
                {
                    cursorSet = false;
                    attr = (byte)this.m_screen[0];
                    int size = (this.m_iRows * this.m_iCols);
                    int start = 0;
                    // The walk starts at the first attribute byte so that every data byte is
                    // reached after the attribute that governs it. It goes once around the buffer
                    // and stops when it returns to that byte.
                    while ((start < size) 
                                && ((this.m_screen[start] < 32) 
                                || (this.m_screen[start] > 63)))
                    {
                        start = (start + 1);
                    }
                    if ((start < size))
                    {
                        int pos = start;
                        bool unprot = false;
                        do
                        {
                            if (((this.m_screen[pos] >= 32) 
                                        && (this.m_screen[pos] <= 63)))
                            {
                                // An attribute counts as unprotected when its bit 32 is clear. Its
                                // low bit, the modified flag, is cleared as well.
                                unprot = ((this.m_screen[pos] & 32) == 0);
                                if (unprot)
                                {
                                    this.mdt_clear(pos);
                                }
                            }
                            else if (unprot)
                            {
                                // The cursor goes to the first position that was zeroed. If no
                                // position was zeroed, it goes to position 0 below.
                                if ((cursorSet == false))
                                {
                                    this.SetCursor(pos);
                                    cursorSet = true;
                                }
                                this.m_screen[pos] = 0;
                            }
                            pos = this.incBA(pos);
                        }
                        while ((pos != start));
                    }
                    if (!cursorSet)
                    {
                        this.SetCursor(0);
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
        /// Clears all screen and field state before it applies a size change.
        /// </summary>
        private unsafe void ctlr_erase([MarshalAs(UnmanagedType.U1)] bool alt)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                this.SetIsBusy(false);
                this.ctlr_clear(true);
                this.ClearScreen();
                this.FftClear();
                this.FftSetHeader(this.m_FTHeader, (char)7);
                // The size is changed only when the requested mode differs from the current one.
                // Switching to the alternate mode adopts the maximum size. Switching back sets 24
                // by 80 only when the maximum is larger than that, and otherwise leaves the counts
                // as they are.
                if ((alt != this.m_bScreenAlt))
                {
                    if (alt)
                    {
                        this.m_iRows = this.m_iMaxRows;
                        this.m_iCols = this.m_iMaxCols;
                    }
                    else if (((this.m_iMaxRows > 24) 
                                || (this.m_iMaxCols > 80)))
                    {
                        this.m_iRows = 24;
                        this.m_iCols = 80;
                    }
                    this.m_bScreenAlt = alt;
                }
            }
        }
        
        /// <summary>
        /// Resets the buffer, the cursor and the write position to 0, marks the screen unformatted,
        /// sets m_WTD_MC_addr to -1, and clears the foreground, graphics and stored start values.
        /// The character-set default is left unchanged.
        /// </summary>
        private void ctlr_clear([MarshalAs(UnmanagedType.U1)] bool can_snap)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                this.m_screen.Reset();
                this.m_bScreenChanged = true;
                this.m_WTD_MC_addr = -1;
                this.SetCursor(0);
                this.m_iWritepos = 0;
                this.m_bFormatted = false;
                this.m_ucDefaultFg = 0;
                this.m_ucDefaultGr = 0;
                this.m_iSscpStart = 0;
            }
        }
        
        /// <summary>
        /// Fills every position with 64 and returns the cursor and the write position to 0.
        /// </summary>
        private void ctlr_blanks()
        {
            using (new HostDataStreamBase.Lock(this))
            {
                this.m_screen.Fill(((byte)(64)));
                this.m_bScreenChanged = true;
                this.SetCursor(0);
                this.m_iWritepos = 0;
                this.m_bFormatted = false;
            }
        }
        
        /// <summary>
        /// Clears only the low bit of the byte at screenpos, and only when it is set. For example,
        /// 0x3B becomes 0x3A.
        /// </summary>
        private void mdt_clear(int screenpos)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                if (((this.m_screen[screenpos] & 1) != 0))
                {
                    this.m_screen[screenpos] = (byte)(this.m_screen[screenpos] & 254);
                }
            }
        }
        
        /// <summary>
        /// A field's data starts one position after its attribute byte, so the lookup uses
        /// attrPos+1. When no field is found, the result is protected.
        /// </summary>
        private bool isUnprotectedAttr(int attrPos)
        {
            int f = this.m_fft.Fld(((uint)((attrPos + 1))));
            return ((f >= 0) && (this.m_fft.FFW(f).Bypass == 0));
        }
        
        /// <summary>
        /// Turns a 3270 field attribute into one of the stored attribute values from 0x20 to 0x3F.
        /// Both intensity bits set returns 0x2F at once. Otherwise the protection bit chooses 0x3A
        /// or 0x20. Worked example: 0xC4 has intensity 4 and protection bit 0, so it gives 0x3A.
        /// </summary>
        private int convertAttributeTo5250(byte fa, byte efa_gr, byte efa_fg)
        {
            byte attrib;
            byte prot;
            byte intensity;
            using (new HostDataStreamBase.Lock(this))
            {
                intensity = ((byte)((fa & 12)));
                if ((intensity == 12))
                {
                    return 0x2F;
                }
                prot = ((byte)((fa & 32)));
                if ((prot == 0))
                {
                    attrib = 0x3A;
                }
                else
                {
                    attrib = 32;
                }
                // Intensity 8 with no foreground color gives 0x28 for unprotected fields or 0x22
                // for protected ones. Otherwise a listed foreground value replaces the result
                // whatever the protection, and unlisted values keep the result chosen above.
                if (((intensity == 8) 
                            && (efa_fg == 0)))
                {
                    if ((prot == 0))
                    {
                        attrib = 0x28;
                    }
                    else
                    {
                        attrib = 0x22;
                    }
                }
                else
                {
                    switch (efa_fg)
                    {
                        case 1:
                        {
                            attrib = ((byte)(0x34));
                            break;
                        }

                        case 2:
                        {
                            attrib = ((byte)(0x28));
                            break;
                        }

                        case 4:
                        {
                            attrib = ((byte)(0x20));
                            break;
                        }

                        case 6:
                        {
                            attrib = ((byte)(0x32));
                            break;
                        }

                        case 7:
                        {
                            attrib = ((byte)(0x22));
                            break;
                        }

                        case 9:
                        {
                            attrib = ((byte)(0x3E));
                            break;
                        }

                        case 15:
                        {
                            attrib = ((byte)(0x22));
                            break;
                        }

                    }
                }
                // Graphics value 0xF4 adds 4 unless the low three bits are already 3. For example,
                // 0x3A becomes 0x3E and 0x22 becomes 0x26.
                if ((((efa_gr == 0xF4) 
                            && ((attrib & 7) != 3)) 
                            != false))
                {
                    attrib = (byte)(attrib + 4);
                }
                return attrib;
            }
        }
        
        /// <summary>
        /// Adds a field whose data begins one position after the write position and stores the
        /// converted attribute at the write position through writec. Bit 16 of fa selects shift
        /// edit 3. The field can be entered only when fa is nonzero and bit 32 is clear.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool createField(byte* buf, int len, byte fa, byte efa_gr, byte efa_fg, [MarshalAs(UnmanagedType.U1)] bool allowDbcs)
        {
            int fieldnum;
            byte attribute5250;
            int shiftEdit;
            int bypass;
            using (new HostDataStreamBase.Lock(this))
            {
                FieldFormatWordStruct fmtDef = default(FieldFormatWordStruct);
                FieldControlWordStruct ctlDef = default(FieldControlWordStruct);
                SenseErrorCode senseError = default(SenseErrorCode);
                attribute5250 = ((byte)(this.convertAttributeTo5250(fa, efa_gr, efa_fg)));
                if (((fa & 16) == 0))
                {
                    shiftEdit = 0;
                }
                else
                {
                    shiftEdit = 3;
                }
                fmtDef.FieldShiftEdit = ((uint)(shiftEdit));
                fmtDef.ModifiedDataTag = 0;
                fmtDef.DupEnable = 0;
                if (((fa != 0) 
                            && ((fa & 32) == 0)))
                {
                    bypass = 0;
                }
                else
                {
                    bypass = 1;
                }
                fmtDef.Bypass = ((uint)(bypass));
                fmtDef.codeid = 1;
                fmtDef.RightAdjFill = 0;
                fmtDef.MandatoryEnter = 0;
                fmtDef.Reserved = 0;
                fmtDef.MakeUpperCase = 0;
                fmtDef.FieldExitRequired = 0;
                fmtDef.AutoEnter = 0;
                // The attribute byte is stored even when addField fails. In that case the method
                // returns false without setting flags or adding control words.
                fieldnum = this.addField(fmtDef, ((uint)((this.m_iWritepos + 1))), 1, attribute5250, ref senseError);
                this.writec(attribute5250);
                if ((fieldnum == -1))
                {
                    return false;
                }
                // Bit 1 of the 3270 attribute sets the new field's modified flag.
                if (((fa & 1) != 0))
                {
                    this.m_fft.SetMDT(fieldnum);
                }
                // The first field created while the insert-cursor address is still 0 sets that
                // address to the field's first data position.
                if ((this.m_iMasterICaddr == 0))
                {
                    this.m_iMasterICaddr = (this.m_iWritepos + 1);
                }
                ctlDef.fcwType = 0;
                ctlDef.sequence = 0;
                ctlDef.codeid = 2;
                this.m_fft.AddFCW(fieldnum, new FieldControlWord(ctlDef));
                // Every field gets a control word of type 0. Double-byte fields also get a type 2
                // control word with sequence 3.
                if ((allowDbcs != false))
                {
                    ctlDef.fcwType = 2;
                    ctlDef.sequence = 3;
                    this.m_fft.AddFCW(fieldnum, new FieldControlWord(ctlDef));
                }
            }
            return true;
        }
        
        /// <summary>
        /// For each field, scans from its start until the next attribute byte in the range 32 to
        /// 63, or the end of the client's rows-by-columns buffer, and stores the distance as the
        /// field length. For example, a field starting at 81 with the next attribute at 161 gets
        /// length 80.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool checkFieldLengths()
        {
            int TempPos;
            int StartPos;
            int iFld;
            int i;
            int endpos;
            using (new HostDataStreamBase.Lock(this))
            {
                if ((this.m_fft.Count == 0))
                {
                    return true;
                }
                iFld = 0;
                do
                {
                    StartPos = this.m_fft.FieldStart(iFld);
                    endpos = StartPos;
                    while ((endpos < (this.m_Client.Rows * this.m_Client.Columns)) 
                                && ((this.m_screen[endpos] < 32) 
                                || (this.m_screen[endpos] >= 64)))
                    {
                        endpos = (endpos + 1);
                    }
                    this.m_fft.SetFieldLength(iFld, (endpos - StartPos));
                    // Fields numbered between this one and the index that NextField returns for
                    // endpos are removed. The loop ends when NextField returns a negative index.
                    TempPos = this.m_fft.NextField(endpos);
                    i = (iFld + 1);
                    if ((i < TempPos))
                    {
                        do
                        {
                            this.m_fft.RemoveField(i);
                            i = (i + 1);
                        }
                        while ((i < TempPos));
                    }
                    iFld = this.m_fft.NextField(endpos);
                }
                while ((iFld >= 0));
            }
            return true;
        }
        
        /// <summary>
        /// Bit 4 of the control byte requests the alarm and bit 2 requests keyboard restore. The
        /// cursor moves only if the terminal was busy when the method was called.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool wcc(byte cByte)
        {
            int cursorpos;
            int iFld;
            bool sb;
            using (new HostDataStreamBase.Lock(this))
            {
                sb = false;
                this.m_bWccSoundAlarm = ((cByte & 4) 
                                >> 2) != 0;
                this.m_bWccKeyboardRestore = ((cByte & 2) 
                                >> 1) != 0;
                if (this.isBusy())
                {
                    sb = true;
                }
                // Busy is cleared unless the terminal is in the pre-help error state.
                if (((this.m_bPreHelpErrorState == false) 
                            && this.isBusy()))
                {
                    this.m_bOIAUpdated = true;
                    this.SetIsBusy(false);
                    this.m_bSysReqSaveBusy = false;
                }
                // While busy, the cursor goes to the insert-cursor address. When find-home is set,
                // it goes instead to the start of the first input field, or to 0 if there is none,
                // and that address is also stored as the insert-cursor address.
                if (sb)
                {
                    if (this.m_bFindHome)
                    {
                        iFld = this.m_fft.FirstInputField();
                        if ((iFld != -1))
                        {
                            cursorpos = this.m_fft.FieldStart(iFld);
                        }
                        else
                        {
                            cursorpos = 0;
                        }
                        this.m_iMasterICaddr = cursorpos;
                    }
                    else
                    {
                        cursorpos = this.m_iMasterICaddr;
                    }
                }
                else
                {
                    cursorpos = this.getCursor();
                }
                this.newCursor(cursorpos);
                if ((this.m_bWccSoundAlarm != false))
                {
                    this.OnKeyAlarm(KeyAlarmType.Alarm);
                }
            }
            return true;
        }
        
        /// <summary>
        /// Scans forward from the given address, not including it, going around the buffer once. It
        /// looks for an attribute byte whose field can be entered and whose next position is data,
        /// and returns that next position. For example, an attribute at 79 with data at 80 returns
        /// 80. If no such field is found, it returns 0.
        /// </summary>
        private int next_unprotected(int baddr0)
        {
            int baddr;
            int next;
            using (new HostDataStreamBase.Lock(this))
            {
                baddr = baddr0;
                do
                {
                    baddr = this.incBA(baddr);
                    next = this.incBA(baddr);
                    if ((((this.m_screen[baddr] >= 32) 
                                && (this.m_screen[baddr] <= 63)) 
                                && (this.m_fft.FFW(this.m_fft.Fld(((uint)((baddr + 1))))).Bypass == 0) 
                                && ((this.m_screen[next] < 32) 
                                || (this.m_screen[next] > 63))))
                    {
                        return next;
                    }
                }
                while ((baddr != baddr0));
                return 0;
            }
        }
        
        /// <summary>
        /// Sends AID 0x60 with the cursor address, then the whole screen, then ends the record.
        /// </summary>
        private void sendSaveScreen()
        {
            using (new HostDataStreamBase.Lock(this))
            {
                this.sendAIDaddr(0x60, this.getCursor());
                this.sendScreenContents();
                this.sendEndRecord(false);
            }
        }
        
        /// <summary>
        /// Builds the screen image in a temporary block of twice the screen size taken from
        /// Module1.acq and released with Module1.acs after putBuffer has copied out the bytes
        /// actually used.
        /// </summary>
        private unsafe void sendScreenContents()
        {
            byte* pData;
            ushort remi;
            int addr;
            byte* data;
            int scrsize;
            using (new HostDataStreamBase.Lock(this))
            {
                scrsize = this.m_Client.ScreenSize;
                data = ((byte*)(Module1.acq(((uint)((scrsize * 2))))));
                pData = data;
                addr = 0;
                if ((0 < scrsize))
                {
                    do
                    {
                        remi = this.m_screen[addr];
                        // A value with a nonzero high byte goes out as two bytes, high byte first.
                        // An attribute byte from 32 to 63 is replaced by the order sequence that
                        // convertAttributeFrom5250 writes. Any other value goes out as one byte.
                        if (((remi & 65280) != 0))
                        {
                            *pData = (byte)(remi >> 8);
                            pData = (pData + 1);
                            *pData = (byte)remi;
                            pData = (pData + 1);
                        }
                        else if ((remi >= 32) 
                                    && (remi <= 63))
                        {
                            pData = (pData + this.convertAttributeFrom5250(((byte)(remi)), pData, addr));
                        }
                        else
                        {
                            *pData = (byte)remi;
                            pData = (pData + 1);
                        }
                        addr = (addr + 1);
                    }
                    while ((addr < scrsize));
                }
                this.putBuffer(data, ((int)(pData - data)));
                Module1.acs(((void*)(data)));
            }
        }
        
        /// <summary>
        /// Writes 3270 orders for a stored attribute at pos and returns how many bytes it wrote: 6
        /// for a field that can be entered, otherwise 2. The field is looked up at pos+1, where its
        /// data begins.
        /// </summary>
        private unsafe int convertAttributeFrom5250(byte attr, byte* pData, int pos)
        {
            byte* pnt;
            int len;
            int fffield;
            using (new HostDataStreamBase.Lock(this))
            {
                fffield = this.m_fft.Fld(((uint)((pos + 1))));
                FieldFormatWordStruct FFW = this.m_fft.FFW(fffield);
                int clr = (this.MapAttribute(attr) << 16);
                // Writes order 0x29 with two pairs, the same pair types that ctlr_write reads. The
                // 0x41 pair carries 0xF1, 0xF2, 0xF4 or 0xF0, depending on which color bit
                // MapAttribute sets once shifted left by 16. The 0xC0 pair carries the base
                // attribute.
                if (((fffield >= 0) 
                            && (FFW.Bypass == 0)))
                {
                    *pData = 0x29;
                    pnt = (pData + 1);
                    *pnt = 2;
                    pnt = (pnt + 1);
                    *pnt = 0x41;
                    pnt = (pnt + 1);
                    if (((clr & 134217728) != 0))
                    {
                        *pnt = 0xF1;
                        pnt = (pnt + 1);
                    }
                    else if (((clr & 33554432) != 0))
                    {
                        *pnt = 0xF2;
                        pnt = (pnt + 1);
                    }
                    else if (((clr & 67108864) != 0))
                    {
                        *pnt = 0xF4;
                        pnt = (pnt + 1);
                    }
                    else
                    {
                        *pnt = 0xF0;
                        pnt = (pnt + 1);
                    }
                    *pnt = 0xC0;
                    pnt = (pnt + 1);
                    int highlight;
                    // Shift edit 5 gives base attribute 0xD9 and any other value gives 0xC9.
                    if ((FFW.FieldShiftEdit != 5))
                    {
                        highlight = 0xC9;
                    }
                    else
                    {
                        highlight = 0xD9;
                    }
                    *pnt = (byte)highlight;
                    pnt = (pnt + 1);
                }
                else
                {
                    *pData = 29;
                    pnt = (pData + 1);
                    int fieldAttr;
                    if ((ixrinia.Utilities.HostHelper.PS_COLOR(((uint)(clr))) 
                                != 2))
                    {
                        fieldAttr = 0xF9;
                    }
                    else
                    {
                        fieldAttr = 0xF4;
                    }
                    *pnt = (byte)fieldAttr;
                    pnt = (pnt + 1);
                }
                len = ((int)(pnt - pData));
            }
            return len;
        }
        
        /// <summary>
        /// Skips the command byte, then reads a chain of structured fields. Each has a two-byte
        /// big-endian length that counts its own header, and its third byte is the ID. For example,
        /// 00 04 03 80 is a 4-byte erase/reset that selects the alternate size.
        /// </summary>
        private unsafe pds write_structured_field(byte* buf, int buflen)
        {
            pds ret;
            ushort lth;
            byte* p;
            bool badCmd;
            using (new HostDataStreamBase.Lock(this))
            {
                ret = pds.PDS_OKAY_NO_OUTPUT;
                badCmd = false;
                p = (buf + 1);
                buflen = (buflen - 1);
                if ((buflen <= 0))
                {
                    return ret;
                }
                do
                {
                    // A leftover shorter than a length word, or a length below 3 or past the
                    // remaining bytes, stops the chain. The result is a bad command if the
                    // accumulated value is still 0, and otherwise the value gathered so far.
                    if ((buflen < 2))
                    {
                        return ((int)ret == 0) ? pds.PDS_BAD_CMD : ret;
                    }
                    lth = ((ushort)((((*p) * 256) 
                                    + (p[1]))));
                    // A length of 0 means the field runs to the end of the buffer.
                    if ((lth == 0))
                    {
                        lth = ((ushort)(buflen));
                    }
                    if ((lth < 3) || (lth > buflen))
                    {
                        return ((int)ret == 0) ? pds.PDS_BAD_CMD : ret;
                    }
                    pds rv;
                    bool known = true;
                    switch (p[2])
                    {
                        case 1:
                        {
                            rv = this.sf_read_part(p, lth);
                            break;
                        }

                        case 3:
                        {
                            rv = this.sf_erase_reset(p, lth);
                            break;
                        }

                        case 9:
                        {
                            rv = this.sf_set_reply_mode(p, lth);
                            break;
                        }

                        case 12:
                        {
                            rv = this.sf_create_partition(p, lth);
                            break;
                        }

                        case 64:
                        {
                            rv = this.sf_outbound_ds(p, lth);
                            break;
                        }

                        default:
                        {
                            rv = pds.PDS_BAD_CMD;
                            known = false;
                            break;
                        }

                    }
                    // An unknown ID or a negative result marks the chain as bad but does not stop
                    // it. Good results are ORed together, so one field with output makes the whole
                    // chain report output.
                    if (!known || ((int)rv < 0))
                    {
                        badCmd = true;
                    }
                    else
                    {
                        ret = (ret | rv);
                    }
                    p = (p + lth);
                    buflen = (buflen - lth);
                }
                while ((0 < buflen));
                // The bad-command result is returned only when no field contributed a nonzero
                // result.
                if (badCmd && ((int)ret == 0))
                {
                    return pds.PDS_BAD_CMD;
                }
                return ret;
            }
        }
        
        /// <summary>
        /// The field must be exactly 4 bytes long. Byte 3 must be 0 for the default size or 0x80
        /// for the alternate size, and any other value is rejected before anything is erased.
        /// </summary>
        private unsafe pds sf_erase_reset(byte* buf, int buflen)
        {
            byte esr_num;
            using (new HostDataStreamBase.Lock(this))
            {
                if ((buflen != 4))
                {
                    return pds.PDS_BAD_CMD;
                }
                esr_num = buf[3];
                if (((esr_num != 0) 
                            && (esr_num != 0x80)))
                {
                    return pds.PDS_BAD_CMD;
                }
                if ((esr_num == 0x80))
                {
                    this.ctlr_erase(true);
                }
                else
                {
                    this.ctlr_erase(false);
                }
            }
            return pds.PDS_OKAY_NO_OUTPUT;
        }
        
        /// <summary>
        /// Needs at least 5 bytes, with partition byte 3 equal to 0. Only modes 0 to 2 are stored,
        /// and any bytes after byte 4 are ignored.
        /// </summary>
        private unsafe pds sf_set_reply_mode(byte* buf, int buflen)
        {
            byte srm_group;
            byte srm_value;
            using (new HostDataStreamBase.Lock(this))
            {
                if ((buflen < 5))
                {
                    return pds.PDS_BAD_CMD;
                }
                srm_group = buf[3];
                if ((srm_group != 0))
                {
                    return pds.PDS_BAD_CMD;
                }
                srm_value = buf[4];
                switch (srm_value)
                {
                    case 0:
                    case 1:
                    case 2:
                    {
                        this.m_ucReplyMode = srm_value;
                        return pds.PDS_OKAY_NO_OUTPUT;
                    }
                }
                return pds.PDS_BAD_CMD;
            }
        }
        
        /// <summary>
        /// Byte 3 must be partition 0. From byte 4 on, the data is handed to ctlr_write unchanged,
        /// so it sees byte 4 as its command byte and byte 5 as its control byte. A 7-byte field
        /// passes 3 bytes: command, control and one order.
        /// </summary>
        private unsafe pds sf_outbound_ds(byte* buf, int buflen)
        {
            byte* pdat;
            using (new HostDataStreamBase.Lock(this))
            {
                if ((buflen < 5))
                {
                    return pds.PDS_BAD_CMD;
                }
                if ((buf[3] != 0))
                {
                    return pds.PDS_BAD_CMD;
                }
                pdat = (buf + 4);
                switch (pdat[0])
                {
                    // 0x6F erases all unprotected data and sends no write data.
                    case 0x6F:
                    {
                        this.ctlr_erase_all_unprotected();
                        break;
                    }

                    // 0x7E and 0xF5 erase the screen at the current size and then write with
                    // erase. The write happens only when a control byte follows, that is, when the
                    // length is over 5.
                    case 0x7E:
                    {
                        this.ctlr_erase(this.m_bScreenAlt);
                        if ((buflen > 5))
                        {
                            this.ctlr_write(pdat, (buflen - 4), true);
                        }
                        break;
                    }

                    // 0xF1 writes without erasing, again only when a control byte follows.
                    case 0xF1:
                    {
                        if ((buflen > 5))
                        {
                            this.ctlr_write(pdat, (buflen - 4), false);
                        }
                        break;
                    }

                    case 0xF5:
                    {
                        this.ctlr_erase(this.m_bScreenAlt);
                        if ((buflen > 5))
                        {
                            this.ctlr_write(pdat, (buflen - 4), true);
                        }
                        break;
                    }

                    default:
                    {
                        return pds.PDS_BAD_CMD;
                    }

                }
                return pds.PDS_OKAY_NO_OUTPUT;
            }
        }
        
        /// <summary>
        /// Checks only the bytes that are present. A partition byte must be 0, the high nibble of
        /// byte 4 must be 0 or 2, and its low nibble at most 2. Shorter fields pass with no checks,
        /// and the cursor and the write position always return to 0.
        /// </summary>
        private unsafe pds sf_create_partition(byte* buf, int buflen)
        {
            byte partitionId;
            byte eos_and_type;
            byte eos_flag;
            byte partition_type;
            using (new HostDataStreamBase.Lock(this))
            {
                if ((buflen > 3))
                {
                    partitionId = buf[3];
                    if ((partitionId != 0))
                    {
                        return pds.PDS_BAD_CMD;
                    }
                }
                if ((buflen > 4))
                {
                    eos_and_type = buf[4];
                    eos_flag = ((byte)((eos_and_type 
                                    >> 4)));
                    if (((eos_flag != 0) 
                                && (eos_flag != 2)))
                    {
                        return pds.PDS_BAD_CMD;
                    }
                    partition_type = ((byte)((eos_and_type & 15)));
                    if ((partition_type > 2))
                    {
                        return pds.PDS_BAD_CMD;
                    }
                }
                this.SetCursor(0);
                this.m_iWritepos = 0;
            }
            return pds.PDS_OKAY_NO_OUTPUT;
        }
        
        /// <summary>
        /// Ends the record now being built and then marks the terminal busy.
        /// </summary>
        private void query_reply_end()
        {
            using (new HostDataStreamBase.Lock(this))
            {
                this.sendEndRecord(false);
                this.SetIsBusy(true);
            }
        }
        
        /// <summary>
        /// Maps a status to readable text, using "Unknown" for values not listed, and writes it to
        /// the host-data trace.
        /// </summary>
        private void TraceStatus(pds status)
        {
            string statusText;
            using (new HostDataStreamBase.Lock(this))
            {
                statusText = "Unknown";
                switch (status)
                {
                    case pds.PDS_BAD_ADDR:
                    {
                        statusText = "Bad address.";
                        break;
                    }

                    case pds.PDS_BAD_CMD:
                    {
                        statusText = "Bad command.";
                        break;
                    }

                    case pds.PDS_OKAY_NO_OUTPUT:
                    {
                        statusText = "Okay; No output.";
                        break;
                    }

                    case pds.PDS_OKAY_OUTPUT:
                    {
                        statusText = "Okay; Has output.";
                        break;
                    }

                }
                object[] formatParams = new object[] {
                        statusText};
                ixrinia.Utilities.DebugSingleton.Trace(TraceMode.HostData, "IBM3270DataStream status: \'{0}\'.", formatParams);
            }
        }
    }
}
