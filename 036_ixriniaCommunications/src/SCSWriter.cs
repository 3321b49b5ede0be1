/*
 * Parses a host printer byte stream (the SCS control codes named in the trace messages) that may
 * arrive split across calls, and turns it into transcoded text runs that a subclass draws. Print
 * appends each chunk to an input buffer and passes the bytes to processCommand one command at a
 * time; multi-byte controls go to processControl, processMovement or processTransparent, and a
 * command whose bytes have not all arrived stays buffered for the next call. Printable bytes and
 * padding collect in an output buffer at a movable offset, and flushOutput transcodes that EBCDIC
 * run to Unicode, calls drawText and advances the column. Subclasses read the line, column and
 * page fields and supply the document, drawing and format hooks. A zero-length chunk or a single
 * NUL byte ends the document.
 */
using System;
using System.Text;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    /// <summary>
    /// Base for concrete printer writers: it owns the parsing and line/column bookkeeping, and a
    /// subclass must implement startDoc, endDoc and drawText and may override the page and format
    /// hooks.
    /// </summary>
    public abstract class SCSWriter : ISCSWriter, IDisposable
    {
        /// <summary>
        /// Raw bytes not yet parsed; they persist across Print calls so a command split between two
        /// chunks is completed when the rest arrives.
        /// </summary>
        protected Buffer<byte> m_vInput = new Buffer<byte>();
        /// <summary>
        /// Pending EBCDIC text for the current line segment, emptied by each successful
        /// flushOutput.
        /// </summary>
        protected Buffer<byte> m_vOutput = new Buffer<byte>();

        protected bool m_bDocStarted;
        protected bool m_bPrinting;
        /// <summary>
        /// Set by a form feed or by passing the last line of the page, and cleared by startPage.
        /// </summary>
        protected bool m_bFormFeed;
        /// <summary>
        /// m_bDbcsMode is true between a shift-out (0x0E) and shift-in (0x0F); m_bDbcsUsed
        /// remembers that a shift-out was seen since the document started.
        /// </summary>
        protected bool m_bDbcsMode;
        protected bool m_bDbcsUsed;
        protected bool m_bMaintainHostCPIandLPI;
        protected bool m_bHostPaperSize;
        protected short m_sHostCodePage;
        /// <summary>
        /// Either SBCS_PRINTER or DBCS_PRINTER; only the DBCS type honours the IGC control and
        /// emits shift bytes into the output buffer.
        /// </summary>
        protected uint m_dwPrinterType;

        protected string m_strLeftMargin;
        protected string m_strRightMargin;
        protected string m_strTopMargin;
        protected string m_strBottomMargin;

        protected int m_iCurLine;
        protected int m_iLinesPerInch;
        protected int m_iLinesPerPage;
        protected int m_iCurColumn;
        protected int m_iColsPerInch;
        protected int m_iColsPerPage;
        /// <summary>
        /// Chooses how flushOutput renders shift bytes: 0 drops both, 1 (the default) turns each
        /// into one space, 2 drops shift-out and turns shift-in into two spaces.
        /// </summary>
        protected int m_iSPCC;

        /// <summary>
        /// Write position inside m_vOutput; it can be moved back by an absolute column move so
        /// later bytes overstrike pending text.
        /// </summary>
        protected int m_iOutputOffset;

        protected byte m_cPreviousCommand;

        protected bool m_bFirstLine;

        protected bool m_bResetPrinter;

        protected Connection Connection { get; }
        protected ILogger Logger { get; }
        /// <summary>
        /// Static, so the paper settings are shared by every writer instance and survive from one
        /// construction to the next unless replaced in the constructor.
        /// </summary>
        protected static HOSTPAPERSIZE g_HostPaperSize;
		protected const uint SBCS_PRINTER = 0xEE4;
        protected const uint DBCS_PRINTER = 0x15B1;

        /// <summary>
        /// Fallback page geometry used when the host paper settings hold no positive value: 66
        /// lines, 132 columns, 10 characters and 6 lines per inch.
        /// </summary>
        protected const int MAX_LINE_COUNT = 66;
        protected const int MAX_COLUMN_COUNT = 132;
        protected const int DEF_COLSPERINCH = 10;
        protected const int DEF_LINESPERINCH = 6;
        /// <summary>
        /// Copies margins and host density/paper options from the connection and derives the
        /// printer type and page geometry; all position counters start at zero until startPage sets
        /// them to 1.
        /// </summary>
        protected SCSWriter(ILoggerFactory loggerFactory, Connection connection)
        {
            Connection = connection;
            Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.LOG_PRINTING);

            m_bDocStarted = false;
            m_bPrinting = false;
            m_bFormFeed = false;
            m_bDbcsMode = false;
            m_bDbcsUsed = false;
            m_bMaintainHostCPIandLPI = false;
            m_bHostPaperSize = false;
            m_sHostCodePage = 0;

            m_iCurColumn = 0;
            m_iColsPerInch = 0;
            m_iColsPerPage = 0;
            m_iCurLine = 0;
            m_iLinesPerInch = 0;
            m_iLinesPerPage = 0;
            m_iSPCC = 1;
            m_iOutputOffset = 0;

            m_cPreviousCommand = 0;

            m_sHostCodePage = Connection.RegionInfo.HostCodePage;
            // Tracing both lines: if the host code page is DBCS, bIsHostDBCS is false and the
            // printer type is DBCS_PRINTER; if not, the second test fails and the type is
            // SBCS_PRINTER, so UsePrinterHPT does not change the result.
            bool bIsHostDBCS = !CodePage.IsDbcsECP(Connection.RegionInfo.HostCodePage) && Connection.UsePrinterHPT;
            m_dwPrinterType = !bIsHostDBCS && CodePage.IsDbcsECP(m_sHostCodePage) ? DBCS_PRINTER : SBCS_PRINTER;

            m_strLeftMargin = Connection.PrinterLeftMargin;
            m_strRightMargin = Connection.PrinterRightMargin;
            m_strTopMargin = Connection.PrinterTopMargin;
            m_strBottomMargin = Connection.PrinterBottomMargin;

            m_bMaintainHostCPIandLPI = Connection.UsePrinterHostCharacterDensity;
            m_bHostPaperSize = Connection.UsePrinterHostPaperSize;
            // When neither host paper size nor host density is kept, the shared settings are
            // replaced by a fresh instance; otherwise the values left in the static field are
            // used.
            if (!m_bHostPaperSize && !m_bMaintainHostCPIandLPI)
                g_HostPaperSize = new HOSTPAPERSIZE();

            // Each setting falls back to its constant when the stored value is not positive, e.g.
            // iLineCnt 0 gives 66 lines per page.
            m_iLinesPerInch = g_HostPaperSize.iLinesPerInch > 0 ? g_HostPaperSize.iLinesPerInch : DEF_LINESPERINCH;
            m_iColsPerInch = g_HostPaperSize.iColsPerInch > 0 ? g_HostPaperSize.iColsPerInch : DEF_COLSPERINCH;
            m_iLinesPerPage = g_HostPaperSize.iLineCnt > 0 ? g_HostPaperSize.iLineCnt : MAX_LINE_COUNT;
            m_iColsPerPage = g_HostPaperSize.iColCnt > 0 ? g_HostPaperSize.iColCnt : MAX_COLUMN_COUNT;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SCSWriter()
        {
            Dispose(false);
        }

        /// <summary>
        /// No-op in the base; subclasses override it to release their own resources, with disposing
        /// false when called from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Returns false when a command could not be completed and no document is open, or when
        /// starting the document or a flush fails; iLen bytes of pBuffer are buffered before
        /// anything is parsed.
        /// </summary>
        public bool Print(byte[] pBuffer, int iLen)
        {
            m_vInput.Add(pBuffer, iLen);

            Logger.Trace("SCS print(): iLen={0}", iLen);

            // End of job: pending text is drawn, then the page and document are closed so the next
            // chunk starts a new document through startDoc.
            if (iLen == 0 || iLen == 1 && pBuffer[0] == 0)
            {
                if (!flushOutput())
                    return false;

                endPage();
                endDoc();

                m_bDocStarted = false;

                return true;
            }

            // The first data chunk opens the document and first page and resets the print and DBCS
            // flags.
            if (!m_bDocStarted)
            {
                if (!startDoc())
                    return false;

                if (!startPage())
                    return false;

                m_bDocStarted = true;
                m_bPrinting = false;
                m_bDbcsMode = false;
                m_bDbcsUsed = false;
            }

            // After each command the parsed bytes are consumed and the iterator restarts at the
            // new front, so each command is read from the start of the buffer; an incomplete
            // command returns early with its bytes left unconsumed.
            for (var it = m_vInput.Begin(); it != m_vInput.End(); it = m_vInput.Begin())
            {
                if (!processCommand(ref it))
                    return m_bDocStarted;

                m_vInput.Consume(it.Position);
            }

            return true;
        }

        // returns true if processed whole command
        private bool processCommand(ref BufferIterator<byte> it)
        {
            // Dispatches on the first byte; single-byte commands fall through to the common tail,
            // while the 0x2B, 0x34 and 0x35 handlers move the iterator themselves and return
            // directly.
            byte cCmd = it;

            switch (cCmd)
            {
                case 0x00: Logger.Trace("SCS Cmd=00 - NUL (ignored)"); break;
                case 0x03: Logger.Trace("SCS Cmd=03 - ATRN (ignored)"); break;
                case 0x05: Logger.Trace("SCS Cmd=05 - HT (ignored)"); break;
                case 0x06: Logger.Trace("SCS Cmd=06 - Required NL"); newLineCR(); break;
                case 0x09: Logger.Trace("SCS Cmd=09 - SPS (ignored)"); break;
                case 0x0A: Logger.Trace("SCS Cmd=0A - RPT (ignored)"); break;
                case 0x0B: Logger.Trace("SCS Cmd=0B - VT (Vertical Tab)"); newLineCR(); break;
                // Pending text is drawn before the form feed flag is set, so the text lands on the
                // current page and the next flush starts at column 1.
                case 0x0C:
                    Logger.Trace("SCS Cmd=0C - FF (Form Feed)");
                    if (!flushOutput())
                        return false;

                    m_bFormFeed = true;
                    m_iCurColumn = 1;
                    break;
                case 0x0D: Logger.Trace("SCS Cmd=0D - CR"); m_iCurColumn = 1; break;
                case 0x14: Logger.Trace("SCS Cmd=14 - Enable Pres. (ignored)"); break;
                case 0x15: Logger.Trace("SCS Cmd=15 - NL"); newLineCR(); break;
                case 0x16: Logger.Trace("SCS Cmd=16 - BS (ignored)"); break;
                case 0x1A: Logger.Trace("SCS Cmd=1A - UBS (ignored)"); break;
                case 0x1E: Logger.Trace("SCS Cmd=1E - NL"); newLineCR(); break;
                case 0x23: Logger.Trace("SCS Cmd=23 - WUS (ignored)"); break;
                case 0x24: Logger.Trace("SCS Cmd=24 - Inhibit Pres. (ignored)"); break;
                case 0x25: Logger.Trace("SCS Cmd=25 - LF (ignored)"); break;

                case 0x28: Logger.Trace("SCS Cmd=28 - SA (ignored)"); break;

                case 0x2A: Logger.Trace("SCS Cmd=2A - SW (ignored)"); break;

                // On success the control handler has already placed the iterator past the whole
                // control, so the common tail that records the previous command and steps one byte
                // is skipped.
                case 0x2B:
                    ++it;
                    if (processControl(ref it))
                        return true;

                    Logger.Trace("SCS Cmd=2B - CTRL (not complete)");
                    return false;

                case 0x2F: Logger.Trace("SCS Cmd=2F - BEL (ignored)"); break;
                case 0x33: Logger.Trace("SCS Cmd=33 - NL"); newLineCR(); break;

                case 0x34:
                    ++it;
                    if (processMovement(ref it))
                        return true;

                    Logger.Trace("SCS Cmd=34 - Move (not complete)");
                    return false;

                case 0x35:
                    ++it;
                    if (processTransparent(ref it))
                        return true;

                    Logger.Trace("SCS Cmd=35 - TRN (not complete)");
                    return false;

                case 0x36: Logger.Trace("SCS Cmd=36 - NBS (ignored)"); break;
                case 0x38: Logger.Trace("SCS Cmd=38 - SBS (ignored)"); break;
                case 0x39: Logger.Trace("SCS Cmd=39 - IT (ignored)"); break;
                case 0x3A: Logger.Trace("SCS Cmd=3A - RFF (ignored)"); break;
                case 0x3F: Logger.Trace("SCS Cmd=3F - SUB (ignored)"); break;

                // Shift-out and shift-in switch DBCS mode; on a DBCS printer the shift byte itself
                // is stored in the output so flushOutput can render it according to m_iSPCC.
                case 0x0E:
                case 0x0F:
                    if (cCmd == 0x0E)
                    {
                        m_bDbcsMode = true;
                        m_bDbcsUsed = true;
                    }
                    else
                    {
                        m_bDbcsMode = false;

                        // A shift-in with nothing pending is dropped when a form feed is pending
                        // or no shift-out has been seen, so it produces no leading space.
                        if (m_vOutput.ConsumedLength == 0 && (m_bFormFeed || !m_bDbcsUsed))
                            break;
                    }

                    // For 0x0F the mode is already off, so addWord stores only this one byte; on
                    // an SBCS printer shift bytes never reach the output.
                    if (m_dwPrinterType != SBCS_PRINTER && !addWord(ref it, cCmd))
                        return false;
                    break;

                default:
                    if (!addWord(ref it, cCmd))
                        return false;
                    break;
            }

            // Only single-byte commands and characters reach this point; the iterator then steps
            // past the command byte, or past the second byte of a DBCS character.
            m_cPreviousCommand = cCmd;
            ++it;

            return true;
        }

        /// <summary>
        /// Parses the control after 0x2B: class byte, length byte nn, then nn-1 more bytes starting
        /// with a value byte. Example: C1 02 84 sets 132 columns, since 0x84 is 132 and nn+1 is 3
        /// bytes from C1.
        /// </summary>
        private bool processControl(ref BufferIterator<byte> it)
        {
            byte cCtl = 0;
            int iNN = 0;
            int iVal = 0;

            // The saved start lets the final position be computed from nn alone, whatever the case
            // handlers read.
            BufferIterator<byte> itStart = it.Clone();

            if (it == m_vInput.End())
                return false;

            cCtl = it;
            ++it;

            if (it == m_vInput.End())
                return false;

            iNN = it;
            ++it;

            // The whole control, nn+1 bytes counted from the class byte, must already be buffered,
            // or the caller keeps it for the next chunk.
            if (m_vInput.ConsumedLength - itStart.Position < iNN + 1)
                return false;

            // nn of 0 or 1 carries no value byte, so iVal stays 0 and the handlers below that test
            // for nn == 2 do nothing.
            if (iNN > 1)
            {
                if (it == m_vInput.End())
                    return false;

                iVal = it;
                ++it;
            }

            switch (cCtl)
            {
                case 0xC1: // Set Horiz. Format
                    Logger.Trace("SCS Cmd=2B - Ctl=C1 - SHF (nn={0}, MaxCols={1})", iNN, iVal);
                    if (iNN == 2)
                        setMaxColumns(iVal);
                    // If the new width leaves the current column past the page width, the line is
                    // broken at once.
                    if (m_iCurColumn > m_iColsPerPage)
                        newLineCR();
                    break;

                case 0xC2: // Set Vert. Format
                    Logger.Trace("SCS Cmd=2B - Ctl=C2 - SVF (nn={0}, MaxLines={1})", iNN, iVal);
                    if (iNN == 2)
                        setMaxLineCount(iVal);
                    break;

                case 0xC6: // Set Line Density
                    Logger.Trace("SCS Cmd=2B - Ctl=C6 - SLD (nn={0}, LineDensity={1})", iNN, iVal);
                    if (iNN == 2)
                        setLineDensity(iVal);
                    break;

                case 0xD1:
                    Logger.Trace("SCS Cmd=2B - Ctl=D1 - (nn={0}, iVal=0x{1:2X}", iNN, iVal);
                    // Font selection needs nn 7 and value 5, followed by five bytes: two-byte font
                    // ID, two-byte width and one monospace flag.
                    if (iNN == 7 && iVal == 5)
                    {
                        if ((m_vInput.End() - it).Position < 5)
                        {
                            Logger.Trace("           - Ctl=D1 - SetFont (not complete)");
                            return false;
                        }

                        // Each pair is read big-endian: bytes 0x01 0x23 give 0x0123.
                        int iFontID = (it+0<<8) + (it+1); it += 2;
                        int iWidth = (it+0<<8) + (it+1); it += 2;
                        int iMono = it;++it;

                        Logger.Trace("           - Ctl=D1 - " +
                            "(nn={0}, FontID=0x{1:2X}, Width={2}, Mono={3})", iNN, iFontID, iWidth, iMono);

                        setFontStyle(iFontID, iWidth, iMono);
                    }
                    break;

                case 0xD2:
                    Logger.Trace("SCS Cmd=2B - Ctl=D2 - (nn={0}, val=0x{1:2X})", iNN, iVal);
                    switch (iVal)
                    {
                        case 0x11: // reset format
                            // NOT currently setting margins or maintaining host paper size
                            break;
                        case 0x45: // set printer state
                            break;
                        case 0x49: // set max transmission
                            break;
                        case 0x15: // set line distance
                            if (iNN == 4)
                            {
                                // The distance bytes are read only when host density or paper size
                                // is kept; otherwise they are still skipped by the nn-based
                                // repositioning at the end.
                                if (m_bMaintainHostCPIandLPI || m_bHostPaperSize)
                                {
                                    if ((m_vInput.End() - it).Position < 2)
                                    {
                                        Logger.Trace("           - Ctl=D2 - SSLD (not complete)");
                                        return false;
                                    }

                                    int iDistance = (it+0<<8) + (it+1); it += 2;

                                    Logger.Trace("           - Ctl=D2 - SSLD (LineDistance={0})", iDistance);
                                    setLineDistance(iDistance);
                                }
                            }
                            break;
                        case 0x29: // set character density
                            if (iNN == 4)
                            {
                                if ((m_vInput.End() - it).Position < 2)
                                {
                                    Logger.Trace("           - Ctl=D2 - SCD (not complete)");
                                    return false;
                                }

                                int iCType = 0;
                                int iDensity = (it+0<<8) + (it+1); it += 2;

                                // The two bytes after 0x29 hold only the density; no density
                                // type is sent, so it stays 0.
                                if (iCType == 0)
                                {
                                    Logger.Trace("           - Ctl=D2 - SCD (CharDensity={0})", iCType);
                                    setCharDensity(iDensity);
                                }
                            }
                            break;
                        case 0x40: // set printer paper size
                            // The paper size needs two big-endian words, width then height, after
                            // the value byte.
                            if (iNN >= 4 && iNN <= 6)
                            {
                                if ((m_vInput.End() - it).Position < 4)
                                {
                                    Logger.Trace("           - Ctl=D2 - SPPS (not complete)");
                                    return false;
                                }

                                int iWidth = (it+0<<8) + (it+1); it += 2;
                                int iHeight = (it+0<<8) + (it+1); it += 2;

                                Logger.Trace("           - Ctl=D1 - SPPS (Width={0}, Height={1})", iWidth, iHeight);
                                setPageSize(iWidth, iHeight);
                            }
                            break;
                        default:
                            break;
                    }
                    break;

                case 0xD3: // Set Throughput Options
                    Logger.Trace("SCS Cmd=2B - Ctl=D3 - STO (nn={0}, val=0x{1:2X})", iNN, iVal);
                    break;

                case 0xFD:
                    Logger.Trace("SCS Cmd=2B - Ctl=FD - IGC (nn={0}, val=0x{1:2X})", iNN, iVal);
                    // The shift-character option applies only on a DBCS printer, with value 3 and
                    // nn 4, and reads a two-byte setting.
                    if (m_dwPrinterType == DBCS_PRINTER && iVal == 3 && iNN == 4)
                    {
                        if ((m_vInput.End() - it).Position < 2)
                        {
                            Logger.Trace("           - Ctl=FD - IGC (not complete)");
                            return false;
                        }

                        int iSPCC = (it+0<<8) + (it+1); it += 2;
                        // Values outside 0 to 2 leave the previous setting in place.
                        if (iSPCC >= 0 && iSPCC <= 2)
                        {
                            Logger.Trace("           - Ctl=D3 - SPCC={0}", iSPCC);
                            m_iSPCC = iSPCC;
                        }
                    }
                    break;

                default:
                    Logger.Trace("SCS Cmd=2B - Ctl={0:2X} - Ignored (nn={1}, val=0x{2:2X})", cCtl, iNN, iVal);
                    break;
            }

            // The iterator always ends nn+1 bytes past the class byte, capped at what is buffered,
            // so unknown controls and unread parameters are skipped as a block.
            int iLen = Math.Min(iNN + 1, m_vInput.ConsumedLength - itStart.Position);
            it = itStart + iLen;

            return true;
        }

        /// <summary>
        /// Parses the two bytes after 0x34, a move type and a count; a move type with no case below
        /// still consumes both bytes without effect.
        /// </summary>
        private bool processMovement(ref BufferIterator<byte> it)
        {
            byte cCtl = 0;
            int iNum = 0;
            int iCount = 0;

            if (it == m_vInput.End())
                return false;

            cCtl = it;
            ++it;

            if (it == m_vInput.End())
                return false;

            iNum = it;
            ++it;

            switch (cCtl)
            {
                // Columns are 1-based, so 0 is ignored; the target is compared with the column
                // just after pending text, m_iCurColumn plus the pending byte count.
                case 0xC0: // Abs Output Col
                    Logger.Trace("SCS Cmd=34 - Move=C0 (Abs Col={0})", iNum);

                    if (iNum == 0)
                        break;

                    // Forward move pads with EBCDIC spaces (0x40). Example: column 1 with 5 bytes
                    // pending is next column 6; a target of 10 adds 4 spaces.
                    if (iNum > m_iCurColumn + m_vOutput.ConsumedLength)
                    {
                        Logger.Trace("SCS Cmd=34 - Move=C0 (Abs Col={0}) iCol > iCurColumn", iNum);

                        iCount = iNum - (m_iCurColumn + m_vOutput.ConsumedLength);
                        for (int i = 0; i < iCount; ++i)
                            addOutput(0x40);
                    }
                    else if (iNum == m_iCurColumn + m_vOutput.ConsumedLength)
                    {
                        Logger.Trace("SCS Cmd=34 - Move=C0 (Abs col) iCol == iCurColumn");
                    }
                    else
                    {
                        Logger.Trace("SCS Cmd=34 - Move=C0 (Abs col={0}) iCol < iCurColumn", iNum);

                        // Backward move pulls the write offset back without going below 0.
                        // Example: column 1, 10 bytes pending, target 5 gives iCount -6 and offset
                        // 4, so the next byte overwrites position 4, which is column 5.
                        iCount = iNum - (m_iCurColumn + m_vOutput.ConsumedLength);
                        for (int i = 0; i > iCount && m_iOutputOffset > 0; --i)
                            --m_iOutputOffset;
                    }
                    break;

                case 0xC4: // Abs Output Line
                    {
                        // The column is saved before the flush, which moves it forward by the
                        // flushed text width.
                        int iCurCol = m_iCurColumn;

                        Logger.Trace("SCS Cmd=34 - Move=C4 (Abs Line={0})", iNum);

                        if (iNum == 0)
                            Logger.Trace("SCS Cmd=34 - Move=C4 (Abs Line=0) No line 0!");

                        if (!flushOutput())
                            return false;

                        if (!checkNewPage())
                            return false;

                        iCount = iNum - m_iCurLine;
                        for (int i = 0; i < iCount; ++i)
                        {
                            if (iCurCol == 1)
                                newLineCR();
                            else
                                newLine();
                        }
                    }
                    break;

                case 0xC8: // Rel Output Col
                    Logger.Trace("SCS Cmd=34 - Move=C8 (Rel Col={0})", iNum);

                    // In DBCS mode an odd count is rounded up, e.g. 3 becomes 4 spaces, so padding
                    // keeps double-byte pairs aligned.
                    if (m_bDbcsMode && (iNum % 2) != 0)
                        ++iNum;

                    for (int i = 0; i < iNum; ++i)
                        addOutput(0x40);
                    break;

                case 0x4C: // Rel Output Line
                    Logger.Trace("SCS Cmd=34 - Move=4C (Rel Line={0})", iNum);

                    if (!flushOutput())
                        return false;

                    // The column test happens after the flush, so a line that had text advances
                    // without returning to column 1.
                    for (int i = 0; i < iNum; ++i)
                    {
                        if (m_iCurColumn == 1)
                            newLineCR();
                        else
                            newLine();
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Reads a count byte and copies that many following bytes into the output; they still pass
        /// through the overstrike rule and the EBCDIC transcoding in flushOutput.
        /// </summary>
        private bool processTransparent(ref BufferIterator<byte> it)
        {
            int iCount = 0;

            if (it == m_vInput.End())
                return false;

            iCount = it;
            ++it;

            // All counted bytes must be buffered, otherwise the whole 0x35 command waits for the
            // next chunk.
            if ((m_vInput.End() - it).Position < iCount)
                return false;

            Logger.Trace("SCS Cmd=0x35 - TRN - iCount={0}", iCount);

            for (int i = 0; i < iCount; ++i)
                addOutput(it + i);

            it += iCount;

            return true;
        }

        /// <summary>
        /// Appends at or beyond the end of pending text; inside it, a byte overwrites the existing
        /// one unless it is a space (0x40), so a space never erases text already placed there.
        /// </summary>
        private void addOutput(byte cChar)
        {
            if (m_iOutputOffset >= m_vOutput.ConsumedLength)
                m_vOutput.Add(cChar);
            else if (cChar != 0x40)
                m_vOutput[m_iOutputOffset] = cChar;

            ++m_iOutputOffset;
        }

        /// <summary>
        /// Turns pending EBCDIC bytes into a Unicode string, draws it and advances the column;
        /// nothing pending returns true without calling checkNewPage or drawText.
        /// </summary>
        private bool flushOutput()
        {
            bool bInDBCS = false;
            int iDBCSCount = 0;
            bool bDummy = false;
            StringBuilder sbUniBuffer = new StringBuilder();

            if (m_vOutput.Empty())
                return true;

            Logger.Trace("SCS flush: text size={0}", m_vOutput.ConsumedLength);

            m_bPrinting = true;

            if (!checkNewPage())
                return false;

            // The transcoder comes from the host code page, and single bytes and double-byte pairs
            // are both converted with EtoU.
            var pTranscoder = EBCDICTranscoders.Instance.Transcoder(m_sHostCodePage);
            for (var it = m_vOutput.Begin(); it != m_vOutput.End(); ++it)
            {
                bool bIncludeInOutput = true;
                ushort usUni;

                switch ((byte)it)
                {
                    // Shift-out renders as a space only when m_iSPCC is 1.
                    case 0x0e:
                        bInDBCS = true;
                        usUni = 0x20;

                        if (m_iSPCC != 1)
                            bIncludeInOutput = false;
                        break;

                    // Shift-in is dropped for m_iSPCC 0, one space for 1, and for 2 the extra
                    // append here plus the normal append give two spaces.
                    case 0x0f:
                        bInDBCS = false;
                        usUni = 0x20;

                        if (m_iSPCC == 0)
                            bIncludeInOutput = false;

                        if (m_iSPCC == 2)
                            sbUniBuffer.Append((char)usUni);
                        break;

                    // These two bytes leave DBCS mode and are rendered as a space.
                    case 0xdf:
                    case 0xff:
                        bInDBCS = false;
                        usUni = 0x20;
                        break;

                    default:
                        // In DBCS mode two bytes are joined big-endian into one code before
                        // transcoding, and each such pair is counted so the column can advance by
                        // two.
                        if (bInDBCS)
                        {
                            usUni = it;
                            if (it + 1 != m_vOutput.End())
                            {
                                ++it;
                                usUni = (ushort)(usUni << 8 | (byte)it);
                                usUni = pTranscoder.EtoU(usUni, ref bDummy);
                                ++iDBCSCount;
                            }
                        }
                        else
                        {
                            usUni = pTranscoder.EtoU(it, ref bDummy);
                        }
                        break;
                }

                if (bIncludeInOutput)
                    sbUniBuffer.Append((char)usUni);
            }

            Logger.Trace("SCS flush: size={0}, text=\"{1}\"", sbUniBuffer.Length, sbUniBuffer);

            // If drawing throws, the document is closed and marked not started before the
            // exception propagates, so the next data chunk opens a new document.
            try
            {
                drawText(sbUniBuffer.ToString());
            }
            catch (Exception)
            {
                endDoc();
                m_bDocStarted = false;
                throw;
            }

            m_vOutput.Clear();
            m_iOutputOffset = 0;
            // Each double-byte character is one string character but two columns. Example: 3
            // single-byte and 2 double-byte characters advance the column by 5 + 2 = 7.
            m_iCurColumn += sbUniBuffer.Length + iDBCSCount;

            m_bFirstLine = false;

            Logger.Trace("SCS flush: iCurColumn={0}", m_iCurColumn);

            return true;
        }

        /// <summary>
        /// Draws pending text, then moves to the next line and column 1; if the flush fails, the
        /// line and column are left unchanged.
        /// </summary>
        private void newLineCR()
        {
            if (!flushOutput())
                return;

            newLine();

            if (m_iCurLine > m_iLinesPerPage)
                m_bFormFeed = true;

            m_iCurColumn = 1;
        }

        /// <summary>
        /// Advances the line without touching the column; overriding classes can emit the line
        /// break as well.
        /// </summary>
        protected virtual void newLine()
        {
            ++m_iCurLine;
        }

        /// <summary>
        /// Lines and columns are 1-based; this also clears the form feed flag and marks the first
        /// line of the page.
        /// </summary>
        private bool startPage()
        {
            m_iCurLine = 1;
            m_iCurColumn = 1;

            m_bFormFeed = false;
            m_bFirstLine = true;

            return true;
        }

        protected virtual void endPage()
        {
        }

        /// <summary>
        /// startDoc is called on the first data chunk, and a false return makes Print fail; endDoc
        /// is called at end of job and after a failed drawText.
        /// </summary>
        protected abstract bool startDoc();
        protected abstract void endDoc();

        /// <summary>
        /// Called before drawing or an absolute line move so a subclass can start a new page;
        /// returning false aborts the flush or move.
        /// </summary>
        protected virtual bool checkNewPage()
        {
            return true;
        }

        /// <summary>
        /// Receives one transcoded text run starting at m_iCurColumn on m_iCurLine; an exception
        /// from it closes the document.
        /// </summary>
        protected abstract void drawText(string text);

        /// <summary>
        /// Format hooks called from processControl with the decoded values; the base ignores them.
        /// </summary>
        protected virtual void setCharDensity(int iDensity) { }
        protected virtual void setFontStyle(int iID, int iWidth, int iMonospaced) { }
        protected virtual void setLineDensity(int iDensity) { }
        protected virtual void setLineDistance(int iDistance) { }
        protected virtual bool setMargins() { return true; }
        protected virtual void setMaxColumns(int iMax) { }
        protected virtual void setMaxLineCount(int iMax) { }
        protected virtual void setPageSize(int iWidth, int iHeight) { }

        // adds a character (both bytes in DBCS mode); false if the second byte is still missing
        private bool addWord(ref BufferIterator<byte> innerIt, byte cCmd)
        {
            // The shift-out byte itself is always stored as a single byte even though DBCS mode
            // was just switched on.
            if (m_bDbcsMode && cCmd != 0x0E)
            {
                if (innerIt + 1 == m_vInput.End())
                {
                    Logger.Trace(@"SCS print(): DBCS character 0x%x not complete", (byte)innerIt);
                    return false; // waiting for second byte
                }
            }

            addOutput(innerIt);

            if (m_bDbcsMode && cCmd != 0x0E)
            {
                ++innerIt;
                // The iterator is left on the second byte, and processCommand's final step moves
                // past it.
                addOutput(innerIt);
            }

            return true;
        }
    }
}
