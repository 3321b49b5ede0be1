/*
 * Obtains a client license from a host server over a Telnet TCP connection by sending fixed-layout
 * binary commands and reading the return codes in each reply. GetHostLicenseAsync drives the whole
 * sequence. It gathers credentials and, if a new password is pending, runs start-server,
 * exchange-attributes and change-password against the signon server. It then connects m_Client to
 * the central server's port and runs start-server, exchange-attributes and one or two license
 * requests. Each command is a 20-byte Header followed by one template struct, serialized back to
 * back into a MemoryStream. m_ServerType, set by StartServer and read by ExchangeAttributes,
 * forces that call order.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Holds one TCP client for the lifetime of the object; the license usage limit read from the
    /// last successful license request is kept in m_UsageLimit for GetUsageLimit.
    /// </summary>
    public class LicenseRemoteHost : ILicenseRemoteHost, IDisposable
    {
        /// <summary>
        /// Byte widths of the user ID and password fields in Chgpwdtemplate and Strsvrtemplate;
        /// every value copied into those fields is padded or truncated to exactly this many bytes.
        /// </summary>
        private const int Usernamesize = 10;
        private const int Passwordsize = 10;
        /// <summary>
        /// Copied as ASCII into Reqlictemplate.PrdId, whose SizeConst of 7 matches these seven
        /// characters.
        /// </summary>
        private const string Prodid = "0NWLOOK";
        /// <summary>
        /// Copied as ASCII into Reqlictemplate.Version, whose SizeConst of 6 matches these six
        /// characters.
        /// </summary>
        private const string Version = "V9R0M0";
        /// <summary>
        /// Four-character feature codes, each exactly the 4 bytes Reqlictemplate.Feature holds;
        /// RequestLicense maps each LicenseType to one of them and falls back to Seclient for any
        /// type it does not list.
        /// </summary>
        private const string Seclient = "5001";
        private const string Peclient = "5002";
        private const string Eeclient = "5003";
        private const string Soaclient = "5004";
        private const string Liteclient = "5005";
        private const string Ilook = "5006";
        private const string Lookdirect = "5010";

        /// <summary>
        /// Used for every SendReceiveAsync in this class; it is created in the constructor,
        /// connected in GetHostLicenseAsync and released by Dispose.
        /// </summary>
        private readonly TelnetTcpClient m_Client;
        private readonly ICredentialsProvider m_CredentialsProvider;
        /// <summary>
        /// A non-empty value makes GetHostLicenseAsync run the password change first;
        /// ChangePassword clears it only after the host reports success.
        /// </summary>
        private string m_NewPassword;
        private readonly Connection m_Connection;
        /// <summary>
        /// Written by StartServer and read by ExchangeAttributes to choose between the
        /// central-server and signon-server templates.
        /// </summary>
        private HostServerType m_ServerType;
        /// <summary>
        /// Stays 0 until RequestLicense gets a success reply, then holds the value decoded from
        /// that reply.
        /// </summary>
        private int m_UsageLimit;
        /// <summary>
        /// Set through SetIsIlook; when true, GetRequiredLicense asks for the Ilook feature
        /// regardless of the executing product type.
        /// </summary>
        private bool m_IsIlook;
        protected bool IsILook
        {
            get
            {
                return m_IsIlook;
            }
        }

        /// <summary>
        /// Pack = 1 keeps the seven fields back to back: 4+2+2+4+4+2+2 = 20 bytes, matching Size.
        /// Every command starts with this header, and Length counts the header plus the template
        /// after it. Id, CSInst and CorId are never assigned here, so they go out as zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 20)]
        public struct Header
        {
            //
            // This header is common to all commands (and replies) sent
            // to the Central Server.
            //
            // The length of the command or reply.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 Length;
            //
            // ID of the command.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 Id;
            //
            // The client CS ID has two possible values:
            // 0xE000 which identifies the central server or
            // 0xE009 which identifies the host signon server.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 CSId;
            //
            // The control session for this command.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 CSInst;
            //
            // The correlation ID for this command.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 CorId;
            //
            // The length of the template following this header.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 TmpLen;
            //
            // ID of the template following this header.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 ReqId;
        }

        /// <summary>
        /// Fields add up to 2+2+4+4+2+2+2 = 18 bytes. ExchangeAttributes sends it to the central
        /// server with only ClientCCSID and ClientVer set; the other fields stay zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 18)]
        public struct Ecsatemplate 
        {
            //
            // ECSA = "Exchange Attributes template".
            //
            [Endian(Endianness.BigEndian)]
            public Int16 ChainId;
            [Endian(Endianness.BigEndian)]
            public Int16 DSLevel;
            [Endian(Endianness.BigEndian)]
            public Int32 ClientCCSID;
            [Endian(Endianness.BigEndian)]
            public Int32 ClientVer;
            [Endian(Endianness.BigEndian)]
            public Int16 Func1Level;
            [Endian(Endianness.BigEndian)]
            public Int16 Func2Level;
            [Endian(Endianness.BigEndian)]
            public Int16 Func3Level;
        }

        /// <summary>
        /// Built by RequestLicense. Each text field is preceded by a CCSID field, and every CCSID
        /// gets the same four bytes. The text arrays are sized to match their SizeConst: 7, 4, 6,
        /// 255 and 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 284)]
        public struct Reqlictemplate
        {
            [Endian(Endianness.BigEndian)]
            public Int16 ChainId;
            //
            // CCSID of product ID field.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 PrdIdCCSID;
            //
            // Product ID.
            //
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public Byte[] PrdId;
            //
            // CCSID of product feature field.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 FeatCCSID;
            //
            // Feature field.
            //
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] Feature;
            //
            // CCSID of version field.
            //			
            [Endian(Endianness.BigEndian)]
            public Int32 VerCCSID;
            //
            // Product version.
            //			
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public Byte[] Version;
            //
            // CCSID of name field.
            //						
            [Endian(Endianness.BigEndian)]
            public Int32 NameCCSID;
            //
            // User desired identifier of client (255 characters).
            //						
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public Byte[] Name;
            //
            // CCSID of handle field.
            //						
            [Endian(Endianness.BigEndian)]
            public Int32 HandCCSID;
            //
            // User handle (job name).
            //											
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] Handle;
            //
            // Number of optional parameters - all omitted.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 Parms;
        }

        /// <summary>
        /// Three length/ID/value parameters sent by ExchangeAttributes to the signon server. Each
        /// length counts its own 4-byte length field and 2-byte ID plus the value: 4+2+4 = 10,
        /// 4+2+2 = 8 and 4+2+8 = 14.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 24)]
        public struct Signonecsatemplate
        {
            [Endian(Endianness.BigEndian)]
            public Int32 Parm1Len;
            [Endian(Endianness.BigEndian)]
            public Int16 Parm1ID;
            [Endian(Endianness.BigEndian)]
            public Int32 Parm1;
            [Endian(Endianness.BigEndian)]
            public Int32 Parm2Len;
            [Endian(Endianness.BigEndian)]
            public Int16 Parm2ID;
            [Endian(Endianness.BigEndian)]
            public Int16 Parm2;
            [Endian(Endianness.BigEndian)]
            public Int32 Parm3Len;
            [Endian(Endianness.BigEndian)]
            public Int16 Parm3ID;									
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] Parm3;
        }

        /// <summary>
        /// Sent by ChangePassword. Each parameter length counts its 4-byte length, 2-byte ID and
        /// value, so a 10-byte user ID or password gives 4+2+10 = 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 62)]
        public struct Chgpwdtemplate
        {
            /// <summary>
            /// Set to 0 by ChangePassword.
            /// </summary>
            public Byte PwdEncrypt;
            //
            // User ID length: always 16.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 Parm1Len;
            //
            // User ID parameter ID: always 17 4.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 Parm1ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Usernamesize)]
            public Byte[] Parm1;
            //
            // Password length: always 16.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 Parm2Len;
            //
            // Password parameter ID: always 17 5.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 Parm2ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Passwordsize)]
            public Byte[] Parm2;
            [Endian(Endianness.BigEndian)]
            public Int32 Parm3Len;
            [Endian(Endianness.BigEndian)]
            public Int16 Parm3ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] Parm3;
            //
            // Length of the new password parameter: always 16.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 Parm4Len;
            //
            // New password parameter ID: always 17 13.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 Parm4ID;
            //
            // The new password.
            //
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Passwordsize)]
            public Byte[] Parm4;
        }

        /// <summary>
        /// Fields add up to 1+1+4+2+10+4+2+10 = 34 bytes, so StartServer's command is 20+34 = 54
        /// bytes. PwdEnc is never assigned and goes out as zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 34)]
        public struct Strsvrtemplate
        {
            public Byte PwdEnc;
            // 
            //  0 = The Start Server Request does not wait for the server to reply.
            //  1 = The Start Server Request waits until the host server is started.
            //
            public Byte SndRply;
            //
            // User ID length: always 16.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 Parm1Len;
            //
            // User ID parameter ID: always 17 4.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 Parm1ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Usernamesize)]
            public Byte[] Parm1;
            //
            // Password  length: always 16.
            //
            [Endian(Endianness.BigEndian)]
            public Int32 Parm2Len;
            //
            // Password parameter ID: always 17 5.
            //
            [Endian(Endianness.BigEndian)]
            public Int16 Parm2ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Passwordsize)]
            public Byte[] Parm2;
        }

        /// <summary>
        /// Only allocates the TCP client and stores its collaborators; no connection is made until
        /// GetHostLicenseAsync. The server type starts as CentralServer and the usage limit as 0.
        /// </summary>
        public LicenseRemoteHost(Connection connection, ICredentialsProvider credentialsProvider)
        {
            m_Client = new TelnetTcpClient();
            m_CredentialsProvider = credentialsProvider;
            m_Connection = connection;
            m_UsageLimit = 0;
            m_IsIlook = false;
            m_ServerType = HostServerType.CentralServer;
            m_NewPassword = string.Empty;
        }

        /// <summary>
        /// Delegates to Dispose(bool), which releases the TCP client.
        /// </summary>
        public void Dispose()
        {
           Dispose(true);
        }

        /// <summary>
        /// Disposes m_Client whatever the value of disposing; m_Client is readonly and assigned in
        /// the constructor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            m_Client?.Dispose();
        }

        /// <summary>
        /// Checks in a fixed order. A missing license or one that is not a host license gives
        /// Local. Otherwise the Ilook flag wins, then the executing product type if LicenseType
        /// defines it, else Local. For example, a host license with ExecutingProductType Enterprise
        /// and the Ilook flag false returns Enterprise, and RequestLicense then sends the Eeclient
        /// feature. Local makes RequestLicense return without sending anything.
        /// </summary>
        protected LicenseType GetRequiredLicense()
        {
            ILicense license = LicenseSingleton.License;
            if (license == null)
            {
                return LicenseType.Local;
            }
            if (!license.IsHostLicense)
            {
                return LicenseType.Local;
            }
            if (IsILook)
            {
                return LicenseType.Ilook;
            }
            if (Enum.IsDefined(typeof (LicenseType), license.ExecutingProductType))
            {
                return license.ExecutingProductType;
            }
            return LicenseType.Local;
        }

        /// <summary>
        /// Has an effect only if called before GetHostLicenseAsync, because GetRequiredLicense
        /// reads the flag during the license request.
        /// </summary>
        public void SetIsIlook(bool bIsIlook)
        {
            m_IsIlook = bIsIlook;
        }

        /// <summary>
        /// Any non-empty value makes the next GetHostLicenseAsync change the password through the
        /// signon server before requesting the license.
        /// </summary>
        public void SetNewPassword(string password)
        {
            m_NewPassword = password;
        }

        /// <summary>
        /// Records nServer in m_ServerType before building the command, so the following
        /// ExchangeAttributes picks the matching template. It sends a Header plus Strsvrtemplate
        /// carrying the user ID and password, then throws a HostException chosen from the reply's
        /// return codes.
        /// </summary>
        private async Task StartServer(HostServerType nServer, Credentials credentials, CancellationToken cancellationToken)
        {
            m_ServerType = nServer;

            var szCommandHead = new Header();
            var szCommandTail = new Strsvrtemplate();

            // 20-byte Header plus 34-byte Strsvrtemplate gives 54.
            szCommandHead.Length = Marshal.SizeOf((typeof(Header))) + Marshal.SizeOf(typeof(Strsvrtemplate));
            // Reads m_ServerType as just assigned, so a signon-server start gets the second byte
            // pair.
            szCommandHead.CSId = BigEndianBitConverter.ToInt16(m_ServerType == HostServerType.CentralServer ? new Byte[] { 0xE0, 0x00 } : new Byte[] { 0xE0, 0x09 });
            szCommandHead.TmpLen = 0x0002;
            szCommandHead.ReqId = BigEndianBitConverter.ToInt16(new Byte[] { 0x70, 0x02 });

            szCommandTail.SndRply = 0x01;
            // 16 = 4-byte length + 2-byte ID + 10-byte user ID.
            szCommandTail.Parm1Len = 0x00000010;
            szCommandTail.Parm1ID = BigEndianBitConverter.ToInt16(new Byte[] { 0x11, 0x04 });
            // Fills the field with 0x40, the EBCDIC space, then overlays the encoded user name.
            // Longer names are cut to 10 bytes, and shorter ones keep trailing 0x40 bytes. A
            // 4-byte encoded name leaves bytes 4 to 9 as 0x40.
            szCommandTail.Parm1 = Enumerable.Repeat((Byte)0x40, 10).ToArray();
            var parm1 = EBCDICTranscoders.ToBytes((short)m_Connection.HostCodePage, credentials.Username);
            Array.Copy(parm1, 0, szCommandTail.Parm1, 0, Math.Min(parm1.Length, 10));
            szCommandTail.Parm2Len = 0x00000010;
            szCommandTail.Parm2ID = BigEndianBitConverter.ToInt16(new Byte[] { 0x11, 0x05 });
            // Padded and truncated to 10 bytes the same way as the user ID.
            szCommandTail.Parm2 = Enumerable.Repeat((Byte)0x40, 10).ToArray();
            var parm2 = EBCDICTranscoders.ToBytes((short)m_Connection.HostCodePage, credentials.Password);
            Array.Copy(parm2, 0, szCommandTail.Parm2, 0, Math.Min(parm2.Length, 10));

            // Fixed 1024-byte buffer; only a few bytes near the start are examined afterwards.
            var szReply = new Byte[1024];

            using (var writer = new MemoryStream())
            {
                var szCommandHeadData = szCommandHead.RawSerialize(useEndian: true);
                var szCommandTailData = szCommandTail.RawSerialize(useEndian: true);
                writer.Write(szCommandHeadData, 0, szCommandHeadData.Length);
                writer.Write(szCommandTailData, 0, szCommandTailData.Length);

                var szCommand = writer.ToArray();
                await m_Client.SendReceiveAsync(szCommand, szCommand.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(false);

                // Moves every byte two places later. Array.Copy handles the overlap as if it
                // copied from a temporary copy, so the byte received at index i is now at i+2, and
                // the first two indexes keep their old values.
                Array.Copy(szReply, 0, szReply, 2, (szReply.Length - 2));
            }

            // Because of the shift, indexes 22 and 23 hold the two received bytes that follow the
            // 20-byte header; both zero means the server started.
            if ((szReply[22] != 0x00) || (szReply[23] != 0x00))
            {
                // After the shift, index 25 and index 27 are received bytes 23 and 25.
                Trace.TraceAPI("Start Server primary return code  ", szReply[25]);
                Trace.TraceAPI("Start Server secondary return code", szReply[27]);
                // Chooses the message from the received byte at 21. Value 2 gives RC1 when index
                // 25 is 1 and RC2 otherwise. Value 3 maps the secondary code at index 25 to its
                // own message. Unlisted secondary codes such as 14 share the RC11 message.
                switch (szReply[23])
                {
                    case 2:
                        {
                            if (szReply[25] == 1)
                            {
                                throw new HostException((int)IDS.IDS_HOST_LICENSE_PRIMARY_RC1);
                            }
                            throw new HostException((int)IDS.IDS_HOST_LICENSE_PRIMARY_RC2);
                        }
                    case 3:
                        switch (szReply[25])
                        {
                            case 1:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC1);
                                }
                            case 2:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC2);
                                }
                            case 3:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC3);
                                }
                            case 4:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC4);
                                }
                            case 5:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC5);
                                }
                            case 6:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC6);
                                }
                            case 7:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC7);
                                }
                            case 8:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC8);
                                }
                            case 9:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC9);
                                }
                            case 10:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC10);
                                }
                            case 11:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC11);
                                }
                            case 12:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC12);
                                }
                            case 13:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC13);
                                }
                            case 15:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC15);
                                }
                            default:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC11);
                                }
                        }
                }
            }
        }

        /// <summary>
        /// Sends one exchange-attributes command whose form depends on m_ServerType, so StartServer
        /// must run first. The central server gets a Header plus Ecsatemplate, and the signon
        /// server gets a Header plus Signonecsatemplate. The reply is received into a local buffer
        /// but not examined.
        /// </summary>
        private async Task ExchangeAttributes(CancellationToken cancellationToken)
        {
            using (var writer = new MemoryStream())
            {
                var szCommandHead = new Header();
                if (m_ServerType == HostServerType.CentralServer)
                {
                    // 20-byte Header plus 18-byte Ecsatemplate gives 38.
                    szCommandHead.Length = Marshal.SizeOf((typeof (Header))) + Marshal.SizeOf(typeof (Ecsatemplate));
                    szCommandHead.TmpLen = (Int16) Marshal.SizeOf(typeof (Reqlictemplate));
                    szCommandHead.CSId = BigEndianBitConverter.ToInt16(new Byte[] {0xe0, 0x00});
                    szCommandHead.ReqId = BigEndianBitConverter.ToInt16(new Byte[] {0x13, 0x01});

                    var szCommandTail = new Ecsatemplate
                    {
                        ClientCCSID = BigEndianBitConverter.ToInt32(new Byte[] {0x00, 0x00, 0x01, 0xb5}),
                        ClientVer = BigEndianBitConverter.ToInt32(new Byte[] {0x00, 0x03, 0x01, 0x00})
                    };


                    Byte[] szCommandHeadData = szCommandHead.RawSerialize(useEndian: true);
                    Byte[] szCommandTailData = szCommandTail.RawSerialize(useEndian: true);
                    writer.Write(szCommandHeadData, 0, szCommandHeadData.Length);
                    writer.Write(szCommandTailData, 0, szCommandTailData.Length);
                }
                else
                {
                    szCommandHead.Length = Marshal.SizeOf(typeof (Header)) + Marshal.SizeOf(typeof (Signonecsatemplate));
                    szCommandHead.TmpLen = (Int16) Marshal.SizeOf(typeof (Reqlictemplate));
                    szCommandHead.CSId = BigEndianBitConverter.ToInt16(new Byte[] {0xe0, 0x09});
                    szCommandHead.ReqId = BigEndianBitConverter.ToInt16(new Byte[] {0x70, 0x03});
                    // Each parameter length counts its 4-byte length field, 2-byte ID and value:
                    // 10 for the 4-byte Parm1, 8 for the 2-byte Parm2, 14 for the 8-byte Parm3.
                    var szCommandTail = new Signonecsatemplate
                    {
                        Parm1Len = 10,
                        Parm1ID = BigEndianBitConverter.ToInt16(new Byte[] {0x11, 0x01}),
                        Parm1 = BigEndianBitConverter.ToInt32(new Byte[] {0x00, 0x00, 0x00, 0x01}),
                        Parm2Len = 8,
                        Parm2ID = BigEndianBitConverter.ToInt16(new Byte[] {0x11, 0x02}),
                        Parm2 = BigEndianBitConverter.ToInt16(new Byte[2] {0x00, 0x00}),
                        Parm3Len = 14,
                        Parm3ID = BigEndianBitConverter.ToInt16(new Byte[] {0x11, 0x03}),
                        Parm3 = new Byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01}
                    };

                    Byte[] szCommandHeadData = szCommandHead.RawSerialize(useEndian: true);
                    Byte[] szCommandTailData = szCommandTail.RawSerialize(useEndian: true);
                    writer.Write(szCommandHeadData, 0, szCommandHeadData.Length);
                    writer.Write(szCommandTailData, 0, szCommandTailData.Length);
                }

                // The reply is read only to complete the round trip; none of its bytes are checked
                // here.
                var szReply = new Byte[1024];
                Byte[] szCommand = writer.ToArray();
                await m_Client.SendReceiveAsync(szCommand, szCommand.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends one license request for the given type to the central server and stores the usage
        /// limit from a success reply. Local returns at once without any traffic, which is what
        /// GetRequiredLicense yields when no host license applies. Error return codes become a
        /// HostException.
        /// </summary>
        private async Task RequestLicense(LicenseType licenseType, CancellationToken cancellationToken)
        {
            if (licenseType == LicenseType.Local)
            {
                return;
            }

            var szCommandHead = new Header
            {
                Length = Marshal.SizeOf((typeof (Header))) + Marshal.SizeOf(typeof (Reqlictemplate)),
                CSId = BigEndianBitConverter.ToInt16(new Byte[] {0xe0, 0x00}),
                TmpLen = (Int16) Marshal.SizeOf(typeof (Reqlictemplate)),
                ReqId = BigEndianBitConverter.ToInt16(new Byte[] {0x10, 0x01})
            };

            // Every CCSID field gets the same four bytes. Name is 255 ASCII spaces. PrdId, Version
            // and Handle are ASCII strings of exactly 7, 6 and 8 characters, matching their fixed
            // array sizes.
            var szCommandTail = new Reqlictemplate
            {
                PrdIdCCSID = BigEndianBitConverter.ToInt32(new Byte[] {0x00, 0x00, 0x01, 0xb5}),
                FeatCCSID = BigEndianBitConverter.ToInt32(new Byte[] {0x00, 0x00, 0x01, 0xb5}),
                VerCCSID = BigEndianBitConverter.ToInt32(new Byte[] {0x00, 0x00, 0x01, 0xb5}),
                NameCCSID = BigEndianBitConverter.ToInt32(new Byte[] {0x00, 0x00, 0x01, 0xb5}),
                HandCCSID = BigEndianBitConverter.ToInt32(new Byte[] {0x00, 0x00, 0x01, 0xb5}),
                PrdId = Encoding.ASCII.GetBytes(Prodid),
                Version = Encoding.ASCII.GetBytes(Version),
                Name = Enumerable.Repeat((Byte)0x20, 255).ToArray(),
                Handle = Encoding.ASCII.GetBytes("NEWLOOK ")
            };
            // Each listed type gets its own feature code. Any other value, such as a type
            // GetRequiredLicense returns but this switch does not name, falls to Seclient.
            switch (licenseType)
            {
                case LicenseType.Lookdirect:
                    szCommandTail.Feature = Encoding.ASCII.GetBytes(Lookdirect);
                    break;
                case LicenseType.Soarchitect:
                    szCommandTail.Feature = Encoding.ASCII.GetBytes(Soaclient);
                    break;
                case LicenseType.Enterprise:
                    szCommandTail.Feature = Encoding.ASCII.GetBytes(Eeclient);
                    break;
                case LicenseType.Newlook:
                    szCommandTail.Feature = Encoding.ASCII.GetBytes(Peclient);
                    break;
                case LicenseType.Liteclient:
                    szCommandTail.Feature = Encoding.ASCII.GetBytes(Liteclient);
                    break;
                case LicenseType.Ilook:
                    szCommandTail.Feature = Encoding.ASCII.GetBytes(Ilook);
                    break;
                default:
                    szCommandTail.Feature = Encoding.ASCII.GetBytes(Seclient);
                    break;
            }
            var szReply = new Byte[1024];

            using (var writer = new MemoryStream())
            {
                Byte[] szCommandHeadData = szCommandHead.RawSerialize(useEndian: true);
                Byte[] szCommandTailData = szCommandTail.RawSerialize(useEndian: true);
                writer.Write(szCommandHeadData, 0, szCommandHeadData.Length);
                writer.Write(szCommandTailData, 0, szCommandTailData.Length);

                var szCommand = writer.ToArray();
                await m_Client.SendReceiveAsync(szCommand, szCommand.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(false);

                // Same two-byte shift as in StartServer: the byte received at index i moves to
                // i+2.
                Array.Copy(szReply, 0, szReply, 2, szReply.Length - 2);
            }

            // Indexes 24 and 25 are received bytes 22 and 23; any non-zero value is a failed
            // request.
            if ((szReply[24] != 0x00) || (szReply[25] != 0x00))
            {
                Trace.TraceAPI("Request License primary return code  ", szReply[25]);
                Trace.TraceAPI("Request License secondary return code", szReply[27]);
                // Primary 2 with a secondary code outside the listed five, and primary 3 with one
                // other than 45, 47 or 50, break out of the switch. They reach the general throw
                // below, as does any other primary code.
                switch (szReply[25])
                {
                    case 2:
                        {
                            switch (szReply[27])
                            {
                                case 2:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_RC1);
                                case 32:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P2S32);
                                case 33:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P2S33);
                                case 34:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P2S34);
                                case 35:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P2S35);
                            }
                            break;
                        }
                    case 3:
                        switch (szReply[27])
                        {
                            case 45:
                            case 47:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P3S45);
                                }
                            case 50:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P3S50);
                                }
                        }
                        break;
                }
                // Catches every failure not matched above, so a non-zero return code always ends
                // in an exception.
                throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_RCOTHER);
            }

            // Takes shifted bytes 28 to 31 in reverse order, so szReply[31] comes first. For
            // example, 0x10,0x00,0x00,0x00 at indexes 28 to 31 becomes the array
            // {0x00,0x00,0x00,0x10}.
            var usage = new Byte[4];
            usage[0] = szReply[31];
            usage[1] = szReply[30];
            usage[2] = szReply[29];
            usage[3] = szReply[28];
            // Overwritten on every successful request, so when batch mode adds the Lookdirect
            // request, its value replaces the first one.
            m_UsageLimit = BigEndianBitConverter.ToInt32(usage);
        }

        public Boolean CheckHostLicense()
        {
            return true;
        }

        /// <summary>
        /// Sends the change-password command to the signon server, addressed by the second CSId
        /// pair. StartServer(SignonServer) and ExchangeAttributes must already have run. The user
        /// ID and old password come from m_Connection, not from prompted credentials. The new
        /// password comes from m_NewPassword, and every value is padded with 0x40 and cut to 10
        /// bytes.
        /// </summary>
        private async Task ChangePassword(CancellationToken cancellationToken)
        {
            var szCommandHead = new Header
            {
                Length = Marshal.SizeOf((typeof(Header))) + Marshal.SizeOf(typeof(Chgpwdtemplate)),
                CSId = BigEndianBitConverter.ToInt16(new Byte[] { 0xe0, 0x09 }),
                TmpLen = (Int16)Marshal.SizeOf(typeof(Reqlictemplate)),
                ReqId = BigEndianBitConverter.ToInt16(new Byte[] { 0x70, 0x05 })
            };

            var szCommandTail = new Chgpwdtemplate
            {
                PwdEncrypt = 0x00,
                Parm1Len = 0x00000010,
                Parm1ID = BigEndianBitConverter.ToInt16(new Byte[] { 0x11, 0x04 }),
                Parm1 = Enumerable.Repeat((Byte)0x40, 10).ToArray()
            };
            var parm1 = EBCDICTranscoders.ToBytes((short)m_Connection.HostCodePage, m_Connection.Username);
            Array.Copy(parm1, 0, szCommandTail.Parm1, 0, Math.Min(parm1.Length, 10));
            szCommandTail.Parm2Len = 0x00000010;
            szCommandTail.Parm2ID = BigEndianBitConverter.ToInt16(new Byte[] { 0x11, 0x05 });
            szCommandTail.Parm2 = Enumerable.Repeat((Byte)0x40, 10).ToArray();
            var parm2 = EBCDICTranscoders.ToBytes((short)m_Connection.HostCodePage, m_Connection.Password);
            Array.Copy(parm2, 0, szCommandTail.Parm2, 0, Math.Min(parm2.Length, 10));
            // 14 = 4-byte length + 2-byte ID + 8-byte value; the value is eight 0x40 bytes.
            szCommandTail.Parm3Len = 0x0000000E;
            szCommandTail.Parm3ID = BigEndianBitConverter.ToInt16(new Byte[] { 0x11, 0x0c });
            szCommandTail.Parm3 = Enumerable.Repeat((Byte)0x40, 8).ToArray();
            // 16 = 4-byte length + 2-byte ID + 10-byte new password.
            szCommandTail.Parm4Len = 0x00000010;
            szCommandTail.Parm4ID = BigEndianBitConverter.ToInt16(new Byte[] { 0x11, 0x0d });
            szCommandTail.Parm4 = Enumerable.Repeat((Byte)0x40, 10).ToArray();
            var parm4 = EBCDICTranscoders.ToBytes((short)m_Connection.HostCodePage, m_NewPassword);
            Array.Copy(parm4, 0, szCommandTail.Parm4, 0, Math.Min(parm4.Length, 10));

            var szReply = new Byte[1024];

            using (var writer = new MemoryStream())
            {
                var szCommandHeadData = szCommandHead.RawSerialize(useEndian: true);
                var szCommandTailData = szCommandTail.RawSerialize(useEndian: true);
                writer.Write(szCommandHeadData, 0, szCommandHeadData.Length);
                writer.Write(szCommandTailData, 0, szCommandTailData.Length);

                var szCommand = writer.ToArray();
                // Seeds three bytes before the receive. If the receive leaves them unchanged,
                // after the shift index 25 holds 0x7b, so the check below treats the reply as a
                // failure.
                szReply[23] = 0x7b;
                szReply[24] = 0x7c;
                szReply[25] = 0x7d;
                await m_Client.SendReceiveAsync(szCommand, szCommand.Length, szReply, szReply.Length, cancellationToken).ConfigureAwait(false);

                // Same two-byte shift as the other commands: the byte received at index i moves to
                // i+2.
                Array.Copy(szReply, 0, szReply, 2, szReply.Length - 2);
            }

            // Tests received bytes 22 and 23 (shifted to 24 and 25). The traces and the switch
            // below read indexes 23 and 25, which are received bytes 21 and 23.
            if ((szReply[24] != 0x00) || (szReply[25] != 0x00))
            {
                Trace.TraceAPI("Change password primary return code  ", szReply[23]);
                Trace.TraceAPI("Change password secondary return code", szReply[25]);
                // Primary 2 maps its secondary code to the license-request messages, with its own
                // default. Primary 3 maps it to the secondary messages, sharing RC11 for unlisted
                // codes. Any other primary code reaches the general throw after the switch.
                switch (szReply[23])
                {
                    case 2:
                        {
                            switch (szReply[25])
                            {
                                case 2:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_RC1);
                                case 32:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P2S32);
                                case 33:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P2S33);
                                case 34:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P2S34);
                                case 35:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_P2S35);
                                default:
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_RCOTHER);
                            }
                        }
                    case 3:
                        switch (szReply[25])
                        {
                            case 1:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC1);
                                }
                            case 2:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC2);
                                }
                            case 3:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC3);
                                }
                            case 4:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC4);
                                }
                            case 5:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC5);
                                }
                            case 6:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC6);
                                }
                            case 7:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC7);
                                }
                            case 8:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC8);
                                }
                            case 9:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC9);
                                }
                            case 10:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC10);
                                }
                            case 11:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC11);
                                }
                            case 12:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC12);
                                }
                            case 13:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC13);
                                }
                            case 15:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC15);
                                }
                            default:
                                {
                                    throw new HostException((int)IDS.IDS_HOST_LICENSE_SECONDARY_RC11);
                                }
                        }
                }
                throw new HostException((int)IDS.IDS_HOST_LICENSE_REQUEST_RCOTHER);
            }

            // Reached only when both checked bytes are zero. Clearing the field makes later
            // GetHostLicenseAsync calls skip the password change.
            m_NewPassword = string.Empty;
        }

        /// <summary>
        /// Runs the full license sequence and throws HostException on a missing credential or any
        /// failing return code. The usage limit from a success is then available through
        /// GetUsageLimit.
        /// </summary>
        public async Task GetHostLicenseAsync()
        {
            // Built from the connection's seconds setting. It is passed to ConnectAsync and bounds
            // each group of commands through a CancellationTokenSource.
            var telnetTimeout = TimeSpan.FromSeconds(m_Connection.TimeoutSeconds);
            var credentials = new Credentials(m_Connection.Username, m_Connection.Password);
            // The user is prompted when the connection uses common credentials or the stored user
            // name and password are incomplete.
            if (m_Connection.UseCommonCredentials || credentials.Incomplete)
            {
                string message = "Host License '" + m_Connection.InternetAddress + "'";
                Credentials? creds;
                if (m_Connection.UseCommonCredentials)
                {
                    // The prompt gets CancellationToken.None, so waiting for the user is not
                    // limited by the telnet timeout.
                    creds = await m_CredentialsProvider.GetCommonCredentialsAsync(message, CancellationToken.None).ConfigureAwait(false);
                }
                else
                {
                    creds = await m_CredentialsProvider.GetCredentialsAsync(message, CancellationToken.None).ConfigureAwait(false);
                }

                // No credentials returned ends the whole operation before any connection is made.
                if (!creds.HasValue)
                {
                    throw new HostException((int)IDS.IDS_HOST_LICENSE_PRIMARY_RC1);
                }

                credentials = creds.Value;
            }

            // Runs only while a new password is pending. Its three calls must stay in this order,
            // because StartServer sets m_ServerType to SignonServer for ExchangeAttributes, and
            // ChangePassword expects both to have run.
            if (!string.IsNullOrEmpty(m_NewPassword))
            {
                using (var cancellationSource = new CancellationTokenSource(telnetTimeout))
                using (var licenseClient = new TelnetClient(m_Connection))
                {
                    await licenseClient.ConnectAsync().ConfigureAwait(false);

                    await StartServer(HostServerType.SignonServer, credentials, cancellationSource.Token).ConfigureAwait(false);
                    await ExchangeAttributes(cancellationSource.Token).ConfigureAwait(false);
                    await ChangePassword(cancellationSource.Token).ConfigureAwait(false);
                }
            }

            // The secure flag chooses both the port and the secure argument passed to ConnectAsync
            // below.
            UInt16 port = m_Connection.IsCentralSecure
                ? m_Connection.CentralSecurePort
                : m_Connection.CentralPort;
            
            // Passes the telnet timeout and a second TimeSpan of 5000 milliseconds to the client's
            // connect call.
            await m_Client.ConnectAsync(
                m_Connection.InternetAddress, port,
                m_Connection.IsCentralSecure, telnetTimeout,
                TimeSpan.FromMilliseconds(5000)).ConfigureAwait(false);

            // One token source covers all the central-server commands, so the timeout limits their
            // combined time, not each call separately.
            using (var cancellationSource = new CancellationTokenSource(telnetTimeout))
            {
                // Resets m_ServerType to CentralServer, which makes the following
                // ExchangeAttributes send the central-server template.
                await StartServer(HostServerType.CentralServer, credentials, cancellationSource.Token).ConfigureAwait(false);
                await ExchangeAttributes(cancellationSource.Token).ConfigureAwait(false);
                // If GetRequiredLicense yields Local, this call sends nothing and m_UsageLimit
                // keeps its previous value.
                await RequestLicense(GetRequiredLicense(), cancellationSource.Token).ConfigureAwait(false);
                // Batch mode adds a Lookdirect request, whose success reply replaces the usage
                // limit stored by the first request.
                if (m_Connection.UseBatchMode)
                {
                    await RequestLicense(LicenseType.Lookdirect, cancellationSource.Token).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Returns 0 if no license request has succeeded on this instance yet.
        /// </summary>
        public int GetUsageLimit()
        {
            return m_UsageLimit;
        }
    }
}
