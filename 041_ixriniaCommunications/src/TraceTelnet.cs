/*
 * Writes telnet command sequences to the trace log as readable lines: IAC commands, option
 * negotiation and subnegotiations, with NEW-ENVIRON variables shown one per line. WriteSend and
 * WriteReceive add a direction arrow and pass the buffer to WriteCommands. WriteCommands walks the
 * buffer only while each step starts with IAC. The name helpers turn bytes into text. The readers
 * for variable names, quoted ASCII and hex values share one index passed by ref, so each one
 * continues where the last stopped.
 */
using System;
using System.Text;

using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
	#region TraceTelnet
	public static class TraceTelnet
	{
		#region private Const
		private const string ReceivePrefix = "            <==";
		private const string SendPrefix = "            ==>";
		#endregion
		#region public extension methods
		public static void WriteSend(this ILogger logger, byte[] data)
		{
			// A send logs the whole array; a receive logs only the first length bytes, because its
			// buffer can be larger than what was read.
			logger.WriteCommands(SendPrefix, data, data.Length);
		}
		public static void WriteReceive(this ILogger logger, byte[] data, int length)
		{
			logger.WriteCommands(ReceivePrefix, data, length);
		}
		#endregion
		#region private helper methods
		private static void WriteCommands (this ILogger logger, string prefix, byte[] data, int dataLength)
		{
			// Returning early skips all the string building when trace logging is off.
			if (!logger.IsEnabled(LogLevel.Trace))
				return;

			int index = 0;
			// The loop needs at least two bytes left, an IAC and a command, so a lone IAC in the
			// last byte is never read. For example, with IAC DO x and length 3, the command is
			// read at 1, the option at 2, index becomes 3 and the loop ends.
			while (index < (dataLength - 1))
			{
				// Decoding stops at the first byte that isn't IAC, so any data after the command
				// sequences is not logged.
				if (data[index++] != (byte)TelnetOption.TELNET_IAC)
					break;

				byte command = data[index++];
				switch ((TelnetOption)command)
				{
					// These commands carry no option byte.
					case TelnetOption.TELNET_EOR:
					case TelnetOption.TELNET_GA:
						logger.Write(prefix, GetCommandName(command), string.Empty);
						break;

					case TelnetOption.TELNET_WILL:
					case TelnetOption.TELNET_WONT:
					case TelnetOption.TELNET_DO:
					case TelnetOption.TELNET_DONT:
						// If the buffer ends right after the command, nothing is logged for that
						// command.
						if (index < dataLength)
						{
							byte option = data[index++];
							logger.Write(prefix, GetCommandName(command), GetOptionName (option));
						}
						break;

					case TelnetOption.TELNET_SB:
						if (index < dataLength)
						{
							byte option = data[index++];
							string value = GetOptionName (option);
							if (index < dataLength)
							{
								byte qualifier = data[index++];
								value += " " + GetQualifierName(qualifier);
								// For NEW-ENVIRON the header line is written first. Each variable
								// then gets its own line until an IAC, normally the start of IAC
								// SE, or the end of the buffer.
								if (option == (byte)TelnetOption.TELOPT_NEWENV)
								{
									logger.Write(prefix, GetCommandName(command), value);
									while (index < dataLength && data[index] != (byte)TelnetOption.TELNET_IAC)
									{
										byte type = data[index++];
										// The name reader stops at a non-name character or as soon
										// as the text matches a name in GetMaxLength's table. For
										// example, "USERX" stops at "USER" and leaves X for the
										// next reader.
										string varName = GetVariableName (data, dataLength, ref index);
										value = GetNewEnvironmentType(type);
										if (string.IsNullOrEmpty (varName) == false)
											value += " '" + varName + "'";

										// The IBMRSEED value is shown as up to 8 bytes in hex.
										if (varName == "IBMRSEED")
											value += " " + GetBinaryValue (data, dataLength, 8, ref index);
										else if ((qualifier == 0) || (qualifier == 2))
										{
											// If the next byte is not 1, or the buffer has ended,
											// the line is logged without a value and the break
											// leaves the variable loop, so any variables after it
											// are not logged.
											if ((index >= dataLength) || (data[index] != 1))
											{
												logger.Trace(prefix + " " + value);
												break;
											}
											value += " " + GetNewEnvironmentType(data[index++]);
											// The value length is capped by the variable's table
											// entry. An unknown name gives 0, and GetAsciiString
											// still takes one character before its length check
											// stops it.
											value += " " + GetAsciiString (data, dataLength, GetMaxLength (varName), ref index);
										}
										logger.Trace(prefix + " " + value);
									}
								}
								else
								{
									// For the other options the rest of the subnegotiation up to
									// the next IAC is shown as one quoted string with no length
									// limit.
									if ((index < dataLength) && (data[index] != (byte)TelnetOption.TELNET_IAC))
										value += " " + GetAsciiString(data, dataLength, int.MaxValue, ref index);

									logger.Write(prefix, GetCommandName(command), value);
								}
							}
						}
						break;

					case TelnetOption.TELNET_SE:
						logger.Write(prefix, GetCommandName(command), string.Empty);
						break;
					default:
						logger.Write(prefix, GetCommandName(command), string.Empty);
						// The length of an unknown command is not known, so moving index to the
						// end stops the walk.
						index = dataLength;
						break;
				}
			}
		}
		private static void Write(this ILogger logger, string prefix, string command, string option)
		{
			// A line reads prefix, "IAC", the command and then the option, and the option is left
			// out when empty. For example: ==> IAC DO EOR.
			string entry = prefix + " IAC " + command;
			if (string.IsNullOrEmpty (option) == false)
				entry += " " + option;

			logger.Trace(entry);
		}
		#endregion
		#region private helper functions
		private static string GetCommandName (byte command)
		{
			switch (command)
			{
				case (byte)TelnetOption.TELNET_IAC:    return "IAC";
				case (byte)TelnetOption.TELNET_DONT:   return "DONT";
				case (byte)TelnetOption.TELNET_DO:     return "DO";
				case (byte)TelnetOption.TELNET_WONT:   return "WONT";
				case (byte)TelnetOption.TELNET_WILL:   return "WILL";
				case (byte)TelnetOption.TELNET_SB:     return "SB";
				case (byte)TelnetOption.TELNET_GA:     return "GO-AHEAD";
				case (byte)TelnetOption.TELNET_EL:     return "ERASE-LINE";
				case (byte)TelnetOption.TELNET_EC:     return "ERASE-CHARACTER";
				case (byte)TelnetOption.TELNET_AYT:    return "ARE-YOU-THERE";
				case (byte)TelnetOption.TELNET_AO:     return "ABORT-OUTPUT";
				case (byte)TelnetOption.TELNET_IP:     return "INTERRUPT-PROCESS";
				case (byte)TelnetOption.TELNET_BRK:    return "BREAK";
				case (byte)TelnetOption.TELNET_DM:     return "DATA-MARK";
				case (byte)TelnetOption.TELNET_NOP:    return "NOP";
				case (byte)TelnetOption.TELNET_SE:     return "SE";
				case (byte)TelnetOption.TELNET_EOR:    return "EOR";
				// Unlisted bytes are shown by their decimal value, such as COMMAND?(200).
				default:                               return string.Format("COMMAND?({0})", (int)command);
			}
		}
		private static string GetOptionName (byte option)
		{
			switch ((TelnetOption)option)
			{
				case TelnetOption.TELOPT_BINARY:      return "BINARY";
				case TelnetOption.TELOPT_SGA:         return "SUPPRESS-GO-AHEAD";
				case TelnetOption.TELOPT_TTYPE:       return "TERMINAL-TYPE";
				case TelnetOption.TELOPT_EOR:         return "EOR";
				case TelnetOption.TELOPT_NEWENV:      return "NEW-ENVIRON";
				case TelnetOption.TELQUAL_SEND:       return "ECHO";
				case TelnetOption.TELQUAL_INFO:       return "RECONNECTION";
				case (TelnetOption)4:                 return "APPROX-MSG-SIZE";
				case (TelnetOption)5:                 return "STATUS";
				case (TelnetOption)6:                 return "TIMING-MARK";
				case (TelnetOption)7:                 return "RC-ECHO";
				case (TelnetOption)8:                 return "LINE-WIDTH";
				case (TelnetOption)9:                 return "PAGE-SIZE";
				case (TelnetOption)10:                return "CR-DISP";
				case (TelnetOption)11:                return "HORZ-TABS";
				case (TelnetOption)12:                return "HORZ-TAB-DISP";
				case (TelnetOption)13:                return "FF-DISP";
				case (TelnetOption)14:                return "VERT-TABS";
				case (TelnetOption)15:                return "VERT-TAB-DISP";
				case (TelnetOption)16:                return "LF-DISP";
				case (TelnetOption)17:                return "EXT-ASCII";
				case (TelnetOption)18:                return "LOGOUT";
				case (TelnetOption)19:                return "BYTE-MACRO";
				case (TelnetOption)20:                return "DET";
				case (TelnetOption)21:                return "SUPDUP";
				case (TelnetOption)22:                return "SUPDUP-OUTPUT";
				case (TelnetOption)23:                return "SEND-LOC";
				case (TelnetOption)26:                return "TACACS";
				case (TelnetOption)27:                return "MARKING";
				case (TelnetOption)28:                return "TERM-LOC";
				case (TelnetOption)29:                return "TN3270-REGIME";
				case (TelnetOption)30:                return "X3-PAD";
				case (TelnetOption)31:                return "WINDOW-SIZE";
				case (TelnetOption)32:                return "TERMINAL-SPEED";
				case (TelnetOption)33:                return "REMOTE-FLOW-CONTROL";
				case (TelnetOption)34:                return "LINE-MODE";
				case (TelnetOption)36:                return "ENV-VARS";
				case (TelnetOption)40:                return "TN3270E";
				case (TelnetOption)41:                return "XAUTH";
				case (TelnetOption)42:                return "CHARSET";
				case (TelnetOption)43:                return "RSP";
				case (TelnetOption)44:                return "COM-PORT-CONTROL";
				case (TelnetOption)45:                return "SUPPRESS-LOCAL-ECHO";
				case (TelnetOption)46:                return "START-TLS";
				case (TelnetOption)47:                return "KERMIT";
				case (TelnetOption)48:                return "SEND-URL";
				case (TelnetOption)49:                return "FORWARD-X";
				case (TelnetOption)138:               return "PRAGMA-LOGON";
				case (TelnetOption)139:               return "SSPI-LOGON";
				case (TelnetOption)140:               return "PRAGMA-HEARTBEAT";
				default:                              return string.Format("OPTION?({0})", (int)option);
			}
		}
		/// <summary>
		/// The qualifier and environment-type names below are chosen by comparing the byte to
		/// members of TelnetOption.
		/// </summary>
		private static string GetQualifierName (byte option)
		{
			switch ((TelnetOption)option)
			{
				case TelnetOption.TELOPT_BINARY:     return "IS";
				case TelnetOption.TELQUAL_SEND:      return "SEND";
				case TelnetOption.TELQUAL_INFO:      return "INFO";
				default:                return string.Format("QUALIFIER?({0})", (int)option);
			}
		}
		private static string GetNewEnvironmentType (byte option)
		{
			switch ((TelnetOption)option)
			{
				case TelnetOption.TELOPT_BINARY:     return "VAR";
				case TelnetOption.TELQUAL_SEND:      return "VALUE";
				case TelnetOption.TELQUAL_INFO:      return "ESC";
				case TelnetOption.TELOPT_SGA:        return "USERVAR";
				default:                return string.Format("NEWENV?({0})", (int)option);
			}
		}
		/// <summary>
		/// Name characters are letters, digits and #$_@. The index-- puts back the byte that ended
		/// the name, so the caller reads it next.
		/// </summary>
		private static string GetVariableName (byte[] data, int dataLength, ref int index)
		{
			var sb = new StringBuilder ();
			while ((index < dataLength) && (data[index] != (byte)TelnetOption.TELNET_IAC))
			{
				char c = (char)data[index++];

				if ((!char.IsLetterOrDigit(c)) && ("#$_@".IndexOf (c) < 0))
				{
					index--;
					break;
				}
				sb.Append(c);
				if (GetMaxLength (sb.ToString()) > 0)
					break;
			}
			return sb.ToString();
		}
		/// <summary>
		/// Bytes map one to one to chars. Reading stops at IAC, at a 0 or 3 byte (left unread), at
		/// the end of the buffer or after maxLength characters, and the result is wrapped in double
		/// quotes.
		/// </summary>
		private static string GetAsciiString (byte[] data, int dataLength, int maxLength, ref int index)
		{
			var sb = new StringBuilder ("\"");
			int idx = index;
			while ((index < dataLength) && (data[index] != (byte)TelnetOption.TELNET_IAC))
			{
				if (data[index] == 0 || data[index] == 3)
					break;
				sb.Append((char)data[index++]);
				if ((index - idx) >= maxLength)
					break;
			}
			sb.Append("\"");
			return sb.ToString();
		}
		/// <summary>
		/// Each byte becomes two uppercase hex digits inside brackets, for example [0A1B]. Reading
		/// also stops at an IAC byte.
		/// </summary>
		private static string GetBinaryValue(byte[] data, int dataLength, int maxLength, ref int index)
		{
			var sb = new StringBuilder ("[");
			int idx = index;
			while ((index < dataLength) && (data[index] != (byte)TelnetOption.TELNET_IAC))
			{
				sb.Append(string.Format ("{0:X2}", (byte)data[index++]));
				if ((index - idx) >= maxLength)
					break;
			}
			sb.Append("]");
			return sb.ToString();
		}
		/// <summary>
		/// The lookup is case-insensitive through ToUpper. A result of 0 means the name is unknown:
		/// GetVariableName uses this to tell when a name is complete, and the same value caps the
		/// length of the variable's value.
		/// </summary>
		private static int GetMaxLength (string varName)
		{
			switch (varName.ToUpper())
			{
				case "KBDTYPE":          return 3;
				case "IBMSENDCONFREC":   return 3;
				case "CODEPAGE":         return 5;
				case "CHARSET":          return 5;
				case "IBMRSEED":         return 8;
				case "DEVNAME":          return 10;
				case "IBMASSOCPRT":      return 10;
				case "IBMCURLIB":        return 10;
				case "IBMIMENU":         return 10;
				case "IBMPROGRAM":       return 10;
				case "USER":             return 10;
				case "IBMSUBSPW":        return 128;
				default:	  return 0;
			}
		}
		#endregion
	}
	#endregion
}
