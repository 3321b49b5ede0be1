/*
 * Wraps a 5250 data stream record held in a byte buffer and exposes typed views of it. Each view
 * deserialises from the iterator's remaining bytes. The header is read at the current position.
 * Parameter structures are read after skipping the marshalled header size. Nested data such as
 * error-line and write-to-display content is handed out as iterators offset past fixed leading
 * bytes. Only DisplayData is cached. The other views re-parse on every access. The comparison and
 * subtraction operators order two records by their iterators' positions.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class DS5250
    {
        public readonly BufferIterator<byte> BufferIterator;
        /// <summary>
        /// Cache for DisplayData, filled on first access and never cleared by this class.
        /// </summary>
        private WriteStruct? m_WriteStruct;

        public byte EscCode
        {
            get { return this.Header.EscCode; }
        }

        public byte Value
        {
            get { return this.Header.Value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DataStreamFor5250Header Header
        {
            get
            {
                // The header is re-read on every access, so EscCode and Value each trigger a
                // separate deserialisation from the current position.
                using (var ms = new MemoryStream(this.BufferIterator.RemainingBuffer()))
                using (var reader = new BinaryReader(ms))
                {
                    return MarshalHelper.RawDeserialize<DataStreamFor5250Header>(reader);
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public StartUpConf StartUpConf
        {
            get
            {
                // Adding DataStreamHeaderSize gives an iterator just past the header. StartUpConf,
                // ClearUnitAltParm, RollBytes and the DS5250Parms conversion all begin reading
                // there.
                using (var ms = new MemoryStream((this.BufferIterator + DataStreamHeaderSize).RemainingBuffer()))
                using (var reader = new BinaryReader(ms))
                {
                    return MarshalHelper.RawDeserialize<StartUpConf>(reader);
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte ClearUnitAltParm
        {
            get
            {
                using (var ms = new MemoryStream((this.BufferIterator + DataStreamHeaderSize).RemainingBuffer()))
                using (var reader = new BinaryReader(ms))
                {
                    return MarshalHelper.RawDeserialize<ClearUnitAltParm>(reader).Parm;
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WindowErrorMsg WindowErrorMsg
        {
            get
            {
                // ReSharper disable once PossibleNullReferenceException
                BufferIterator<byte> iterator = this.BufferIterator + DataStreamHeaderSize;
                
                using (var ms = new MemoryStream(iterator.RemainingBuffer()))
                using (var reader = new BinaryReader(ms))
                {
                    // StartCol and EndCol are the first two bytes after the header. ErrorLineData
                    // is an iterator two bytes further on, so the line data starts right after
                    // those columns.
                    return new WindowErrorMsg
                    {
                        StartCol = reader.ReadByte(),
                        EndCol = reader.ReadByte(),
                        ErrorLineData = iterator + 2
                    };
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte[] RollBytes
        {
            get
            {
                using (var ms = new MemoryStream((this.BufferIterator + DataStreamHeaderSize).RemainingBuffer()))
                using (var reader = new BinaryReader(ms))
                {
                    return MarshalHelper.RawDeserialize<RollBytesParm>(reader).RollBytes;
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ErrorMsg ErrorMsg
        {
            get
            {
                // ReSharper disable once PossibleNullReferenceException
                return new ErrorMsg { ErrorLineData = this.BufferIterator + DataStreamHeaderSize };
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WriteStruct DisplayData
        {
            get
            {
                // Reads the two control bytes after the header. The display data that follows is
                // exposed as an iterator rather than read.
                WriteStruct CreateWriteStruct()
                {
                    // ReSharper disable once PossibleNullReferenceException
                    BufferIterator<byte> iterator = this.BufferIterator + DataStreamHeaderSize;
                    using (var ms = new MemoryStream(iterator.RemainingBuffer()))
                    using (var reader = new BinaryReader(ms))
                    {
                        return new WriteStruct
                        {
                            WriteCC2 = reader.ReadBytes(2),
                            WriteToDisplayData = iterator + 2
                        };
                    }
                }

                // The nullable field is assigned only when empty, so the WriteStruct is built once
                // and reused on later reads.
                return (m_WriteStruct ?? (m_WriteStruct = CreateWriteStruct())).Value;
            }
        }

        /// <summary>
        /// Returns this same instance, so the variable area is read through the same iterator and
        /// offsets as the record itself.
        /// </summary>
        public DS5250 VariableArea
        {
            get { return this; }
        }

        public static explicit operator DS5250Parms(DS5250 buffer)
        {
            using (var ms = new MemoryStream((buffer.BufferIterator + DataStreamHeaderSize).RemainingBuffer()))
            using (var reader = new BinaryReader(ms))
            {
                return MarshalHelper.RawDeserialize<DS5250Parms>(reader);
            }
        }

        /// <summary>
        /// Unlike the parameter views, this reads from the current position including the header.
        /// Six single bytes are read, then a flag field of two bytes when wsfCmdType is 0x72 and
        /// one byte otherwise. Example: 0x72 consumes 8 bytes in total, while any other type
        /// consumes 7.
        /// </summary>
        public static explicit operator wsfMessage_t(DS5250 buffer)
        {
            using (var ms = new MemoryStream(buffer.BufferIterator.RemainingBuffer()))
            using (var reader = new BinaryReader(ms))
            {
                var varControl = new wsfMessage_t
                {
                    dataStreamEsc = reader.ReadByte(),
                    wsfCommand = reader.ReadByte(),
                    wsfLengthHigh = reader.ReadByte(),
                    wsfLengthLow = reader.ReadByte(),
                    wsfCmdClass = reader.ReadByte(),
                    wsfCmdType = reader.ReadByte()
                };
                varControl.wsfFlags = reader.ReadBytes(varControl.wsfCmdType == 0x72 ? 2 : 1);

                return varControl;
            }
        }

        public static bool operator <(DS5250 lhs, DS5250 rhs)
        {
            return lhs.BufferIterator < rhs.BufferIterator;
        }

        public static bool operator >(DS5250 lhs, DS5250 rhs)
        {
            return lhs.BufferIterator > rhs.BufferIterator;
        }

        /// <summary>
        /// Example: if lhs has 10 bytes remaining and rhs has 30, the result is 20.
        /// </summary>
        public static int operator -(DS5250 lhs, DS5250 rhs)
        {
            // Compares how much each iterator has left, so the result is positive when lhs is
            // further into the same buffer.
            return rhs.BufferIterator.Remaining - lhs.BufferIterator.Remaining;
        }

        /// <summary>
        /// Wraps the array in a new iterator starting at its beginning.
        /// </summary>
        public DS5250(byte[] buffer) : this(new BufferIterator<byte>(buffer))
        {
            
        }

        public DS5250(BufferIterator<byte> iterator)
        {
            this.BufferIterator = iterator;
        }

        /// <summary>
        /// The clone gets its own iterator position but not the m_WriteStruct cache, so its
        /// DisplayData is parsed afresh.
        /// </summary>
        public DS5250 Clone()
        {
            return new DS5250(this.BufferIterator.Clone());
        }

        /// <summary>
        /// Computed once from the marshalled layout of the header struct. Every view that skips the
        /// header depends on this matching the header's size on the wire.
        /// </summary>
        private static readonly int DataStreamHeaderSize = Marshal.SizeOf(typeof (DataStreamFor5250Header));
    }
}
