/*
 * Wraps a format word struct and exposes its bit fields as typed codes and booleans. The 16-bit
 * form converts to and from the struct through BitConverter and MarshalHelper. Equality and
 * hashing compare that serialized 16-bit value, so two words are equal exactly when their bits
 * match.
 */
namespace ixrinia.Communications
{
    using System;
    using Utilities;

    public struct FieldFormatWord
    {
        public const uint FFW_ALLCHARS = 0x00;
        public const uint FFW_ALPHABET = 0x01;
        public const uint FFW_NUMSHIFT = 0x02;
        public const uint FFW_NUMDATA = 0x03;
        public const uint FFW_KATAKANA = 0x04;
        public const uint FFW_NUMERIC = 0x05;
        public const uint FFW_MAGSTRIPE = 0x06;

        public const uint FFW_SIGNED = 0x07;

        /// <summary>
        /// Codes compared against the RightAdjFill bits; IsRightAligned treats only the two fill
        /// codes, 5 and 6, as right alignment.
        /// </summary>
        public const uint FFW_NOADJUST = 0x00;
        public const uint FFW_RIGHTZEROFILL = 0x5;
        public const uint FFW_RIGHTBLANKFILL = 0x6;
        public const uint FFW_MANDATORYFILL = 0x7;

        private FieldFormatWordStruct m_Ffw;

        /// <summary>
        /// Builds the struct from the bytes BitConverter gives for ffw, which follow the machine's
        /// byte order; ToUInt16 reads bytes back through BitConverter the same way.
        /// </summary>
        public FieldFormatWord(ushort ffw) : this(MarshalHelper.RawDeserialize<FieldFormatWordStruct>(BitConverter.GetBytes(ffw))) { }

        public FieldFormatWord(FieldFormatWordStruct ffw)
        {
            m_Ffw = ffw;
        }

        // ------------------------------------ PROPERTIES -------------------------------------

        public FieldShiftEditCodes FieldShiftEdit
        {
            get { return (FieldShiftEditCodes)(byte)m_Ffw.FieldShiftEdit; }
            set { m_Ffw.FieldShiftEdit = (byte)value; }
        }

        public RightAdjustFillCodes RightAdjustFill
        {
            get { return (RightAdjustFillCodes)(byte)m_Ffw.RightAdjFill; }
            set { m_Ffw.RightAdjFill = (byte)value; }
        }

        public uint CodeId
        {
            get { return m_Ffw.codeid; }
            set { m_Ffw.codeid = value; }
        }

        public bool IsAutoEnter
        {
            get { return m_Ffw.AutoEnter != 0; }
            // Flags are stored as 1 or 0, and any nonzero bit reads as true.
            set { m_Ffw.AutoEnter = (value ? (uint)1 : 0); }
        }

        public bool IsDupEnable
        {
            get { return m_Ffw.DupEnable != 0; }
            set { m_Ffw.DupEnable = (value ? (uint)1 : 0); }
        }

        public bool IsBypass
        {
            get { return m_Ffw.Bypass != 0; }
            set { m_Ffw.Bypass = (value ? (uint)1 : 0); }
        }

        public bool IsMandatoryEnter
        {
            get { return m_Ffw.MandatoryEnter != 0; }
            set { m_Ffw.MandatoryEnter = (value ? (uint)1 : 0); }
        }

        public bool IsModifiedDataTag
        {
            get { return m_Ffw.ModifiedDataTag != 0; }
            set { m_Ffw.ModifiedDataTag = (value ? (uint)1 : 0); }
        }

        public bool IsMonocase
        {
            get { return m_Ffw.MakeUpperCase != 0; }
            set { m_Ffw.MakeUpperCase = (value ? (uint)1 : 0); }
        }

        public bool IsFieldExitRequired
        {
            get { return m_Ffw.FieldExitRequired != 0; }
            set { m_Ffw.FieldExitRequired = (value ? (uint)1 : 0); }
        }

        /// <summary>
        /// Mandatory fill (7) and no adjust (0) do not count as right-aligned.
        /// </summary>
        public bool IsRightAligned
        {
            get { return m_Ffw.RightAdjFill == FFW_RIGHTZEROFILL || m_Ffw.RightAdjFill == FFW_RIGHTBLANKFILL; }
        }

        /// <summary>
        /// Returns a copy because the struct is a value type; changing the copy does not change
        /// this word.
        /// </summary>
        public FieldFormatWordStruct Ffw
        {
            get { return m_Ffw; }
        }

        public ushort ToUInt16()
        {
            return BitConverter.ToUInt16(MarshalHelper.RawSerialize(m_Ffw), 0);
        }

        // ------------------------------------ OPERATORS ---------------------------------------

        public static bool operator ==(FieldFormatWord v1, FieldFormatWord v2)
        {
            return v1.ToUInt16() == v2.ToUInt16();
        }

        public static bool operator !=(FieldFormatWord v1, FieldFormatWord v2)
        {
            return !(v1 == v2);
        }

        public override bool Equals(object obj)
        {
            if (obj is FieldFormatWord)
            {
                var ffw = (FieldFormatWord)obj;
                return ToUInt16() == ffw.ToUInt16();
            }
            return false;
        }
        /// <summary>
        /// Uses the same 16-bit value as Equals and ==, so equal words always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ToUInt16();
        }
    }
}
