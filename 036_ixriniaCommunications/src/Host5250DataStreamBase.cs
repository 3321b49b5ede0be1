/*
 * Builds and sends 5250 data stream records to the client, and passes received telnet data to a
 * message builder for parsing. Incoming bytes go through OnTelnetClientDataRead to the builder,
 * which calls back the subclass's processDataStream; a result other than Proper can be raised as a
 * HostDataStreamException. Outgoing records are built in two steps. First the putBuffer overloads
 * append bytes to m_DSPTBuff at m_iDSPTBuffLoc. Then sendSpecialRecord writes a header sized from
 * that count, sends the queued bytes and any extra data, and resets the count. The buffer, the
 * header and the error line are guarded by m_LockObject.
 */
using System;
using System.Runtime.InteropServices;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public abstract class Host5250DataStreamBase : HostDataStream
    {
        /// <summary>
        /// Header template for outgoing records; sendSpecialRecord edits its length and flag bytes
        /// and reassigns the saved value after a completed send.
        /// </summary>
        protected S5250DataStreamHeader m_s5250Pass;
        protected S5250MessageBuilder m_MessageBuilder;
        /// <summary>
        /// Fixed-size staging area of DSPTBUFFSIZE bytes for record body bytes queued by putBuffer;
        /// it never grows, so queuing past its end throws.
        /// </summary>
        protected byte[] m_DSPTBuff;
        /// <summary>
        /// Both the next write index into m_DSPTBuff and the count of queued bytes;
        /// sendSpecialRecord resets it to 0 after a completed send.
        /// </summary>
        protected int m_iDSPTBuffLoc;
        /// <summary>
        /// While null, the error line properties fall back to the base class values.
        /// </summary>
        protected ErrorLine? m_ErrorLine = null;

        /// <summary>
        /// Called back by the message builder with a parsed header and body; OnTelnetClientDataRead
        /// treats any result other than SenseErrorCode.Proper as an error.
        /// </summary>
        protected abstract SenseErrorCode processDataStream(S5250DataStreamHeader workHeader, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] workBody); 


        /// <summary>
        /// When true, a processing error throws even for non-printer sessions; printer sessions
        /// throw regardless of this flag.
        /// </summary>
        public bool ThrowExceptionsOnError { get; set; }

        protected Host5250DataStreamBase(ITelnetClient client, ILoggerFactory loggerFactory) : base(client, loggerFactory)
        {
            m_MessageBuilder = new S5250MessageBuilder();
            m_iDSPTBuffLoc = 0;
            m_DSPTBuff = new byte[DSPTBUFFSIZE];
        }

        /// <summary>
        /// The base is disposed first; the null-conditional call and the reset to null make a
        /// second Dispose a no-op for the builder.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            m_MessageBuilder?.Dispose();
            m_MessageBuilder = null;
        }

        /// <summary>
        /// Reports the position from m_ErrorLine when one is set, otherwise the inherited position;
        /// the nested lock in TryGetErrorLine is re-entered on the same thread, which Monitor
        /// allows.
        /// </summary>
        protected override int ErrorLinePosition
        {
            get
            {
                lock (m_LockObject)
                {
                    int errorPosition = -1;
                    int errorLength = -1;
                    if (TryGetErrorLine(ref errorPosition, ref errorLength))
                    {
                        return errorPosition;
                    }
                    return base.ErrorLinePosition;
                }
            }
        }

        /// <summary>
        /// Same fallback as ErrorLinePosition, returning the length instead.
        /// </summary>
        protected override int ErrorLineLength
        {
            get
            {
                lock (m_LockObject)
                {
                    int errorPosition = -1;
                    int errorLength = -1;
                    if (TryGetErrorLine(ref errorPosition, ref errorLength))
                    {
                        return errorLength;
                    }
                    return base.ErrorLineLength;
                }
            }
        }

        /// <summary>
        /// Copies both values out of m_ErrorLine and returns true when it is set; otherwise the
        /// arguments are left unchanged and it returns false.
        /// </summary>
        private bool TryGetErrorLine(ref int errorPosition, ref int errorLength)
        {
            lock (m_LockObject)
            {
                if (m_ErrorLine.HasValue)
                {
                    errorPosition = m_ErrorLine.Value.ErrorPosition;
                    errorLength = m_ErrorLine.Value.ErrorLength;
                    return true;
                }
                else
                    return false;
            }
        }

        protected override void OnTelnetClientDataRead(byte[] buffer, bool bComplete)
        {
            using(new Lock(this))
            {
                SenseErrorCode errorCode = SenseErrorCode.Proper;

                // Batch mode hands the whole buffer to ProcessBatchMessage, otherwise
                // ProcessMessage is used; both are given processDataStream as the callback.
                if (m_Client.Connection.UseBatchMode)
                {
                    errorCode = m_MessageBuilder.ProcessBatchMessage(buffer, processDataStream);
                }
                else
                {
                    errorCode = m_MessageBuilder.ProcessMessage(buffer, new ProcessMessageDelegate(processDataStream));
                }

                //if the session is a printer AND there's an error; error out
                //if the session is NOT a printer, AND the "throw on error flag is set, then error out.
                if (errorCode != SenseErrorCode.Proper && (m_Client.Connection.IsPrinterDevice || this.ThrowExceptionsOnError))
                {
                    throw new HostDataStreamException(errorCode);
                }
            }
        }

        /// <summary>
        /// Sends one record: a header whose length covers the queued m_DSPTBuff bytes plus
        /// iDataLen, then the queued bytes, then pData, then a flush. Callers queue body bytes with
        /// putBuffer first; the queue is emptied only when the send completes.
        /// </summary>
        protected override void sendSpecialRecord(byte flags, byte[] pData, int iDataLen)
        {
            lock (m_LockObject)
            {

                // Kept so that m_s5250Pass is reassigned this value once the record is sent.
                S5250DataStreamHeader old_s5250Pass = m_s5250Pass;
                
                if (m_Client.Connection.UseBatchMode)
                {
                    webFacingHeader header;
                    // Example: 20 queued bytes and 5 data bytes give 20 + 16 + 5 = 41, written in
                    // network byte order.
                    header.length = NetworkHelper.HostToNetworkOrder(m_iDSPTBuffLoc
                        + 16 // length of the header
                        + iDataLen); // number of bytes in the data structure itself
                    header.protocolByte = 0x1f;
                    header.dsOffset = NetworkHelper.HostToNetworkOrder(15);

                    // only 3 parameters are supported
                    header.paramCount = NetworkHelper.HostToNetworkOrder(3);

                    header.opcode = m_s5250Pass.Opcode;
                    header.flags1 = 0;
                    header.flags2 = 0;
                    header.codepage = NetworkHelper.HostToNetworkOrder(m_Client.HostCodePage);

                    // flags1 starts at 0, so the mask leaves 0 and the result equals the caller's
                    // flags byte; flags2 likewise stays 0.
                    header.flags1 = (byte)(header.flags1 & 0x38);
                    header.flags1 = (byte)(header.flags1 | flags);

                    header.flags2 = (byte)(header.flags2 & 0x7F);

                    byte[] seBytes = header.RawSerialize();
                    this.SendToClient(seBytes, seBytes.Length);
                }
                else
                {
                    // The total is split into two bytes. Example: 300 queued bytes and no data
                    // give 310 = 0x0136, so the high byte is 0x01 and the low byte 0x36. Totals
                    // above 0xFFFF lose their upper bits.
                    m_s5250Pass.TotalLengthHigh = (byte)(((m_iDSPTBuffLoc + 10 + iDataLen) >> 8) & 0xFF);
                    m_s5250Pass.TotalLengthLow = (byte)((m_iDSPTBuffLoc + 10 + iDataLen) & 0xFF);

                    // Returns without sending when neither type byte matches; the length bytes set
                    // above then stay in m_s5250Pass and the queued bytes stay in m_DSPTBuff.
                    if (m_s5250Pass.SNAGDSType1 != 0x12 && m_s5250Pass.SNAGDSType2 != 0xa0)
                    {
                        return;
                    }

                    m_s5250Pass.MiscFlags1 = 0;
                    m_s5250Pass.MiscFlags2 = 0;

                    // Only bits 0x38 of the existing Flags1 survive before the caller's flags are
                    // ORed in; Flags2 loses its top bit.
                    m_s5250Pass.Flags1 = (byte)(m_s5250Pass.Flags1 & 0x38);
                    m_s5250Pass.Flags1 = (byte)(m_s5250Pass.Flags1 | flags);

                    m_s5250Pass.Flags2 = (byte)(m_s5250Pass.Flags2 & 0x7F);

                    byte[] seBytes = m_s5250Pass.RawSerialize();
                    // Only the first 10 serialized bytes go out, matching the 10 counted in the
                    // length above.
                    this.SendToClient(seBytes, 10);
                }
                SendToClient(m_DSPTBuff, m_iDSPTBuffLoc);

                if (iDataLen > 0)
                {
                    this.SendToClient(pData, iDataLen); //send the data
                }

                m_Client.Flush();
                // Resetting the index empties the queue, so the next record starts at offset 0.
                m_iDSPTBuffLoc = 0;
                m_Client.NonBusyKeySent = true;

                m_s5250Pass = old_s5250Pass;
            }
        }

        protected override void putBuffer(byte[] buffer, int len)
        {
            lock (m_LockObject)
            {
                // Array.Copy throws if len runs past the end of m_DSPTBuff, and m_iDSPTBuffLoc
                // then stays unchanged.
                Array.Copy(buffer, 0, m_DSPTBuff, m_iDSPTBuffLoc, len);
                m_iDSPTBuffLoc += len;
            }
        }

        protected void putBuffer<TType>(TType typeValue)
        {
            lock (m_LockObject)
            {
                byte[] data = typeValue.RawSerialize<TType>();
                putBuffer(data, data.Length);
            }
        }

        protected void putBuffer<TType>(TType[] typeValueArray) where TType : struct
        {
            lock (m_LockObject)
            {
                // The size is the element count times the marshalled element size; for example,
                // four ushort values give 8 bytes. Buffer.BlockCopy accepts only arrays of
                // primitive types and throws otherwise.
                byte[] data = new byte[typeValueArray.Length * Marshal.SizeOf(typeof(TType))];

                Buffer.BlockCopy(typeValueArray, 0, data, 0, data.Length);
                putBuffer(data, data.Length);
            }
        }

        protected void putBuffer(byte @byte)
        {
            lock (m_LockObject)
            {
                // Throws IndexOutOfRangeException once the buffer is full, before the index
                // advances.
                m_DSPTBuff[m_iDSPTBuffLoc] = @byte;
                m_iDSPTBuffLoc++;
            }
        }

    }
}
