/*
 * BufferReader and BufferWriter move primitive values and strings through a MemoryStream whose
 * Position serves as their cursor. The reader checks Remaining before each fixed-size read and
 * then reads through a fresh BinaryReader, which takes bytes little-endian. The writer converts
 * values with BitConverter in host byte order. Strings are UTF-16 followed by a two-byte zero,
 * which Write(String) appends and ReadString skips when readNull is true. The writer disposes its
 * stream only when it created it, either empty or as a copy of another writer.
 */
using System;
using System.IO;
using System.Text;

namespace ixrinia.Utilities
{
    public class BufferReader
    {
        private MemoryStream Stream { get; set; }
        public Int32 Offset { get { return (Int32)Stream.Position; } }
        /// <summary>
        /// A reader built over null reports 0 for Length and Remaining, so Eof is true and every
        /// fixed-size read throws InvalidOperationException.
        /// </summary>
        public Int32 Length { get { return Stream == null ? 0 : (Int32)Stream.Length; } }
        public Int32 Remaining { get { return Stream == null ? 0 : (Int32)(Stream.Length - Stream.Position); } }
        #region Constructors

        public BufferReader(MemoryStream stream)
        {
            Stream = stream;
        }

        #endregion

        #region Read data

        public Boolean Eof
        {
            get { return Remaining == 0; }
        }

        public Byte ReadByte()
        {
            if (Remaining < sizeof(Byte))
                throw new InvalidOperationException();
            // The BinaryReader is left undisposed because disposing it would close the shared
            // stream; the read advances Stream.Position by one.
            return new BinaryReader(Stream).ReadByte();
        }

        public Boolean ReadBool()
        {
            if (Remaining < 1)
                throw new InvalidOperationException();
            // BinaryReader consumes one byte and treats any nonzero value as true.
            return new BinaryReader(Stream).ReadBoolean();
        }

        //Int16 == short
        public Int16 ReadInt16()
        {
            if (Remaining < sizeof(Int16))
                throw new InvalidOperationException();
            return new BinaryReader(Stream).ReadInt16();
        }

        //Int32 == int
        public Int32 ReadInt32()
        {
            if (Remaining < sizeof(Int32))
                throw new InvalidOperationException();
            return new BinaryReader(Stream).ReadInt32();
        }

        //Int64 == long
        public Int64 ReadInt64()
        {
            if (Remaining < sizeof(Int64))
                throw new InvalidOperationException();
            return new BinaryReader(Stream).ReadInt64();
        }

        //Single = float
        public Single ReadFloat()
        {
            if (Remaining < 4)
                throw new InvalidOperationException();
            return new BinaryReader(Stream).ReadSingle();
        }

        //Double = double
        public Double ReadDouble()
        {
            if (Remaining < sizeof(Double))
                throw new InvalidOperationException();
            return new BinaryReader(Stream).ReadDouble();
        }

        public String ReadString(Int32 sizeInBytes)
        {
            return ReadString(sizeInBytes, true);
        }

        /// <summary>
        /// sizeInBytes counts the terminator. A size of 8 reads 6 bytes as three UTF-16 characters,
        /// then reads the 2-byte zero if readNull is true; if readNull is false, only the 6 bytes
        /// are consumed. Odd sizes and sizes below 2 throw ArgumentException.
        /// </summary>
        public String ReadString(Int32 sizeInBytes, Boolean readNull)
        {
            if (sizeInBytes < 2)
                throw new ArgumentException();
            if (sizeInBytes % 2 != 0)
                throw new ArgumentException();
            BinaryReader reader = new BinaryReader(Stream);
            String ret = new UnicodeEncoding().GetString(reader.ReadBytes(sizeInBytes - 2));
            if (readNull)
                reader.ReadInt16();
            return ret;
        }

        public Byte[] ReadBlock(Int32 size)
        {
            if (Remaining < size)
                throw new InvalidOperationException();
            return new BinaryReader(Stream).ReadBytes(size);
        }

        #endregion
    }

    public class BufferWriter : IDisposable
    {
        private MemoryStream Stream { get; set; }
        /// <summary>
        /// Marks a stream that this writer allocated, so Dispose(true) closes it; a stream passed
        /// in stays with the caller.
        /// </summary>
        private Boolean CreatedStream { get; set; }
        public Int32 Length { get { return (Int32)Stream.Length; } }
        public Int32 Offset { get { return (Int32)Stream.Position; } }
        /// <summary>
        /// ToArray copies the whole stream content, regardless of Position.
        /// </summary>
        public Byte[] Buffer { get { return Stream.ToArray(); } }

        #region Constructors

        public BufferWriter()
        {
            Stream = new MemoryStream();
            CreatedStream = true;
        }

        public BufferWriter(MemoryStream memoryStream)
        {
            Stream = memoryStream;
        }
        public BufferWriter(BufferWriter original)
        {
            Stream = new MemoryStream();
            original.Stream.WriteTo(Stream);
            // WriteTo copies all bytes. Matching Position means the next write lands where it
            // would in the original, overwriting existing bytes if that position is before the
            // end.
            Stream.Position = original.Stream.Position;
            CreatedStream = true;
        }

        ~BufferWriter()
        {
            Dispose(false);
        }

        #endregion

        #region Write data

        public void Write(Byte value)
        {
            Stream.WriteByte(value);
        }

        public void Write(SByte value)
        {
            // The value is widened to Int16, so one SByte takes two bytes: -1 writes FF FF.
            Byte[] bytes = BitConverter.GetBytes((Int16)value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(Boolean value)
        {
            // BitConverter gives one byte for a Boolean, 1 or 0, which ReadBool reads back.
            Byte[] bytes = BitConverter.GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(Int16 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(UInt16 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(Int32 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(UInt32 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(Int64 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(UInt64 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(Single value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(Double value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(String value)
        {
            Byte[] bytes = new UnicodeEncoding().GetBytes(value);
            Stream.Write(bytes, 0, bytes.Length);
            // Example: "ab" writes 61 00 62 00 and then 00 00, six bytes in all, which
            // ReadString(6) reads back.
            Write((Int16)0);
        }

        public void Write(Byte[] bytes, Int32 size)
        {
            // size must not exceed bytes.Length, or MemoryStream.Write throws.
            Stream.Write(bytes, 0, size);
        }

        public void Write(Byte[] bytes)
        {
            Write(bytes, bytes.Length);
        }

        #endregion

        #region Dispose methods

        // Implement IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(Boolean disposing)
        {
            if (disposing && CreatedStream && Stream != null)
            {
                Stream.Dispose();
                // After this, any member that touches Stream throws NullReferenceException.
                Stream = null;
            }
        }

        #endregion
    }
}
