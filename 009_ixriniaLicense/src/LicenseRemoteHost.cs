/*
 * Obtains a product license from a host through one telnet client. GetHostLicenseAsync can first
 * connect to the sign-on port to change the password. It then connects to the central port, signs
 * on, exchanges attributes and requests the license and its information, returning the expiry text
 * and the usage limit. Every request is a packed 20-byte Header followed by one of the nested
 * template structs, serialized with MarshalHelper.RawSerialize and sent through SendReceiveAsync
 * into a 1024-byte reply buffer; most replies are then shifted two bytes later before return codes
 * are read at fixed offsets. Nonzero return codes become a HostException carrying a
 * TelnetReturnCode. The instance keeps state between calls: a pending new password, plus the usage
 * limit and expiry date that GetUsageLimit and GetExpiryDate read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Utilities;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;
using ixrinia.Utilities.Logging;

namespace ixrinia.License
{
	/// <summary>
	/// Holds one TelnetTcpClient for its whole life. When a password change is pending,
	/// GetHostLicenseAsync connects it twice: to the sign-on port, closed afterwards, and then to
	/// the central port. Otherwise it connects once, to the central port, and this class leaves
	/// that connection open.
	/// </summary>
	public class LicenseRemoteHost : ILicenseRemoteHost
	{
		/// <summary>
		/// Width in bytes of every user-name field. An encoded name is cut to 10 bytes or padded
		/// with 0x40 up to 10.
		/// </summary>
		public const int UsernameSize = 10;
		/// <summary>
		/// Width of the short password field and the cut-off for choosing the short layout.
		/// StartServer picks the short form when the password string has at most 10 characters: 8
		/// characters give short, 11 give long.
		/// </summary>
		public const int PasswordSize = 10;
		/// <summary>
		/// Width of the password fields in the long layouts. Longer encoded passwords are truncated
		/// to 96 bytes.
		/// </summary>
		public const int PasswordSizeLong = 96;

		/// <summary>
		/// Single client shared by every request. Each request relies on whatever connection is
		/// current, so the call order in GetHostLicenseAsync matters.
		/// </summary>
		private readonly TelnetTcpClient m_Client;

		/// <summary>
		/// Consulted only when the connection asks for common credentials or its own credentials
		/// are incomplete.
		/// </summary>
		private readonly ICredentialsProvider m_CredentialsProvider;

		private readonly ILogger m_Logger;

		/// <summary>
		/// Pending password change, where empty means none. Set by SetNewPassword and cleared only
		/// after ChangePassword succeeds, so a failed change is tried again on the next
		/// GetHostLicenseAsync.
		/// </summary>
		private string m_NewPassword;
		private readonly Connection m_Connection;
		/// <summary>
		/// Filled by RequestLicense from the reply and stays 0 until a license request succeeds. In
		/// batch mode the Lookdirect request overwrites the value from the first request.
		/// </summary>
		private int m_UsageLimit;
		/// <summary>
		/// Filled by RequestLicenseInformation. Left unchanged when that request is skipped or
		/// returns early on an error.
		/// </summary>
		private string m_ExpiryDate;
		/// <summary>
		/// Selects the feature code sent. None skips both license requests.
		/// </summary>
		private readonly LicenseType m_LicenseType;

		/// <summary>
		/// Creates the client but does not connect; connecting happens only inside
		/// GetHostLicenseAsync.
		/// </summary>
		public LicenseRemoteHost(Connection connection, ICredentialsProvider credentialsProvider, ILoggerFactory loggerFactory, LicenseType licenseType)
		{
			m_Client = new TelnetTcpClient(loggerFactory);
			m_CredentialsProvider = credentialsProvider;
			m_Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.LicenseRemoteHost);
			m_Connection = connection;
			m_UsageLimit = 0;
			m_LicenseType = licenseType;
			m_NewPassword = string.Empty;
			m_ExpiryDate = string.Empty;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}

		/// <summary>
		/// Disposes the shared client whatever value disposing has. There is no finalizer, so the
		/// client is released only through Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			m_Client?.Dispose();
		}

		/// <summary>
		/// Only records the value. The change is carried out during the next GetHostLicenseAsync,
		/// before the license check, which then signs on with this password.
		/// </summary>
		public void SetNewPassword(string password)
		{
			m_NewPassword = password;
		}

		/// <summary>
		/// Sends the sign-on request and checks the reply. After the two-byte shift, index 22 holds
		/// received byte 20, the first byte after the 20-byte header. An error is flagged when byte
		/// 22 or 23 is nonzero; byte 23 then picks the branch and byte 25 the exact error. A
		/// flagged code at 23 other than 2 or 3 raises nothing, and the method returns normally.
		/// </summary>
		private async Task StartServer(HostServerType serverType, Credentials credentials, CancellationToken cancellationToken)
		{
			// Chooses the layout by the password's character count, not its encoded byte count.
			// Ten characters or fewer give the 34-byte short body; more give the 124-byte long
			// body.
			var response = credentials.Password.Length <= PasswordSize
				? await SendShortPassword(credentials, serverType, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)
				: await SendLongPassword(credentials, serverType, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

			// Check for any errors in result
			if (response[18 + 4] != 0 || response[18 + 5] != 0)
			{
				// primary return code
				m_Logger.DebugAPI("Start Server primary return code  ", response[18 + 5]);

				// secondary return code
				m_Logger.DebugAPI("Start Server secondary return code", response[18 + 7]);

				switch (response[18 + 5])
				{
					// Primary 2: secondary 1 maps to an encoding error, and every other secondary
					// value maps to a code-page error.
					case 0x02:
						if (response[18 + 7] == 1)
						{
							throw new HostException(TelnetReturnCode.LICE_WRONG_ENCODING);
						}

						throw new HostException(TelnetReturnCode.LICE_WRONG_CCSID);
					// Primary 3 always throws. Secondary values without their own case, such as
					// 0x0E, fall back to LICE_WRONG_PW_LEVEL.
					case 0x03:
						switch (response[18 + 7])
						{
							case 0x01:
								throw new HostException(TelnetReturnCode.LICE_EXPIRED_PW);
							case 0x02:
								throw new HostException(TelnetReturnCode.LICE_INVALID_USER);
							case 0x03:
								throw new HostException(TelnetReturnCode.LICE_INVALID_PW);
							case 0x04:
								throw new HostException(TelnetReturnCode.LICE_USER_DISABLED);
							case 0x05:
								throw new HostException(TelnetReturnCode.LICE_SIGNON_REVOKED);
							case 0x06:
								throw new HostException(TelnetReturnCode.LICE_PW_REQUIRED);
							case 0x07:
								throw new HostException(TelnetReturnCode.LICE_VERIFIED_CHANGED);
							case 0x08:
								throw new HostException(TelnetReturnCode.LICE_BAD_PWNEW);
							case 0x09:
								throw new HostException(TelnetReturnCode.LICE_TOO_MANY_PWCHG);
							case 0x0A:
								throw new HostException(TelnetReturnCode.LICE_PW_JUST_CHANGED);
							case 0x0B:
								throw new HostException(TelnetReturnCode.LICE_WRONG_PW_LEVEL);
							case 0x0C:
								throw new HostException(TelnetReturnCode.LICE_PW_TEMP_CHANGE);
							case 0x0D:
								throw new HostException(TelnetReturnCode.LICE_SEC_SVR_ERROR);
							case 0x0F:
								throw new HostException(TelnetReturnCode.LICE_PW_EXISTS);
							default:
								throw new HostException(TelnetReturnCode.LICE_WRONG_PW_LEVEL);
						}
				}
			}

		}

		/// <summary>
		/// Serializes header then body back to back, waits for the reply and returns it shifted;
		/// StartServer reads the return codes.
		/// </summary>
		private async Task<byte[]> SendShortPassword(Credentials credentials, HostServerType serverType, CancellationToken cancellationToken)
		{
			var (header, stValues) = BuildShortPasswordStructure(m_Connection, credentials, serverType);

			// Create buffer to send
			var szReply = new byte[1024];
			using (var ms = new MemoryStream())
			{
				var header1 = MarshalHelper.RawSerialize(header);
				var data1 = MarshalHelper.RawSerialize(stValues);
				ms.Write(header1, 0, header1.Length);
				ms.Write(data1, 0, data1.Length);

				var data = ms.ToArray();

				// After the reply arrives, every byte is moved two places later (Array.Copy
				// handles the overlap). Received byte k is then read at index k+2, bytes 0 and 1
				// keep their old values, and the last two bytes of the buffer are dropped. All
				// later offsets assume this shift.
				await m_Client.SendReceiveAsync(data, data.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

				// Adjust off-set (likely a bug in the unmanaged code)
				Array.Copy(szReply, 0, szReply, 2, szReply.Length - 2);
			}

			return szReply;
		}

		/// <summary>
		/// Static and needs no open connection; returns header and body ready for serialization.
		/// Header.Length counts header plus body: 20 + 34 = 54. CSId depends on the target server,
		/// while ReqId 0x7002 is the same for both. Each parameter length of 0x10 = 16 covers its
		/// own 4-byte length, 2-byte id and 10 data bytes.
		/// </summary>
		public static (Header, ServerShortPasswordTemplate) BuildShortPasswordStructure(Connection connection, Credentials credentials, HostServerType serverType)
		{
			// Create header
			var header = new Header
			{
				Length = Marshal.SizeOf(typeof(Header)) + Marshal.SizeOf(typeof(ServerShortPasswordTemplate)),
				CSId = serverType == HostServerType.CentralServer ? unchecked((short)0xE000) : unchecked((short)0xE009),
				TmpLen = 0x02,
				ReqId = 0x7002
			};

			// Create body for short password
			var stValues = new ServerShortPasswordTemplate
			{
				SndRply = 0x01,
				PwdEnc = 0x00,

				Parm1Len = 0x10,
				Parm1ID = 0x1104,
				Parm1 = Enumerable.Repeat((byte)0x40, UsernameSize).ToArray(),

				Parm2Len = 0x10,
				Parm2ID = 0x1105,
				Parm2 = Enumerable.Repeat((byte)0x40, PasswordSize).ToArray()
			};

			// Both strings are transcoded with the connection's host code page.
			var username = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, credentials.Username);
			var password = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, credentials.Password);

			// Copies up to the field width and leaves the rest as 0x40 padding. A 6-byte name
			// fills bytes 0–5 and keeps 0x40 in 6–9; a 12-byte name loses its last 2 bytes.
			Array.Copy(username, 0, stValues.Parm1, 0, Math.Min(username.Length, UsernameSize));
			Array.Copy(password, 0, stValues.Parm2, 0, Math.Min(password.Length, PasswordSize));

			return (header, stValues);
		}

		/// <summary>
		/// Same exchange as SendShortPassword, but with the long body from
		/// BuildLongPasswordStructure; the reply is shifted the same way.
		/// </summary>
		private async Task<byte[]> SendLongPassword(Credentials credentials, HostServerType serverType, CancellationToken cancellationToken)
		{
			var (header, stValues) = BuildLongPasswordStructure(m_Connection, credentials, serverType);

			// Create buffer to send
			var szReply = new byte[1024];
			using (var ms = new MemoryStream())
			{
				var header1 = MarshalHelper.RawSerialize(header);
				var data1 = MarshalHelper.RawSerialize(stValues);
				ms.Write(header1, 0, header1.Length);
				ms.Write(data1, 0, data1.Length);

				var data = ms.ToArray();

				await m_Client.SendReceiveAsync(data, data.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

				// Adjust offset (likely a bug in the unmanaged code)
				Array.Copy(szReply, 0, szReply, 2, szReply.Length - 2);
			}

			return szReply;
		}

		/// <summary>
		/// Long body: PwdEnc is 4 instead of 0, and the password parameter uses id 0x111B with the
		/// host code page ahead of a 96-byte field. Parm2Len 0x6A = 106 = 4 length + 2 id + 4 code
		/// page + 96 data. Header.Length = 20 + 124 = 144.
		/// </summary>
		public static (Header, ServerLongPasswordTemplate) BuildLongPasswordStructure(Connection connection, Credentials credentials, HostServerType serverType)
		{
			// Create header
			var header = new Header
			{
				Length = Marshal.SizeOf(typeof(Header)) + Marshal.SizeOf(typeof(ServerLongPasswordTemplate)),
				CSId = serverType == HostServerType.CentralServer ? unchecked((short)0xE000) : unchecked((short)0xE009),
				TmpLen = 0x02,
				ReqId = 0x7002
			};

			// Create body for long password
			var stValues = new ServerLongPasswordTemplate
			{
				SndRply = 0x01,
				PwdEnc = 0x04,

				Parm1Len = 0x10,
				Parm1ID = 0x1104,
				Parm1 = Enumerable.Repeat((byte)0x40, UsernameSize).ToArray(),
				Parm2Len = 0x6A,
				Parm2ID = 0x111B,
				Param2CCSID = connection.HostCodePage
			};

			var username = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, credentials.Username);
			var password = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, credentials.Password);

			Array.Copy(username, 0, stValues.Parm1, 0, Math.Min(username.Length, UsernameSize));

			// Parm2 is assigned here and filled with 96 bytes of 0x40 before the password is
			// copied in. A 20-byte password therefore leaves bytes 20–95 as padding.
			stValues.Parm2 = Enumerable.Repeat((byte)0x40, PasswordSizeLong).ToArray();
			Array.Copy(password, 0, stValues.Parm2, 0, Math.Min(password.Length, PasswordSizeLong));

			return (header, stValues);
		}

		/// <summary>
		/// Sends an attribute exchange for the chosen server and awaits the reply, but the reply's
		/// content has no effect on the result. Central uses server id 0xE000, request 0x1301 and
		/// an Ecsatemplate. Sign-on uses 0xE009, request 0x7003 and a three-parameter
		/// Signonecsatemplate.
		/// </summary>
		private async Task ExchangeAttributes(HostServerType serverType, CancellationToken cancellationToken)
		{
			// Create buffer to send
			using (var ms = new MemoryStream())
			{
				// Create header
				var header = new Header();

				if (serverType == HostServerType.CentralServer)
				{
					// Header - centralServer
					header.Length = Marshal.SizeOf(typeof(Header)) + Marshal.SizeOf(typeof(Ecsatemplate));
					header.TmpLen = (short)Marshal.SizeOf(typeof(Reqlictemplate));
					// Built from its bytes in big-endian order: E0 00 gives the same short as the
					// unchecked((short)0xE000) used in the builders.
					header.CSId = BigEndianBitConverter.ToInt16(new byte[] { 0xE0, 0x00 });
					header.ReqId = BigEndianBitConverter.ToInt16(new byte[] { 0x13, 0x01 });

					// ChainId, DSLevel and the three function levels stay zero; only the client
					// code page and version are set.
					var body = new Ecsatemplate
					{
						ClientCCSID = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x01, 0xb5 }),
						ClientVer = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x03, 0x01, 0x00 })
					};

					var header1 = MarshalHelper.RawSerialize(header);
					var data1 = MarshalHelper.RawSerialize(body);

					ms.Write(header1, 0, header1.Length);
					ms.Write(data1, 0, data1.Length);
				}
				else
				{
					// Header - signonServer
					header.Length = Marshal.SizeOf(typeof(Header)) + Marshal.SizeOf(typeof(Signonecsatemplate));
					header.TmpLen = (short)Marshal.SizeOf(typeof(Reqlictemplate));
					header.CSId = BigEndianBitConverter.ToInt16(new byte[] { 0xE0, 0x09 });
					header.ReqId = BigEndianBitConverter.ToInt16(new byte[] { 0x70, 0x03 });

					// Each parameter length includes its own length and id fields. 0x0A = 4 + 2 +
					// a 4-byte value, 0x08 = 4 + 2 + a 2-byte value, and 0x0E = 4 + 2 + 8 bytes.
					var body = new Signonecsatemplate
					{
						Parm1Len = 0x0A,
						Parm1ID = BigEndianBitConverter.ToInt16(new byte[] { 0x11, 0x01 }),
						Parm1 = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x00, 0x01 }),

						Parm2Len = 0x08,
						Parm2ID = BigEndianBitConverter.ToInt16(new byte[] { 0x11, 0x02 }),
						Parm2 = BigEndianBitConverter.ToInt16(new byte[] { 0x00, 0x00 }),

						Parm3Len = 0x0E,
						Parm3ID = BigEndianBitConverter.ToInt16(new byte[] { 0x11, 0x03 }),
						Parm3 = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01 }
					};

					var header1 = MarshalHelper.RawSerialize(header);
					var data1 = MarshalHelper.RawSerialize(body);

					ms.Write(header1, 0, header1.Length);
					ms.Write(data1, 0, data1.Length);
				}

				// The reply buffer is discarded after the await; unlike the other replies it is
				// neither shifted nor checked.
				var szReply = new byte[1024];
				var data = ms.ToArray();

				await m_Client.SendReceiveAsync(data, data.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			}
		}

		/// <summary>
		/// Asks the central server for a license for the feature that matches licenseType and
		/// stores the usage limit; does nothing for None. GetHostLicenseAsync calls it after
		/// StartServer and ExchangeAttributes on the central connection.
		/// </summary>
		private async Task RequestLicense(LicenseType licenseType, CancellationToken cancellationToken)
		{
			if (licenseType == LicenseType.None)
			{
				return;
			}

			var header = new Header();
			// Text fields are ASCII byte arrays whose lengths match the struct's fixed sizes
			// exactly: 7, 4, 6, 255 and 8 bytes. ChainId and Parms stay zero.
			var body = new Reqlictemplate();
			header.Length = Marshal.SizeOf(typeof(Header)) + Marshal.SizeOf(typeof(Reqlictemplate));
			header.CSId = BigEndianBitConverter.ToInt16(new byte[] { 0xE0, 0x00 });
			header.TmpLen = (short)Marshal.SizeOf(typeof(Reqlictemplate));
			header.ReqId = BigEndianBitConverter.ToInt16(new byte[] { 0x10, 0x01 });
			// Every text field gets the same code page value, built from four big-endian bytes.
			body.PrdIdCCSID = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x01, 0xb5 });
			body.FeatCCSID = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x01, 0xb5 });
			body.VerCCSID = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x01, 0xb5 });
			body.NameCCSID = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x01, 0xb5 });
			body.HandCCSID = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x01, 0xb5 });
			body.PrdId = Encoding.ASCII.GetBytes("1NWLOOK"); // PrdTemplate
			body.Version = Encoding.ASCII.GetBytes("V1R0M0"); // VerTemplate
			body.Name = Enumerable.Repeat((byte)0x20, 0xFF).ToArray(); // NameTemplate
			body.Handle = Encoding.ASCII.GetBytes("NEWLOOK "); // HandTemplate
			// Feature code by license type. Any type without its own case gets the code in the
			// default branch.
			switch (licenseType)
			{
				case LicenseType.Lookdirect:
					body.Feature = Encoding.ASCII.GetBytes("5010");
					break;
				case LicenseType.Soarchitect:
					body.Feature = Encoding.ASCII.GetBytes("5004");
					break;
				case LicenseType.LiteClient:
					body.Feature = Encoding.ASCII.GetBytes("5005");
					break;
				case LicenseType.Ilook:
					body.Feature = Encoding.ASCII.GetBytes("5006");
					break;
				default:
					body.Feature = Encoding.ASCII.GetBytes("5001");
					break; // NWLK
			}

			// Create buffer to send
			var szReply = new byte[1024];
			using (var ms = new MemoryStream())
			{
				var header1 = MarshalHelper.RawSerialize(header);
				var data1 = MarshalHelper.RawSerialize(body);
				ms.Write(header1, 0, header1.Length);
				ms.Write(data1, 0, data1.Length);

				var data = ms.ToArray();

				await m_Client.SendReceiveAsync(data, data.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

				// Adjust ofset (likely a bug in the unmanaged code)
				Array.Copy(szReply, 0, szReply, 2, szReply.Length - 2);
			}

			// Check for any errors in result
			if (szReply[18 + 6] != 0 || szReply[18 + 7] != 0)
			{
				// primary return code
				m_Logger.DebugAPI("Request License primary return code  ", szReply[18 + 7]);

				// secondary return code
				m_Logger.DebugAPI("Request License secondary return code", szReply[18 + 9]);

				// Any nonzero byte at 24 or 25 ends in an exception. Primary 2 or 3 with a listed
				// secondary throws that specific error. Everything else reaches
				// REQU_BAD_PROCESSING below, including the secondary values 0x02, 0x2B, 0x2C and
				// 0x2E, which only break out of the switch. Primary sits at 25 (received byte 23)
				// and secondary at 27 (received byte 25).
				switch (szReply[18 + 7])
				{
					case 0x02:
						switch (szReply[18 + 9])
						{
							case 0x02:
								throw new HostException(TelnetReturnCode.REQU_WRONG_CCSID);
							case 0x20:
								throw new HostException(TelnetReturnCode.REQU_PRODUCT_NOT_FOUND);
							case 0x21:
								throw new HostException(TelnetReturnCode.REQU_FEATURE_NOT_FOUND);
							case 0x22:
								throw new HostException(TelnetReturnCode.REQU_VERSION_NOT_FOUND);
							case 0x23:
								throw new HostException(TelnetReturnCode.REQU_REQUEST_ERROR);
						}

						break;
					case 0x03:
						switch (szReply[18 + 9])
						{
							case 0x02:
							case 0x2B:
							case 0x2C:
							case 0x2E:
								break;
							case 0x01:
								throw new HostException(TelnetReturnCode.REQU_NO_FEATURES);
							case 0x03:
								throw new HostException(TelnetReturnCode.REQU_NO_LICENSE);
							case 0x04:
								throw new HostException(TelnetReturnCode.REQU_NO_AVAILABLE);
							case 0x25:
								throw new HostException(TelnetReturnCode.REQU_BAD_FEATURE_CODE);
							case 0x26:
								throw new HostException(TelnetReturnCode.REQU_LIC_EXPIRED);
							case 0x27:
								throw new HostException(TelnetReturnCode.REQU_LIC_TOO_OLD);
							case 0x28:
								throw new HostException(TelnetReturnCode.REQU_BAD_LICENSE);
							case 0x29:
								throw new HostException(TelnetReturnCode.REQU_BAD_PW_LEVEL);
							case 0x2A:
								throw new HostException(TelnetReturnCode.REQU_NOT_AUTH_LIC);
							case 0x2D:
							case 0x2F:
								throw new HostException(TelnetReturnCode.REQU_NOT_ALLOW_DIST);
							case 0x30:
								throw new HostException(TelnetReturnCode.REQU_NOT_GVN_LOCAL);
							case 0x31:
								throw new HostException(TelnetReturnCode.REQU_NOT_GVN_FULL);
							case 0x32:
								throw new HostException(TelnetReturnCode.REQU_NOT_GVN_DEMO);
							case 0x33:
								throw new HostException(TelnetReturnCode.REQU_FORBIDDEN_VERSION);
						}

						break;
				}

				// Reached by every error reply that was not thrown above.
				throw new HostException(TelnetReturnCode.REQU_BAD_PROCESSING);
			}
			// The usage limit is the four bytes at 28–31 (received bytes 26–29), reversed and read
			// with BitConverter. On a little-endian machine this gives a big-endian read: 00 00 00
			// 0A yields 10.
			var bytecopy = new byte[4];
			bytecopy[0] = szReply[24 + 7];
			bytecopy[1] = szReply[24 + 6];
			bytecopy[2] = szReply[24 + 5];
			bytecopy[3] = szReply[24 + 4];
			m_UsageLimit = BitConverter.ToInt32(bytecopy, 0);
		}

		/// <summary>
		/// Requests information type 1 for the same product and feature and stores the expiry text;
		/// does nothing for None. Unlike RequestLicense, an error with no specific mapping returns
		/// without throwing and leaves m_ExpiryDate as it was.
		/// </summary>
		private async Task RequestLicenseInformation(LicenseType licenseType, CancellationToken cancellationToken)
		{
			if (licenseType == LicenseType.None)
			{
				return;
			}

			var header = new Header();
			var body = new ReqLicInfotemplate();
			header.Length = Marshal.SizeOf(typeof(Header)) + Marshal.SizeOf(typeof(ReqLicInfotemplate));
			header.Id = 0; //unused;
			header.CSId = BigEndianBitConverter.ToInt16(new byte[] { 0xE0, 0x00 });
			header.CSInst = 0; //unused;
			header.TmpLen = (short)Marshal.SizeOf(typeof(ReqLicInfotemplate));
			header.ReqId = BigEndianBitConverter.ToInt16(new byte[] { 0x10, 0x03 });
			body.PrdIdCCSID = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x01, 0xb5 });
			body.FeatCCSID = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x01, 0xb5 });
			body.VerCCSID = BigEndianBitConverter.ToInt32(new byte[] { 0x00, 0x00, 0x01, 0xb5 });
			// InformationType is set to 1 from its big-endian bytes. ChainId and Parms stay zero.
			body.InformationType = BigEndianBitConverter.ToInt16(new byte[] { 0x00, 0x01 });
			body.PrdId = Encoding.ASCII.GetBytes("1NWLOOK"); // PrdTemplate
			body.Version = Encoding.ASCII.GetBytes("V1R0M0"); // VerTemplate
			switch (licenseType)
			{
				case LicenseType.Lookdirect:
					body.Feature = Encoding.ASCII.GetBytes("5010");
					break;
				case LicenseType.Soarchitect:
					body.Feature = Encoding.ASCII.GetBytes("5004");
					break;
				case LicenseType.LiteClient:
					body.Feature = Encoding.ASCII.GetBytes("5005");
					break;
				case LicenseType.Ilook:
					body.Feature = Encoding.ASCII.GetBytes("5006");
					break;
				default:
					body.Feature = Encoding.ASCII.GetBytes("5001");
					break; // NWLK
			}

			// Create buffer to send
			var szReply = new byte[1024];
			using (var ms = new MemoryStream())
			{
				var header1 = MarshalHelper.RawSerialize(header);
				var data1 = MarshalHelper.RawSerialize(body);
				ms.Write(header1, 0, header1.Length);
				ms.Write(data1, 0, data1.Length);

				var data = ms.ToArray();

				await m_Client.SendReceiveAsync(data, data.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

				// Adjust ofset (likely a bug in the unmanaged code)
				Array.Copy(szReply, 0, szReply, 2, szReply.Length - 2);
			}


			// Check for any errors in result
			if (szReply[24] != 0 || szReply[25] != 0)
			{
				// primary return code
				m_Logger.DebugAPI("Request License primary return code  ", szReply[25]);

				// secondary return code
				m_Logger.DebugAPI("Request License secondary return code", szReply[27]);

				// Same code mapping as RequestLicense. A listed secondary throws; anything else
				// falls through to the early return below.
				switch (szReply[25])
				{
					case 0x02:
						switch (szReply[27])
						{
							case 0x02:
								throw new HostException(TelnetReturnCode.REQU_WRONG_CCSID);
							case 0x20:
								throw new HostException(TelnetReturnCode.REQU_PRODUCT_NOT_FOUND);
							case 0x21:
								throw new HostException(TelnetReturnCode.REQU_FEATURE_NOT_FOUND);
							case 0x22:
								throw new HostException(TelnetReturnCode.REQU_VERSION_NOT_FOUND);
							case 0x23:
								throw new HostException(TelnetReturnCode.REQU_REQUEST_ERROR);
						}

						break;
					case 0x03:
						switch (szReply[27])
						{
							case 0x02:
							case 0x2B:
							case 0x2C:
							case 0x2E:
								break;
							case 0x01:
								throw new HostException(TelnetReturnCode.REQU_NO_FEATURES);
							case 0x03:
								throw new HostException(TelnetReturnCode.REQU_NO_LICENSE);
							case 0x04:
								throw new HostException(TelnetReturnCode.REQU_NO_AVAILABLE);
							case 0x25:
								throw new HostException(TelnetReturnCode.REQU_BAD_FEATURE_CODE);
							case 0x26:
								throw new HostException(TelnetReturnCode.REQU_LIC_EXPIRED);
							case 0x27:
								throw new HostException(TelnetReturnCode.REQU_LIC_TOO_OLD);
							case 0x28:
								throw new HostException(TelnetReturnCode.REQU_BAD_LICENSE);
							case 0x29:
								throw new HostException(TelnetReturnCode.REQU_BAD_PW_LEVEL);
							case 0x2A:
								throw new HostException(TelnetReturnCode.REQU_NOT_AUTH_LIC);
							case 0x2D:
							case 0x2F:
								throw new HostException(TelnetReturnCode.REQU_NOT_ALLOW_DIST);
							case 0x30:
								throw new HostException(TelnetReturnCode.REQU_NOT_GVN_LOCAL);
							case 0x31:
								throw new HostException(TelnetReturnCode.REQU_NOT_GVN_FULL);
							case 0x32:
								throw new HostException(TelnetReturnCode.REQU_NOT_GVN_DEMO);
							case 0x33:
								throw new HostException(TelnetReturnCode.REQU_FORBIDDEN_VERSION);
						}

						break;
				}

				// An error reply without a specific mapping ends here. m_ExpiryDate keeps its
				// earlier value and GetHostLicenseAsync carries on.
				return;
			}
			// Reads a big-endian code page from bytes 85–88 (received 83–86). It uses that code
			// page, taken from the reply rather than the connection, to transcode the 7 bytes at
			// 89–95 (received 87–93) into the expiry string.
			var i = BigEndianBitConverter.ToInt32(new byte[] { szReply[85], szReply[86], szReply[87], szReply[88] }, 0);
			var expiryBytes = new byte[7];
			expiryBytes[0] = szReply[89];
			expiryBytes[1] = szReply[90];
			expiryBytes[2] = szReply[91];
			expiryBytes[3] = szReply[92];
			expiryBytes[4] = szReply[93];
			expiryBytes[5] = szReply[94];
			expiryBytes[6] = szReply[95];
			m_ExpiryDate = EBCDICTranscoders.ToString((short)i, expiryBytes);
		}

		/// <summary>
		/// Reports only whether the shared client is connected and sends nothing to the host. After
		/// GetHostLicenseAsync it reflects the central connection, which that method leaves open.
		/// </summary>
		public Task<bool> CheckHostLicenseAsync()
		{
			return Task.FromResult(m_Client?.Connected ?? false);
		}

		/// <summary>
		/// Picks the long layout if either the new password or the connection's current password
		/// has more than 10 characters: current 8 and new 12 gives long. An error is flagged by a
		/// nonzero byte at 24 or 25, and the switch reads the primary code at 23 and the secondary
		/// at 25. Primary 3 always throws a sign-on error, with unlisted secondaries giving
		/// LICE_WRONG_PW_LEVEL. Primary 2 with a listed secondary throws that code.
		/// </summary>
		private async Task ChangePassword(CancellationToken cancellationToken)
		{
			var response = m_NewPassword.Length > PasswordSize || m_Connection.Password.Length > PasswordSize
				? await ChangeLongPassword(cancellationToken).ConfigureAwait(continueOnCapturedContext: false)
				: await ChangeShortPassword(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

			// Check for any errors in result
			if (response[18 + 6] != 0 || response[18 + 7] != 0)
			{
				// primary return code
				m_Logger.DebugAPI("Change password primary return code  ", response[18 + 5]);

				// secondary return code
				m_Logger.DebugAPI("Change password secondary return code", response[18 + 7]);

				switch (response[18 + 5])
				{
					case 0x02:
						switch (response[18 + 7])
						{
							case 0x02:
								throw new HostException(TelnetReturnCode.REQU_WRONG_CCSID);
							case 0x20:
								throw new HostException(TelnetReturnCode.REQU_PRODUCT_NOT_FOUND);
							case 0x21:
								throw new HostException(TelnetReturnCode.REQU_FEATURE_NOT_FOUND);
							case 0x22:
								throw new HostException(TelnetReturnCode.REQU_VERSION_NOT_FOUND);
							case 0x23:
								throw new HostException(TelnetReturnCode.REQU_REQUEST_ERROR);
						}

						break;
					case 0x03:
						switch (response[18 + 7])
						{
							case 0x01:
								throw new HostException(TelnetReturnCode.LICE_EXPIRED_PW);
							case 0x02:
								throw new HostException(TelnetReturnCode.LICE_INVALID_USER);
							case 0x03:
								throw new HostException(TelnetReturnCode.LICE_INVALID_PW);
							case 0x04:
								throw new HostException(TelnetReturnCode.LICE_USER_DISABLED);
							case 0x05:
								throw new HostException(TelnetReturnCode.LICE_SIGNON_REVOKED);
							case 0x06:
								throw new HostException(TelnetReturnCode.LICE_PW_REQUIRED);
							case 0x07:
								throw new HostException(TelnetReturnCode.LICE_VERIFIED_CHANGED);
							case 0x08:
								throw new HostException(TelnetReturnCode.LICE_BAD_PWNEW);
							case 0x09:
								throw new HostException(TelnetReturnCode.LICE_TOO_MANY_PWCHG);
							case 0x0A:
								throw new HostException(TelnetReturnCode.LICE_PW_JUST_CHANGED);
							case 0x0B:
								throw new HostException(TelnetReturnCode.LICE_WRONG_PW_LEVEL);
							case 0x0C:
								throw new HostException(TelnetReturnCode.LICE_PW_TEMP_CHANGE);
							case 0x0D:
								throw new HostException(TelnetReturnCode.LICE_SEC_SVR_ERROR);
							case 0x0F:
								throw new HostException(TelnetReturnCode.LICE_PW_EXISTS);
							default:
								throw new HostException(TelnetReturnCode.LICE_WRONG_PW_LEVEL);
						}
				}

				// Reached for primary 2 with an unlisted secondary and for any other primary code.
				throw new HostException(TelnetReturnCode.REQU_BAD_PROCESSING);

			}
		}

		/// <summary>
		/// Builds the short change request from the connection and the pending password, sends it
		/// and returns the shifted reply for ChangePassword to check.
		/// </summary>
		private async Task<byte[]> ChangeShortPassword(CancellationToken cancellationToken)
		{
			var (header, body) = BuildChangeShortPasswordStructure(m_Connection, m_NewPassword);

			// Create buffer to send
			var szReply = new byte[1024];
			using (var ms = new MemoryStream())
			{
				var header1 = MarshalHelper.RawSerialize(header);
				var data1 = MarshalHelper.RawSerialize(body);
				ms.Write(header1, 0, header1.Length);
				ms.Write(data1, 0, data1.Length);

				var data = ms.ToArray();

				await m_Client.SendReceiveAsync(data, data.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

				// Adjust off-set (likely a bug in the unmanaged code)
				Array.Copy(szReply, 0, szReply, 2, szReply.Length - 2);
			}

			return szReply;
		}

		/// <summary>
		/// Uses sign-on server id 0xE009 with request 0x7005. User name and current password come
		/// from the connection, not from the credentials used to sign on, which may have come from
		/// the provider. Parm3 stays eight 0x40 bytes; Parm4 receives the new password, cut or
		/// padded to 10 bytes.
		/// </summary>
		public static (
		Header header,
		ChangeShortPasswordTemplate body)
		BuildChangeShortPasswordStructure(Connection connection, string newPassword)
		{
			var header = new Header
			{
				Length = Marshal.SizeOf(typeof(Header)) + Marshal.SizeOf(typeof(ChangeShortPasswordTemplate)),
				CSId = unchecked((short)0xE009),
				TmpLen = (short)Marshal.SizeOf(typeof(Reqlictemplate)),
				ReqId = 0x7005
			};
			var body = new ChangeShortPasswordTemplate
			{
				PwdEncrypt = 0x00,

				Parm1Len = 0x10,
				Parm1ID = 0x1104,
				Parm1 = Enumerable.Repeat((byte)0x40, UsernameSize).ToArray(),

				Parm2Len = 0x10,
				Parm2ID = 0x1105,
				Parm2 = Enumerable.Repeat((byte)0x40, PasswordSize).ToArray(),
				Parm3Len = 0x0E,
				Parm3ID = 0x110C,
				Parm3 = Enumerable.Repeat((byte)0x40, 8).ToArray(),

				Parm4Len = 0x10,
				Parm4ID = 0x110D,
				Parm4 = Enumerable.Repeat((byte)0x40, UsernameSize).ToArray()
			};

			// All three strings use the connection's host code page.
			var username = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, connection.Username);
			var password = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, connection.Password);
			var newPw = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, newPassword);

			Array.Copy(username, 0, body.Parm1, 0, Math.Min(username.Length, UsernameSize));
			Array.Copy(password, 0, body.Parm2, 0, Math.Min(password.Length, PasswordSize));
			Array.Copy(newPw, 0, body.Parm4, 0, Math.Min(newPw.Length, PasswordSize));

			return (header, body);
		}

		private async Task<byte[]> ChangeLongPassword(
			CancellationToken cancellationToken)
		{
			// Same send, receive and shift sequence as ChangeShortPassword, using the long layout.
			var (header, body) = BuildChangeLongPasswordStructure(m_Connection, m_NewPassword);

			// Create buffer to send
			var szReply = new byte[1024];
			using (var ms = new MemoryStream())
			{
				var header1 = MarshalHelper.RawSerialize(header);
				var data1 = MarshalHelper.RawSerialize(body);
				ms.Write(header1, 0, header1.Length);
				ms.Write(data1, 0, data1.Length);

				var data = ms.ToArray();

				await m_Client.SendReceiveAsync(data, data.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

				// Adjust off-set (likely a bug in the unmanaged code)
				Array.Copy(szReply, 0, szReply, 2, szReply.Length - 2);
			}

			return szReply;
		}

		/// <summary>
		/// Long form: PwdEncrypt is 4. The current password sits in a 96-byte field after the code
		/// page (Parm2Len 0x6A = 4 + 2 + 4 + 96), and the new password sits in a 96-byte field
		/// (Parm4Len 0x66 = 4 + 2 + 96). The user name stays at 10 bytes, and Parm3 stays 0x40
		/// padding.
		/// </summary>
		public static (
		Header header,
		ChangeLongPasswordTemplate body)
		BuildChangeLongPasswordStructure(Connection connection, string newPassword)
		{
			var header = new Header
			{
				Length = Marshal.SizeOf(typeof(Header)) + Marshal.SizeOf(typeof(ChangeLongPasswordTemplate)),
				CSId = unchecked((short)0xE009),
				TmpLen = (short)Marshal.SizeOf(typeof(Reqlictemplate)),
				ReqId = 0x7005
			};
			var body = new ChangeLongPasswordTemplate
			{
				PwdEncrypt = 0x04,

				Parm1Len = 0x10,
				Parm1ID = 0x1104,
				Parm1 = Enumerable.Repeat((byte)0x40, UsernameSize).ToArray(),
				Parm2Len = 0x006A,
				Parm2ID = 0x111B,
				Param2CCSID = connection.HostCodePage,
				Parm2 = Enumerable.Repeat((byte)0x40, PasswordSizeLong).ToArray(),
				Parm3Len = 0x0E,
				Parm3ID = 0x110C,
				Parm3 = Enumerable.Repeat((byte)0x40, 8).ToArray(),

				Parm4Len = 0x66,
				Parm4ID = 0x110D,
				Parm4 = Enumerable.Repeat((byte)0x40, PasswordSizeLong).ToArray()
			};

			var username = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, connection.Username);
			var password = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, connection.Password);
			var newPw = EBCDICTranscoders.ToBytes((short)connection.HostCodePage, newPassword);

			Array.Copy(username, 0, body.Parm1, 0, Math.Min(username.Length, UsernameSize));
			// Both passwords are cut to 96 bytes; shorter ones keep trailing 0x40 padding.
			Array.Copy(password, 0, body.Parm2, 0, Math.Min(password.Length, PasswordSizeLong));
			Array.Copy(newPw, 0, body.Parm4, 0, Math.Min(newPw.Length, PasswordSizeLong));

			return (header, body);
		}

		/// <summary>
		/// Returns the expiry text and the usage limit. With a pending password it first runs
		/// sign-on, attribute exchange and the password change on the sign-on port, closes that
		/// connection and continues with the new password. It then connects to the central port and
		/// runs sign-on, attribute exchange, the license request, license information and, in batch
		/// mode, a second license request. With LicenseType.None both main license steps are
		/// skipped, and the returned values are whatever the fields already hold.
		/// </summary>
		public async Task<(string, int)> GetHostLicenseAsync()
		{
			// The same span is passed to each connect and used as the deadline of each
			// CancellationTokenSource, so the steps of one phase share a single deadline.
			var telnetTimeout = TimeSpan.FromSeconds(m_Connection.TimeoutSeconds);
			var credentials = new Credentials(m_Connection.Username, m_Connection.Password);

			// A null result from the provider becomes a HostException, so the method never
			// continues without credentials.
			if (m_Connection.UseCommonCredentials || credentials.Incomplete)
			{
				credentials = await m_CredentialsProvider.GetCredentialsAsync($"Host License '{m_Connection.InternetAddress}'", m_Connection, CancellationToken.None, false)
					.ConfigureAwait(false)
					?? throw new HostException(TelnetReturnCode.LICE_WRONG_ENCODING);
			}

			if (!string.IsNullOrEmpty(m_NewPassword))
			{
				// The token is created before connecting, so the connect and the three sign-on
				// steps together must finish within the timeout.
				using var cts = new CancellationTokenSource(telnetTimeout);

				// The secure setting chooses both the port and the TLS flag. No certificate
				// callback is passed for this connection.
				await m_Client.ConnectAsync(
					m_Connection.InternetAddress,
					m_Connection.IsSignonSecure ? m_Connection.SignonSecurePort : m_Connection.SignonPort,
					m_Connection.IsSignonSecure,
					telnetTimeout,
					TimeSpan.FromMilliseconds(5000),
					null,
					cts.Token).ConfigureAwait(continueOnCapturedContext: false);
				// The old credentials sign on. On success the credentials switch to the new
				// password for the central sign-on, and the pending value is cleared. A failure is
				// logged and rethrown with the pending password kept.
				try
				{
					// Start the server
					await StartServer(HostServerType.SignonServer, credentials, cts.Token).ConfigureAwait(continueOnCapturedContext: false);

					// Exchange attributes
					await ExchangeAttributes(HostServerType.SignonServer, cts.Token).ConfigureAwait(continueOnCapturedContext: false);

					// Change password
					await ChangePassword(cts.Token).ConfigureAwait(continueOnCapturedContext: false);

					// Update credentials with new password, to be used next for check
					credentials = new Credentials(m_Connection.Username, m_NewPassword);
					m_NewPassword = string.Empty;
				}
				catch (Exception ex)
				{
					m_Logger.Error(ex);
					throw;
				}
				finally
				{
					// Closed whether the change succeeded or not, before the client is connected
					// again below.
					m_Client.Close();
				}
			}

			// The central connect gets the certificate callback and no cancellation token. This
			// connection is not closed in this method.
			await m_Client.ConnectAsync(m_Connection.InternetAddress, 
				m_Connection.IsCentralSecure ? m_Connection.CentralSecurePort : m_Connection.CentralPort, 
				m_Connection.IsCentralSecure,
				telnetTimeout,
				TimeSpan.FromMilliseconds(5000),
				OnRemoteCertificateValidationCallback,
				CancellationToken.None
				).ConfigureAwait(continueOnCapturedContext: false);
			// Connect to the host and determine status
			using (var cts = new CancellationTokenSource(telnetTimeout))
			{
				// Start server
				await StartServer(HostServerType.CentralServer, credentials, cts.Token).ConfigureAwait(continueOnCapturedContext: false);

				// Exchange attributes and client attributes
				await ExchangeAttributes(HostServerType.CentralServer, cts.Token).ConfigureAwait(continueOnCapturedContext: false);

				// Request product license
				await RequestLicense(m_LicenseType, cts.Token).ConfigureAwait(continueOnCapturedContext: false);

				// Request License Information
				await RequestLicenseInformation(m_LicenseType, cts.Token).ConfigureAwait(continueOnCapturedContext: false);

				// Request batch on esub, for client installation
				if (m_Connection.UseBatchMode)
				{
					// Overwrites m_UsageLimit, so in batch mode the returned limit comes from the
					// Lookdirect request, not from m_LicenseType. This request runs even when
					// m_LicenseType is None.
					await RequestLicense(LicenseType.Lookdirect, cts.Token).ConfigureAwait(continueOnCapturedContext: false);
				}
			}

			// Both values are fields, so GetExpiryDate and GetUsageLimit return the same values
			// afterwards.
			return (m_ExpiryDate, m_UsageLimit);
		}

		/// <summary>
		/// Subscribers decide whether the central server's certificate is accepted.
		/// </summary>
		public event VerifyCertificateHandler VerifyCertificate;
		/// <summary>
		/// Returns false when no handler is attached. With several handlers, the value of the last
		/// one invoked wins, as for any multicast delegate.
		/// </summary>
		private bool OnRemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			return VerifyCertificate?.Invoke(m_Connection, certificate, chain, sslPolicyErrors) ?? false;
		}

		/// <summary>
		/// Value from the last successful RequestLicense; 0 before any.
		/// </summary>
		public int GetUsageLimit()
		{
			return m_UsageLimit;
		}

		public string GetExpiryDate()
		{
			return m_ExpiryDate;
		}

		/// <summary>
		/// Packed 20-byte header: 4 + 2 + 2 + 4 + 4 + 2 + 2. Length is set to header plus body
		/// size, e.g. 20 + 34 = 54 for the short sign-on. Id, CSInst and CorId are zero in every
		/// request here.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 20)]
		public struct Header
		{
			[Endian(Endianness.BigEndian)]
			public int Length;   // length of variable part of data

			[Endian(Endianness.BigEndian)]
			public short Id;       // identifier of data part

			[Endian(Endianness.BigEndian)]
			public short CSId;     // identifier of the client server

			[Endian(Endianness.BigEndian)]
			public int CSInst;   // identifier of an instance of the client server

			[Endian(Endianness.BigEndian)]
			public int CorId;    // identifier of correlation

			[Endian(Endianness.BigEndian)]
			public short TmpLen;   // length of the fixed part of the data

			[Endian(Endianness.BigEndian)]
			public short ReqId;    // identifier of the request
		}

		/// <summary>
		/// 34 bytes: 1 + 1 + 4 + 2 + 10 + 4 + 2 + 10. PwdEnc comes before SndRply on the wire even
		/// though the builder sets SndRply first, because only declaration order counts.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 34)]
		public struct ServerShortPasswordTemplate
		{
			public byte PwdEnc;
			public byte SndRply;

			[Endian(Endianness.BigEndian)]
			public int Parm1Len;

			[Endian(Endianness.BigEndian)]
			public short Parm1ID;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = UsernameSize)]
			public byte[] Parm1;

			[Endian(Endianness.BigEndian)]
			public int Parm2Len;

			[Endian(Endianness.BigEndian)]
			public short Parm2ID;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = PasswordSize)]
			public byte[] Parm2;
		}

		/// <summary>
		/// 124 bytes: the first 18 bytes match the short layout, followed by length, id, a 4-byte
		/// code page and a 96-byte password.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 124)]
		public struct ServerLongPasswordTemplate
		{
			public byte PwdEnc;
			public byte SndRply;

			[Endian(Endianness.BigEndian)]
			public int Parm1Len;
			[Endian(Endianness.BigEndian)]
			public short Parm1ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = UsernameSize)]
			public byte[] Parm1;

			[Endian(Endianness.BigEndian)]
			public int Parm2Len;
			[Endian(Endianness.BigEndian)]
			public short Parm2ID;
			[Endian(Endianness.BigEndian)]
			public int Param2CCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = PasswordSizeLong)]
			public byte[] Parm2;
		}

		/// <summary>
		/// 18 bytes: 2 + 2 + 4 + 4 + 2 + 2 + 2.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 18)]
		public struct Ecsatemplate
		{
			[Endian(Endianness.BigEndian)]
			public short ChainId;
			[Endian(Endianness.BigEndian)]
			public short DSLevel;
			[Endian(Endianness.BigEndian)]
			public int ClientCCSID;
			[Endian(Endianness.BigEndian)]
			public int ClientVer;
			[Endian(Endianness.BigEndian)]
			public short Func1Level;
			[Endian(Endianness.BigEndian)]
			public short Func2Level;
			[Endian(Endianness.BigEndian)]
			public short Func3Level;
		}

		/// <summary>
		/// Fixed body of the license request. A four-byte code page field precedes each text field.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 284)]
		public struct Reqlictemplate
		{
			[Endian(Endianness.BigEndian)]
			public short ChainId;
			[Endian(Endianness.BigEndian)]
			public int PrdIdCCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
			public byte[] PrdId;
			[Endian(Endianness.BigEndian)]
			public int FeatCCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] Feature;
			[Endian(Endianness.BigEndian)]
			public int VerCCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public byte[] Version;
			[Endian(Endianness.BigEndian)]
			public int NameCCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
			public byte[] Name;
			[Endian(Endianness.BigEndian)]
			public int HandCCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public byte[] Handle;
			[Endian(Endianness.BigEndian)]
			public short Parms;
		}

		/// <summary>
		/// Three length/id/value parameters for the sign-on attribute exchange.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 24)]
		public struct Signonecsatemplate
		{
			[Endian(Endianness.BigEndian)]
			public int Parm1Len;
			[Endian(Endianness.BigEndian)]
			public short Parm1ID;
			[Endian(Endianness.BigEndian)]
			public int Parm1;
			[Endian(Endianness.BigEndian)]
			public int Parm2Len;
			[Endian(Endianness.BigEndian)]
			public short Parm2ID;
			[Endian(Endianness.BigEndian)]
			public short Parm2;
			[Endian(Endianness.BigEndian)]
			public int Parm3Len;
			[Endian(Endianness.BigEndian)]
			public short Parm3ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public byte[] Parm3;
		}

		/// <summary>
		/// 35 bytes: 2 + 4 + 7 + 4 + 4 + 4 + 6 + 2 + 2. It has the same product, feature and
		/// version fields as Reqlictemplate, without name and handle.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 35)]
		public struct ReqLicInfotemplate
		{
			[Endian(Endianness.BigEndian)]
			public short ChainId;
			[Endian(Endianness.BigEndian)]
			public int PrdIdCCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
			public byte[] PrdId;
			[Endian(Endianness.BigEndian)]
			public int FeatCCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] Feature;
			[Endian(Endianness.BigEndian)]
			public int VerCCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public byte[] Version;
			[Endian(Endianness.BigEndian)]
			public short InformationType;
			[Endian(Endianness.BigEndian)]
			public short Parms;
		}

		/// <summary>
		/// Short change-password body: user name, current password, an 8-byte third parameter and
		/// the new password, each after a 4-byte length and a 2-byte id.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 62)]
		public struct ChangeShortPasswordTemplate
		{
			public byte PwdEncrypt;

			[Endian(Endianness.BigEndian)]
			public int Parm1Len;
			[Endian(Endianness.BigEndian)]
			public short Parm1ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = UsernameSize)]
			public byte[] Parm1;

			[Endian(Endianness.BigEndian)]
			public int Parm2Len;
			[Endian(Endianness.BigEndian)]
			public short Parm2ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = PasswordSize)]
			public byte[] Parm2;

			[Endian(Endianness.BigEndian)]
			public int Parm3Len;
			[Endian(Endianness.BigEndian)]
			public short Parm3ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public byte[] Parm3;

			[Endian(Endianness.BigEndian)]
			public int Parm4Len;
			[Endian(Endianness.BigEndian)]
			public short Parm4ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = PasswordSize)]
			public byte[] Parm4;
		}

		/// <summary>
		/// Long variant: the current password gains a code page field, and both password fields
		/// grow to 96 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1, Size = 238)]
		public struct ChangeLongPasswordTemplate
		{
			public byte PwdEncrypt;

			[Endian(Endianness.BigEndian)]
			public int Parm1Len;
			[Endian(Endianness.BigEndian)]
			public short Parm1ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = UsernameSize)]
			public byte[] Parm1;

			[Endian(Endianness.BigEndian)]
			public int Parm2Len;
			[Endian(Endianness.BigEndian)]
			public short Parm2ID;
			[Endian(Endianness.BigEndian)]
			public int Param2CCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = PasswordSizeLong)]
			public byte[] Parm2;

			[Endian(Endianness.BigEndian)]
			public int Parm3Len;
			[Endian(Endianness.BigEndian)]
			public short Parm3ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public byte[] Parm3;

			[Endian(Endianness.BigEndian)]
			public int Parm4Len;
			[Endian(Endianness.BigEndian)]
			public short Parm4ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = PasswordSizeLong)]
			public byte[] Parm4;
		}
	}
}
