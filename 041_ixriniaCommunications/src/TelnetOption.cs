/*
 * Telnet option, TELQUAL and NEWENV codes in one byte enum; several share a value, e.g.
 * TELOPT_BINARY, TELQUAL_IS and NEWENV_VAR are all 0.
 */
namespace ixrinia.Communications
{
    public enum TelnetOption : byte
    {
        TELOPT_BINARY = 0x00,
        TELOPT_SGA = 0x03,
        TELOPT_TTYPE = 0x18,
        TELOPT_EOR = 0x19,
        TELOPT_NEWENV = 0x27,
        TELQUAL_IS = 0x00,
        TELQUAL_SEND = 0x01,
        TELQUAL_INFO = 0x02,
        NEWENV_VAR = 0x00,
        NEWENV_VALUE = 0x01,
        NEWENV_ESC = 0x02,
        NEWENV_USERVAR = 0x03
    }

    public delegate string TerminalTypeHandler();
}
