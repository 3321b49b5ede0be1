/*
 * Decodes values from a byte buffer stored in big-endian order and moves a shared cursor past each
 * value it reads. Each numeric reader reverses its bytes inside the buffer itself before
 * converting them. Values must therefore be read in their wire order, and the same bytes should
 * not be decoded twice.
 */
using System;
using System.Runtime.InteropServices;

namespace ixrinia.ApplicationContext
{
    public class RPCBinaryReader
    {
        #region Private Fields

        private byte[] m_Buffer;
        /// <summary>
        /// Cursor into m_Buffer. Every read method starts here and advances it by the number of
        /// bytes it consumed.
        /// </summary>
        private int m_Offset;

        #endregion

        #region  Constructors

        public RPCBinaryReader(byte[] bytes, int offset)
        {
            m_Buffer = bytes;
            m_Offset = offset;
        }

        #endregion

        public int Offset
        {
            get { return m_Offset; }
        }

        public byte ByteArrayToByte()
        {
            byte val = m_Buffer[m_Offset];
            m_Offset++;
            return val;
        }

        public int ByteArrayToInt()
        {
            // Reversing in place turns the big-endian wire bytes into the little-endian order that
            // BitConverter expects on a little-endian host, and it leaves the caller's array
            // altered.
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(Int32)));
            int offset = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(Int32));
            return BitConverter.ToInt32(m_Buffer, offset);
        }

        /// <summary>
        /// The unsigned value is returned widened to int; for example, bytes 01 02 are reversed to
        /// 02 01 and yield 258.
        /// </summary>
        public int ByteArrayToUnsignedShort()
        {
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(UInt16)));
            int offset = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(UInt16));
            return BitConverter.ToUInt16(m_Buffer, offset);
        }

        public short ByteArrayToShort()
        {
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(Int16)));
            int offset = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(Int16));
            return BitConverter.ToInt16(m_Buffer, offset);
        }

        public float ByteArrayToFloat()
        {
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(float)));
            int offset = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(float));
            return BitConverter.ToSingle(m_Buffer, offset);
        }

        public double ByteArrayToDouble()
        {
            Array.Reverse(m_Buffer, m_Offset, Marshal.SizeOf(typeof(double)));
            int offset = m_Offset;
            m_Offset += Marshal.SizeOf(typeof(double));
            return BitConverter.ToDouble(m_Buffer, offset);
        }

        public string ByteArrayToString(short codePage, int length)
        {
            byte[] tmp = new byte[length];
            Array.Copy(m_Buffer, m_Offset, tmp, 0, length);
            // The cursor moves by the full field length even when the text ends early at a NUL.
            m_Offset += length;
            var myString = Utilities.EBCDICTranscoders.ToString(codePage, tmp);

            // Only the text before the first NUL is kept, so a field holding A, B, NUL, NUL
            // returns "AB".
            int zeroIndex = myString.IndexOf('\0');
            if (zeroIndex >= 0)
            {
                myString = myString.Substring(0, zeroIndex);
            }
            return myString;
        }
    }
}
