/*
 * Enumerates telnet option codes and a key alarm type.
 */
namespace ixrinia.Communications
{
    /// <summary>
    /// The TELQUAL_ and NEWENV_ members reuse small values that options already take. TELQUAL_IS
    /// and NEWENV_VAR equal TELOPT_BINARY (0), NEWENV_USERVAR equals TELOPT_SGA (3), and 1 and 2
    /// each carry two names. A byte alone therefore cannot show which meaning is intended, and
    /// ToString may return any of the matching names. All values fit in a byte, the highest being
    /// 140.
    /// </summary>
    public enum TelnetOption : byte
    {
        TELOPT_BINARY = 0,
        TELOPT_SGA = 3,
        TELOPT_TTYPE = 24,
        TELOPT_EOR = 25,
        TELOPT_NEWENV = 39,
        TELOPT_SUPOPTLIST = 4,
        TELOPT_STATUS = 5,
        TELOPT_TM = 6,
        TELOPT_RC_ECHO = 7,
        TELOPT_IO_POSITION = 8,
        TELOPT_IO_PAGESIZE = 9,
        TELOPT_CR_CASE = 10,
        TELOPT_HORIZ_STOP = 11,
        TELOPT_HORIZ_CASE = 12,
        TELOPT_FORMFEED = 13,
        TELOPT_VERT_STOPS = 14,
        TELOPT_VERT_CASE = 15,
        TELOPT_LF_CASE = 16,
        TELOPT_ASCII = 17,
        TELOPT_LOGOUT = 18,
        TELOPT_BYTE_MACRO = 19,
        TELOPT_DATA_ENTRY = 20,
        TELOPT_SUPDUP = 21,
        TELOPT_SUPDUP_OUTPUT = 22,
        TELOPT_SEND_LOCATION = 23,
        TELOPT_TACACS_UID = 26,
        TELOPT_OUTMARK = 27,
        TELOPT_TTYLOC = 28,
        TELOPT_3270_REGIME = 29,
        TELOPT_X3_PAD = 30,
        TELOPT_NAWS = 31,
        TELOPT_TSPEED = 32,
        TELOPT_LFLOW = 33,
        TELOPT_LINEMODE = 34,
        TELOPT_ENVIRON = 36,
        TELOPT_TN3270E = 40,
        TELOPT_XAUTH = 41,
        TELOPT_TELNET_CHARSET = 42,
        TELOPT_RSP = 43,
        TELOPT_COM_PORT_OPTION = 44,
        TELOPT_SUPPRESS_LOCAL_ECHO = 45,
        TELOPT_START_TLS = 46,
        TELOPT_KERMIT = 47,
        TELOPT_SEND_URL = 48,
        TELOPT_FORWARD_X = 49,
        TELOPT_PRAGMA_LOGON = 138,
        TELOPT_SSPI_LOGON = 139,
        TELOPT_PRAGMA_HEARTBEAT = 140,
        TELQUAL_IS = 0,
        TELQUAL_SEND = 1,
        TELQUAL_INFO = 2,
        NEWENV_VAR = 0,
        NEWENV_VALUE = 1,
        NEWENV_ESC = 2,
        NEWENV_USERVAR = 3
    }

    /// <summary>
    /// Alarm is an alias of Normal, so both are 0, which is also default(KeyAlarmType).
    /// </summary>
    public enum KeyAlarmType
    {
        Normal,
        Exclamation,
        Alarm = Normal
    }
}
