/*
 * Defines byte codes and fixed layouts for the 5250 data stream: opcodes, write-to-display
 * commands and orders, structured-field types, sense codes and fill codes, plus packed structs
 * laid out for marshaling. Several enums give one value more than one name, so a switch can carry
 * only one label per value. A raw byte's meaning depends on which enum it is read as.
 */
using System;
using System.Runtime.InteropServices;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    #region Constants

    /// <summary>
    /// WF_ members 0xF1 to 0xF8 equal 0xF0 plus the plain opcode of the same name; for example,
    /// INVITE 0x01 gives WF_INVITE 0xF1. WF_CANCELINVITE, WF_MSGLITEON and WF_MSGLITEOFF break this
    /// pattern: they sit at 0xC1 to 0xC3, while their plain forms are 0x0A to 0x0C.
    /// MaintainPartition shares 0x00 with NOOP.
    /// </summary>
    internal enum OpCodesFor5250 : byte
    {
        NOOP = 0x00,
        INVITE = 0x01,
        OUTPUTONLY = 0x02,
        PUTINVITE = 0x03,
        SAVESCREEN = 0x04,
        RESTORESCREEN = 0x05,
        READIMMEDIATE = 0x06,
        READMDTALT = 0x07,
        READSCREEN = 0x08,
        READMDTFIELDS = 0x09,
        CANCELINVITE = 0x0A,
        MSGLITEON = 0x0B,
        MSGLITEOFF = 0x0C,
        RDSCREXTATTR = 0x0D,
        RDSCRTOPRINT = 0x0E,
        RDSCRPRTEXT = 0x0F,
        RDSCRGRIDLINE = 0x10,
        RDSCRGRDEXT = 0x11,
        SIMULATE = 0x20,
        WF_INVITE = 0xF1,
        WF_OUTPUTONLY = 0xF2,
        WF_PUTINVITE = 0xF3,
        WF_SAVESCREEN = 0xF4,
        WF_RESTORESCREEN = 0xF5,
        WF_READIMMEDIATE = 0xF6,
        WF_READSCREEN = 0xF8,
        WF_CANCELINVITE = 0xC1,
        WF_MSGLITEON = 0xC2,
        WF_MSGLITEOFF = 0xC3,

        ResetPartition = 0x40, //Partition characters: ESC @
        MaintainPartition = 0x00
    }

    /// <summary>
    /// ClearUnit and ClearAltReset share 0x40. ClearAltRetain is 0x00, which is also
    /// default(WTDCommandsFor5250), so an unset field reads as ClearAltRetain. Every alias after
    /// the comment below reuses an existing value and adds no new byte.
    /// </summary>
    public enum WTDCommandsFor5250 : byte
    {
        ReadImmediate = 0x72,
        ReadInputFields = 0x42,
        ReadMDTFields = 0x52,
        ReadMDTAlternate = 0x82,
        ReadMDTImmediateAlternate = 0x83,
        ReadScreen = 0x62,
        ReadScreenWithExtendedAttrs = 0x64,
        ReadScreenToPrint = 0x66,
        ReadScreenToPrintWithExtendedAttrs = 0x68,
        Save = 0x2,
        SavePartialScreen = 0x3,
        Restore = 0x12,
        RestorePartialScreen = 0x13,
        ClearFormatTable = 0x50,
        ClearUnit = 0x40,
        ClearUnitAlternate = 0x20,
        ClearAltReset = 0x40,
        WriteStructuredField = 0xf3,
        WriteSingleStructuredField = 0xf4,
        ClearAltRetain = 0x0,
        Roll = 0x23,
        WriteErrorCode = 0x21,
        WriteErrorCodeToWindow = 0x22,
        WriteToDisplay = 0x11,
        CopyToPrinter = 0x16,

        // The names the display data stream uses for the same commands.
        RollBoth = Roll,
        SetErrorWindow = WriteErrorCodeToWindow,
        ReadBuffer = ReadInputFields,
        MessageWriteAndRead = ReadMDTFields,
        ReadInputFieldsAndImmediate = ReadMDTAlternate,
        ReadModifiedFields = ReadMDTImmediateAlternate,
        SaveScreen = Save,
        SaveParital = ReadScreenToPrint,
        SaveToTransmit = ReadScreenWithExtendedAttrs,
        SaveParitalToTransmit = ReadScreenToPrintWithExtendedAttrs,
        /// <summary>
        /// Restore screen: only the escape and command are skipped; the saved commands that
        /// follow are then processed.
        /// </summary>
        TestRequest = Restore,
        WriteToDisplayStrucureField = WriteStructuredField
    }

    /// <summary>
    /// The underlying type is uint because two codes, 0x87020000 and 0x88020000, exceed
    /// int.MaxValue; cast to int they become negative, so comparisons should stay in uint. Proper
    /// is 0 and is therefore also the default value.
    /// </summary>
    public enum SenseErrorCode : uint
    {
        Proper = 0x0000,
        InvalidCommand = 0x01010310,
        ParameterError = 0x05010310,
        MajorLenError = 0x10010510,
        WSFClassType = 0x11010510,
        WSFParm = 0x12010510,
        PrematureDSTerm = 0x21010510,
        InvalidRowCol = 0x22010510,
        RepeatAddressOverflow = 0x23010510,
        InvalidStartFieldLength = 0x25010510,
        InvalidStartFieldAddress = 0x26010510,
        FieldPastDisplayEnd = 0x28010510,
        FieldFormatTableOverflow = 0x29010510,
        WritePastDisplayEnd = 0x2a010510,
        InvalidStartOfHeaderLength = 0x2b010510,
        RollError = 0x2c010510,
        InvalidStartFieldAttribute = 0x30010510,
        ResequencingError = 0x03010000,
        InvalidSelfCheckFieldLength = 0x87020000,
        InvalidSelfCheckFCW = 0x88020000
    }

    /// <summary>
    /// Values fall in two runs: 0x30 to 0x3b plus 0x3f, and 0x70 to 0x72. Bytes 0x3c to 0x3e have
    /// no name.
    /// </summary>
    public enum WsfCommandType : byte
    {
        DefineAuditWindowTable = 0x30,
        DefineCommandKeyFunction = 0x31,
        ReadTextScreen = 0x32,
        DefinePendingOperations = 0x33,
        DefineTextScreenFormat = 0x34,
        DefineScaleLine = 0x35,
        WriteTextScreen = 0x36,
        DefineSpecialCharacters = 0x37,
        PendingData = 0x38,
        DefineOperatorErrorMessages = 0x39,
        DefinePitchTable = 0x3a,
        DefineFakeDpCommandKeyFunction = 0x3b,
        PassThrrough = 0x3f,
        Query5250 = 0x70,
        UserCustomization = 0x71,
        QueryStationState = 0x72
    }

    /// <summary>
    /// This is not a flags enum. BOTHUPDATED is 1, while PSUPDATED (2) | OIAUPDATED (3) gives 3,
    /// which is OIAUPDATED, so pick the member directly instead of combining with |.
    /// </summary>
    public enum WhatsUpdated
    {
        NOCHANGE = 0,
        BOTHUPDATED = 1,
        PSUPDATED = 2,
        OIAUPDATED = 3
    }

    public enum WdsfOrders : byte
    {
        DefineSelectionField = 0x50,
        _CreateWindow = 0x51,
        UnrestrictedCursor = 0x52,
        DefineScrollBar = 0x53,
        WriteData = 0x54,
        ProgrammableMouseButtons = 0x55,
        RemoveGuiSelectionField = 0x58,
        RemoveGuiWindow = 0x59,
        RemoveGuiScrollBar = 0x5b,
        RemoveAlLGuiConstructs = 0x5f,
        DrawEraseGridLines = 0x60,
        ClearGridLineBuffer = 0x61
    }

    /// <summary>
    /// SetBufferAddress (0x11) is the same byte as WTDCommandsFor5250.WriteToDisplay, and
    /// WriteExtendedAttribute (0x12) equals Restore. A raw byte must therefore be matched against
    /// whichever enum the surrounding code expects.
    /// </summary>
    public enum WtdOrders : byte
    {
        StartOfHeader = 0x01,
        RepeatToAddress = 0x02,
        EraseToAddress = 0x03,
        TransparentData = 0x10,
        SetBufferAddress = 0x11,
        WriteExtendedAttribute = 0x12,
        InsertCursor = 0x13,
        MoveCursor = 0x14,
        WriteToDisplayStructuredField = 0x15,
        StartOfField = 0x1D
    }

    /// <summary>
    /// Only four distinct values exist: 0x00, 0x05, 0x06 and 0x07. Every other name is an alias, so
    /// ToString on one of these values may return any of its names.
    /// </summary>
    public enum RightAdjustFillCodes : byte
    {
        NoAdjust = 0x00,
        RightAdjustZeroFill = 0x05,
        RightAdjustBlankFill = 0x06,
        MandatoryFill = 0x07,

        // Names the other parts use (DDS check keywords RZ, RB, MF and others).
        None = NoAdjust,
        LeftAdjustC = NoAdjust,
        ZeroFill = RightAdjustZeroFill,
        NumericZeroFill = RightAdjustZeroFill,
        RZ = RightAdjustZeroFill,
        ZeroC = RightAdjustZeroFill,
        lgZero = RightAdjustZeroFill,
        BlankFill = RightAdjustBlankFill,
        SpaceFill = RightAdjustBlankFill,
        RB = RightAdjustBlankFill,
        lgBlank = RightAdjustBlankFill,
        MF = MandatoryFill
    }

    #endregion

    #region Structures

    /// <summary>
    /// This struct has no layout attribute, and WriteCC2 is an array, so copying the struct copies
    /// only the array reference and both copies share the same bytes.
    /// </summary>
    public struct WriteStruct
    {
        public byte[] WriteCC2;
        public BufferIterator<byte> WriteToDisplayData;
    }

    public struct WindowErrorMsg
    {
        public byte StartCol;
        public byte EndCol;
        public BufferIterator<byte> ErrorLineData;
    }

    /// <summary>
    /// Pack = 1 with five byte fields gives a five-byte layout: Reserved at offset 0, TopRow at 1,
    /// LeftCol at 2, WindowDepth at 3 and WindowWidth at 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SavePart
    {
        public byte Reserved;
        public byte TopRow;
        public byte LeftCol;
        public byte WindowDepth;
        public byte WindowWidth;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WEAParmStruct
    {
        public byte ecbType;
        public byte ecbAttr;
    }

    /// <summary>
    /// Pack = 1 removes padding, so the layout is 20 bytes: length at 0, protocolByte at 4,
    /// dsOffset at 5, paramCount at 9, opcode at 13, flags1 at 14, flags2 at 15 and codepage at 16.
    /// The int fields marshal in the machine's byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct webFacingHeader
    {
        public int length;
        public byte protocolByte;
        public int dsOffset;
        public int paramCount;
        public byte opcode;
        public byte flags1;
        public byte flags2;
        public int codepage;
    }

    /// <summary>
    /// This struct has no StructLayout attribute and ends in a variable-length byte array, so it is
    /// not a fixed-size image. Its length is held in separate high and low bytes that the struct
    /// itself never combines.
    /// </summary>
    public struct wsfMessage_t
    {
        public byte dataStreamEsc;
        public byte wsfCommand;
        public byte wsfLengthHigh;
        public byte wsfLengthLow;
        public byte wsfCmdClass;
        public byte wsfCmdType;
        public byte[] wsfFlags;
    }

    /// <summary>
    /// Size = 24 matches the fields exactly: BodyLength takes 4 bytes at offset 0, the 13 prefix
    /// bytes start at 4, Opcode sits at 17, and the 6 postfix bytes fill 18 to 23. BodyLength
    /// marshals as I4 in machine byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct S5250BatchModeDataStreamHeader
    {
        [MarshalAs(UnmanagedType.I4)]
        public int BodyLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13, ArraySubType = UnmanagedType.U1)]
        public byte[] UnknownBodyPrefix;
        public byte Opcode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
        public byte[] UnknownBodyPostFix;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WSFOrderHeaderType
    {
        public byte WSFOrderMajHigh;
        public byte WSFOrderMajLow;
        public byte WSFOrderClass;
        public byte WSFOrderType;
    }

    /// <summary>
    /// This struct is not laid out for marshaling, and TChars is a separate managed array, so the
    /// struct holds only a reference to the characters.
    /// </summary>
    public struct TDataStruct
    {
        public TDataStructHead Header;
        public byte[] TChars;
    };

    /// <summary>
    /// Three packed bytes: Attribute at offset 0 and FieldLength at 1 and 2. Endian is a custom
    /// attribute, so Marshal ignores it; it has an effect only where code reads it through
    /// reflection.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct _SFFixedParms  // pc representation
    {
        public byte Attribute;
        [Endian(Endianness.Big)]
        public ushort FieldLength;
    }

    /// <summary>
    /// Marshals as 4098 bytes: the two-byte wsflen followed by exactly 4096 inline bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct StructField  // pc representation
    {
        public ushort wsflen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] wsfFields;
    }

    /// <summary>
    /// Packed to 61 bytes. Ten single-byte fields, from cursorRow to hardwareClassLow, come first,
    /// then arrays and single bytes in declaration order up to reserved4 at offsets 54 to 60. Each
    /// array sits inline at its SizeConst length; for example, controllerCodeLevel occupies offsets
    /// 10 to 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    internal struct wsfQueryReply_t  //pc representation
    {
        public byte cursorRow;
        public byte cursorCol;
        public byte wsfAIDValue;
        public byte replyLengthHigh;
        public byte replyLengthLow;
        public byte replyCmdClass;
        public byte replyCmdType;
        public byte replyFlags;
        public byte hardwareClassHigh;
        public byte hardwareClassLow;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] controllerCodeLevel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] reserved1;
        public byte replyDisplayOrPrinter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] replyDeviceType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] replyDeviceModel;
        public byte replyKBDid;
        public byte replyExtendedKBDid;
        public byte reserved2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] replyDisplaySn;
        public byte replyNumInputFieldsHigh;
        public byte replyNumInputFieldsLow;
        public byte replyControlUnitCustomization;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] reserved3;
        public byte replyDispCapability;
        public byte replyDispCap2;
        public byte replyDispCap3;
        public byte replyDispNLS;
        public byte replyDispCap5;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public byte[] reserved4;
    }

    /// <summary>
    /// Packed to nine bytes: seven single bytes, then the two-byte replyFlags array at offsets 7
    /// and 8. In wsfQueryReply_t, by contrast, replyFlags is one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    internal struct wsfQueryStationStateReply_t
    {
        public byte cursorRow;
        public byte cursorCol;
        public byte wsfAIDValue;
        public byte replyLengthHigh;
        public byte replyLengthLow;
        public byte replyCmdClass;
        public byte replyCmdType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] replyFlags;
    }

    #endregion
}
