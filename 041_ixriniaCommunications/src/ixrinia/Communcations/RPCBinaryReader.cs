using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Linq;

using ixrinia.Utilities;

namespace ixrinia.Communcations
{
    /// <summary>
    /// This class performs reads of binary data similar to a BinaryReader, but performs bitwise operations
    /// required to read host byte order.
    /// </summary>
    public class RPCBinaryReader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RPCBinaryReader"/> class.
        /// </summary>
        /// <param name="bytes">The buffer to read from.</param>
        /// <param name="offset">The start offset.</param>
        public RPCBinaryReader(byte[] bytes, int offset)
        {
            m_Buffer = bytes;
            m_Offset = offset;
        }

        private byte[] m_Buffer;
        private int m_Offset;
        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <value>
        /// The offset.
        /// </value>
        public int Offset
        {
            get
            {
                return m_Offset;
            }
        }

        /// <summary>
        /// Converts the binary data in an array to a given primative type.
        /// </summary>
        /// <returns></returns>
        public byte ByteArrayToByte()
        {
            byte nextByte = m_Buffer[m_Offset];
            m_Offset++;

            return nextByte;
        }

        /// <summary>
        /// Reads a 32 bit integer from the buffer.
        /// </summary>
        /// <returns></returns>
        public int ByteArrayToInt()
        {
            // The four bytes are reversed in place to turn big-endian host order into
            // little-endian for BitConverter, so the caller's buffer is changed and reading the
            // same offset twice gives a different value.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(int)));
            int result = BitConverter.ToInt32(m_Buffer, m_Offset);
            m_Offset += Marshal.SizeOf(typeof(int));
            return result;
        }

        /// <summary>
        /// Reads an unsigned short from the buffer.
        /// </summary>
        /// <returns></returns>
        public int ByteArrayToUnsignedShort()
        {
            // Reverses the two bytes in place before decoding; the result is widened to int so
            // values 0 to 65535 stay positive.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(ushort)));
            int result = BitConverter.ToUInt16(m_Buffer, m_Offset);
            m_Offset += Marshal.SizeOf(typeof(ushort));
            return result;
        }

        /// <summary>
        /// Converts the binary data in an array to a given primative type.
        /// </summary>
        /// <returns></returns>
        public short ByteArrayToShort()
        {
            // The two bytes are swapped in place in the source buffer before decoding, as with the
            // other numeric reads.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(short)));
            int result = BitConverter.ToInt16(m_Buffer, m_Offset);
            m_Offset += Marshal.SizeOf(typeof(short));
            return (short)result;
        }

        /// <summary>
        /// Reads an 32 bit floating point number from the buffer.
        /// </summary>
        /// <returns></returns>
        public float ByteArrayToFloat()
        {
            // IEEE single bytes are reversed in place, so the buffer holds little-endian bytes at
            // this offset afterwards.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(float)));
            var result = BitConverter.ToSingle(m_Buffer, m_Offset);
            m_Offset += Marshal.SizeOf(typeof(float));

            return result;
        }

        /// <summary>
        /// Reads a 64 bit floating point number from the buffer.
        /// </summary>
        /// <returns></returns>
        public double ByteArrayToDouble()
        {
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(double)));
            var result = BitConverter.ToDouble(m_Buffer, m_Offset);
            m_Offset += Marshal.SizeOf(typeof(double));

            return result;
        }

        /// <summary>
        /// Converts a byte array to string.
        /// </summary>
        /// <param name="codePage">The code page.</param>
        /// <param name="length">The length.</param>
        /// <returns>THe converted value.</returns>
        public string ByteArrayToString(short codePage, int length)
        {
            // Exactly length bytes are consumed even when the text ends early, so the offset stays
            // aligned with fixed-width host fields.
            var destBytes = new byte[length];
            Array.Copy(m_Buffer, m_Offset, destBytes, 0, length);
            m_Offset += length;
            var destString = EBCDICTranscoders.ToString(codePage, destBytes);

            // Text after the first NUL is dropped; for example a 10-byte field holding "ABC" then
            // seven zero bytes returns "ABC".
            int pos = destString.IndexOf('\0');

            if (pos >= 0)
            {
                destString = destString.Substring(0, pos);
            }
            return destString;
        }
    }
}
