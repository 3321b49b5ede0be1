/*
 * Byte values of the telnet commands from EOR (239) to IAC (255), plus a lookup that turns one of
 * these bytes into its name and returns "Unknown" for any other byte.
 */
namespace ixrinia.Communications
{
    /// <summary>
    /// https://www.omnisecu.com/security/telnet-commands-and-negotiation-that-make-communication-possible.php
    /// </summary>
    public static class TelnetCommand
    {
        /// <summary>
        /// IAC prefixes every command in the stream, and a data byte of 255 is sent doubled as IAC
        /// IAC.
        /// </summary>
        public const byte IAC = 255;
        public const byte DONT = 254;
        /// <summary>
        /// DO and DONT ask the peer to enable or disable an option, while WILL and WONT announce
        /// the sender's own choice. Each is followed by an option byte.
        /// </summary>
        public const byte DO = 253;
        public const byte WONT = 252;
        public const byte WILL = 251;
        /// <summary>
        /// SB starts subnegotiation data, which runs until IAC SE.
        /// </summary>
        public const byte SB = 250;
        public const byte GO_AHEAD = 249;
        public const byte ERASE_LINE = 248;
        public const byte ERASE_CHARACTER = 247;
        public const byte ARE_YOU_THERE = 246;
        public const byte ABORT_OUTPUT = 245;
        public const byte INTERRUPT_PROCESS = 244;
        public const byte BREAK = 243;
        public const byte DATA_MARK = 242;
        public const byte NOP = 241;
        public const byte SE = 240;
        /// <summary>
        /// EOR marks the end of a record in record-oriented streams; its value sits just below SE.
        /// </summary>
        public const byte EOR = 239;

        /// <summary>
        /// Only the seventeen constants above are named. For example, 253 gives "DO", while any
        /// byte below 239, such as 1, gives "Unknown".
        /// </summary>
        public static string ToString(byte command)
        {
            switch(command)
            {
                case IAC:
                    return "IAC";
                case DONT:
                    return "DONT";
                case DO:
                    return "DO";
                case WONT:
                    return "WONT";
                case WILL:
                    return "WILL";
                case SB:
                    return "SB";
                case GO_AHEAD:
                    return "GO_AHEAD";
                case ERASE_LINE:
                    return "ERASE_LINE";
                case ERASE_CHARACTER:
                    return "ERASE_CHARACTER";
                case ARE_YOU_THERE:
                    return "ARE_YOU_THERE";
                case ABORT_OUTPUT:
                    return "ABORT_OUTPUT";
                case INTERRUPT_PROCESS:
                    return "INTERRUPT_PROCESS";
                case BREAK:
                    return "BREAK";
                case DATA_MARK:
                    return "DATA_MARK";
                case NOP:
                    return "NOP";
                case SE:
                    return "SE";
                case EOR:
                    return "EOR";
            }
            return "Unknown";
        }
    }
}
