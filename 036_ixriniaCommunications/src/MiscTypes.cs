/*
 * Gathers small enumerations for session, screen and flag state, many of which give one value
 * several names. For example, OiaState.Normal and NotInhibited are both Changed (0), and
 * PsState.OnHostScreen is NotChanged (1).
 */
using System;

namespace ixrinia.Communications
{
    /// <summary>
    /// NoImbeddedEsc, NoError, MODIFIED, NOCONVNULLS and NOSTRIP are all 0. ImbeddedEsc,
    /// ErrorPresent, ALLFIELDS, CONVNULLS and STRIP are all 1. A switch therefore cannot hold two
    /// of them as separate cases.
    /// </summary>
    public enum MiscConstants
    {
        DEFAULT_5250_CA = 0x20,
        HEADERSIZE = 10,
        Esc = 4,
        NoImbeddedEsc = 0,
        ImbeddedEsc = 1,
        NoError = 0,
        ErrorPresent = 1,
        INVISIBLE = 128,
        MODIFIED = 0,
        ALLFIELDS = 1,
        CONVNULLS = 1,
        NOCONVNULLS = 0,
        STRIP = 1,
        NOSTRIP = 0
    }

    public enum OiaState
    {
        Changed,
        NotChanged,
        NoRow,
        Normal = Changed,
        NotInhibited = Changed
    }

    public enum ScreenSizes
    {
        /// <summary>
        /// default(ScreenSizes) is Size24x80 (0), not SizeDefault, which equals Size27x132 (1).
        /// </summary>
        Size24x80,
        Size27x132,
        SizeDefault = Size27x132
    }

    /// <summary>
    /// This enum is not marked [Flags]. StartUpConfirmation and DataStreamParms share bit 128, and
    /// masking with DataStreamParmsMask (127) clears that bit; for example, 165 &amp; 127 = 37.
    /// </summary>
    public enum MiscFlags : byte
    {
        StartUpConfirmation = 128,
        TerminationRecord = 64,
        StartUpRecord = 32,
        DiagnosticIncluded = 16,
        LUDReset = 8,
        PrintRecord = 1,
        DataStreamParms = 128,
        DataStreamParmsMask = 127
    }

    [Flags]
    public enum UsageFlags : byte
    {
        None = 0,
        DataWritten = 1,
        UnicodeData = 2,
        RAW = UnicodeData
    }

    public enum PsState
    {
        Changed,
        NotChanged,
        NoRow,
        NotOnHostScreen = Changed,
        OnHostScreen = NotChanged
    }

    /// <summary>
    /// default(SessionState) is Busy, because Busy is the first member and so has the value 0.
    /// </summary>
    public enum SessionState
    {
        Busy,
        NotBusy,
        None,
        Terminal
    }

    public enum SysReqOptions
    {
        None,
        ShowMailStatus,
        Message = ShowMailStatus,
        GetOISMessages = ShowMailStatus
    }
}
