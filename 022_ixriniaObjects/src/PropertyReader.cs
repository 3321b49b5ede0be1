/*
 * Reads a sequence of property records from one shared reader, one record per call. Each typed
 * read builds the next PropertyHeader, which consumes that record, checks that its code matches
 * the requested one and then decodes the payload through the header. Only the latest header is
 * kept, and it is disposed when the next one is read or when this reader is disposed.
 * TryReadNewFormatValue reads a type-code record followed, for supported types, by a value record
 * under the same code, mirroring PropertyWriter.WriteNewFormatValue.
 */
using System;
namespace ixrinia.Objects
{
	using System.Resources;
	using ixrinia.Utilities;

	public sealed class PropertyReader : IDisposable
	{
		#region Public Methods
		/// <summary>
		/// The reader is shared, not owned: Dispose releases only the current header.
		/// </summary>
		public PropertyReader( BufferReader bufferReader)
		{
            m_BufferReader = bufferReader;
		}

		public Int64 ReadInt64( Int16 sCode )
		{
			// The record is consumed before its code is compared, so a mismatch throws
			// ArgumentException with the shared reader already past that record; every typed read
			// below follows this pattern.
			PropertyHeader header = NextHeader();
			if( header.Code() != sCode )
			{
				throw new ArgumentException( "sCode" );
			}
			return header.ReadInt64();
		}

        public UInt64 ReadUnsignedInt64(Int16 sCode)
        {
            PropertyHeader header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException("sCode");
            }
            return header.ReadUnsignedInt64();
        }

		public System.Boolean ReadBool( System.Int16 sCode )
		{
			PropertyHeader header = NextHeader();
			if( header.Code() != sCode )
			{
				throw new ArgumentException( "sCode" );
			}
			return header.ReadBool();
		}

		public System.Int16 ReadShort( System.Int16 sCode )
		{
			PropertyHeader header = NextHeader();
			if( header.Code() != sCode )
			{
				throw new ArgumentException( "sCode" );
			}
			return header.ReadShort();
		}

		public System.Int32 ReadLong( System.Int16 sCode )
		{
			PropertyHeader header = NextHeader();
			if( header.Code() != sCode )
			{
				throw new ArgumentException( "sCode" );
			}
			return header.ReadLong();
		}

		public System.Double ReadFloat( System.Int16 sCode )
		{
			PropertyHeader header = NextHeader();
			if( header.Code() != sCode )
			{
				throw new ArgumentException( "sCode" );
			}
			return header.ReadFloat();
		}

		public LookColor ReadColor( System.Int16 sCode )
		{
			PropertyHeader header = NextHeader();
			if( header.Code() != sCode )
			{
				throw new ArgumentException( "sCode" );
			}
			return header.ReadColor();
		}

		public System.String ReadText( System.Int16 sCode )
		{
			PropertyHeader header = NextHeader();
			if( header.Code() != sCode )
			{
				throw new ArgumentException( "sCode" );
			}
			return header.ReadText();
		}

        public Value ReadValue(System.Int16 sCode)
        {
            PropertyHeader header = NextHeader();
            if (header.Code() != sCode)
            {
                throw new ArgumentException("sCode");
            }
            return header.ReadValue();
        }

		public System.Byte[] ReadBuffer( System.Int16 sCode )
		{
			PropertyHeader header = NextHeader();
			if( header.Code() != sCode )
			{
				throw new ArgumentException( "sCode" );
			}
			return header.ReadBuffer();
		}
		
		public void Dispose()
		{
            m_Header?.Dispose ();
            m_Header = null;
        }

		public bool Eof() 
		{ 
			// True once the read position reaches or passes Length, meaning no further record can
			// start.
			return ( m_BufferReader.Offset >= m_BufferReader.Length); 
		}
		
		public PropertyHeader NextHeader()
		{
			// The previous header must be disposed before reading the next one.
			if( m_Header != null )
			{
				m_Header.Dispose();
			}
			// Constructing the header advances the shared reader by the header and its whole
			// payload.
			m_Header = new PropertyHeader( m_BufferReader );
			return m_Header;
		}

        public bool TryReadNewFormatValue(Int16 sCode, out Value value, out Exception exception)
        {

            // The first record carries the type code, for example 4100 for a 32-bit integer, which
            // then picks how the second record under the same code is read.
            UInt64 uiType;

            // Read the code for getting the object type info
            uiType = ReadUnsignedInt64(sCode);
            // Assigned up front so every break path below leaves the out parameter set.
            value = new Value();
            exception = null;

            switch (uiType)
            {
                // A null value has no second record, so nothing more is consumed.
                case TypeCode.NLVT_NULL:
                    value = new Value();
                    return true;
                // All unsigned widths were written as one 64-bit unsigned record, so they are read
                // back the same way; the same pairing holds below for INT8 with INT64 and SINGLE
                // with DOUBLE.
                case TypeCode.NLVT_UINT64:
                case TypeCode.NLVT_UINT8:
                case TypeCode.NLVT_UINT16:
                case TypeCode.NLVT_UINT32:
                    value = new Value(ReadUnsignedInt64(sCode));
                    return true;
                case TypeCode.NLVT_BOOL:
                    value = new Value(ReadBool(sCode));
                    return true;
                case TypeCode.NLVT_INT16:
                    value = new Value(ReadShort(sCode));
                    return true;
                case TypeCode.NLVT_INT32:
                    value = new Value(ReadLong(sCode));
                    return true;
                case TypeCode.NLVT_INT64:
                case TypeCode.NLVT_INT8:
                    value = new Value(ReadInt64(sCode));
                    return true;
                // Unsupported types consume only the type-code record, which matches the writer
                // emitting no value record for them, so the stream stays aligned for the next
                // read.
                case TypeCode.NLVT_DECIMAL:
                    exception = new InvalidOperationException("Decimal not supported.");
                break;
                case TypeCode.NLVT_CURRENCY:
                    exception = new InvalidOperationException("Currency not supported.");
                break;
                case TypeCode.NLVT_DOUBLE:
                case TypeCode.NLVT_SINGLE:
                    value = new Value(ReadFloat(sCode));
                    return true;
                case TypeCode.NLVT_DATETIME:
                    exception = new InvalidOperationException("DateTime not supported.");
                break;
                case TypeCode.NLVT_STRING:
                case TypeCode.NLVT_WSTRING:
                    value = new Value(ReadText(sCode));
                    return true;
                case TypeCode.NLVT_ARRAY:
                    exception = new InvalidOperationException("Array not supported.");
                break;
                case TypeCode.NLVT_RECORD:
                    exception = new InvalidOperationException("Record not supported.");
                break;
                case TypeCode.NLVT_COLOR:
                    value = new Value(ReadColor(sCode));
                    return true;
                case TypeCode.NLVT_POINTER:
                    value = new Value(ReadBuffer(sCode));
                    return true;
                // An unknown code also returns false with only the type record consumed.
                default:
                    {
                        exception =new InvalidOperationException(String.Format("Type " + "{0} not supported.", uiType));
                    }
                break;

            }
            value = new Value();
            return false;
        }
		#endregion

        #region Private Members

        private readonly BufferReader m_BufferReader;
		private PropertyHeader m_Header;

		#endregion
	}
}
