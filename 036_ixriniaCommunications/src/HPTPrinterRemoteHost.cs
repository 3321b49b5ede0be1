/*
 * Splits received print data into records, each preceded by a two-byte header holding a code and a
 * body length, and sends each completed record to a local printer. Record bodies are gathered in a
 * 16 KB buffer, and m_PrintBufferRemaining carries over between calls, so a record split across
 * several buffers is continued on the next call. The printer is created through the injected
 * factory when the first record of a document completes. A zero byte where a header is expected
 * ends the document and disposes the printer. After each buffer the owning P5250DataStream is told
 * to send a completion response, or an error response if an exception escapes.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
    public class HPTPrinterRemoteHost : PrinterRemoteHost
    {
        /// <summary>
        /// Factory used to open the local printer named by the connection; it is called lazily,
        /// once per document, when the first record has been fully received.
        /// </summary>
        private readonly CreateLocalPrinterrDelegate m_CreateLocalPrinter;

        #region constructor/destructor
        /// <summary>
        /// The print buffer is allocated once and reused for every record; counters start at zero
        /// so the first byte of the first buffer is read as a header or an end-of-document marker.
        /// </summary>
        public HPTPrinterRemoteHost(Connection connection, ILoggerFactory loggerFactory, CreateTelnetClientDelegate createTelnetClient, CreateLocalPrinterrDelegate createLocalPrinter)
          : base(connection, loggerFactory, createTelnetClient)
        {
            m_CreateLocalPrinter = createLocalPrinter;
            m_PrintBufferRemaining = 0;
            m_pPrtBuff = new byte[16384];
            m_dwPrtBuffcnt = 0;
        }

        /// <summary>
        /// The base is disposed first, then any printer still open from an unfinished document is
        /// released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            m_Printer?.Dispose();
            m_Printer = null;
        }
        #endregion
        #region overrides
        /// <summary>
        /// Each loop pass either reads a header, ends the document, or copies as much of the
        /// current record body as this buffer holds. A record that completes inside this buffer is
        /// written at once; a partial one waits for the next call with its count kept in
        /// m_PrintBufferRemaining.
        /// </summary>
        protected override void OnBufferComplete(byte[] data, int dataLength)
        {
            BufferState state = default;
            state.data = data;
            state.host = this;
            P5250DataStream dataStream = (P5250DataStream)this.DataStream;
            try
            {
                int offset = 0;
                while (offset < dataLength)
                {
                    // check if last packet for print-job, which contains one byte zero
                    if (m_PrintBufferRemaining == 0 && state.data[offset] == '\0')
                    {
                        m_PrinterLogger.Info("print_accept HPT, EndDoc, ibmptr {0}", offset);
                        // The zero byte is consumed, and because the loop breaks, any bytes after
                        // it in this buffer are not processed.
                        ++offset;
                        // End Document and finish
                        m_Printer?.Dispose();
                        m_Printer = null;
                        // Resetting the fill count means the next document's first record starts
                        // at the beginning of the buffer.
                        m_dwPrtBuffcnt = 0;
                        break;
                    }
                    if (m_PrintBufferRemaining == 0)
                    {
                        // With Pack = 1 the header is two bytes; the check uses both the reported
                        // length and the real array length, and stops processing this buffer if
                        // fewer than two bytes remain.
                        if (dataLength - offset < Marshal.SizeOf(typeof(PrinterHeader)) || state.data.Length - offset < Marshal.SizeOf(typeof(PrinterHeader)))
                        {
                            m_PrinterLogger.Info("print_accept HPT, incomplete header, ibmptr {0}", offset);
                            break;
                        }
                        PrinterHeader printerHeader = ReadHeader(ref offset, ref state);

                        // A code other than 3 is only logged; the length that follows is still
                        // used.
                        if (printerHeader.Code != 3)
                        {
                            m_PrinterLogger.Info("print_accept HPT, 0x03 not found:");
                        }

                        // Length is a byte, so a record body is at most 255 bytes and always fits
                        // in the 16 KB buffer.
                        m_PrintBufferRemaining = printerHeader.Length;
                        m_PrinterLogger.Info("print_accept HPT, ibmcode {0}, ibmptr {1}", m_PrintBufferRemaining, offset);
                        m_dwPrtBuffcnt = 0;
                    }
                    // Example: 200 bytes remaining and 150 bytes left after offset copies 150,
                    // leaves 50 remaining, and the loop ends; the next call continues the same
                    // record without reading a header.
                    int length = Math.Min(m_PrintBufferRemaining, (dataLength - offset));

                    Array.Copy(state.data, offset, m_pPrtBuff, m_dwPrtBuffcnt, length);

                    offset += length;

                    m_dwPrtBuffcnt += length;
                    
                    m_PrintBufferRemaining -= length;
                    // A zero terminator is placed after the data; it is not included in the count
                    // passed to Write.
                    m_pPrtBuff[m_dwPrtBuffcnt] = 0;
                    
                    if (m_PrintBufferRemaining == 0)
                    {
                        m_PrinterLogger.Info("print_accept HPT, ibmcode = {0}, hprinter {1}", m_PrintBufferRemaining, Connection.PrinterName);
                        // First page : open the printer
                        if (m_Printer == null)
                        {
                            // The printer stays open across records until the zero end marker or
                            // Dispose releases it.
                            m_Printer = m_CreateLocalPrinter(Connection.PrinterName);
                            m_PrinterLogger.Info("print_accept HPT, BeginDoc, hprinter {0}", Connection.PrinterName);
                        }

                        m_PrinterLogger.Info("print_accept HPT, WritePrinter, prtBuffcnt {0}", m_dwPrtBuffcnt);
                        m_PrinterLogger.DebugHex("HPT", m_pPrtBuff, m_dwPrtBuffcnt, false);

                        // Only the current record's bytes are written, since m_dwPrtBuffcnt was
                        // reset when its header was read.
                        m_Printer.Write(m_pPrtBuff, (uint)m_dwPrtBuffcnt);
                    }
                }
                // Reached once per call, whether or not the document ended, so a completion
                // response follows every successfully handled buffer.
                dataStream.printComplete();
            }
            catch (Exception)
            {
                // The error response is sent before the exception is rethrown to the caller.
                dataStream.printError();
                throw;
            }
        }

        /// <summary>
        /// Deserializes the header at the current offset and advances offset past it; the caller
        /// has already checked that two bytes are available.
        /// </summary>
        private PrinterHeader ReadHeader(ref int offset, ref BufferState state)
        {
            var printerHeader = MarshalHelper.RawDeserialize<PrinterHeader>(state.data, offset);

            if (printerHeader.Code != 3)
            {
                m_PrinterLogger.Info("print_accept HPT, 0x03 not found:");
            }
            m_PrinterLogger.Info("print_accept HPT, ibmcode {0}, ibmptr {1}", printerHeader.Code, printerHeader.Length);
            offset += Marshal.SizeOf(typeof(PrinterHeader));
            return printerHeader;
        }

        #endregion

        #region private members
        /// <summary>
        /// Null between documents; set on the first completed record and cleared at the end marker
        /// or on Dispose.
        /// </summary>
        private ILocalPrinter m_Printer;
        /// <summary>
        /// Bytes of the current record body still expected; zero means the next byte is a header or
        /// the end marker.
        /// </summary>
        private int m_PrintBufferRemaining;

        private readonly byte[] m_pPrtBuff;
        /// <summary>
        /// Number of body bytes of the current record gathered so far in m_pPrtBuff.
        /// </summary>
        private int m_dwPrtBuffcnt;

        #region struct for method
        [StructLayout(LayoutKind.Auto)]
        private struct BufferState
        {
            public byte[] data;
            public HPTPrinterRemoteHost host;
        }
        /// <summary>
        /// Packed layout so the header maps exactly onto two consecutive bytes of the stream.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct PrinterHeader
        {
          public readonly byte Code;
          public readonly byte Length;
        };
        #endregion
        #endregion
    }
}
