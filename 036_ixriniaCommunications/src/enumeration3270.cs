namespace ixrinia.Communications
{
    /// <summary>
    /// Option codes and qualifiers share this enum, so TELOPT_BINARY, TELQUAL_IS and NEWENV_VAR are
    /// all 0; interpret each value by its position in the negotiation.
    /// </summary>
    public enum TelnetOption : byte
    {
        TELOPT_BINARY = 0,
        TELOPT_SGA = 3,
        TELOPT_TTYPE = 24,
        TELOPT_EOR = 25,
        TELOPT_NEWENV = 39,
        TELQUAL_IS = 0,
        TELQUAL_SEND = 1,
        TELQUAL_INFO = 2,
        NEWENV_VAR = 0,
        NEWENV_VALUE = 1,
        NEWENV_ESC = 2,
        NEWENV_USERVAR = 3
    }

    public enum KeyAlarmType
    {
        Normal,
        Exclamation
    }
}
