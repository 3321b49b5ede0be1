/*
 * Wraps a FieldControlWordStruct and converts it to and from a 16-bit value. The ushort
 * constructor turns the number into bytes in platform byte order with BitConverter and
 * deserializes them into the struct. ToUInt16 serializes the struct back the same way, so a round
 * trip keeps the value. The DbcsType constructor builds the DBCS control word that
 * FieldFormatTable's indexer looks for, one whose code id and type are both 0x02.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class FieldControlWord
    {
        #region Constants

        public const int FCW_CODEID = 0x02;

        public const int FCW_TYPE_RESEQ = 0x00;
        public const int FCW_TYPE_MSR = 0x01;
        public const int FCW_TYPE_DBCS = 0x02;
        public const int FCW_TYPE_TRANS = 0x04;
        public const int FCW_TYPE_FET = 0x05;
        public const int FCW_TYPE_CONT = 0x06;
        public const int FCW_TYPE_CURPRO = 0x08;
        public const int FCW_TYPE_HIGHLIGHT = 0x09;
        public const int FCW_TYPE_POINTERDEV = 0x0a;
        public const int FCW_TYPE_SELFCHECK = 0x31;

        public const int FCW_DBCSONLY = 0x00;
        public const int FCW_DBCSDATA = 0x20;
        public const int FCW_DBCSEITHER = 0x40;
        public const int FCW_DBCSOPEN = 0x80;
        public const int FCW_DBCSOPEN2 = 0xc0;
        #endregion
        #region Enums
        /// <summary>
        /// Both members carry 0x02, matching FCW_CODEID and FCW_TYPE_DBCS.
        /// </summary>
        public enum FieldControlWordType : byte
        {
            CodeId = 0x02,
            Dbcs = 0x02
        }
        #endregion
        private FieldControlWordStruct m_Fcw;
        #region Constructors
        public FieldControlWord()
            : this((ushort)0)
        {
        }

        public FieldControlWord(ushort fcw)
            : this(MarshalHelper.RawDeserialize<FieldControlWordStruct>(BitConverter.GetBytes(fcw)))
        {
        }

        public FieldControlWord(FieldControlWordStruct fcw)
        {
            m_Fcw = fcw;
        }

        /// <summary>
        /// Code id and type must both be 2, because only that pair makes FieldFormatTable's indexer
        /// report the word as FcwDBCS; the DBCS kind goes in Sequence, which FieldInfo.DBCSType
        /// reads back.
        /// </summary>
        public FieldControlWord(DbcsType dbcsType)
        {
            CodeId = 2;
            FcwType = 2;

            Sequence = (byte)dbcsType;
        }

        #endregion
        #region Properties
        public byte FcwType
        {
            get { return (byte)m_Fcw.fcwType; }
            set { m_Fcw.fcwType = value; }
        }
        public byte CodeId
        {
            get { return (byte)m_Fcw.codeid; }
            set { m_Fcw.codeid = value; }
        }
        public byte Sequence
        {
            get { return (byte)m_Fcw.sequence; }
            set { m_Fcw.sequence = value; }
        }

        public FieldControlWordStruct Fcw { get { return m_Fcw; } }
        #endregion
        #region Methods
        public ushort ToUInt16()
        {
            return (BitConverter.ToUInt16(MarshalHelper.RawSerialize<FieldControlWordStruct>(m_Fcw), 0));
        }

        #endregion
    }
}
