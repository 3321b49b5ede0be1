using System;
using System.IO;
using System.Net.Sockets;

using ixrinia.Utilities;

namespace ixrinia.Communcations
{
    /// <summary>
    /// This class performs writes to a Stream similar to a BinaryWriter, the difference being
    /// certain bitwise operations must operate on the data depending on the target machines
    /// host environment.
    /// </summary>
    public class RPCBinaryWriter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RPCBinaryWriter"/> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public RPCBinaryWriter(Stream stream)
        {
            m_Stream = stream;
        }

        private Stream m_Stream;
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
        /// Converts a string input to a byte array.
        /// </summary>
        /// <param name="hostPage">The code page.</param>
        /// <param name="stringValue">The input string value.</param>
        /// <param name="destBytes">The destination byte array.</param>
        public static void StringToByteArray(int hostPage, string stringValue, byte[] destBytes)
        {
            // Output is truncated to the destination length without padding, so bytes past the
            // encoded text keep whatever the array already held.
            var codePageBytes = EBCDICTranscoders.ToBytes((short)hostPage, stringValue);
            Array.Copy(codePageBytes, destBytes, Math.Min(codePageBytes.Length, destBytes.Length));
        }

        /// <summary>
        /// Converts primative data to its binary representation.
        /// </summary>
        /// <param name="byteValue">Byte source.</param>
        public void ByteToByteArray(byte byteValue)
        {
            // This is the only write that seeks to the tracked offset first; the other writes
            // append at the stream's current position.
            m_Stream.Seek(m_Offset, SeekOrigin.Begin);
            m_Stream.WriteByte(byteValue);
            m_Offset += 1;
        }

        /// <summary>
        /// Converts the input integer and writes it to the stream.
        /// </summary>
        /// <param name="intValue">The input value.</param>
        public void IntToByteArray(int intValue)
        {
            var result = BitConverter.GetBytes(intValue);
            // BitConverter gives little-endian bytes on this platform, so reversing yields the
            // big-endian order the host expects.
            Array.Reverse(result, 0, result.Length);
            m_Stream.Write(result, 0, result.Length);
            // The offset is advanced by hand and must match the bytes written, or a later byte
            // write seeks to the wrong place.
            m_Offset += 4;
        }

        /// <summary>
        /// Converts the input 16 bit unsigned integer and writes it to the stream.
        /// </summary>
        /// <param name="ushortValue">The input value.</param>
        public void UnsignedShortToByteArray(UInt16 ushortValue)
        {
            var result = BitConverter.GetBytes(ushortValue);
            Array.Reverse(result, 0, result.Length);
            m_Stream.Write(result, 0, result.Length);
            m_Offset += 2;
        }

        /// <summary>
        /// Converts the input short and writes it to the stream.
        /// </summary>
        /// <param name="shortValue">The input value.</param>
        public void ShortToByteArray(short shortValue)
        {
            var result = BitConverter.GetBytes(shortValue);
            Array.Reverse(result, 0, result.Length);
            m_Stream.Write(result, 0, result.Length);
            m_Offset += 2;
        }

        /// <summary>
        /// Converts the input 32 bit floating point number and writes it to the stream.
        /// </summary>
        /// <param name="floatValue">The input value.</param>
        public void FloatToByteArray(float floatValue)
        {
            var result = BitConverter.GetBytes(floatValue);
            Array.Reverse(result, 0, result.Length);  /* Swap the byte order. */
            m_Stream.Write(result, 0, result.Length);
            m_Offset += 4;
        }

        /// <summary>
        /// Converts the input 64 bit floating point number and writes it to the stream.
        /// </summary>
        /// <param name="doubleValue">The input value.</param>
        public void DoubleToByteArray(double doubleValue)
        {
            var result = BitConverter.GetBytes(doubleValue);
            Array.Reverse(result, 0, result.Length);  /* Swap the byte order. */
            m_Stream.Write(result, 0, result.Length);
            m_Offset += 8;
        }

        /// <summary>
        /// Converts the input string to a stream zero padded including the terminator to the character.
        /// </summary>
        /// <param name="hostPage">The code page.</param>
        /// <param name="stringValue">Input value string.</param>
        /// <param name="destLength">The length required by the host.</param>
        public void StringToByteArray(short hostPage, string stringValue, int destLength)
        {
            var result = EBCDICTranscoders.ToBytes(hostPage, stringValue);
            // Long strings are cut to destLength and short ones are zero-padded, so exactly
            // destLength bytes are always written; for example "AB" with destLength 5 writes two
            // encoded bytes and three zeros.
            m_Stream.Write(result, 0, Math.Min(result.Length, destLength));

            if (result.Length < destLength)
            {
                var padBytes = new byte[destLength - result.Length];
                m_Stream.Write(padBytes, 0, padBytes.Length);
            }
            // Counts the full field width whatever the string length, matching the bytes written
            // above.
            m_Offset += destLength;
        }
    }
}
