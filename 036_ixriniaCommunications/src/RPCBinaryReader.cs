using System;
using System.Linq;
using System.Runtime.InteropServices;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    /// <summary>
    /// Provides methods to perform reads from a byte buffer.
    /// </summary>
    public class RPCBinaryReader
    {
        /// <summary>
        /// The reader byte-swaps numeric fields in place, so reading the same offset twice returns
        /// a different value; callers must not reuse or share the buffer expecting the original
        /// bytes.
        /// </summary>
        private byte[] m_Buffer;
        private int m_Offset;

        /// <summary>
        /// Initialises an instance of this class.
        /// </summary>
        /// <param name="bytes">Buffer contain bytes to be read.</param>
        /// <param name="offset">Offset in buffer to starting reading.</param>
        public RPCBinaryReader(byte[] bytes, int offset)
        {
            m_Buffer = bytes;
            m_Offset = offset;
        }

        /// <summary>
        /// Access method to current read offset.
        /// </summary>
        public int Offset
        {
            get
            {
                return m_Offset;
            }
        }

        /// <summary>
        /// Converts a byte in a byte array to a byte.
        /// </summary>
        /// <returns>The converted byte value.</returns>
        public byte ByteArrayToByte()
        {
            byte byteVal;
            // No bounds check beyond the array's own; reading past the end throws
            // IndexOutOfRangeException and leaves the offset unchanged.
            byteVal = m_Buffer[m_Offset];
            m_Offset += 1;
            return byteVal;
        }

        /// <summary>
        /// Converts four consecutive bytes in a byte array to an int.
        /// </summary>
        /// <returns>The converted int value.</returns>
        public int ByteArrayToInt()
        {
            // Little endian - byteswap int bytes.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(int)));
            // The offset is captured before advancing so the conversion reads the bytes just
            // swapped into little-endian order, e.g. 00 00 01 02 becomes 258.
            int intValueToConvert = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(int));

            return BitConverter.ToInt32(m_Buffer, intValueToConvert);
        }

        /// <summary>
        /// Converts two consecutive bytes in a byte array to an unsigned short.
        /// </summary>
        /// <returns>The converted unsigned short value.</returns>
        public int ByteArrayToUnsignedShort()
        {
            // Reversing two bytes turns big-endian 01 02 into 02 01, which ToUInt16 reads as 258;
            // the result is widened to int, so it never goes negative.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(ushort)));
            int intValueToConvert = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(ushort));

            return BitConverter.ToUInt16(m_Buffer, intValueToConvert);
        }

        /// <summary>
        /// Converts two consecutive bytes in a byte array to a short.
        /// </summary>
        /// <returns>The converted short value.</returns>
        public short ByteArrayToShort()
        {
            // Little endian - byteswap int bytes.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(short)));
            // Same in-place swap as the other readers; FF FE reads as -2 here but as 65534 through
            // ByteArrayToUnsignedShort.
            int intValueToConvert = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(short));

            return BitConverter.ToInt16(m_Buffer, intValueToConvert);
        }

        /// <summary>
        /// Converts four consecutive bytes in a byte array to a float.
        /// </summary>
        /// <returns>The converted float value.</returns>
        public float ByteArrayToFloat()
        {
            // Little endian - byteswap float bytes.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(float)));
            // The four bytes are treated as a big-endian IEEE single; the swap happens before
            // BitConverter so the bit pattern matches on a little-endian host.
            int intValueToConvert = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(float));

            return BitConverter.ToSingle(m_Buffer, intValueToConvert);
        }

        /// <summary>
        /// Converts eight consecutive bytes in a byte array to a double.
        /// </summary>
        /// <returns>The converted double value.</returns>
        public double ByteArrayToDouble()
        {
            // Little endian - byteswap double bytes.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(double)));
            int intValueToConvert = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(double));

            return BitConverter.ToDouble(m_Buffer, intValueToConvert);
        }

        /// <summary>
        /// Convert a sequence of bytes to a string.
        /// </summary>
        /// <param name="codePage">Codepage used for sequence of bytes.</param>
        /// <param name="length">The length of the byte buffer to convert.</param>
        /// <returns>The string created.</returns>
        public string ByteArrayToString(short codePage, int length)
        {
            // A zero length yields an empty string and leaves the offset unchanged; a negative
            // length throws before the offset moves.
            byte[] bytes = new byte[length];
            Array.Copy(m_Buffer, m_Offset, bytes, 0, length);
            // The offset advances by the full field length even when the text ends early at a
            // null, so the next read starts after the fixed-width field.
            m_Offset += length;

            string stringValue = EBCDICTranscoders.ToString(codePage, bytes);
            // Strip off any nulls at the end or middle of the string.
            int nIndex = stringValue.IndexOf('\0');
            // Everything from the first null onward is dropped, including any non-null text after
            // it.
            if (nIndex >= 0)
                stringValue = stringValue.Substring(0, nIndex);

            return stringValue;
        }
    }
}
