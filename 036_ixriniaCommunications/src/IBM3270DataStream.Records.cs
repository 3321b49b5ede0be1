using System;
using System.Runtime.InteropServices;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    /// <summary>
    /// Results of processing a 3270 command or structured field; negative values are errors.
    /// </summary>
    public enum pds
    {
        PDS_OKAY_NO_OUTPUT = 0,
        PDS_OKAY_OUTPUT = 1,
        PDS_BAD_CMD = -1,
        PDS_BAD_ADDR = -2
    }
}

namespace ixrinia.Communications
{
    public partial class IBM3270DataStream
    {
        /// <summary>
        /// The reply being built; sendEndRecord sends it and empties it.
        /// </summary>
        private byte[] m_DSPTBuff = new byte[DSPTBUFFSIZE];
        private int m_iDSPTBuffLoc;

        /// <summary>
        /// The host record gathered until its end of record.
        /// </summary>
        private readonly System.IO.MemoryStream m_Record = new System.IO.MemoryStream();

        public IBM3270DataStream(ITelnetClient client, ILoggerFactory loggerFactory) : base(client, loggerFactory)
        {
            bool wide = client.Connection?.ScreenSize == ScreenSizes.Size27x132;
            m_iModelNum = wide ? 5 : 2;
            m_iMaxRows = wide ? 27 : 24;
            m_iMaxCols = wide ? 132 : 80;
            m_iRows = 24;
            m_iCols = 80;
            m_iLastChanged = -1;
        }

        protected override void putBuffer(byte[] buffer, int len)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                if (m_iDSPTBuffLoc + len > m_DSPTBuff.Length)
                {
                    Array.Resize(ref m_DSPTBuff, Math.Max(m_DSPTBuff.Length * 2, m_iDSPTBuffLoc + len));
                }
                Array.Copy(buffer, 0, m_DSPTBuff, m_iDSPTBuffLoc, len);
                m_iDSPTBuffLoc += len;
            }
        }

        private unsafe void putBuffer(byte* data, int len)
        {
            var buffer = new byte[len];
            Marshal.Copy((IntPtr)data, buffer, 0, len);
            putBuffer(buffer, len);
        }

        private short MapAttribute(byte attribute) => MapAttribute((char)attribute);

        /// <summary>
        /// The AID and the cursor address in the 12/14-bit address code.
        /// </summary>
        protected override void sendAIDaddr(byte code, int addr)
        {
            putBuffer(new[] { code }, 1);
            putBuffer(IBM3270CodeTable.Encode(addr), 2);
        }

        /// <summary>
        /// A set buffer address order.
        /// </summary>
        protected override void sendBuffAddr(int addr)
        {
            putBuffer(new byte[] { 0x11 }, 1);
            putBuffer(IBM3270CodeTable.Encode(addr), 2);
        }

        /// <summary>
        /// Gathers the host data of one record; at the end of record the 3270 command it holds
        /// runs.
        /// </summary>
        protected override void OnTelnetClientDataRead(byte[] buffer, bool complete)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                m_Record.Write(buffer, 0, buffer.Length);
                if (!complete)
                {
                    return;
                }

                var record = m_Record.ToArray();
                m_Record.SetLength(0);
                var status = ProcessDataStream(record);
                if ((int)status < 0)
                {
                    TraceStatus(status);
                }
            }
        }

        /// <summary>
        /// Runs one 3270 command (the first byte, in its local or SNA code) on the screen.
        /// </summary>
        private unsafe pds ProcessDataStream(byte[] record)
        {
            if (record.Length == 0)
            {
                return pds.PDS_OKAY_NO_OUTPUT;
            }

            fixed (byte* buf = record)
            {
                switch (record[0])
                {
                    case 0x01:
                    case 0xF1: // write
                        ctlr_write(buf, record.Length, false);
                        break;
                    case 0x05:
                    case 0xF5: // erase/write
                        ctlr_erase(false);
                        ctlr_write(buf, record.Length, true);
                        break;
                    case 0x0D:
                    case 0x7E: // erase/write alternate
                        ctlr_erase(true);
                        ctlr_write(buf, record.Length, true);
                        break;
                    case 0x0F:
                    case 0x6F: // erase all unprotected
                        ctlr_erase_all_unprotected();
                        break;
                    case 0x02:
                    case 0xF2: // read buffer
                        sendAIDaddr(m_ucAid, getCursor());
                        sendScreenContents();
                        sendEndRecord(false);
                        return pds.PDS_OKAY_OUTPUT;
                    case 0x06:
                    case 0xF6: // read modified
                        sendmodified(false, true, true, true);
                        return pds.PDS_OKAY_OUTPUT;
                    case 0x0E:
                    case 0x6E: // read modified all
                        sendmodified(true, true, true, true);
                        return pds.PDS_OKAY_OUTPUT;
                    case 0x11:
                    case 0xF3: // write structured field
                        var status = write_structured_field(buf, record.Length);
                        UpdateScreenSize();
                        return status;
                    default:
                        return pds.PDS_BAD_CMD;
                }
            }

            UpdateScreenSize();
            return pds.PDS_OKAY_NO_OUTPUT;
        }

        /// <summary>
        /// The client keeps the size of the screen the last erase chose.
        /// </summary>
        private void UpdateScreenSize()
        {
            m_Client.Rows = m_iRows;
            m_Client.Columns = m_iCols;
            m_Client.ScreenSize = m_iRows * m_iCols;
        }

        /// <summary>
        /// Read partition: a query (or query list) is answered with the query replies; the read
        /// types answer like the read commands.
        /// </summary>
        private unsafe pds sf_read_part(byte* buf, int buflen)
        {
            using (new HostDataStreamBase.Lock(this))
            {
                if (buflen < 5)
                {
                    return pds.PDS_BAD_CMD;
                }

                byte partition = buf[3];
                switch (buf[4])
                {
                    case 0x02: // query
                    case 0x03: // query list
                        if (partition != 0xFF)
                        {
                            return pds.PDS_BAD_CMD;
                        }
                        var reply = QueryReplies();
                        putBuffer(reply, reply.Length);
                        query_reply_end();
                        return pds.PDS_OKAY_OUTPUT;
                    case 0x6E: // read modified all
                        sendmodified(true, true, true, true);
                        return pds.PDS_OKAY_OUTPUT;
                    case 0xF2: // read buffer
                        sendAIDaddr(m_ucAid, getCursor());
                        sendScreenContents();
                        sendEndRecord(false);
                        return pds.PDS_OKAY_OUTPUT;
                    case 0xF6: // read modified
                        sendmodified(false, true, true, true);
                        return pds.PDS_OKAY_OUTPUT;
                    default:
                        return pds.PDS_BAD_CMD;
                }
            }
        }

        /// <summary>
        /// The query reply (AID 0x88): summary, usable area, colour, highlighting, reply modes
        /// and the implicit partition, for the model's sizes.
        /// </summary>
        private byte[] QueryReplies()
        {
            byte Hi(int value) => (byte)(value >> 8);
            byte Lo(int value) => (byte)value;
            var reply = new System.Collections.Generic.List<byte> { 0x88 };
            reply.AddRange(new byte[] { 0x00, 0x0A, 0x81, 0x80, 0x80, 0x81, 0x86, 0x87, 0x88, 0xA6 });
            reply.AddRange(new byte[] { 0x00, 0x17, 0x81, 0x81, 0x01, 0x00, Hi(m_iCols), Lo(m_iCols), Hi(m_iRows), Lo(m_iRows),
                0x01, 0x00, 0x0A, 0x02, 0xE5, 0x00, 0x02, 0x00, 0x6F, 0x09, 0x0C, Hi(m_iRows * m_iCols), Lo(m_iRows * m_iCols) });
            reply.AddRange(new byte[] { 0x00, 0x16, 0x81, 0x86, 0x00, 0x08, 0x00, 0xF4, 0xF1, 0xF1, 0xF2, 0xF2, 0xF3, 0xF3,
                0xF4, 0xF4, 0xF5, 0xF5, 0xF6, 0xF6, 0xF7, 0xF7 });
            reply.AddRange(new byte[] { 0x00, 0x0D, 0x81, 0x87, 0x04, 0x00, 0xF0, 0xF1, 0xF1, 0xF2, 0xF2, 0xF4, 0xF4 });
            reply.AddRange(new byte[] { 0x00, 0x07, 0x81, 0x88, 0x00, 0x01, 0x02 });
            reply.AddRange(new byte[] { 0x00, 0x11, 0x81, 0xA6, 0x00, 0x00, 0x0B, 0x01, 0x00, 0x00, 0x50, 0x00, 0x18,
                Hi(m_iMaxCols), Lo(m_iMaxCols), Hi(m_iMaxRows), Lo(m_iMaxRows) });
            return reply.ToArray();
        }
    }
}

namespace ixrinia.CommunicationsX
{
    /// <summary>
    /// The helpers of the native module the 3270 stream came with: memory blocks and the two
    /// terminal types.
    /// </summary>
    internal static unsafe class Module1
    {
        /// <summary>Terminal type when 27x132 is possible.</summary>
        public static readonly char[] et = "IBM-3278-5-E".ToCharArray();

        /// <summary>Terminal type of a 24x80 display.</summary>
        public static readonly char[] ey = "IBM-3278-2-E".ToCharArray();

        /// <summary>Allocates a zeroed block of size bytes.</summary>
        public static void* acq(uint size)
        {
            var block = (byte*)Marshal.AllocHGlobal((int)Math.Max(size, 1u));
            for (uint i = 0; i < size; i++)
            {
                block[i] = 0;
            }
            return block;
        }

        /// <summary>Frees a block from acq.</summary>
        public static void acs(void* block)
        {
            if (block != null)
            {
                Marshal.FreeHGlobal((IntPtr)block);
            }
        }
    }
}
