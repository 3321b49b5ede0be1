/*
 * Reads stored properties one header at a time and returns each typed value only when the header's
 * code matches the code the caller expects. DefaultPropertyReader leaves NextHeader to subclasses.
 * Each of its Read methods calls NextHeader once, compares the header's Code() with sCode, throws
 * ArgumentException on a mismatch, and otherwise passes the call to the header's read method of
 * the same type. Callers must therefore request properties in the same order and with the same
 * codes that NextHeader yields them.
 */
using System;
using ixrinia.Utilities;
using System.Runtime.CompilerServices;

namespace ixrinia.Objects
{
    public abstract class DefaultPropertyReader : PropertyReaderInterface
    {
        /// <summary>
        /// Subclasses supply the header source here, and every coded Read method below calls it
        /// exactly once per value.
        /// </summary>
        public abstract PropertyHeaderInterface NextHeader();

        public DefaultPropertyReader()
        {
        }

        public long ReadInt64(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            // For example, ReadBool(5) fails here if the next header carries code 7, before any
            // payload is read from that header.
            if (header.Code() != sCode)
            {
                // The message is the parameter name text, so it shows which argument was wrong but
                // not the code that was found.
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadInt64();
        }
        public ulong ReadUnsignedInt64(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadUnsignedInt64();
        }
        public bool ReadBool(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadBool();
        }
        public short ReadShort(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadShort();
        }
        /// <summary>
        /// This returns a 32-bit int despite its name, and 64-bit values go through ReadInt64
        /// instead.
        /// </summary>
        public int ReadLong(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadLong();
        }
        /// <summary>
        /// The value comes back as a double.
        /// </summary>
        public double ReadFloat(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadFloat();
        }
        public LookColor ReadColor(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadColor();
        }
        public string ReadText(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadText();
        }
        public Value ReadValue(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadValue();
        }
        public byte[] ReadBuffer(short sCode)
        {
            PropertyHeaderInterface header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException(nameof(sCode));
            }
            return header.ReadBuffer();
        }
    }
    /// <summary>
    /// Each header describes one stored property through its code, type, version and size. Its Read
    /// methods decode that property's payload as the requested type.
    /// </summary>
    public interface PropertyHeaderInterface : IDisposable
    {
        short Code();
        short Type();
        short Version();
        int Size();

        long ReadInt64();
        ulong ReadUnsignedInt64();
        bool ReadBool();
        short ReadShort();
        int ReadLong();
        double ReadFloat();
        LookColor ReadColor();
        string ReadText();
        Value ReadValue();
        /// <summary>
        /// This is a non-throwing form of ReadValue that hands back any failure through the
        /// exception out parameter.
        /// </summary>
        bool TryReadValue(out Value value, out Exception exception);
        byte[] ReadBuffer();

    }
    /// <summary>
    /// This is the contract that DefaultPropertyReader fulfils. Callers can either take raw headers
    /// or use the coded Read methods, which check the code first.
    /// </summary>
    public interface PropertyReaderInterface
    {
        PropertyHeaderInterface NextHeader();

        long ReadInt64(short sCode);
        ulong ReadUnsignedInt64(short sCode);
        bool ReadBool(short sCode);
        short ReadShort(short sCode);
        int ReadLong(short sCode);
        double ReadFloat(short sCode);
        LookColor ReadColor(short sCode);
        string ReadText(short sCode);
        Value ReadValue(short sCode);
        byte[] ReadBuffer(short sCode);
    }
}
