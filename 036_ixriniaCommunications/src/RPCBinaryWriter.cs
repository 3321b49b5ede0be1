using System;
using System.Text;
using System.Linq;
using System.IO;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    /// <summary>
    /// Provides methods to perform writes to a byte buffer.
    /// </summary>
    public class RPCBinaryWriter
    {
        /// <summary>
        /// The writer tracks its own offset and only ByteToByteArray seeks to it; the other writes
        /// go wherever the stream's position already is, so both must stay in step.
        /// </summary>
        private Stream m_Stream;
        private int m_Offset;

        /// <summary>
        /// Initialises an instance of this class using a MemoryStream.
        /// </summary>
        /// <param name="stream">Stream to write/read virtual memory.</param>
        public RPCBinaryWriter(Stream stream)
        {
            m_Stream = stream;
            m_Offset = 0;
        }

        /// <summary>
        /// Access method to current write offset.
        /// </summary>
        public int Offset
        {
            get
            {
                return m_Offset;
            }
        }

        /// <summary>
        /// Converts a string to a byte array.
        /// </summary>
        /// <param name="hostPage">Codepage used to perform EBCDIC conversion.</param>
        /// <param name="stringValue">The string to convert.</param>
        /// <param name="destBytes">Destination buffer for string conversion.</param>
        public static void StringToByteArray(int hostPage, string stringValue, byte[] destBytes)
        {
            // Bytes beyond the destination length are cut off, and a shorter result leaves the
            // rest of the destination as it was, not padded.
            byte[] convertBytes = EBCDICTranscoders.ToBytes((short)hostPage, stringValue);
            
            // Copy the string from the array.
            Array.Copy(convertBytes, 0, destBytes, 0, Math.Min(convertBytes.Length, destBytes.Length));
        }

        /// <summary>
        /// Converts a byte into a byte array.
        /// </summary>
        /// <param name="byteValue">The byte value to convert.</param>
        public void ByteToByteArray(byte byteValue)
        {
            // Seeking to the tracked offset first makes the byte land where Offset says even if
            // the stream position was moved elsewhere.
            m_Stream.Seek(m_Offset, SeekOrigin.Begin);
            m_Stream.WriteByte(byteValue);
            m_Offset += 1;
        }

        /// <summary>
        /// Converts an integer into a byte array.
        /// </summary>
        /// <param name="intValue">The integer value to convert.</param>
        public void IntToByteArray(int intValue)
        {
            // GetBytes gives host order; reversing yields big-endian, so 258 is written as 00 00
            // 01 02.
            byte[] bytes = BitConverter.GetBytes(intValue);
            
            // Little endian - byteswap int bytes.
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            // The offset grows by the fixed size of the value, matching the bytes just written.
            m_Offset += 4;
        }

        /// <summary>
        /// Converts an unsigned short into a byte array.
        /// </summary>
        /// <param name="ushortValue">The integer value to convert.</param>
        public void UnsignedShortToByteArray(ushort ushortValue)
        {
            byte[] bytes = BitConverter.GetBytes(ushortValue);
            
            // Little endian - byteswap int bytes.
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_Offset += 2;
        }

        /// <summary>
        /// Converts a short into a byte array.
        /// </summary>
        /// <param name="shortValue">The short value to convert.</param>
        public void ShortToByteArray(short shortValue)
        {
            byte[] bytes = BitConverter.GetBytes(shortValue);
            
            // Little endian - byteswap int bytes.
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_Offset += 2;
        }

        /// <summary>
        /// Converts a float into a byte array.
        /// </summary>
        /// <param name="floatValue">The float value to convert.</param>
        public void FloatToByteArray(float floatValue)
        {
            byte[] bytes = BitConverter.GetBytes(floatValue);

            // Little endian - byteswap float bytes.
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_Offset += 4;
        }

        /// <summary>
        /// Converts a double into a byte array.
        /// </summary>
        /// <param name="doubleValue">The double value to convert.</param>
        public void DoubleToByteArray(double doubleValue)
        {
            byte[] bytes = BitConverter.GetBytes(doubleValue);

            // Little endian - byteswap double bytes.
            Array.Reverse(bytes, 0, bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
            m_Offset += 8;
        }

        /// <summary>
        /// Converts a string to a byte array.
        /// </summary>
        /// <param name="hostPage">Codepage used to perform EBCDIC conversion.</param>
        /// <param name="stringValue">The string to convert.</param>
        /// <param name="destLength">Destination length of the string to write to the stream.</param>
        public void StringToByteArray(short hostPage, string stringValue, int destLength)
        {
            // The field is always exactly destLength bytes: longer text is truncated, shorter text
            // is zero-padded, e.g. 3 bytes into a 5-byte field writes 2 zero bytes.
            byte[] convertBytes = EBCDICTranscoders.ToBytes(hostPage, stringValue);

            // Copy the converted the string to the array.
            m_Stream.Write(convertBytes, 0, Math.Min(convertBytes.Length, destLength));

            // Pad any remaining bytes with zeros.
            if (convertBytes.Length < destLength)
            {
                var padding = new byte[destLength - convertBytes.Length];
                m_Stream.Write(padding, 0, padding.Length);
            }

            // Advancing by destLength rather than the bytes converted keeps fixed-width fields
            // aligned.
            m_Offset += destLength;
        }
    }
}
