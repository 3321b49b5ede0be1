/*
 * Names the Telnet command bytes 239 through 255 as constants, each also under a second TELCMD_
 * name with the same value, and maps a byte back to its primary name. TelnetMessageBuilder
 * compares incoming bytes against these values.
 */
namespace ixrinia.Communications
{
    public static class TelnetCommand
    {
        /// <summary>
        /// IAC opens every command; a data byte of 255 travels as two IACs, which
        /// TelnetMessageBuilder reads as data rather than as a command.
        /// </summary>
        public const byte IAC       = 255;
        public const byte DONT      = 254;
        public const byte DO        = 253;
        public const byte WONT      = 252;
        public const byte WILL      = 251;
        public const byte SB        = 250;
        public const byte GO_AHEAD  = 249;
        public const byte ERASE_LINE= 248;
        public const byte ERASE_CHARACTER= 247;
        public const byte ARE_YOU_THERE = 246;
        public const byte ABORT_OUTPUT = 245;
        public const byte INTERRUPT_PROCESS = 244;
        public const byte BREAK     = 243;
        public const byte DATA_MARK = 242;
        public const byte NOP       = 241;
        public const byte SE        = 240;
        public const byte EOR       = 239;

        // The same commands under the names the trace decoder uses.
        public const byte TELCMD_IAC      = IAC;
        public const byte TELCMD_DONT     = DONT;
        public const byte TELCMD_DO       = DO;
        public const byte TELCMD_WONT     = WONT;
        public const byte TELCMD_WILL     = WILL;
        public const byte TELCMD_SB       = SB;
        public const byte TELCMD_GA       = GO_AHEAD;
        public const byte TELCMD_EL       = ERASE_LINE;
        public const byte TELCMD_EC       = ERASE_CHARACTER;
        public const byte TELCMD_AYT      = ARE_YOU_THERE;
        public const byte TELCMD_AO       = ABORT_OUTPUT;
        public const byte TELCMD_IP       = INTERRUPT_PROCESS;
        public const byte TELCMD_BREAK    = BREAK;
        public const byte TELCMD_DATAMARK = DATA_MARK;
        public const byte TELCMD_NOP      = NOP;
        public const byte TELCMD_SE       = SE;
        public const byte TELCMD_EOR      = EOR;

        /// <summary>
        /// Maps a command byte to the name of its primary constant. The TELCMD_ aliases never come
        /// back, because they share values with the primary names and a switch can hold each value
        /// only once; for example, 249 gives "GO_AHEAD", not "TELCMD_GA".
        /// </summary>
        public static string ToString( byte command )
        {
            switch ( command )
            {
            case IAC : return nameof(IAC);
            case DONT : return nameof(DONT);
            case DO : return nameof(DO);
            case WONT : return nameof(WONT);
            case WILL : return nameof(WILL);
            case SB : return nameof(SB);
            case GO_AHEAD : return nameof(GO_AHEAD);
            case ERASE_LINE : return nameof(ERASE_LINE);
            case ERASE_CHARACTER : return nameof(ERASE_CHARACTER);
            case ARE_YOU_THERE : return nameof(ARE_YOU_THERE);
            case ABORT_OUTPUT : return nameof(ABORT_OUTPUT);
            case INTERRUPT_PROCESS : return nameof(INTERRUPT_PROCESS);
            case BREAK : return nameof(BREAK);
            case DATA_MARK : return nameof(DATA_MARK);
            case NOP : return nameof(NOP);
            case SE : return nameof(SE);
            case EOR : return nameof(EOR);
            // Bytes 0 to 238 have no constant here and all give "Unknown", so the result cannot
            // tell plain data from an unnamed command.
            default : return "Unknown";
            }
        }
    }
}
