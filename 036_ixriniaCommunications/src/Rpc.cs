/*
 * Implements a client for a remote program-call and command service over one TCP or TLS
 * connection, with each request and reply laid out as fixed-size records whose multi-byte fields
 * are tagged big-endian. ConnectAsync opens the socket, sends a start-server request carrying the
 * user ID and password or passphrase, and then exchanges attributes to learn the host code page
 * that later text conversion relies on. CallRemoteProcedureAsync serializes a registered
 * RemoteProc and its parameters, sends them, and copies returned parameter values back into the
 * same parameter list. CallRemoteCommandAsync and CallRemoteCommandMessagesAsync send a command
 * string and turn host messages into exceptions or returned strings. Every exchange goes through
 * SendReceiveReplyAsync, and every error return code is turned into an RpcException.
 */
using ixrinia.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

namespace ixrinia.Communications
{
    /// <summary>
    /// Holds one connection, its negotiated host code page, and the procedures registered through
    /// CreateProc. Calls must follow ConnectAsync, because the socket is created there and
    /// m_sHostPage is set only after the attribute exchange.
    /// </summary>
    public class Rpc : IRpc, IDisposable
    {
        /// <summary>
        /// Request header shared by procedure calls: 4+2+2+4+4+2+2 = 20 bytes, matching the
        /// declared Size. HdrLen counts the whole request, and HdrTmpLen counts the template bytes
        /// that follow this header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 20)]
        public struct RPCHDR
        {
            [Endian(Endianness.BigEndian)]
            public int HdrLen;
            [Endian(Endianness.BigEndian)]
            public UInt16 HdrID;
            [Endian(Endianness.BigEndian)]
            public UInt16 HdrSrvID;
            [Endian(Endianness.BigEndian)]
            public int HdrCSInst;
            [Endian(Endianness.BigEndian)]
            public int HdrCorID;
            [Endian(Endianness.BigEndian)]
            public UInt16 HdrTmpLen;
            [Endian(Endianness.BigEndian)]
            public UInt16 HdrReqID;
        };

        /// <summary>
        /// Call template: a 10-byte program name, a 10-byte library name, one suppress-messages
        /// byte and a 2-byte parameter count, giving 23 bytes. The name arrays are sized by
        /// PASSWORDSIZE, which is also 10.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 23)]
        public struct RPCTMP
        {

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Rpc.PASSWORDSIZE)]
            public byte[] TmpPgm;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Rpc.PASSWORDSIZE)]
            public byte[] TmpLib;
            public byte TmpSupMsg;
            [Endian(Endianness.BigEndian)]
            public UInt16 TmpPrmCnt;
        }

        /// <summary>
        /// Per-parameter record of 4+2+4+2 = 12 bytes that precedes each parameter value, both in
        /// the request and in the procedure reply. The value 0x0C used for InclLen elsewhere is
        /// this size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 12)]
        public struct RPCPARM
        {
            [Endian(Endianness.BigEndian)]
            public Int32 InclLen;
            [Endian(Endianness.BigEndian)]
            public UInt16 Code;
            [Endian(Endianness.BigEndian)]
            public int ParmLen;
            [Endian(Endianness.BigEndian)]
            public UInt16 ParmUsage;
        }

        /// <summary>
        /// Procedure-call reply header: the 20 common header bytes plus ReturnCode and ReturnCount
        /// give 24. Messages or returned parameter records start at offset 24 of the reply buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 24)]
        public struct RPC_REPLY
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 HeadID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ServerID;
            [Endian(Endianness.BigEndian)]
            public int Instance;
            [Endian(Endianness.BigEndian)]
            public int CorrelationID;
            [Endian(Endianness.BigEndian)]
            public UInt16 TemplateLenghth;
            [Endian(Endianness.BigEndian)]
            public UInt16 ReplyID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ReturnCode;
            [Endian(Endianness.BigEndian)]
            public UInt16 ReturnCount;
        };

        /// <summary>
        /// Remote-command request: the common header, one suppress-messages byte, then the InclLen
        /// and Code of the command-text block. The encoded command bytes follow this record
        /// directly in the stream.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 25)]
        public struct RCMD_REQUEST
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 HeadID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ServerID;
            [Endian(Endianness.BigEndian)]
            public int Instance;
            [Endian(Endianness.BigEndian)]
            public int CorrelationID;
            [Endian(Endianness.BigEndian)]
            public UInt16 TemplateLength;
            [Endian(Endianness.BigEndian)]
            public UInt16 RequestID;
            public byte SuppressMessage;
            [Endian(Endianness.BigEndian)]
            public int InclLen;
            [Endian(Endianness.BigEndian)]
            public UInt16 Code;
        };

        /// <summary>
        /// Remote-command reply header. MsgCnt gives how many MsgHdr records follow at offset
        /// Marshal.SizeOf(RCMD_REPLY).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 24)]
        public struct RCMD_REPLY
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 HeadID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ServerID;
            [Endian(Endianness.BigEndian)]
            public int Instance;
            [Endian(Endianness.BigEndian)]
            public int CorrelationID;
            [Endian(Endianness.BigEndian)]
            public UInt16 TemplateLenghth;
            [Endian(Endianness.BigEndian)]
            public UInt16 ReplyID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ReturnCode;
            [Endian(Endianness.BigEndian)]
            public UInt16 MsgCnt;
        };

        /// <summary>
        /// One message record: 4+2+7+2+2+10+10+2+2 = 41 bytes. SubTextLen bytes of substitution
        /// text follow it, then TextLen bytes of message text, and the next MsgHdr comes directly
        /// after those.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 41)]
        public struct MsgHdr
        {
            [Endian(Endianness.BigEndian)]
            public Int32 InclLen;
            [Endian(Endianness.BigEndian)]
            public UInt16 Code;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] MsgID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] MsgType;
            [Endian(Endianness.BigEndian)]
            public UInt16 MsgSeverity;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] MsgFile;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] MsgLib;
            [Endian(Endianness.BigEndian)]
            public UInt16 SubTextLen;
            [Endian(Endianness.BigEndian)]
            public UInt16 TextLen;
        };

        /// <summary>
        /// End-job request: the bare 20-byte common header with no template.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 20)]
        public struct END_JOB_REQUEST
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 HeadID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ServerID;
            [Endian(Endianness.BigEndian)]
            public int Instance;
            [Endian(Endianness.BigEndian)]
            public int CorrelationID;
            [Endian(Endianness.BigEndian)]
            public UInt16 TemplateLenghth;
            [Endian(Endianness.BigEndian)]
            public UInt16 RequestID;
        }

        /// <summary>
        /// Attribute-exchange request: 20 header bytes plus CCSID (4), NLV (4), version (4) and
        /// stream level (2) give 34. That is why ExchangeAttributeAsync sets Length 34 and template
        /// length 14.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 34)]
        public struct EXCHANGE_REQUEST
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 HeadID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ServerID;
            [Endian(Endianness.BigEndian)]
            public int Instance;
            [Endian(Endianness.BigEndian)]
            public int CorrelationID;
            [Endian(Endianness.BigEndian)]
            public UInt16 TemplateLenghth;
            [Endian(Endianness.BigEndian)]
            public UInt16 RequestID;
            [Endian(Endianness.BigEndian)]
            public int ClientCCSID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ClientNLV;
            [Endian(Endianness.BigEndian)]
            public Int32 ClientVersion;
            [Endian(Endianness.BigEndian)]
            public UInt16 ClientStreamLevel;
        }

        /// <summary>
        /// Attribute-exchange reply: 20 header bytes plus return code (2), server CCSID (4), NLV
        /// (4), version (4) and stream level (2) give 36. The reply buffer is sized to this.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 36)]
        public struct EXCHANGE_REPLY
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 HeadID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ServerID;
            [Endian(Endianness.BigEndian)]
            public int Instance;
            [Endian(Endianness.BigEndian)]
            public int CorrelationID;
            [Endian(Endianness.BigEndian)]
            public UInt16 TemplateLenghth;
            [Endian(Endianness.BigEndian)]
            public UInt16 ReplyID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ReturnCode;
            [Endian(Endianness.BigEndian)]
            public int ServerCCSID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ServerNLV;
            [Endian(Endianness.BigEndian)]
            public Int32 ServerVersion;
            [Endian(Endianness.BigEndian)]
            public UInt16 ServerStreamLevel;
        }

        /// <summary>
        /// Start-server request: 20 header bytes, two option bytes and the embedded 16-byte USERID
        /// give 38. A PASSWD or CLRPASSPHR record follows it in the stream.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 38)]
        public struct START_SERVER_REQUEST
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 HeadID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ServerID;
            [Endian(Endianness.BigEndian)]
            public int Instance;
            [Endian(Endianness.BigEndian)]
            public int CorrelationID;
            [Endian(Endianness.BigEndian)]
            public UInt16 TemplateLength;
            [Endian(Endianness.BigEndian)]
            public UInt16 RequestID;
            public byte PasswordEncrypted;
            public byte Reply;
            /// <summary>
            /// Embedded by value, so its 16 bytes are serialized inline as part of this record.
            /// </summary>
            [Endian(Endianness.BigEndian)]
            public USERID UserID;
        };

        /// <summary>
        /// User-ID block: length (4), code (2) and 10 text bytes, 16 in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
        public struct USERID
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 Code;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = USERNAMESIZE)]
            public byte[] Text;
        };

        /// <summary>
        /// Short-password block of 16 bytes, used when the password has at most PASSWORDSIZE
        /// characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
        public struct PASSWD
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 Code;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = PASSWORDSIZE)]
            public byte[] Text;
        };

        /// <summary>
        /// Extended passphrase block: length (4), code (2), CCSID (4) and 128 text bytes, 138 in
        /// total. StartServerAsync uses it for passwords longer than 10 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 138)]
        public struct CLRPASSPHR
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 Code;
            [Endian(Endianness.BigEndian)]
            public int CCSID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = PASSWORDEXTSIZE)]
            public byte[] Text;
        };

        /// <summary>
        /// Start-server reply of 24 bytes. PrimaryReturnCode 0 means success; otherwise
        /// StartJobErrorHandler maps the primary and secondary pair.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 24)]
        public struct START_SERVER_REPLY
        {
            [Endian(Endianness.BigEndian)]
            public int Length;
            [Endian(Endianness.BigEndian)]
            public UInt16 HeadID;
            [Endian(Endianness.BigEndian)]
            public UInt16 ServerID;
            [Endian(Endianness.BigEndian)]
            public int Instance;
            [Endian(Endianness.BigEndian)]
            public int CorrelationID;
            [Endian(Endianness.BigEndian)]
            public UInt16 TemplateLength;
            [Endian(Endianness.BigEndian)]
            public UInt16 ReplyID;
            [Endian(Endianness.BigEndian)]
            public UInt16 PrimaryReturnCode;
            [Endian(Endianness.BigEndian)]
            public UInt16 SecondayReturnCode;
        }
        private const int DEFAULT_TIMEOUT = 10000; //  10 seconds

        public const int RPC_TYPE = 1;
        public const int RPC_SERVER = 2;
        public const int RPC_NLV = 3;
        public const int RPCSERVER_OS400 = 20;
        public const int RPCSERVER_ONC = 21;
        public const int RPCSERVER_DCE = 22;
        public const int RPCSERVER_UNKNOWN = 29;
        public const int RPCERR_OK = 0;
        public const int RPCERR_ERROR = -1;
        public const int RPCERR_OUTOFMEMORY = -2;
        public const int RPCERR_INVALIDPARAM = -3;
        public const int RPCERR_WINSOCKDLLNOTFOUND = -4;
        public const int RPCERR_TCPENTRYPOINTNOTFOUND = -5;
        public const int RPCERR_SSLDLLNOTFOUND = -6;
        public const int RPCERR_SSLENTRYPOINTNOTFOUND = -7;
        public const int RPCERR_INVALIDADDRESS = -8;
        public const int RPCERR_UNABLETOCREATESOCKET = -9;
        public const int RPCERR_UNABLETOCONNECT = -10;
        public const int RPCERR_UNABLETOSENDREQUEST = -11;
        public const int RPCERR_UNABLETORECIEVEREPLY = -12;
        public const int RPCERR_UNKNOWNUSERID = -13;
        public const int RPCERR_REVOKEDUSERID = -14;
        public const int RPCERR_INCORRECTPASSWORD = -15;
        public const int RPCERR_REVOKEDPROFILE = -16;
        public const int RPCERR_EXPIREDPASSWORD = -17;
        public const int RPCERR_UNABLETOCONVERTDATA = -18;
        public const int RPCERR_LIMITIEDUSER = -19;
        public const int RPCERR_INVALIDEXCHANGEATTRIBUTEREQUEST = -20;
        public const int RPCERR_INVALIDDATASTREAMLEVEL = -21;
        public const int RPCERR_INVALIDVERSION = -22;
        public const int RPCERR_INVALIDCCSID = -23;
        public const int RPCERR_INVALIDNLV = -24;
        public const int RPCERR_NLVNOTINSTALLED = -25;
        public const int RPCERR_UNABLETORESOLVEPROGRAM = -26;
        public const int RPCERR_PROGRAMFAIL = -27;
        public const int RPCERR_COMMANDFAIL = -28;
        public const int RPCERR_INVALIDRESPONSE = -29;
        public const int RPCERR_UNABELTOEXIT = -30;
        public const int RPCERR_INVALIDREQUEST = -31;
        public const int RPCERR_EXCEEDMAXNUMBERPAM = -32;
        public const int RPCERR_NOSSLSUPPORT = -33;
        public const int RPCERR_FAILTOVERIFYCERTIFICATETRUST = -34;
        public const int RPCERR_USERTERMINATED = -35;
        public const int RPCERR_INVALIDSTARTSVRREQUEST = -36;
        /// <summary>
        /// Size of the receive buffer for procedure and command replies. Replies longer than this
        /// are cut off at 16384 bytes by SendReceiveReplyAsync.
        /// </summary>
        public const int MAX_BUFFERLEN = 16384;
        public const int USERNAMESIZE = 10;
        public const int PASSWORDSIZE = 10;
        public const int PASSWORDEXTSIZE = 128;

        /// <summary>
        /// Read in the constructor, so it must be true before an Rpc is created for the dump
        /// writers to exist. Each dump record is a 4-byte length written by BinaryWriter, followed
        /// by that many raw bytes.
        /// </summary>
        public static bool DUMP_INOUT = false;

        /// <summary>
        /// Raw traffic dump writers: m_dumpinfile gets received replies and m_dumpoutfile gets sent
        /// requests. They are closed in Dispose.
        /// </summary>
        private BinaryWriter m_dumpinfile;
        private BinaryWriter m_dumpoutfile;
        /// <summary>
        /// Code page used for user ID, password, NLV text and structure strings. It is overwritten
        /// from Connection.HostCodePage on ConnectAsync.
        /// </summary>
        private int m_iCCSID = 37;
        private int m_iNLV = 0;
        private int m_iHostNLV = 0;
        /// <summary>
        /// Host code page, set from the server CCSID during ExchangeAttributeAsync. It stays 0
        /// until then, and is used to encode procedure names, command text and parameter strings
        /// and to decode messages.
        /// </summary>
        private Int16 m_sHostPage = 0;
        /// <summary>
        /// Registered procedures in insertion order. GetProc scans this list and returns the first
        /// match.
        /// </summary>
        private List<RemoteProc> m_pProcedures = new List<RemoteProc>();
        private ITcpClient m_TcpClient;
        /// <summary>
        /// Called once per ConnectAsync, so each connect gets a new client instance.
        /// </summary>
        private Func<ITcpClient> m_TcpClientFactory;

        /// <summary>
        /// Stores the factory without connecting. When DUMP_INOUT is set, it also opens two temp
        /// files for traffic dumps.
        /// </summary>
        public Rpc(Func<ITcpClient> createTcpClient)
        {
            m_TcpClientFactory = createTcpClient;

            if (DUMP_INOUT)
            {
                // Path.GetTempFileName creates an empty file, which FileMode.Truncate then reopens
                // at zero length.
                var inFilePath = Path.GetTempFileName();
                var inFileStream = new FileStream(inFilePath, FileMode.Truncate);
                var outFilePath = Path.GetTempFileName();
                var outFileStream = new FileStream(outFilePath, FileMode.Truncate);
                m_dumpinfile = new BinaryWriter(inFileStream);
                m_dumpoutfile = new BinaryWriter(outFileStream);
            }
        }

        /// <summary>
        /// Closes and disposes the TCP client without sending an end-job request, unlike
        /// Disconnect. Dump files are closed only when DUMP_INOUT is still true.
        /// </summary>
        public void Dispose()
        {
            if (m_TcpClient != null)
            {
                m_TcpClient.Close();
                m_TcpClient.Dispose();
                m_TcpClient = null;
            }

            if (DUMP_INOUT)
            {
                if (m_dumpinfile != null)
                {
                    m_dumpinfile.Close();
                    m_dumpinfile = null;
                }

                if (m_dumpoutfile != null)
                {
                    m_dumpoutfile.Close();
                    m_dumpoutfile = null;
                }
            }
        }

        /// <summary>
        /// Creates a procedure descriptor, registers it for GetProc lookups, and returns it so the
        /// caller can fill in further details. Duplicate names or aliases are allowed; GetProc
        /// returns the earliest one.
        /// </summary>
        public RemoteProc CreateProc(string ProcName, string Alias, string LibName)
        {
            RemoteProc proc = new RemoteProc
            {
                Name = ProcName,
                Alias = Alias,
                LibName = LibName,
            };

            m_pProcedures.Add(proc);

            return proc;
        }

        /// <summary>
        /// Removes the first list entry equal to the argument. An unregistered or null argument
        /// leaves the list unchanged.
        /// </summary>
        public void DeleteProc(RemoteProc pProcedure)
        {
            m_pProcedures.Remove(pProcedure);
        }

        /// <summary>
        /// Looks up by alias when a procedure has a non-blank alias, and by name only otherwise.
        /// For example, an entry with Name "A" and Alias "B" is found by "B" but never by "A".
        /// Matching is case-sensitive, and null is returned when nothing matches.
        /// </summary>
        public RemoteProc GetProc(string pszProc)
        {
            foreach (RemoteProc proc in m_pProcedures)
            {
                if (!string.IsNullOrWhiteSpace(proc.Alias))
                {
                    // only return if the alias matches
                    if (proc.Alias == pszProc)
                        return proc;

                    // An aliased entry is never matched by its Name, so the name check below is
                    // skipped for it.
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(proc.Name))
                {
                    // if no alias is specified
                    // only return if the name matches
                    if (proc.Name == pszProc)
                        return proc;
                }
            }

            return null;
        }

        /// <summary>
        /// Records the connection's code page and NLV, creates a new TCP client, and connects. It
        /// then runs the start-server and attribute-exchange handshakes in that order; any failure
        /// surfaces as RpcException.
        /// </summary>
        public async Task ConnectAsync(Connection connection)
        {
            m_iCCSID = connection.HostCodePage;
            m_iNLV = connection.NLV;
            m_TcpClient = m_TcpClientFactory();
            try
            {
                // Picks the secure port when TLS is requested and allows 5 seconds to connect. It
                // accepts the server certificate only when the validation reports no policy
                // errors.
                await m_TcpClient.ConnectAsync(
                    connection.InternetAddress,
                    connection.IsRPCSecure ? connection.RPCSecurePort : connection.RPCPort,
                    connection.IsRPCSecure,
                    TimeSpan.FromSeconds(5),
                    keepAlive: null,
                    remoteCertificateValidationCallback: (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any connect failure, including certificate rejection or timeout, is wrapped in
                // the same RpcException.
                throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToCreateTcpSocket, e);
            }

            // Sign-on must come before the attribute exchange. The exchange sets m_sHostPage,
            // which every later call uses to convert text.
            await StartServerAsync(connection).ConfigureAwait(false);
            await ExchangeAttributeAsync().ConfigureAwait(false);
        }

        public void Disconnect()
        {
            Disconnect(false);
        }

        /// <summary>
        /// Sends the end-job request, then closes the socket. With ignoreExceptions true, failures
        /// from either step are swallowed so the close is still attempted after a failed end-job.
        /// </summary>
        public void Disconnect(bool ignoreExceptions)
        {
            try
            {
                // EndJob wraps every failure in RpcException, so this catch covers all of its
                // failures.
                EndJob();
            }
            catch (RpcException)
            {
                if (!ignoreExceptions)
                    throw;
            }

            // A null client, for example before any ConnectAsync, is skipped quietly.
            try
            {
                if (m_TcpClient != null)
                    m_TcpClient.Close();
            }
            catch (Exception e)
            {
                if (!ignoreExceptions)
                    throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsSignificantlyDifferent, e);
            }
        }

        /// <summary>
        /// Sends the request and fills reply from offset 0, returning the number of bytes received.
        /// It reads further segments until the length in the first four bytes is reached, the
        /// buffer is full, or a read returns zero or less.
        /// </summary>
        private async Task<int> SendReceiveReplyAsync(byte[] request, byte[] reply)
        {
            // A reply may come in several TCP segments: read on until its length (first 4 bytes, big-endian) is in.
            var len = await m_TcpClient.SendReceiveAsync(request, request.Length, reply, reply.Length).ConfigureAwait(false);
            // Example: a 300-byte reply arriving as 100 then 200 bytes gives len 100, which is
            // below 300, so one more receive brings len to 300 and the loop ends. With fewer than
            // 4 bytes the length is not yet known, so reading continues.
            while (len < reply.Length && (len < 4 || len < ((reply[0] << 24) | (reply[1] << 16) | (reply[2] << 8) | reply[3])))
            {
                var read = await m_TcpClient.ReceiveAsync(reply, len, reply.Length - len, default).ConfigureAwait(false);
                // The peer closed or no data came, so the partial count is returned; callers check
                // the header length against it.
                if (read <= 0)
                    break;
                len += read;
            }
            return len;
        }

        /// <summary>
        /// Parses messageCount consecutive message records from the stream into strings formatted
        /// as "ID text". The ID and text are decoded with m_sHostPage, and a count of zero gives an
        /// empty array.
        /// </summary>
        private string[] SetResponseProperty(int messageCount, Stream stream)
        {
            List<string> messages = new List<string>();
            for (int i = 0; i < messageCount; ++i)
            {
                byte[] messageHeaderBuffer = new byte[Marshal.SizeOf(typeof(MsgHdr))];
                stream.Read(messageHeaderBuffer, 0, messageHeaderBuffer.Length);
                // Header fields are converted from big-endian while deserializing; SubTextLen and
                // TextLen then say how many variable bytes follow.
                MsgHdr hdr = MarshalHelper.RawDeserialize<MsgHdr>(messageHeaderBuffer, true);
                RPCBinaryReader msgIdConvertor = new RPCBinaryReader(hdr.MsgID, 0);
                string id = msgIdConvertor.ByteArrayToString(m_sHostPage, hdr.MsgID.Length);

                string subText = string.Empty;
                string text = string.Empty;
                // Substitution text is read only to move the stream past it; it is not part of the
                // returned string.
                if (hdr.SubTextLen > 0)
                {
                    byte[] subTextBuffer = new byte[hdr.SubTextLen];
                    stream.Read(subTextBuffer, 0, subTextBuffer.Length);
                    RPCBinaryReader subTextConvertor = new RPCBinaryReader(subTextBuffer, 0);
                    subText = subTextConvertor.ByteArrayToString(m_sHostPage, subTextBuffer.Length);
                }
                if (hdr.TextLen > 0)
                {
                    byte[] textBuffer = new byte[hdr.TextLen];
                    stream.Read(textBuffer, 0, textBuffer.Length);
                    RPCBinaryReader textConvertor = new RPCBinaryReader(textBuffer, 0);
                    text = textConvertor.ByteArrayToString(m_sHostPage, textBuffer.Length);
                }
                // A message without text still yields its ID followed by a space.
                messages.Add($"{id} {text}");
            }

            return messages.ToArray();
        }

        /// <summary>
        /// Serializes the call, exchanges it, checks the reply header, and then either throws from
        /// the host's messages or reads returned parameter records back into arguments. After
        /// reading, the return-usage and return-input values are decoded into each parameter's Val.
        /// </summary>
        public async Task CallRemoteProcedureAsync(RemoteProc pProcedure, RPCParameterList arguments, bool wantMessages = true)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Converts every argument to host format and fills in ParmLen, ParmVal and InclLen
                // before anything is sent.
                WriteArgumentsToStream(pProcedure, arguments, wantMessages, stream);

                try
                {
                    var bytes = stream.ToArray();

                    if (DUMP_INOUT)
                    {
                        m_dumpoutfile.Write(bytes.Length);
                        m_dumpoutfile.Write(bytes, 0, bytes.Length);
                    }

                    // Replies are read into a fixed 16384-byte buffer, so a declared length above
                    // that makes the check below throw.
                    var buffer = new byte[MAX_BUFFERLEN];
                    var len = await SendReceiveReplyAsync(bytes, buffer).ConfigureAwait(false);

                    if (DUMP_INOUT)
                    {
                        m_dumpinfile.Write(len);
                        m_dumpinfile.Write(buffer, 0, len);
                    }

                    // The first 24 bytes are taken as the reply header, whatever len is.
                    RPC_REPLY recvRpcHdr = MarshalHelper.RawDeserialize<RPC_REPLY>(buffer, true);

                    // A zero length, a wrong server ID, or a reply that is neither a call nor a
                    // bad-call reply means the reply cannot be parsed. It is reported as a failed
                    // call naming the procedure.
                    if ((recvRpcHdr.Length == 0) ||
                        (recvRpcHdr.ServerID != ((UInt16)Characteristic.QIBM_OPTION_RPC)) ||
                        ((recvRpcHdr.ReplyID != (UInt16)Opcode.OC_CALL) &&
                        (recvRpcHdr.ReplyID != (UInt16)Opcode.OC_BAD_CALL)))
                        throw new RpcException(ixrinia.Resources.RuntimeErrors.ErrorIssuingRemoteProcedureCallRequest, new[] { pProcedure.Name });

                    // A declared length larger than the bytes received means the reply was cut
                    // short, for example by the buffer size or an early close.
                    if (recvRpcHdr.Length > len)
                        throw new RpcException(ixrinia.Resources.RuntimeErrors.ErrorIssuingRemoteProcedureCallRequest, new[] { pProcedure.Name });

                    // ErrorHandler always throws, so on a non-zero return code no parameter is
                    // updated. When messages were suppressed, this branch is skipped and the
                    // parameters are read whatever the return code.
                    if (wantMessages && recvRpcHdr.ReturnCode != (UInt16)ErrCode.EC_NONE)
                    {
                        // receive message(s)
                        if (recvRpcHdr.ReturnCount != 0)
                        {
                            // Message records start right after the 24-byte reply header.
                            using (var stream1 = new MemoryStream(buffer, Marshal.SizeOf(typeof(RPC_REPLY)), buffer.Length - Marshal.SizeOf(typeof(RPC_REPLY))))
                            {
                                string[] messages = SetResponseProperty(recvRpcHdr.ReturnCount, stream1);
                                ErrorHandler(recvRpcHdr.ReturnCode, messages);
                            }
                        }
                        else
                        {
                            ErrorHandler(recvRpcHdr.ReturnCode);
                        }
                    }
                    else
                    {
                        // Returned parameter records start right after the 24-byte reply header,
                        // in the same order as the arguments.
                        using (var replyStream = new MemoryStream(buffer, Marshal.SizeOf(typeof(RPC_REPLY)), buffer.Length - Marshal.SizeOf(typeof(RPC_REPLY))))
                        {
                            foreach (var parm in arguments)
                            {
                                // Input-only parameters are not echoed back by the server, so they
                                // are skipped to keep the reply records aligned with the list.
                                if (parm.ParmUsage == RPCPARM_USAGE.RPC_PARM_USAGE_INPUT)
                                    continue;

                                byte[] paramBuffer = new byte[Marshal.SizeOf(typeof(RPCPARM))];
                                replyStream.Read(paramBuffer, 0, paramBuffer.Length);
                                RPCPARM recvRpcParm = MarshalHelper.RawDeserialize<RPCPARM>(paramBuffer, true);
                                parm.InclLen = recvRpcParm.InclLen;
                                parm.Code = recvRpcParm.Code;
                                parm.ParmLen = recvRpcParm.ParmLen;
                                parm.ParmUsage = recvRpcParm.ParmUsage;
                                // Rejects negative lengths and lengths beyond the remaining buffer
                                // before allocating, so a bad length fails as an RpcException
                                // rather than as an oversize read.
                                if (recvRpcParm.ParmLen < 0 || recvRpcParm.ParmLen > replyStream.Length - replyStream.Position)
                                    throw new RpcException(ixrinia.Resources.RuntimeErrors.ErrorIssuingRemoteProcedureCallRequest, new[] { pProcedure.Name });
                                parm.ParmVal = new byte[recvRpcParm.ParmLen];
                                replyStream.Read(parm.ParmVal, 0, parm.ParmVal.Length);
                            }
                        }
                    }

                    // Runs also after the message-error path, but that path always throws first,
                    // so in practice it runs only after the parameter records are read.
                    ConvertAS400FormatsToParmType(arguments);
                }
                catch (RpcException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsSignificantlyDifferent, e);
                }
            }
        }

        /// <summary>
        /// Writes the 20-byte header, the 23-byte template, each parameter's 12-byte record with
        /// its value, and a trailing zero byte. It returns the total length placed in HdrLen.
        /// </summary>
        private int WriteArgumentsToStream(RemoteProc pProcedure, RPCParameterList parameters, bool wantMessages, MemoryStream stream)
        {
            // Must run first, because ParameterList.ByteLength and each ParmLen and InclLen come
            // from this conversion.
            ConvertParameterToAS400Formats(parameters);

            // Example: with ByteLength 30 the length is 20 + 23 + 1 + 30 = 74, and HdrTmpLen is 23
            // + 1 = 24.
            var len = Marshal.SizeOf(typeof(RPCHDR)) + Marshal.SizeOf(typeof(RPCTMP)) + 1 + parameters.ByteLength;
            RPCHDR sendRpcHdr = new RPCHDR()
            {
                HdrLen = len,
                HdrID = 0,
                HdrSrvID = ((UInt16)Characteristic.QIBM_OPTION_RPC),
                HdrCSInst = 0,
                HdrCorID = 0,
                HdrTmpLen = (UInt16)(Marshal.SizeOf(typeof(RPCTMP)) + 1),
                HdrReqID = (UInt16)RequestType.RQ_CALL
            };
            // The header goes first; the server reads the template length from it.
            var buffer = MarshalHelper.RawSerialize<RPCHDR>(sendRpcHdr, true);
            stream.Write(buffer, 0, buffer.Length);

            RPCTMP sendRpcTmp = new RPCTMP
            {
                TmpPgm = new byte[Rpc.PASSWORDSIZE],
                TmpLib = new byte[Rpc.PASSWORDSIZE],
            };
            // Names are upper-cased and encoded with the host code page into fixed 10-byte fields.
            RPCBinaryWriter.StringToByteArray(m_sHostPage, pProcedure.Name.ToUpper(), sendRpcTmp.TmpPgm);
            RPCBinaryWriter.StringToByteArray(m_sHostPage, pProcedure.LibName.ToUpper(), sendRpcTmp.TmpLib);
            // Zero bytes left after encoding are replaced with 0x40, so short names are padded
            // with that byte up to 10 bytes.
            for (int i = 0; i < Rpc.PASSWORDSIZE; ++i)
            {
                if (sendRpcTmp.TmpPgm[i] == 0)
                {
                    sendRpcTmp.TmpPgm[i] = 0x40;
                }
                if (sendRpcTmp.TmpLib[i] == 0)
                {
                    sendRpcTmp.TmpLib[i] = 0x40;
                }
            }
            // The flag is inverted: wantMessages true sends 0 and false sends 1.
            sendRpcTmp.TmpSupMsg = (byte)((wantMessages == false) ? 1 : 0);
            sendRpcTmp.TmpPrmCnt = (UInt16)parameters.Count;
            var tmpBuffer = MarshalHelper.RawSerialize<RPCTMP>(sendRpcTmp, true);
            stream.Write(tmpBuffer, 0, tmpBuffer.Length);

            // Parameters are written in list order; the reply reading in CallRemoteProcedureAsync
            // depends on that same order.
            foreach (var parm in parameters)
            {
                RPCPARM sendRpcParm;
                sendRpcParm.InclLen = parm.InclLen;
                sendRpcParm.Code = parm.Code;
                sendRpcParm.ParmLen = parm.ParmLen;
                sendRpcParm.ParmUsage = parm.ParmUsage;
                var parmBuffer = MarshalHelper.RawSerialize<RPCPARM>(sendRpcParm, true);
                stream.Write(parmBuffer, 0, parmBuffer.Length);
                // Return-only parameters send just their 12-byte record, with ParmLen telling the
                // server how much space to return.
                if (parm.ParmUsage != RPCPARM_USAGE.RPC_PARM_USAGE_RETURN)
                {
                    if (parm.ParmVal != null)
                        stream.Write(parm.ParmVal, 0, parm.ParmVal.Length);
                }
            }

            // one more byte for terminate the command
            stream.Write(new byte[1], 0, 1);

            // The returned value is not used by CallRemoteProcedureAsync, which takes the bytes
            // from the stream.
            return len;
        }

        /// <summary>
        /// Prepares each parameter for sending. Values going to the host are encoded into ParmVal
        /// and get InclLen = ParmLen + 12. Return-only parameters get only a size hint in ParmLen,
        /// a null ParmVal and InclLen 12.
        /// </summary>
        private void ConvertParameterToAS400Formats(RPCParameterList pParmList)
        {
            foreach (RPCParameter param in pParmList)
            {
                var argVal = param.Val;

                // Every parameter is tagged with the same data-stream code regardless of its type.
                param.Code = (int)Characteristic.QIBM_CHAR_DATA_STREAM;
                argVal = param.Val;

                if (param.ParmUsage != RPCPARM_USAGE.RPC_PARM_USAGE_RETURN)
                {
                    // A null value leaves ParmVal and ParmLen as they were, so InclLen is computed
                    // from the existing ParmLen.
                    if (!argVal.IsNull)
                        writeValue(param, argVal);

                    // Example: a value encoded to 6 bytes gives InclLen 6 + 12 = 18, covering the
                    // RPCPARM record and the data.
                    param.InclLen = param.ParmLen + 0x0C;
                }
                else
                {
                    // For return-only parameters the length tells the host how much to send back.
                    // It comes from the caller's ParmLen, or from the current value when ParmLen
                    // is 0.
                    switch (param.ParmType)
                    {
                        case ixrinia.Objects.ElementType.VCHAR_P:
                            var szChar = (string)argVal;
                            if (param.ParmLen == 0)
                                param.ParmLen = szChar.Length;
                            param.ParmVal = null;
                            break;

                        case ixrinia.Objects.ElementType.VWCHAR_P:
                            var szWChar = (string)argVal;
                            if (param.ParmLen == 0)
                                param.ParmLen = EBCDICTranscoders.ToBytes(m_sHostPage, szWChar).Length;
                            param.ParmVal = null;
                            break;

                        case ixrinia.Objects.ElementType.VSTRUCT:
                            var structVal = (ixrinia.Objects.VRecord)argVal;
                            // A null record keeps the existing ParmLen.
                            if (structVal != null)
                                param.ParmLen = SizeOfVRecord(structVal);
                            param.ParmVal = null;
                            break;

                        default:
                            param.ParmVal = null;
                            break;
                    }

                    // Only the 12-byte record is sent, since no value bytes follow for a
                    // return-only parameter.
                    param.InclLen = 0x0C;
                }
            }
        }

        /// <summary>
        /// Decodes the bytes received in ParmVal into Val, but only for return and return-input
        /// parameters; other parameters keep their values.
        /// </summary>
        private void ConvertAS400FormatsToParmType(RPCParameterList pParmList)
        {
            foreach (RPCParameter param in pParmList)
            {
                if ((param.ParmUsage == RPCPARM_USAGE.RPC_PARM_USAGE_RETURN) ||
                    (param.ParmUsage == RPCPARM_USAGE.RPC_PARM_USAGE_RETURN_INPUT))
                {
                    var readVal = readValue(param);
                    param.Val = readVal;
                }
            }
        }

        /// <summary>
        /// Sends a command encoded with the host code page. When wantMessages is true and the
        /// return code is non-zero, it throws an RpcException carrying any host messages. With
        /// wantMessages false, a non-zero return code is not reported.
        /// </summary>
        public async Task CallRemoteCommandAsync(string command, bool wantMessages = true)
        {
            if (string.IsNullOrWhiteSpace(command))
                throw new ArgumentException("command");

            // Requires the attribute exchange to have set m_sHostPage, that is, a completed
            // ConnectAsync.
            var price = EBCDICTranscoders.ToBytes(m_sHostPage, command);

            using (MemoryStream stream = new MemoryStream())
            {
                SetupRemoteCommandRequest(wantMessages, price, stream);

                try
                {
                    var bytes = stream.ToArray();

                    if (DUMP_INOUT)
                    {
                        m_dumpoutfile.Write(bytes.Length);
                        m_dumpoutfile.Write(bytes, 0, bytes.Length);
                    }

                    var buffer = new byte[MAX_BUFFERLEN];
                    var len = await SendReceiveReplyAsync(bytes, buffer).ConfigureAwait(false);

                    if (DUMP_INOUT)
                    {
                        m_dumpinfile.Write(len);
                        m_dumpinfile.Write(buffer, 0, len);
                    }

                    RCMD_REPLY recvRcmdHdr = MarshalHelper.RawDeserialize<RCMD_REPLY>(buffer, true);

                    // The reply is rejected when it is empty, from another server, or not a
                    // command reply; the command text is included in the error.
                    if ((recvRcmdHdr.Length == 0) ||
                        (recvRcmdHdr.ServerID != ((UInt16)Characteristic.QIBM_OPTION_RPC)) ||
                        (recvRcmdHdr.ReplyID != (UInt16)Opcode.OC_RCMD))
                        throw new RpcException(ixrinia.Resources.RuntimeErrors.ErrorIssuingRemoteCommandRequest, new[] { command });

                    // ErrorHandler always throws, so reaching the end of the method means success
                    // or suppressed messages.
                    if (wantMessages && recvRcmdHdr.ReturnCode != (int)ErrCode.EC_NONE)
                    {
                        // receive message(s)
                        if (recvRcmdHdr.MsgCnt != 0)
                        {
                            var offset = Marshal.SizeOf(typeof(RCMD_REPLY));

                            using (var stream1 = new MemoryStream(buffer, offset, buffer.Length - offset))
                            {
                                string[] messages = SetResponseProperty(recvRcmdHdr.MsgCnt, stream1);

                                ErrorHandler(recvRcmdHdr.ReturnCode, messages);
                            }
                        }
                        else
                        {
                            ErrorHandler(recvRcmdHdr.ReturnCode);
                        }
                    }
                }
                catch (RpcException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsSignificantlyDifferent, e);
                }
            }
        }

        /// <summary>
        /// Builds the command request: the fixed record followed directly by the command bytes,
        /// with Length covering both.
        /// </summary>
        private static void SetupRemoteCommandRequest(bool wantMessages, byte[] remoteCommandBytes, MemoryStream stream)
        {
            RCMD_REQUEST sendCommandHdr;
            sendCommandHdr.Length = Marshal.SizeOf(typeof(RCMD_REQUEST)) + remoteCommandBytes.Length;
            sendCommandHdr.HeadID = 0;
            sendCommandHdr.ServerID = ((UInt16)Characteristic.QIBM_OPTION_RPC);
            sendCommandHdr.Instance = 0;
            sendCommandHdr.CorrelationID = 0;
            // The template is the single suppress-messages byte.
            sendCommandHdr.TemplateLength = 1;
            sendCommandHdr.RequestID = (UInt16)RequestType.RQ_RCMD;
            if (wantMessages)
                sendCommandHdr.SuppressMessage = 0;
            else
                sendCommandHdr.SuppressMessage = 1;
            // InclLen counts the 4-byte InclLen and 2-byte Code fields plus the text. Example: a
            // 10-byte command gives InclLen 16.
            sendCommandHdr.InclLen = remoteCommandBytes.Length + 6;
            sendCommandHdr.Code = (UInt16)0x1101;
            var buffer = MarshalHelper.RawSerialize<RCMD_REQUEST>(sendCommandHdr, true);
            stream.Write(buffer, 0, buffer.Length);
            stream.Write(remoteCommandBytes, 0, remoteCommandBytes.Length);
        }

        /// <summary>
        /// Like CallRemoteCommandAsync with messages always requested. The messages are always
        /// parsed and returned on success, and a non-zero return code throws with those messages
        /// attached. A MsgCnt of 0 returns an empty array.
        /// </summary>
        public async Task<string[]> CallRemoteCommandMessagesAsync(string command)
        {
            string[] messages = null;
            if (string.IsNullOrWhiteSpace(command))
                throw new ArgumentException("command");

            var price = EBCDICTranscoders.ToBytes(m_sHostPage, command);

            using (var stream = new MemoryStream())
            {
                // remoteCommandBytes
                SetupRemoteCommandRequest(true, price, stream);

                try
                {
                    var bytes = stream.ToArray();

                    if (DUMP_INOUT)
                    {
                        m_dumpoutfile.Write(bytes.Length);
                        m_dumpoutfile.Write(bytes, 0, bytes.Length);
                    }

                    var outBytes = new byte[MAX_BUFFERLEN];
                    var len = await SendReceiveReplyAsync(bytes, outBytes).ConfigureAwait(false);

                    if (DUMP_INOUT)
                    {
                        m_dumpinfile.Write(len);
                        m_dumpinfile.Write(outBytes, 0, len);
                    }

                    RCMD_REPLY recvRcmdHdr = MarshalHelper.RawDeserialize<RCMD_REPLY>(outBytes, true);

                    if ((recvRcmdHdr.Length == 0) ||
                        (recvRcmdHdr.ServerID != ((UInt16)Characteristic.QIBM_OPTION_RPC)) ||
                        (recvRcmdHdr.ReplyID != (UInt16)Opcode.OC_RCMD))
                        throw new RpcException(ixrinia.Resources.RuntimeErrors.ErrorIssuingRemoteCommandRequest, new[] { command });

                    // receive message(s)
                    var offset = Marshal.SizeOf(typeof(RCMD_REPLY));
                    // Messages start after the command reply header and are parsed before the
                    // return code is checked, so they are available to both outcomes.
                    using (var stream1 = new MemoryStream(outBytes, offset, outBytes.Length - offset))
                    {
                        messages = SetResponseProperty(recvRcmdHdr.MsgCnt, stream1);
                    }

                    // ErrorHandler always throws, so messages are returned only when the return
                    // code is zero.
                    if (recvRcmdHdr.ReturnCode != (int)ErrCode.EC_NONE)
                        ErrorHandler(recvRcmdHdr.ReturnCode, messages);
                }
                catch (RpcException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsSignificantlyDifferent, e);
                }
            }

            return messages;
        }

        /// <summary>
        /// Signs on with the user ID and either a 10-byte password block or a 128-byte passphrase
        /// block, then validates the 24-byte reply. Text is encoded with m_iCCSID, because the host
        /// code page is not known until the attribute exchange that follows.
        /// </summary>
        private async Task StartServerAsync(Connection connection)
        {
            using (var stream = new MemoryStream())
            {
                // Short-password case: 38 + 16 = 54 bytes in total.
                var startSize = Marshal.SizeOf(typeof(START_SERVER_REQUEST)) + Marshal.SizeOf(typeof(PASSWD));
                START_SERVER_REQUEST sendStartHdr;
                sendStartHdr.Length = startSize;
                sendStartHdr.HeadID = 0;
                sendStartHdr.ServerID = ((UInt16)Characteristic.QIBM_OPTION_RPC);
                sendStartHdr.Instance = 0;
                sendStartHdr.CorrelationID = 0;
                // The template is the two option bytes, PasswordEncrypted and Reply.
                sendStartHdr.TemplateLength = 2;
                sendStartHdr.RequestID = (UInt16)RequestType.RQ_STARTSRVR;
                sendStartHdr.PasswordEncrypted = (byte)PwdOption.QWTPWD_TEXT;
                sendStartHdr.Reply = (byte)ServerReplyOption.QWTSTR_REPLY;
                // Length is the 16-byte size of the USERID block itself.
                sendStartHdr.UserID.Length = Marshal.SizeOf(typeof(USERID));
                sendStartHdr.UserID.Code = (UInt16)Characteristic.QIBM_CHAR_USER_ID;
                sendStartHdr.UserID.Text = new byte[10];
                // Prefilling with 0x40 leaves that byte in every position the encoded user name
                // does not overwrite.
                sendStartHdr.UserID.Text = Enumerable.Repeat((byte)0x40, Rpc.USERNAMESIZE).ToArray();
                RPCBinaryWriter.StringToByteArray(this.m_iCCSID, connection.Username, sendStartHdr.UserID.Text);

                // Passwords of at most 10 characters use the short block; longer ones switch to
                // the extended format below.
                if (connection.Password.Length <= Rpc.PASSWORDSIZE)
                {
                    PASSWD sendPwd;
                    sendPwd.Length = Marshal.SizeOf(typeof(PASSWD));
                    sendPwd.Code = (UInt16)Characteristic.QIBM_CHAR_PASSPHRASE;
                    sendPwd.Text = new byte[Rpc.PASSWORDSIZE];
                    sendPwd.Text = Enumerable.Repeat((byte)0x40, Rpc.PASSWORDSIZE).ToArray();
                    RPCBinaryWriter.StringToByteArray(m_iCCSID, connection.Password, sendPwd.Text);
                    var buffer = MarshalHelper.RawSerialize<START_SERVER_REQUEST>(sendStartHdr, true);
                    stream.Write(buffer, 0, buffer.Length);
                    var buffer1 = MarshalHelper.RawSerialize<PASSWD>(sendPwd, true);
                    stream.Write(buffer1, 0, buffer1.Length);
                }
                else
                {
                    // Passphrase is longer than 10, use extended password format
                    // userid 10 characters, password 128 characters
                    sendStartHdr.PasswordEncrypted = (byte)PwdOption.QWTPWD_TEXT_EXTENDED;
                    CLRPASSPHR sendPwdPhr;
                    sendPwdPhr.Code = (UInt16)Characteristic.JAVA_CHAR_PASSPHRASE;
                    // Length here is the character count of the password plus the 138-byte block
                    // size, not a fixed block size.
                    sendPwdPhr.Length = connection.Password.Length + Marshal.SizeOf(typeof(CLRPASSPHR));
                    sendPwdPhr.CCSID = m_iCCSID;
                    sendPwdPhr.Text = new byte[Rpc.PASSWORDEXTSIZE];
                    sendPwdPhr.Text = Enumerable.Repeat((byte)0x40, Rpc.PASSWORDEXTSIZE).ToArray();
                    RPCBinaryWriter.StringToByteArray(this.m_iCCSID, connection.Password, sendPwdPhr.Text);
                    // Recomputes the request length for the larger block: 38 + 138 = 176 bytes.
                    startSize = Marshal.SizeOf(typeof(START_SERVER_REQUEST)) + Marshal.SizeOf(typeof(CLRPASSPHR));
                    sendStartHdr.Length = startSize;
                    var buffer = MarshalHelper.RawSerialize<START_SERVER_REQUEST>(sendStartHdr, true);
                    stream.Write(buffer, 0, buffer.Length);
                    var buffer1 = MarshalHelper.RawSerialize<CLRPASSPHR>(sendPwdPhr, true);
                    stream.Write(buffer1, 0, buffer1.Length);
                }

                try
                {
                    var bytes = stream.ToArray();

                    // The reply buffer is exactly 24 bytes, so SendReceiveReplyAsync stops once
                    // that many bytes are in.
                    var outBytes = new byte[Marshal.SizeOf(typeof(START_SERVER_REPLY))];
                    var len = await SendReceiveReplyAsync(bytes, outBytes).ConfigureAwait(false);

                    if (DUMP_INOUT)
                    {
                        m_dumpinfile.Write(len);
                        m_dumpinfile.Write(outBytes, 0, len);
                    }

                    START_SERVER_REPLY recvStartHdr = MarshalHelper.RawDeserialize<START_SERVER_REPLY>(outBytes, true);

                    // A reply from another server or of another kind is reported as an unknown
                    // user profile.
                    if ((recvStartHdr.ServerID != ((UInt16)Characteristic.QIBM_OPTION_RPC)) ||
                        (recvStartHdr.ReplyID != (UInt16)Opcode.OC_STARTSRVR))
                        throw new RpcException(ixrinia.Resources.RuntimeErrors.UnknownUserProfileId);
                    // A non-zero primary code goes to StartJobErrorHandler. Combinations it does
                    // not list return without an exception, so the connect continues.
                    if (recvStartHdr.PrimaryReturnCode != 0)
                        StartJobErrorHandler(recvStartHdr.PrimaryReturnCode, recvStartHdr.SecondayReturnCode);
                }
                catch (RpcException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsSignificantlyDifferent, e);
                }
            }
        }

        /// <summary>
        /// Sends a header-only end request with ForceSend and does not wait for a reply. Any
        /// failure, including a null client, is wrapped in RpcException.
        /// </summary>
        private void EndJob()
        {
            // send END request
            END_JOB_REQUEST sendEndHdr;
            // The constant's value, 20, equals the 20-byte size of END_JOB_REQUEST, which is the
            // whole request.
            sendEndHdr.Length = Rpc.RPCSERVER_OS400;
            sendEndHdr.HeadID = (UInt16)0;
            sendEndHdr.ServerID = 0xE008;
            sendEndHdr.Instance = 0;
            sendEndHdr.CorrelationID = 0;
            sendEndHdr.TemplateLenghth = 0;
            sendEndHdr.RequestID = (UInt16)RequestType.RQ_END;

            try
            {
                var bytes = MarshalHelper.RawSerialize<END_JOB_REQUEST>(sendEndHdr, true);
                // Only the outgoing bytes are dumped, since no reply is read.
                m_TcpClient.ForceSend(bytes);

                if (DUMP_INOUT)
                {
                    m_dumpoutfile.Write(bytes.Length);
                    m_dumpoutfile.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsSignificantlyDifferent, e);
            }
        }

        /// <summary>
        /// Sends the client CCSID, NLV and version, then reads the 36-byte reply. It sets
        /// m_sHostPage from the server CCSID and m_iHostNLV from the server NLV text; these
        /// settings are kept even if a later check throws.
        /// </summary>
        private async Task ExchangeAttributeAsync()
        {
            EXCHANGE_REQUEST sendExchHdr;
            // 34 is the full size of EXCHANGE_REQUEST, and 14 below is 34 minus the 20-byte
            // header.
            sendExchHdr.Length = 34;
            sendExchHdr.HeadID = 0;
            sendExchHdr.ServerID = ((UInt16)Characteristic.QIBM_OPTION_RPC);
            sendExchHdr.Instance = 0;
            sendExchHdr.CorrelationID = 0;
            sendExchHdr.TemplateLenghth = 14;
            sendExchHdr.RequestID = (UInt16)RequestType.RQ_EXCH;
            sendExchHdr.ClientCCSID = m_iCCSID;
            sendExchHdr.ClientNLV = null;
            sendExchHdr.ClientVersion = 1;
            sendExchHdr.ClientStreamLevel = 0;
            sendExchHdr.ClientNLV = new byte[4];
            // The NLV number is written as its decimal text in m_iCCSID into a 4-byte field.
            RPCBinaryWriter.StringToByteArray(m_iCCSID, m_iNLV.ToString(), sendExchHdr.ClientNLV);

            try
            {
                EXCHANGE_REPLY recvExchHdr;

                var requestBytes = MarshalHelper.RawSerialize<EXCHANGE_REQUEST>(sendExchHdr, true);

                if (DUMP_INOUT)
                {
                    m_dumpoutfile.Write(requestBytes.Length);
                    m_dumpoutfile.Write(requestBytes, 0, requestBytes.Length);
                }

                var responseBuffer = new byte[Marshal.SizeOf(typeof(EXCHANGE_REPLY))];
                var len = await SendReceiveReplyAsync(requestBytes, responseBuffer).ConfigureAwait(false);

                if (DUMP_INOUT)
                {
                    m_dumpinfile.Write(len);
                    m_dumpinfile.Write(responseBuffer, 0, len);
                }

                recvExchHdr = MarshalHelper.RawDeserialize<EXCHANGE_REPLY>(responseBuffer, true);

                // The host code page must be set before the next line, which decodes the server
                // NLV with it.
                m_sHostPage = (Int16)CodePage.GetCorrectedECP(recvExchHdr.ServerCCSID);

                // A non-numeric server NLV throws before the server ID and reply ID are checked.
                if (!Int32.TryParse(EBCDICTranscoders.ToString(m_sHostPage, recvExchHdr.ServerNLV), out m_iHostNLV))
                    throw new RpcException(ixrinia.Resources.RuntimeErrors.ClientLogicError);

                // A reply from another server or of another kind is treated as a client logic
                // error.
                if ((recvExchHdr.ServerID != ((UInt16)Characteristic.QIBM_OPTION_RPC)) ||
                    (recvExchHdr.ReplyID != (UInt16)Opcode.OC_EXCH))
                    throw new RpcException(ixrinia.Resources.RuntimeErrors.ClientLogicError);

                // A return code of 262 (0x106) is tolerated along with success; any other non-zero
                // code throws through ErrorHandler.
                if (recvExchHdr.ReturnCode != (int)ErrCode.EC_NONE &&
                    recvExchHdr.ReturnCode != 262)
                    ErrorHandler(recvExchHdr.ReturnCode);
            }
            catch (RpcException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsSignificantlyDifferent, e);
            }
        }

        /// <summary>
        /// Maps start-server primary and secondary codes to RpcException. Any primary other than 1,
        /// 2 or 3 throws a generic start-server error. An unlisted secondary under 1, 2 or 3 falls
        /// through to break and returns normally; for example, primary 1 with secondary 4 raises
        /// nothing.
        /// </summary>
        private void StartJobErrorHandler(int PrimaryCode, int SecondaryCode)
        {
            switch (PrimaryCode)
            {
                case 1:
                    switch (SecondaryCode)
                    {
                        case 3: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnknownUserProfileId);
                        case 7: throw new RpcException(ixrinia.Resources.RuntimeErrors.ExpiredUserProfile);
                        case 8: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToConvertModuleData);
                        case 9: throw new RpcException(ixrinia.Resources.RuntimeErrors.LimitedUserSecurityViolation);
                        case 10: throw new RpcException(ixrinia.Resources.RuntimeErrors.UserBlocked);
                    }
                    break;
                case 2:
                    switch (SecondaryCode)
                    {
                        case 1: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToResolveInterfaceProtocol);
                        case 2: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToStartInterfaceProtocol);
                    }
                    break;
                case 3:
                    switch (SecondaryCode)
                    {
                        case 11: throw new RpcException(ixrinia.Resources.RuntimeErrors.AttributesNotExachanged);
                        case 12: throw new RpcException(ixrinia.Resources.RuntimeErrors.ModuleDataNotConverted);
                        case 13: throw new RpcException(ixrinia.Resources.RuntimeErrors.PasswordEmbeddedDataNotConverted);
                    }
                    break;
                default:
                    throw new RpcException(ixrinia.Resources.RuntimeErrors.StartServerError);
            }
        }

        /// <summary>
        /// Maps a return code to an RpcException carrying the host messages. Every case, including
        /// the default, throws, so this method never returns normally.
        /// </summary>
        private void ErrorHandler(int ReturnCode, string[] messages)
        {
            switch (ReturnCode)
            {
                case 0x100: throw new RpcException(ixrinia.Resources.RuntimeErrors.ServerLogicError, messages);
                case 0x101: throw new RpcException(ixrinia.Resources.RuntimeErrors.ClientLogicError, messages);
                case 0x102: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToConvertCodePage, messages);
                case 0x103: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnsupportedRpcCapability, messages);
                case 0x104: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToConvertNationalLanguageVersion, messages);
                case 0x105: throw new RpcException(ixrinia.Resources.RuntimeErrors.NLVNotInstalled, messages);
                case 0x106: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToConvertData, messages);
                case 0x107: throw new RpcException(ixrinia.Resources.RuntimeErrors.ServerTimeOut, messages);
                case 0x108: throw new RpcException(ixrinia.Resources.RuntimeErrors.BadRpcHeader, messages);
                case 0x200: throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsSignificantlyDifferent, messages);
                case 0x201: throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsSlightlyDifferent, messages);
                case 0x202: throw new RpcException(ixrinia.Resources.RuntimeErrors.RecordsDifferentInSubById, messages);
                case 0x203: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToOpenOrAllocateSpecifiedFile, messages);
                case 0x204: throw new RpcException(ixrinia.Resources.RuntimeErrors.FilesMemberCountOrLockUnmatched, messages);
                case 0x205: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToFindSpecifiedField, messages);
                case 0x300: throw new RpcException(ixrinia.Resources.RuntimeErrors.ParameterLenOrAttrUnmatched, messages);
                case 0x301: throw new RpcException(ixrinia.Resources.RuntimeErrors.StructLenUnmatchd, messages);
                case 0x302: throw new RpcException(ixrinia.Resources.RuntimeErrors.StructualMembersUnmatched, messages);
                case 0x303: throw new RpcException(ixrinia.Resources.RuntimeErrors.IncorrectAttrElementOrUnmatchedDataLen, messages);
                case 0x304: throw new RpcException(ixrinia.Resources.RuntimeErrors.UnableToFindPointer, messages);
                case 0x305: throw new RpcException(ixrinia.Resources.RuntimeErrors.RetCodeOutOfRange, messages);
                case 0x400: throw new RpcException(ixrinia.Resources.RuntimeErrors.ExchangeAttrFlowOrderError, messages);
                case 0x500: throw new RpcException(ixrinia.Resources.RuntimeErrors.RequestHdrIDZero, messages);
                case 0x501: throw new RpcException(ixrinia.Resources.RuntimeErrors.InvalidMIHeader, messages);
                default: throw new RpcException(ixrinia.Resources.RuntimeErrors.ErrorIssuingRpcRequest, messages);
            }
        }

        /// <summary>
        /// Used when the reply holds no messages; passes an empty array so the messages argument is
        /// never null.
        /// </summary>
        private void ErrorHandler(int ReturnCode)
        {
            ErrorHandler(ReturnCode, new string[] { });
        }

        /// <summary>
        /// Byte size of a scalar element type from Marshal.SizeOf of the matching CLR type. Types
        /// not listed give 0.
        /// </summary>
        private static int SizeOfBasicType(int iType)
        {
            switch (iType)
            {
                case ixrinia.Objects.ElementType.VCHAR: return Marshal.SizeOf(typeof(byte));
                case ixrinia.Objects.ElementType.VSHORT: return Marshal.SizeOf(typeof(short));
                case ixrinia.Objects.ElementType.VINT: return Marshal.SizeOf(typeof(int));
                case ixrinia.Objects.ElementType.VFLOAT: return Marshal.SizeOf(typeof(float));
                case ixrinia.Objects.ElementType.VDOUBLE: return Marshal.SizeOf(typeof(double));
            }

            return 0;
        }

        /// <summary>
        /// Size of a string including one extra unit: (length + 1) times the marshalled size of the
        /// character type. Example: a VCHAR_P length of 5 gives 6 bytes. Non-string types give 0.
        /// </summary>
        private static int SizeOfStringType(int iType, int length)
        {
            switch (iType)
            {
                case ixrinia.Objects.ElementType.VCHAR_P: return (length + 1) * Marshal.SizeOf(typeof(byte));
                case ixrinia.Objects.ElementType.VWCHAR_P: return (length + 1) * Marshal.SizeOf(typeof(char));
            }

            return 0;
        }

        /// <summary>
        /// Sums the element sizes of a record in order; out-only elements count 0 because
        /// writeVElement sends nothing for them.
        /// </summary>
        private static int SizeOfVRecord(ixrinia.Objects.VRecord pRecord)
        {
            var size = 0;
            for (int i = 0; i < pRecord.Count; i++)
            {
                size += SizeOfVElement(pRecord[i]);
            }

            return size;
        }

        /// <summary>
        /// Outgoing byte size of one element, recursing into nested records. Unknown types count 0.
        /// </summary>
        private static int SizeOfVElement(ixrinia.Objects.VElement pElement)
        {
            // If its out only don't send
            if (pElement.Definition.Usage == ixrinia.Objects.VDefinition.VUSAGE_OUT)
                return 0;

            switch (pElement.Definition.TypeInt)
            {
                case ixrinia.Objects.ElementType.VDOUBLE:
                case ixrinia.Objects.ElementType.VCHAR:
                case ixrinia.Objects.ElementType.VSHORT:
                case ixrinia.Objects.ElementType.VINT:
                case ixrinia.Objects.ElementType.VFLOAT:
                    return SizeOfBasicType(pElement.Definition.TypeInt);

                case ixrinia.Objects.ElementType.VCHAR_P:
                case ixrinia.Objects.ElementType.VWCHAR_P:
                    // Fixed strings use their declared length. Example: a VCHAR_P length of 8
                    // gives 9 bytes.
                    if (pElement.Definition.IsFixed)
                        return SizeOfStringType(pElement.Definition.TypeInt, pElement.Definition.Length);
                    // Variable strings add one to the current text length before SizeOfStringType
                    // adds another. Example: "abc" gives (3 + 1 + 1) = 5 bytes.
                    return SizeOfStringType(pElement.Definition.TypeInt, (((string)pElement.Value)).Length + 1);

                case ixrinia.Objects.ElementType.VSTRUCT:
                    // A structure with a user type is sized as a record; otherwise its Value is
                    // sized by its own runtime type.
                    if (pElement.Definition.UserType != null)
                        return SizeOfVRecord((ixrinia.Objects.VRecord)pElement.Value);
                    return SizeOfValue(pElement.Value);

                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Sizes a Value by its runtime type, using the current string length plus one for strings.
        /// Unknown types give 0.
        /// </summary>
        private static int SizeOfValue(ixrinia.Objects.Value value)
        {
            switch (value.Type)
            {
                case ixrinia.Objects.ElementType.VDOUBLE:
                case ixrinia.Objects.ElementType.VCHAR:
                case ixrinia.Objects.ElementType.VSHORT:
                case ixrinia.Objects.ElementType.VINT:
                case ixrinia.Objects.ElementType.VFLOAT:
                    return SizeOfBasicType(value.Type);

                case ixrinia.Objects.ElementType.VCHAR_P:
                case ixrinia.Objects.ElementType.VWCHAR_P:
                    return SizeOfStringType(value.Type, ((string)value).Length);

                case ixrinia.Objects.ElementType.VSTRUCT:
                    return SizeOfVRecord((ixrinia.Objects.VRecord)value);

                default:
                    break;
            }

            return 0;
        }

        //
        // Read the stream and convert to the structure
        //
        private void readVRecord(ixrinia.Objects.VRecord pRecord, RPCBinaryReader pSrc)
        {
            // Fills each element of the record in place, in order, from the reader's current
            // position.
            for (int i = 0; i < pRecord.Count; i++)
            {
                readVElement(pRecord[i], pSrc);
            }
        }

        /// <summary>
        /// Reads one element from the reader and replaces its Value. Unlike writeVElement, no
        /// element is skipped for being out-only.
        /// </summary>
        private void readVElement(ixrinia.Objects.VElement pElement, RPCBinaryReader pSrc)
        {
            var iType = pElement.Definition.TypeInt;

            switch (iType)
            {
                case ixrinia.Objects.ElementType.VCHAR:
                    var c = pSrc.ByteArrayToByte();
                    pElement.Value = ixrinia.Objects.Value.From(c);
                    break;

                case ixrinia.Objects.ElementType.VSHORT:
                    short n = pSrc.ByteArrayToShort();
                    pElement.Value = ixrinia.Objects.Value.From(n);
                    break;

                case ixrinia.Objects.ElementType.VINT:
                    var i = pSrc.ByteArrayToInt();
                    pElement.Value = ixrinia.Objects.Value.From(i);
                    break;

                case ixrinia.Objects.ElementType.VFLOAT:
                    float f = pSrc.ByteArrayToFloat();
                    pElement.Value = ixrinia.Objects.Value.From(f);
                    break;

                case ixrinia.Objects.ElementType.VDOUBLE:
                    double d = pSrc.ByteArrayToDouble();
                    pElement.Value = ixrinia.Objects.Value.From(d);
                    break;

                case ixrinia.Objects.ElementType.VCHAR_P:
                case ixrinia.Objects.ElementType.VWCHAR_P:
                    var szLen = 0;
                    // Fixed strings pass Length - 1, and SizeOfStringType adds 1 back. Example: a
                    // VCHAR_P length of 8 reads 8 bytes.
                    if (pElement.Definition.IsFixed)
                    {
                        szLen = SizeOfStringType(pElement.Definition.TypeInt, (pElement.Definition.Length - 1));
                    }
                    else
                    {
                        // Variable strings are sized from the element's current value, so that
                        // value must already hold a string of the expected length.
                        szLen = SizeOfStringType(pElement.Definition.TypeInt, ((string)pElement.Value).Length - 1);
                    }
                    // Structure strings are decoded with m_iCCSID, while top-level string
                    // parameters use m_sHostPage.
                    var stringValue = pSrc.ByteArrayToString((Int16)m_iCCSID, szLen);
                    pElement.Value = ixrinia.Objects.Value.From(stringValue);
                    break;

                // Nested records are filled in place, so the element must already hold a VRecord
                // of the right shape.
                case ixrinia.Objects.ElementType.VSTRUCT:
                    var recordValue = (ixrinia.Objects.VRecord)pElement.Value;
                    readVRecord(recordValue, pSrc);
                    break;
            }
        }

        /// <summary>
        /// Decodes ParmVal according to ParmType, starting at offset 0. Strings use ParmLen bytes
        /// in the host code page. Structures fill the record already held in Val, and unknown types
        /// return a default Value.
        /// </summary>
        private ixrinia.Objects.Value readValue(ixrinia.Communications.RPCParameter param)
        {
            var byteArray = new RPCBinaryReader(param.ParmVal, 0);
            switch (param.ParmType)
            {
                case ixrinia.Objects.ElementType.VCHAR: return ixrinia.Objects.Value.From(byteArray.ByteArrayToByte());
                case ixrinia.Objects.ElementType.VSHORT: return ixrinia.Objects.Value.From(byteArray.ByteArrayToShort());
                case ixrinia.Objects.ElementType.VINT: return ixrinia.Objects.Value.From(byteArray.ByteArrayToInt());
                case ixrinia.Objects.ElementType.VFLOAT: return ixrinia.Objects.Value.From(byteArray.ByteArrayToFloat());
                case ixrinia.Objects.ElementType.VDOUBLE: return ixrinia.Objects.Value.From(byteArray.ByteArrayToDouble());
                case ixrinia.Objects.ElementType.VCHAR_P:
                case ixrinia.Objects.ElementType.VWCHAR_P:
                    {
                        return ixrinia.Objects.Value.From(byteArray.ByteArrayToString(m_sHostPage, param.ParmLen));
                    }
                case ixrinia.Objects.ElementType.VSTRUCT:
                    {
                        // The existing record from Val supplies the layout, and its elements
                        // receive the decoded values; a null record stays null.
                        var structVal = (ixrinia.Objects.VRecord)param.Val;
                        if (structVal != null)
                            readVRecord(structVal, byteArray);
                        return new ixrinia.Objects.Value(structVal);
                    }
                default: return default(ixrinia.Objects.Value);
            }
        }

        //
        // Convert the structure and write to the stream
        //
        private void writeVRecord(ixrinia.Objects.VRecord pRecord, RPCBinaryWriter pDest)
        {
            // Writes each element of the record in order to the shared writer.
            for (var i = 0; i < pRecord.Count; i++)
            {
                writeVElement(pRecord[i], pDest);
            }
        }

        /// <summary>
        /// Encodes one element. Out-only elements and by-reference strings write nothing.
        /// </summary>
        private void writeVElement(ixrinia.Objects.VElement pElement, RPCBinaryWriter pDest)
        {
            // If its out only don't send
            if (pElement.Definition.Usage == ixrinia.Objects.VDefinition.VUSAGE_OUT)
                return;

            int szLen = 0;
            var iType = pElement.Definition.TypeInt;

            switch (iType)
            {
                case ixrinia.Objects.ElementType.VCHAR:
                    var c = (byte)pElement.Value;
                    pDest.ByteToByteArray(c);
                    break;

                case ixrinia.Objects.ElementType.VSHORT:
                    var s = (short)pElement.Value;
                    pDest.ShortToByteArray(s);
                    break;

                case ixrinia.Objects.ElementType.VINT:
                    var i = (int)pElement.Value;
                    pDest.IntToByteArray(i);
                    break;

                case ixrinia.Objects.ElementType.VFLOAT:
                    var f = (float)pElement.Value;
                    pDest.FloatToByteArray(f);
                    break;

                case ixrinia.Objects.ElementType.VDOUBLE:
                    var d = (double)pElement.Value;
                    pDest.DoubleToByteArray(d);
                    break;

                case ixrinia.Objects.ElementType.VCHAR_P:
                case ixrinia.Objects.ElementType.VWCHAR_P:
                    if (pElement.Definition.IsByRef) break;
                    // Passes the text length minus one to SizeOfStringType, which adds one back.
                    // Example: "abc" gives 3 bytes for VCHAR_P.
                    szLen = SizeOfStringType(pElement.Definition.TypeInt, (((string)pElement.Value)).Length - 1);
                    pDest.StringToByteArray((Int16)m_iCCSID, (string)pElement.Value, szLen);
                    break;

                case ixrinia.Objects.ElementType.VSTRUCT:
                    var recordValue = (ixrinia.Objects.VRecord)pElement.Value;
                    writeVRecord(recordValue, pDest);
                    break;
            }
        }

        /// <summary>
        /// Encodes argVal by ParmType into a fresh buffer, then stores the bytes in ParmVal and
        /// their count in ParmLen. For unsupported types it clears both and returns early.
        /// </summary>
        private void writeValue(ixrinia.Communications.RPCParameter param, ixrinia.Objects.Value argVal)
        {
            using (var memStream = new MemoryStream())
            {
                var writer = new RPCBinaryWriter(memStream);
                switch (param.ParmType)
                {
                    case ixrinia.Objects.ElementType.VCHAR:
                        var i = (byte)argVal;
                        writer.ByteToByteArray(i);
                        break;

                    case ixrinia.Objects.ElementType.VSHORT:
                        var s = (short)argVal;
                        writer.ShortToByteArray(s);
                        break;

                    case ixrinia.Objects.ElementType.VINT:
                        var c = (int)argVal;
                        writer.IntToByteArray(c);
                        break;

                    case ixrinia.Objects.ElementType.VFLOAT:
                        // The value is unboxed as double and then narrowed to float.
                        var f = (float)(double)argVal;
                        writer.FloatToByteArray(f);
                        break;

                    case ixrinia.Objects.ElementType.VDOUBLE:
                        double d = (double)argVal;
                        writer.DoubleToByteArray(d);
                        break;

                    case ixrinia.Objects.ElementType.VCHAR_P:
                    case ixrinia.Objects.ElementType.VWCHAR_P:
                        //  fixed length string fill spaces at the end
                        string str = (string)argVal;
                        // A string shorter than ParmLen is padded with spaces. Example: "AB" with
                        // ParmLen 5 becomes "AB   ".
                        if (str.Length < param.ParmLen)
                        {
                            str += new string(' ', param.ParmLen - str.Length);
                        }
                        writer.StringToByteArray(m_sHostPage, str, param.ParmLen);
                        break;

                    case ixrinia.Objects.ElementType.VSTRUCT:
                        var structVal = (ixrinia.Objects.VRecord)argVal;
                        if (structVal != null)
                        {
                            // These interim ParmLen and ParmVal values are replaced below by the
                            // bytes actually written. A null record writes nothing, which leaves
                            // ParmVal empty and ParmLen 0.
                            param.ParmLen = SizeOfVRecord(structVal);
                            param.ParmVal = new byte[param.ParmLen];
                            writeVRecord(structVal, writer);
                        }
                        break;

                    // Unsupported types send no value bytes, and the return skips the assignments
                    // below.
                    default:
                        param.ParmLen = 0;
                        param.ParmVal = null;
                        return;
                }

                // ParmLen always ends up as the number of bytes actually encoded, whatever it was
                // before.
                param.ParmVal = memStream.ToArray();
                param.ParmLen = param.ParmVal.Length;
            }
        }

        /// <summary>
        /// Returns the client NLV taken from the connection, not the one reported by the host.
        /// </summary>
        public int NLV()
        {
            return m_iNLV;
        }
    }
}
