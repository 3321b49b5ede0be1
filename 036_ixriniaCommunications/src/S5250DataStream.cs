/*
 * Implements the 5250 side of a host terminal data stream: it parses host records into commands
 * and write-to-display orders that update the screen buffer and field format table, and it turns
 * local key presses into AID replies for the host. Inbound data enters through processDataStream,
 * which screens startup status and the record opcode; cmd_proc then walks the escape-prefixed
 * commands and hands write orders to doWTD and structured fields to doWSF. Replies are queued
 * piecewise with putBuffer and closed by sendEndRecord, which picks batch or telnet framing and,
 * once it sends, resets the pending byte count. Error-line state (m_bSysErr, m_bPreHelpErrorState,
 * m_SystemErrorCode) is set by the error commands and by system request handling, and is later
 * read by KeyHelp, the write-to-display restore logic and save-screen. Every method takes the
 * shared HostDataStream lock, including when another locked method calls it.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
	/// <summary>
	/// 5250 specific data stream and DSSP command processing
	/// </summary>
	public class S5250DataStream : Host5250DataStreamBase
	{
		/// <summary>
		/// Terminal type.
		/// </summary>
		public const string TerminalType24x805250Name = "IBM-3179-2";

		/// <summary>
		/// Terminal type for 27x132 screens.
		/// </summary>
		public const string TerminalType27x1325250Name = "IBM-3477-FC";

		/// <summary>
		/// Terminal type for DBCS code pages.
		/// </summary>
		public const string TerminalTypeDbcs5250Name = "IBM-5555-C01";

		/// <summary>
		/// Communications-category logger, used here only for the startup response code; the
		/// parsing warnings in this class go through m_DatastreamLogger instead.
		/// </summary>
		private readonly ILogger m_CommsLogger;

		/// <summary>
		/// Four screen values taken from the error line, just after its first cell, when an error
		/// message is written or when system request shows its fixed code; KeyHelp packs their low
		/// nibbles into two bytes for the host.
		/// </summary>
		private ushort[] m_SystemErrorCode;

		/// <summary>
		/// Instantiates a new instance of the <see cref="S5250DataStream"/> class.
		/// </summary>
		/// <param name="client">The client interface.</param>
		/// <param name="loggerFactory">The logger factory.</param>
		private S5250DataStream(ITelnetClient client, ILoggerFactory loggerFactory) : base(client, loggerFactory)
		{
			// Exactly four entries: the copies into this array and the two-byte packing in KeyHelp
			// both depend on that length.
			m_SystemErrorCode = new ushort[4];
			m_CommsLogger = loggerFactory.CreateLogger(LogCategory.Communications);
		}

		/// <summary>
		/// Sends the proper command response to the host for given Attention Identification (AID) key.
		/// </summary>
		/// <param name="iIdx">The key index.</param>
		public override void ProcessKey(int iIdx)
		{
			// The helpers called below take this same lock again, so it is re-entered on every
			// nested call made while handling a key.
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// The base class handles the key first; the switch then adds the 5250 behaviour,
				// and a key not listed here gets only that base handling.
				base.ProcessKey(iIdx);
				switch (iIdx)
				{
					case (int)AIDs._DUP:
						KeyDup();
						break;

					case (int)AIDs._FIELD_MINUS:
						KeyFieldMinus();
						break;

					// Exit and Field Plus share the field-exit editing logic, while the Field Exit
					// AID further down only sends a code byte to the host and does not edit the
					// field.
					case (int)AIDs._EXIT:
					case (int)AIDs._FIELD_PLUS:
						KeyFieldExit();
						break;

					// Function keys, Clear Screen, the PA keys and the other plain AIDs below each
					// map to one fixed code byte passed to sendaid, which decides whether fields
					// are validated and sent.
					case (int)AIDs._F1:
						sendaid(0x31);
						break;

					case (int)AIDs._F2:
						sendaid(0x32);
						break;

					case (int)AIDs._F3:
						sendaid(0x33);
						break;

					case (int)AIDs._F4:
						sendaid(0x34);
						break;

					case (int)AIDs._F5:
						sendaid(0x35);
						break;

					case (int)AIDs._F6:
						sendaid(0x36);
						break;

					case (int)AIDs._F7:
						sendaid(0x37);
						break;

					case (int)AIDs._F8:
						sendaid(0x38);
						break;

					case (int)AIDs._F9:
						sendaid(0x39);
						break;

					case (int)AIDs._F10:
						sendaid(0x3a);
						break;

					case (int)AIDs._F11:
						sendaid(0x3b);
						break;

					case (int)AIDs._F12:
						sendaid(0x3c);
						break;

					case (int)AIDs._F13:
						sendaid(0xb1);
						break;

					case (int)AIDs._F14:
						sendaid(0xb2);
						break;

					case (int)AIDs._F15:
						sendaid(0xb3);
						break;

					case (int)AIDs._F16:
						sendaid(0xb4);
						break;

					case (int)AIDs._F17:
						sendaid(0xb5);
						break;

					case (int)AIDs._F18:
						sendaid(0xb6);
						break;

					case (int)AIDs._F19:
						sendaid(0xb7);
						break;

					case (int)AIDs._F20:
						sendaid(0xb8);
						break;

					case (int)AIDs._F21:
						sendaid(0xb9);
						break;

					case (int)AIDs._F22:
						sendaid(0xba);
						break;

					case (int)AIDs._F23:
						sendaid(0xbb);
						break;

					case (int)AIDs._F24:
						sendaid(0xbc);
						break;

					case (int)AIDs._CLEAR_SCREEN:
						sendaid(0xbd);
						break;

					case (int)AIDs._PA1:
						sendaid(0xf1);
						break;

					case (int)AIDs._PA2:
						sendaid(0xf4);
						break;

					case (int)AIDs._PA3:
						sendaid(0xf5);
						break;

					case (int)AIDs._CLEAR:
						sendaid(0x6c);
						break;

					case (int)AIDs._RECORD_BS:
						sendaid(0x6e);
						break;

					case (int)AIDs._FIELD_EXIT:
						sendaid(0x6b);
						break;

					case (int)AIDs._PA2_TEST_REQUEST:
						sendaid(0xf6);
						break;

					// Auto enter chooses its AID code from the control words of the cursor field
					// rather than using a fixed byte.
					case (int)AIDs._AUTO_ENTER:
						KeyAutoEnter();
						break;

					case (int)AIDs._TEST_INDICATOR:
						sendaid(0xf8);
						break;

					// System Request and Device Cancel go out as special records with type bytes 2
					// and 0x40 instead of as AIDs.
					case (int)AIDs._SYSREQ:
						sendSpecialRecord(2);
						break;

					case (int)AIDs._DEV_CANCEL:
						sendSpecialRecord(0x40);
						break;

					case (int)AIDs._HELP:
						KeyHelp();
						break;
				}
			}
		}

		/// <summary>
		/// Processes a Field Exit.
		/// </summary>
		private void KeyFieldExit()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				int i;

				// cursfield(-1) yields the index of the field under the cursor or -1; outside any
				// field the key is rejected with error 5 and nothing else changes.
				if ((i = cursfield(-1)) == -1)
				{
					// Not in an active FIELD, so read KBD and beep
					key_err(5);
					return;
				}
				FieldFormatWordStruct ffw = m_fft.FFW(i);
				if (ffw.Bypass != 0)
				{
					// in an bypass FIELD, so read KBD and beep
					key_err(5);
					return;
				}
				// Magnetic stripe fields get their sign cell reset to 0 before the exit is
				// processed; Field Minus writes 0x60 into that same cell instead.
				if (ffw.FieldShiftEdit == (uint)FieldShiftEditCodes.MagneticStripe)
					SetSign(i, 0);

				// Double Field Exit processing (G3170312)
				if (m_bAwaitingFieldExit)
				{
					// A second field exit in a row only moves on: the field is not refilled, a
					// non-auto-enter field tabs to the next one, and an auto-enter field does
					// nothing more here.
					m_bAwaitingFieldExit = false;
					if (ffw.AutoEnter == 0)
					{
						KeyTab();
						return;
					}
				}
				else
				{
					// The first field exit applies the right-adjust rule: the zero-fill and
					// blank-fill variants right-adjust with 0xF0 or 0x40, plain right-adjust does
					// so with 0x40 only in magnetic stripe fields, and a mandatory-fill field may
					// be exited only from its first cell, otherwise error 0x14.
					switch (ffw.RightAdjFill)
					{
						case (int)FieldRightAdjFillCodes.RightAZero:
							if (ffw.FieldShiftEdit == (uint)FieldShiftEditCodes.MagneticStripe)
								FillFieldRight(i, 0x40);
							else
								FillField(0, ' ');
							break;
						case (int)FieldRightAdjFillCodes.RightANumZero:
							FillFieldRight(i, 0xF0);
							break;
						case (int)FieldRightAdjFillCodes.RightAAndFillWithBlanks:
							FillFieldRight(i, 0x40);
							break;
						case (int)FieldRightAdjFillCodes.MandatoryFill:
							if (getCursor() == m_fft.FieldStart(i))
								FillField(0, ' ');
							else
								key_err(0x14);
							break;
					}
					// Marking the field inactive matters to allFieldsOK, whose check of the cursor
					// field runs only while m_bActiveField is true.
					m_bActiveField = false;
					if (ffw.AutoEnter == 0)
						KeyTab();
				}
			}
		}

		/// <summary>
		/// Process the Dup key.
		/// </summary>
		private void KeyDup()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Dup is rejected with error 5 outside a field and with error 25 in a field
				// without dup enable.
				int i = cursfield(-1);
				if (i != -1)
				{
					FieldFormatWordStruct ffw = m_fft.FFW(i);
					if (ffw.DupEnable != 0)
					{
						// A nonzero return from FillField means the dup fill failed; it is
						// reported as error 5 and the cursor does not tab.
						if (FillField(0x1c, '\u0096') != 0)
						{
							key_err(5);
							return;
						}

						if (ffw.AutoEnter == 0)
							KeyTab();
					}
					else
						key_err(25);
				}
				else
					key_err(5);
			}
		}

		/// <summary>
		/// Process the Help key.
		/// </summary>
		private void KeyHelp()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				byte[] auErrorCode = new byte[2];
				// Marks the OIA as changed, sets the busy state and leaves insert mode before
				// anything is queued for the host.
				m_bOIAUpdated = true;
				SetIsBusy(true);
				m_bInsert = false;
				if (m_bPreHelpErrorState)
				{
					// In pre-help error state the stored error values are sent instead of a help
					// AID: each contributes its low nibble, so values with low nibbles 1, 2, 3, 4
					// pack into bytes 0x12 and 0x34, closed as special record 1.
					auErrorCode[0] = (byte)((((m_SystemErrorCode[0] & 0xf) << 4) | (m_SystemErrorCode[1] & 0xf)));
					auErrorCode[1] = (byte)((((m_SystemErrorCode[2] & 0xf) << 4) | (m_SystemErrorCode[3] & 0xf)));
					putBuffer(auErrorCode, 2);
					sendSpecialRecord(1);
				}
				else
				{
					// Otherwise a help AID with the 1-based cursor row and column goes out, closed
					// with a normal end of record.
					sendAIDaddr(0xf3, getCursor());
					sendEndRecord(0);
				}
			}
		}

		/// <summary>
		/// Process the Auto Enter key AID.
		/// </summary>
		private void KeyAutoEnter()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				int i = cursfield(-1);
				// Sends 0x50 when the cursor field carries a control word of type 5 with sequence
				// 1, and 0xf1 otherwise; needSendFields treats both codes as AIDs that send field
				// data.
				sendaid(forwardEdgeTrigger(i) ? (byte)0x50 : (byte)0xf1);
			}
		}

		/// <summary>
		/// Scans the control words of field f in order, returning true at the first with type 5 and
		/// sequence 1 and false at the first whose codeid equals the Null entry's; the loop ends
		/// only through one of these two cases, so it depends on the field's list ending in such an
		/// entry.
		/// </summary>
		private bool forwardEdgeTrigger(int f)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				bool result;

				int i = 0;
				while (true)
				{
					FieldControlWordStruct fcw;
					fcw = m_fft.FCW(f, i);
					if (fcw.fcwType == 5 && fcw.sequence == 1)
					{
						result = true;
						break;
					}
					if (fcw.codeid == FieldControlWordStruct.Null.codeid)
					{
						result = false;
						break;
					}
					i++;
				}
				return result;
			}
		}

		/// <summary>
		/// Process the (-) Field (Field Minus) key.
		/// </summary>
		private void KeyFieldMinus()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				int fldend;

				// Field Minus is only valid in a non-bypass numeric or magnetic stripe field;
				// outside a field it raises error 5, in any other field error 0x16.
				int iCursor = cursfield(-1);
				if (iCursor == -1)
				{
					key_err(5);
					return;
				}
				FieldFormatWordStruct ffw = m_fft.FFW(iCursor);
				if (ffw.Bypass != 0 || (ffw.FieldShiftEdit != (uint)FieldShiftEditCodes.MagneticStripe && ffw.FieldShiftEdit != (uint)FieldShiftEditCodes.Numeric))
				{
					// in a bypass or invalid FIELD, so read KBD and beep
					key_err(0x16);
					return;
				}

				// Double field exit does not clear the field
				if (!m_bAwaitingFieldExit)
				{
					// Applies the same right-adjust rules as KeyFieldExit, so the digits are
					// already in place before the sign is set on the field's last cell.
					switch (ffw.RightAdjFill)
					{
						case (int)FieldRightAdjFillCodes.RightAZero:
							if (ffw.FieldShiftEdit == (uint)FieldShiftEditCodes.MagneticStripe)
								FillFieldRight(iCursor, 0x40);
							else
								FillField(0, ' ');
							break;
						case (int)FieldRightAdjFillCodes.RightANumZero:
							FillFieldRight(iCursor, 0xF0);
							break;
						case (int)FieldRightAdjFillCodes.RightAAndFillWithBlanks:
							FillFieldRight(iCursor, 0x40);
							break;
						case (int)FieldRightAdjFillCodes.MandatoryFill:
							if (getCursor() == m_fft.FieldStart(iCursor))
								FillField(0, ' ');
							else
								key_err(0x14);
							break;
					}
				}
				switch (ffw.FieldShiftEdit)
				{
					case (int)FieldShiftEditCodes.Numeric:
						// The sign goes on the field's last cell: a digit 0xF0 to 0xF9 or a null
						// keeps its low nibble and gets zone 0xD, so 0xF5 becomes 0xD5 and 0
						// becomes 0xD0; any other value raises error 0x10 and the cell is left as
						// it was.
						fldend = m_fft.FieldEnd(iCursor) - 1;
						int tmpSignValue = m_screen[fldend];
						if (tmpSignValue >= 0xF0 && tmpSignValue <= 0xF9 || tmpSignValue == 0)
						{
							// set negative sign
							tmpSignValue = (tmpSignValue & 0xf) | 0xD0;
							m_screen[fldend] = (ushort)tmpSignValue;

							if (ffw.AutoEnter == 0)
								goinp();
						}
						else
							// Non Numeric not allowed here, warn and continue...
							key_err(0x10);
						break;
					// Magnetic stripe fields keep a separate sign cell; the 0x60 written here is
					// turned into a 0xD zone on the preceding digit by sendfield when the field is
					// sent.
					case (int)FieldShiftEditCodes.MagneticStripe:
						// look for cursor anywhere in field
						SetSign(iCursor, 0x60);
						if (ffw.AutoEnter == 0)
							goinp();
						break;
				}
				// Any pending double field exit is cancelled, whether or not the sign was
				// accepted.
				m_bAwaitingFieldExit = false;
			}
		}

		/// <summary>
		/// Stores the FFT record's header.
		/// </summary>
		/// <param name="pFTHeader">The FFT header pointer.</param>
		/// <param name="ucLen">Length of the header record.</param>
		private void FftSetHeader(FTHead pFTHeader, byte ucLen)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// An error row of 0 or beyond the screen is clamped to the last row, so 0 or 30 on
				// a 24-row screen both become 24.
				m_FTHeader = pFTHeader;
				if (m_FTHeader.ucErrorRow == 0 || m_FTHeader.ucErrorRow > m_Client.Rows)
					m_FTHeader.ucErrorRow = (byte)(m_Client.Rows);
				// Records that a format header exists, and clears every MDT so the new format
				// starts with no field marked as modified.
				m_bFftHeaderSet = true;

				// clear all MDT's to initialize field event codes
				m_fft.ClearAllMDT();
			}
		}

		/// <summary>
		/// Fetches the stored FFT record's header.
		/// </summary>
		/// <param name="pFTHeader">The FFT header pointer.</param>
		/// <param name="ucLen">Length of the header record.</param>
		private void FftGetHeader(ref FTHead pFTHeader, int ucLen)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Hands back the header stored by FftSetHeader; sendSaveScreen uses it to rebuild
				// the format table in the save record.
				pFTHeader = m_FTHeader;
			}
		}

		/// <summary>
		/// Processes the data stream.
		/// </summary>
		/// <param name="workHeader">The 5250 data stream header.</param>
		/// <param name="workBody">The data stream body.</param>
		protected override SenseErrorCode processDataStream(S5250DataStreamHeader workHeader, byte[] workBody)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// An empty body is replaced by a one-byte buffer with length 0, so the iterator
				// always has an element to point at while the zero length keeps every parse loop
				// from reading it.
				return (workBody.Length > 0)
					? processDataStream(workHeader, new BufferIterator<byte>(workBody), workBody.Length)
					: processDataStream(workHeader, new BufferIterator<byte>(new byte[1]), 0);
			}
		}

		/// <summary>
		/// Processes the data stream.
		/// </summary>
		/// <param name="workHeader">The 5250 data stream header.</param>
		/// <param name="pBuffer">The buffer.</param>
		/// <param name="iBufferLength">Length of the buffer.</param>
		private SenseErrorCode processDataStream(S5250DataStreamHeader workHeader, BufferIterator<byte> pBuffer, int iBufferLength)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				DS5250 s5250Dat;
				SenseErrorCode sense_code;

				// Flags2 bit 0x80 marks a leading display-parameter block whose length DSPrmLen is
				// read from the buffer itself; stepping over it makes s5250Dat start on the first
				// command.
				if ((workHeader.Flags2 & 0x80) == 0x80)
				{
					// Ignore the Display Parameters
					DS5250Parms ds5250Params = (DS5250Parms)pBuffer;

					pBuffer += (int)ds5250Params.DSPrmLen;
					iBufferLength -= (int)ds5250Params.DSPrmLen;
				}

				s5250Dat = new DS5250(pBuffer);

				// MiscFlags1 bits 0x80 and 0x40 mark status or response records: they never reach
				// command processing and return Proper unless the startup check below throws.
				if ((workHeader.MiscFlags1 & 0x80) == 0x80 ||
					(workHeader.MiscFlags1 & 0x40) == 0x40)
				{
					// Verify STATUS or RESPONSE
					// Save Host Transmission Request Header for Response
					m_s5250Pass = workHeader;

					if ((workHeader.MiscFlags1 & 0x80) == 0x80)
					{
						// Check Status
						// G5081069
						ushort[] code = new ushort[4];
						for (int i = 0; i < 4; i++)
							code[i] = s5250Dat.VariableArea.StartUpConf.ResponseCode[i];

						string codeStr = EBCDICTranscoders.Instance.Transcoder(37).ConvertEtoU(code, 4);
						bool useKerberos = m_Client.Connection.UseKerberos;
						m_CommsLogger.Info($"Startup response code: {codeStr} - {HostErrors.GetStartupResponseText(codeStr, useKerberos)}");
						// EscCode bit 0x80 marks the startup as failed: each listed code throws
						// its own HostException number, e.g. "8902" throws 1005, and any unlisted
						// code throws 1026, so this block never falls through.
						if ((s5250Dat.EscCode & 0x80) > 0)
						{
							if (codeStr == "2702")
								throw new HostException(1001);
							if (codeStr == "2703")
								throw new HostException(1002);
							if (codeStr == "2777")
								throw new HostException(1003);
							if (codeStr == "8901")
								throw new HostException(1004);
							if (codeStr == "8902")
								throw new HostException(1005);
							if (codeStr == "8903")
								throw new HostException(1006);
							if (codeStr == "8906")
								throw new HostException(1007);
							if (codeStr == "8907")
								throw new HostException(1008);
							if (codeStr == "8910")
								throw new HostException(1009);
							if (codeStr == "8912")
								throw new HostException(1010);
							if (codeStr == "8916")
								throw new HostException(1000);
							if (codeStr == "8917")
								throw new HostException(1011);
							if (codeStr == "8918")
								throw new HostException(1012);
							if (codeStr == "8920")
								throw new HostException(1013);
							if (codeStr == "8921")
								throw new HostException(1014);
							if (codeStr == "8922")
								throw new HostException(1015);
							if (codeStr == "8923")
								throw new HostException(1016);
							if (codeStr == "8925")
								throw new HostException(1017);
							if (codeStr == "8928")
								throw new HostException(1018);
							if (codeStr == "8929")
								throw new HostException(1019);
							if (codeStr == "8934")
								throw new HostException(1020);
							if (codeStr == "8935")
								throw new HostException(1021);
							if (codeStr == "8936")
								throw new HostException(1022);
							if (codeStr == "8937")
								throw new HostException(1023);
							if (codeStr == "8940")
								throw new HostException(1024);
							if (codeStr == "I904")
								throw new HostException(1025);
							throw new HostException(1026);
						}
					}
					return SenseErrorCode.Proper;
				}

				// Default result; only the handlers below and the unknown-opcode case change it.
				sense_code = SenseErrorCode.Proper;

				// Each handled opcode except the message-waiting group saves the header in
				// m_s5250Pass, which sendTelnetEndRecord and sendResponse reuse as the reply
				// header; unknown opcodes leave it unchanged.
				switch (workHeader.Opcode)
				{
					case 0x00:
						// Save Host Transmission Request Header for Response
						m_s5250Pass = workHeader;
						break;
					case 0x01:
					case 0x03:
					case 0x07:
					case 0x09:
					case 0xF1:
					case 0xF3:
						// Save Host Transmission Request Header for Response
						m_s5250Pass = workHeader;

						sense_code = cmd_proc(s5250Dat, pBuffer, iBufferLength);
						break;
					case 0x02:
					case 0x05:
					case 0xF2:
					case 0xF5:
						m_s5250Pass = workHeader;
						sense_code = cmd_proc(s5250Dat, pBuffer, iBufferLength);
						break;
					case 0x04:
					case 0xF4:
						// Save Host Transmission Request Header for Response
						m_s5250Pass = workHeader;
						// For these opcodes an empty body is answered at once, with the
						// save-screen record here, a full-screen send for the 0x08 group and a
						// read of modified data with AID 0 for 0x06 and 0xF6; a non-empty body
						// goes through cmd_proc.
						if (iBufferLength == 0)
						{
							sendSaveScreen();
						}
						else
						{
							sense_code = cmd_proc(s5250Dat, pBuffer, iBufferLength);
						}
						break;
					case 0x08:
					case 0x0D:
					case 0x0E:
					case 0x0F:
					case 0x10:
					case 0x11:
					case 0xF8:
						// Save Host Transmission Request Header for Response
						m_s5250Pass = workHeader;
						if (iBufferLength == 0)
						{
							sendscr(0, m_Client.ScreenSize, false, false);
							sendEndRecord(0);
						}
						else
						{
							sense_code = cmd_proc(s5250Dat, pBuffer, iBufferLength);
						}
						break;
					case 0x06:
					case 0xF6:
						// Save Host Transmission Request Header for Response
						m_s5250Pass = workHeader;
						if (iBufferLength == 0)
						{
							m_ucAid = 0;
							sendmodified(1, 1, 0, false);
						}
						else
						{
							sense_code = cmd_proc(s5250Dat, pBuffer, iBufferLength);
						}
						break;
					case 0x0A:
					case 0xC1:
						// Save Host Transmission Request Header for Response
						m_s5250Pass = workHeader;
						// Clears the remembered read command, so the next AID uses the default
						// send mode in sendaid, then acknowledges the saved header.
						setLastReadCommand(0);
						sendResponse();
						break;
					case 0x0B:
					case 0x0C:
					case 0xC2:
					case 0xC3:
						// Opcode 0x0B turns message waiting on; 0x0C, 0xC2 and 0xC3 turn it off,
						// and the OIA is flagged for redraw either way.
						m_bMsgWait = (workHeader.Opcode == 0x0B);
						m_bOIAUpdated = true;
						break;
					default:
						m_DatastreamLogger.Warn($"Invalid Command '{workHeader.Opcode}'.");

						sense_code = SenseErrorCode.InvalidCommand;
						break;
				}

				// A nonzero sense code is serialized with RawSerialize as the record body and sent
				// with the error flag set, after any reply bytes already queued.
				if ((uint)sense_code != 0)
				{
					byte[] result = ixrinia.Utilities.MarshalHelper.RawSerialize((uint)sense_code);
					putBuffer(result, result.Length);
					sendEndRecord(1);
				}
				return sense_code;
			}
		}

		/// <summary>
		/// Processes the 5250 command.
		/// </summary>
		/// <param name="s5250Dat">The 5250 DATA.</param>
		/// <param name="s5250Start">The 5250 start of data buffer.</param>
		/// <param name="len">The buffer length.</param>
		private SenseErrorCode cmd_proc(DS5250 s5250Dat, BufferIterator<byte> s5250Start, int len)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// 0xFFFF means no Start Of Field has recorded an end yet, so the first field
				// written by doWTD is placed at the current write position.
				m_iLastStartFieldEndPos = 0xFFFF;
				BufferIterator<byte> pS5250End = s5250Start + len;
				SenseErrorCode ret = SenseErrorCode.Proper;
				bool bNewWide = false;

				// Each pass handles one command; the loop stops at the buffer end or once ret is
				// nonzero, and every handler reassigns s5250Dat together with s5250Start so the
				// view stays on the current command.
				while (s5250Start < pS5250End && (uint)ret == 0)
				{
					// Every command must begin with escape byte 0x04; anything else ends
					// processing with PrematureDSTerm.
					if (s5250Dat.EscCode != 0x04)
					{
						m_DatastreamLogger.Warn($"Invalid 'EscCode' Value = {s5250Dat.EscCode}");
						ret = SenseErrorCode.PrematureDSTerm;
						break;
					}

					m_DatastreamLogger.Info($"{(WTDCommandsFor5250)s5250Dat.Value} Command, Length = {len} Offset = {(pS5250End - s5250Start).Position}");

					switch ((WTDCommandsFor5250)s5250Dat.Value)
					{
						case WTDCommandsFor5250.ClearUnit:
							// 5250 Clear Unit
							ClearScreen();
							// Clear Unit always returns to 24x80, a ScreenSize of 1920 cells.
							m_Client.Rows = 24;
							m_Client.Columns = 80;
							m_Client.ScreenSize = m_Client.Rows * m_Client.Columns;

							s5250Dat = incDat(ref s5250Start, Marshal.SizeOf(typeof(DataStreamFor5250Header)));
							break;
						case WTDCommandsFor5250.ClearUnitAlternate:
							// Clear Unit Alternate needs the header plus one parameter byte, a
							// terminal able to run 27x132 (3564 cells) and a parameter of 0x00 or
							// 0x40; the size changes before the parameter is checked, and the
							// pointer advances even when the parameter is rejected.
							if (!checkLength(
									s5250Start,
									pS5250End,
									Marshal.SizeOf(typeof(DataStreamFor5250Header)) +
										Marshal.SizeOf(typeof(ClearUnitAltParm))))
							{
								m_DatastreamLogger.Warn($"{(WTDCommandsFor5250)s5250Dat.Value} Command: Invalid Length");
								ret = SenseErrorCode.PrematureDSTerm;
							}
							else if (!m_Client.CouldBe27x132)
							{
								m_DatastreamLogger.Warn($"{(WTDCommandsFor5250)s5250Dat.Value} Command: Invalid for '80x24' Terminal");
								ret = SenseErrorCode.InvalidCommand;
							}
							else
							{
								m_Client.Rows = 27;
								m_Client.Columns = 132;
								m_Client.ScreenSize = m_Client.Rows * m_Client.Columns;

								byte s5250ClearUnitAltCmd = s5250Dat.VariableArea.ClearUnitAltParm;
								if (s5250ClearUnitAltCmd == 0x00 || s5250ClearUnitAltCmd == 0x40)
								{
									ClearScreen();
								}
								else
								{
									m_DatastreamLogger.Warn($"{(WTDCommandsFor5250)s5250Dat.Value} Command: Invalid 'ClearUnitAltParm' value.");
									ret = SenseErrorCode.InvalidCommand;
								}
								s5250Dat = incDat(
									ref s5250Start,
									Marshal.SizeOf(typeof(DataStreamFor5250Header)) +
										Marshal.SizeOf(typeof(ClearUnitAltParm)));
							}
							break;
						case WTDCommandsFor5250.ClearFormatTable:
							// Clear Format Table drops all fields, sets the busy state, re-arms
							// the home cursor search, cancels a pending double field exit, resets
							// the master insert cursor and clears attributes over the whole
							// screen.
							FftClear();
							m_bOIAUpdated = true;
							SetIsBusy(true);
							m_bFindHome = true;
							m_bAwaitingFieldExit = false;
							m_iMasterICaddr = 0;

							ClearAttributes(0, (uint)m_Client.ScreenSize);

							s5250Dat = incDat(ref s5250Start, Marshal.SizeOf(typeof(DataStreamFor5250Header)));
							break;
						case WTDCommandsFor5250.RollBoth:
							// 5250 Roll
							if (!checkLength(
									s5250Start,
									pS5250End,
									Marshal.SizeOf(typeof(DataStreamFor5250Header)) +
										Marshal.SizeOf(typeof(RollBytesParm))))
							{
								m_DatastreamLogger.Warn($"{(WTDCommandsFor5250)s5250Dat.Value} Command: Invalid Length");
								ret = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								// RollParm unpacks the three parameter bytes; RollScreen checks
								// them and returns ParameterError when they are out of range,
								// which ends the command loop.
								RollParm rollParm = new RollParm(s5250Dat.VariableArea.RollBytes);

								ret = RollScreen(
									rollParm.TopLine,
									rollParm.BottomLine,
									rollParm.RollLength,
									rollParm.RollDown != 0);
								// Ignore Reserved field
								s5250Dat = incDat(
									ref s5250Start,
									Marshal.SizeOf(typeof(DataStreamFor5250Header)) + Marshal.SizeOf(typeof(RollBytesParm)));
							}
							break;
					    case WTDCommandsFor5250.WriteErrorCode:
						    // The cursor state is saved because Insert Cursor orders inside the
						    // error text would change m_iMasterICaddr and m_bFindHome; both are
						    // put back afterwards and only the error text's own IC address is
						    // applied.
						    int saveMasterICAddr = m_iMasterICaddr;
						    bool saveFindHome = m_bFindHome;

						    if (!checkLength(s5250Start, pS5250End, Marshal.SizeOf(typeof(DataStreamFor5250Header)) + 0x01))
						    {
							    m_DatastreamLogger.Warn($"{(WTDCommandsFor5250)s5250Dat.Value} Command: Invalid Length");
							    ret = SenseErrorCode.PrematureDSTerm;
						    }
						    else
						    {
							    // Error text is written from the start of the error line; its old
							    // contents are saved only when no error is shown yet, so repeated
							    // errors keep the original screen line.
							    m_iWritepos = FftGetErrLinePos();

							    if (m_bSysErr == false && m_bPreHelpErrorState == false)
							    {
								    // Save the current error line image.
								    m_screen.CopyTo(m_errorLineData, FftGetErrLinePos(), m_Client.Columns);
							    }

							    this.clearErrorLine();

							    (s5250Dat, s5250Start) = doWTD(s5250Dat.VariableArea.ErrorMsg.ErrorLineData, pS5250End, ref ret);

							    m_iMasterICaddr = saveMasterICAddr;
							    m_bFindHome = saveFindHome;
							    if (m_bInsertCursorSeen)
							    {
								    newCursor(m_WTD_IC_addr);
							    }
							    if (ret == SenseErrorCode.Proper)
							    {
								    this.OnKeyAlarm(KeyAlarmType.Normal);
								    // On success the four cells after the error line's first cell
								    // become the system error code that KeyHelp sends; the array
								    // is prefilled with 0x40 before the copy.
								    m_SystemErrorCode = Enumerable.Repeat((ushort)0x40, m_SystemErrorCode.Length).ToArray();
								    m_screen.CopyTo(m_SystemErrorCode, FftGetErrLinePos() + 1, m_SystemErrorCode.Length);
								    m_bSysErr = m_bPreHelpErrorState = true;
								    m_bOIAUpdated = true;

								    // With UseLine25 a 24- or 27-row screen gains one row, e.g.
								    // 24x80 grows to 25 rows and 2000 cells; a screen already at
								    // 25 or 28 rows is not grown again.
								    if (m_Client.UseLine25 && (m_Client.Rows == 24 || m_Client.Rows == 27))
								    {
									    m_Client.Rows++;
									    m_Client.ScreenSize = m_Client.Rows * m_Client.Columns;
								    }
							    }
						    }
						    break;

					    // Set Error Window works like Write Error Code but limits the text to a
					    // window on the error line, saving and restoring the same cursor state
					    // around doWTD.
					    case WTDCommandsFor5250.SetErrorWindow:
						    saveMasterICAddr = m_iMasterICaddr;
						    saveFindHome = m_bFindHome;

						    if (!checkLength(s5250Start, pS5250End, Marshal.SizeOf(typeof(DataStreamFor5250Header)) + 2))
						    {
							    m_DatastreamLogger.Warn($"{(WTDCommandsFor5250)s5250Dat.Value} Command: Invalid Length");
							    ret = SenseErrorCode.PrematureDSTerm;
						    }
						    else if (s5250Dat.VariableArea.WindowErrorMsg.StartCol < 1 ||
								    s5250Dat.VariableArea.WindowErrorMsg.EndCol < s5250Dat.VariableArea.WindowErrorMsg.StartCol ||
								    s5250Dat.VariableArea.WindowErrorMsg.EndCol - 1 > m_Client.Columns)
						    {
							    m_DatastreamLogger.Warn($"{(WTDCommandsFor5250)s5250Dat.Value} Command: Invalid window position.");
							    ret = SenseErrorCode.InvalidRowCol;
						    }
						    else
						    {
							    // E.g. StartCol 10 and EndCol 30 on an error line starting at 1840
							    // give position 1849 and length 20.
							    var errLine = new ErrorLine(
								    FftGetErrLinePos() + s5250Dat.VariableArea.WindowErrorMsg.StartCol - 1,
								    (s5250Dat.VariableArea.WindowErrorMsg.EndCol - s5250Dat.VariableArea.WindowErrorMsg.StartCol)
								 );
							    m_ErrorLine = errLine;

							    m_iWritepos = errLine.ErrorPosition;

							    if (!m_bSysErr && !m_bPreHelpErrorState)
							    {
								    // Save the current error line image.
								    m_screen.CopyTo(m_errorLineData, errLine.ErrorPosition, errLine.ErrorLength);
							    }

							    // Only the window is blanked, not the whole error line as in Write
							    // Error Code.
							    this.m_screen.Clear(errLine.ErrorPosition, errLine.ErrorLength);

							    (s5250Dat, s5250Start) = doWTD(s5250Dat.VariableArea.WindowErrorMsg.ErrorLineData, pS5250End, ref ret);

							    m_iMasterICaddr = saveMasterICAddr;
							    m_bFindHome = saveFindHome;
							    if (m_bInsertCursorSeen)
							    {
								    newCursor(m_WTD_IC_addr);
							    }

							    if (ret == SenseErrorCode.Proper)
							    {
								    this.OnKeyAlarm(KeyAlarmType.Normal);
								    m_SystemErrorCode = Enumerable.Repeat((ushort)0x40, m_SystemErrorCode.Length).ToArray();
								    m_screen.CopyTo(m_SystemErrorCode, FftGetErrLinePos() + 1, m_SystemErrorCode.Length);

								    m_bSysErr = m_bPreHelpErrorState = true;
								    m_bOIAUpdated = true;

								    if (m_Client.UseLine25 && (m_Client.Rows == 24 || m_Client.Rows == 27))
								    {
									    m_Client.Rows++;
									    m_Client.ScreenSize = m_Client.Rows * m_Client.Columns;
								    }
							    }
						    }
						    break;
						case WTDCommandsFor5250.WriteToDisplay: // 5250 Write To Display
							// G3120008
							if (!checkLength(
									s5250Start,
									pS5250End,
									Marshal.SizeOf(typeof(DataStreamFor5250Header)) +
										s5250Dat.VariableArea.DisplayData.WriteCC2.Length))
							{
								m_DatastreamLogger.Warn($"{(WTDCommandsFor5250)s5250Dat.Value} Command: Invalid Length");
								ret = SenseErrorCode.PrematureDSTerm;
							}
							else // Valid options
							{
								ushort[] auErrLine = new ushort[132];
								byte ucCCbyte1 = s5250Dat.VariableArea.DisplayData.WriteCC2[0];
								byte ucCCbyte2 = s5250Dat.VariableArea.DisplayData.WriteCC2[1];

								// The first control byte is applied before the orders run, so
								// field nulling and MDT resets act on the old format; the second
								// runs after, so cursor placement sees the positions set by the
								// orders.
								wcc1(ucCCbyte1);

								// While an error is shown, RestoreErrorLine runs before the
								// orders, and afterwards the line as left by the write is copied
								// and passed to its array overload; 132 entries cover the widest
								// supported screen.
								if (m_bSysErr || m_bPreHelpErrorState)
								{
									// We need to check to see if the host is writting to
									// the postive response bit in the error line.
									m_screen.CopyTo(auErrLine, FftGetErrLinePos(), m_Client.Columns);
									RestoreErrorLine();
								}

								// Marks that a write happened, so field-end markers and the master
								// MDT cleanup run once after all commands.
								bNewWide = true;
								(s5250Dat, s5250Start) = doWTD(s5250Dat.VariableArea.DisplayData.WriteToDisplayData, pS5250End, ref ret);

								wcc2(ucCCbyte2);

								// New Error Restore Logic

								// Restore what posible from the error line incase we went to far..
								if (m_bSysErr || m_bPreHelpErrorState)
								{
									// Help code not to destroy existing error
									m_screen.CopyTo(auErrLine, FftGetErrLinePos(), m_Client.Columns);
									RestoreErrorLine(auErrLine);
								}
							}
							break;
						case WTDCommandsFor5250.ReadImmediate:
							// Read Immediate and Read Modified Fields answer at once with AID 0
							// through sendmodified, each with its own flag combination, and
							// consume only the command header.
							m_ucAid = 0;
							sendmodified(1, 1, 0, false); // no ucAid byte - break out of the input loop!
							s5250Dat = incDat(ref s5250Start, Marshal.SizeOf(typeof(DataStreamFor5250Header)));
							m_bOIAUpdated = true;
							break;
						case WTDCommandsFor5250.ReadModifiedFields:
							m_ucAid = 0;
							sendmodified(0, 0, 0, true); // no ucAid byte - break out of the input loop!
							s5250Dat = incDat(ref s5250Start, Marshal.SizeOf(typeof(DataStreamFor5250Header)));
							m_bOIAUpdated = true;
							break;
						case WTDCommandsFor5250.ReadBuffer:
						case WTDCommandsFor5250.MessageWriteAndRead:
						case WTDCommandsFor5250.ReadInputFieldsAndImmediate:
							if (!checkLength(
									s5250Start,
									pS5250End,
									Marshal.SizeOf(typeof(DataStreamFor5250Header)) + 1))
							{
								m_DatastreamLogger.Warn($"{(WTDCommandsFor5250)s5250Dat.Value} Command: Invalid Length");
								ret = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								// Read commands do not answer now: the command and its two control
								// bytes are remembered so sendaid can choose the send mode and
								// replay the control bytes when an AID key is pressed; wcc1 runs
								// before the pointer passes the bytes and wcc2 after.
								setLastReadCommand(s5250Dat.Value);
								m_cLastReadCCbyte1 = s5250Dat.VariableArea.DisplayData.WriteCC2[0];
								m_cLastReadCCbyte2 = s5250Dat.VariableArea.DisplayData.WriteCC2[1];
								wcc1(m_cLastReadCCbyte1);
								s5250Dat = incDat(ref s5250Start, Marshal.SizeOf(typeof(DataStreamFor5250Header)) + 2);
								wcc2(m_cLastReadCCbyte2);
								m_bOIAUpdated = true;
							}
							break;
						case WTDCommandsFor5250.ReadScreen:
							// COMMAND WITH ESCAPE CODE ONLY
						case WTDCommandsFor5250.SaveParital:
							// COMMAND WITH ESCAPE CODE ONLY
							sendscr(0, m_Client.ScreenSize, false, false);
							sendEndRecord(0);
							s5250Dat = incDat(ref s5250Start, Marshal.SizeOf(typeof(DataStreamFor5250Header)));
							break;
						case WTDCommandsFor5250.SaveToTransmit:
							// COMMAND WITH ESCAPE CODE ONLY
						case WTDCommandsFor5250.SaveParitalToTransmit:
							// COMMAND WITH ESCAPE CODE ONLY
							sendscr(0, m_Client.ScreenSize, true, true);
							sendEndRecord(0);
							s5250Dat = incDat(ref s5250Start, Marshal.SizeOf(typeof(DataStreamFor5250Header)));
							break;
						case WTDCommandsFor5250.SaveScreen:
							// COMMAND WITH ESCAPE CODE ONLY
							sendSaveScreen();
							s5250Dat = incDat(ref s5250Start, Marshal.SizeOf(typeof(DataStreamFor5250Header)));
							break;
						case WTDCommandsFor5250.TestRequest:
							// COMMAND WITH ESCAPE CODE ONLY
							s5250Dat = incDat(ref s5250Start, Marshal.SizeOf(typeof(DataStreamFor5250Header)));
							break;
						case WTDCommandsFor5250.WriteToDisplayStrucureField:
							(s5250Dat, s5250Start) = doWSF((wsfMessage_t)s5250Dat, s5250Start, ref ret);
							break;
						default:
							// This processes all unknown commands as NOPs
							s5250Dat = incDat(ref s5250Start, 1);
							break;
					}
				}

				// Runs once after all commands, so end markers and MDT cleanup see the final field
				// table.
				if (bNewWide)
				{
					SetFieldEndAttributes(true);
					m_fft.SetMasterMDTCleanup();
				}
				return ret;
			}
		}

		/// <summary>
		/// Look-ahead for bounds checks: the clone is assigned only to the parameter, so the
		/// caller's command stays on the current order, and callers use only the returned position,
		/// comparing it with the end before consuming anything.
		/// </summary>
		private BufferIterator<byte> incWTDOrderAt(WTDCommand wtdCommand, BufferIterator<byte> bufferIterator, int len)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				wtdCommand = wtdCommand.Clone();
				wtdCommand.BufferIterator += len;

				bufferIterator += len;

				return bufferIterator;
			}
		}

		// NOTE: These will MODIFY the incoming iterator
		private BufferIterator<byte> incWTDOrderAt(ref WTDCommand wtdCommand, BufferIterator<byte> bufferIterator, int len)
		{
			// Replaces the caller's command with a clone advanced by len, so its Order and
			// VariableArea then describe the next order; the caller must store the returned
			// position to keep the two in step.
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				wtdCommand = wtdCommand.Clone();
				wtdCommand.BufferIterator += len;

				bufferIterator += len;

				return bufferIterator;
			}
		}

		/// <summary>
		/// Processes a write to display command.
		/// </summary>
		/// <param name="pS5250Start">The start of 5250 buffer.</param>
		/// <param name="pS5250End">The end of 5250 buffer.</param>
		/// <param name="sense_code">The sense code.</param>
		private (DS5250, BufferIterator<byte>) doWTD(BufferIterator<byte> pS5250Start, BufferIterator<byte> pS5250End, ref SenseErrorCode sense_code)
		{
			// wtdCommand views the current order and wtdOrderAt tracks its position, and they
			// advance together; wtdOrderStart holds the end of the data and bounds every check.
			WTDCommand wtdCommand = new WTDCommand(pS5250Start);
			BufferIterator<byte> wtdOrderAt = pS5250Start.Clone();
			BufferIterator<byte> wtdOrderStart = pS5250End;

			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				byte c;

				int iWidth;
				int i;

				// Control words of one Start Of Field are gathered here, at most 128, before the
				// field exists, and attached once addField succeeds.
				FieldControlWordStruct[] fcw = new FieldControlWordStruct[128];
				int numOfFCWs = 0;
				FieldFormatWordStruct ffw;
				FieldControlWordStruct ffc;
				_SFFixedParms pff;
				// Set only by an SBA to row 1 column 0, telling the next Start Of Field to create
				// its field at position 0 without writing an attribute byte; every other order
				// clears it.
				bool bSkipAttrib = false;

				sense_code = SenseErrorCode.Proper;
				// The cursor results of this write start empty; wcc2 and the error commands in
				// cmd_proc read them afterwards.
				m_bInsertCursorSeen = false;
				m_WTD_IC_addr = -1;
				m_WTD_MC_addr = -1;

				// Order 0x04 is the escape of the next command, so the loop stops there and the
				// returned position lets cmd_proc carry on; error paths set sense_code, which ends
				// the loop even when the position was not advanced.
				while ((wtdOrderAt < wtdOrderStart) && wtdCommand.Order != 0x04 && (uint)sense_code == 0)
				{
					c = wtdCommand.Order;
					switch ((WtdOrders)c)
					{
						case WtdOrders.StartOfHeader:
							bSkipAttrib = false;

							// The SOH order needs its length byte and SOHLen more bytes before the
							// end, and lengths outside 1 to 7 are rejected as well; both failures
							// return at once.
							if (incWTDOrderAt(wtdCommand, wtdOrderAt, 2) > wtdOrderStart ||
								incWTDOrderAt(wtdCommand, wtdOrderAt, 2 + wtdCommand.VariableArea.SOHParm.SOHLen) > wtdOrderStart)
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid Length");
								sense_code = SenseErrorCode.PrematureDSTerm;
								return (new DS5250(wtdOrderAt), wtdOrderAt);
							}

							if (wtdCommand.VariableArea.SOHParm.SOHLen > 0 && wtdCommand.VariableArea.SOHParm.SOHLen < 8)
							{
								// A new header drops the current format: existing fields first get
								// their end markers, then the table is cleared, the busy state set
								// and the home cursor search re-armed.
								if (m_fft.Count > 0) SetFieldEndAttributes(false);
								FftClear();
								SetIsBusy(true);
								m_bOIAUpdated = true;

								// Host Command "FPFT" (Set Format) - Set-Up Tables
								m_bFindHome = true;
								m_bAwaitingFieldExit = false;

								FftSetHeader(wtdCommand.VariableArea.SOHParm.FmtParm, wtdCommand.VariableArea.SOHParm.SOHLen);

								// Steps past the order header, the SOHLen header bytes and one
								// more byte.
								wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(OrderHeader)) + wtdCommand.VariableArea.SOHParm.SOHLen + 1);
							}
							else
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid Length");
								sense_code = SenseErrorCode.PrematureDSTerm;
								return (new DS5250(wtdOrderAt), wtdOrderAt);
							}
							break;
						case WtdOrders.RepeatToAddress:
							bSkipAttrib = false;

							if (incWTDOrderAt(wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(RAParmStruct))) > wtdOrderStart)
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid Length");
								sense_code = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								if (wtdCommand.VariableArea.RAParm.LastAddress.Col < 1 ||
										wtdCommand.VariableArea.RAParm.LastAddress.Col > m_Client.Columns ||
										wtdCommand.VariableArea.RAParm.LastAddress.Row < 1 || wtdCommand.VariableArea.RAParm.LastAddress.Row > m_Client.Rows)
								{
									m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid address");
									sense_code = SenseErrorCode.InvalidRowCol;
								}
								else
								{
									// Row and column are 1-based, e.g. row 3 column 10 on 80
									// columns is address 169; doRTA's sense code becomes the
									// result.
									sense_code = doRTA(wtdCommand.VariableArea.RAParm.RepeatChar, (wtdCommand.VariableArea.RAParm.LastAddress.Row - 1) * m_Client.Columns + wtdCommand.VariableArea.RAParm.LastAddress.Col - 1);
									wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(OrderHeader)) + Marshal.SizeOf(typeof(RAParmStruct)));
								}
							}
							break;
						case WtdOrders.EraseToAddress:
							bSkipAttrib = false;

							// Erase To Address has a variable size: EAParm.Length plus 3 bytes for
							// the whole order.
							if (incWTDOrderAt(wtdCommand, wtdOrderAt, wtdCommand.VariableArea.EAParm.Length + 3) > wtdOrderStart)
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid Length");
								sense_code = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								// G3120008
								if (wtdCommand.VariableArea.EAParm.LastAddress.Col < 1 ||
										wtdCommand.VariableArea.EAParm.LastAddress.Col > m_Client.Columns ||
										wtdCommand.VariableArea.EAParm.LastAddress.Row < 1 || wtdCommand.VariableArea.EAParm.LastAddress.Row > m_Client.Rows)
								{
									m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid address");
									sense_code = SenseErrorCode.InvalidRowCol;
								}
								else if (wtdCommand.VariableArea.EAParm.Length > 0)
								{
									// Only the first Length-1 attribute-type bytes are examined;
									// each 0x00 or 0xFF among them erases up to the last address
									// by repeating 0.
									for (int k = 0, limit = wtdCommand.VariableArea.EAParm.Length - 1; k < limit; k++)
									{
										byte attrType = wtdCommand.VariableArea.EAParm.AttrTypes[k];
										if (attrType == 0x00 || attrType == 0xFF)
										{
											// Process it as Repeat-To-Address - Erase filling
											sense_code = doRTA(0, (wtdCommand.VariableArea.EAParm.LastAddress.Row - 1) * m_Client.Columns + wtdCommand.VariableArea.EAParm.LastAddress.Col - 1);
										}
									}
								}

								// Advances even when nothing was erased, e.g. when Length is 0.
								wtdOrderAt = incWTDOrderAt(
									ref wtdCommand,
									wtdOrderAt,
									wtdCommand.VariableArea.EAParm.Length + 3);
							}
							break;
						case WtdOrders.WriteExtendedAttribute:
							bSkipAttrib = false;

							if (incWTDOrderAt(wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(WEAParmStruct))) > wtdOrderStart)
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid Length");
								sense_code = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								writeExtendedAttribute(
									wtdCommand.VariableArea.WEAParm.ecbType,
									wtdCommand.VariableArea.WEAParm.ecbAttr);
								wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(OrderHeader)) + Marshal.SizeOf(typeof(WEAParmStruct)));
							}
							break;
						case WtdOrders.TransparentData:
							bSkipAttrib = false;

							if (incWTDOrderAt(wtdCommand, wtdOrderAt, 3) > wtdOrderStart)
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid Length");
								sense_code = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								TDataStruct tData = wtdCommand.VariableArea.TData;
								// TotalLength counts the transparent characters; a run that would
								// pass ScreenSize is refused, e.g. 30 characters at write position
								// 1900 on a 1920-cell screen.
								iWidth = tData.Header.TotalLength;

								if (m_iWritepos + iWidth > m_Client.ScreenSize)
								{
									m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Write overflow.");
									sense_code = SenseErrorCode.WritePastDisplayEnd;
								}
								else if (incWTDOrderAt(wtdCommand, wtdOrderAt, 3 + iWidth) > wtdOrderStart)
								{
									m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid Length");
									sense_code = SenseErrorCode.PrematureDSTerm;
								}
								else
								{
									// Characters go through writec unchanged, so bytes that other
									// orders would treat as controls are stored as data.
									for (i = 0; i < iWidth; i++) writec((ushort)wtdCommand.VariableArea.TData.TChars[i]);
								}
								// Advances even after an error; the nonzero sense code ends the
								// loop anyway.
								wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, 3 + iWidth);
							}
							break;
						case WtdOrders.SetBufferAddress:
							bSkipAttrib = false;

							// m_bLastCommandSBA is set for every SBA order, valid or not.
							m_bLastCommandSBA = true;
							byte col;
							byte row;

							if (incWTDOrderAt(wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(RowAndColumn))) > wtdOrderStart)
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid length.");
								sense_code = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								col = wtdCommand.VariableArea.SBAParm.Col;
								row = wtdCommand.VariableArea.SBAParm.Row;

								// If these values are 0, then Host wants "Clear Unit and Start of Header" flow.
								if (col == 0 && row == 1)
								{
									wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(OrderHeader)) + Marshal.SizeOf(typeof(RowAndColumn)));
									// This form is accepted only when more data follows or the
									// next order is 0x1D; it then resets the write position to 0
									// and forgets the previous field end.
									if (wtdOrderAt < wtdOrderStart || wtdCommand.Order == 0x1D)
									{
										bSkipAttrib = true;
										m_iWritepos = 0;
										m_iLastStartFieldEndPos = 0xFFFF;
									}
									else
									{
										m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid write position.");
										sense_code = SenseErrorCode.InvalidRowCol;
									}
								}
								else
								{
									// Any other address must lie on the screen, e.g. row 2 column
									// 5 on 80 columns becomes write position 84, and the next
									// field is placed from there instead of after the previous
									// one.
									if (col < 1 || col > m_Client.Columns || row < 1 || row > m_Client.Rows)
									{
										m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid write position.");
										sense_code = SenseErrorCode.InvalidRowCol;
									}
									else
									{
										// Set data position
										newpos((wtdCommand.VariableArea.SBAParm.Col - 1) + (wtdCommand.VariableArea.SBAParm.Row - 1) * m_Client.Columns);
										wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(OrderHeader)) + Marshal.SizeOf(typeof(RowAndColumn)));

										// Force new start of field
										m_iLastStartFieldEndPos = 0xFFFF;
									}
								}
							}
							break;
						case WtdOrders.InsertCursor:
							bSkipAttrib = false;
							(wtdCommand, wtdOrderAt) = doIC(wtdCommand, wtdOrderAt, wtdOrderStart, ref sense_code);
							break;
						case WtdOrders.MoveCursor:
							bSkipAttrib = false;

							if (incWTDOrderAt(wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(RowAndColumn))) > wtdOrderStart)
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid length.");
								sense_code = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								if (wtdCommand.VariableArea.PlaceCursor.Col < 1 || wtdCommand.VariableArea.PlaceCursor.Col > m_Client.Columns || wtdCommand.VariableArea.PlaceCursor.Row < 1 || wtdCommand.VariableArea.PlaceCursor.Row > m_Client.Rows)
								{
									m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid write position.");
									sense_code = SenseErrorCode.InvalidRowCol;
								}
								else
								{
									// Move Cursor only records the address; wcc2 prefers it over
									// every other cursor choice, and a later Insert Cursor clears
									// it.
									m_WTD_MC_addr = ((wtdCommand.VariableArea.PlaceCursor.Row - 1) * m_Client.Columns) + (wtdCommand.VariableArea.PlaceCursor.Col - 1);
									wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(OrderHeader)) + Marshal.SizeOf(typeof(RowAndColumn)));
								}
							}
							break;
						case WtdOrders.WriteToDisplayStructuredField:
							bSkipAttrib = false;

							if (incWTDOrderAt(wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(WSFOrderHeaderType))) > wtdOrderStart)
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid length.");
								sense_code = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								// The order length is big-endian over two bytes and must be at
								// least 4 with class 0xD9; only type 0x54 is acted on, other types
								// are skipped by their length.
								int wsfOrderLength = wtdCommand.VariableArea.WSFOrderHeader.WSFOrderMajHigh << 8 |
										wtdCommand.VariableArea.WSFOrderHeader.WSFOrderMajLow;

								if (wsfOrderLength < 4)
								{
									m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid length.");
									sense_code = SenseErrorCode.MajorLenError;
								}
								else if (wtdCommand.VariableArea.WSFOrderHeader.WSFOrderClass != 0xD9)
								{
									m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid class type.");
									sense_code = SenseErrorCode.WSFClassType;
								}
								else
								{
									// Perform operations
									if (wtdCommand.VariableArea.WSFOrderHeader.WSFOrderType == 0x54) // WRITE DATA
										doWdsfWriteData(wtdCommand, ref sense_code);

									wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(OrderHeader)) + wsfOrderLength);
								}
							}
							break;
						case WtdOrders.StartOfField:
							int iLastFieldStart = -1;
							numOfFCWs = 0;

							SetIsBusy(true);
							m_bOIAUpdated = true;

							if (incWTDOrderAt(wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(FieldFormatWordStruct))) > wtdOrderStart)
							{
								m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid length.");
								sense_code = SenseErrorCode.PrematureDSTerm;
							}
							else
							{
								// A word whose codeid is not the field-format type means the field
								// has no FFW: the Null FFW is used, no control words are read and
								// the position is not moved past it.
								ffw = wtdCommand.VariableArea.WorkFFW;
								if (ffw.codeid != (byte)FieldControlWordTypes.FieldFormat)
									ffw = FieldFormatWordStruct.Null;
								else
								{
									wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(FieldFormatWordStruct)));
									if (incWTDOrderAt(wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(FieldControlWordStruct))) > wtdOrderStart)
									{
										m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid length.");
										sense_code = SenseErrorCode.PrematureDSTerm;
										break;
									}

									ffc = wtdCommand.VariableArea.WorkFCW;
									// Each following word with the field-control codeid is
									// stacked; more than 128 fails with FieldFormatTableOverflow
									// and running past the end with PrematureDSTerm.
									while (ffc.codeid == (byte)FieldControlWordTypes.FieldControl)
									{
										// Add this FCW to the stack
										if (numOfFCWs < fcw.Length)
											fcw[numOfFCWs++] = ffc;
										else
										{
											m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Format table overflow.");
											sense_code = SenseErrorCode.FieldFormatTableOverflow;
											return (new DS5250(wtdOrderAt), wtdOrderAt);
										}

										wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(FieldControlWordStruct)));
										if (wtdOrderAt > wtdOrderStart)
										{
											m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid length.");
											sense_code = SenseErrorCode.PrematureDSTerm;
											return (new DS5250(wtdOrderAt), wtdOrderAt);
										}

										ffc = wtdCommand.VariableArea.WorkFCW;
									}
								}

								// After an earlier Start Of Field the write position jumps to the
								// cell after that field's last data cell, so consecutive fields
								// each get their attribute right behind the previous one.
								if (m_iLastStartFieldEndPos != 0xFFFF)
								{
									newpos((int)m_iLastStartFieldEndPos + 1);
								}
								if (incWTDOrderAt(wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(_SFFixedParms))) > wtdOrderStart)
								{
									m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid length.");
									sense_code = SenseErrorCode.PrematureDSTerm;
									return (new DS5250(wtdOrderAt), wtdOrderAt);
								}

								pff = wtdCommand.VariableArea.SFFixedParms;
								// An attribute with all three low bits set cannot be used in the
								// skip-attribute form and is rejected as InvalidRowCol.
								if (bSkipAttrib && (pff.Attribute & 0x07) == 0x07)
								{
									m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid row column position.");
									sense_code = SenseErrorCode.InvalidRowCol;
								}
								else
								{
									// Field data starts one cell after the write position because
									// the attribute occupies the current cell, or at 0 in the skip
									// form; addField receives sense_code by reference and returns
									// -1 on failure, in which case the position is not advanced.
									iLastFieldStart = addField(
										ffw,
										(uint)(bSkipAttrib == true ? 0 : m_iWritepos + 1),
										pff.FieldLength,
										pff.Attribute,
										ref sense_code);

									if (iLastFieldStart != -1)
									{
										// Each new field takes the host code page; doWdsfWriteData
										// may later replace it.
										m_fft.SetCodePage(iLastFieldStart, m_Client.HostCodePage);

										// Write Attribute byte position
										if (bSkipAttrib == false)
											writec((ushort)pff.Attribute);

										bSkipAttrib = false;

										for (i = 0; i < numOfFCWs; i++)
										{
											// Any control word the table rejects makes the whole
											// write fail with InvalidCommand.
											if (m_fft.AddFCW(iLastFieldStart, new FieldControlWord(fcw[i])) == -1)
											{
												m_DatastreamLogger.Warn($"{(WtdOrders)c} WTD: Invalid FCW.");
												sense_code = SenseErrorCode.InvalidCommand;
												return (new DS5250(wtdOrderAt), wtdOrderAt);
											}
										}
										// Remembers the field's last data cell for the placement
										// of the next Start Of Field.
										m_iLastStartFieldEndPos = (uint)(m_fft.FieldEnd(iLastFieldStart) - 1);
										wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, Marshal.SizeOf(typeof(OrderHeader)) + Marshal.SizeOf(typeof(_SFFixedParms)));
									}
								}
							}
							break;
						default:
							bSkipAttrib = false;

							// Plain data bytes: 0x1F is written as 0x40 and 0xFF as 0, anything
							// else as is, one byte per pass.
							if (c == 0x1F)
								writec((ushort)0x40);
							else if (c == 0xFF)
								writec((ushort)0);
							else
								writec((ushort)c);

							wtdOrderAt = incWTDOrderAt(ref wtdCommand, wtdOrderAt, 1);
							break;
					}
				}

				return (new DS5250(wtdOrderAt), wtdOrderAt);
			}
		}

		private void doWdsfWriteData(WTDCommand WTDOrderAt, ref SenseErrorCode sense_code)
		{
			// Reads the big-endian order length and steps past the order header and two more bytes
			// to the code page; the order is rejected when fewer than three bytes remain from
			// there.
			int wsfOrderLength = WTDOrderAt.VariableArea.WSFOrderHeader.WSFOrderMajHigh << 8 |
					WTDOrderAt.VariableArea.WSFOrderHeader.WSFOrderMajLow;
			int off = 1 + Marshal.SizeOf(typeof(WSFOrderHeaderType)) + 1;

			// Move to the Codepage.
			if (off >= wsfOrderLength - 2)
			{
				m_DatastreamLogger.Warn($"{(WtdOrders)WTDOrderAt.Order} WTD: Invalid offset.");
				sense_code = SenseErrorCode.PrematureDSTerm;
				return;
			}
			// Get the Codepage.
			ushort codepage = (ushort)(WTDOrderAt.VariableArea.WTDChars[off] << 8 | WTDOrderAt.VariableArea.WTDChars[off + 1]);
			off += 2;

			// Get the length of data.
			int datalen = GetNextAttribute(m_iWritepos) - m_iWritepos;
			int maxlen = Math.Min(wsfOrderLength - off, datalen);
			// Set header position to the match the end of a buffer field.
			// If no field is defined, then create the field with the max pos.
			int fldnum = m_fft.Fld((uint)m_iWritepos);
			// With no field at the write position a bypass field is created there, taking the
			// attribute from the preceding screen cell; an existing field instead caps the room at
			// its field length.
			if (fldnum < 0)
			{
				FieldFormatWordStruct ffw = new FieldFormatWordStruct();
				ffw.Bypass = 1;

				// Create a field starting at the current write position and flowing till the max length.
				byte attr = (byte)(m_screen[m_iWritepos - 1]);
				fldnum = addField(ffw, (uint)m_iWritepos, (uint)maxlen, attr, ref sense_code);
				if (fldnum == -1)
					return;
			}
			else
				maxlen = Math.Min(maxlen, m_fft.FieldLength(fldnum));

			// Set the field codepage.
			m_fft.SetCodePage(fldnum, (short)codepage);

			// Set the length of input.
			var curlen = (wsfOrderLength - off) / 2;
			curlen = Math.Min(curlen, maxlen);
			m_fft.SetFieldInputLength(fldnum, curlen);

			// Set the writing limits.
			var filllen = m_iWritepos + curlen;
			var maxpos = m_iWritepos + maxlen;

			// Write the data.
			while (off < wsfOrderLength && m_iWritepos < filllen)
			{
				// Each character is written raw as a 16-bit value; a full-width character in this
				// code page takes one extra 0x20 cell while room remains before maxpos.
				ushort uchar = (ushort)(WTDOrderAt.VariableArea.WTDChars[off] << 8 | WTDOrderAt.VariableArea.WTDChars[off + 1]);
				writec(uchar, UsageFlags.RAW);

				// NOTE: This is required to support character set lock (charater must always fit 2 bytes)
				if (m_iWritepos < maxpos && DBCS.IsFullWidthCharacter(codepage, (char)uchar))
				{
					writec((ushort)0x20, UsageFlags.RAW);
				}

				off += 2;
			}

			// Fill the remaining part of the field with blanks?
			while (m_iWritepos < maxpos)
				writec((ushort)0x00, UsageFlags.RAW);
		}

		private (DS5250, BufferIterator<byte>) doWSF(wsfMessage_t wsfData, BufferIterator<byte> s5250Start, ref SenseErrorCode ret)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// The next command starts 2 plus the declared length bytes on, e.g. 12 bytes for a
				// declared length of 10; this position is returned even for errors and unsupported
				// types.
				BufferIterator<byte> pS5250End = s5250Start + 2 +
						   ((wsfData.wsfLengthHigh << 8) + wsfData.wsfLengthLow);

				if (((wsfData.wsfLengthHigh << 8) + wsfData.wsfLengthLow) < 4)
				{
					m_DatastreamLogger.Warn("WSF: Invalid Length");
					ret = SenseErrorCode.MajorLenError;
				}
				else
				{
					// Only command 0xF3 with class 0xD9 is handled, and within it only the two
					// query types; everything else is skipped without a reply.
					if (wsfData.wsfCommand == 0xf3 && wsfData.wsfCmdClass == 0xd9)
					{
						switch ((WsfCommandType)wsfData.wsfCmdType)
						{
							case WsfCommandType.Query5250:
								doWsfQuery5250(wsfData);
								break;

							case WsfCommandType.QueryStationState:
								doWsfQueryStationState(wsfData);
								break;
						}
					}
				}
				return (new DS5250(pS5250End), pS5250End);
			}
		}

		private void doWsfQuery5250(wsfMessage_t wsfData)
		{
			// Builds a fixed query reply describing this terminal, then adjusts it for screen size
			// and host code page before queueing it and closing the record.
			wsfQueryReply_t wsfDataReply = new wsfQueryReply_t();

			// Just fill in information about ourselves.
			wsfDataReply.cursorRow = 0;
			wsfDataReply.cursorCol = 0;
			wsfDataReply.wsfAIDValue = 0x88; // StructuredFieldForAID
			wsfDataReply.replyLengthHigh = 0x00;
			wsfDataReply.replyLengthLow = 0x00; // Filled in below...
			wsfDataReply.replyCmdClass = 0xD9;
			wsfDataReply.replyCmdType = 0x70; // Query5250Reply
			wsfDataReply.replyFlags = 0b10000000;

			wsfDataReply.hardwareClassHigh = 0b00000110;
			wsfDataReply.hardwareClassLow = 0b00000000;
			wsfDataReply.controllerCodeLevel = new byte[]{ 0x01, 0x02, 0b00000000 };
			wsfDataReply.reserved1 = new byte[16];

			wsfDataReply.replyDisplayOrPrinter = 0x01;

			// Device type "3477" (EBCDIC).
			wsfDataReply.replyDeviceType = new byte[]{ 0xF3, 0xF4, 0xF7, 0xF7 };
			// Device model " FC" (EBCDIC).
			wsfDataReply.replyDeviceModel = new byte[]{ 0x40, 0xC6, 0xC3 };

			wsfDataReply.replyKBDid = 0x01;
			wsfDataReply.replyExtendedKBDid = 0x01;
			wsfDataReply.reserved2 = 0x00;

			// Serial number.
			wsfDataReply.replyDisplaySn = new byte[4];

			wsfDataReply.replyNumInputFieldsHigh = 4;
			wsfDataReply.replyNumInputFieldsLow = 0;

			wsfDataReply.replyControlUnitCustomization = 0;
			wsfDataReply.reserved3 = new byte[2];

			// Char columns per row, rotate, supports printing (optional card reader printer?), light pen, partitioning (error), and data link from host to printer.
			wsfDataReply.replyDispCapability = 0b01111011;

			// DBCS support.
			wsfDataReply.replyDispCap2 = 0b00110001;

			// Specialty device capability (Bit 0: Printer = 1, Row or Column = 0).
			wsfDataReply.replyDispCap3 = 0;

			// National language support (0b00000000 is 7-bit US English)
			wsfDataReply.replyDispNLS = 0b00000000;

			// BIU Attributes.
			wsfDataReply.replyDispCap5 = 0b00000000;

			// Extended Customer Name, BIU Capabilities, Reserved, and Multiple device command support.
			wsfDataReply.reserved4 = new byte[7];

			// The length byte excludes the first three bytes of the reply struct and the high byte
			// stays 0, so the struct must stay at most 258 bytes.
			wsfDataReply.replyLengthLow = (byte)(Marshal.SizeOf(typeof(wsfQueryReply_t)) - 3);

			// Replies only when the first flag byte is 0; any other query gets no answer.
			if (wsfData.wsfFlags[0] == 0x00)
			{
				// Without 27x132 support the reply names the 24x80 device type and model, and
				// replyDispCap2 ends as 0x11 in this branch.
				if (!m_Client.CouldBe27x132)
				{
					// Mask off 132-solumn display capability.
					wsfDataReply.replyDispCap2 &= 0b11011111;

					// Device type "3179" (EBCDIC).
					wsfDataReply.replyDeviceType = new byte[] { 0xF3, 0xF1, 0xF7, 0xF9 };
					// Device model "002" (EBCDIC).
					wsfDataReply.replyDeviceModel = new byte[] { 0xF0, 0xF0, 0xF2 };

					wsfDataReply.replyDispCap2 = 0x11;
				}

				// Specify DBCS capability.
				if (CodePage.IsDbcsECP(m_Client.HostCodePage))
					wsfDataReply.replyDispNLS = 0b01000000;

				// Inform host we support SNA flows.
				wsfDataReply.replyControlUnitCustomization |= 0b01000000;

				// Set NLS bit for command line support.
				wsfDataReply.replyDispNLS |= 0x01;

				putBuffer(wsfDataReply);
				sendEndRecord(0);
			}
		}

		private void doWsfQueryStationState(wsfMessage_t wsfData)
		{
			wsfQueryStationStateReply_t wsfDataReply = new wsfQueryStationStateReply_t();

			wsfDataReply.cursorRow = 0;
			wsfDataReply.cursorCol = 0;
			wsfDataReply.wsfAIDValue = 0x88; // StructuredFieldForAID
			wsfDataReply.replyLengthHigh = 0x00;
			wsfDataReply.replyLengthLow = 0x00;
			wsfDataReply.replyCmdClass = 0xD9; // DisplayAndPrinterClass
			wsfDataReply.replyCmdType = 0x72; // QuerySationStateReply
			wsfDataReply.replyFlags = new byte[] { 0b10000000, 0x00 };
			// As in the query reply, the length byte excludes the first three bytes of the struct.
			wsfDataReply.replyLengthLow = (byte)(Marshal.SizeOf(typeof(wsfQueryStationStateReply_t)) - 3);

			ushort[] StationStateReply =
			{
				0xB034,
				0xB044,
				0xB004,
			};

			// No reply when flag bit 0x80 is set; bit 0x40 asks for the three extra state words,
			// which add 6 to the length and are queued right after the header struct.
			if ((wsfData.wsfFlags[0] & 0b10000000) == 0)
			{
				if ((wsfData.wsfFlags[0] & 0x40) != 0) // Extended state info requested.
				{
					wsfDataReply.replyFlags[0] |= 0x40;
					wsfDataReply.replyLengthLow += 3 * sizeof(ushort);
				}

				putBuffer(wsfDataReply);
				if ((wsfData.wsfFlags[0] & 0x40) != 0) // Extended state info requested.
					putBuffer(StationStateReply);
				sendEndRecord(0);
			}
		}

		/// <summary>
		/// Rolls the screen.
		/// </summary>
		/// <param name="TopLine">The top line number.</param>
		/// <param name="BottomLine">The bottom line number.</param>
		/// <param name="RollLength">Length of the roll.</param>
		/// <param name="RollDown">True if the screen should roll down; false to roll up.</param>
		private SenseErrorCode RollScreen(int TopLine, int BottomLine, int RollLength, bool RollDown)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Lines are 1-based: top must be above bottom, bottom on the screen, and the roll
				// no longer than the gap between them, so top 2 and bottom 10 allow lengths up to
				// 8.
				if (TopLine == 0 || BottomLine == 0 || BottomLine > m_Client.Rows || TopLine >= BottomLine || RollLength > (BottomLine - TopLine))
				{
					m_DatastreamLogger.Warn("RollScreen Command: Index out of range.");
					return SenseErrorCode.ParameterError;
				}

				if (RollDown) m_screen.RollDown(TopLine, BottomLine, RollLength);
				else m_screen.RollUp(TopLine, BottomLine, RollLength);
				return SenseErrorCode.Proper;
			}
		}

		/// <summary>
		/// Sets the write position if it is within the screen.
		/// </summary>
		/// <param name="pos">The cursor position.</param>
		public override void newpos(int pos)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Positions outside 0 to ScreenSize-1 are ignored without error, so a caller
				// passing a bad address keeps writing at the old position.
				if (pos >= 0 && pos < m_Client.ScreenSize)
				{
					m_iWritepos = pos;
				}
			}
		}

		/// <summary>
		/// Processes the Insert Cursor (IC) orders.
		/// </summary>
		/// <param name="WTDOrderAt">The 5250 DATA.</param>
		/// <param name="WTDOrderStart">The 5250 start of data buffer.</param>
		/// <param name="WTDOrderEnd">The 5250 end of data buffer.</param>
		/// <param name="sense_code">The sense code.</param>
		private (WTDCommand, BufferIterator<byte>) doIC(WTDCommand WTDOrderAt, BufferIterator<byte> WTDOrderStart, BufferIterator<byte> WTDOrderEnd, ref SenseErrorCode sense_code)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// The order needs a row and column pair before the end, both 1-based and on the
				// screen.
				if (incWTDOrderAt(WTDOrderAt, WTDOrderStart, Marshal.SizeOf(typeof(RowAndColumn))) > WTDOrderEnd)
				{
					m_DatastreamLogger.Warn("IC Command: Invalid length.");
					sense_code = SenseErrorCode.PrematureDSTerm;
				}
				else
				{
					if (WTDOrderAt.VariableArea.PlaceCursor.Col < 1 || WTDOrderAt.VariableArea.PlaceCursor.Col > m_Client.Columns || WTDOrderAt.VariableArea.PlaceCursor.Row < 1 || WTDOrderAt.VariableArea.PlaceCursor.Row > m_Client.Rows)
					{
						m_DatastreamLogger.Warn("IC Command: Index out of range.");
						sense_code = SenseErrorCode.InvalidRowCol;
					}
					else
					{
						// E.g. row 2 column 1 on 80 columns is 80; the address becomes both the
						// master insert cursor and the one cmd_proc applies after error writes, a
						// prior Move Cursor is dropped and home search is turned off so wcc2 keeps
						// this cursor.
						m_iMasterICaddr = m_WTD_IC_addr = ((WTDOrderAt.VariableArea.PlaceCursor.Row - 1) * m_Client.Columns) + (WTDOrderAt.VariableArea.PlaceCursor.Col - 1);
						m_WTD_MC_addr = -1;
						WTDOrderStart = incWTDOrderAt(ref WTDOrderAt, WTDOrderStart, Marshal.SizeOf(typeof(OrderHeader)) + Marshal.SizeOf(typeof(RowAndColumn)));
						m_bFindHome = false;
						m_bInsertCursorSeen = true;
					}
				}
				return (WTDOrderAt, WTDOrderStart);
			}
		}

		/// <summary>
		/// Checks the length of the buffer against requiredLength.
		/// </summary>
		/// <param name="buffIterator">The start of buffer.</param>
		/// <param name="endBuffIterator">The end of buffer.</param>
		/// <param name="RequiredLength">Length of the required.</param>
		private bool checkLength(BufferIterator<byte> buffIterator, BufferIterator<byte> endBuffIterator, int RequiredLength)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Compares positions: at position 10 with the end at 14 a requirement of 4 passes
				// and 5 fails.
				return buffIterator.Position + RequiredLength <= endBuffIterator.Position;
			}
		}

		/// <summary>
		/// Sends the AID with the cursor location (line and column).
		/// </summary>
		/// <param name="code">The AID code.</param>
		/// <param name="addr">The cursor address.</param>
		protected override void sendAIDaddr(byte code, int addr)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// The cursor goes out as 1-based row and column followed by the AID byte, e.g.
				// address 85 on 80 columns is row 2, column 6; the bytes are only queued here.
				byte[] cursorLocation = new byte[3];
				cursorLocation[0] = (byte)(addr / m_Client.Columns + 1);
				cursorLocation[1] = (byte)(addr % m_Client.Columns + 1);
				cursorLocation[2] = code;
				putBuffer(cursorLocation, 3);
			}
		}

		/// <summary>
		/// Sends the AID to the host.
		/// </summary>
		/// <param name="code">The AID code.</param>
		protected override void sendaid(byte code)
		{
			bool errorOccurred = false;

			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				byte[] tempScreen = new byte[132];

				// boolean that was set with sysreq is still set, do we clear it now?
				if (m_bSysReqState)
				{
					// set cursor back to orig
					SetCursor((m_bSysReqState == true ? 1 : 0) - 1);
					m_bSysReqSaveBusy = false;
					m_bSysReqState = false;

					// combine error boxes together

					if (code == 0xf1)
					{
						// For 0xf1 the error-line text between the first and last column is
						// collected (78 cells on 80 columns), trailing nulls trimmed and inner
						// nulls turned into 0x40, then sent as special record 4 after the error
						// line is restored.
						m_screen.CopyTo(tempScreen, FftGetErrLinePos() + 1, m_Client.Columns - 2);
						int i = m_Client.Columns - 2;
						while (i > 0 && tempScreen[i - 1] == 0)
							i--;
						for (int j = 0; j < i; j++)
						{
							if (tempScreen[j] == 0)
								tempScreen[j] = 0x40;
						}
						RestoreErrorLine(false);
						sendSpecialRecord((byte)4, tempScreen, i);
					}
					else
					{
						const string temp = "0006";

						// Any other key shows a fixed code behind a 0x22 indicator on the error
						// line, blanks the rest, sets pre-help error state and stores the four
						// code cells, so the nested ProcessKey(_HELP) reaches KeyHelp's error
						// branch and sends them.
						m_iWritepos = FftGetErrLinePos();

						// position non-dismissable indicator
						m_screen[m_iWritepos] = 0x22;

						if (m_bSysErr == false && m_bPreHelpErrorState == false)
						{
							m_screen.CopyTo(m_errorLineData, m_iWritepos, m_Client.Columns);
						}

						EBCDICTranscoder transcoder = EBCDICTranscoders.Instance.Transcoder(m_Client.HostCodePage);
						for (int i = 0; i < temp.Length; i++)
							m_screen[m_iWritepos + 1 + i] = (byte)(transcoder.UtoE((ushort)temp[i], ref errorOccurred));

						for (int i = temp.Length; i < m_Client.Columns - 1; i++)
							m_screen[m_iWritepos + 1 + i] = 0x40;

						m_bPreHelpErrorState = true;
						m_screen.CopyTo(m_SystemErrorCode, m_iWritepos + 1, 4);

						ProcessKey((int)AIDs._HELP);

						m_bSysErr = true;
						m_bOIAUpdated = true;
					}
				}
				else
				{
					// Nothing is sent unless every field check passes; on failure allFieldsOK has
					// already moved the cursor and reported the error.
					if (allFieldsOK())
					{
						m_ucAid = code;

						m_bOIAUpdated = true;
						SetIsBusy(true);
						m_bActiveField = false;
						m_bInsert = false;

						// The pending read command picks the sendmodified flags: one set for Read
						// Buffer, another for Read Input Fields and Read Modified Fields, and a
						// default when no read is pending.
						int currentCommand = getLastReadCommand();
						switch (currentCommand)
						{
							case (int)WTDCommandsFor5250.ReadBuffer:
								sendmodified(true, true, false, false);
								break;
							case (int)WTDCommandsFor5250.ReadInputFieldsAndImmediate:
							case (int)WTDCommandsFor5250.ReadModifiedFields:
								sendmodified(false, false, true, true);
								break;
							default:
								sendmodified(false, true, true, true);
								break;
						}

						// Check control characters from last WTD command.
						wcc1(m_cLastReadCCbyte1);
						wcc2(m_cLastReadCCbyte2);

						// Reset the command.
						setLastReadCommand(0);
					}
				}
			}
		}

		/// <summary>
		/// Determines whether send fields is needed.
		/// </summary>
		protected override bool needSendFields()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Fields are sent for AID 0 and the listed codes, or whenever bPFDontSendData
				// returns false for the AID.
				if (m_ucAid == 0 || m_ucAid == 0xf5 ||
						m_ucAid == 0xf4 || m_ucAid == 0x50 ||
						m_ucAid == 0xf1 || m_ucAid == 0x3f ||
						!bPFDontSendData(m_ucAid))
					return true;
				return false;
			}
		}

		/// <summary>
		/// Sends the data within a given field.
		/// </summary>
		/// <param name="f">The field index.</param>
		/// <param name="convNulls">if set to <c>true</c> convert the nulls in the field.</param>
		/// <param name="stripNulls">if set to <c>true</c> strips the nulls in the field.</param>
		/// <param name="sendSBA">if set to <c>true</c> sends the Structured Buffer Addressing (SBA) code.</param>
		protected override void sendfield(int f, bool convNulls, bool stripNulls, bool sendSBA)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				FieldFormatWordStruct suff;
				// pos starts on the attribute cell so sendBuffAddr addresses the first data cell,
				// then moves onto that cell.
				int pos = m_fft.FieldStart(f) - 1;
				if (sendSBA)
					// only send start of data area if sba is true
					sendBuffAddr(pos);
				pos++;

				suff = m_fft.FFW(f);
				int fPos = m_fft.FieldEnd(f) - 1;

				// Magnetic stripe: a 0x60 in the last cell gives the previous cell zone 0xD, and
				// the last cell itself is never sent.
				switch (suff.FieldShiftEdit)
				{
					// don't send (-) sign
					case (uint)FieldShiftEditCodes.MagneticStripe:
						if (m_screen[fPos] == 0x60)
							m_screen[PrevPos(fPos)] = (ushort)((m_screen[PrevPos(fPos)] & 0xf) | 0xD0); // negative
						fPos = PrevPos(fPos);
						break;
				}

				const byte c = 16;

				// Unicode fields go out as byte 16 and a big-endian byte count twice the cell
				// count, e.g. 10 cells give 0x10, 0x00, 0x14.
				if (m_screen.IsUnicodeData(pos))
				{
					int len = fPos - pos + 1;
					int nlen = len * 2;

					byte[] attrstr = { c, HIBYTE((ushort)nlen), LOBYTE((ushort)nlen) };
					putBuffer(attrstr, 3);
					if (convNulls)
					{
						putcnvnull(pos, len, true);
					}
					else
					{
						sendscr(pos, len, true, false);
					}
					return;
				}

				// Non-transparent fields with stripNulls drop trailing nulls; an all-null field
				// sends nothing beyond the optional address.
				if (!transparentData(f))
					if (stripNulls)
						while (m_screen[fPos] == 0)
						{
							if (fPos == pos)
								return;
							fPos = PrevPos(fPos);
						}

				// Transparent fields always send their full width as stored, ignoring convNulls.
				if (!transparentData(f))
				{
					if (convNulls)
						putcnvnull(pos, fPos - pos + 1);
					else
						sendscr(pos, fPos - pos + 1, false, false);
				}
				else
				{
					sendscr(pos, fPos - pos + 1, false, false);
				}
			}
		}

		/// <summary>
		/// Sends the buffer address in line,column orientation.
		/// </summary>
		/// <param name="addr">The address.</param>
		protected override void sendBuffAddr(int addr)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Addresses one past addr because callers pass the attribute cell: addr 79 on 80
				// columns gives row 2, column 1, the first data cell of a field whose attribute
				// ends row 1.
				byte[] attrstr = { 0x11, (byte)((addr + 1) / m_Client.Columns + 1), (byte)((addr + 1) % m_Client.Columns + 1) };
				putBuffer(attrstr, 3);
			}
		}

		/// <summary>
		/// Determines whether all fields are OK, also posts error conditions.
		/// </summary>
		private bool allFieldsOK()
		{
			FieldFormatWordStruct FFW;
			int i;
			bool returnval;

			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				returnval = true;
				// The field under the cursor is checked only while active: blank- and zero-fill
				// fields pass, and a mandatory-fill field passes when completely empty or
				// completely filled, else error 0x14.
				i = cursfield(-1);
				if ((i != -1 && m_bActiveField))
				{
					FFW = m_fft.FFW(i);
					switch (FFW.RightAdjFill)
					{
						case (int)FieldRightAdjFillCodes.RightAAndFillWithBlanks:
						case (int)FieldRightAdjFillCodes.RightANumZero:
							break;
						case (int)FieldRightAdjFillCodes.MandatoryFill:
							int iStart = m_fft.FieldStart(i);
							int iEnd = m_fft.FieldEnd(i) - 1;

							// Magnetic stripe fields leave their final sign cell out of the fill
							// check.
							if (FFW.FieldShiftEdit == (uint)FieldShiftEditCodes.MagneticStripe)
								iEnd--;

							bool isEmpty = true;
							for (int j = iStart; j <= iEnd; j = NextPos(j))
							{
								if (m_screen[j] != 0)
								{
									isEmpty = false;
									break;
								}
							}

							// Only check mandatory fill if the field is not empty
							if (!isEmpty)
							{
								for (int j = iStart; j <= iEnd; j = NextPos(j))
								{
									if (m_screen[j] == 0)
									{
										returnval = false;
										m_bSysErr = false;
										key_err(0x14);
										break;
									}
								}
							}
							break;
					}
					// A passing check cancels any pending double field exit.
					if (returnval)
						m_bAwaitingFieldExit = false;
				}

				// Then, only when the master MDT reports a modified field, every field is checked
				// in sequence order; the first failure places the cursor at that field, reports
				// the error and stops the scan.
				if (returnval && m_fft.MasterMDT())
				{
					i = FftGetFirstSequenceFld();
					while (i != -1)
					{
						{
							FFW = m_fft.FFW(i);
							// A non-bypass mandatory-enter field that is still unmodified fails
							// with error 0x7.
							if ((FFW.Bypass == 0 && FFW.MandatoryEnter == (uint)MandatoryTriState.Mandatory &&
									FFW.ModifiedDataTag == (uint)ModifiedTriState.NotModified))
							{
								// Required field isn't set
								newCursor(m_fft.FieldStart(i));
								m_bSysErr = returnval = false;
								key_err(0x7);
								break;
							}

							// A non-bypass mandatory-fill field must pass checkMandatoryFill, else
							// error 0x14.
							if (FFW.Bypass == 0 &&
									FFW.RightAdjFill == (uint)FieldRightAdjFillCodes.MandatoryFill)
							{
								// Check for fills
								ushort start = (ushort)m_fft.FieldStart(i), end = (ushort)(m_fft.FieldEnd(i) - 1);

								if (FFW.FieldShiftEdit == (uint)FieldShiftEditCodes.MagneticStripe)
									end--;

								if (!checkMandatoryFill(start, end))
								{
									// Mandatory field isn't filled completely.
									newCursor(m_fft.FieldStart(i));
									returnval = false;
									key_err(0x14);
									break;
								}
							}

							int j = 0;
							ushort FCW;
							// Control words are read until a raw value of 0: 0xB1A0 asks for a
							// modulus-10 check and 0xB140 for modulus 11, both failing with error
							// 0x15.
							do
							{
								FCW = (ushort)m_fft.FCW(i, j).RawValue;

								switch (FCW)
								{
									case 0xB1A0:
										if (modCheck(i, 10) == false)
										{
											// mod 10 check failed, post error, set cursor and continue
											newCursor(m_fft.FieldStart(i));
											key_err(0x15);
											returnval = false;
										}
										break;

									case 0xB140:
										if (modCheck(i, 11) == false)
										{
											newCursor(m_fft.FieldStart(i));
											key_err(0x15);
											returnval = false;
										}
										break;
								}
								j++;
								if (returnval == false)
									break;
							}
							while (FCW != 0);
							if (returnval == false)
								break;
							i = FftGetNextSequenceFld(i);
						}
					}
				}
				return returnval;
			}
		}

		/// <summary>
		/// Does a modulus check.
		/// </summary>
		/// <param name="iCursor">The screen cursor.</param>
		/// <param name="iMod">The modulus divisor.</param>
		private bool modCheck(int iCursor, int iMod)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				int i;
				int iNum;
				int iEnd;
				int iMultiplier = 1;
				bool bNull = false;
				int iModSum = 0;

				// Walks the field from its last cell to its first; a 0x1C cell stops the walk and
				// makes the check pass.
				iEnd = m_fft.FieldEnd(iCursor) - 1;
				for (i = m_fft.FieldStart(iCursor), iNum = iEnd; iNum >= i; iNum--)
				{
					if (m_screen[iNum] == 0x1C)
					{
						bNull = true;
						break;
					}
					else
					{
						// Only a low nibble below 10 counts; at weight 2 a digit above 4 has 9
						// subtracted so its doubled value is counted as a digit sum, e.g. 7
						// doubled is 14, counted as 5.
						int value = m_screen[iNum] & 0xf;
						if (value < 10)
						{
							if (iMultiplier == 2 && value > 4)
								iModSum -= 9;
							iModSum += (value * iMultiplier);
						}
					}
					// Weights advance on every cell, digit or not: modulus 11 runs 1, 2, ..., 7
					// then repeats 2 to 7, and modulus 10 alternates 1, 2.
					if (iMod == 11) /* Mod 11 */
						iMultiplier = (iMultiplier == 7) ? 2 : iMultiplier + 1;
					else /* Must be 10 - No need to check */
						iMultiplier = (iMultiplier & 1) + 1;
				}

				// E.g. modulus 10 on digits 1 8: 8 times 1 plus 1 times 2 is 10, divisible, so the
				// check passes.
				if ((iModSum % iMod) == 0)
					bNull = true;
				return bNull;
			}
		}

		/// <summary>
		/// Nulls the non-bypassed fields.
		/// </summary>
		/// <param name="bMDT">Set to false to null all fields.  Set to true to only null MDT'd fields.</param>
		private void nullNonBypassFields(bool bMDT)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				int i;
				FieldFormatWordStruct FFW;
				int iCount;
				// Nulls are written through writec, which moves the write position, so the
				// original position is restored at the end; with bMDT true only fields whose MDT
				// is set are nulled.
				int oldWritePos = m_iWritepos;

				iCount = m_fft.Count;
				for (i = 0; i < iCount; i++)
				{
					FFW = m_fft.FFW(i);
					if (FFW.Bypass == 0)
					{
						// clear MDT, starting at highest value index
						if (FFW.ModifiedDataTag != 0 || bMDT == false)
						{
							int iStart = m_fft.FieldStart(i);
							int iEnd = m_fft.FieldEnd(i);
							newpos(iStart);
							for (int j = iStart; j < iEnd; j++)
							{
								writec((ushort)0);
							}
						}
					}
				}
				newpos(oldWritePos);
			}
		}

		/// <summary>
		/// Processes the WTD First Control Character:
		/// Reset MDT &amp;
		/// Execute NULL Input Field logic.
		/// </summary>
		/// <param name="ccbyte1">The first control character.</param>
		private void wcc1(byte ccbyte1)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// The top three bits of the first control byte select the action, and any nonzero
				// value also sets the pending AID to 0x60; e.g. 0xA0 gives 5, which clears MDTs on
				// non-bypass fields and nulls all of them.
				if (ccbyte1 >> 5 > 0)
					m_ucAid = 0x60;

				switch (ccbyte1 >> 5)
				{
					case 0:
						break;
					case 5:
						m_fft.ClearNonBypassMDT();
						nullNonBypassFields(false);
						break;
					case 2:
						m_fft.ClearNonBypassMDT();
						break;
					// Case 6 nulls modified fields before clearing their MDTs, since clearing
					// first would leave no field marked to null.
					case 6:
						nullNonBypassFields(true);
						m_fft.ClearNonBypassMDT();
						break;
					case 4:
						nullNonBypassFields(true);
						break;
					case 7:
						nullNonBypassFields(false);
						m_fft.ClearAllMDT();
						break;
					case 3:
						m_fft.ClearAllMDT();
						break;
				}
			}
		}

		/// <summary>
		/// Processes some parts of WTD Second Control Character:
		/// Set Controller Busy &amp;
		/// Sound Bell.
		/// </summary>
		/// <param name="ccbyte2">The second control character.</param>
		private void wcc2(byte ccbyte2)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				bool bLockKeyboard = false;
				int newMasterICaddr;
				bool bNoHome = false;

				ControlCharacter_t wcc2 = new ControlCharacter_t { RawValue = ccbyte2 };

				if (wcc2.NoHome)
				{
					bNoHome = true;
				}
				// bLockKeyboard records that the keyboard was busy on entry, the only case in
				// which the cursor may be homed; the busy state is cleared unless a pre-help error
				// is pending.
				if (wcc2.UnlockKbd_ResetAid)
				{
					if (isBusy())
						bLockKeyboard = true;
					// Reset the AID and allow the keyboard to be used
					if (m_bPreHelpErrorState == false && isBusy())
					{
						m_bOIAUpdated = true;
						SetIsBusy(false);
						m_bSysReqSaveBusy = false;
					}
				}

				// Cursor choice: a Move Cursor address from this write wins; else, when the
				// keyboard was busy and no-home is clear, the first input field start (0 without
				// input fields) if home search is on, or the master insert cursor; otherwise the
				// cursor stays.
				if (m_WTD_MC_addr != -1)
					newMasterICaddr = m_WTD_MC_addr;
				else if (bLockKeyboard && !bNoHome)
					// set I-Cursor to first input field
					if (m_bFindHome)
					{
						int index = m_fft.FirstInputField();
						newMasterICaddr = (index != -1) ? m_fft.FieldStart(index) : 0;
						m_iMasterICaddr = newMasterICaddr;
					}
					else
						newMasterICaddr = m_iMasterICaddr;
				else
					newMasterICaddr = getCursor();

				newCursor(newMasterICaddr);

				if (wcc2.SoundAlarm) OnKeyAlarm(KeyAlarmType.Exclamation);
				if (wcc2.ResetMessageWaiting)
				{
					m_bMsgWait = false;
					m_bOIAUpdated = true;
				}
				// If both message-waiting bits are set, set is applied last and wins.
				if (wcc2.SetMessageWaiting)
				{
					m_bMsgWait = true;
					m_bOIAUpdated = true;
				}
			}
		}

		/// <summary>
		/// Prepares the "Response" command header and sends it to the host.
		/// </summary>
		private void sendResponse()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				S5250DataStreamHeader workHeader = m_s5250Pass;

				// Batch mode sends only a webFacingHeader with network-order fields sized from the
				// pending count plus 16; the pending bytes are neither sent nor reset here.
				if (m_Client.Connection.UseBatchMode)
				{
					webFacingHeader dsp;
					dsp.length = NetworkHelper.HostToNetworkOrder(m_iDSPTBuffLoc + 16);
					dsp.protocolByte = 31;
					dsp.dsOffset = NetworkHelper.HostToNetworkOrder(15);
					dsp.paramCount = NetworkHelper.HostToNetworkOrder(3);
					dsp.opcode = workHeader.Opcode;
					dsp.flags1 = 0;
					dsp.flags2 = 0;
					dsp.codepage = NetworkHelper.HostToNetworkOrder(m_Client.HostCodePage);
					dsp.flags1 = (byte)(dsp.flags1 & 0x38);
					dsp.flags2 = (byte)(dsp.flags2 & 0x7f);

					byte[] result = ixrinia.Utilities.MarshalHelper.RawSerialize(dsp);
					SendToClient(result, result.Length);
				}
				else
				{
					// TCP/IP response
					workHeader.TotalLengthHigh = 0;
					workHeader.TotalLengthLow = 10;
					// Only respond for the expected GDS record types
					if (workHeader.SNAGDSType1 != 0x12 && workHeader.SNAGDSType2 != 0xA0)
						return;

					workHeader.MiscFlags1 = 0;
					workHeader.MiscFlags2 = 0;
					// Flags1 keeps only bits 0x38 and Flags2 drops bit 0x80, the same masking
					// sendTelnetEndRecord uses.
					workHeader.Flags1 = (byte)(workHeader.Flags1 & 0x38);
					workHeader.Flags2 = (byte)(workHeader.Flags2 & 0x7f);

					byte[] result = ixrinia.Utilities.MarshalHelper.RawSerialize(workHeader);
					SendToClient(result, 10);
				}
				m_Client.Flush();
			}
		}

		/// <summary>
		/// Sends the definitions of the fields in the format table.
		/// </summary>
		private void sendFieldDefinitions()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				int i;
				int j;
				FieldFormatWordStruct FFW;
				FieldControlWordStruct FCW;
				byte[] cursorLocation = new byte[3], attrstr = new byte[2];
				byte[] ATTRStructOh = new byte[] { 0x1d };

				cursorLocation[0] = 0x11;
				int pos;

				// For each field in sequence order: 0x11 with the attribute cell's row and column,
				// 0x1D, the FFW if present, all control words, the attribute and a big-endian
				// length, e.g. 300 as 0x01 0x2C.
				for (i = FftGetFirstSequenceFld(); i != -1; i = FftGetNextSequenceFld(i))
				{
					pos = m_fft.FieldStart(i) - 1;
					// A field starting at 0 gives pos -1, sent as row 1, column 0; anything lower
					// stops the output.
					if (pos < -1)
						return; // breakout if attrib position is invalid
					cursorLocation[1] = (byte)(pos < 0 ? 1 : pos / m_Client.Columns + 1);
					cursorLocation[2] = (byte)(pos < 0 ? 0 : pos % m_Client.Columns + 1);
					putBuffer(cursorLocation, 3);

					putBuffer(ATTRStructOh[0]);

					FFW = m_fft.FFW(i);
					if (FFW.codeid == (uint)FieldControlWordTypes.FieldFormat)
						putBuffer(FFW);

					j = 0;
					FCW = m_fft.FCW(i, j);
					while (FCW.codeid == (uint)FieldControlWordTypes.FieldControl)
					{
						putBuffer(FCW);
						j++;
						FCW = m_fft.FCW(i, j);
					}

					// Use attrib unless its null, then use from FFT
					byte bAttr;
					// A screen value from 32 to 63 is an attribute and is preferred over the one
					// stored in the table.
					if (pos >= 0 && m_screen[pos] >= 32 && m_screen[pos] <= 63)
						bAttr = (byte)m_screen[pos];
					else
						bAttr = m_fft.FieldAttr(i);

					putBuffer(bAttr);

					ushort uLen = (ushort)m_fft.FieldLength(i);
					attrstr[0] = (byte)(uLen / 256);
					attrstr[1] = (byte)(uLen % 256);
					putBuffer(attrstr, 2);
				}
			}
		}

		/// <summary>
		/// Sends the screen for a SAVE_SCREEN AID.
		/// </summary>
		private void sendSaveScreen()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Builds one record describing the whole display: a preamble chosen by screen
				// height, state bits, the format header and field definitions, the cursor orders,
				// the screen, the pending read and any saved error line.
				byte[] ATTRBars = { 0x04, 0x12 };
				byte[] attrstr = { 0x04, 0x20, 0x00 };
				byte[] noEAB = { 0x04, 0x40 };
				byte[] NoAttState = { 0x04, 0x00, 0x00, 0x00 };
				byte[] AttState = { 0x04, 0x11, 0x00, 0x00 };
				byte[] FMTProtect = { 0x14, 0x00, 0x00 };
				byte[] ICCmd = { 0x13, 0x00, 0x00 };
				byte[] BufferAddress = { 0x11, 0x01, 0x01 };
				byte[] HeaderStruct = { 0x01, (byte)Marshal.SizeOf(typeof(FTHead)) };
				byte[] ATTRStructOh = { 0x04, 0x21 };
				FTHead pFTHeader = new FTHead();

				putBuffer(ATTRBars, ATTRBars.Length);
				if (m_Client.Rows <= 24)
					putBuffer(noEAB, noEAB.Length);
				else
					putBuffer(attrstr, attrstr.Length);

				// Bit 0x40 is always set; 0x08 is added only when the keyboard is not busy and
				// system request has not saved it busy.
				AttState[3] = 0x00;
				if (m_bSysReqSaveBusy == false && isBusy() == false)
					AttState[3] |= 0x08;
				AttState[3] |= 0x40;
				putBuffer(AttState, AttState.Length);

				putBuffer(HeaderStruct, HeaderStruct.Length);
				// Record is variable length, based on field counts
				FftGetHeader(ref pFTHeader, Marshal.SizeOf(typeof(FTHead)));

				this.putBuffer(pFTHeader);
				sendFieldDefinitions();

				// The insert cursor order is included only when an IC order fixed the cursor.
				if (m_bFindHome == false)
				{
					ICCmd[1] = (byte)(m_iMasterICaddr / m_Client.Columns + 1);
					ICCmd[2] = (byte)(m_iMasterICaddr % m_Client.Columns + 1);
					putBuffer(ICCmd, ICCmd.Length);
				}
				// No defined cursor, either none or first field
				FMTProtect[1] = (byte)(getCursor() / m_Client.Columns + 1);
				FMTProtect[2] = (byte)(getCursor() % m_Client.Columns + 1);
				putBuffer(FMTProtect, FMTProtect.Length);
				putBuffer(BufferAddress, BufferAddress.Length);

				byte[] tempScreen = new byte[132];
				// The error line is captured before RestoreErrorLine, so the screen sent holds the
				// restored line while the captured error text follows at the end.
				if (m_bSysErr || m_bPreHelpErrorState)
				{
					// We need to check to see if the host is writting to
					// the postive response bit in the error line.
					m_screen.CopyTo(tempScreen, FftGetErrLinePos(), m_Client.Columns);
					RestoreErrorLine();
				}

				sendscr(0, m_Client.ScreenSize, false, false);
				// The pending read command and its control bytes follow the screen so the read can
				// be set up again.
				if (getLastReadCommand() != 0)
				{
					NoAttState[1] = (byte)getLastReadCommand();
					NoAttState[2] = m_cLastReadCCbyte1;
					NoAttState[3] = m_cLastReadCCbyte2;
					putBuffer(NoAttState, NoAttState.Length);
				}

				if (m_bSysErr || m_bPreHelpErrorState)
				{
					// Have an error to restore, save error line
					ushort[] screenImage = m_screen.ScreenImage;

					// Only the first Columns bytes of the capture are sent, after the 0x04 0x21
					// prefix.
					byte[] temp = new byte[m_Client.Columns];

					for (int j = 0; j < m_Client.Columns; j++)
						temp[j] = tempScreen[j];

					putBuffer(ATTRStructOh, ATTRStructOh.Length);
					putBuffer(temp, m_Client.Columns);
				}

				// Finished processing save screen, send to client
				sendEndRecord(0);
			}
		}

		/// <summary>
		/// Sets the end of the input field followed by an *FM (EW/EWA/EWU/WSF only).
		/// </summary>
		private bool SetFieldEndAttributes(bool terminateAllEntryFields)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Check if no fields - Always send data back to client
				if (m_fft.Count == 0)
					return true;

				int i;
				int iFieldStart;
				int lastByte;
				int oldWritePos;
				int iField = 0;
				FieldFormatTable localFFT = m_fft;

				// Walks the fields through NextField until it returns a negative index.
				while (iField >= 0)
				{
					iFieldStart = localFFT[iField].Start;
					// lastByte is the cell just after the field data; fields ending at the screen
					// end are left alone.
					lastByte = localFFT[iField].Start + localFFT[iField].Length;

					// Check for EOB range
					if (lastByte < m_Client.ScreenSize)
					{
						// Bypass fields, and every field when terminateAllEntryFields is false,
						// are skipped when that cell already holds something other than null or
						// 0x40.
						if (localFFT[iField].Ffw.IsBypass || !terminateAllEntryFields)
						{
							if (m_screen[lastByte] != 0 && m_screen[lastByte] != 0x40)
							{
								iField = localFFT.NextField(iFieldStart + 1);
								continue;
							}
						}

						// Scans back from lastByte: an attribute on the way means the field is
						// already delimited and nothing is written, while Unicode data jumps
						// straight to the field start.
						i = lastByte;
						while (i > 0 && i > iFieldStart)
						{
							// If the current position is Uncoded data...
							if (m_screen.IsUnicodeData(i))
							{
								// ..just fill till the start of the field.
								i = iFieldStart;
								break;
							}
							else
							{
								// If this is an attribute, then the end of the field is hit.
								if (m_screen[i] >= 32 && m_screen[i] <= 63)
									break;
							}
							i--;
						}

						// If the attribute is adjcacent to the begining of the field, it's
						// already delimited - Don't set the FM
						if (i == iFieldStart)
						{
							// First position is attrib - No data
							if (m_screen[i - 1] < 32 || m_screen[i - 1] > 63)
							{
								iField = localFFT.NextField(iFieldStart + 1);
								continue;
							}
							// When the scan reaches the start and the cell before it is an
							// attribute, 0x20 is written at lastByte as end marker, except in a
							// magnetic stripe field whose next cell holds data; the write position
							// is restored afterwards.
							if (localFFT[iField].Ffw.FieldShiftEdit != FieldShiftEditCodes.MagneticStripe || m_screen[lastByte] == 0x40 || m_screen[lastByte] == 0)
							{
								// Special case to terminate field
								oldWritePos = m_iWritepos;
								newpos(lastByte);
								writec((ushort)0x20);
								newpos(oldWritePos);
							}
						}
					}
					iField = localFFT.NextField(iFieldStart + 1);
				}

				return true;
			}
		}

		/// <summary>
		/// Send an end of record (EOR) to the host.
		/// </summary>
		/// <param name="SetErrorFlag">Sets the error flag.</param>
		private void sendEndRecord(int SetErrorFlag)
		{
			// Any nonzero value sets the error flag.
			sendEndRecord(SetErrorFlag != 0);
		}

		protected override void sendEndRecord(bool SetErrorFlag)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Picks the framing by connection mode; both variants send the queued bytes and
				// reset the pending count when they send.
				if (m_Client.Connection.UseBatchMode)
					sendBatchEndRecord(SetErrorFlag);
				else
					sendTelnetEndRecord(SetErrorFlag);
			}
		}

		/// <summary>
		/// Send a iSeries Access Batch end of record (EOR) to the host.
		/// </summary>
		/// <param name="SetErrorFlag">Sets the error flag.</param>
		private void sendBatchEndRecord(bool SetErrorFlag)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				webFacingHeader dsp;
				// The length covers the pending bytes plus 16 in network order, and the opcode is
				// fixed to 0xF3, while sendResponse echoes the request's opcode.
				dsp.length = NetworkHelper.HostToNetworkOrder(m_iDSPTBuffLoc + 16);
				dsp.protocolByte = 31;
				dsp.dsOffset = NetworkHelper.HostToNetworkOrder(15);
				dsp.paramCount = NetworkHelper.HostToNetworkOrder(3);
				dsp.opcode = 0xF3;
				dsp.flags1 = 0;
				dsp.flags2 = 0;
				dsp.codepage = NetworkHelper.HostToNetworkOrder(m_Client.HostCodePage);

				// The finally block resets the pending count even if sending throws, so the next
				// record starts empty.
				try
				{
					byte[] result = ixrinia.Utilities.MarshalHelper.RawSerialize(dsp);
					SendToClient(result, result.Length);
					SendToClient(m_DSPTBuff, m_iDSPTBuffLoc);
					m_Client.Flush();
				}
				finally
				{
					m_iDSPTBuffLoc = 0;
				}
			}
		}

		/// <summary>
		/// Send a TN5250 end of record (EOR) to the host.
		/// </summary>
		/// <param name="SetErrorFlag">Sets the error flag.</param>
		private void sendTelnetEndRecord(bool SetErrorFlag)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// The header length counts its own 10 bytes plus the pending data: 300 pending
				// bytes give 310, high byte 0x01 and low byte 0x36.
				m_s5250Pass.TotalLengthHigh = (byte)((((m_iDSPTBuffLoc + 10) >> 8) & 0xff));
				m_s5250Pass.TotalLengthLow = (byte)((m_iDSPTBuffLoc + 10) & 0xff);
				// This return comes before the try block, so the pending count keeps its value.
				if (m_s5250Pass.SNAGDSType1 != 0x12 && m_s5250Pass.SNAGDSType2 != 0xA0)
					return;
				m_s5250Pass.MiscFlags1 = 0;
				m_s5250Pass.MiscFlags2 = 0;
				m_s5250Pass.Flags1 = (byte)(m_s5250Pass.Flags1 & 0x38);
				if (SetErrorFlag)
				{
					// The error flag is bit 0x80 of Flags1, added after the 0x38 mask.
					m_s5250Pass.Flags1 = (byte)(m_s5250Pass.Flags1 | 0x80);
				}
				m_s5250Pass.Flags2 = (byte)(m_s5250Pass.Flags2 & 0x7f);

				try
				{
					byte[] result = MarshalHelper.RawSerialize(m_s5250Pass);
					SendToClient(result, 10);
					SendToClient(m_DSPTBuff, m_iDSPTBuffLoc);
					m_Client.Flush();
				}
				finally
				{
					m_iDSPTBuffLoc = 0;
				}
			}
		}

		/// <summary>
		/// Returns a value that represents the terminal type string that will be sent when negotiating connections.
		/// </summary>
		/// <returns>
		/// A value that represents the terminal type string that will be sent when negotiating connections.
		/// </returns>
		public override string getTerminalType()
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// A DBCS host code page overrides the screen-size choice.
				if (CodePage.IsDbcsECP(m_Client.HostCodePage))
					return TerminalTypeDbcs5250Name;
				return m_Client.CouldBe27x132 ? TerminalType27x1325250Name : TerminalType24x805250Name;
			}
		}

		/// <summary>
		/// Increment Pointers.
		/// </summary>
		/// <param name="bufferIterator">The buffer iterator.</param>
		/// <param name="len">The length.</param>
		private DS5250 incDat(ref BufferIterator<byte> bufferIterator, int len)
		{
			using (HostDataStream.Lock _ = new HostDataStream.Lock(this))
			{
				// Advances the caller's iterator in place and wraps a copy, so later moves of that
				// iterator do not shift the returned view.
				bufferIterator += len;

				return new DS5250(bufferIterator.Clone());
			}
		}

		public struct RollParm
		{
			private BitVector32 NumValue { get; }

			public int RollLength { get { return NumValue[RollParmHelper.RollLengthSection]; } }
			public int Reserved { get { return NumValue[RollParmHelper.ReservedSection]; } }
			public int RollDown { get { return NumValue[RollParmHelper.RollDownSection]; } }
			public int TopLine { get { return NumValue[RollParmHelper.TopLineSection]; } }
			public int BottomLine { get { return NumValue[RollParmHelper.BottomLineSection]; } }

			public RollParm(byte[] rawValue)
			{
				// Fewer than three bytes cannot fill all sections and are rejected.
				if (rawValue.Length < 3)
					throw new ArgumentException("Invalid RollParm data");

				int val = rawValue[2] << 16 /*High order*/;
				val |= rawValue[1] << 8;
				val |= rawValue[0] /*Low order*/;

				NumValue = new BitVector32(val);
			}

			/// <summary>
			/// Each section starts right above the previous one, so the maximum values 0x1F, 3, 1,
			/// 0xFF and 0xFF fix widths of 5, 2, 1, 8 and 8 bits.
			/// </summary>
			private static class RollParmHelper
			{
				public static readonly BitVector32.Section RollLengthSection = BitVector32.CreateSection(0x1F);

				public static readonly BitVector32.Section ReservedSection = BitVector32.CreateSection(3, RollLengthSection);

				public static readonly BitVector32.Section RollDownSection = BitVector32.CreateSection(1, ReservedSection);

				public static readonly BitVector32.Section TopLineSection = BitVector32.CreateSection(0xFF, RollDownSection);

				public static readonly BitVector32.Section BottomLineSection = BitVector32.CreateSection(0xFF, TopLineSection);
			}
		}

		/// <summary>
		/// Views the second control byte as eight one-bit sections chained from bit 0: set message
		/// waiting, reset message waiting, alarm, unlock keyboard and reset AID, set and reset
		/// blinking cursor, no home, and reserved bit 7; e.g. 0x08 only unlocks.
		/// </summary>
		private struct ControlCharacter_t
		{
			public byte RawValue;
			public bool SetMessageWaiting { get => BitVectorHelper.ReadSection(RawValue, ControlCharacterHelper.SetMessageWaitingSection) != 0; }
			public bool ResetMessageWaiting { get => BitVectorHelper.ReadSection(RawValue, ControlCharacterHelper.ResetMessageWaitingSection) != 0; }
			public bool SoundAlarm { get => BitVectorHelper.ReadSection(RawValue, ControlCharacterHelper.SoundAlarmSection) != 0; }
			public bool UnlockKbd_ResetAid { get => BitVectorHelper.ReadSection(RawValue, ControlCharacterHelper.UnlockKbd_ResetAidSection) != 0; }
			public bool SetBlinkingCursor { get => BitVectorHelper.ReadSection(RawValue, ControlCharacterHelper.SetBlinkingCursorSection) != 0; }
			public bool ResetBlinkingCursor { get => BitVectorHelper.ReadSection(RawValue, ControlCharacterHelper.ResetBlinkingCursorSection) != 0; }
			public bool NoHome { get => BitVectorHelper.ReadSection(RawValue, ControlCharacterHelper.NoHomeSection) != 0; }
			public bool Reserved2 { get => BitVectorHelper.ReadSection(RawValue, ControlCharacterHelper.Reserved2Section) != 0; }

			private static class ControlCharacterHelper
			{
				public static readonly BitVector32.Section SetMessageWaitingSection = BitVector32.CreateSection(1);

				public static readonly BitVector32.Section ResetMessageWaitingSection = BitVector32.CreateSection(1, SetMessageWaitingSection);

				public static readonly BitVector32.Section SoundAlarmSection = BitVector32.CreateSection(1, ResetMessageWaitingSection);

				public static readonly BitVector32.Section UnlockKbd_ResetAidSection = BitVector32.CreateSection(1, SoundAlarmSection);

				public static readonly BitVector32.Section SetBlinkingCursorSection = BitVector32.CreateSection(1, UnlockKbd_ResetAidSection);

				public static readonly BitVector32.Section ResetBlinkingCursorSection = BitVector32.CreateSection(1, SetBlinkingCursorSection);

				public static readonly BitVector32.Section NoHomeSection = BitVector32.CreateSection(1, ResetBlinkingCursorSection);

				public static readonly BitVector32.Section Reserved2Section = BitVector32.CreateSection(1, NoHomeSection);
			}
		}
	}
}
