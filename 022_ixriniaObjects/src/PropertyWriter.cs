/*
 * Writes property records to a BufferWriter, the counterpart of PropertyHeader and PropertyReader.
 * Every write goes through WriteHeader, which emits a code, a type byte, a version and a total
 * size that includes the header, and counts the record; the payload bytes follow directly.
 * Payloads larger than 32767 bytes switch to a version-1 header carrying an extra high 16-bit half
 * of the size. The new format stores a value as two records under one code, a 64-bit unsigned type
 * code and then the value, while the old format stores one record whose type byte is chosen from
 * the value's type code.
 */
using System;
using System.Resources;
using System.Text;
using System.Runtime.InteropServices;
using ixrinia.Utilities;

namespace ixrinia.Objects
{
    public class PropertyWriter : IPropertyWriter, IDisposable
    {
        #region Private Types
        #endregion // Private Types

        #region Private Members

        /// <summary>
        /// Owned by this writer: Dispose(true) disposes it and clears the field.
        /// </summary>
        private BufferWriter m_DotNetBufferWriter;

        /// <summary>
        /// Counts headers, not values: a new-format write of a 32-bit int adds two, one for the
        /// type record and one for the value.
        /// </summary>
        private int m_PropertiesWrittenCount;

        #endregion // Private Members

        #region Public Properties

        public BufferWriter BufferWriter => m_DotNetBufferWriter;

        public int PropertiesWrittenCount => m_PropertiesWrittenCount;

        #endregion // Public Properties



        #region Construction

        public PropertyWriter(BufferWriter buffer)
        {
            m_DotNetBufferWriter = buffer;
            m_PropertiesWrittenCount = 0;
        }

        /// <summary>
        /// The finalizer path passes false, which skips disposing the buffer writer.
        /// </summary>
        ~PropertyWriter()
        {
            Dispose(false);
        }

        #endregion // Construction

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_DotNetBufferWriter != null)
                {
                    m_DotNetBufferWriter.Dispose();
                    m_DotNetBufferWriter = null;
                }
            }
        }

        public void WriteInt64(Int16 sCode, Int64 iValue)
        {
            WriteHeader(8 /* 64 bit */, sCode, (byte)PropertyType.PT_INT64);
            m_DotNetBufferWriter.Write(iValue);
        }

        public void WriteUnsignedInt64(Int16 sCode, UInt64 uValue)
        {
            WriteHeader(8 /* 64 bit */, sCode, (byte)PropertyType.PT_UINT64);
            m_DotNetBufferWriter.Write(uValue);
        }

        public void WriteBool(Int16 sCode, bool bValue)
        {
            // The new format stores true as 1, while the old-format path stores -1;
            // PropertyHeader.ReadBool treats any nonzero value as true.
            Int16 sValue = (short)(bValue ? 1 : 0);
            WriteHeader(2, sCode, (byte)PropertyType.PT_BOOL);
            m_DotNetBufferWriter.Write(sValue);
        }

        public void WriteShort(Int16 sCode, Int16 sValue)
        {
            WriteHeader(2, sCode, (byte)PropertyType.PT_SHORT);
            m_DotNetBufferWriter.Write(sValue);
        }

        public void WriteLong(Int16 sCode, Int32 lValue)
        {
            WriteHeader(4, sCode, (byte)PropertyType.PT_LONG);
            m_DotNetBufferWriter.Write(lValue);
        }

        public void WriteFloat(Int16 sCode, Double value)
        {
            WriteHeader(8, sCode, (byte)PropertyType.PT_DOUBLE);
            m_DotNetBufferWriter.Write(value);
        }

        public void WriteColor(Int16 sCode, LookColor color)
        {
            WriteHeader(4, sCode, (byte)PropertyType.PT_COLOR);
            uint value = color.ToCOLORREF();
            m_DotNetBufferWriter.Write(value);
        }

        public void WriteText(Int16 sCode, String text)
        {
            System.Text.Encoding encoding = System.Text.Encoding.Unicode;

            // UTF-16 bytes plus two zero bytes for the terminator; for example "ab" gives 4 + 2 =
            // 6 payload bytes.
            int textLength = encoding.GetByteCount(text) + 2; // for terminating 00 00
            WriteHeader((uint)textLength, sCode, (byte)PropertyType.PT_TEXT);
            Byte[] byteText = encoding.GetBytes(text);
            m_DotNetBufferWriter.Write(byteText, byteText.Length);
            m_DotNetBufferWriter.Write((short)0);
        }

        public void WriteBuffer(Int16 sCode, Byte[] bytes)
        {
            // Raw bytes are tagged PT_PTR whatever they contain.
            WriteHeader( (uint) bytes.Length, sCode, (byte)PropertyType.PT_PTR);
            m_DotNetBufferWriter.Write(bytes, bytes.Length);
        }

        public void WriteNewFormatValue(Int16 sCode, Value value)
        {
            // The type-code record is written before the switch, so a type that writes no value,
            // or the throw for an unknown code, still leaves this record in the buffer.
            WriteUnsignedInt64(sCode, (UInt64)value.Type);
            switch (value.Type)
            {
                case TypeCode.NLVT_UINT64:
                case TypeCode.NLVT_UINT8:
                case TypeCode.NLVT_UINT16:
                case TypeCode.NLVT_UINT32:
                    WriteUnsignedInt64(sCode, (UInt64)value);
                    break;
                case TypeCode.NLVT_BOOL:
                    WriteBool(sCode, (bool)value);
                    break;
                case TypeCode.NLVT_INT16:
                    WriteShort(sCode, (short)value);
                    break;
                case TypeCode.NLVT_INT32:
                    WriteLong(sCode, (int)value);
                    break;
                case TypeCode.NLVT_INT64:
                case TypeCode.NLVT_INT8:
                    WriteInt64(sCode, (Int64)value);
                    break;
                case TypeCode.NLVT_DOUBLE:
                case TypeCode.NLVT_SINGLE:
                    WriteFloat(sCode, (double)value);
                    break;
                case TypeCode.NLVT_STRING:
                case TypeCode.NLVT_WSTRING:
                    WriteText(sCode, (string)value);
                    break;
                case TypeCode.NLVT_COLOR:
                    WriteColor(sCode, (LookColor)value);
                    break;
                case TypeCode.NLVT_POINTER:
                    WriteBuffer(sCode, (byte[])value);
                    break;
                // These types get only the type record; TryReadNewFormatValue reads nothing more
                // for them.
                case TypeCode.NLVT_NULL:
                case TypeCode.NLVT_DECIMAL:
                case TypeCode.NLVT_CURRENCY:
                case TypeCode.NLVT_DATETIME:
                case TypeCode.NLVT_ARRAY:
                case TypeCode.NLVT_RECORD:
                    break;
                default:
                    throw new Exception();
            }
        }

        public void WriteOldFormatValue(Int16 sCode, byte ucType, Value value)
        {
            // The size comes from the same type byte as the switch below, so CalculateSize and the
            // bytes each case writes must stay in step or the reader will misplace the next
            // record.
            uint dwSize = CalculateSize(ucType, value);
            WriteHeader( dwSize, sCode, ucType);

            PropertyType type = (PropertyType)ucType;
            switch (type)
            {
                case PropertyType.PT_TEXT:
                    String text = (String)value;
                    Byte[] byteText = System.Text.Encoding.Unicode.GetBytes(text);
                    m_DotNetBufferWriter.Write(byteText, byteText.Length);
                    m_DotNetBufferWriter.Write((short)0);
                    break;

                case PropertyType.PT_DOUBLE:
                    double doubleValue = (double)(double)value;
                    m_DotNetBufferWriter.Write(doubleValue);
                    break;

                case PropertyType.PT_BOOL:
                    // The old format stores true as -1, all bits set, rather than 1.
                    Int16 boolValue = (Int16)( ((bool)value) ? -1 : 0);
                    m_DotNetBufferWriter.Write(boolValue);
                    break;

                case PropertyType.PT_CHAR:
                    // One byte is taken from the unsigned or signed 64-bit value, keeping only the
                    // low 8 bits; for example 300 becomes 44.
                    byte charValue = value.Type == TypeCode.NLVT_UINT8 ? (byte)(UInt64)value : (byte)(Int64)value;
                    m_DotNetBufferWriter.Write(new byte[] { charValue }, 1);
                    break;

                case PropertyType.PT_SHORT:
                    Int16 shortValue = (Int16)value;
                    m_DotNetBufferWriter.Write(shortValue);
                    break;

                case PropertyType.PT_LONG:
                case PropertyType.PT_HEX:
                    Int32 valueAsInt = (Int32)value;
                    m_DotNetBufferWriter.Write(valueAsInt);
                    break;

                case PropertyType.PT_COLOR:
                    uint lColor = ((LookColor)value).ToCOLORREF();
                    m_DotNetBufferWriter.Write(lColor);
                    break;

                case PropertyType.PT_ATEXT:
                case PropertyType.PT_PTR:
                case PropertyType.PT_ALONG:
                    Byte[] bytes = (Byte[])value;
                    m_DotNetBufferWriter.Write(bytes, bytes.Length);
                    break;
                // Any other type writes no payload, matching the zero size CalculateSize gives it.
                default:
                    break;
            }

        }

        public void WriteOldFormatValue(Int16 sCode, Value value)
        {
            // Type codes without a case keep PT_NULL and are passed on as that type byte.
            PropertyType type = PropertyType.PT_NULL;
            switch (value.Type)
            {
                case TypeCode.NLVT_INT8:
                case TypeCode.NLVT_UINT8:
                    type = PropertyType.PT_CHAR;
                    break;
                case TypeCode.NLVT_INT16:
                case TypeCode.NLVT_UINT16:
                    type = PropertyType.PT_SHORT;
                    break;
                // All 64- and 32-bit integer codes map to the 4-byte PT_LONG record, written
                // through an Int32 conversion of the value.
                case TypeCode.NLVT_UINT64:
                case TypeCode.NLVT_INT64:
                case TypeCode.NLVT_UINT32:
                case TypeCode.NLVT_INT32:
                    type = PropertyType.PT_LONG;
                    break;
                case TypeCode.NLVT_BOOL:
                    type = PropertyType.PT_BOOL;
                    break;
                case TypeCode.NLVT_DOUBLE:
                case TypeCode.NLVT_SINGLE:
                    type = PropertyType.PT_DOUBLE;
                    break;
                case TypeCode.NLVT_STRING:
                case TypeCode.NLVT_WSTRING:
                    type = PropertyType.PT_TEXT;
                    break;
                case TypeCode.NLVT_COLOR:
                    type = PropertyType.PT_COLOR;
                    break;
                case TypeCode.NLVT_POINTER:
                    type = PropertyType.PT_PTR;
                    break;
                default:
                    break;
            }
            WriteOldFormatValue(sCode, (byte)type, value);
        }


        #endregion

        #region Public Properties

        #endregion

        #region Private Methods

        private void WriteHeader(uint dwSize, Int16 sCode, byte ucType)
        {
            PRPREC rec;
            rec.sCode = sCode;
            rec.ucType = ucType;
            // Payloads up to 32767 bytes use the short header; larger ones use PRPREC2, whose
            // total size is split into a low 16-bit usSize and a high usSizeHigh. For example a
            // total of 70000 is stored as 4464 and 1, and PropertyHeader adds them back as 4464 +
            // (1 << 16).
            if ( dwSize > 32767)
            {
                dwSize += (uint)Marshal.SizeOf(typeof(PRPREC2));
                rec.usSize = (UInt16)dwSize;
                rec.ucVersion = 1;
                PRPREC2 rec2;
                rec2.prpRec = rec;
                rec2.usSizeHigh = (UInt16)(dwSize >> 16);
                m_DotNetBufferWriter.Write(MarshalHelper.RawSerialize(rec2));
            }
            else
            {
                // The stored size counts the header itself; the reader subtracts it again to get
                // the payload length.
                dwSize += (uint)Marshal.SizeOf(typeof(PRPREC));
                rec.usSize = (UInt16)dwSize;
                rec.ucVersion = 0;
                m_DotNetBufferWriter.Write(MarshalHelper.RawSerialize(rec));
            }
            // Counted once per header, whatever the payload.
            m_PropertiesWrittenCount++;
        }

        /// <summary>
        /// Payload length in bytes for an old-format type byte; types not listed give 0.
        /// </summary>
        private uint CalculateSize(byte type, Value value)
        {
            PropertyType propertyType = (PropertyType)type;
            switch (propertyType)
            {
                case PropertyType.PT_TEXT:
                    System.Text.Encoding encoding = System.Text.Encoding.Unicode;
                    String text = (String)value;
                    return (uint)(encoding.GetByteCount(text) + 2);

                case PropertyType.PT_DOUBLE:
                    return 8;

                case PropertyType.PT_CHAR:
                    return 1;

                case PropertyType.PT_BOOL:
                    return 2;

                case PropertyType.PT_SHORT:
                    return 2;

                case PropertyType.PT_LONG:
                case PropertyType.PT_HEX:
                    return 4;

                case PropertyType.PT_COLOR:
                    return 4;

                case PropertyType.PT_PTR:
                case PropertyType.PT_ATEXT:
                case PropertyType.PT_ALONG:
                    // Variable-length buffers take their length from the value itself.
                    return (uint)value.GetByteLength();

                default:
                    return 0;
            }
        }

        #endregion
    }
}
