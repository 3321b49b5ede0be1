/*
 * Decodes one property record from a shared reader: the constructor consumes a fixed header plus
 * the payload it describes, and the typed Read methods then decode that payload from a private
 * copy. The header gives a code, a type byte, a version and a total size that includes the header
 * itself, and version 1 adds a high 16-bit half of that size. Each typed read checks the stored
 * type and payload size against what it expects before consuming bytes, so a mismatch throws
 * instead of misreading. All reads share one payload cursor, so a second read on the same header
 * continues where the first stopped.
 */
using System;
using System.Runtime.InteropServices;

namespace ixrinia.Objects
{
    using ixrinia.Utilities;
    using System.IO;

    public sealed class PropertyHeader : IDisposable
    {
        #region Private Members

        #region Types

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Releases only the payload copy; the outer reader this header was built from is left
        /// alone.
        /// </summary>
        public void Dispose()
        {
            m_Buffer?.Dispose ();
            m_Buffer = null;
        }
        public short Code()
        {
            return m_Code;
        }

        public short Type()
        {
            return m_Type;
        }

        public int Size()
        {
            return m_Size;
        }

        public short Version()
        {
            return m_Version;
        }

        /// <summary>
        /// Throws ArgumentException when the payload is empty or its length differs from the
        /// expected size, or when the type differs; size is checked first, so a record wrong in
        /// both reports size.
        /// </summary>
        public void ValidateRead( short ucType, int size )
        {
            if( m_Size <= 0 || m_Size != size )
            {
                throw new ArgumentException( "size" );
            }

            if( m_Type != ucType )
            {
                throw new ArgumentException( "ucType" );
            }
        }

        public System.Int64 ReadInt64()
        {
            ValidateRead( (short)PropertyType.PT_INT64, 8);
            return m_BufferReader.ReadInt64();
        }

        public System.UInt64 ReadUnsignedInt64()
        {
                ValidateRead((short)PropertyType.PT_UINT64, 8);
                // The eight bytes are read as signed and reinterpreted, so a stored -1 comes back
                // as 18446744073709551615 in the default unchecked context.
                return (UInt64) m_BufferReader.ReadInt64 ();
        }
        
        public bool ReadBool()
        {
            // A one-byte payload is accepted without a type check and read as a single byte;
            // otherwise the record must be a two-byte PT_BOOL. Any nonzero value is true, so both
            // the 1 from WriteBool and the -1 from the old-format writer read as true.
            if ( m_Size == 1)
                return (m_BufferReader.ReadByte() != 0x00);
            ValidateRead ((int) PropertyType.PT_BOOL, 2);
            return (m_BufferReader.ReadInt16() != 0x00);
        }

        public System.Int16 ReadShort()
        {
            System.Int16 shortType = (short)PropertyType.PT_SHORT;
            // A two-byte record typed PT_LONG is also accepted, by switching the expected type
            // before validation; any other type must be PT_SHORT.
            if (m_Size == 2 && m_Type == (int)PropertyType.PT_LONG)
            {
                shortType = (int)PropertyType.PT_LONG;
            }            
            ValidateRead(shortType, 2);
            return m_BufferReader.ReadInt16();
        }

        public System.Int32 ReadLong()
        {
            ValidateRead((short)PropertyType.PT_LONG, 4);
            return m_BufferReader.ReadInt32();
        }

        public System.Double ReadFloat()
        {
            ValidateRead((short)PropertyType.PT_DOUBLE, 8);
            return m_BufferReader.ReadDouble();
        }

        public LookColor ReadColor()
        {
            ValidateRead((short)PropertyType.PT_COLOR, 4);
            // The four bytes are taken as an unsigned value, matching the uint that
            // PropertyWriter.WriteColor stores.
            uint colorValue = (uint)m_BufferReader.ReadInt32();
            return LookColor.FromCOLORREF(colorValue);
        }

        public System.String ReadText()
        {
            // Only the type is checked; the whole payload length is handed to ReadString, so for
            // text written by PropertyWriter that length includes the two terminating zero bytes.
            if ( m_Type != (int)PropertyType.PT_TEXT ) 
            {
                throw new System.InvalidOperationException();
            }
            return m_BufferReader.ReadString( m_Size, false);
        }

        public Value ReadValue()
        {
            Value value;
            Exception exception;
            // Turns a false result into a throw of the exception TryReadValue prepared.
            if (!TryReadValue(out value, out exception))
                throw exception;
            return value;
        }

        public bool TryReadValue(out Value value, out Exception exception)
        {
            exception = null;
            // The type is narrowed to its low byte before matching. Only the default branch
            // returns false; the typed reads it calls still throw on a size or type mismatch, and
            // those exceptions propagate rather than coming back through the out parameter.
            switch ((PropertyType)(byte)Type())
            {
                case PropertyType.PT_TEXT:
                    value = new Value(ReadText());
                    return true;
                case PropertyType.PT_DOUBLE:
                    value = new Value(ReadFloat());
                    return true;
                case PropertyType.PT_BOOL:
                    value = new Value(ReadBool());
                    return true;
                case PropertyType.PT_SHORT:
                    value = new Value(ReadShort());
                    return true;
                case PropertyType.PT_LONG:
                case PropertyType.PT_HEX:
                    value = new Value(ReadLong());
                    return true;
                case PropertyType.PT_COLOR:
                    value = new Value(ReadColor());
                    return true;
                case PropertyType.PT_PTR:
                case PropertyType.PT_ATEXT:
                case PropertyType.PT_ALONG:
                    // These types come back as raw payload bytes with no size or type validation.
                    value = new Value(ReadBuffer());
                    return true;
                default:
                    value = new Value();
                    exception = new InvalidOperationException(
                        String.Format("Property Type " + "{0} not supported.", Type ()));
                    return false;
            }
        }

        public System.Byte[] ReadBuffer()
        {
            // Returns m_Size bytes from the payload with no type or size check.
            return m_BufferReader.ReadBlock(m_Size);
        }

        #endregion

        #region Construction

        public PropertyHeader( BufferReader bufferReader )
        {
            // Exactly one PRPREC worth of bytes is taken from the outer reader and deserialized
            // from an in-memory copy.
            using( MemoryStream memoryStream = new MemoryStream(bufferReader.ReadBlock(Marshal.SizeOf(typeof(PRPREC)))))
            {
                PRPREC header = MarshalHelper.RawDeserialize<PRPREC>(new BufferReader( memoryStream ).ReadBlock(Marshal.SizeOf(typeof(PRPREC))));

                m_Code = header.sCode;
                m_Type = header.ucType;

                m_Version = header.ucVersion;
                m_Size = header.usSize;
                
                // In version 1 the next two bytes on the outer reader hold the high 16 bits of the
                // total size, and the larger PRPREC2 header is subtracted; for example stored
                // halves 4464 and 1 give 4464 + (1 << 16) = 70000 before that subtraction. Because
                // ReadInt16 is signed, a high half of 0x8000 or more makes the size negative and
                // is rejected below.
                if( 1 == header.ucVersion )
                {
                    m_Size += ( ( bufferReader.ReadInt16() ) << 16);
                    m_Size -= Marshal.SizeOf(typeof(PRPREC2));
                }
                else
                {
                    m_Size -= Marshal.SizeOf( typeof( PRPREC ) );
                }
                // The payload length must be non-negative and fit in what remains of the outer
                // reader, so a corrupt size fails here rather than inside ReadBlock.
                if( m_Size < 0 || m_Size > bufferReader.Length - bufferReader.Offset )
                {
                    throw new InvalidDataException( "size" );
                }
                // Copying the payload advances the outer reader past the whole record, so the next
                // header can be read no matter how much of this payload the caller consumes.
                m_Buffer = new MemoryStream( bufferReader.ReadBlock( m_Size ) );
                m_BufferReader = new BufferReader( m_Buffer);
            }
        }
        #endregion

        #region Member Variables
        private System.IO.MemoryStream m_Buffer;
        private readonly BufferReader m_BufferReader;
        private readonly short m_Code;
        private readonly short m_Type;
        private readonly short m_Version;
        /// <summary>
        /// Payload length only, with the header size already subtracted.
        /// </summary>
        private readonly int m_Size;
        #endregion
    }
}
