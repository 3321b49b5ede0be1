/*
 * Encodes values onto a stream in big-endian order and keeps a running count of bytes written in
 * m_Offset. Only the single-byte writer seeks to that count before writing. The other writers
 * write at the stream's current position, so the count matches the position only while every write
 * goes through this object from the start of the stream.
 */
using System;
using System.IO;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    public class RPCBinaryWriter
    {
        #region Private Fields

        private Stream m_Stream;
        private int m_Offset;

        #endregion

        #region  Constructors

        public RPCBinaryWriter(Stream stream)
        {
            m_Stream = stream;
            m_Offset = 0;
        }

        #endregion

        public int Offset
        {
            get { return m_Offset; }
        }

        /// <summary>
        /// Static helper that fills a caller-supplied array. Transcoded bytes beyond
        /// destBytes.Length are dropped, and destBytes entries past the end of the text keep their
        /// old values.
        /// </summary>
        public static void StringToByteArray(int hostPage, string stringValue, byte[] destBytes)
        {
            byte[] srcBytes = EBCDICTranscoders.ToBytes((short)hostPage, stringValue);
            Array.Copy(srcBytes, 0, destBytes, 0, Math.Min(srcBytes.Length, destBytes.Length));
        }

        public void ByteToByteArray(byte byteValue)
        {
            m_Stream.Seek(m_Offset, SeekOrigin.Begin);
            m_Stream.WriteByte(byteValue);
            m_Offset++;
        }

        public void IntToByteArray(int intValue)
        {
            byte[] bytes = BitConverter.GetBytes(intValue);
            // On a little-endian host, reversing the bytes from BitConverter gives big-endian
            // output; for example, 1 is written as 00 00 00 01.
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_Offset += 4;
        }

        public void UnsignedShortToByteArray(ushort ushortValue)
        {
            byte[] bytes = BitConverter.GetBytes(ushortValue);
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_Offset += 2;
        }

        public void ShortToByteArray(short shortValue)
        {
            byte[] bytes = BitConverter.GetBytes(shortValue);
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_Offset += 2;
        }

        public void FloatToByteArray(float floatValue)
        {
            byte[] bytes = BitConverter.GetBytes(floatValue);
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_Offset += 4;
        }

        public void DoubleToByteArray(double doubleValue)
        {
            byte[] bytes = BitConverter.GetBytes(doubleValue);
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_Offset += 8;
        }

        /// <summary>
        /// Writes a fixed-width field of exactly destLength bytes, cutting longer text and padding
        /// shorter text with zero bytes; for example, 3 bytes into a 5-byte field writes 3 bytes,
        /// then 2 zeros, and advances the count by 5.
        /// </summary>
        public void StringToByteArray(short hostPage, string stringValue, int destLength)
        {
            byte[] srcBytes = EBCDICTranscoders.ToBytes(hostPage, stringValue);
            m_Stream.Write(srcBytes, 0, Math.Min(srcBytes.Length, destLength));
            if (srcBytes.Length < destLength)
            {
                byte[] bytes = new byte[destLength - srcBytes.Length];
                m_Stream.Write(bytes, 0, bytes.Length);
            }
            m_Offset += destLength;
        }
    }
}
