/*
 * Parses the 5250 printer data stream received over telnet and answers the host.
 * OnTelnetClientDataRead hands raw bytes to an S5250MessageBuilder, which calls ProcessDataStream
 * for each message; any result other than Proper becomes a HostDataStreamException.
 * ProcessDataStream treats setup and startup messages by saving their header in m_s5250Pass and
 * turning known response codes into HostException numbers. Print data has its header stripped and
 * is raised through BufferComplete. The consumer then calls printComplete or printError, which
 * build a 10-byte reply from the saved header. Every entry point locks this instance, and the same
 * thread may re-enter those locks while a handler runs.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
    public class P5250DataStream : HostDataStreamBase
    {
        /// <summary>
        /// Separate printer-stream log category, used for message sizes, printer names and replies.
        /// </summary>
        private readonly ILogger m_PrinterStreamLogger;
        /// <summary>
        /// When true, a setup message with an empty printer name is rejected.
        /// </summary>
        private readonly bool m_IsHPTPrinting;
        #region Constructor/Destructor
        /// <summary>
        /// The message builder is created here and owned by this instance, which disposes it.
        /// </summary>
        public P5250DataStream(ITelnetClient client, ILoggerFactory loggerFactory, bool isHPTPrinting)
          : base(client, loggerFactory)
        {
            m_PrinterStreamLogger = loggerFactory.CreateLogger(LogCategory.PrinterStream);
            m_IsHPTPrinting = isHPTPrinting;
            m_bSCSUpdated = false;
            m_MessageBuilder = new S5250MessageBuilder();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            m_MessageBuilder.Dispose();
            m_MessageBuilder = null;
        }
        #endregion //Constructor/Destructor

        #region Event
        /// <summary>
        /// Handlers get a fresh copy of the print payload and its length; they may call
        /// printComplete or printError from inside the callback.
        /// </summary>
        public event BufferCompleteHandler BufferComplete;
        #endregion //Event

        /// <summary>
        /// Called by the message builder with one parsed header and its body; the return value goes
        /// back through ProcessMessage to OnTelnetClientDataRead.
        /// </summary>
        private SenseErrorCode ProcessDataStream(S5250DataStreamHeader workHeader, byte[] workBody)
        {
            lock (this)
            {
                // The body starts with a fixed header; its size is the offset at which the startup
                // configuration is read.
                var dataStreamFor5250Header = MarshalHelper.RawDeserialize<DataStreamFor5250Header>(workBody);

                int dwHeaderSize = Marshal.SizeOf(typeof(DataStreamFor5250Header));

                m_PrinterStreamLogger.Info("print_accept, bufferComplete, p5250BufferLength {0}", workBody.Length);

                // Bit 0x80 of MiscFlags1 marks a setup message and bit 0x40 a startup message;
                // both are handled in this branch.
                if ((workHeader.MiscFlags1 & 128) == 128 || (workHeader.MiscFlags1 & 64) == 64)
                { // This is setup or startup message.
                    // Saved so that later replies from sendPrtResponse can reuse this header's
                    // fields.
                    m_s5250Pass = workHeader;
                    var startUpConf = MarshalHelper.RawDeserialize<StartUpConf>(workBody, dwHeaderSize);

                    if ((workHeader.MiscFlags1 & 128) == 128)
                    { //setup message
                        if ((dataStreamFor5250Header.EscCode & 32) != 0)
                        { // This message contains SENSE-Data.
                            // Sense data is present when bit 0x20 of EscCode is set. Each listed
                            // four-byte response code throws its own HostException number, and a
                            // code not listed falls through to the checks below.
                            if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf2, 0xf7, 0xf0, 0xf2 }))
                                throw new HostException(1001);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf2, 0xf7, 0xf0, 0xf3 }))
                                throw new HostException(1002);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf2, 0xf7, 0xf7, 0xf7 }))
                                throw new HostException(1003);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf0, 0xf1 }))
                                throw new HostException(1004);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf0, 0xf2 }))
                                throw new HostException(1005);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf0, 0xf3 }))
                                throw new HostException(1006);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf0, 0xf6 }))
                                throw new HostException(1007);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf0, 0xf7 }))
                                throw new HostException(1008);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf1, 0xf0 }))
                                throw new HostException(1009);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf1, 0xf2 }))
                                throw new HostException(1010);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf1, 0xf6 }))
                                throw new HostException(1000);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf1, 0xf7 }))
                                throw new HostException(1011);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf1, 0xf8 }))
                                throw new HostException(1012);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf2, 0xf0 }))
                                throw new HostException(1013);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf2, 0xf1 }))
                                throw new HostException(1014);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf2, 0xf2 }))
                                throw new HostException(1015);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf2, 0xf3 }))
                                throw new HostException(1016);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf2, 0xf5 }))
                                throw new HostException(1017);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf2, 0xf8 }))
                                throw new HostException(1018);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf2, 0xf9 }))
                                throw new HostException(1019);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf3, 0xf4 }))
                                throw new HostException(1020);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf3, 0xf5 }))
                                throw new HostException(1021);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf3, 0xf6 }))
                                throw new HostException(1022);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf3, 0xf7 }))
                                throw new HostException(1023);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xf8, 0xf9, 0xf4, 0xf0 }))
                                throw new HostException(1024);
                            else if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xc9, 0xf9, 0xf0, 0xf4 }))
                                throw new HostException(1025);
                        } // end of if((dataStreamFor5250Header.EscCode & 0x20) != 0)

                        // Only this response code is accepted for a setup message; any other code
                        // throws 1026.
                        if (startUpConf.ResponseCode.SequenceEqual(new byte[] { 0xc9, 0xf9, 0xf0, 0xf2 }))
                        {
                            m_PrinterStreamLogger.Info("print_accept, printer name, p5250BufferLength {0}", workBody.Length);
                            m_PrinterStreamLogger.DebugHex("P5250", startUpConf.Objectname, startUpConf.Objectname.Length, false);
                            // A first byte of zero means no printer name was sent; outside HPT
                            // mode that is accepted without error.
                            if (startUpConf.Objectname[0] != '\0')
                            {
                                // The name is converted with the connection's host code page and
                                // is only logged.
                                var printer = EBCDICTranscoders.ToString((short)m_Client.Connection.HostCodePage, startUpConf.Objectname);
                                m_PrinterStreamLogger.Info("print_accept, printer name, {0}", printer);
                            }
                            else
                            { //HPT receive null printer name so, we must return HostException
                                if (m_IsHPTPrinting)
                                    throw new HostException(302);
                            }
                        }
                        else
                            throw new HostException(1026);
                    } // end of if ( (workHeader.MiscFlags1 & 0x80) == 0x80 ) // for setup message

                    // A startup message without the setup bit skips the checks above and is always
                    // accepted.
                    return SenseErrorCode.Proper;
                } // end of if ((workHeader.MiscFlags1 & 0x80) == 0x80 || (workHeader.MiscFlags1 & 0x40) == 0x40)
                else if ((workHeader.MiscFlags1 & 1) != 0 && (workHeader.MiscFlags2 & 1) != 0)
                { //isPrintData
                    // HeaderLength counts four bytes not present in workBody, so the payload
                    // starts at HeaderLength - 4; for example HeaderLength 10 starts it at index
                    // 6.
                    int iOffset = workHeader.HeaderLength - 4;
                    if (iOffset < 0 || iOffset > workBody.Length)
                    {
                        m_PrinterStreamLogger.Error("print_accept, header length {0} out of range, p5250BufferLength {1}", workHeader.HeaderLength, workBody.Length);
                        // An out-of-range header length drops the message but still reports
                        // Proper, so the connection is not failed.
                        return SenseErrorCode.Proper;
                    }
                    int iLen = workBody.Length - iOffset;
                    // A separate array gives the handlers a buffer that does not share storage
                    // with the builder's body.
                    byte[] dest = new byte[iLen];
                    Array.Copy(workBody, iOffset, dest, 0, iLen);
                    OnBufferComplete(dest, dest.Length);
                    // Set only after handlers return; if a handler throws, the flag stays
                    // unchanged and the exception propagates.
                    m_bSCSUpdated = true;
                    return SenseErrorCode.Proper;
                }
                else
                {
                    // Messages that are neither setup, startup nor print data are accepted and
                    // ignored.
                    return SenseErrorCode.Proper;
                }
            }
        }


        /// <summary>
        /// The complete flag is not used; the message builder decides where messages begin and end.
        /// </summary>
        protected override void OnTelnetClientDataRead(byte[] buffer, bool complete)
        {
            lock (this)
            {
                SenseErrorCode senseErrorCode = m_MessageBuilder.ProcessMessage(buffer, ProcessDataStream);

                if (senseErrorCode != SenseErrorCode.Proper)
                    throw new HostDataStreamException(senseErrorCode);
            }
        }

        /// <summary>
        /// End-of-row notifications carry no meaning for a printer stream.
        /// </summary>
        protected override void OnTelnetClientEndOfRow()
        {
            ;
        }

        /// <summary>
        /// Virtual so a subclass can process print data before or instead of raising the event.
        /// </summary>
        protected virtual void OnBufferComplete(byte[] data, int len)
        {
            BufferComplete?.Invoke(data, len);
        }

        /// <summary>
        /// Replies with value 129 in both response flags.
        /// </summary>
        public void printError()
        {
            lock (this)
            {
                m_PrinterStreamLogger.Error("printerror");
                sendPrtResponse(129, 129);
            }
        }

        /// <summary>
        /// Replies with zero in both response flags.
        /// </summary>
        public void printComplete()
        {
            lock (this)
            {
                m_PrinterStreamLogger.Info("printcomplete");
                sendPrtResponse(0, 0);
            }
        }

        /// <summary>
        /// True once any print data has been delivered; only setSCSUpdated clears it.
        /// </summary>
        public virtual bool isSCSUpdated()
        {
            lock (this)
            {
                return m_bSCSUpdated;
            }
        }

        #region IPrinter methods

        public virtual void setSCSUpdated(bool bUpdated)
        {
            lock (this)
            {
                m_bSCSUpdated = bUpdated;
            }
        }


        #endregion

        #region private members
        /// <summary>
        /// Builds the reply from the header saved by the last setup or startup message, with total
        /// length 10 and a four-byte header. It returns without sending only when both SNAGDSType1
        /// is not 18 and SNAGDSType2 is not 160; if either matches, the reply is sent.
        /// </summary>
        private void sendPrtResponse(int flags1, int flags2)
        {
            lock (this)
            {
                var response = m_s5250Pass; //Copy struct
                response.TotalLengthHigh = 0;
                response.TotalLengthLow = 10;

                if (response.SNAGDSType1 != 18 && response.SNAGDSType2 != 160)
                    return;
                response.MiscFlags1 = 1;
                response.MiscFlags2 = 2;
                response.HeaderLength = 4;
                response.Flags1 = (byte)flags1;
                response.Flags2 = (byte)flags2;
                response.Opcode = 1;

                // Exactly 10 serialized bytes are sent, then the client is flushed so the reply
                // leaves immediately.
                var packet = MarshalHelper.RawSerialize<S5250DataStreamHeader>(response);
                SendToClient(packet, 10);
                m_Client.Flush();
            }

        }
        #endregion

        /// <summary>
        /// Set by each print data message and read or changed through isSCSUpdated and
        /// setSCSUpdated.
        /// </summary>
        private bool m_bSCSUpdated;
        protected S5250DataStreamHeader m_s5250Pass;
        protected S5250MessageBuilder m_MessageBuilder;
    }


}
