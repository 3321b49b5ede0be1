/*
 * Wraps one TCP connection, optionally upgraded to TLS through SslStream, behind asynchronous
 * connect, send and receive calls that log both API calls and raw bytes. A static constructor
 * reads the certificate-revocation and SSL protocol settings from app settings once, and every
 * instance shares them. ConnectAsync resolves the address and tries each resolved IP with a
 * timeout. On the first one that connects, it applies any NoDelay, LingerState and keep-alive
 * values that were stored earlier, then authenticates if TLS was requested. All later I/O goes
 * through m_NetworkStream, which is either the raw network stream or the SslStream. Send and
 * receive calls need a prior successful ConnectAsync, close the stream when cancelled, and turn
 * failures into HostException or HostDisconnectException, closing the connection when the socket
 * reports it is no longer connected.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

#region uSING Directives

using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

#endregion

namespace ixrinia.Communications
{
    /// <summary>
    /// An instance can't be used after Dispose: Dispose closes the stream and client and also drops
    /// the client reference, so CheckIsConnected rejects every later send or receive.
    /// </summary>
    public class TelnetTcpClient : ITcpClient, IDisposable
    {

        #region Private member

        /// <summary>
        /// Receives connection lifecycle messages, per-call byte counts and error details.
        /// </summary>
        private readonly ILogger m_CommsApiLogger;
        /// <summary>
        /// Receives hex dumps of sent and received bytes, and is also handed to the
        /// AggregatedSslStream wrapper during TLS setup.
        /// </summary>
        private readonly ILogger m_DataStreamLogger;

        /// <summary>
        /// Null until ConnectAsync gets a connected client for one of the resolved addresses;
        /// Dispose sets it back to null.
        /// </summary>
        private TcpClient m_TcpClient = null;

        /// <summary>
        /// Holds the plain NetworkStream after connecting and is replaced by the SslStream once TLS
        /// authentication completes, so every read and write goes through whichever layer is
        /// current.
        /// </summary>
        private Stream m_NetworkStream = null;

        /// <summary>
        /// Passed to AuthenticateAsClientAsync; it defaults to true and can be overridden by the
        /// look:CheckCertificateRevocation app setting.
        /// </summary>
        private static bool CheckCertificateRevocation { get; set; } = true;
        /// <summary>
        /// Starts at None, which lets SslStream use the system's default protocols; flags parsed
        /// from the look:SslProtocols app setting are ORed in by LoadFromAppConfig.
        /// </summary>
        private static SslProtocols SslProtocols { get; set; } = SslProtocols.None;

        /// <summary>
        /// Kept so that a value set before ConnectAsync can be applied once the TcpClient exists;
        /// null means the socket default is left alone.
        /// </summary>
        private bool? m_NoDelay = null;
        /// <summary>
        /// Same deferred-apply pattern as m_NoDelay; null leaves the socket's linger default
        /// untouched on connect.
        /// </summary>
        private LingerOption m_LingerState = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once per process before the type is first used, so the static settings are read
        /// only then; later changes to app settings don't reach them.
        /// </summary>
        static TelnetTcpClient()
        {
            // "Stock" library behaviour: don't load configuration if the library is hosted in a process
            // In such a case, the entry assembly is "null" - the host should load the config, i.e. Microsoft.VisualStudio.HostingProcess.exe.config
            if (null != Assembly.GetEntryAssembly())
            {
                ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
            }

            // Reads AppSettings whether or not the entry-assembly branch above ran.
            LoadFromAppConfig(ConfigurationManager.AppSettings);
        }

        /// <summary>
        /// Keys that are missing or can't be parsed leave the static defaults unchanged.
        /// </summary>
        private static void LoadFromAppConfig(NameValueCollection appSettingsCollection)
        {
            // The default is overridden only when TryGetBoolean reports success.
            if (appSettingsCollection.TryGetBoolean("look:CheckCertificateRevocation", out bool checkCertificateRevocation))
            {
                CheckCertificateRevocation = checkCertificateRevocation;
            }

            string sslProtocolFlagsValue = appSettingsCollection["look:SslProtocols"];
            // Blank values are skipped, and TryParse would turn them into None anyway.
            if (!string.IsNullOrWhiteSpace(sslProtocolFlagsValue) && TryParse(sslProtocolFlagsValue, out SslProtocols sslProtocols))
            {
                // The parsed flags are ORed into the current value; because that value starts at
                // None, the result equals the parsed flags. For example, "Tls12,Tls13" yields
                // Tls12|Tls13, and "Tls12,-Tls12" leaves None.
                SslProtocols |= sslProtocols;
            }
        }

        /// <summary>
        /// Parse "SslProtocols from its string value 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sslProtocolsFlags"></param>
        /// <returns></returns>
        public static bool TryParse(string value, out SslProtocols sslProtocolsFlags)
        {
            // Splits on commas only; empty tokens from input such as "Tls12,,Tls13" are skipped in
            // the loop below.
            string[] collectionFlags = value.Split(new char[] { ',' });

            // Parsing always starts from None, so the result comes only from this string and never
            // from earlier configuration.
            sslProtocolsFlags = SslProtocols.None;

            // Tokens are applied left to right, so a later "-X" removes an X added earlier. For
            // example, "Tls12,Tls13,-Tls12" ends as Tls13.
            foreach (string flag in collectionFlags)
            {
                if (!string.IsNullOrWhiteSpace(flag))
                {
                    string flagCandidate = flag;

                    // A leading minus marks the token as a removal rather than an addition; the
                    // minus is stripped before the name is parsed.
                    bool removeFlag = flagCandidate.StartsWith("-", StringComparison.Ordinal);
                    if (removeFlag)
                    {
                        flagCandidate = flagCandidate.Substring(1);
                    }

                    // Names that don't parse are skipped silently. Enum.TryParse also accepts
                    // numeric strings and comma-separated names.
                    if (Enum.TryParse(flagCandidate, out SslProtocols sslProtocolFlag))
                    {
                        sslProtocolsFlags = UpdateSslProtocolsFlags(sslProtocolsFlags, removeFlag, sslProtocolFlag);
                    }
                }
            }

            // Local helper: it clears the flag with AND-NOT when removing and sets it with OR when
            // adding, then returns the updated value.
            static SslProtocols UpdateSslProtocolsFlags(SslProtocols innerSslProtocolsFlags, bool removeFlag, SslProtocols traceMode)
            {
                if (removeFlag)
                {
                    innerSslProtocolsFlags &= ~traceMode;
                }
                else
                {
                    innerSslProtocolsFlags |= traceMode;
                }

                return innerSslProtocolsFlags;
            }

            // Returns true whatever the tokens held, so the result says nothing about unrecognised
            // names; when nothing parsed, the flags are None.
            return true;
        }

        /// <summary>
        ///     Initialises a new instance of the TelnetTcpClient class.
        /// </summary>
        /// <remarks>
        ///     The <see cref="ConnectAsync"/> method is used to connect to a remote host.
        /// </remarks>
        public TelnetTcpClient(ILoggerFactory loggerFactory)
        {
            // Both loggers come from the supplied factory, one per log category, before any
            // connection exists.
            m_CommsApiLogger = loggerFactory.CreateLogger(LogCategory.CommsApi);
            m_DataStreamLogger = loggerFactory.CreateLogger(LogCategory.CommsData);
        }

        #endregion

        #region Deconstructors

        /// <summary>
        /// Dispose calls GC.SuppressFinalize, so this finalizer isn't run for instances that were
        /// disposed.
        /// </summary>
        ~TelnetTcpClient()
        {
        }

        #endregion

        /// <summary>
        /// Resolves to the host name of the remote endpoint the client is connected.
        /// </summary>
        public string ResolvedHostName { get; private set; }

        #region Public Overrides

        /// <summary>
        /// Gets a value indicating whether the <see cref="TcpClient"/> is connected to a remote host.
        /// </summary>
        /// <returns>
        /// <b>true</b> if the <see cref="TcpClient"/> is connected to a remote host; otherwise <b>false</b>.
        /// </returns>
        /// <remarks>
        /// This property indicates the state of the connection in the most recent operatrion. An operation
        ///     may indicate a failed connection after indicating the connection was succesful.
        /// </remarks>
        public bool Connected => m_TcpClient?.Client.Connected ?? false;

        /// <summary>
        /// Gets the amount of data that has been received from the network and is available to be read.
        /// </summary>
        /// <returns>
        /// The amount of data that has been received from the network and is available to be read.
        /// </returns>
        public int DataAvailable => m_TcpClient?.Client.Available ?? 0;

        /// <summary>
        /// Gets or sets a value that specifies whether the <see cref="TcpClient"/> allows Nagle's algorithm to be used.
        /// </summary>
        /// <returns>
        /// <b>true</b> if the <see cref="TcpClient"/> allows Nagle's algorithm; otherwise <b>false</b>.
        /// </returns>
        public bool NoDelay
        {
            // Applies the value at once if a client exists, and also stores it so that the next
            // ConnectAsync applies it to the new client.
            set
            {
                if (m_TcpClient != null) { m_TcpClient.NoDelay = value; }
                m_NoDelay = value;
            }
            // Reads only the live client, so it returns false before connecting even if true has
            // been stored.
            get => m_TcpClient?.NoDelay ?? false;
        }

        /// <summary>
        /// Gets or sets information about the socket linger time.
        /// </summary>
        /// <returns>
        /// The <see cref="LingerOption"/> object that controls the socket linger time.
        /// </returns>
        public LingerOption LingerState
        {
            // Like NoDelay, this applies to the live client if there is one and stores the value
            // for the next ConnectAsync.
            set
            {
                if (m_TcpClient != null) { m_TcpClient.LingerState = value; }
                m_LingerState = value;
            }
            // Falls back to the stored value before connecting, then to a disabled linger with a
            // zero timeout.
            get => m_TcpClient?.LingerState ?? m_LingerState ?? new LingerOption(false, 0);
        }

        /// <summary>
        ///     Releases the resources used by the TelnetTcpClient.
        /// </summary>
        /// <remarks>
        ///     Call <see cref="Dispose()"/> when you are finished using the <see 
        ///     cref="TelnetTcpClient"/> . The Dispose method leaves the <see cref="TelnetTcpClient"/> 
        ///     in an unusable state. After calling <see cref="Dispose()"/>, you must release all 
        ///     references to the <see cref="TelnetTcpClient"/> so the garbage collector can reclaim 
        ///     the memory that it was occupying.
        /// </remarks>
        public void Dispose()
        {
            // If Close throws HostException, the lines below don't run, so the client reference
            // stays set and finalization is not suppressed.
            Close();

            // With the reference cleared, CheckIsConnected throws HostDisconnectException for any
            // later send or receive.
            m_TcpClient = null;

            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Returns true if the client is still connected to the remote host
        /// </summary>
        /// <returns></returns>
        public bool IsConnectedRemotely()
        {
            // Covers both the case with no client and a client whose socket already reports
            // disconnected.
            if (m_TcpClient?.Client.Connected != true)
            {
                return false;
            }

            // Detect if client disconnected
            bool part1 = m_TcpClient.Client.Poll(1000, SelectMode.SelectRead);
            // Poll waits up to 1000 microseconds and returns true when the socket is readable,
            // which includes a peer that has closed its side; with zero bytes available, that pair
            // signals a remote close.
            bool part2 = (m_TcpClient.Client.Available == 0);

            // Reports disconnected only when the socket is readable with nothing to read. For
            // example, Poll true with Available 0 gives false, while Poll true with Available 5
            // gives true because data is pending.
            return (!part1 || !part2);
        }

        /// <summary>
        /// Each resolved address is tried in turn, and the first one that connects becomes the
        /// client; the method returns SecurityDetails when TLS is requested and null otherwise.
        /// Resolution failures come out as HostException with AddressNotAvailable, and failing
        /// every address gives HostUnreachable.
        /// </summary>
        public async Task<SecurityDetails> ConnectAsync(string internetAddress, int port, bool secure, TimeSpan timeout, TimeSpan? keepAlive, RemoteCertificateValidationCallback remoteCertificateValidationCallback, CancellationToken cancellationToken)
        {
            // Resolution finishes before any connect is attempted; an empty address list has
            // already been turned into HostException here.
            IPHostEntry ipHostEntry = await ResolveIpHostEntryAsync(internetAddress).ConfigureAwait(false);

            // Store "resolved" host-name
            ResolvedHostName = ipHostEntry.HostName;

            // Default message for the case where every address fails; each failing address
            // replaces it with its own exception message, so the last failure is the one reported.
            var errorMessage = $"Unable to connect to address \'{internetAddress}:{port}\'.";
            foreach (var ipRemoteAddress in ipHostEntry.AddressList)
            {
                try
                {
                    m_CommsApiLogger.Info($"Connect to {ipRemoteAddress} port: {port} timeout: {timeout}");
                    // Cancellation also shows up as TimeoutException, so it falls to the general
                    // catch and the loop moves on. With the token already cancelled, every
                    // remaining address fails the same way and the method ends with
                    // HostUnreachable.
                    TcpClient tcpClient = await ConnectWithTimeoutAsync(ipRemoteAddress, port, timeout, cancellationToken).ConfigureAwait(false);

                    // Handles a client that came back without an exception but doesn't report
                    // connected; the loop moves on to the next address.
                    if (!tcpClient.Connected)
                    {
                        m_CommsApiLogger.Info($"Client is not connected to {ipRemoteAddress}");
                        continue;
                    }
                    else
                    {
                        // Assigned before TLS setup because AuthenticateAsync reads the stream
                        // from m_TcpClient.
                        m_TcpClient = tcpClient;

                        // Get the network stream
                        m_NetworkStream = m_TcpClient.GetStream();

                        // Running blocking - it provides the flow managed needed at this stage.
                        m_TcpClient.Client.Blocking = true;

                        // Options set through the properties before connecting are applied here,
                        // because each new TcpClient starts with socket defaults.
                        if (m_NoDelay != null)
                        {
                            m_TcpClient.NoDelay = m_NoDelay.Value;
                        }

                        if (m_LingerState != null)
                        {
                            m_TcpClient.LingerState = m_LingerState;
                        }

                        if (keepAlive != null)
                        {
                            // Keep-alive is configured only when the caller supplies an interval;
                            // otherwise the socket default stays.
                            m_TcpClient.Client.SetKeepAlive((TimeSpan)keepAlive);
                        }

                        if (secure)
                        {
                            // The wrapping lambda logs policy errors and then leaves the decision
                            // to the caller's callback. A failed authentication throws
                            // HostException, which the catch below rethrows rather than trying the
                            // next address.
                            return await AuthenticateAsync(internetAddress, ipHostEntry, (sender, certificate, chain, policyErrors) => InternalRemoteCertificateValidationCallback(sender, certificate, chain, policyErrors, remoteCertificateValidationCallback)).ConfigureAwait(false);
                        }

                        // If not secure - return NULL
                        return null;
                    }
                }
                catch (HostException e)
                {
                    // HostException is rethrown at once, so a TLS failure ends the whole connect
                    // instead of moving on to the remaining addresses.
                    m_CommsApiLogger.Error(e, $"ConnectAsync({internetAddress}, {port}, secure:{secure.ToString()}) failed");
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other exception, such as a timeout or socket error, is logged and the
                    // loop moves on to the next resolved address.
                    m_CommsApiLogger.Error(ex, $"Failed to connect to '{ipRemoteAddress}': {ex.Message}.");

                    // Move onto the next IP address in the list
                    errorMessage = $"Could not connect to '{internetAddress}': {ex.Message}";
                    continue;
                }
            }

            // Have to an exception
            m_CommsApiLogger.Error($"Host Unreachable: {errorMessage}");
            // Reached only when no address produced a connected, authenticated client.
            throw new HostException(SocketError.HostUnreachable, errorMessage);
        }

        /// <summary>
        /// Must run after m_TcpClient is set. It layers SslStream over AggregatedSslStream over the
        /// raw stream, with encryption required and leaveInnerStreamOpen false, so closing the
        /// SslStream also closes the layers beneath it.
        /// </summary>
        private async Task<SecurityDetails> AuthenticateAsync(string internetAddress, IPHostEntry ipHostEntry, RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        {
            try
            {
                // The aggregating wrapper gets the data-stream logger, not the API logger.
                AggregatedSslStream networkStream = new AggregatedSslStream(m_TcpClient.GetStream(), m_DataStreamLogger);

                // The client stream.
                SslStream sslStream = new SslStream(networkStream, false, remoteCertificateValidationCallback, null, EncryptionPolicy.RequireEncryption);

                m_CommsApiLogger.Info($"Pre AuthenticateClient - Host name: {ipHostEntry.HostName}");

                // Initiate authentication process
                await sslStream.AuthenticateAsClientAsync(IPAddress.TryParse(internetAddress, out _) ? ipHostEntry.HostName : internetAddress, null, SslProtocols, CheckCertificateRevocation).ConfigureAwait(false);

                // Set the network stream to the "secure" network stream
                m_NetworkStream = sslStream;

                // Reached only after authentication succeeded, so m_NetworkStream now carries
                // encrypted traffic.
                SecurityDetails securityDetails = SecurityDetails.FromSslStream(sslStream);
                m_CommsApiLogger.Info($"Returned security Details: '{securityDetails.EncryptionProtocolAsString}' - {securityDetails.KeyExchangeAsString} - {securityDetails.EncryptionAlgorithmAsString}");
                return securityDetails;
            }
            catch (Exception innerException)
            {
                string message = "Could not connect to '" + internetAddress + "': " + innerException.Message;
                m_CommsApiLogger.Error(innerException, message + "\n" + innerException.GetType().FullName + "\n" + innerException.StackTrace + "\n" + "Inner exception: " + innerException.InnerException?.GetType().FullName + " - " + innerException.InnerException?.Message);
                // Every failure here, including a rejected certificate, is rewrapped as
                // HostException with HostUnreachable, which ConnectAsync rethrows without trying
                // other addresses.
                throw new HostException(SocketError.HostUnreachable, message, innerException);
            }
        }

        /// <summary>
        /// Logs each policy error flag separately but makes no decision from them. The result is
        /// whatever the caller's callback returns, or false when no callback was given, so without
        /// a callback every certificate is rejected, even when sslPolicyErrors is None.
        /// </summary>
        private bool InternalRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
                {
                    m_CommsApiLogger.Error("SSL: Remote Certificate not available");
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    m_CommsApiLogger.Error("SSL: Remote Certificate name mismatch");
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    m_CommsApiLogger.Error("SSL: Remote Certificate chain error");

                    if (chain is not null)
                    {
                        int chainIndex = 0;
                        // ChainStatus can hold fewer entries than ChainElements, so the length
                        // check keeps the status index in range while each element is still
                        // logged.
                        foreach (var chainElement in chain.ChainElements)
                        {
                            m_CommsApiLogger.Error("SSL: Chain element number[{0}]: {1}", chainIndex, chainElement.ToString());
                            if (chain.ChainStatus.Length > chainIndex)
                            {
                                var chainStatus = chain.ChainStatus[chainIndex];
                                m_CommsApiLogger.Error("SSL: Chain status[{0}]: {1}", chainIndex, chainStatus.Status.ToString());
                                m_CommsApiLogger.Error("SSL: Chain status info [{0}]: {1}", chainIndex, chainStatus.StatusInformation);
                            }
                            chainIndex++;
                        }
                    }
                }
            }

            // We don't currently accept any form of connection.
            bool result = false;

            // A null callback gives false, so the connection is refused.
            result = remoteCertificateValidationCallback != null ? remoteCertificateValidationCallback(sender, certificate, chain, sslPolicyErrors) : false;

            m_CommsApiLogger.Info("SSL: Callback result: {0}", result ? "Success" : "Fail");
            return result;
        }

        /// <summary>
        /// For a literal IP, the reverse lookup supplies only the host name, and the address list
        /// is replaced by the given IP so that ConnectAsync tries just that address. For a host
        /// name, the forward DNS results are used as returned.
        /// </summary>
        private async Task<IPHostEntry> ResolveIpHostEntryAsync(string internetAddress)
        {
            IPHostEntry ipHostEntry = null;
            try
            {
                if (IPAddress.TryParse(internetAddress, out var ipConnectionAddress))
                {
                    try
                    {
                        ipHostEntry = await Dns.GetHostEntryAsync(internetAddress).ConfigureAwait(false);
                        m_CommsApiLogger.Info($"Resolved hostname '{ipHostEntry.HostName}' for '{internetAddress}'. Substituting with artificial host entry");
                        // Any addresses from the reverse lookup are discarded, so only the
                        // requested IP is dialled.
                        ipHostEntry = new IPHostEntry { HostName = ipHostEntry.HostName, AddressList = new[] { ipConnectionAddress } };
                    }
                    catch (Exception ex)
                    {
                        m_CommsApiLogger.Error(ex, $"Cannot resolve host entry for '{internetAddress}'. Substituting with artificial host entry");
                        // When the reverse lookup fails, the IP text becomes the host name, so TLS
                        // is later validated against that text.
                        ipHostEntry = new IPHostEntry { HostName = ipConnectionAddress.ToString(), AddressList = new[] { ipConnectionAddress } };
                    }
                }
                else
                {
                    // Failures of the forward lookup are caught below and become HostException
                    // with AddressNotAvailable.
                    ipHostEntry = await Dns.GetHostEntryAsync(internetAddress).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                throw new HostException(SocketError.AddressNotAvailable, ex);
            }

            // An empty address list would leave ConnectAsync's loop with nothing to try, so it is
            // rejected here with its own message.
            if (ipHostEntry.AddressList.Length == 0)
            {
                throw new HostException(SocketError.AddressNotAvailable, "Could not resolve an '" + nameof(IPAddress) + "' for " + internetAddress + ".");
            }

            return ipHostEntry;
        }

        /// <summary>
        /// Starts the connect with BeginConnect and races an awaitable wait on its handle against
        /// the cancellation token. The attempt is abandoned only when the cancellation task
        /// finishes before connectWaitTask.
        /// </summary>
        private async Task<TcpClient> ConnectWithTimeoutAsync(IPAddress ipRemoteAddress, int port, TimeSpan timeout, CancellationToken cancellationToken)
        {
            var tcpClientConnectAsync = new TcpClient(ipRemoteAddress.AddressFamily);

            var asyncResult = tcpClientConnectAsync.BeginConnect(ipRemoteAddress, port, null, null);
            var waitHandle = asyncResult.AsyncWaitHandle;
            // Completed only by the token registration, so it can win WhenAny only on
            // cancellation.
            var cancellationTokenCompletionSource = new TaskCompletionSource<bool>();

            // Disposing the registration on exit stops a later cancellation from completing this
            // source after the method has returned.
            using (cancellationToken.Register(() => cancellationTokenCompletionSource.SetResult(false)))
            {
                try
                {
                    var connectWaitTask = waitHandle.WaitOneAsync(timeout);
                    if (await Task.WhenAny(connectWaitTask, cancellationTokenCompletionSource.Task).ConfigureAwait(false) != connectWaitTask)
                    {
                        // Closing the client abandons the pending connect before the cancellation
                        // is reported as TimeoutException.
                        tcpClientConnectAsync.Close();
                        throw new TimeoutException(@"A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because " + $"connected host has failed to respond {ipRemoteAddress.ToString()}:{port}");
                    }

                    // EndConnect throws the socket error if the connect failed; ConnectAsync
                    // catches it and moves on to the next address.
                    tcpClientConnectAsync.EndConnect(asyncResult);
                }
                finally
                {
                    // The wait handle belongs to the async result and is closed whichever way the
                    // wait ended.
                    waitHandle.Close();
                }
            }

            // The caller takes ownership of the returned client; ConnectAsync checks Connected
            // before keeping it.
            return tcpClientConnectAsync;
        }

        /// <summary>
        ///     Close the TcpClient connection.
        /// </summary>
        public void Close()
        {
            // Closes the stream first, which for SslStream also closes the layers beneath it, then
            // the client; neither field is cleared here.
            try
            {
                m_NetworkStream?.Close();
                m_TcpClient?.Close();
            }
            catch (SocketException e)
            {
                // Socket errors keep their own error code; any other failure is reported with the
                // fixed code 1014.
                throw new HostException(e.ErrorCode, e);
            }
            catch (Exception e)
            {
                var message = @"Could not close connection: " + e.Message;
                throw new HostException(1014, message, e);
            }
        }

        /// <summary>
        ///     Receive asynchronously bytes from remote host .
        /// </summary>
        /// <param name="buffer">Specifies the bytearray with which to read incoming data..</param>
        /// <param name="offset">Specifies the start position in the buffer.</param>
        /// <param name="length">Specifies the number of bytes to receive..</param>
        /// <returns>Returns the received bytes.</returns>
        public async Task<int> ReceiveAsync(byte[] buffer, int offset, int length, CancellationToken cancellationToken)
        {
            // Throws HostDisconnectException before any I/O when there is no connected client.
            CheckIsConnected();
            // The read runs on the thread pool. The registration closes the stream on cancellation
            // so a pending read is interrupted, and the ObjectDisposedException that follows is
            // turned into OperationCanceledException below.
            return await Task.Run(async () =>
                    {
                        // Allow the tcp comms to be managed with a cancellation token (can't provide this for read)
                        using CancellationTokenRegistration unused = cancellationToken.Register(() => { m_NetworkStream.Close(); });
                        try
                        {
                            // Returns up to length bytes; a short read is normal, so callers must
                            // loop when they need more.
                            int numberRead = await m_NetworkStream.ReadAsync(buffer, offset, length, cancellationToken).ConfigureAwait(false);

                            // Bug: When the network is down, a closed exception is thrown rather than 0 read
                            // https://msdn.microsoft.com/en-us/library/fb5f45y2(v=vs.110).aspx
                            if (numberRead == 0)
                            {
                                // A zero-byte read closes the connection but still returns 0,
                                // unlike SendReceiveAsync, which throws in the same case.
                                Close();
                            }

                            m_CommsApiLogger.DebugAPI("recv", numberRead);
                            // Dumps only the bytes actually read, starting at offset.
                            m_DataStreamLogger.DebugHex(buffer, offset, numberRead, false);
                            return numberRead;
                        }
                        catch (ObjectDisposedException)
                        {
                            // Separates a close caused by this token from any other close, such as
                            // Dispose during a read; the latter gives an
                            // OperationCanceledException that isn't tied to the token.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                throw new OperationCanceledException(cancellationToken);
                            }

                            throw new OperationCanceledException();
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (SocketException e)
                        {
                            // If the socket now reports disconnected, this closes and throws
                            // HostDisconnectException, so the checks below run only while still
                            // connected.
                            CheckForDisconnectOnException(e);
                            // WouldBlock, InProgress and a zero error code are rethrown as the raw
                            // SocketException instead of being wrapped in HostException.
                            if (e.SocketErrorCode == SocketError.WouldBlock ||
                                e.SocketErrorCode == SocketError.InProgress ||
                                e.ErrorCode == 0)
                            {
                                throw;
                            }

                            throw new HostException(e.ErrorCode, e);
                        }
                        catch (Exception e)
                        {
                            // Any other failure becomes HostException with 1014, unless the
                            // disconnect check throws first.
                            CheckForDisconnectOnException(e);
                            var message = @"Error on receiving data: " + e.Message;
                            throw new HostException(1014, message, e);
                        }
                    }
            ).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send data asynchronously over the connection.
        /// </summary>
        /// <param name="buffer">Buffer which contains data to send.</param>
        /// <param name="offset">Specifies the start position in the bytearray .</param>
        /// <param name="length">The amounth of bytes to send.</param>
        /// <param name="cancellationToken">Allow the operation to be cancelled</param>
        public async Task SendAsync(byte[] buffer, int offset, int length, CancellationToken cancellationToken)
        {
            // Same connected-client guard as ReceiveAsync, before any stream access.
            CheckIsConnected();
            await Task.Run(async () =>
                    {
                        // Closing the stream on cancellation interrupts a pending write, and the
                        // resulting ObjectDisposedException is mapped to
                        // OperationCanceledException.
                        using (CancellationTokenRegistration unused = cancellationToken.Register(() => { m_NetworkStream.Close(); }))
                        {
                            try
                            {
                                // Logged before the write, so the dump appears even when the write
                                // then fails.
                                m_CommsApiLogger.DebugAPI("send", length);
                                m_DataStreamLogger.DebugHex(buffer, offset, length, true);
                                await m_NetworkStream.WriteAsync(buffer, offset, length, cancellationToken).ConfigureAwait(false);
                            }
                            catch (ObjectDisposedException)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    throw new OperationCanceledException(cancellationToken);
                                }

                                throw new OperationCanceledException();
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (SocketException e)
                            {
                                CheckForDisconnectOnException(e);
                                // A WouldBlock socket error is swallowed, and the send completes
                                // without an exception.
                                if (e.SocketErrorCode != SocketError.WouldBlock)
                                {
                                    m_CommsApiLogger.DebugAPI("send (LastError)", e.ErrorCode);
                                    throw new HostException(e.ErrorCode, e);
                                }
                            }
                            catch (Exception e)
                            {
                                CheckForDisconnectOnException(e);
                                var message = @"Error on receiving data: " + e.Message;
                                throw new HostException(1014, message, e);
                            }
                        }
                    }
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends, then does a single read into bytesRecv starting at index 0. The read size is
        /// bytesRecv.Length, while iRecvLen only limits how much of the buffer is cleared first.
        /// </summary>
        public async Task<int> SendReceiveAsync(byte[] bytesSend, int iSendLen, byte[] bytesRecv, int iRecvLen, CancellationToken cancellationToken)
        {
            await SendAsync(bytesSend, 0, iSendLen, cancellationToken).ConfigureAwait(false);

            // Clear the receive buffer
            Array.Clear(bytesRecv, 0, iRecvLen);

            // Runs on the thread pool with the same close-on-cancel registration as ReceiveAsync.
            return await Task.Run(async () =>
                    {
                        // Allow the tcp comms to be managed with a cancellation token (can't provide this for read)
                        using (CancellationTokenRegistration unused = cancellationToken.Register(() => { m_NetworkStream.Close(); }))
                        {
                            try
                            {
                                int recvbytes = await m_NetworkStream.ReadAsync(bytesRecv, 0, bytesRecv.Length, cancellationToken).ConfigureAwait(false);

                                m_CommsApiLogger.DebugAPI("recv", recvbytes);

                                // Bug: When the network is down, a closed exception is thrown rather than 0 read
                                // https://msdn.microsoft.com/en-us/library/fb5f45y2(v=vs.110).aspx
                                if (recvbytes == 0)
                                {
                                    // Unlike ReceiveAsync, a zero-byte read closes the connection
                                    // and throws HostDisconnectException instead of returning 0.
                                    Close();
                                    throw new HostDisconnectException();
                                }

                                // Dumps the whole buffer, including the cleared bytes past the
                                // count actually read.
                                m_DataStreamLogger.DebugHex(bytesRecv, bytesRecv.Length, false);

                                return recvbytes;
                            }
                            catch (ObjectDisposedException)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    throw new OperationCanceledException(cancellationToken);
                                }

                                throw new OperationCanceledException();
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (SocketException e)
                            {
                                CheckForDisconnectOnException(e);
                                // WouldBlock is swallowed here, and control falls through to
                                // return -1.
                                if (e.SocketErrorCode != SocketError.WouldBlock)
                                {
                                    m_CommsApiLogger.DebugAPI("recv (LastError)", e.ErrorCode);
                                    throw new HostException(e.ErrorCode, e);
                                }
                            }
                            catch (Exception e)
                            {
                                CheckForDisconnectOnException(e);
                                var message = @"Error on sending data: " + e.Message;
                                throw new HostException(1014, message, e);
                            }

                            // -1 is returned only after a swallowed WouldBlock; every other path
                            // returns the byte count or throws.
                            return -1;
                        }
                    }
            ).ConfigureAwait(false);
        }

        /// <summary>
        ///     Send data over the connection.
        /// </summary>
        /// <param name="bytesSend">The bytestream to send.</param>
        public void ForceSend(byte[] bytesSend)
        {
            // A synchronous write on the caller's thread with no cancellation. Every exception,
            // socket errors included, is wrapped in HostException with 1014 unless the disconnect
            // check throws first.
            CheckIsConnected();
            try
            {
                m_CommsApiLogger.DebugAPI("send", bytesSend.Length);
                m_DataStreamLogger.DebugHex(bytesSend, bytesSend.Length, true);
                m_NetworkStream.Write(bytesSend, 0, bytesSend.Length);
            }
            catch (Exception e)
            {
                CheckForDisconnectOnException(e);
                var message = @"Error on sending data: " + e.Message;
                throw new HostException(1014, message, e);
            }
        }

        /// <summary>
        ///     Send data asynchronously over the connection.
        /// </summary>
        /// <param name="bytesSend">The bytestream to send.</param>
        /// <param name="cancellationToken">the cancellation token</param>
        public async Task ForceSendAsync(byte[] bytesSend, CancellationToken cancellationToken)
        {
            CheckIsConnected();
            // Unlike SendAsync, socket errors get no special case here, so WouldBlock also becomes
            // HostException.
            await Task.Run(async () =>
            {
                using CancellationTokenRegistration unused = cancellationToken.Register(() => { m_NetworkStream.Close(); });
                try
                {
                    m_CommsApiLogger.DebugAPI("send", bytesSend.Length);
                    m_DataStreamLogger.DebugHex(bytesSend, bytesSend.Length, true);
                    await m_NetworkStream.WriteAsync(bytesSend, 0, bytesSend.Length, cancellationToken).ConfigureAwait(false);
                }
                catch (ObjectDisposedException)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(cancellationToken);
                    }

                    throw new OperationCanceledException();
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    CheckForDisconnectOnException(e);
                    var message = @"Error on sending data: " + e.Message;
                    throw new HostException(1014, message, e);
                }
            }
           ).ConfigureAwait(false);
        }


        #region Pendents

        /// <summary>
        /// Guards every send and receive entry point; ConnectAsync sets m_NetworkStream together
        /// with m_TcpClient, so the stream is available once this passes.
        /// </summary>
        private void CheckIsConnected()
        {
            if (m_TcpClient == null || !m_TcpClient.Connected)
            {
                throw new HostDisconnectException(@"'TelnetTcpClient' not connected.");
            }
        }

        /// <summary>
        /// Does nothing when there is no client or the client still reports connected. Otherwise it
        /// closes, logging rather than throwing any close failure, and throws
        /// HostDisconnectException wrapping the original exception, so callers see a disconnect
        /// instead of the raw error.
        /// </summary>
        private void CheckForDisconnectOnException(Exception outerException)
        {
            if (m_TcpClient?.Connected == false)
            {
                try
                {
                    Close();
                }
                catch (Exception e)
                {
                    m_CommsApiLogger.Error(e, "Error closing connection: ", e.Message);
                }

                throw new HostDisconnectException(outerException);
            }
        }

        #endregion
    }
}
