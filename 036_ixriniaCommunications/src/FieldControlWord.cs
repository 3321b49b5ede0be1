/*
 * Wraps a field control word kept as a FieldControlWordStruct with type, code id and sequence
 * bytes, convertible to and from a 16-bit value through MarshalHelper. The constants name type
 * codes and DBCS sequence values, and the DbcsType constructor builds the DBCS form.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public struct FieldControlWord
    {
        private FieldControlWordStruct m_Fcw;

        public enum FieldControlWordType : byte
        {
            CodeId = 0x02,
            Dbcs = 0x02
        }

        public const int FCW_CODEID = 0x02;
        public const int FCW_TYPE_RESEQ = 0x00;
        public const int FCW_TYPE_MSR = 0x01;
        public const int FCW_TYPE_DBCS = 0x02;
        public const int FCW_TYPE_TRANS = 0x04;
        public const int FCW_TYPE_FET = 0x05;
        public const int FCW_TYPE_CONT = 0x06;
        public const int FCW_TYPE_CURPRO = 0x08;
        public const int FCW_TYPE_HIGHLIGHT = 0x09;
        public const int FCW_TYPE_POINTERDEV = 0x0A;
        public const int FCW_TYPE_SELFCHECK = 0x31;

        public const int FCW_DBCSONLY = 0x00;
        public const int FCW_DBCSDATA = 0x20;
        public const int FCW_DBCSEITHER = 0x40;
        public const int FCW_DBCSOPEN = 0x80;
        public const int FCW_DBCSOPEN2 = 0xC0;

        /// <summary>
        /// The value's bytes from BitConverter, in machine byte order, are turned into the struct.
        /// ToUInt16 goes the opposite way through the same pair of calls.
        /// </summary>
        public FieldControlWord(ushort fcw)
            : this(MarshalHelper.RawDeserialize<FieldControlWordStruct>(BitConverter.GetBytes(fcw)))
        {
        }

        public FieldControlWord(FieldControlWordStruct fcw)
        {
            m_Fcw = fcw;
        }

        /// <summary>
        /// Clears every field first so the struct is fully assigned before the property setters
        /// run. It then sets code id 0x02, type 0x02 and the DBCS type as the sequence.
        /// </summary>
        public FieldControlWord(DbcsType dbcsType)
        {
            this = new FieldControlWord();
            CodeId = FCW_CODEID;
            FcwType = FCW_TYPE_DBCS;
            Sequence = (byte)dbcsType;
        }

        public byte FcwType
        {
            get => (byte)m_Fcw.fcwType;
            set => m_Fcw.fcwType = value;
        }

        public byte CodeId
        {
            get => (byte)m_Fcw.codeid;
            set => m_Fcw.codeid = value;
        }

        public byte Sequence
        {
            get => (byte)m_Fcw.sequence;
            set => m_Fcw.sequence = value;
        }

        public FieldControlWordStruct Fcw => m_Fcw;

        public ushort ToUInt16()
        {
            return BitConverter.ToUInt16(MarshalHelper.RawSerialize(m_Fcw), 0);
        }
    }
}
