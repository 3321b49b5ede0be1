/*
 * Drives the client side of a terminal session over an ITcpClient, in either telnet mode or a
 * batch mode chosen by Connection.UseBatchMode. After ConnectAsync, SetOptionsAsync runs the
 * handshake: telnet mode answers option negotiations until a screen size is set and data begins,
 * while batch mode exchanges a fixed binary header. ReadAsync then splits received bytes into
 * telnet commands and data blocks, raising DataRead and EndOfRow and replying to option requests.
 * Outgoing bytes are queued in a 4096-byte output buffer by SendData, doubled at 255 by Send, and
 * written by ForceSend or Flush. The input buffer, its read position and unread count are shared
 * by GetCommand, GetDataAsync and both handshakes.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using TraceAPI = ixrinia.Communications.Trace;

namespace ixrinia.Communications;

public class TelnetClient : ITelnetClient, IDisposable
{
    /// <summary>
    /// Size of both the input and output buffers; SendData passes a larger payload on in chunks of
    /// this size, and GetDataAsync sizes each receive so that appended data never runs past the end
    /// of the input buffer.
    /// </summary>
    public const int BufferSize = 4096;

    private readonly ITcpClient m_TcpClient;
    private readonly TelnetClientOptions m_TelnetClientOptions;
    private readonly ILogger m_Logger;
    /// <summary>
    /// Eight characters from construction, replaced in GetCommand when a NEW-ENVIRON block holds
    /// VarSeed followed by at least eight more characters; OnNewEnvironmentAsync hands the current
    /// value to the options callback.
    /// </summary>
    private string m_PasswordSeed; /* Host password seed */
    /// <summary>
    /// GetCommand looks for this tag with an ordinal search of the NEW-ENVIRON text and then either
    /// renames the device or throws PWSTATION1005.
    /// </summary>
    private const string VarDev = "DEVNAME"; /* Tag Sent by Telnet Server to Indicate Device Name Conflict */
    private const string VarSeed = "IBMRSEED"; /* Tag Sent by Telnet Server for Encryption Password Seed */

    /// <summary>
    /// Received bytes; m_InputIterator marks the next unread byte and m_InputCount says how many
    /// unread bytes follow it, and the parsing code advances both together.
    /// </summary>
    private readonly byte[] m_InputBuffer;
    /// <summary>
    /// Outgoing bytes queued until ForceSend; m_OutputIterator's position is the end of the queued
    /// bytes, and resetting it to the start empties the queue.
    /// </summary>
    private readonly byte[] m_OutputBuffer;
    private BufferIterator<byte> m_InputIterator;
    private BufferIterator<byte> m_OutputIterator;
    private int m_InputCount;

    #region Telnet Subnegotiation Commands
    /// <summary>
    /// The first four arrays are the pieces of the batch handshake written by SetBatchOptionsAsync;
    /// the rest start with 255 and are queued with SendDataAsync directly, because Send would
    /// double that 255.
    /// </summary>
    public static readonly byte[] ProtocolVersion = [0, 0, 0, 0, 6];
    public static readonly byte[] ProtocolHeader = [0, 0, 0, 25, 30];
    public static readonly byte[] TelnetSeparator = [0, 124];
    public static readonly byte[] TelnetKeyboardType = [0, 32, 0, 32, 0, 32];
    public static readonly byte[] NOPCommand = [255, 241];
    public static readonly byte[] EORCommand = [255, 239];
    public static readonly byte[] TerminalTypeCommand = [255, 250, 24, 0];
    public static readonly byte[] NewEnvironmentCommand = [255, 250, 39, 0];
    public static readonly byte[] SubNegotiationEndCommand = [255, 240];
    #endregion

    #region Public events
    public event EndOfRowHandler? EndOfRow;
    public event DataReadHandler? DataRead;
    public event TerminalTypeHandler? TerminalType;
    #endregion

    #region Construction
    /// <summary>
    /// Throws ArgumentException for a null connection, otherwise returns it unchanged so the
    /// constructor can check and assign in one step.
    /// </summary>
    Connection ValidateConnection(Connection connection)
    {
        return connection is null ? throw new ArgumentException(nameof(connection)) : connection;
    }

    /// <summary>
    /// Optional pause used twice per wait in ProcessDataReadAsync to let late bytes of a host burst
    /// arrive; null means no pause. It is static, so every instance shares it.
    /// </summary>
    private static TimeSpan? GetDataAsyncDelay { get; set; }

    /// <summary>
    /// Runs once per process before the type is first used, so the delay setting is read from
    /// AppSettings only once.
    /// </summary>
    static TelnetClient()
    {
        if (Assembly.GetEntryAssembly() is not null)
        {
            ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
        }
            
        LoadFromAppConfig(ConfigurationManager.AppSettings);
    }

    /// <summary>
    /// When TryGetInt32 succeeds for the key, e.g. with 50, the delay becomes 50 milliseconds;
    /// otherwise GetDataAsyncDelay keeps its current value.
    /// </summary>
    private static void LoadFromAppConfig(NameValueCollection appSettingsCollection)
    {
        if (appSettingsCollection.TryGetInt32(key: "look:GetDataAsyncDelayMs", out int getDataAsyncDelayMs))
        {
            GetDataAsyncDelay = TimeSpan.FromMilliseconds(getDataAsyncDelayMs);
        }
    }

    /// <summary>
    /// Builds a TelnetTcpClient from the same logger factory and uses default options.
    /// </summary>
    public TelnetClient(Connection connection, ILoggerFactory loggerFactory) : this(connection, new TelnetTcpClient(loggerFactory), loggerFactory)
    {
    }

    public TelnetClient(Connection connection, ILoggerFactory loggerFactory, TelnetClientOptions options) : this(connection, new TelnetTcpClient(loggerFactory), loggerFactory, options)
    {
    }

    /// <summary>
    /// Passes default(TelnetClientOptions) to the main constructor.
    /// </summary>
    public TelnetClient(Connection connection, ITcpClient tcpClient, ILoggerFactory loggerFactory) : this(connection, tcpClient, loggerFactory, default)
    { }

    /// <summary>
    /// Main constructor that the other three forward to. ScreenSize starts from the connection's
    /// screen-size value, which the telnet handshake reads and then clears; Rows and Columns stay 0
    /// until a terminal-type subnegotiation sets them.
    /// </summary>
    public TelnetClient(Connection connection, ITcpClient tcpClient, ILoggerFactory loggerFactory, TelnetClientOptions options)
    {
        Connection = ValidateConnection(connection);

        DeviceName = connection.DeviceNameExpanded;
        ResendDeviceName = false;
        Rows = 0;
        Columns = 0;
        ScreenSize = (int)connection.ScreenSize;
        CouldBe27x132 = false;
        UseLine25 = false;
        NoTelnetEnvVar3270 = false;
        m_InputCount = 0;

        m_InputBuffer = new byte[BufferSize];
        m_OutputBuffer = new byte[BufferSize];
        m_InputIterator = new BufferIterator<byte>(array: m_InputBuffer);
        m_OutputIterator = new BufferIterator<byte>(array: m_OutputBuffer);

        m_TcpClient = tcpClient;
        m_TelnetClientOptions = options;

        m_Logger = loggerFactory.CreateLogger<TraceMode>(TraceMode.Telnet);
        m_PasswordSeed = new string(c: '\0', count: 8);
    }

    /// <summary>
    /// Disposes the TCP client; the buffers are plain managed arrays.
    /// </summary>
    public void Dispose()
    {
        m_TcpClient?.Dispose();
    }

    #endregion

    #region Properties

    public string DeviceName { get; private set; }
    public bool ResendDeviceName { get; set; }
    public int Columns { get; set; }
    public int Rows { get; set; }
    public bool UseLine25 { get; set; }
    /// <summary>
    /// Plain telnet uses TelnetPort, secure telnet uses TelnetSecurePort, and batch mode uses port
    /// 4004 whatever IsTelnetSecure says.
    /// </summary>
    public ushort Port => Connection is { UseBatchMode: false, IsTelnetSecure: false } ? Connection.TelnetPort : Connection is { UseBatchMode: false, IsTelnetSecure: true } ? Connection.TelnetSecurePort : (ushort)4004;
    public bool NonBusyKeySent { get; set; }
    public Connection Connection { get; }
    public short HostCodePage => Convert.ToInt16(Connection.HostCodePage);
    public bool Is5250Printer => Connection.DeviceType == ConnectionDevices.Printer5250;
    /// <summary>
    /// Taken from the connection at construction, cleared to 0 at the start of each handshake, and
    /// set to Rows * Columns by a terminal-type subnegotiation (24 x 80 gives 1920); the telnet
    /// handshake only finishes once it is positive.
    /// </summary>
    public int ScreenSize { get; set; }
    public bool HasValidScreenSize => ScreenSize > 0;
    public bool CouldBe27x132 { get; set; }
    /// <summary>
    /// When positive, GetDataAsync sends a telnet NOP each time this interval passes with no data
    /// received; null or zero disables that. It is also passed to the TCP client on connect.
    /// </summary>
    public TimeSpan? KeepAlive { get; set; }
    public bool NoTelnetEnvVar3270 { get; set; }
    /// <summary>
    /// Flush appends an EOR marker only in telnet mode.
    /// </summary>
    public bool SendEOR => !Connection.UseBatchMode;

    /// <summary>
    /// When set, OnRemoteCertificateValidationCallback defers to it entirely and ignores
    /// Connection.Verify; Close clears it.
    /// </summary>
    public RemoteCertificateValidationCallback? RemoteCertificateValidationCallback { get; set; }
    

    #endregion

    #region Public methods
    /// <summary>
    /// Runs the handshake for the connection's mode, after ConnectAsync and before ReadAsync.
    /// PWSTATION1005 and PWTCPIPCONN107 pass through unchanged; any other HostException becomes
    /// PWTCPIPCONN107 with the original as its inner exception, so host errors from here carry one
    /// of those two codes.
    /// </summary>
    public virtual async Task SetOptionsAsync(CancellationToken cancellationToken)
    {
        try
        {
            if (Connection.UseBatchMode)
                await SetBatchOptionsAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            else
                await SetTelnetOptionsAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (HostException hex)
        {
            switch (hex.ErrorCode)
            {
                case Errors.PWSTATION1005:
                case Errors.PWTCPIPCONN107:
                    throw;
                default:
                    throw new HostException(Errors.PWTCPIPCONN107, inner: hex);
            }
        }
    }
    #endregion

    protected void OnEndOfRow()
    {
        EndOfRow?.Invoke();
    }

    /// <summary>
    /// complete is true when the block ends just before a telnet EOR, and in batch mode for every
    /// block, so a handler can tell a finished record from a partial one.
    /// </summary>
    protected void OnDataRead(byte[] dataBlock, bool complete)
    {
        DataRead?.Invoke(dataBlock, complete);
    }

    /// <summary>
    /// Lets the options callback write environment variables between the NEW-ENVIRON header and end
    /// marker that ProcessCommandAsync queues around this call; it receives this client and the
    /// current password seed. With no callback the reply holds only the header and end marker.
    /// </summary>
    protected async Task OnNewEnvironmentAsync(CancellationToken cancellationToken)
    {
        if (m_TelnetClientOptions.IntialiseEnvironmentAsyncCallback is not null)
        {
            await m_TelnetClientOptions.IntialiseEnvironmentAsyncCallback.Invoke(arg1: this, arg2: m_PasswordSeed, arg3: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    /// <summary>
    /// With no handler the result is an empty string, which is then sent as the terminal type.
    /// </summary>
    protected string OnTerminalType()
    {
        return TerminalType == null ? string.Empty : TerminalType();
    }

    #region Private Methods
    /// <summary>
    /// Batch handshake: send ProtocolVersion, require a reply of at least four bytes whose fourth
    /// byte is 0, then send the session header and require a reply starting with byte 2 plus four
    /// more bytes, which are skipped. Reads here use CancellationToken.None, so a pending receive
    /// is not interrupted by the caller's token. A mismatch or a read that gets nothing throws
    /// PWTCPIPCONN107.
    /// </summary>
    private async Task SetBatchOptionsAsync(CancellationToken cancellationToken)
    {
        bool couldBe27x132 = Connection.ScreenSize == ScreenSizes.Size27x132;
        bool isDBCS = CodePage.IsDbcsECP(Connection.HostCodePage);

        CouldBe27x132 = couldBe27x132;
        ScreenSize = 0;
        await SendDataAsync(data: ProtocolVersion, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        await ForceSendAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        // Reads only when nothing is buffered, so a reply that is already in the buffer is used as
        // it stands.
        if (m_InputCount == 0)
        {
            if (await GetDataAsync(offset: 0, cancellationToken: CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false) == false)
            {
                throw new HostException(Errors.PWTCPIPCONN107);
            }
        }

        // Index 3 is absolute in the buffer, not relative to m_InputIterator; after a read at
        // offset 0 it is the fourth reply byte.
        if (m_InputCount < 4 || m_InputBuffer[3] != 0)
        {
            throw new HostException(Errors.PWTCPIPCONN107);
        }

        // Each integer goes through HostToNetworkOrder before BitConverter.GetBytes, so its bytes
        // go out most significant first on any platform: 6 becomes 00 00 00 06.
        int hostCommand = HostToNetworkOrder(iValue: 1200);
        await SendDataAsync(data: BitConverter.GetBytes(value: hostCommand), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

        int userLength = HostToNetworkOrder(iValue: 0);
        int codepage = HostToNetworkOrder(iValue: Connection.HostCodePage);
        int charset = HostToNetworkOrder(iValue: -1);
        // Single-byte code pages send 8 when the connection asks for 27x132 and 6 otherwise;
        // double-byte code pages send 10 whatever the screen size.
        int wsType = HostToNetworkOrder(!isDBCS ? couldBe27x132 ? 8 : 6 : 10);

        // The order of the sends below fixes the header layout, so reordering them changes the
        // bytes the host receives.
        await SendDataAsync(data: ProtocolHeader, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        await SendDataAsync(data: BitConverter.GetBytes(value: userLength), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        await SendDataAsync(data: TelnetSeparator, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        await SendDataAsync(data: TelnetKeyboardType, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        await SendDataAsync(data: BitConverter.GetBytes(value: charset), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        await SendDataAsync(data: BitConverter.GetBytes(value: codepage), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        await SendDataAsync(data: BitConverter.GetBytes(value: wsType), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        await ForceSendAsync(cancellationToken: cancellationToken);
        if (await GetDataAsync(offset: 0, cancellationToken: CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false) == false)
        {
            throw new HostException(Errors.PWTCPIPCONN107);
        }

        // The second reply must start with byte 2, which is then consumed.
        if (m_InputCount < 1 || m_InputBuffer[0] != 2)
        {
            throw new HostException(Errors.PWTCPIPCONN107);
        }

        m_InputCount--;
        m_InputIterator += 1;
        // Makes sure four bytes follow the 2: the unread tail is moved to the buffer start and
        // GetDataAsync appends after it until at least four are present. Example: one byte left, a
        // read of 5 more gives 6, the loop ends, four are skipped and 2 stay unread.
        while (m_InputCount < 4)
        {
            Array.Copy(sourceArray: m_InputBuffer, sourceIndex: m_InputIterator.Position, destinationArray: m_InputBuffer, destinationIndex: 0, length: m_InputCount);
            m_InputIterator = new BufferIterator<byte>(array: m_InputBuffer);
            if (await GetDataAsync(offset: m_InputCount, cancellationToken: CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false) == false)
            {
                throw new HostException(Errors.PWTCPIPCONN107);
            }
        }

        m_InputCount -= 4;
        m_InputIterator += 4;
    }

    /// <summary>
    /// Telnet handshake: GetCommand parses one command at a time and each is answered, with more
    /// input read as needed, until a non-command byte arrives after a screen size has been set.
    /// That byte stays unread for ReadAsync.
    /// </summary>
    private async Task SetTelnetOptionsAsync(CancellationToken cancellationToken)
    {
        // A ScreenSize of 1 from the constructor marks the 27x132 case; it is then cleared so that
        // only a size set during this loop makes HasValidScreenSize true.
        CouldBe27x132 = ScreenSize == 1;
        ScreenSize = 0;
        while (true)
        {
            if (m_InputCount == 0)
            {
                if (!await GetDataAsync(offset: 0, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
                {
                    throw new HostException(Errors.PWTCPIPCONN107);
                }
            }
            
            // Fewer than three bytes cannot hold a whole option command, so the tail is moved to
            // the buffer start and more bytes are appended for up to about 5000 ms of
            // Environment.TickCount. The limit is checked only between receives, and parsing goes
            // on even if three bytes never arrive.
            if (m_InputCount < 3)
            {
                uint dwTick = (uint)Environment.TickCount;
                
                TraceAPI.TraceAPI(m_Logger, cszCaption: "Incomplete telnet command", 0);
                Array.Copy(sourceArray: m_InputBuffer, sourceIndex: m_InputIterator.Position, destinationArray: m_InputBuffer, destinationIndex: 0, length: m_InputCount);
                m_InputIterator = new BufferIterator<byte>(array: m_InputBuffer);

                while ((uint)Environment.TickCount < dwTick + 5000u)
                {
                    if (!await GetDataAsync(offset: m_InputCount, cancellationToken: CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false))
                    {
                        throw new HostException(Errors.PWTCPIPCONN107);
                    }

                    if (m_InputCount >= 3)
                    {
                        break;
                    }
                }
            }

            // The result is read by size: negative is a data byte, above 0xFFFF a subnegotiation
            // packed as command, option and sub-option bytes, 0x100 to 0xFFFF an option command
            // with its option, 1 to 255 a bare command, and 0 a command that needs more bytes.
            int cmd = GetCommand();
            if (cmd < 0)
            {
                // Data that arrives before any screen size is known is dropped by zeroing the
                // unread count; the next pass then reads afresh at offset 0.
                if (HasValidScreenSize)
                {
                    break;
                }

                m_InputCount = 0;
            }
            else if (0 != (cmd & 0xffff0000))
            {
                // A subnegotiation that ProcessCommandAsync cannot answer returns false and fails
                // the handshake; the result for option commands below is not checked.
                if (!await ProcessCommandAsync(cCmd: (byte)(cmd >> 16), cOpt: (byte)(cmd >> 8), cSubOpt: (byte)cmd, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
                {
                    throw new HostException(Errors.PWTCPIPCONN107);
                }
            }
            else if (0 != (cmd & 0xff00))
            {
                await ProcessCommandAsync(cCmd: (byte)(cmd >> 8), cOpt: (byte)cmd, cSubOpt: 0, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else if (cmd != 0)
            {
                // A bare command such as EOR or GA is not accepted during the handshake.
                throw new HostException(Errors.PWTCPIPCONN107);
            }
            else if (m_InputCount > 0)
            {
                Array.Copy(sourceArray: m_InputBuffer, sourceIndex: m_InputIterator.Position, destinationArray: m_InputBuffer, destinationIndex: 0, length: m_InputCount);
                m_InputIterator = new BufferIterator<byte>(array: m_InputBuffer);
                if (!await GetDataAsync(offset: m_InputCount, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
                {
                    throw new HostException(Errors.PWTCPIPCONN107);
                }
            }
        }

        // If we do not have valid screen size information when the telnet process
        // completes then return 107 connection failed.
        if (!HasValidScreenSize)
        {
            throw new HostException(Errors.PWTCPIPCONN107);
        }
    }
    /// <summary>
    /// Parses one telnet command at m_InputIterator and consumes its bytes. Examples: 255 253 24
    /// consumes three bytes and returns 0xFD18; 255 250 24 1 255 240 consumes six and returns
    /// 0xFA1801; 255 239 consumes two and returns 239. A data byte, 255 255, or a partial command
    /// leaves the position untouched.
    /// </summary>
    protected virtual int GetCommand()
    {
        int cmd = 0;
        
        if (m_InputCount <= 0)
        {
            return 0;
        }

        // A first byte other than 255 is data, reported as -1 without consuming it.
        if ((byte)m_InputIterator != 255)
        {
            return -1;
        }

        // A lone 255 at the end of input may start a command whose rest has not arrived, so 0 asks
        // the caller for more bytes.
        if (m_InputCount == 1)
        {
            return 0;
        }

        // 255 255 is an escaped data byte, not a command, so it also returns -1 and is left for
        // the data path to unescape.
        if ((byte)(m_InputIterator + 1) == 255)
        {
            return -1;
        }

        m_InputCount -= 2;
        m_InputIterator += 2;

        cmd = (byte)(m_InputIterator - 1);
        // Commands other than DO, WILL, DONT, WONT and SB carry no option byte and are returned as
        // their single byte value.
        if (cmd != 253 /* DO */ && cmd != 251 /* WILL */ && cmd != 254 /* DONT */ && cmd != 252 /* WONT */ && cmd != 250 /* SB */)
        {
            return cmd;
        }

        //GET OPTION BYTE
        m_InputCount--;
        m_InputIterator++;

        // Option commands pack the command into bits 8 to 15 and the option into bits 0 to 7.
        if (cmd != 250 /* SB */)
        {
            return cmd << 8 | (byte)(m_InputIterator - 1);
        }

        m_InputCount--;
        m_InputIterator++;
        // For SB the option and the sub-option byte after it are both consumed and packed under
        // the SB byte, so the position now sits on the subnegotiation payload.
        cmd = (cmd << 16) + ((byte)(m_InputIterator - 2) << 8) + (byte)(m_InputIterator - 1);
        switch ((byte)(m_InputIterator - 2))
        {
            // NEW-ENVIRON needs its whole payload buffered; if no unescaped 255 has arrived yet,
            // the four bytes just consumed are given back and 0 makes the caller read more and
            // start over.
            case 39 /* NEW-ENVIRON */:
                    if (!HasSubNegotiationEnd())
                    {
                        m_InputCount += 4;
                        m_InputIterator -= 4;
                        return 0;
                    }

                    int iterator = 0;
                    // The unread input is viewed as a string to find the seed tag; a seed is taken
                    // only when at least eight characters follow the tag, e.g. the tag at index 10
                    // in a 40-character view leaves 22, which is enough.
                    string varDevBuffer = (string)m_InputIterator;
                    int iSeedIndex = varDevBuffer.IndexOf(VarSeed, StringComparison.Ordinal);
                    if (iSeedIndex >= 0 && varDevBuffer.Length - VarSeed.Length - iSeedIndex >= 8)
                    {
                        m_PasswordSeed = varDevBuffer.Substring(startIndex: iSeedIndex + VarSeed.Length, length: 8);
                    }

                    // A device-name tag means the host reports a name conflict. Displays set
                    // ResendDeviceName and either take the next numbered name or, without
                    // AutoIncrementDevice, clear ScreenSize and throw PWSTATION1005; printers
                    // always throw PWSTATION1005.
                    if (((string)m_InputIterator).IndexOf(value: VarDev, comparisonType: StringComparison.Ordinal) >= 0)
                    {
                        if (!Is5250Printer)
                        {
                            ResendDeviceName = true;
                            if (Connection.AutoIncrementDevice)
                            {
                                IncrementDeviceName();
                            }
                            else
                            {
                                ScreenSize = 0;
                                throw new HostException(Errors.PWSTATION1005); /*host did not process 0x35*/
                            }
                        }
                        else
                        {
                            throw new HostException(Errors.PWSTATION1005); /*Device exists send 0x35*/
                        }
                    }

                    // Skips the payload up to the first unescaped 255, stepping over 255 255
                    // pairs; HasSubNegotiationEnd has already shown such a 255 exists among the
                    // unread bytes.
                    while (true)
                    {
                        if ((byte)(m_InputIterator + iterator) == 255)
                        {
                            if ((byte)(m_InputIterator + iterator + 1) != 255)
                            {
                                break;
                            }
                            iterator += 2;
                        }
                        else
                        {
                            iterator++;
                        }
                    }

                    m_InputIterator += iterator;
                    m_InputCount -= iterator;
                
                
                break;
        }

        // A subnegotiation must end with 255 240 right here; otherwise -1 is returned with the
        // bytes read so far already consumed.
        if ((byte)m_InputIterator == 255)
        {
            m_InputCount--;
            m_InputIterator++;
            if ((byte)m_InputIterator == 240)
            {
                m_InputCount--;
                m_InputIterator++;
                return cmd;
            }            
        }

        return -1;
    }

    /// <summary>
    /// True when an unescaped 255 with a byte after it occurs among the unread bytes, stepping over
    /// doubled 255s in pairs; it does not check that 240 follows. Example: 1 255 255 2 255 240
    /// skips the pair and returns true at index 4.
    /// </summary>
    private bool HasSubNegotiationEnd()
    {
        for (int i = 0; i + 1 < m_InputCount; i++)
        {
            if ((byte)(m_InputIterator + i) == 255)
            {
                if ((byte)(m_InputIterator + i + 1) != 255)
                {
                    return true;
                }
                i++;
            }
        }

        return false;
    }

    /// <summary>
    /// Queues a three-byte reply of 255, the command and the option, and sends it at once together
    /// with anything already queued.
    /// </summary>
    protected virtual async Task SendCommandAsync(byte commandCode, byte commandOption, CancellationToken cancellationToken)
    {
        byte[] szCmdBuffer =
        {
            255,
            commandCode,
            commandOption
        };

        await SendDataAsync(data: szCmdBuffer, cancellationToken: cancellationToken);
        await ForceSendAsync(cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Opens the socket with Port, the connection's TLS flag, a timeout from TimeoutSeconds and the
    /// KeepAlive interval, passing this class's certificate check; the result comes from the TCP
    /// client.
    /// </summary>
    public virtual async Task<SecurityDetails?> ConnectAsync(CancellationToken cancellationToken)
    {
        return await m_TcpClient.ConnectAsync(Connection.InternetAddress, Port, Connection.IsTelnetSecure, TimeSpan.FromSeconds(Connection.TimeoutSeconds), KeepAlive, OnRemoteCertificateValidationCallback, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// A consumer callback wins; otherwise DontVerify accepts any certificate, Verify and
    /// VerifyAndAsk accept only when there are no policy errors, and any other setting rejects.
    /// </summary>
    private bool OnRemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate? certificate, System.Security.Cryptography.X509Certificates.X509Chain? chain, SslPolicyErrors sslPolicyErrors)
    {
        // If the consumer has provided their own certificate validation, then use that.
        if (RemoteCertificateValidationCallback is not null)
        {
            return RemoteCertificateValidationCallback(sender, certificate, chain, sslPolicyErrors);   
        }
        
        switch (Connection.Verify)
        {
            case ConnectionVerifyTypes.DontVerify:
            {
                m_Logger.Trace("SSL: Callback not verifying.");
                return true;
            }
            case ConnectionVerifyTypes.Verify:
            case ConnectionVerifyTypes.VerifyAndAsk:
            {
                return sslPolicyErrors == SslPolicyErrors.None;   
            }
            default:
            {
                return false;
            }
        }
    }

    /// <summary>
    /// In telnet mode every 255 in the payload is doubled so the host reads it as data: 1 255 2 is
    /// queued as 1 255, then 255, then 2. Batch mode queues the bytes unchanged. Nothing reaches
    /// the socket until the buffer fills or ForceSend or Flush runs.
    /// </summary>
    public virtual void Send(byte[] data)
    {
        if (Connection.UseBatchMode)
        {
            SendData(data: data);
            return;
        }

        // Scan through a buffer locating all instances of the 255 IAC (Interpret As Command) byte.
        var nextIac = new BufferIterator<byte>(array: data);
        while (!nextIac.AtEnd)
        {
            BufferIterator<byte> iac = nextIac.Find(value: (byte)255);
            if (iac == null)
            {
                // If there are no more 255s then send all remaining data to the host.
                SendData(data: nextIac.RemainingBuffer());
                return;
            }

            // If the 255 is not the last byte then send the data + the IAC.
            SendData(data: data.SubArray(start: nextIac.Position, length: iac.Position - nextIac.Position + 1));

            // Send the IAC.
            SendData(data: new[] { iac.Value });

            // Resume scanning right after the 255 that was just doubled.
            nextIac = iac + 1;
            // Continue.
        }
    }

    /// <summary>
    /// Asynchronous form of Send, with the same 255 doubling and the same queuing through
    /// SendDataAsync.
    /// </summary>
    public virtual async Task SendAsync(byte[] data, CancellationToken cancellationToken)
    {
        if (Connection.UseBatchMode)
        {
            await SendDataAsync(data: data, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            return;
        }

        // Scan through a buffer locating all instances of the 255 IAC (Interpret As Command) byte.
        var nextIac = new BufferIterator<byte>(array: data);
        while (!nextIac.AtEnd)
        {
            BufferIterator<byte> iac = nextIac.Find(value: (byte)255);
            if (iac == null)
            {
                // If there are no more 255s then send all remaining data to the host.
                await SendDataAsync(data: nextIac.RemainingBuffer(), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                return;
            }

            // If the 255 is not the last byte then send the data + the IAC.
            await SendDataAsync(data: data.SubArray(start: nextIac.Position, length: iac.Position - nextIac.Position + 1), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            // Send the IAC.
            await SendDataAsync(data: new[] { iac.Value }, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            nextIac = iac + 1;
            // Continue.
        }
    }

    /// <summary>
    /// Clears the consumer certificate callback, then closes the TCP client; queued output is not
    /// sent first.
    /// </summary>
    public virtual void Close()
    {
        RemoteCertificateValidationCallback = null;
        m_TcpClient.Close();
    }

    /// <summary>Receives and processes all of the telnet commands that are currently in the queue.
    /// Sends all required responses to the Host.
    /// </summary>
    public async Task<bool> ReadAsync(CancellationToken cancellationToken)
    {
        // Reads only when nothing is buffered; false means that read got no bytes, and nothing is
        // processed.
        if (m_InputCount == 0)
        {
            if (!await GetDataAsync(offset: 0, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                return false;
            }
            
            return await ProcessDataReadAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        return await ProcessDataReadAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Consumes the buffered input. Batch mode hands it all to DataRead as one complete block.
    /// Telnet mode alternates between commands and data runs, reading more while input is left over
    /// or the socket reports pending bytes, and returns true once both are empty, or false if a
    /// follow-up read gets nothing.
    /// </summary>
    private async Task<bool> ProcessDataReadAsync(CancellationToken cancellationToken)
    {
        m_Logger.Trace("Processing data of length({0})", m_InputCount);
        
        while (true)
        {
            if (Connection.UseBatchMode)
            {
                try
                {
                    OnDataRead(dataBlock: m_InputIterator.RemainingBuffer(maxLength: m_InputCount), complete: true);
                }
                catch (HostException hex)
                {
                    m_Logger.Trace("TCPIP accept (error code {0})", hex.ErrorCode);
                    throw;
                }

                m_InputCount = 0;
                break;
            }
            
            int iCmd = GetCommand();
            // 239 is EOR, which raises EndOfRow through ProcessCommandAsync; 249 is GA, which
            // ProcessCommandAsync ignores; values 0x100 to 0xFFFF below are option commands that
            // get WILL/WONT or DO/DONT replies.
            if (iCmd == 0xEF)
            {
                await ProcessCommandAsync(cCmd: 0xEF, cOpt: 0, cSubOpt: 0, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else if (iCmd == 0xF9)
            {
                // Just do the GA.
                await ProcessCommandAsync(cCmd: 0xF9, cOpt: 0, cSubOpt: 0, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else if (iCmd >> 16 == 0 && iCmd >> 8 > 0)
            {
                // Process the command as given.
                await ProcessCommandAsync(cCmd: (byte)(iCmd >> 8), cOpt: (byte)iCmd, cSubOpt: 0, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                // Any other nonzero result is handled as data, chiefly -1 for a non-command byte;
                // 0 means a partial command, which is left for the next read.
                if (iCmd != 0)
                {
                    if (m_InputCount > 1)
                    {
                        // A leading 255 255 is an escaped data byte: one 255 is skipped so the
                        // other is delivered as data and the search below starts after it.
                        if ((byte)m_InputIterator == 255 && m_InputIterator + 1 is BufferIterator<byte> { Value: 255 })
                        {
                            m_InputIterator = m_InputIterator + 1;
                            --m_InputCount;
                        }
                    }
                    
                    // The data run ends at the next 255 after its first byte, or at the end of the
                    // unread input. Example: 10 20 255 239 gives a run of two bytes marked
                    // complete because 239, EOR, follows the 255; the next pass reads the EOR as a
                    // command.
                    BufferIterator<byte>? find = m_InputCount > 1 ? (m_InputIterator + 1).Find(value: 255, searchCount: m_InputCount - 1) : null;
                    int iCount = find is null ? m_InputCount : (find - m_InputIterator).Position;
                    
                    try
                    {
                        bool complete = find is not null && find + 1 is BufferIterator<byte> { Value: 239 };
                        OnDataRead(dataBlock: m_InputIterator.RemainingBuffer(maxLength: iCount), complete: complete);
                    }
                    catch (HostException hex)
                    {
                        m_Logger.Trace("TCPIP accept (error code {0})", hex.ErrorCode);
                        throw;
                    }
                    
                    // Only the delivered bytes are consumed; a command after them stays for the
                    // next GetCommand.
                    m_InputCount -= iCount;
                    m_InputIterator += iCount;
                }
            }

            // Keep parsing while input remains after a command or data run; a 0 result or an empty
            // buffer falls through to check the socket.
            if (iCmd != 0 && m_InputCount != 0)
            {
                continue;
            }
            
            // If GetDataAsyncDelay is set, use Task.Delay to wait for any additional bytes.
            if (GetDataAsyncDelay.HasValue)
            {
                await Task.Delay(GetDataAsyncDelay.Value, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            // Stops only when nothing is buffered and the TCP client reports no pending bytes, so
            // a partial command forces another read.
            if (m_InputCount == 0 && m_TcpClient.DataAvailable <= 0)
            {
                break;
            }
            
            // If GetDataAsyncDelay is set, use Task.Delay to wait for any additional bytes.
            if (GetDataAsyncDelay.HasValue)
            {
                await Task.Delay(GetDataAsyncDelay.Value, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            
            // Moves the unread tail to the buffer start so GetDataAsync can append at offset
            // m_InputCount.
            Array.Copy(sourceArray: m_InputBuffer, sourceIndex: m_InputIterator.Position, destinationArray: m_InputBuffer, destinationIndex: 0, length: m_InputIterator.Remaining);
            m_InputIterator = new BufferIterator<byte>(array: m_InputBuffer);

            if (await GetDataAsync(offset: m_InputCount, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false)) continue;
            
            // Data blocks already delivered in this call stay delivered even though the method
            // reports failure.
            m_Logger.Trace("Read failed - Remaining data({0})", m_InputCount);
            return false;
        }

        // Bytes left over here stay buffered for the next ReadAsync.
        if (m_InputCount <= 0)
        {
            m_Logger.Trace("ReadAsync completed. No data remains.");
            return true;
        }
        
        m_Logger.Trace("ReadAsync completed. Data remaining ({0})", m_InputCount);
        return true;
    }

    /// <summary>
    /// Overridable point where each flushed block reaches the TCP client; the block is then written
    /// to the telnet trace.
    /// </summary>
    protected virtual void ForceSend(byte[] data)
    {
        m_TcpClient.ForceSend(data);
        TraceTelnet.WriteSend(traceLogger: m_Logger, data: data);
    }

    /// <summary>
    /// Asynchronous counterpart; the trace is written after the send completes.
    /// </summary>
    protected virtual async Task ForceSendAsync(byte[] data, CancellationToken cancellationToken)
    {
        await m_TcpClient.ForceSendAsync(data: data, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        TraceTelnet.WriteSend(traceLogger: m_Logger, data: data);
    }

    /// <summary>
    /// Passes straight to the TCP client without using the output buffer, the input buffer or the
    /// send trace.
    /// </summary>
    public async Task SendReceiveAsync(byte[] outputData, int iLenOut, byte[] inputData, int iLenIn, CancellationToken cancellationToken)
    {
        await m_TcpClient.SendReceiveAsync(outputData: outputData, iLenOut: iLenOut, inputData: inputData, iLenIn: iLenIn, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Receives one block into the input buffer at offset, returning false when no bytes arrive.
    /// With offset 0 the block replaces the input; with a positive offset it is appended after
    /// bytes the caller has already moved to the buffer start.
    /// </summary>
    private async Task<bool> GetDataAsync(int offset, CancellationToken cancellationToken)
    {
        TraceAPI.TraceAPI(m_Logger, cszCaption: "starting recv", 0);
        
        // The temporary buffer is BufferSize - offset long, so appending at offset cannot run past
        // the input buffer: with 3 bytes kept, at most 4093 are read.
        var buffer = new byte[BufferSize - offset];
        int receivedDataLength = -1;

        if (KeepAlive is null || KeepAlive.Value.TotalMilliseconds <= 0)
        {
            receivedDataLength = await m_TcpClient.ReceiveAsync(data: buffer, offset: 0, size: buffer.Length, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        else
        {
            // The receive races a delay; each time the delay wins, a NOP is queued and flushed
            // with any other queued output, and a new delay starts while the same receive keeps
            // waiting.
            TimeSpan keepAliveInterval = KeepAlive.Value;
            Task<int> receiveTask = m_TcpClient.ReceiveAsync(data: buffer, offset: 0, size: buffer.Length, cancellationToken: cancellationToken);
            Task keepAliveTask = Task.Delay(keepAliveInterval, cancellationToken: cancellationToken);
            while (!cancellationToken.IsCancellationRequested)
            {
                Task completedTask = await Task.WhenAny(receiveTask, keepAliveTask).ConfigureAwait(continueOnCapturedContext: false);
                if (completedTask == receiveTask)
                {
                    receivedDataLength = receiveTask.Result;
                    break;
                }
                else if (completedTask == keepAliveTask)
                {
                    await SendDataAsync(data: NOPCommand, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    await ForceSendAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    keepAliveTask = Task.Delay(keepAliveInterval, cancellationToken: cancellationToken);
                }
            }
        }

        // Zero or negative length, including the -1 left when the loop ends without a completed
        // receive, is reported as failure.
        if (receivedDataLength <= 0)
        {
            return false;
        }

        // Throws when cancellation was requested even though data arrived, so those bytes are
        // never copied into the input buffer.
        if (cancellationToken.IsCancellationRequested)
        {
            cancellationToken.ThrowIfCancellationRequested();
        }
        
        var bi = new BufferIterator<byte>(array: m_InputBuffer, offset: offset);
        bi.CopyFrom(buffer, count: receivedDataLength);

        TraceTelnet.WriteReceive(traceLogger: m_Logger, data: buffer, dataLength: receivedDataLength);

        // With offset > 0 the caller has already reset the read position, so the new bytes only
        // extend the count; offset 0 resets both position and count.
        if (offset > 0)
        {
            m_InputCount += receivedDataLength;
        }
        else
        {
            m_InputIterator = new BufferIterator<byte>(array: m_InputBuffer);
            m_InputCount = receivedDataLength;
        }

        return true;
    }

    /// <summary>
    /// Ends the queued output with EOR in telnet mode, then sends everything queued.
    /// </summary>
    public void Flush()
    {
        if (SendEOR)
        {
            SendData(data: EORCommand);
        }
        ForceSend();
    }

    /// <summary>
    /// Asynchronous form of Flush.
    /// </summary>
    public async Task FlushAsync(CancellationToken cancellationToken)
    {
        if (SendEOR)
        {
            await SendDataAsync(data: EORCommand, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        await ForceSendAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
    }

    public void SendData(byte[] data)
    {
        // Data that fits is only copied. Otherwise, with an empty buffer, which needs data longer
        // than BufferSize, the first BufferSize bytes are sent directly and the rest is queued
        // recursively: 5000 bytes sends 4096 and queues 904.
        if (m_OutputIterator.Remaining >= data.Length)
        {
            // Copy all of the data spanned by the iterator remainder into the buffer.
            m_OutputIterator.CopyFrom(data, count: data.Length);
        }
        else
        {
            // Do a ForceSend and send the rest of the data.
            // See if we can process the data locally first.
            if (m_OutputIterator == new BufferIterator<byte>(array: m_OutputBuffer))
            {
                // There is no data in the outgoing buffer already.
                // See if we can process from the local buffer.
                ForceSend(data: data.SubArray(start: 0, length: BufferSize));
                SendData(data: data.SubArray(start: BufferSize, length: data.Length - BufferSize));
            }
            else
            {
                // There was data in the buffer so we send as much as we can local.
                int remaining = m_OutputIterator.Remaining;
                // Tops the buffer up to BufferSize, sends it, then queues the rest. Example: 4000
                // queued plus 200 new copies 96, sends 4096 bytes and queues the remaining 104.
                m_OutputIterator.CopyFrom(other: data, count: remaining);
                // Send the outgoing buffer.
                ForceSend();

                // Send as much again from local.
                SendData(data: data.SubArray(start: remaining, length: data.Length - remaining));
            }
        }
    }

    /// <summary>
    /// Asynchronous form of SendData with the same chunking; each send is awaited before later
    /// bytes are queued, so bytes leave in order.
    /// </summary>
    public async Task SendDataAsync(byte[] data, CancellationToken cancellationToken)
    {
        if (m_OutputIterator.Remaining >= data.Length)
        {
            // Copy all of the data spanned by the iterator remainder into the buffer.
            m_OutputIterator.CopyFrom(data, count: data.Length);
        }
        else
        {
            // Do a ForceSend and send the rest of the data.
            // See if we can process the data locally first.
            if (m_OutputIterator == new BufferIterator<byte>(array: m_OutputBuffer))
            {
                // There is no data in the outgoing buffer already.
                // See if we can process from the local buffer.
                await ForceSendAsync(data: data.SubArray(start: 0, length: BufferSize), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                await SendDataAsync(data: data.SubArray(start: BufferSize, length: data.Length - BufferSize), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                // There was data in the buffer so we send as much as we can local.
                int remaining = m_OutputIterator.Remaining;
                m_OutputIterator.CopyFrom(other: data, count: remaining);
                // Send the outgoing buffer.
                await ForceSendAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                // Send as much again from local.
                await SendDataAsync(data: data.SubArray(start: remaining, length: data.Length - remaining), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }

    /// <summary>
    /// Sends the bytes queued so far, then resets the output position to the start so the buffer is
    /// reused.
    /// </summary>
    public void ForceSend()
    {
        ForceSend(data: m_OutputIterator.ConsumedBuffer());
        m_OutputIterator = new BufferIterator<byte>(array: m_OutputBuffer);
    }

    public async Task ForceSendAsync(CancellationToken cancellationToken)
    {
        await ForceSendAsync(data: m_OutputIterator.ConsumedBuffer(), cancellationToken: cancellationToken);
        m_OutputIterator = new BufferIterator<byte>(array: m_OutputBuffer);
    }

    /// <summary>
    /// Queues only the header; ProcessCommandAsync follows it with the type string and the end
    /// marker.
    /// </summary>
    public async Task SendTerminalTypeAsync(CancellationToken cancellationToken)
    {
        await SendDataAsync(data: TerminalTypeCommand, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Queues only the NEW-ENVIRON reply header; the variables and end marker come later.
    /// </summary>
    public async Task SendNewEnvironment(CancellationToken cancellationToken)
    {
        await SendDataAsync(data: NewEnvironmentCommand, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Queued, not sent; a later ForceSend or flush pushes it out.
    /// </summary>
    public async Task SendSubNegotiationEnd(CancellationToken cancellationToken)
    {
        await SendDataAsync(data: SubNegotiationEndCommand, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
    }

    #endregion

    #region Low Level Network Ordering functions
    /// <summary>
    /// Wraps the framework byte-order conversion so any exception comes out as
    /// NewlookRuntimeException with the same message; on little-endian machines the bytes are
    /// swapped, on big-endian they pass through unchanged.
    /// </summary>
    public static short HostToNetworkOrder(short sValue)
    {
        try
        {
            return IPAddress.HostToNetworkOrder(host: sValue);
        }
        catch (Exception ex)
        {
            throw new NewlookRuntimeException(message: ex.Message);
        }
    }

    public static int HostToNetworkOrder(int iValue)
    {
        try
        {
            return IPAddress.HostToNetworkOrder(host: iValue);
        }
        catch (Exception ex)
        {
            throw new NewlookRuntimeException(message: ex.Message);
        }
    }

    /// <summary>
    /// Reverse of HostToNetworkOrder; for these sizes the swap is its own inverse.
    /// </summary>
    public static short NetworkToHostOrder(short sValue)
    {
        try
        {
            return IPAddress.NetworkToHostOrder(network: sValue);
        }
        catch (Exception ex)
        {
            throw new NewlookRuntimeException(message: ex.Message);
        }
    }

    public static int NetworkToHostOrder(int iValue)
    {
        try
        {
            return IPAddress.NetworkToHostOrder(network: iValue);
        }
        catch (Exception ex)
        {
            throw new NewlookRuntimeException(message: ex.Message);
        }
    }
    #endregion

    /// <summary>
    /// Gives the device the next numbered name after a host name conflict, keeping the non-digit
    /// prefix and padding the number with zeros.
    /// </summary>
    private void IncrementDeviceName()
    {
        string tname = DeviceName.TrimEnd("0123456789".ToCharArray());
        // i equals the length of the non-digit prefix, so it is the index of the first trailing
        // digit.
        int i = DeviceName.Length - (DeviceName.Length - tname.Length);
        // A name with no trailing digits gets a 0 appended, so the next number is 1.
        if (i == DeviceName.Length)
        {
            DeviceName += "0";
            i = DeviceName.Length - 1;
        }

        // A digit run too large for int makes int.Parse throw OverflowException.
        int nextNumber = int.Parse(s: DeviceName.Substring(startIndex: i)) + 1;

        DeviceName = DeviceName.Substring(startIndex: 0, i);
        // Zero padding leaves room for the new number so the name reaches ten characters when the
        // prefix is short enough: DSP01 becomes DSP0000002, DSP becomes DSP0000001. PadRight never
        // shortens, so a long prefix gives a longer name.
        DeviceName = DeviceName.PadRight(totalWidth: 10 - nextNumber.ToString().Length, paddingChar: '0');
        DeviceName += nextNumber;
    }

    /// <summary>
    /// Answers one parsed command: option requests get accept or refuse replies sent at once, EOR
    /// raises EndOfRow, GA is ignored, and terminal-type and NEW-ENVIRON subnegotiations get their
    /// replies. Returns false only for a subnegotiation it cannot answer.
    /// </summary>
    private async Task<bool> ProcessCommandAsync(byte cCmd, byte cOpt, byte cSubOpt, CancellationToken cancellationToken)
    {
        m_Logger.Info("{0} Command, Length = {1} Offset = {2}", TelnetCommand.ToString(cCmd), m_InputIterator.Position, m_InputBuffer.Length - m_InputIterator.Remaining - m_InputIterator.Position);
        switch (cCmd)
        {
            case 253 /* DO */ :
                switch ((TelnetOption)cOpt)
                {
                    // NEW-ENVIRON is refused only for 3270 display connections with
                    // NoTelnetEnvVar3270 set; otherwise it is accepted.
                    case TelnetOption.TELOPT_NEWENV:
                        if (NoTelnetEnvVar3270 && Connection.DeviceType == ConnectionDevices.Display3270)
                            await SendCommandAsync(commandCode: 252 /* WONT */, commandOption: cOpt, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        else
                            await SendCommandAsync(commandCode: 251 /* WILL */, commandOption: cOpt, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        break;
                    // These four options are accepted with WILL; anything else gets WONT.
                    case TelnetOption.TELOPT_BINARY:
                    case TelnetOption.TELOPT_SGA:
                    case TelnetOption.TELOPT_TTYPE:
                    case TelnetOption.TELOPT_EOR:
                        await SendCommandAsync(commandCode: 251 /* WILL */, commandOption: cOpt, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        break;
                    default:
                        await SendCommandAsync(commandCode: 252 /* WONT */, commandOption: cOpt, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        break;
                }

                break;
            case 251 /* WILL */ :
                // Host offers are answered the same way: DO for the accepted set, DONT otherwise.
                switch ((TelnetOption)cOpt)
                {
                    case TelnetOption.TELOPT_NEWENV:
                        if (NoTelnetEnvVar3270 && Connection.DeviceType == ConnectionDevices.Display3270)
                            await SendCommandAsync(commandCode: 254 /* DONT */, commandOption: cOpt, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        else
                            await SendCommandAsync(commandCode: 253 /* DO */, commandOption: cOpt, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        break;
                    case TelnetOption.TELOPT_BINARY:
                    case TelnetOption.TELOPT_SGA:
                    case TelnetOption.TELOPT_TTYPE:
                    case TelnetOption.TELOPT_EOR:
                        await SendCommandAsync(commandCode: 253 /* DO */, commandOption: cOpt, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        break;
                    default:
                        await SendCommandAsync(commandCode: 254 /* DONT */, commandOption: cOpt, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        break;
                }

                break;
            case 249 /* GA */:
                // We were asked to send a GO_AHEAD.  Ignore this request since the protocol is in full duplex.
                break;
            case 239 /* EOR */ :
                // Raise an end of row event.
                OnEndOfRow();
                break;
            #region Subnegotiation
            //
            // Subnegotiation  (We only need provide information for this session)
            //
            case 250: /* SB */
                switch (cOpt)
                {
                    //
                    // Terminal Type
                    //
                    case (byte)TelnetOption.TELOPT_TTYPE:
                        // Only sub-option 1 is answered; any other value returns false and fails
                        // the handshake.
                        if (cSubOpt != 1)
                        {
                            return false;
                        }

                        string terminalType = OnTerminalType();
                        m_Logger.Trace("ProcessCmd, PrinterType {0}", terminalType);
                        await SendTerminalTypeAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        await SendDataAsync(data: Encoding.ASCII.GetBytes(s: terminalType), cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        await SendSubNegotiationEnd(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        await ForceSendAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        // The terminal-type reply fixes the session at 24 x 80, so ScreenSize
                        // becomes 1920 and the telnet handshake can finish.
                        Rows = 24;
                        Columns = 80;
                        ScreenSize = Rows * Columns;
                        break;

                    //
                    // New Enviroment
                    //
                    case (byte)TelnetOption.TELOPT_NEWENV:
                        if (cSubOpt != 1)
                        {
                            return false;
                        }

                        // Queues the reply header, lets the callback add variables, then queues
                        // the end marker. It is sent here only when a device name must be resent;
                        // otherwise it waits for the next send, such as the one a later option
                        // reply triggers.
                        await SendNewEnvironment(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                        // Call any event handlers that have been hooked up.
                        await OnNewEnvironmentAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                        await SendSubNegotiationEnd(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                        if (ResendDeviceName)
                            await ForceSendAsync(cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        break;
                    default:
                        return false;
                }
                break;
            #endregion
        }

        // Any other command, including unrecognized ones, is ignored and reported as handled.
        return true;
    }

    /// <summary>
    /// Replaces the input bytes: clears the whole buffer, copies the new bytes to its start and
    /// resets the read position. m_InputCount is not changed, and a buffer longer than BufferSize
    /// makes Array.Copy throw.
    /// </summary>
    protected void SetIncomingBuffer(byte[] buffer)
    {
        Array.Clear(array: m_InputBuffer, index: 0, length: m_InputBuffer.Length);
        Array.Copy(sourceArray: buffer, sourceIndex: 0, destinationArray: m_InputBuffer, destinationIndex: 0, length: buffer.Length);
        m_InputIterator = new BufferIterator<byte>(array: m_InputBuffer);
    }
}
