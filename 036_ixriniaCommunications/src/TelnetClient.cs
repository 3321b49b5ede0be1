/*
 * Runs one terminal session over an ITcpClient: it connects, negotiates options, then splits
 * incoming bytes into data blocks and Telnet commands and buffers outgoing bytes. Negotiation
 * takes one of two paths. Batch mode exchanges a fixed binary header. Otherwise a Telnet
 * DO/WILL/SB loop runs until the host has asked for the terminal type. Input sits in
 * m_InputBuffer: m_InputIterator marks the read position and m_InputCount counts unread bytes.
 * GetDataAsync fills the buffer and GetCommand consumes it. Output gathers in m_OutputBuffer
 * through SendData/SendDataAsync and leaves only on ForceSend or Flush. Callers use ConnectAsync,
 * then SetOptionsAsync, then repeated ReadAsync calls that raise DataRead and EndOfRow.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace ixrinia.Communications
{
    /// <summary>
    /// Disposing only disposes the TCP client; Close also clears the certificate callback. Both
    /// buffers and the unread count live in this instance, so reads and sends must not overlap.
    /// </summary>
    public class TelnetClient : ITelnetClient, IDisposable
    {
        /// <summary>
        /// Owned by this client: closed by Close and disposed by Dispose.
        /// </summary>
        private readonly ITcpClient m_TcpClient;
        private readonly TelnetClientOptions m_TelnetClientOptions;
        private readonly ILogger m_Logger;

        /// <summary>
        /// Size of both the input and output buffers. It also caps one receive at BufferSize minus
        /// the bytes already held, and is the chunk size SendData sends directly.
        /// </summary>
        public const Int32 BufferSize = 4096;

        /// <summary>
        /// These four arrays are sent as-is, in the order ProtocolHeader, user length, separator,
        /// keyboard type, charset, code page, workstation type, during the batch handshake.
        /// </summary>
        public static readonly byte[] ProtocolVersion = { 0, 0, 0, 0, 6 };
        public static readonly byte[] ProtocolHeader = { 0, 0, 0, 25, 30 };
        public static readonly byte[] TelnetSeparator = { 0, 124 };
        public static readonly byte[] TelnetKeyboardType = { 0, 32, 0, 32, 0, 32 };

        /// <summary>
        /// IAC NOP; GetDataAsync sends it as a keep-alive each time the KeepAlive interval passes
        /// with no data received.
        /// </summary>
        public static readonly byte[] NOPCommand = { 0xFF, 0xF1 };
        /// <summary>
        /// IAC EOR; Flush appends it when SendEOR is true, which marks the end of a record for the
        /// host.
        /// </summary>
        public static readonly byte[] EORCommand = { 0xFF, 0xEF };

        /// <summary>
        /// IAC SB for Telnet option 24 (terminal type) with sub-code IS (0). The terminal name and
        /// SubNegotiationEndCommand must follow.
        /// </summary>
        public static readonly byte[] TerminalTypeCommand = { 0xFF, 0xFA, 24, 0 };
        /// <summary>
        /// IAC SB for Telnet option 39 (new environment) with sub-code IS (0). The environment
        /// callback writes the body before SubNegotiationEndCommand.
        /// </summary>
        public static readonly byte[] NewEnvironmentCommand = { 0xFF, 0xFA, 39, 0 };
        public static readonly byte[] SubNegotiationEndCommand = { 0xFF, 0xF0 };

        /// <summary>
        /// Both names are searched for in the text of a host's option-39 subnegotiation. If VAR_DEV
        /// appears, device-name handling starts; the 8 characters after VAR_SEED become
        /// m_PasswordSeed.
        /// </summary>
        private const string VAR_DEV = "DEVNAME";
        private const string VAR_SEED = "IBMRSEED";

        /// <summary>
        /// EndOfRow is raised for each Telnet EOR command. DataRead carries each data block and
        /// whether a record end follows it.
        /// </summary>
        public event EndOfRowHandler EndOfRow;
        public event DataReadHandler DataRead;

        /// <summary>
        /// Supplies the terminal name sent in the terminal-type reply. If there is no handler, an
        /// empty name is sent.
        /// </summary>
        public event TerminalTypeHandler TerminalType;

        /// <summary>
        /// The three shorter constructors chain down to the four-argument one. They create a
        /// TelnetTcpClient or default options when none is given.
        /// </summary>
        public TelnetClient(Connection connection, ILoggerFactory loggerFactory)
            : this(connection, new TelnetTcpClient(loggerFactory), loggerFactory)
        {
        }

        public TelnetClient(Connection connection, ILoggerFactory loggerFactory, TelnetClientOptions options)
            : this(connection, new TelnetTcpClient(loggerFactory), loggerFactory, options)
        {
        }

        public TelnetClient(Connection connection, ITcpClient tcpClient, ILoggerFactory loggerFactory)
            : this(connection, tcpClient, loggerFactory, new TelnetClientOptions())
        {
        }

        public void Dispose()
        {
            m_TcpClient?.Dispose();
        }

        /// <summary>
        /// A null connection raises ArgumentException. Rows, Columns and the flags start cleared.
        /// ScreenSize takes the connection's screen size enum as an int, which
        /// SetTelnetOptionsAsync reads once before resetting it.
        /// </summary>
        public TelnetClient(Connection connection, ITcpClient tcpClient, ILoggerFactory loggerFactory,
            TelnetClientOptions options)
        {
            Connection = connection ?? throw new ArgumentException(nameof(connection));
            DeviceName = connection.DeviceNameExpanded;
            ResendDeviceName = false;
            Rows = 0;
            Columns = 0;
            ScreenSize = (int)connection.ScreenSize;
            CouldBe27x132 = false;
            UseLine25 = false;
            NoTelnetEnvVar3270 = false;
            m_InputCount = 0;
            m_InputIterator = new BufferIterator<byte>(m_InputBuffer);
            m_OutputIterator = new BufferIterator<byte>(m_OutputBuffer);
            m_TcpClient = tcpClient;
            m_TelnetClientOptions = options;
            m_Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.Communication);

            // Starts as eight NUL characters and changes only when GetCommand finds a seed of at
            // least 8 characters in an environment request.
            m_PasswordSeed = new string('\0', 8);
        }

        public string ResolvedHostName
        {
            // Null when there is no TCP client; otherwise whatever name the client resolved while
            // connecting.
            get { return m_TcpClient?.ResolvedHostName; }
        }

        /// <summary>
        /// Starts from the connection's expanded device name. IncrementDeviceName rewrites it when
        /// the host reports a device-name conflict.
        /// </summary>
        public string DeviceName { get; private set; }
        /// <summary>
        /// Set by GetCommand when the host's environment request mentions VAR_DEV. While true, the
        /// environment reply is flushed at once instead of staying buffered.
        /// </summary>
        public bool ResendDeviceName { get; set; }

        /// <summary>
        /// Rows and Columns are set to 24 and 80 when the host requests the terminal type.
        /// </summary>
        public Int32 Columns { get; set; }
        public Int32 Rows { get; set; }

        public UInt16 Port
        {
            // Batch mode always uses port 4004. Otherwise the secure or plain Telnet port is
            // chosen by IsTelnetSecure.
            get { return this.Connection.UseBatchMode ? (ushort)4004 : this.Connection.IsTelnetSecure ? this.Connection.TelnetSecurePort : this.Connection.TelnetPort; }
        }
        public Boolean NonBusyKeySent { get; set; }

        public Connection Connection { get; }

        public Int16 HostCodePage
        {
            get
            {
                // Convert.ToInt16 throws instead of truncating when the code page value does not
                // fit in 16 bits.
                return Convert.ToInt16(this.Connection.HostCodePage);
            }
        }

        public Boolean Is5250Printer
        {
            // GetCommand checks this when a device-name conflict is reported: printers always
            // fail, while displays may retry with a new name.
            get { return this.Connection.DeviceType == ConnectionDevices.Printer5250; }
        }

        /// <summary>
        /// Zero means no size has been negotiated yet. Both negotiation paths reset it to 0. The
        /// terminal-type exchange sets it to 1920 (24 × 80), which lets the Telnet loop finish.
        /// </summary>
        public Int32 ScreenSize { get; set; }

        public Boolean HasValidScreenSize
        {
            get { return ScreenSize > 0; }
        }

        /// <summary>
        /// Batch mode sets this from the connection's 27x132 setting. Telnet mode sets it from
        /// whether ScreenSize was 1 before negotiation.
        /// </summary>
        public Boolean CouldBe27x132 { get; set; }

        public Boolean UseLine25 { get; set; }

        /// <summary>
        /// Null or a non-positive span turns keep-alives off. Any positive span makes GetDataAsync
        /// send NOPs while waiting for data.
        /// </summary>
        public TimeSpan? KeepAlive { get; set; }

        /// <summary>
        /// Only affects 3270 display connections: when set, the new-environment option is refused
        /// with WONT/DONT.
        /// </summary>
        public Boolean NoTelnetEnvVar3270 { get; set; }

        public Boolean SendEOR
        {
            // EOR markers are only used outside batch mode.
            get { return !this.Connection.UseBatchMode; }
        }

        /// <summary>
        /// When set, this fully replaces the Connection.Verify rules in
        /// OnRemoteCertificateValidationCallback.
        /// </summary>
        public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

        /// <summary>
        /// Picks the batch handshake or Telnet negotiation from the connection mode.
        /// </summary>
        public virtual async Task SetOptionsAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (this.Connection.UseBatchMode)
                {
                    await SetBatchOptionsAsync(cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await SetTelnetOptionsAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            catch (HostException exception)
            {
                // These two codes pass through unchanged so callers can tell a device-name
                // conflict apart from a general failure. Other HostExceptions are wrapped as
                // TelnetNegotiation with the original as inner exception. Non-HostExceptions such
                // as TimeoutException are not caught here.
                if (exception.ErrorCode == (Int32)HostError.TelnetInternalSSRV ||
                    exception.ErrorCode == (Int32)HostError.TelnetNegotiation)
                {
                    throw;
                }

                throw new HostException(HostError.TelnetNegotiation, exception);
            }
        }

        protected void OnEndOfRow()
        {
            EndOfRow?.Invoke();
        }

        protected void OnDataRead(Byte[] dataBlock, Boolean complete)
        {
            DataRead?.Invoke(dataBlock, complete);
        }

        /// <summary>
        /// The callback gets this client and the current seed. It runs between the new-environment
        /// header and the end marker, so anything it writes with SendDataAsync becomes the body of
        /// that reply.
        /// </summary>
        protected async Task OnNewEnvironmentAsync(CancellationToken cancellationToken)
        {
            if (m_TelnetClientOptions.IntialiseEnvironmentAsyncCallback != null)
            {
                await m_TelnetClientOptions.IntialiseEnvironmentAsyncCallback(this, m_PasswordSeed, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        protected string OnTerminalType()
        {
            if (TerminalType == null)
                return string.Empty;

            return TerminalType();
        }

        /// <summary>
        /// Sends the protocol version, checks the host's reply, sends the header block, and
        /// consumes a one-byte marker plus four more bytes of the second reply. Reads use
        /// CancellationToken.None, so only the connection timeout in GetDataWithTimeoutAsync can
        /// end a wait, not the caller's token.
        /// </summary>
        private async Task SetBatchOptionsAsync(CancellationToken cancellationToken)
        {
            Boolean couldBe27X132 = this.Connection.ScreenSize == ScreenSizes.Size27x132;
            var isDbcs = CodePage.IsDbcsECP(this.Connection.HostCodePage);
            CouldBe27x132 = couldBe27X132;
            ScreenSize = 0;

            await SendDataAsync(ProtocolVersion, cancellationToken).ConfigureAwait(false);
            await ForceSendAsync(cancellationToken).ConfigureAwait(false);

            // Waits for a reply only if nothing is buffered yet. Offset 0 replaces any earlier
            // input.
            if (m_InputCount == 0)
            {
                if (!await GetDataWithTimeoutAsync(0, CancellationToken.None).ConfigureAwait(false))
                {
                    throw new HostException(HostError.TelnetNegotiation);
                }
            }

            // Verify the server acceptability of the protocol version.
            if ((m_InputCount < 4) || (m_InputBuffer[3] != 0x00))
            {
                throw new HostException(HostError.TelnetNegotiation);
            }

            // HostToNetworkOrder makes the value big-endian before BitConverter.GetBytes, so the
            // four bytes go out in network order on any host.
            int Length = NetworkHelper.HostToNetworkOrder(1200);
            await SendDataAsync(BitConverter.GetBytes(Length), cancellationToken).ConfigureAwait(false);

            Int32 userLength = NetworkHelper.HostToNetworkOrder(0);
            Int32 codepage = NetworkHelper.HostToNetworkOrder(this.Connection.HostCodePage);
            Int32 charset = NetworkHelper.HostToNetworkOrder(-1);
            // Workstation type is 10 for a DBCS code page, otherwise 8 for 27x132, otherwise 6.
            Int32 wsType = NetworkHelper.HostToNetworkOrder((isDbcs ? 10 : (couldBe27X132 ? 8 : 6)));

            await SendDataAsync(ProtocolHeader, cancellationToken).ConfigureAwait(false);
            await SendDataAsync(BitConverter.GetBytes(userLength), cancellationToken).ConfigureAwait(false);
            await SendDataAsync(TelnetSeparator, cancellationToken).ConfigureAwait(false);
            await SendDataAsync(TelnetKeyboardType, cancellationToken).ConfigureAwait(false);
            await SendDataAsync(BitConverter.GetBytes(charset), cancellationToken).ConfigureAwait(false);
            await SendDataAsync(BitConverter.GetBytes(codepage), cancellationToken).ConfigureAwait(false);
            await SendDataAsync(BitConverter.GetBytes(wsType), cancellationToken).ConfigureAwait(false);

            // Flush the send buffer.
            await ForceSendAsync(cancellationToken);

            // Offset 0 resets the input position and count, so the version reply bytes are dropped
            // before this second reply is read.
            if (!await GetDataWithTimeoutAsync(0, CancellationToken.None).ConfigureAwait(false))
            {
                throw new HostException(HostError.TelnetNegotiation);
            }

            // Verify the response header.
            if ((m_InputCount < 1) || (m_InputBuffer[0] != 0x02))
            {
                throw new HostException(HostError.TelnetNegotiation);
            }

            m_InputCount--;
            m_InputIterator = m_InputIterator + 1;


            // Keeps reading until four bytes follow the marker. Unread bytes are first moved to
            // the buffer start so the next read can append at offset m_InputCount. For example, 2
            // leftover bytes move to indexes 0–1 and new data lands from index 2.
            while (m_InputCount < 4)
            {
                Array.Copy(m_InputBuffer, m_InputIterator.Position, m_InputBuffer, 0, m_InputCount);
                m_InputIterator = new BufferIterator<Byte>(m_InputBuffer);
                if (!await GetDataWithTimeoutAsync(m_InputCount, CancellationToken.None).ConfigureAwait(false))
                {
                    throw new HostException(HostError.TelnetNegotiation);
                }
            }

            // we don't care what the response says really so we can purge it and return.
            m_InputCount = m_InputCount - 4;
            m_InputIterator = m_InputIterator + 4;
        }

        /// <summary>
        /// Handles Telnet commands one at a time until a screen size has been set and something
        /// that is not a command arrives. Any read that returns no data throws TelnetNegotiation.
        /// </summary>
        private async Task SetTelnetOptionsAsync(CancellationToken cancellationToken)
        {
            // This reads ScreenSize as the constructor set it from the connection, before the
            // reset below.
            CouldBe27x132 = ((ScreenSize == 1) ? true : false);
            ScreenSize = 0;
            while (true)
            {
                if (m_InputCount == 0)
                {
                    if (!await GetDataWithTimeoutAsync(0, cancellationToken).ConfigureAwait(false))
                    {
                        throw new HostException(HostError.TelnetNegotiation);
                    }
                }

                // With fewer than 3 bytes, a command may be cut off. Unread bytes are moved to the
                // buffer start and more are appended for up to 5000 ms of tick count, stopping as
                // soon as 3 are held. Each single read still has its own connection timeout.
                if (m_InputCount < 3)
                {
                    UInt32 dwTick = unchecked((UInt32)Environment.TickCount);
                    LoggerExtensions.DebugAPI(m_Logger, "Incomplete telnet command", 0);
                    Array.Copy(m_InputBuffer, m_InputIterator.Position, m_InputBuffer, 0, m_InputCount);
                    m_InputIterator = new BufferIterator<Byte>(m_InputBuffer);

                    while ((UInt32)Environment.TickCount < dwTick + 5000u)
                    {
                        if (!await GetDataWithTimeoutAsync(m_InputCount, cancellationToken).ConfigureAwait(false))
                        {
                            throw new HostException(HostError.TelnetNegotiation);
                        }

                        if (m_InputCount >= 3)
                        {
                            break;
                        }
                    }
                }
                // GetCommand returns 0 for an incomplete command, -1 for data or a malformed
                // command, or a packed command value.
                int Command = GetCommand();
                // A partial command is still buffered, for example a lone IAC or an environment
                // request without its end marker. The bytes are moved down and more input is
                // appended before parsing again.
                if (Command == 0 && m_InputCount > 0)
                {
                    Array.Copy(m_InputBuffer, m_InputIterator.Position, m_InputBuffer, 0, m_InputCount);
                    m_InputIterator = new BufferIterator<Byte>(m_InputBuffer);
                    if (!await GetDataWithTimeoutAsync(m_InputCount, cancellationToken).ConfigureAwait(false))
                    {
                        throw new HostException(HostError.TelnetNegotiation);
                    }

                    continue;
                }
                // Data, or a command that does not match. Once a screen size exists, negotiation
                // ends and the bytes stay for ReadAsync. Before that, every buffered byte is
                // dropped and waiting continues.
                if (Command < 0)
                {
                    if (HasValidScreenSize)
                        break;
                    m_InputCount = 0;

                    continue;
                }
                // A value above 16 bits is a subnegotiation packed as SB, option, sub-option. For
                // example, IAC SB 24 1 IAC SE gives 0xFA1801, which becomes
                // ProcessCommandAsync(0xFA, 24, 1). A false result means the request was not
                // accepted.
                if ((Command & ~0x0000ffff) != 0)
                {
                    if (!await ProcessCommandAsync(
                        (byte)(((uint)Command >> 16) & 0xff),
                        (byte)((Command >> 8) & 0xff),
                        (byte)(Command & 0xff), cancellationToken).ConfigureAwait(false))
                    {
                        throw new HostException(HostError.TelnetNegotiation);
                    }
                }
                else if ((Command & 0xffff00) != 0)
                {
                    await ProcessCommandAsync(
                        (byte)((Command >> 8) & 0xff),
                        (byte)(Command & 0xff),
                        0, cancellationToken).ConfigureAwait(false);
                }
                else if (Command != 0)
                {
                    throw new HostException(HostError.TelnetNegotiation);
                }
            }

            if (!HasValidScreenSize)
            {
                throw new HostException(HostError.TelnetNegotiation);
            }
        }

        /// <summary>
        /// Parses one Telnet command at the read position and consumes it on success. Results: 0
        /// when empty or incomplete, -1 when the byte is not IAC or is an escaped IAC IAC, the
        /// command byte for simple commands, verb&lt;&lt;8|option for DO/WILL/DONT/WONT, and
        /// 0xFA&lt;&lt;16|option&lt;&lt;8|sub-option for a subnegotiation ending in IAC SE.
        /// </summary>
        protected virtual int GetCommand()
        {
            var length = 0;

            if (m_InputCount <= 0)
            {
                return 0;
            }

            if ((Byte)m_InputIterator != 0xff)
            {
                return -1;
            }

            if (m_InputCount == 1)
            {
                return 0;
            }

            if ((Byte)(m_InputIterator + 1) == 0xff)
            {
                return -1;
            }

            m_InputCount -= 2;
            m_InputIterator = m_InputIterator + 2;

            length = (Byte)(m_InputIterator - 1);

            // 0xFD, 0xFB, 0xFE, 0xFC and 0xFA are DO, WILL, DONT, WONT and SB. Any other command
            // byte, such as EOR, is returned alone.
            if ((length != 0xfd) && (length != 0xfb) && (length != 0xfe) && (length != 0xfc) && (length != 0xfa))
            {
                return length;
            }

            m_InputCount--;
            m_InputIterator++;

            if (length != 0xfa)
            {
                return (length << 8 | (Byte)(m_InputIterator - 1));
            }

            m_InputCount--;
            m_InputIterator++;
            // Packs SB with the option and sub-option just consumed. Only option 39 has its body
            // skipped below; any other option must be followed at once by IAC SE.
            length = (length << 16) + ((Byte)(m_InputIterator - 2) << 8) + (Byte)(m_InputIterator - 1);
            // Option 0x27 (39) is the new-environment request. Without its end marker, the four
            // consumed bytes are given back and 0 is returned so the caller reads more.
            if ((Byte)(m_InputIterator - 2) == 0x27)
            {
                if (!HasSubNegotiationEnd())
                {
                    m_InputCount += 4;
                    m_InputIterator = m_InputIterator - 4;
                    return 0;
                }

                var i = 0;
                // Uses the iterator's own string conversion of the remaining input for both name
                // searches.
                var sText = (string)m_InputIterator;

                var iPos = sText.IndexOf(VAR_SEED, StringComparison.Ordinal);
                // The seed needs at least 8 characters after the name. For example, with the name
                // at index 10 in a 30-character text, 30 − 8 − 10 = 12 ≥ 8, so characters 18–25
                // are taken.
                if (iPos >= 0 && sText.Length - VAR_SEED.Length - iPos >= 8)
                    m_PasswordSeed = sText.Substring(iPos + VAR_SEED.Length, 8);

                // Any mention of VAR_DEV counts as a device-name conflict. A display either moves
                // to the next numbered name or fails with TelnetInternalSSRV if auto-increment is
                // off; a printer always fails.
                if (((string)m_InputIterator).IndexOf(VAR_DEV, StringComparison.Ordinal) >= 0)
                {
                    if (!Is5250Printer)
                    {
                        ResendDeviceName = true;
                        if (this.Connection.AutoIncrementDevice)
                        {
                            IncrementDeviceName();
                        }
                        else
                        {
                            ScreenSize = 0;
                            throw new HostException(HostError.TelnetInternalSSRV);
                        }
                    }
                    else
                    {
                        throw new HostException(HostError.TelnetInternalSSRV);
                    }
                }

                // Skips the body up to the first IAC not followed by another IAC, treating IAC IAC
                // as data. HasSubNegotiationEnd checked earlier that such an IAC is within the
                // buffered bytes.
                while (true)
                {
                    if ((byte)(m_InputIterator + i) == 0xff)
                    {
                        if ((byte)(m_InputIterator + i + 1) != 0xff)
                        {
                            break;
                        }

                        i += 2;
                    }
                    else
                    {
                        i++;
                    }
                }

                m_InputIterator = m_InputIterator + i;
                m_InputCount -= i;
            }

            // The command only counts when IAC SE follows. Otherwise -1 is returned with the bytes
            // partly consumed.
            if ((Byte)m_InputIterator == 0xff)
            {
                m_InputCount--;
                m_InputIterator++;
                if ((Byte)m_InputIterator == 0xf0)
                {
                    m_InputCount--;
                    m_InputIterator++;
                    return length;
                }
            }

            return -1;
        }

        /// <summary>
        /// Uses the same pair-skipping as the body scan. Because j+1 must be below the count, a
        /// lone IAC as the last buffered byte does not count as an end.
        /// </summary>
        private bool HasSubNegotiationEnd()
        {
            for (var j = 0; j + 1 < m_InputCount; j++)
            {
                if ((byte)(m_InputIterator + j) == 0xff)
                {
                    if ((byte)(m_InputIterator + j + 1) != 0xff)
                    {
                        return true;
                    }

                    j++;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends IAC, verb, option, then flushes. That also sends anything already in the output
        /// buffer, such as a pending environment reply.
        /// </summary>
        protected virtual async Task SendCommandAsync(Byte commandCode, Byte commandOption, CancellationToken cancellationToken)
        {
            var data = new byte[] { 0xFF, 0, 0 };
            data[1] = commandCode;
            data[2] = commandOption;
            await SendDataAsync(data, cancellationToken);
            await ForceSendAsync(cancellationToken);
        }

        /// <summary>
        /// The connect timeout comes from Connection.TimeoutSeconds. Failures are logged with host,
        /// port and secure flag, then rethrown unchanged.
        /// </summary>
        public virtual async Task<SecurityDetails> ConnectAsync(CancellationToken cancellationToken)
        {
            try
            {
                return await m_TcpClient.ConnectAsync(
                    Connection.InternetAddress,
                    Port,
                    Connection.IsTelnetSecure,
                    TimeSpan.FromSeconds(Connection.TimeoutSeconds),
                    KeepAlive,
                    OnRemoteCertificateValidationCallback,
                    cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, $"'{nameof(ConnectAsync)}({Connection.InternetAddress}, {Port}, secure:{Connection.IsTelnetSecure.ToString()})' failed.");
                throw;
            }
        }

        /// <summary>
        /// A caller-set callback decides alone. Otherwise DontVerify accepts any certificate and
        /// logs it, Verify and TryToVerify both accept only when there are no policy errors, and
        /// any other setting rejects.
        /// </summary>
        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (RemoteCertificateValidationCallback != null)
            {
                return RemoteCertificateValidationCallback(sender, certificate, chain, sslPolicyErrors);
            }

            switch (Connection.Verify)
            {
                case ConnectionVerifyTypes.DontVerify:
                    m_Logger.Info("SSL: Callback not verifying.");
                    return true;
                case ConnectionVerifyTypes.Verify:
                    return sslPolicyErrors == SslPolicyErrors.None;
                case ConnectionVerifyTypes.TryToVerify:
                    return sslPolicyErrors == SslPolicyErrors.None;
            }

            return false;
        }

        /// <summary>
        /// Outside batch mode each 0xFF is sent twice so the host reads it as data, not IAC. For
        /// example, {0x41, 0xFF, 0x42} is buffered as {0x41, 0xFF}, {0xFF}, {0x42}. Bytes are only
        /// buffered; Flush must follow.
        /// </summary>
        public virtual void Send(byte[] data)
        {
            if (this.Connection.UseBatchMode)
            {
                SendData(data);
                return;
            }

            BufferIterator<Byte> iterator = new BufferIterator<Byte>(data);
            while (!iterator.AtEnd)
            {
                BufferIterator<Byte> iacIterator = iterator.Find(0xff);
                if (null == iacIterator)
                {
                    SendData(iterator.RemainingBuffer());
                    return;
                }

                SendData(data.SubArray(iterator.Position, iacIterator.Position - iterator.Position + 1));
                SendData(new Byte[] { iacIterator.Value });
                iterator = iacIterator + 1;
            }
        }

        /// <summary>
        /// Async form of Send with the same IAC doubling. Batch-mode data is buffered unchanged.
        /// </summary>
        public virtual async Task SendAsync(byte[] data, CancellationToken cancellationToken)
        {
            if (this.Connection.UseBatchMode)
            {
                await SendDataAsync(data, cancellationToken).ConfigureAwait(false);
                return;
            }

            BufferIterator<Byte> iterator = new BufferIterator<Byte>(data);
            while (!iterator.AtEnd)
            {
                BufferIterator<Byte> iacIterator = iterator.Find(0xff);
                if (null == iacIterator)
                {
                    await SendDataAsync(iterator.RemainingBuffer(), cancellationToken).ConfigureAwait(false);
                    return;
                }

                await SendDataAsync(data.SubArray(iterator.Position, iacIterator.Position - iterator.Position + 1), cancellationToken).ConfigureAwait(false);
                await SendDataAsync(new Byte[] { iacIterator.Value }, cancellationToken).ConfigureAwait(false);
                iterator = iacIterator + 1;
            }
        }

        public virtual void Close()
        {
            RemoteCertificateValidationCallback = null;
            m_TcpClient.Close();
        }

        /// <summary>
        /// The first call handles bytes left over from negotiation before reading again. Returns
        /// false only when the receive reports the connection closed.
        /// </summary>
        public async Task<Boolean> ReadAsync(CancellationToken cancellationToken)
        {
            if (FirstTimeRead)
            {
                FirstTimeRead = false;
                if (m_InputCount > 0)
                {
                    return await ProcessDataReadAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            // Reads append after unread bytes, which ProcessDataReadAsync has already moved to the
            // buffer start.
            var gotData = await GetDataAsync(m_InputCount, cancellationToken).ConfigureAwait(false);
            if (!gotData)
            {
                return false;
            }

            return await ProcessDataReadAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles buffered input until it is used up or a command is incomplete. In batch mode the
        /// whole input is one complete block. In Telnet mode, EOR raises EndOfRow and DO/WILL
        /// requests get replies. Any other nonzero result, including -1 for plain data, goes
        /// through the data branch from the current position.
        /// </summary>
        private async Task<bool> ProcessDataReadAsync(CancellationToken cancellationToken)
        {
            m_Logger.Info("Processing data of length({0})", m_InputCount);

            while (m_InputCount > 0)
            {
                if (Connection.UseBatchMode)
                {
                    try
                    {
                        OnDataRead(m_InputIterator.RemainingBuffer(m_InputCount), true);
                    }
                    catch (HostException exception)
                    {
                        m_Logger.Error("TCPIP accept (error code {0})", exception.ErrorCode);
                        throw;
                    }

                    m_InputCount = 0;
                    continue;
                }

                var nextCommand = GetCommand();
                if (nextCommand == TelnetCommand.EOR)
                {
                    await ProcessCommandAsync(TelnetCommand.EOR, 0, 0, cancellationToken).ConfigureAwait(false);
                }
                else if (nextCommand == TelnetCommand.GO_AHEAD)
                {
                    await ProcessCommandAsync(TelnetCommand.GO_AHEAD, 0, 0, cancellationToken).ConfigureAwait(false);
                }
                else if (nextCommand >> 16 == 0 && nextCommand >> 8 > 0)
                {
                    await ProcessCommandAsync((byte)((uint)nextCommand >> 8), (byte)nextCommand, 0, cancellationToken).ConfigureAwait(false);
                }
                else if (nextCommand != 0) // 5250/3270 Data
                {
                    // Collapse multiple IAC's.
                    if ((m_InputCount > 1) && (Byte)m_InputIterator == 0xff && (Byte)(m_InputIterator + 1) == 0xff)
                    {
                        m_InputIterator = m_InputIterator + 1;
                        m_InputCount -= 1;
                    }

                    // Data length is the combined total of EBCDIC/XA data, so length is the position of the next potential command, or the end of the buffer.
                    var nextCommandIterator = m_InputCount > 1 ? (m_InputIterator + 1).Find(0xff, m_InputCount - 1) : null;

                    var length = ((nextCommandIterator != null) ? (nextCommandIterator - m_InputIterator).Position : m_InputCount);

                    try
                    {
                        m_Logger.Info("Telnet Data Block, Length = {0} Offset = {1}", length, m_InputIterator.Position);

                        bool endOfRecordIndicated = (nextCommandIterator != null) && (nextCommandIterator.Remaining > 1) && (Byte)(nextCommandIterator + 1) == TelnetCommand.EOR;

                        OnDataRead(m_InputIterator.RemainingBuffer(length), endOfRecordIndicated);
                    }
                    catch (HostException exception)
                    {
                        m_Logger.Error("TCPIP accept (error code {0})", exception.ErrorCode);
                        throw;
                    }

                    m_InputCount -= length;
                    m_InputIterator = m_InputIterator + length;
                }

                // Done with the data block so move leftover data lower and exit
                if ((nextCommand == 0) || (m_InputCount == 0))
                {
                    Array.Copy(m_InputBuffer, m_InputIterator.Position, m_InputBuffer, 0, m_InputIterator.Remaining);
                    m_InputIterator = new BufferIterator<Byte>(m_InputBuffer);
                    return true;
                }
            }
            m_Logger.Info("ReadAsync completed. Data remaining ({0})", m_InputCount);

            return true;
        }

        /// <summary>
        /// Both overloads send at once and bypass the output buffer, so bytes still in that buffer
        /// are sent later than these.
        /// </summary>
        protected virtual void ForceSend(Byte[] data)
        {
            m_TcpClient.ForceSend(data);
            m_Logger.DebugSend(data);
        }

        protected virtual async Task ForceSendAsync(byte[] data, CancellationToken cancellationToken)
        {
            await m_TcpClient.ForceSendAsync(data, cancellationToken).ConfigureAwait(false);
            m_Logger.DebugSend(data);

        }

        /// <summary>
        /// Receives into a temporary array sized to the free space after offset, then copies the
        /// bytes into m_InputBuffer at offset. With a positive KeepAlive, the receive races a
        /// delay. Each expired delay sends NOP and flushes the output buffer, then restarts the
        /// delay.
        /// </summary>
        private async Task<Boolean> GetDataAsync(Int32 offset, CancellationToken cancellationToken)
        {
            m_Logger.Debug("Starting recv");
            var sendBuffer = new byte[BufferSize - offset];
            int receivedDataLength = -1;

            if (KeepAlive == null || KeepAlive.Value.TotalMilliseconds <= 0)
            {
                receivedDataLength = await m_TcpClient.ReceiveAsync(sendBuffer, 0, sendBuffer.Length, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                var keepAliveTime = KeepAlive.Value;
                var receiveTask = m_TcpClient.ReceiveAsync(sendBuffer, 0, sendBuffer.Length, cancellationToken);
                var keepAliveTask = Task.Delay(keepAliveTime, cancellationToken);

                while (!cancellationToken.IsCancellationRequested)
                {
                    var completedTask = await Task.WhenAny(receiveTask, keepAliveTask).ConfigureAwait(false);
                    if (completedTask == receiveTask)
                    {
                        receivedDataLength = receiveTask.Result;
                        break;
                    }
                    else if (completedTask == keepAliveTask)
                    {
                        m_Logger.Debug("Sending keep-alive");

                        await SendDataAsync(NOPCommand, cancellationToken).ConfigureAwait(false);
                        await ForceSendAsync(cancellationToken).ConfigureAwait(false);
                        keepAliveTask = Task.Delay(keepAliveTime, cancellationToken);
                    }
                }
            }

            // Zero or fewer bytes is taken to mean the connection was closed, and the method
            // returns false.
            if (receivedDataLength <= 0)
            {
                m_Logger.Debug("Recv ended. Connection closed");
                return false;
            }

            // If cancellation came in while data was received, the data is dropped and
            // OperationCanceledException is thrown.
            if (cancellationToken.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }

            var iterator = new BufferIterator<Byte>(m_InputBuffer, offset);
            iterator.CopyFrom(sendBuffer, receivedDataLength);
            m_Logger.Debug("Recv completed ({0} bytes)", receivedDataLength);
            m_Logger.DebugReceive(sendBuffer, receivedDataLength);

            // With an offset, the count grows and the read position stays put. With offset 0,
            // position and count restart, and earlier unread input is dropped.
            if (offset > 0)
            {
                m_InputCount += receivedDataLength;

            }
            else
            {
                m_InputIterator = new BufferIterator<byte>(m_InputBuffer);
                m_InputCount = receivedDataLength;
            }
            return true;
        }

        /// <summary>
        /// Each call has its own timeout of Connection.TimeoutSeconds, linked with the caller's
        /// token. A cancellation carrying the linked token becomes TimeoutException; other
        /// cancellations are rethrown unchanged.
        /// </summary>
        private async Task<Boolean> GetDataWithTimeoutAsync(Int32 offset, CancellationToken cancellationToken)
        {
            using (var timeoutTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(Connection.TimeoutSeconds)))
            using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
            {
                try
                {
                    return await GetDataAsync(offset, linkedTokenSource.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException ex)
                {
                    if (linkedTokenSource.Token.Equals(ex.CancellationToken))
                    {
                        throw new TimeoutException(ResourceStrings.TimedOutNegotiatingTelnetOptions, ex);
                    }

                    throw;
                }
            }
        }

        public void Flush()
        {
            // Outside batch mode, IAC EOR is appended before everything buffered is sent.
            if (SendEOR)
            {
                SendData(EORCommand);
            }

            ForceSend();
        }

        public async Task FlushAsync(CancellationToken cancellationToken)
        {
            if (SendEOR)
            {
                await SendDataAsync(EORCommand, cancellationToken).ConfigureAwait(false);
            }

            await ForceSendAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the data if it fits. If the buffer is empty and the data is larger, BufferSize
        /// bytes go out directly and the rest recurses. Otherwise the free space is filled,
        /// flushed, and the rest recurses. For example, with 4000 bytes buffered, 200 bytes fill
        /// 96, send 4096 and buffer 104.
        /// </summary>
        public void SendData(Byte[] data)
        {
            if (m_OutputIterator.Remaining >= data.Length)
            {
                m_OutputIterator.CopyFrom(data, data.Length);
                return;
            }

            // Compares the output iterator with a new one at the buffer start, which is the
            // empty-buffer case.
            if (m_OutputIterator == new BufferIterator<Byte>(m_OutputBuffer))
            {
                ForceSend(data.SubArray(0, BufferSize));
                SendData(data.SubArray(BufferSize, data.Length - BufferSize));
                return;
            }

            Int32 length = m_OutputIterator.Remaining;
            m_OutputIterator.CopyFrom(data, length);
            ForceSend();
            SendData(data.SubArray(length, data.Length - length));
        }

        /// <summary>
        /// Async form of SendData with the same splitting. For example, 10000 bytes into an empty
        /// buffer send 4096, then 4096, and leave 1808 buffered.
        /// </summary>
        public async Task SendDataAsync(byte[] data, CancellationToken cancellationToken)
        {
            if (m_OutputIterator.Remaining >= data.Length)
            {
                m_OutputIterator.CopyFrom(data, data.Length);
                return;
            }

            if (m_OutputIterator == new BufferIterator<Byte>(m_OutputBuffer))
            {
                await ForceSendAsync(data.SubArray(0, BufferSize), cancellationToken).ConfigureAwait(false);
                await SendDataAsync(data.SubArray(BufferSize, data.Length - BufferSize),cancellationToken).ConfigureAwait(false);
                return;
            }

            Int32 length = m_OutputIterator.Remaining;
            m_OutputIterator.CopyFrom(data, length);
            await ForceSendAsync(cancellationToken).ConfigureAwait(false);
            await SendDataAsync(data.SubArray(length, data.Length - length), cancellationToken).ConfigureAwait(false);
        }

        public void ForceSend()
        {
            // Sends what the output iterator reports as consumed, then restarts it at the buffer
            // start so later writes overwrite the sent bytes.
            ForceSend(m_OutputIterator.ConsumedBuffer());
            m_OutputIterator = new BufferIterator<Byte>(m_OutputBuffer);
        }

        public async Task ForceSendAsync(CancellationToken cancellationToken)
        {
            await ForceSendAsync(m_OutputIterator.ConsumedBuffer(), cancellationToken);
            m_OutputIterator = new BufferIterator<Byte>(m_OutputBuffer);
        }

        /// <summary>
        /// These three helpers only buffer their bytes; ProcessCommandAsync flushes after building
        /// a full subnegotiation.
        /// </summary>
        public async Task SendTerminalTypeAsync(CancellationToken cancellationToken)
        {
            await SendDataAsync(TerminalTypeCommand, cancellationToken).ConfigureAwait(false);
        }

        public async Task SendNewEnvironment(CancellationToken cancellationToken)
        {
            await SendDataAsync(NewEnvironmentCommand, cancellationToken).ConfigureAwait(false);
        }

        public async Task SendSubNegotiationEnd(CancellationToken cancellationToken)
        {
            await SendDataAsync(SubNegotiationEndCommand, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// Replaces the trailing number with the next one, zero-padded to ten characters in total.
        /// For example, "DSP05" gives prefix "DSP" and n = 6, then "DSP000000" + "6" =
        /// "DSP0000006". A name with no digits gets "0" first, so "TERM" becomes "TERM000001". A
        /// prefix already that long is not padded, and the name grows past ten.
        /// </summary>
        private void IncrementDeviceName()
        {
            string newName = DeviceName.TrimEnd("0123456789".ToCharArray());
            // This works out to the length of the name without its trailing digits.
            int nLength = DeviceName.Length - (DeviceName.Length - newName.Length);
            if (nLength == DeviceName.Length)
            {
                DeviceName = DeviceName + "0";
                nLength = DeviceName.Length - 1;
            }

            int n = int.Parse(DeviceName.Substring(nLength)) + 1;
            DeviceName = DeviceName.Substring(0, nLength);

            DeviceName = DeviceName.PadRight(10 - n.ToString().Length, '0');
            DeviceName += n;
        }

        /// <summary>
        /// Replies to one parsed command. DO and WILL are accepted for binary, suppress-go-ahead,
        /// terminal type and EOR. New-environment is refused only for 3270 displays with
        /// NoTelnetEnvVar3270. Everything else is refused. DONT, WONT and unknown commands return
        /// true with no reply. Returns false only for a subnegotiation it cannot answer.
        /// </summary>
        private async Task<Boolean> ProcessCommandAsync(Byte cCmd, Byte cOpt, Byte cSubOpt, CancellationToken cancellationToken)
        {
            m_Logger.Info("{0} Command, Length = {1} Offset = {2}", TelnetCommand.ToString(cCmd), m_InputIterator.Position, m_InputBuffer.Length - m_InputIterator.Remaining - m_InputIterator.Position);
            switch (cCmd)
            {
                case TelnetCommand.DO:
                    switch ((TelnetOption)cOpt)
                    {
                        case TelnetOption.TELOPT_NEWENV:
                            if (NoTelnetEnvVar3270 && this.Connection.DeviceType == ConnectionDevices.Display3270)
                                await SendCommandAsync(TelnetCommand.WONT, cOpt, cancellationToken).ConfigureAwait(false); //error with subnegotiation
                            else
                                await SendCommandAsync(TelnetCommand.WILL, cOpt, cancellationToken).ConfigureAwait(false); //subnegotiation
                            break;
                        case TelnetOption.TELOPT_BINARY:
                        case TelnetOption.TELOPT_SGA:
                        case TelnetOption.TELOPT_TTYPE:
                        case TelnetOption.TELOPT_EOR:
                            await SendCommandAsync(TelnetCommand.WILL, cOpt, cancellationToken).ConfigureAwait(false);
                            break;
                        default:
                            await SendCommandAsync(TelnetCommand.WONT, cOpt, cancellationToken).ConfigureAwait(false);
                            break;
                    }
                    return true;

                case TelnetCommand.WILL:
                    switch ((TelnetOption)cOpt)
                    {
                        case TelnetOption.TELOPT_NEWENV:
                            if (NoTelnetEnvVar3270 && this.Connection.DeviceType == ConnectionDevices.Display3270)
                                await SendCommandAsync(TelnetCommand.DONT, cOpt, cancellationToken).ConfigureAwait(false); //error with subnegotiation
                            else
                                await SendCommandAsync(TelnetCommand.DO, cOpt, cancellationToken).ConfigureAwait(false); //subnegotiation
                            break;
                        case TelnetOption.TELOPT_BINARY:
                        case TelnetOption.TELOPT_SGA:
                        case TelnetOption.TELOPT_TTYPE:
                        case TelnetOption.TELOPT_EOR:
                            await SendCommandAsync(TelnetCommand.DO, cOpt, cancellationToken).ConfigureAwait(false);
                            break;
                        default:
                            await SendCommandAsync(TelnetCommand.DONT, cOpt, cancellationToken).ConfigureAwait(false);
                            break;
                    }
                    return true;

                case TelnetCommand.EOR://EOR (end of record)
                    OnEndOfRow();
                    return true;

                case TelnetCommand.GO_AHEAD:
                    return true;

                case TelnetCommand.SB:
                    switch ((TelnetOption)cOpt)
                    {
                        case TelnetOption.TELOPT_TTYPE:
                            // Sub-option 1 (SEND) is the only request answered. The reply is IAC
                            // SB 24 0, the ASCII name, IAC SE; Encoding.ASCII turns non-ASCII
                            // characters into '?'.
                            if (cSubOpt != 1)
                                return false;

                            var printerType = OnTerminalType();

                            if (m_Logger != null)
                                m_Logger.Info("ProcessCmd, PrinterType {0}", printerType);

                            await SendTerminalTypeAsync(cancellationToken).ConfigureAwait(false);
                            await SendDataAsync(Encoding.ASCII.GetBytes(printerType), cancellationToken).ConfigureAwait(false);

                            await SendSubNegotiationEnd(cancellationToken).ConfigureAwait(false);
                            await ForceSendAsync(cancellationToken).ConfigureAwait(false);

                            // Setting ScreenSize here is what lets SetTelnetOptionsAsync stop once
                            // data arrives.
                            Rows = 24;
                            Columns = 80;
                            ScreenSize = Rows * Columns;
                            break;

                        // The reply is header, callback body, end marker. It is flushed at once
                        // only when the device name must be resent; otherwise it waits in the
                        // output buffer for the next flush.
                        case TelnetOption.TELOPT_NEWENV:
                            if (cSubOpt != 1)
                                return false;
                            await SendNewEnvironment(cancellationToken).ConfigureAwait(false);
                            await OnNewEnvironmentAsync(cancellationToken).ConfigureAwait(false);
                            await SendSubNegotiationEnd(cancellationToken).ConfigureAwait(false);
                            if (ResendDeviceName)
                                await ForceSendAsync(cancellationToken).ConfigureAwait(false);
                            break;

                        default:
                            return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Clears the input buffer and copies the given bytes to its start, then resets the read
        /// position. It does not change m_InputCount. Array.Copy throws if the array is longer than
        /// BufferSize.
        /// </summary>
        protected void SetIncomingBuffer(byte[] buffer)
        {
            Array.Clear(m_InputBuffer, 0, m_InputBuffer.Length);
            Array.Copy(buffer, 0, m_InputBuffer, 0, buffer.Length);
            m_InputIterator = new BufferIterator<Byte>(m_InputBuffer);
        }

        /// <summary>
        /// Input and output buffers are fixed at BufferSize and reused. The iterators are replaced,
        /// never the arrays.
        /// </summary>
        private readonly Byte[] m_InputBuffer = new Byte[BufferSize];
        private BufferIterator<Byte> m_InputIterator;
        private readonly Byte[] m_OutputBuffer = new Byte[BufferSize];
        private BufferIterator<Byte> m_OutputIterator;

        /// <summary>
        /// Lets the first ReadAsync call handle bytes left over from negotiation before it waits
        /// for new data.
        /// </summary>
        private bool FirstTimeRead { get; set; } = true;

        /// <summary>
        /// Unread bytes starting at m_InputIterator. Every parse step lowers it by as many bytes as
        /// it moves the iterator forward.
        /// </summary>
        private Int32 m_InputCount;

        /// <summary>
        /// Passed to the environment callback; set from VAR_SEED text when the host sends it.
        /// </summary>
        private string m_PasswordSeed;

    }
}
