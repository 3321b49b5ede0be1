/*
 * Turns raw Telnet traffic into debug log lines and also holds two small socket and wait-handle
 * helpers. Log feeds the bytes to a TelnetMessageBuilder, which calls back once per Telnet command
 * and once per block of data. Commands become "IAC ..." lines, and NEW-ENVIRON subnegotiations are
 * further split into variable and value lines by DebugNewEnv and its string helpers. Data blocks
 * go to an S5250MessageBuilder, which logs the header and then walks the body: LogCommand and
 * LogWriteToDisplay each take an iterator and return it moved past what they consumed. Both
 * builders are instance state kept across Log calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;

namespace ixrinia.Communications
{
    public class TelnetMessageLogger
    {
        /// <summary>
        /// Value each command's EscCode must have in an S5250 body; on a mismatch the walk over
        /// that body stops with a warning.
        /// </summary>
        const int Esc = 0x04;

        /// <summary>
        /// Sink for every line written here; all output is Debug level except the EscCode warning.
        /// </summary>
        ILogger Logger { get; }

        /// <summary>
        /// This initializer is always replaced by the constructor, which picks the builder's
        /// argument from enableBuffering.
        /// </summary>
        TelnetMessageBuilder TelnetMessageBuilder { get; } = new TelnetMessageBuilder(-1);
        /// <summary>
        /// One builder per logger, reused for every data block passed to Log.
        /// </summary>
        S5250MessageBuilder S5250MessageBuilder { get; } = new S5250MessageBuilder();

        /// <summary>
        /// enableBuffering only chooses the builder's constructor argument: 4096 when true, -1 when
        /// false.
        /// </summary>
        public TelnetMessageLogger(ILogger logger, bool enableBuffering = false)
        {
            Logger = logger;
            this.TelnetMessageBuilder = enableBuffering ? new TelnetMessageBuilder(4096) : new TelnetMessageBuilder(-1);
        }
        /// <summary>
        /// dataLength limits how much of data is processed; when it is null, the whole array is
        /// used.
        /// </summary>
        public void Log(string prefix, byte[] data, int? dataLength = null)
        {
            this.TelnetMessageBuilder.ProcessData(data, dataLength ?? data.Length, 
                new ProcessTelnetCommand((command, option, subOption, iterator, length) =>
                {
                    // Each case writes one or more lines through DebugIac, which produces
                    // "{prefix} IAC {command} {option}".
                    switch (command)
                    {
                        case TelnetCommand.TELCMD_EOR:
                        case TelnetCommand.TELCMD_GA:
                            DebugIac(prefix, GetCommandName(command), String.Empty);
                            break;
                        case TelnetCommand.TELCMD_WILL:
                        case TelnetCommand.TELCMD_WONT:
                        case TelnetCommand.TELCMD_DO:
                            DebugIac(prefix, GetCommandName(command), GetOptionName(option));
                            break;
                        // A subnegotiation is logged as a single unit: the SB line, any decoded
                        // payload, and then an SE line written here, because the SE case below
                        // logs nothing.
                        case TelnetCommand.TELCMD_SB:
                            var optionStr = GetOptionName(option);
                            // subOption is named through the qualifier table, so the same byte
                            // value reads as IS, SEND or INFO instead of an option name.
                            optionStr = $"{optionStr} {GetQualifierName(subOption)}";
                            // NEW-ENVIRON payloads are split into one line per variable; any other
                            // option's payload is appended as quoted text to the SB line itself.
                            if (option == (byte)TelnetOption.TELOPT_NEWENV)
                            {
                                DebugIac(prefix, GetCommandName(command), optionStr);
                                DebugNewEnv(prefix, iterator.RemainingBuffer(), length, subOption);
                            }
                            else
                            {
                                var startIndex = 0;
                                // If the iterator, cast to byte, equals IAC, the subnegotiation
                                // has no payload and only the names are logged. Otherwise the
                                // remaining bytes are appended with no length cap.
                                if ((byte)iterator != TelnetCommand.TELCMD_IAC)
                                {
                                    optionStr += " " + GetAsciiString(iterator.RemainingBuffer(), length, int.MaxValue, ref startIndex);
                                }

                                DebugIac(prefix, GetCommandName(command), optionStr);
                            }
                            // This synthetic SE line is why TELCMD_SE is skipped when it arrives
                            // as its own command.
                            DebugIac(prefix, GetCommandName(TelnetCommand.TELCMD_SE), String.Empty);
                            break;
                        case TelnetCommand.TELCMD_SE:
                            // Already Logged
                            break;
                        default:
                            DebugIac(prefix, GetCommandName(command), String.Empty);
                            break;
                    }
                }),
                new ProcessData((buffer, isComplete) =>
                {
                    // Runs once per data block handed over by the Telnet builder; isComplete is
                    // only reported, not acted on.
                    Logger.Debug($"Processing S5250 Message (Complete: {isComplete})");
                    
                    // The callback always returns SenseErrorCode.Proper. Any nonzero result of
                    // ProcessMessage, cast to uint, therefore comes from the builder itself and
                    // produces the error line.
                    if ((uint)S5250MessageBuilder.ProcessMessage(buffer, (S5250DataStreamHeader header, byte[] body) =>
                        {
                            // Parse out the Header Info
                            Logger.Debug($"\t==> S5250 Message");
                            Logger.Debug($"\t==> S5250 TotalLength: {header.TotalLength}");
                            Logger.Debug($"\t==> S5250 SNAGDSType: {header.SNAGDSType}");
                            Logger.Debug($"\t==> S5250 MiscFlags: {header.MiscFlags}");
                            Logger.Debug($"\t==> S5250 Flags: {header.Flags}");
                            Logger.Debug($"\t==> S5250 OpCode: {(OpCodesFor5250)(header.Opcode)}");
                            
                            // The body is walked with start moving forward and end fixed at
                            // body.Length; an empty body logs only the header.
                            if (body.Length > 0)
                            {
                                var start = new BufferIterator<byte>(body);
                                var end = new BufferIterator<byte>(body, body.Length);

                                while (start < end)
                                {
                                    // A fresh reader over the bytes from start onward is made on
                                    // every pass, so the header is deserialized at the current
                                    // position rather than at the beginning of the body.
                                    using (var ms = new System.IO.MemoryStream(start.RemainingBuffer()))
                                    using (var br = new System.IO.BinaryReader(ms))
                                    {
                                        var command = MarshalHelper.RawDeserialize<DataStreamFor5250Header>(br);

                                        // A wrong escape value means the position no longer lines
                                        // up with a command, so the rest of the body is dropped
                                        // rather than misread.
                                        if (command.EscCode != Esc)
                                        {
                                            Logger.Warn($"Invalid 'EscCode' Value = {command.EscCode}");
                                            break;
                                        }

                                        // LogCommand always returns a position past the current
                                        // header, which is what ensures the loop advances.
                                        start = LogCommand(command, start, end);
                                    }
                                }
                            }

                            return SenseErrorCode.Proper;
                        }) != 0)
                    {
                        Logger.Debug($"\t==> S5250 Message: Error");
                    }
                }));
        }
        /// <summary>
        /// Logs the command name and returns start moved past this command. For commands it cannot
        /// decode, only the header is skipped, so the next pass reads whatever byte follows as a
        /// new header.
        /// </summary>
        private BufferIterator<byte> LogCommand(DataStreamFor5250Header commandHeader, BufferIterator<byte> start, BufferIterator<byte> end)
        {
            Logger.Debug($"\t\t==> S5250 Command({(WTDCommandsFor5250)commandHeader.Value})");

            switch ((WTDCommandsFor5250)commandHeader.Value)
            {
                case WTDCommandsFor5250.ReadInputFields:
                case WTDCommandsFor5250.ReadMDTFields:
                case WTDCommandsFor5250.ReadMDTAlternate:
                    // These read commands are skipped as the header plus two fixed bytes.
                    start += Marshal.SizeOf<DataStreamFor5250Header>() + 2;
                    break;
                case WTDCommandsFor5250.ClearUnitAlternate:
                    start += Marshal.SizeOf<DataStreamFor5250Header>() + Marshal.SizeOf<ClearUnitAltParm>();
                    break;
                case WTDCommandsFor5250.Roll:
                    start += Marshal.SizeOf<DataStreamFor5250Header>() + Marshal.SizeOf<RollBytesParm>();
                    break;

                case WTDCommandsFor5250.WriteErrorCode:
                    // Unlike the two cases below, no extra two bytes are skipped before the orders
                    // begin.
                    start = LogWriteToDisplay(start + Marshal.SizeOf<DataStreamFor5250Header>(), end);
                    break;
                case WTDCommandsFor5250.WriteErrorCodeToWindow:
                    start = LogWriteToDisplay(start + Marshal.SizeOf<DataStreamFor5250Header>() + 2, end);
                    break;
                case WTDCommandsFor5250.WriteToDisplay:
                    start = LogWriteToDisplay(start + Marshal.SizeOf<DataStreamFor5250Header>() + 2, end);
                    break;

                case WTDCommandsFor5250.WriteStructuredField:
                    // The reader starts at the command's own escape byte, so the six single bytes
                    // read here are escape, command, length high, length low, class and type.
                    using (var ms = new System.IO.MemoryStream(start.RemainingBuffer()))
                    using (var br = new System.IO.BinaryReader(ms))
                    {
                        wsfMessage_t wsfMsg = new wsfMessage_t();
                        wsfMsg.dataStreamEsc = br.ReadByte();
                        wsfMsg.wsfCommand = br.ReadByte();
                        wsfMsg.wsfLengthHigh = br.ReadByte();
                        wsfMsg.wsfLengthLow = br.ReadByte();
                        wsfMsg.wsfCmdClass = br.ReadByte();
                        wsfMsg.wsfCmdType = br.ReadByte();

                        // One flags byte is read, or two when the type byte is 0x72; neither the
                        // flags nor the class affect how far start moves.
                        wsfMsg.wsfFlags = br.ReadBytes(
                            wsfMsg.wsfCmdType == 0x72
                            ? 2
                            : 1);

                        // Increment the start pointer by 2 bytes
                        // and the length
                        start += (2 + (wsfMsg.wsfLengthHigh<<8) + wsfMsg.wsfLengthLow);
                    }
                    break;

                case WTDCommandsFor5250.ReadImmediate:
                case WTDCommandsFor5250.ReadScreen:
                case WTDCommandsFor5250.ReadScreenToPrint:
                case WTDCommandsFor5250.ReadScreenWithExtendedAttrs:
                case WTDCommandsFor5250.ReadScreenToPrintWithExtendedAttrs:
                case WTDCommandsFor5250.CopyToPrinter:
                case WTDCommandsFor5250.RestorePartialScreen:
                case WTDCommandsFor5250.Restore:
                case WTDCommandsFor5250.ReadMDTImmediateAlternate:
                case WTDCommandsFor5250.ClearUnit:
                case WTDCommandsFor5250.ClearFormatTable:
                case WTDCommandsFor5250.WriteSingleStructuredField:
                default:
                    start += Marshal.SizeOf<DataStreamFor5250Header>();
                    // We don't yet know how to decode these commands...
                    break;

            }
            return start;
        }
        /// <summary>
        /// Walks the write-to-display orders from start and returns the position where it stopped:
        /// either end, or a 0x04 byte left in place for the caller.
        /// </summary>
        BufferIterator<byte> LogWriteToDisplay(BufferIterator<byte> start, BufferIterator<byte> end)
        {
            while (start < end)
            {
                using (var ms = new System.IO.MemoryStream(start.RemainingBuffer()))
                using (var br = new System.IO.BinaryReader(ms))
                {
                    // Each pass re-reads the order header at the current position through a new
                    // reader over the remaining bytes.
                    var orderHeader = MarshalHelper.RawDeserialize<OrderHeader>(br);
                    // Local helper so that only the recognised orders below write a line;
                    // unrecognised orders are skipped without logging.
                    void LogWriteToDisplayOrder(OrderHeader orderHeader1)
                    {
                        Logger.Debug($"\t\t\t==> WTD({(WtdOrders)orderHeader1.Order})");
                    }
                    // wtd is built at the order header position, before start moves. Its
                    // VariableArea fields supply the lengths used below.
                    var wtd = new WTDCommand(start);
                    // A 0x04 byte matches the Esc value the caller expects. Stopping without
                    // advancing lets the command loop in Log read it as the next command header.
                    if (orderHeader.Order == 0x04)
                    {
                        break;
                    }
                    // Every order, including unrecognised ones, consumes at least its header. For
                    // default orders that is all that is skipped, and the next byte is read as a
                    // new order.
                    start += Marshal.SizeOf<OrderHeader>();
                    switch ((WtdOrders)orderHeader.Order)
                    {
                        case WtdOrders.StartOfHeader:
                            LogWriteToDisplayOrder(orderHeader);
                            // The length byte counts the bytes after itself, hence the extra 1. A
                            // length of 3 moves start 4 bytes past the order header.
                            start += wtd.VariableArea.SOHParm.SOHLen + 1;
                            break;
                        case WtdOrders.RepeatToAddress:
                            LogWriteToDisplayOrder(orderHeader);
                            start += Marshal.SizeOf<RAParmStruct>();
                            break;
                        case WtdOrders.EraseToAddress:
                            LogWriteToDisplayOrder(orderHeader);
                            // The 3 covers the fixed bytes in front of the counted attribute list,
                            // so Length 2 skips 5 bytes.
                            start += (wtd.VariableArea.EAParm.Length + 3);
                            break;
                        case WtdOrders.TransparentData:
                            LogWriteToDisplayOrder(orderHeader);
                            var tData = wtd.VariableArea.TData;
                            // The total length comes from the transparent-data head and is added
                            // on top of the head's own size.
                            start += Marshal.SizeOf<TDataStructHead>() + tData.Header.TotalLength;
                            
                            break;
                        case WtdOrders.WriteExtendedAttribute:
                            LogWriteToDisplayOrder(orderHeader);
                            start += Marshal.SizeOf<WEAParmStruct>();
                            break;
                        case WtdOrders.SetBufferAddress:
                        case WtdOrders.InsertCursor:
                        case WtdOrders.MoveCursor:
                            LogWriteToDisplayOrder(orderHeader);
                            start += Marshal.SizeOf<RowAndColumn>();
                            break;
                        case WtdOrders.WriteToDisplayStructuredField:
                            LogWriteToDisplayOrder(orderHeader);
                            // The big-endian length is added to a start that has already passed
                            // the order header. High 0x00 and low 0x0A skip 10 more bytes.
                            var wsfLengthAfterDataStreamEscCmdClass =
                                wtd.VariableArea.WSFOrderHeader.WSFOrderMajHigh << 8 | wtd.VariableArea.WSFOrderHeader.WSFOrderMajLow;
                            start += wsfLengthAfterDataStreamEscCmdClass;
                            break;
                        case WtdOrders.StartOfField:
                            LogWriteToDisplayOrder(orderHeader);
                            var workFFW = wtd.VariableArea.WorkFFW;
                            // A codeid of 0x01 marks a field format word. Only when it is present
                            // are following control words, each with codeid 0x02, skipped one by
                            // one.
                            if (workFFW.codeid == 0x01)
                            {
                                start += Marshal.SizeOf<FieldFormatWordStruct>();
                                // wtd's iterator is moved in step with start so that WorkFCW is
                                // read from the word that follows, not from the same bytes again.
                                wtd.BufferIterator += Marshal.SizeOf<FieldFormatWordStruct>();
                                var workFCW = wtd.VariableArea.WorkFCW;
                                while (workFCW.codeid == 0x02)
                                {
                                    start += Marshal.SizeOf<FieldControlWordStruct>();
                                    wtd.BufferIterator += Marshal.SizeOf<FieldControlWordStruct>();
                                    workFCW = wtd.VariableArea.WorkFCW;
                                }
                            }
                            var sffw = wtd.SFFixedParms;
                            // The fixed start-of-field parameters are skipped whether or not any
                            // format or control words came before them.
                            start += Marshal.SizeOf<_SFFixedParms>();
                            break;
                        default:
                            // Uninteresting Commands...
                            break;
                    }
                }
            }


            return start;
        }
        
        /// <summary>
        /// Parses NEW-ENVIRON subnegotiation data as repeated pairs of a type byte and a name,
        /// followed by a value, and logs one line per pair. Parsing stops at IAC, at dataLength, or
        /// at the first empty name.
        /// </summary>
        void DebugNewEnv(string prefix, byte[] data, int dataLength, byte subOption)
        {
            var i = 0;
            while (i < dataLength && data[i] != TelnetCommand.TELCMD_IAC)
            {
                // The type byte is consumed before the name is read and is labelled through
                // GetNewEnvironmentType.
                var variableType = data[i++];
                var variableName = GetVariableName(data, dataLength, ref i);
                if (String.IsNullOrEmpty(variableName))
                {
                    // An empty name means the next byte is neither a name character nor a data
                    // byte, so everything after it is left unparsed.
                    return;
                }

                var msg = GetNewEnvironmentType(variableType);
                
                if (!String.IsNullOrEmpty(variableName))
                {
                    msg += $" '{variableName}'";
                }

                switch (variableName)
                {
                    case "IBMRSEED":
                        // The seed is shown as up to 8 hex bytes and is never truncated with
                        // "...", because both limits are 8.
                        msg += $" {GetBinaryValue(data, dataLength, 8, 8, ref i)}";
                        break;
                    case "IBMTICKET":
                        // An optional type byte sits between the name and the ticket bytes. Up to
                        // 0x4000 ticket bytes are consumed, but only the first 10 are printed.
                        if (i < dataLength)
                        {
                            msg += $" {GetNewEnvironmentType(data[i++])}";
                        }
                        msg += $" {GetBinaryValue(data, dataLength, 0x4000, 10, ref i)}";
                        break;
                    default:
                        // Values are decoded only when subOption is the IS or INFO qualifier, and
                        // only when a 0x01 byte comes next. The text is then capped at the length
                        // GetMaxLength gives for the name.
                        if (subOption == (int)TelnetOption.TELOPT_BINARY || subOption == (int)TelnetOption.TELQUAL_INFO)
                        {
                            if (i < dataLength && data[i] == 0x01)
                            {
                                msg += $" {GetNewEnvironmentType(data[i++])}";
                                msg += $" {GetAsciiString(data, dataLength, GetMaxLength(variableName), ref i)}";
                            }
                            else
                            {
                                Logger.Debug($"{prefix} {msg}");
                            }
                        }
                        break;
                }
                Logger.Debug($"{prefix} {msg}");
            }
        }

        /// <summary>
        /// Leaves out the trailing space when option is null or empty, which is the case for
        /// commands that take no option.
        /// </summary>
        void DebugIac(string prefix, string command, string option)
        {
            var message = $"{prefix} IAC {command}";
            if (!String.IsNullOrEmpty(option))
            {
                message += $" {option}";
            }
            Logger.Debug(message);
        }
        /// <summary>
        /// A byte with no matching case falls to default and is shown as its number, for example
        /// "COMMAND?(200)".
        /// </summary>
        static string GetCommandName(byte command)
        {
            switch (command)
            {
                default: return $"COMMAND?({(int)command})";
                case TelnetCommand.TELCMD_IAC: return "IAC";
                case TelnetCommand.TELCMD_DONT: return "DONT";
                case TelnetCommand.TELCMD_DO: return "DO";
                case TelnetCommand.TELCMD_WONT: return "WONT";
                case TelnetCommand.TELCMD_WILL: return "WILL";
                case TelnetCommand.TELCMD_SB: return "SB";
                case TelnetCommand.TELCMD_GA: return "GO-AHEAD";
                case TelnetCommand.TELCMD_EL: return "ERASE-LINE";
                case TelnetCommand.TELCMD_EC: return "ERASE-CHARACTER";
                case TelnetCommand.TELCMD_AYT: return "ARE-YOU-THERE";
                case TelnetCommand.TELCMD_AO: return "ABORT-OUTPUT";
                case TelnetCommand.TELCMD_IP: return "INTERRUPT-PROCESS";
                case TelnetCommand.TELCMD_BREAK: return "BREAK";
                case TelnetCommand.TELCMD_DATAMARK: return "DATA-MARK";
                case TelnetCommand.TELCMD_NOP: return "NOP";
                case TelnetCommand.TELCMD_SE: return "SE";
                case TelnetCommand.TELCMD_EOR: return "EOR";
            }
        }
        /// <summary>
        /// Names option bytes for WILL, WONT, DO and SB; unknown values are shown as "OPTION?(n)".
        /// </summary>
        static string GetOptionName(byte option)
        {
            switch ((TelnetOption)option)
            {
                default: return $"OPTION?({(int)option})";
                case TelnetOption.TELOPT_BINARY: return "BINARY";
                case TelnetOption.TELOPT_SGA: return "SUPPRESS-GO-AHEAD";
                case TelnetOption.TELOPT_TTYPE: return "TERMINAL-TYPE";
                case TelnetOption.TELOPT_EOR: return "EOR";
                case TelnetOption.TELOPT_NEWENV: return "NEW-ENVIRON";
                case TelnetOption.TELQUAL_SEND: return "ECHO";
                case TelnetOption.TELQUAL_INFO: return "RECONNECTION";
                case TelnetOption.TELOPT_SUPOPTLIST: return "APPROX-MSG-SIZE";
                case TelnetOption.TELOPT_STATUS: return "STATUS";
                case TelnetOption.TELOPT_TM: return "TIMING-MARK";
                case TelnetOption.TELOPT_RC_ECHO: return "RC-ECHO";
                case TelnetOption.TELOPT_IO_POSITION: return "LINE-WIDTH";
                case TelnetOption.TELOPT_IO_PAGESIZE: return "PAGE-SIZE";
                case TelnetOption.TELOPT_CR_CASE: return "CR-DISP";
                case TelnetOption.TELOPT_HORIZ_STOP: return "HORZ-TABS";
                case TelnetOption.TELOPT_HORIZ_CASE: return "HORZ-TAB-DISP";
                case TelnetOption.TELOPT_FORMFEED: return "FF-DISP";
                case TelnetOption.TELOPT_VERT_STOPS: return "VERT-TABS";
                case TelnetOption.TELOPT_VERT_CASE: return "VERT-TAB-DISP";
                case TelnetOption.TELOPT_LF_CASE: return "LF-DISP";
                case TelnetOption.TELOPT_ASCII: return "EXT-ASCII";
                case TelnetOption.TELOPT_LOGOUT: return "LOGOUT";
                case TelnetOption.TELOPT_BYTE_MACRO: return "BYTE-MACRO";
                case TelnetOption.TELOPT_DATA_ENTRY: return "DET";
                case TelnetOption.TELOPT_SUPDUP: return "SUPDUP";
                case TelnetOption.TELOPT_SUPDUP_OUTPUT: return "SUPDUP-OUTPUT";
                case TelnetOption.TELOPT_SEND_LOCATION: return "SEND-LOC";
                case TelnetOption.TELOPT_TACACS_UID: return "TACACS";
                case TelnetOption.TELOPT_OUTMARK: return "MARKING";
                case TelnetOption.TELOPT_TTYLOC: return "TERM-LOC";
                case TelnetOption.TELOPT_3270_REGIME: return "TN3270-REGIME";
                case TelnetOption.TELOPT_X3_PAD: return "X3-PAD";
                case TelnetOption.TELOPT_NAWS: return "WINDOW-SIZE";
                case TelnetOption.TELOPT_TSPEED: return "TERMINAL-SPEED";
                case TelnetOption.TELOPT_LFLOW: return "REMOTE-FLOW-CONTROL";
                case TelnetOption.TELOPT_LINEMODE: return "LINE-MODE";
                case TelnetOption.TELOPT_ENVIRON: return "ENV-VARS";
                case TelnetOption.TELOPT_TN3270E: return "TN3270E";
                case TelnetOption.TELOPT_XAUTH: return "XAUTH";
                case TelnetOption.TELOPT_TELNET_CHARSET: return "CHARSET";
                case TelnetOption.TELOPT_RSP: return "RSP";
                case TelnetOption.TELOPT_COM_PORT_OPTION: return "COM-PORT-CONTROL";
                case TelnetOption.TELOPT_SUPPRESS_LOCAL_ECHO: return "SUPPRESS-LOCAL-ECHO";
                case TelnetOption.TELOPT_START_TLS: return "START-TLS";
                case TelnetOption.TELOPT_KERMIT: return "KERMIT";
                case TelnetOption.TELOPT_SEND_URL: return "SEND-URL";
                case TelnetOption.TELOPT_FORWARD_X: return "FORWARD-X";
                case TelnetOption.TELOPT_PRAGMA_LOGON: return "PRAGMA-LOGON";
                case TelnetOption.TELOPT_SSPI_LOGON: return "SSPI-LOGON";
                case TelnetOption.TELOPT_PRAGMA_HEARTBEAT: return "PRAGMA-HEARTBEAT";
            }
        }
        /// <summary>
        /// Shares the TelnetOption values with the option table, but gives them qualifier meanings,
        /// so the BINARY value reads "IS" here.
        /// </summary>
        static string GetQualifierName(byte option)
        {
            switch ((TelnetOption)option)
            {
                default: return $"QUALIFIER?({(int)option})";
                case TelnetOption.TELOPT_BINARY: return "IS";
                case TelnetOption.TELQUAL_SEND: return "SEND";
                case TelnetOption.TELQUAL_INFO: return "INFO";
            }
        }
        /// <summary>
        /// The same byte values are labelled a third way here: the BINARY value reads "VAR" and the
        /// SGA value reads "USERVAR".
        /// </summary>
        static string GetNewEnvironmentType(byte option)
        {
            switch ((TelnetOption)option)
            {
                default: return $"NEWENV?({(int)option})";
                case TelnetOption.TELOPT_BINARY: return "VAR";
                case TelnetOption.TELQUAL_SEND: return "VALUE";
                case TelnetOption.TELQUAL_INFO: return "ESC";
                case TelnetOption.TELOPT_SGA: return "USERVAR";
            }
        }
        /// <summary>
        /// Reads name characters (letters, digits, #, $, _, @) from index and leaves index at the
        /// first byte it did not use. It stops early once the text read so far is a name
        /// GetMaxLength knows. For example, the bytes "USERJOE" yield "USER", with index left on
        /// 'J'.
        /// </summary>
        static string GetVariableName(byte[] data, int dataLength, ref int index)
        {
            var sb = new StringBuilder();
            while (index < dataLength && data[index] != TelnetCommand.TELCMD_IAC)
            {
                var ch = (char)data[index++];
                if (!Char.IsLetterOrDigit(ch) && ("#$_@".IndexOf(ch) < 0))
                {
                    // The rejected byte is put back, so the caller reads it as the next type or
                    // value byte.
                    index--;
                    break;
                }
                sb.Append(ch);
                if (GetMaxLength(sb.ToString()) > 0)
                {
                    break;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the bytes as quoted text, casting each byte directly to char. It stops at IAC,
        /// 0x00, 0x03, dataLength or after maxLength bytes, and index is left on the first byte not
        /// taken.
        /// </summary>
        static string GetAsciiString(byte[] data, int dataLength, int maxLength, ref int index)
        {
            var sb = new StringBuilder("\"");
            var startIndex = index;
            while (index < dataLength && data[index] != TelnetCommand.TELCMD_IAC)
            {
                if (data[index] == 0x00 || data[index] == 0x03)
                {
                    break;
                }
                sb.Append((char)data[index++]);
                if (index - startIndex >= maxLength)
                {
                    break;
                }
            }
            sb.Append("\"");
            return sb.ToString();
        }
        /// <summary>
        /// Formats bytes as hex inside brackets. A doubled IAC is shown once, a single IAC ends the
        /// value, and a 0x02 byte is dropped so that the byte after it is shown instead.
        /// </summary>
        static string GetBinaryValue(byte[] data, int dataLength, int maxDataLength, int maxDisplayLength, ref int index)
        {
            var sb = new StringBuilder("[");
            var startIndex = index;
            while (index < dataLength)
            {
                if (data[index] == TelnetCommand.TELCMD_IAC)
                {
                    // An IAC that is not followed by a second IAC ends the value and is left at
                    // index for the caller; for a pair, the first IAC is skipped.
                    if (index + 1 < dataLength && data[index + 1] != TelnetCommand.TELCMD_IAC)
                    {
                        break;
                    }
                    index++;
                }
                else if (data[index] == 0x02)
                {
                    index++;
                }
                if (index >= dataLength)
                {
                    break;
                }
                // Both limits count raw bytes from startIndex, including any skipped IAC or 0x02
                // bytes. Starting at 0 with data 41 02 03, "41" and "03" are printed and index
                // ends at 3.
                if (index - startIndex < maxDisplayLength)
                {
                    sb.Append($"{data[index]:X2}");
                    // "..." is added after the last shown byte only when more bytes may follow.
                    // With limits of 10 shown and 0x4000 read, it appears after the tenth byte.
                    if (index - startIndex == maxDisplayLength - 1 && maxDisplayLength < maxDataLength)
                    {
                        sb.Append("...");
                    }
                }
                index++;
                if (index - startIndex >= maxDataLength)
                {
                    break;
                }
            }
            sb.Append("]");
            return sb.ToString();
        }
        /// <summary>
        /// Known variable names, compared without regard to case, with a value length cap; 0 means
        /// the name is not in the list. GetVariableName also uses a nonzero result to decide where
        /// a name ends.
        /// </summary>
        static int GetMaxLength(string varName)
        {
            switch (varName.ToUpper())
            {
                case "KBDTYPE":
                case "IBMSENDCONFREC":
                    return 3;
                case "CHARSET":
                case "CODEPAGE":
                    return 5;
                case "IBMRSEED":
                    return 8;
                case "DEVNAME":
                case "IBMIMENU":
                case "IBMASSOCPRT":
                case "IBMCURLIB":
                case "IBMPROGRAM":
                case "USER":
                    return 10;
                case "IBMSUBSPW":
                    return 128;
                case "IBMTICKET":
                    return 16384;
                default:
                    return 0;
            }
        }
    }

    public static class SocketExtensions
    {
        /// <summary>
        /// Three unsigned fields laid out in order for the keep-alive IOControl buffer.
        /// </summary>
        public struct SIO_KEEPALIVE_VALS
        {
            public uint OnOff;
            public uint KeepAliveTime;
            public uint KeepAliveInterval;
        };

        /// <summary>
        /// Turns TCP keep-alive on with the given idle time. Both times are converted to whole
        /// milliseconds, so 30 seconds becomes 30000. The probe interval defaults to one second.
        /// </summary>
        public static void SetKeepAlive(this Socket socket, TimeSpan time, TimeSpan? interval = null)
        {
            
            TimeSpan intervalValue = interval ?? TimeSpan.FromSeconds(1);
            var buffer = MarshalHelper.RawSerialize<SIO_KEEPALIVE_VALS>(new SIO_KEEPALIVE_VALS()
            {
                OnOff = 1,
                KeepAliveTime = (uint)time.TotalMilliseconds,
                KeepAliveInterval = (uint)intervalValue.TotalMilliseconds
            });
            
            // The serialized struct is passed as the input buffer; no output buffer is requested.
            socket.IOControl(IOControlCode.KeepAliveValues, buffer, null);
        }
    }

    public static class WaitHandleExtensions
    {
        /// <summary>
        /// Awaits the handle without blocking a thread. The task yields true when the handle is
        /// signaled and false when the timeout elapses first; the timeout is passed in whole
        /// milliseconds.
        /// </summary>
        public static Task<bool> WaitOneAsync(this WaitHandle waitHandle, TimeSpan timeout)
        {
            if (waitHandle == null)
                throw new ArgumentNullException("waitHandle");

            var tcs = new TaskCompletionSource<bool>();
            // The wait is registered to run once, so the callback sets the result only once;
            // TrySetResult keeps any later call from throwing.
            var rwh = ThreadPool.RegisterWaitForSingleObject(waitHandle,
                (state, timedOut) => tcs.TrySetResult(!timedOut), null,
                (int)timeout.TotalMilliseconds, true);
            var t = tcs.Task;
            // The registration is removed once the task completes, whatever the outcome, so the
            // thread pool does not keep a reference to the handle.
            t.ContinueWith(antecedent => rwh.Unregister(null));
            return t;
        }

        /// <summary>
        /// Same as the overload above but with -1, the infinite timeout, so the task yields true
        /// only when the handle is signaled.
        /// </summary>
        public static Task<bool> WaitOneAsync(this WaitHandle waitHandle)
        {
            if (waitHandle == null)
                throw new ArgumentNullException("waitHandle");

            var tcs = new TaskCompletionSource<bool>();
            var rwh = ThreadPool.RegisterWaitForSingleObject(waitHandle,
                (state, timedOut) => tcs.TrySetResult(!timedOut), null,
                -1, true);
            var t = tcs.Task;
            t.ContinueWith(antecedent => rwh.Unregister(null));
            return t;
        }
    }
}
