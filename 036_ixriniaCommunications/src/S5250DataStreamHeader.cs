using System;
using System.IO;
using System.Runtime.InteropServices;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    /// <summary>
    /// The 10-byte header of a 5250 telnet record: record length (high, low), the GDS record type
    /// 0x12A0, two reserved/status bytes, the variable header length (4), two flag bytes and the
    /// opcode. The record body follows it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct S5250DataStreamHeader
    {
        public byte TotalLengthHigh;
        public byte TotalLengthLow;
        public byte SNAGDSType1;
        public byte SNAGDSType2;
        /// <summary>
        /// 0x80 marks a status record (startup response), 0x40 a response record.
        /// </summary>
        public byte MiscFlags1;
        public byte MiscFlags2;
        public byte HeaderLength;
        /// <summary>
        /// 0x80 error, 0x40 attention, 0x04 system request, 0x02 test request, 0x01 help.
        /// </summary>
        public byte Flags1;
        public byte Flags2;
        public byte Opcode;

        public const int Size = 10;

        public ushort TotalLength => (ushort)(TotalLengthHigh << 8 | TotalLengthLow);

        public ushort SNAGDSType => (ushort)(SNAGDSType1 << 8 | SNAGDSType2);

        public ushort MiscFlags => (ushort)(MiscFlags1 << 8 | MiscFlags2);

        public ushort Flags => (ushort)(Flags1 << 8 | Flags2);
    }

    /// <summary>
    /// Display parameters that come before the commands when Flags2 bit 0x80 is set; the first
    /// byte is the length of the whole block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DS5250Parms
    {
        public byte DSPrmLen;

        public static explicit operator DS5250Parms(BufferIterator<byte> buffer)
        {
            return MarshalHelper.RawDeserialize<DS5250Parms>(buffer.RemainingBuffer(Marshal.SizeOf(typeof(DS5250Parms))));
        }
    }

    /// <summary>
    /// Length of a transparent data order (the number of data bytes that follow), big-endian.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TDataStructHead
    {
        [Endian(Endianness.Big)]
        public ushort TotalLength;
    }

    /// <summary>
    /// Field format word (1) and field control word (2) identifiers, the top two bits of the
    /// first byte of each word.
    /// </summary>
    public enum FieldControlWordTypes : byte
    {
        FieldFormat = 1,
        FieldControl = 2
    }

    /// <summary>
    /// The right-adjust/mandatory-fill bits of a field format word.
    /// </summary>
    public enum FieldRightAdjFillCodes : byte
    {
        RightAZero = 0x00,
        RightANumZero = 0x05,
        RightAAndFillWithBlanks = 0x06,
        MandatoryFill = 0x07
    }

    public enum MandatoryTriState : byte
    {
        NotMandatory = 0,
        Mandatory = 1
    }

    public enum ModifiedTriState : byte
    {
        NotModified = 0,
        Modified = 1
    }

    /// <summary>
    /// Key indexes handed to ProcessKey for the keys that send an AID or a special record; each
    /// value is the HostDataStream KC_* index of the key that does it.
    /// </summary>
    public enum AIDs
    {
        _DUP = HostDataStream.KC_DUP,
        _F1 = HostDataStream.KC_PF1,
        _F2 = HostDataStream.KC_PF2,
        _F3 = HostDataStream.KC_PF3,
        _F4 = HostDataStream.KC_PF4,
        _F5 = HostDataStream.KC_PF5,
        _F6 = HostDataStream.KC_PF6,
        _F7 = HostDataStream.KC_PF7,
        _F8 = HostDataStream.KC_PF8,
        _F9 = HostDataStream.KC_PF9,
        _F10 = HostDataStream.KC_PF10,
        _F11 = HostDataStream.KC_PF11,
        _F12 = HostDataStream.KC_PF12,
        _F13 = HostDataStream.KC_PF13,
        _F14 = HostDataStream.KC_PF14,
        _F15 = HostDataStream.KC_PF15,
        _F16 = HostDataStream.KC_PF16,
        _F17 = HostDataStream.KC_PF17,
        _F18 = HostDataStream.KC_PF18,
        _F19 = HostDataStream.KC_PF19,
        _F20 = HostDataStream.KC_PF20,
        _F21 = HostDataStream.KC_PF21,
        _F22 = HostDataStream.KC_PF22,
        _F23 = HostDataStream.KC_PF23,
        _F24 = HostDataStream.KC_PF24,
        /// <summary>Clear: AID 0xBD.</summary>
        _CLEAR_SCREEN = HostDataStream.KC_CLEAR,
        /// <summary>Enter: AID 0xF1.</summary>
        _PA1 = HostDataStream.KC_ENTER,
        /// <summary>Roll down: AID 0xF4.</summary>
        _PA2 = HostDataStream.KC_ROLLDOWN,
        /// <summary>Roll up: AID 0xF5.</summary>
        _PA3 = HostDataStream.KC_ROLLUP,
        /// <summary>PA1: AID 0x6C.</summary>
        _CLEAR = HostDataStream.KC_PA1,
        /// <summary>PA2: AID 0x6E.</summary>
        _RECORD_BS = HostDataStream.KC_PA2,
        /// <summary>PA3: AID 0x6B.</summary>
        _FIELD_EXIT = HostDataStream.KC_PA3,
        /// <summary>Print: AID 0xF6.</summary>
        _PA2_TEST_REQUEST = HostDataStream.KC_PRTSCRN,
        /// <summary>Record backspace: AID 0xF8.</summary>
        _TEST_INDICATOR = HostDataStream.KC_RECBACKSPACE,
        /// <summary>Test request: a record with the test request flag.</summary>
        _SYSREQ = HostDataStream.KC_TESTREQ,
        /// <summary>Attention: a record with the attention flag.</summary>
        _DEV_CANCEL = HostDataStream.KC_ATTN,
        _HELP = HostDataStream.KC_HELP,
        _EXIT = HostDataStream.KC_FIELDEXIT,
        _FIELD_PLUS = HostDataStream.KC_FIELDPLUS,
        _FIELD_MINUS = HostDataStream.KC_FIELDMINUS,
        _AUTO_ENTER = HostDataStream.KC_AUTOENTER
    }

    /// <summary>
    /// The header of an .nl screen file: "NL,version,type,rows,columns".
    /// </summary>
    public class HostScreenHeader
    {
        public HostScreenHeader(double version, string type, int rows, int columns)
        {
            Version = version;
            Type = type;
            Rows = rows;
            Columns = columns;
        }

        public double Version { get; }
        public string Type { get; }
        public int Rows { get; }
        public int Columns { get; }
    }

    /// <summary>
    /// An order of a write to display command: Order is the byte at the iterator and the
    /// VariableArea members read the order's parameters that follow it.
    /// </summary>
    public class WTDCommand
    {
        public BufferIterator<byte> BufferIterator;

        public WTDCommand(BufferIterator<byte> bufferIterator)
        {
            BufferIterator = bufferIterator;
        }

        public WTDCommand Clone() => new WTDCommand(BufferIterator.Clone());

        public WTDCommand VariableArea => this;

        public byte Order => BufferIterator.AtEnd ? (byte)0 : BufferIterator.Value;

        /// <summary>
        /// The bytes after the order byte.
        /// </summary>
        public byte[] WTDChars => Bytes(1, -1);

        public SOHParmStruct SOHParm
        {
            get
            {
                var length = Bytes(1, 1);
                var soh = new SOHParmStruct { SOHLen = length.Length > 0 ? length[0] : (byte)0 };
                // Only the declared parameter bytes belong to the header; the rest stay zero.
                soh.FmtParm = Read<FTHead>(2, Math.Min((int)soh.SOHLen, Marshal.SizeOf(typeof(FTHead))), false);
                return soh;
            }
        }

        public RAParmStruct RAParm => Read<RAParmStruct>(1);

        public EAParmStruct EAParm
        {
            get
            {
                var head = Bytes(1, 3);
                var ea = new EAParmStruct
                {
                    LastAddress = new RowAndColumn { Row = At(head, 0), Col = At(head, 1) },
                    Length = At(head, 2)
                };
                ea.AttrTypes = Bytes(4, Math.Max(ea.Length - 1, 0));
                return ea;
            }
        }

        public WEAParmStruct WEAParm => Read<WEAParmStruct>(1);

        public TDataStruct TData
        {
            get
            {
                var header = Read<TDataStructHead>(1, Marshal.SizeOf(typeof(TDataStructHead)), true);
                return new TDataStruct { Header = header, TChars = Bytes(1 + Marshal.SizeOf(typeof(TDataStructHead)), header.TotalLength) };
            }
        }

        public RowAndColumn SBAParm => Read<RowAndColumn>(1);

        public RowAndColumn PlaceCursor => Read<RowAndColumn>(1);

        public WSFOrderHeaderType WSFOrderHeader => Read<WSFOrderHeaderType>(1);

        public FieldFormatWordStruct WorkFFW => Read<FieldFormatWordStruct>(1);

        public FieldControlWordStruct WorkFCW => Read<FieldControlWordStruct>(1);

        public _SFFixedParms SFFixedParms => Read<_SFFixedParms>(1, Marshal.SizeOf(typeof(_SFFixedParms)), true);

        private static byte At(byte[] bytes, int index) => index < bytes.Length ? bytes[index] : (byte)0;

        /// <summary>
        /// Up to length bytes (all when negative) from offset past the iterator, fewer at the end
        /// of the data.
        /// </summary>
        private byte[] Bytes(int offset, int length)
        {
            var start = BufferIterator + offset;
            if (start.AtEnd)
            {
                return new byte[0];
            }
            return start.RemainingBuffer(length);
        }

        private T Read<T>(int offset) => Read<T>(offset, Marshal.SizeOf(typeof(T)), false);

        /// <summary>
        /// Reads T from the bytes at offset; bytes past count or past the data are zero.
        /// </summary>
        private T Read<T>(int offset, int count, bool respectEndianness)
        {
            var raw = new byte[Marshal.SizeOf(typeof(T))];
            var bytes = Bytes(offset, Math.Min(count, raw.Length));
            Array.Copy(bytes, raw, bytes.Length);
            return MarshalHelper.RawDeserialize<T>(raw, respectEndianness);
        }
    }

    /// <summary>
    /// Puts records together from the 5250 telnet data blocks: a record is complete when its
    /// length (the first two bytes) has arrived; it is then handed on as header and body.
    /// </summary>
    public class S5250MessageBuilder : Telnet5250MessageBuilder
    {
        private readonly MemoryStream m_Record = new MemoryStream();

        public SenseErrorCode ProcessMessage(byte[] buffer, ProcessMessageDelegate processMessageProc)
        {
            SenseErrorCode result = SenseErrorCode.Proper;
            m_Record.Write(buffer, 0, buffer.Length);

            while (m_Record.Length >= S5250DataStreamHeader.Size)
            {
                var data = m_Record.ToArray();
                int length = data[0] << 8 | data[1];
                if (length < S5250DataStreamHeader.Size)
                {
                    // Not a 5250 record: drop what was gathered.
                    m_Record.SetLength(0);
                    return SenseErrorCode.PrematureDSTerm;
                }
                if (data.Length < length)
                {
                    break;
                }

                var header = MarshalHelper.RawDeserialize<S5250DataStreamHeader>(data);
                var body = data.SubArray(S5250DataStreamHeader.Size, length - S5250DataStreamHeader.Size);

                m_Record.SetLength(0);
                m_Record.Write(data, length, data.Length - length);

                var code = processMessageProc(header, body);
                if (result == SenseErrorCode.Proper)
                {
                    result = code;
                }
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Record.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    internal static class MarshalExtensions
    {
        public static byte[] RawSerialize<T>(this T value) => MarshalHelper.RawSerialize(value);
    }
}
