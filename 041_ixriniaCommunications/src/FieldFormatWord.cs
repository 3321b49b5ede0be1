using System;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    /// <summary>
    /// Wraps a FieldFormatWordStruct by value. Ffw returns a copy, so changing a struct obtained
    /// from it leaves this wrapper unchanged.
    /// </summary>
    public class FieldFormatWord
    {
        public const UInt32 FFW_ALLCHARS = 0;			/* any character */
        public const UInt32 FFW_ALPHABET = 1;			/* only alphabetic allowed in the field */
        public const UInt32 FFW_NUMSHIFT = 2;			/* valid numeric shift characters are FEd */
        public const UInt32 FFW_NUMDATA = 3;			/* only numeric data to the host */
        public const UInt32 FFW_KATAKANA = 4;			/* Katakana mode character 0040-005F */
        public const UInt32 FFW_NUMERIC = 5;			/* only numeric characters allowed */
        public const UInt32 FFW_MAGSTRIPE = 6;			/* Questionmark result in full buffer field exit beep */
        public const UInt32 FFW_SIGNED = 7;			/* Same as FFW_NUMERIC except that a minus sign may occur */
        /* anywhere in the field, i.e, <Spce> <Dup> or <.> */
        public const UInt32 FFW_NOADJUST = 0;			/* no adjusting or filling needed */
        public const UInt32 FFW_RIGHTZEROFILL = 5;		/* right adjust and zero fill on FE deletion- Numeric */
        public const UInt32 FFW_RIGHTBLANKFILL = 6;		/* right adjust and blank fill on FE deletion */
        public const UInt32 FFW_MANDATORYFILL = 7;		/* field exit required must fill field to maximum length */

        private FieldFormatWordStruct m_Ffw;


        public FieldFormatWord() : this(0)
        {
        }

        /// <summary>
        /// Uses the same byte-order rule as FieldControlWord: BitConverter's machine order,
        /// reversed by ToUInt16.
        /// </summary>
        public FieldFormatWord(ushort ffw) : this(MarshalHelper.RawDeserialize<FieldFormatWordStruct>(BitConverter.GetBytes(ffw)))
        {
        }

        public FieldFormatWord(FieldFormatWordStruct ffw)
        {
            m_Ffw = ffw;
        }

        public FieldShiftEditCodes FieldShiftEdit { get { return (FieldShiftEditCodes)(byte)m_Ffw.FieldShiftEdit; } set { m_Ffw.FieldShiftEdit = (byte)value; } }
        public RightAdjustFillCodes RightAdjustFill { get { return (RightAdjustFillCodes)(byte)m_Ffw.RightAdjFill; } set { m_Ffw.RightAdjFill = (byte)value; } }
        public UInt32 CodeId { get { return (m_Ffw.codeid); } set { m_Ffw.codeid = value; } }
        /// <summary>
        /// Setters store exactly 1 or 0. This keeps them in step with FieldFormatTable, which tests
        /// ModifiedDataTag == 1 rather than nonzero.
        /// </summary>
        public bool IsAutoEnter { get { return (m_Ffw.AutoEnter != 0); } set { m_Ffw.AutoEnter = value ? 1 : (UInt32)0; } }
        public bool IsDupEnable { get { return (m_Ffw.DupEnable != 0); } set { m_Ffw.DupEnable = value ? 1 : (UInt32)0; } }
        public bool IsBypass { get { return (m_Ffw.Bypass != 0); } set { m_Ffw.Bypass = value ? 1 : (UInt32)0; } }
        public bool IsMandatoryEnter { get { return (m_Ffw.MandatoryEnter != 0); } set { m_Ffw.MandatoryEnter = value ? 1 : (UInt32)0; } }
        public bool IsModifiedDataTag { get { return (m_Ffw.ModifiedDataTag != 0); } set { m_Ffw.ModifiedDataTag = value ? 1 : (UInt32)0; } }
        public bool IsMonocase { get { return (m_Ffw.MakeUpperCase != 0); } set { m_Ffw.MakeUpperCase = value ? 1 : (UInt32)0; } }
        public bool IsFieldExitRequired { get { return (m_Ffw.FieldExitRequired != 0); } set { m_Ffw.FieldExitRequired = value ? 1 : (UInt32)0; } }
        public bool IsRightAligned
        {
            // Only blank fill (6) and zero fill (5) count as right aligned. Mandatory fill (7)
            // does not.
            get { return m_Ffw.RightAdjFill == FFW_RIGHTBLANKFILL || m_Ffw.RightAdjFill == FFW_RIGHTZEROFILL; }
        }
        public FieldFormatWordStruct Ffw { get { return m_Ffw; } }

        public ushort ToUInt16()
        {
            return (BitConverter.ToUInt16(MarshalHelper.RawSerialize<FieldFormatWordStruct>(m_Ffw), 0));
        }

        public FieldFormatWord Clone()
        {
            // The struct is copied, so the clone changes independently of this word.
            return new FieldFormatWord(Ffw);
        }
    }
}
