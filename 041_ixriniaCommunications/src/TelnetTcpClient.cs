/*
 * Wraps a TcpClient as a connect, send and receive client that can be upgraded to TLS. At type
 * load the static constructor reads app settings for the revocation check and the allowed protocol
 * flags, and every later handshake uses them. ConnectAsync resolves the host, tries each address
 * through ConnectWithTimeoutAsync and applies the stored socket options. When secure,
 * AuthenticateAsync then replaces m_NetworkStream with an SslStream. The send and receive methods
 * require a live connection and all use m_NetworkStream; a cancel closes the stream, and most
 * failures become HostException, or HostDisconnectException through CheckForDisconnectOnException
 * when the socket has dropped.
 */
namespace ixrinia.Communications
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Reflection;

    using ixrinia.Utilities;
    using ixrinia.Utilities.Logging;

    using Configuration = System.Configuration.ConfigurationManager;
    using System.Collections.Specialized;

    /// <summary>
    /// Defines the <see cref="TelnetTcpClient" />.
    /// </summary>
    public class TelnetTcpClient : ITcpClient, IDisposable
    {
        /// <summary>
        /// Initializes static members of the <see cref="TelnetTcpClient"/> class.
        /// </summary>
        static TelnetTcpClient()
        {
            // OpenExeConfiguration needs a file path, so it is called only when GetEntryAssembly
            // returns an assembly; under some hosts that call returns null.
            if (null != Assembly.GetEntryAssembly())
            {
                Configuration.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
            }

            // Settings are read from the default AppSettings collection whichever way the branch
            // above went.
            LoadFromAppConfig(Configuration.AppSettings);
        }

        /// <summary>
        /// The LoadFromAppConfig.
        /// </summary>
        /// <param name="appSettingsCollection">The appSettingsCollection<see cref="NameValueCollection"/>.</param>
        private static void LoadFromAppConfig(NameValueCollection appSettingsCollection)
        {
            // The revocation check keeps its default of true unless the key holds text that
            // TryGetBoolean accepts.
            if (appSettingsCollection.TryGetBoolean("look:CheckCertificateRevocation", out var v))
            {
                CheckCertificateRevocation = v;
            }

            string sslProtocolsKey = "look:SslProtocols";
            // An absent, blank or whitespace value leaves SslProtocols untouched; TryParse never
            // reports failure, so any other text is applied.
            if (appSettingsCollection[sslProtocolsKey] is string s && !string.IsNullOrWhiteSpace(s) && TryParse(s, out var sslProtocols))
            {
                // Because the default is None, the OR leaves exactly the parsed set, e.g.
                // 'Tls12,Tls13' gives Tls12|Tls13.
                SslProtocols |= sslProtocols;
            }
        }

        /// <summary>
        /// The TryParse.
        /// </summary>
        /// <param name="value">The value<see cref="string"/>.</param>
        /// <param name="sslProtocolsFlags">The sslProtocolsFlags<see cref="SslProtocols"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public static bool TryParse(string value, out SslProtocols sslProtocolsFlags)
        {
            // Reads a comma-separated list of SslProtocols names; entries apply from left to
            // right, and a leading '-' clears that flag instead of setting it.
            string[] traceModes = value.Split(',');
            sslProtocolsFlags = SslProtocols.None;
            foreach (var traceModeString in traceModes)
            {
                // Empty pieces from doubled or trailing commas are skipped.
                if (!string.IsNullOrWhiteSpace(traceModeString))
                {
                    var innerTraceModeString = traceModeString;
                    var removeFlag = innerTraceModeString.StartsWith("-", StringComparison.Ordinal);
                    if (removeFlag)
                    {
                        innerTraceModeString = innerTraceModeString.Substring(1);
                    }

                    // Names that Enum.TryParse cannot read are ignored without notice;
                    // Enum.TryParse also accepts numeric text.
                    if (Enum.TryParse(innerTraceModeString, out SslProtocols traceMode))
                    {
                        sslProtocolsFlags = UpdateSslProtocolsFlags(sslProtocolsFlags, removeFlag, traceMode);
                    }
                }
            }

            // The result is true for any input, including input with no valid names, which yields
            // None. Example: 'Tls12,Tls13,-Tls12' sets Tls12, sets Tls13, then clears Tls12,
            // giving Tls13.
            return true;
        }

        /// <summary>
        /// The UpdateSslProtocolsFlags.
        /// </summary>
        /// <param name="innerSslProtocolsFlags">The innerSslProtocolsFlags<see cref="SslProtocols"/>.</param>
        /// <param name="removeFlag">The removeFlag<see cref="bool"/>.</param>
        /// <param name="traceMode">The traceMode<see cref="SslProtocols"/>.</param>
        /// <returns>The <see cref="SslProtocols"/>.</returns>
        private static SslProtocols UpdateSslProtocolsFlags(SslProtocols innerSslProtocolsFlags, bool removeFlag, SslProtocols traceMode)
        {
            // Removal clears the bits with AND NOT, so removing a flag that is not set changes
            // nothing; adding ORs them in, so a repeated name also changes nothing.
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

        /// <summary>
        /// The m_CommsApiLogger.
        /// </summary>
        readonly ILogger m_CommsApiLogger;

        /// <summary>
        /// The m_DataStreamLogger.
        /// </summary>
        readonly ILogger m_DataStreamLogger;

        /// <summary>
        /// Gets the Connected.
        /// </summary>
        public bool Connected
        {
            // False when there is no client, both before the first connect and after Dispose;
            // Socket.Connected reflects the state after the last operation, not a fresh check of
            // the peer.
            get { return m_TcpClient?.Client.Connected ?? false; }
        }

        /// <summary>
        /// Gets the DataAvailable.
        /// </summary>
        public int DataAvailable
        {
            // Bytes already received and waiting in the socket, or 0 with no client; under TLS
            // these are raw encrypted bytes, not readable plaintext.
            get { return m_TcpClient?.Client.Available ?? 0; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether NoDelay.
        /// </summary>
        public bool NoDelay
        {
            // Reads only the live socket, so a value set before connecting still reads as false
            // until ConnectAsync applies it.
            get { return m_TcpClient?.NoDelay ?? false; }
            set
            {
                // The value is applied to a live client and also kept in m_NoDelay, so
                // ConnectAsync applies it to the next client it creates.
                if (m_TcpClient != null)
                {
                    m_TcpClient.NoDelay = value;
                }

                m_NoDelay = value;
            }
        }

        /// <summary>
        /// Gets or sets the LingerState.
        /// </summary>
        public LingerOption LingerState
        {
            // Falls back from the live socket to the stored option, and then to a disabled linger
            // of zero seconds.
            get { return m_TcpClient?.LingerState ?? m_LingerState ?? new LingerOption(false, 0); }
            set
            {
                // As with NoDelay, the option is kept for the next connection as well as applied
                // now.
                if (m_TcpClient != null)
                {
                    m_TcpClient.LingerState = value;
                }

                m_LingerState = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether CheckCertificateRevocation.
        /// </summary>
        static bool CheckCertificateRevocation { get; set; } = true;

        /// <summary>
        /// Gets or sets the SslProtocols.
        /// </summary>
        static SslProtocols SslProtocols { get; set; } = SslProtocols.None;

        /// <summary>
        /// The m_TcpClient.
        /// </summary>
        TcpClient? m_TcpClient;

        /// <summary>
        /// The m_NetworkStream.
        /// </summary>
        Stream m_NetworkStream;

        /// <summary>
        /// The m_NoDelay.
        /// </summary>
        bool? m_NoDelay;

        /// <summary>
        /// The m_LingerState.
        /// </summary>
        LingerOption? m_LingerState;

        /// <summary>
        /// Initializes a new instance of the <see cref="TelnetTcpClient"/> class.
        /// </summary>
        /// <param name="loggerFactory">The loggerFactory<see cref="ILoggerFactory"/>.</param>
        public TelnetTcpClient(ILoggerFactory loggerFactory)
        {
            // The loggers split the traffic: the API logger records calls and return codes, while
            // the data stream logger records hex dumps of payload bytes and is also handed to the
            // TLS wrapper stream.
            m_CommsApiLogger = loggerFactory.CreateLogger<TraceMode>(TraceMode.CommsAPI);
            m_DataStreamLogger = loggerFactory.CreateLogger<TraceMode>(TraceMode.DataStream);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="TelnetTcpClient"/> class.
        /// </summary>
        ~TelnetTcpClient()
        {
        }

        /// <summary>
        /// The Dispose.
        /// </summary>
        public void Dispose()
        {
            // If Close throws, the client is not cleared and SuppressFinalize is not reached.
            Close();
            // Clearing the client makes Connected, DataAvailable and CheckIsConnected treat the
            // object as unconnected.
            m_TcpClient = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The IsConnectedRemotely.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool IsConnectedRemotely()
        {
            // With no client, or with a socket that already reports not connected, the peer counts
            // as gone without polling.
            if (!(m_TcpClient?.Client.Connected ?? false))
            {
                return false;
            }

            // Poll waits up to 1000 microseconds and returns true when data is readable or when
            // the connection has been closed or reset.
            bool pollResult = m_TcpClient!.Client.Poll(1000, SelectMode.SelectRead);
            bool availableEmpty = (m_TcpClient.Client.Available == 0);
            // Readable with nothing available means the peer closed, so only that pair yields
            // false; a poll timeout or waiting data both count as connected.
            return !pollResult || !availableEmpty;
        }

        /// <summary>
        /// The ConnectAsync.
        /// </summary>
        /// <param name="internetAddress">The internetAddress<see cref="string"/>.</param>
        /// <param name="port">The port<see cref="int"/>.</param>
        /// <param name="secure">The secure<see cref="bool"/>.</param>
        /// <param name="timeout">The timeout<see cref="TimeSpan"/>.</param>
        /// <param name="keepAlive">The keepAlive<see cref="TimeSpan?"/>.</param>
        /// <param name="remoteCertificateValidationCallback">The remoteCertificateValidationCallback<see cref="RemoteCertificateValidationCallback"/>.</param>
        /// <param name="cancellationToken">The cancellationToken<see cref="CancellationToken"/>.</param>
        /// <returns>The <see cref="Task{SecurityDetails}"/>.</returns>
        public async Task<SecurityDetails?> ConnectAsync(
            string internetAddress,
            int port,
            bool secure,
            TimeSpan timeout,
            TimeSpan? keepAlive,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback,
            CancellationToken cancellationToken)
        {
            // A failed lookup surfaces as HostException before any connect attempt is made.
            var ipHostEntry = await ResolveIpHostEntryAsync(internetAddress).ConfigureAwait(false);
            // Each failed address overwrites this text, so the final exception carries the reason
            // of the last failure.
            string errorMessage = $"Unable to connect to address '{internetAddress}:{port}'.";
            // Addresses are tried in resolved order, and the first one that connects, and
            // authenticates when required, ends the method.
            foreach (var ipRemoteAddress in ipHostEntry.AddressList)
            {
                try
                {
                    m_CommsApiLogger.Trace($"Connect to '{ipRemoteAddress}' port: '{port}' timeout: '{timeout}'.");
                    // A timeout and a cancelled token both arrive as TimeoutException, which the
                    // general catch below treats as a failed address, so the loop moves on.
                    var tcpClient = await ConnectWithTimeoutAsync(ipRemoteAddress, port, timeout, cancellationToken).ConfigureAwait(false);
                    if (!tcpClient.Connected)
                    {
                        m_CommsApiLogger.Trace($"Client is not connected to '{ipRemoteAddress}'.");
                        continue;
                    }

                    // Only a connected client is stored, so a failed attempt leaves the previous
                    // m_TcpClient in place.
                    m_TcpClient = tcpClient;
                    m_NetworkStream = m_TcpClient.GetStream();
                    m_TcpClient.Client.Blocking = true;
                    // Options set before connecting are applied now; null means the setter was
                    // never used, and the socket keeps its defaults.
                    if (m_NoDelay is bool noDelay)
                    {
                        m_TcpClient.NoDelay = noDelay;
                    }

                    if (m_LingerState is LingerOption linger)
                    {
                        m_TcpClient.LingerState = linger;
                    }

                    if (keepAlive is TimeSpan interval)
                    {
                        // The value becomes the idle time before the first probe, and SetKeepAlive
                        // falls back to a 1-second probe interval; e.g. 30 seconds gives a probe
                        // after 30 s idle, then one every 1 s.
                        m_TcpClient.Client.SetKeepAlive(interval);
                    }

                    // In secure mode the caller's callback is wrapped so that every validation is
                    // logged before the caller decides.
                    if (secure)
                    {
                        return await AuthenticateAsync(internetAddress, ipHostEntry, (sender, certificate, chain, policyErrors) => InternalRemoteCertificateValidationCallback(sender, certificate, chain, policyErrors, remoteCertificateValidationCallback))
                            .ConfigureAwait(false);
                    }

                    // A plain connection has no security details, so null is the normal result
                    // here and does not mean failure.
                    return null;
                }
                catch (HostException)
                {
                    // HostException comes from AuthenticateAsync; it is rethrown so that a TLS
                    // failure ends the whole connect instead of moving on to the next address.
                    throw;
                }
                catch (Exception ex)
                {
                    m_CommsApiLogger.Trace($"Failed to connect to '{ipRemoteAddress}': {ex.Message}.");
                    errorMessage = "Could not connect to '" + internetAddress + "': " + ex.Message;
                    continue;
                }
            }

            m_CommsApiLogger.Trace($"Host Unreachable: '{errorMessage}'.");
            // Reached when every address failed or did not connect; the message comes from the
            // last failing address, or is the generic text if no attempt threw.
            throw new HostException(SocketError.HostUnreachable, errorMessage);
        }

        /// <summary>
        /// The AuthenticateAsync.
        /// </summary>
        /// <param name="internetAddress">The internetAddress<see cref="string"/>.</param>
        /// <param name="ipHostEntry">The ipHostEntry<see cref="IPHostEntry"/>.</param>
        /// <param name="remoteCertificateValidationCallback">The remoteCertificateValidationCallback<see cref="RemoteCertificateValidationCallback"/>.</param>
        /// <returns>The <see cref="Task{SecurityDetails}"/>.</returns>
        private async Task<SecurityDetails?> AuthenticateAsync(string internetAddress, IPHostEntry ipHostEntry, RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        {
            try
            {
                // The raw stream is wrapped before TLS, and the SslStream is created with
                // leaveInnerStreamOpen false, so closing the SslStream closes the layers beneath
                // it.
                var inputStream = new AggregatedSslStream(m_TcpClient!.GetStream(), m_DataStreamLogger);

                // RequireEncryption refuses any session that would not encrypt.
                var clientAuthenticationStream = new SslStream(inputStream, false, remoteCertificateValidationCallback, null, EncryptionPolicy.RequireEncryption);
                m_CommsApiLogger.Trace("Pre AuthenticateClient - Host name: " + ipHostEntry.HostName + ".");
                // The certificate is matched against the requested host name. For a literal IP
                // the resolved name is used: a reverse-lookup name or the address text.
                // SslProtocols None lets the platform pick the protocol.
                await clientAuthenticationStream.AuthenticateAsClientAsync(IPAddress.TryParse(internetAddress, out _) ? ipHostEntry.HostName : internetAddress, null, SslProtocols, CheckCertificateRevocation).ConfigureAwait(false);
                // From here on every read and write goes through TLS, because all the I/O methods
                // use m_NetworkStream.
                m_NetworkStream = clientAuthenticationStream;
                var securityDetails = SecurityDetails.FromSslStream(clientAuthenticationStream);
                m_CommsApiLogger.Trace("Returned security Details: '" + securityDetails.EncryptionProtocolAsString + "' - " + securityDetails.KeyExchangeAsString + " - " + securityDetails.EncryptionAlgorithmAsString + ".");
                return securityDetails;
            }
            catch (Exception ex)
            {
                string text = "Could not connect to '" + internetAddress + "': " + ex.Message;
                m_CommsApiLogger.Error(ex, text + "\n" + ex.GetType().FullName + "\n" + ex.StackTrace + "\nInner exception: " + ex.InnerException?.GetType().FullName + " - " + ex.InnerException?.Message);
                // Any failure, including a rejected certificate, becomes HostUnreachable with the
                // original exception inside; the connected client is left in m_TcpClient.
                throw new HostException(SocketError.HostUnreachable, text, ex);
            }
        }

        /// <summary>
        /// The InternalRemoteCertificateValidationCallback.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="certificate">The certificate<see cref="X509Certificate"/>.</param>
        /// <param name="chain">The chain<see cref="X509Chain"/>.</param>
        /// <param name="sslPolicyErrors">The sslPolicyErrors<see cref="SslPolicyErrors"/>.</param>
        /// <param name="remoteCertificateValidationCallback">The remoteCertificateValidationCallback<see cref="RemoteCertificateValidationCallback"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool InternalRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        {
            // These errors are only logged; the outcome is decided by the callback further down.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
                {
                    m_CommsApiLogger.Trace("SSL: Remote Certificate not available");
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    m_CommsApiLogger.Trace("SSL: Remote Certificate name mismatch");
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    m_CommsApiLogger.Trace("SSL: Remote Certificate chain error.");

                    if (chain != null)
                    {
                        // Each chain element is listed and paired with the ChainStatus entry at
                        // the same index when one exists.
                        int index = 0;
                        foreach (var chainElement in chain.ChainElements)
                        {
                            m_CommsApiLogger.Trace("SSL: Chain element number[{0}]: {1}", index, chainElement.ToString());
                            if (chain.ChainStatus.Length > index)
                            {
                                var chainStatus = chain.ChainStatus[index];
                                m_CommsApiLogger.Trace("SSL: Chain status[{0}]: {1}", index, chainStatus.Status.ToString());
                                m_CommsApiLogger.Trace("SSL: Chain status info [{0}]: {1}", index, chainStatus.StatusInformation);
                            }

                            index++;
                        }
                    }
                }
            }

            bool verificationResult = false;
            // The verdict comes only from the caller's callback; with no callback the result is
            // false, so the certificate is rejected even when there were no policy errors.
            verificationResult = remoteCertificateValidationCallback?.Invoke(sender, certificate, chain, sslPolicyErrors) ?? false;
            m_CommsApiLogger.Trace("SSL: Callback result: {0}", verificationResult ? "Success" : "Fail");
            return verificationResult;
        }

        /// <summary>
        /// The ResolveIpHostEntryAsync.
        /// </summary>
        /// <param name="internetAddress">The internetAddress<see cref="string"/>.</param>
        /// <returns>The <see cref="Task{IPHostEntry}"/>.</returns>
        async Task<IPHostEntry> ResolveIpHostEntryAsync(string internetAddress)
        {
            IPHostEntry? ipHostEntry = null;
            try
            {
                // For a literal IP the reverse lookup only supplies a host name for TLS; the
                // address list is replaced by the literal, so the connection goes only to the
                // address given.
                if (IPAddress.TryParse(internetAddress, out var ipConnectionAddress))
                {
                    try
                    {
                        var t = Dns.GetHostEntryAsync(internetAddress).ConfigureAwait(false);
                        ipHostEntry = await t;
                        m_CommsApiLogger.Info("Resolved hostname '" + ipHostEntry.HostName + "' for '" + internetAddress + "'. Substituting with artificial host entry.");
                        ipHostEntry = new IPHostEntry
                        {
                            HostName = ipHostEntry.HostName,
                            AddressList = new IPAddress[] { ipConnectionAddress }
                        };
                    }
                    catch (Exception ex)
                    {
                        // A failed reverse lookup does not end the method: the address text
                        // becomes the host name, so this branch never throws.
                        m_CommsApiLogger.Error(ex, "Cannot resolve host entry for '" + internetAddress + "'. Substituting with artificial host entry.");
                        ipHostEntry = new IPHostEntry
                        {
                            HostName = ipConnectionAddress.ToString(),
                            AddressList = new IPAddress[] { ipConnectionAddress }
                        };
                    }
                }
                else
                {
                    // Forward lookup for a name; a failure here is the only one that reaches the
                    // outer catch.
                    var t = Dns.GetHostEntryAsync(internetAddress).ConfigureAwait(false);
                    ipHostEntry = await t;
                }
            }
            catch (Exception ex)
            {
                // Lookup errors become AddressNotAvailable, with the original exception inside.
                throw new HostException(SocketError.AddressNotAvailable, ex);
            }

            // A lookup can succeed with no addresses; without this check the connect loop would
            // run zero times and report HostUnreachable instead.
            if (ipHostEntry.AddressList.Length == 0)
            {
                throw new HostException(SocketError.AddressNotAvailable, "Could not resolve an 'IPAddress' for " + internetAddress + ".");
            }

            return ipHostEntry;
        }

        /// <summary>
        /// The ConnectWithTimeoutAsync.
        /// </summary>
        /// <param name="ipRemoteAddress">The ipRemoteAddress<see cref="IPAddress"/>.</param>
        /// <param name="port">The port<see cref="int"/>.</param>
        /// <param name="timeout">The timeout<see cref="TimeSpan"/>.</param>
        /// <param name="cancellationToken">The cancellationToken<see cref="CancellationToken"/>.</param>
        /// <returns>The <see cref="Task{TcpClient}"/>.</returns>
        async Task<TcpClient> ConnectWithTimeoutAsync(IPAddress ipRemoteAddress, int port, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // The client is created for the address family of the target, so IPv4 and IPv6
            // addresses each get a matching socket.
            var tcpClient = new TcpClient(ipRemoteAddress.AddressFamily);
            // BeginConnect starts the attempt, and its wait handle is signaled when the attempt
            // ends, whether it connected or failed.
            var result = tcpClient.BeginConnect(ipRemoteAddress, port, null, null);
            var connectionSuccessWaitHandle = result.AsyncWaitHandle;

            var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();
            // Cancellation completes a separate task; the registration is disposed when the block
            // ends, so a later cancel no longer touches that task.
            using (var registration = cancellationToken.Register(() => cancellationTaskCompletionSource.SetResult(false)))
            {
                try
                {
                    var connectWaitTask = connectionSuccessWaitHandle.WaitOneAsync(timeout);
                    // Fails if the token wins the race or if the wait ends with false because the
                    // timeout passed first; e.g. with a 5 s timeout against a host that never
                    // answers, the wait gives false after 5 s.
                    if (await Task.WhenAny(connectWaitTask, cancellationTaskCompletionSource.Task).ConfigureAwait(false) != connectWaitTask || !connectWaitTask.Result)
                    {
                        // The client is closed before the timeout is reported.
                        tcpClient.Close();
                        throw new TimeoutException($"A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because " +
                            $"connected host has failed to respond {ipRemoteAddress.ToString()}:{port}");
                    }

                    // EndConnect finishes the attempt and throws the socket error if the
                    // connection itself failed, such as a refused port.
                    tcpClient.EndConnect(result);
                }
                finally
                {
                    // The handle is closed on every path, including the timeout throw.
                    connectionSuccessWaitHandle.Close();
                }
            }

            return tcpClient;
        }

        /// <summary>
        /// The Close.
        /// </summary>
        public void Close()
        {
            try
            {
                // The stream is closed before the client; under TLS this stream is the SslStream.
                m_NetworkStream?.Close();
                m_TcpClient?.Close();
            }
            catch (SocketException ex)
            {
                // Socket errors keep their own code; any other error gets the fixed code that this
                // class uses for its general failures.
                throw new HostException(ex.ErrorCode, ex);
            }
            catch (Exception ex)
            {
                string msg = "Could not close connection: " + ex.Message;
                const int errorCode = 0x3f6;
                throw new HostException(errorCode, msg, ex);
            }
        }

        /// <summary>
        /// The ReceiveAsync.
        /// </summary>
        /// <param name="buffer">The buffer<see cref="byte[]"/>.</param>
        /// <param name="offset">The offset<see cref="int"/>.</param>
        /// <param name="length">The length<see cref="int"/>.</param>
        /// <param name="cancellationToken">The cancellationToken<see cref="CancellationToken"/>.</param>
        /// <returns>The <see cref="Task{int}"/>.</returns>
        public async Task<int> ReceiveAsync(byte[] buffer, int offset, int length, CancellationToken cancellationToken)
        {
            // Fails at once with NotConnected before the stream is touched.
            CheckIsConnected();

            // Closing the stream on cancel ends a pending read; the ObjectDisposedException that
            // follows is turned into OperationCanceledException below.
            using (var registration = cancellationToken.Register(() => m_NetworkStream.Close()))
            {
                try
                {
                    var rc = await m_NetworkStream.ReadAsync(buffer, offset, length, cancellationToken).ConfigureAwait(false);
                    // Zero bytes means the peer closed; the connection is closed here, but 0 is
                    // still returned, so callers must treat 0 as end of stream.
                    if (rc == 0)
                    {
                        Close();
                    }

                    m_CommsApiLogger.TraceAPI("recv", rc);
                    // Only the rc bytes actually read are dumped.
                    m_DataStreamLogger.TraceDebugHex(buffer, rc, false);
                    return rc;
                }
                catch (ObjectDisposedException)
                {
                    // A closed stream without a cancelled token, for example after Close from
                    // another call, is also reported as a cancel, but without the token.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(cancellationToken);
                    }
                    else
                    {
                        throw new OperationCanceledException();
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (SocketException ex)
                {
                    // If the socket has dropped, this throws HostDisconnectException and the lines
                    // below are not reached.
                    CheckForDisconnectOnException(ex);
                    // WouldBlock, InProgress and error code 0 pass through as the raw
                    // SocketException; every other socket error is wrapped with its code.
                    if (ex.SocketErrorCode == SocketError.WouldBlock
                       || ex.SocketErrorCode == SocketError.InProgress
                       || ex.ErrorCode == 0)
                    {
                        throw;
                    }

                    throw new HostException(ex.ErrorCode, ex);
                }
                catch (Exception ex)
                {
                    CheckForDisconnectOnException(ex);
                    string msg = "Error on receiving data: " + ex.Message;
                    const int errorCode = 0x3f6;
                    throw new HostException(errorCode, msg, ex);
                }
            }
        }

        /// <summary>
        /// The SendAsync.
        /// </summary>
        /// <param name="buffer">The buffer<see cref="byte[]"/>.</param>
        /// <param name="offset">The offset<see cref="int"/>.</param>
        /// <param name="length">The length<see cref="int"/>.</param>
        /// <param name="cancellationToken">The cancellationToken<see cref="CancellationToken"/>.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task SendAsync(byte[] buffer, int offset, int length, CancellationToken cancellationToken)
        {
            CheckIsConnected();

            using (var registration = cancellationToken.Register(() => m_NetworkStream.Close()))
            {
                try
                {
                    // Only the length is traced; this path writes no hex dump.
                    m_CommsApiLogger.TraceAPI("send", length);
                    await m_NetworkStream.WriteAsync(buffer, offset, length, cancellationToken).ConfigureAwait(false);
                    return;
                }
                catch (ObjectDisposedException)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(cancellationToken);
                    }
                    else
                    {
                        throw new OperationCanceledException();
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (SocketException ex)
                {
                    CheckForDisconnectOnException(ex);
                    // WouldBlock is swallowed, so the method returns as if the write had
                    // succeeded; other socket errors are wrapped with their code.
                    if (ex.SocketErrorCode != SocketError.WouldBlock)
                    {
                        m_CommsApiLogger.TraceAPI("send (LastError)", ex.ErrorCode);
                        throw new HostException(ex.ErrorCode, ex);
                    }
                }
                catch (Exception ex)
                {
                    CheckForDisconnectOnException(ex);
                    string msg = "Error on receiving data: " + ex.Message;
                    const int errorCode = 0x3f6;
                    throw new HostException(errorCode, msg, ex);
                }
            }
        }

        /// <summary>
        /// The SendReceiveAsync.
        /// </summary>
        /// <param name="bytesSend">The bytesSend<see cref="byte[]"/>.</param>
        /// <param name="iSendLen">The iSendLen<see cref="int"/>.</param>
        /// <param name="bytesRecv">The bytesRecv<see cref="byte[]"/>.</param>
        /// <param name="iRecvLen">The iRecvLen<see cref="int"/>.</param>
        /// <param name="cancellationToken">The cancellationToken<see cref="CancellationToken"/>.</param>
        /// <returns>The <see cref="Task{int}"/>.</returns>
        public async Task<int> SendReceiveAsync(byte[] bytesSend, int iSendLen, byte[] bytesRecv, int iRecvLen, CancellationToken cancellationToken)
        {
            // Send errors come out of SendAsync before anything is read.
            await SendAsync(bytesSend, 0, iSendLen, cancellationToken).ConfigureAwait(false);

            // Only the first iRecvLen bytes are cleared, while the read below can fill the buffer
            // up to bytesRecv.Length, so iRecvLen does not limit the size of the reply.
            Array.Clear(bytesRecv, 0, iRecvLen);

            using (var registration = cancellationToken.Register(() => m_NetworkStream.Close()))
            {
                try
                {
                    // A single read is made, so a reply split across TCP segments may need further
                    // ReceiveAsync calls.
                    var rc = await m_NetworkStream.ReadAsync(bytesRecv, 0, bytesRecv.Length, cancellationToken).ConfigureAwait(false);
                    m_CommsApiLogger.TraceAPI("recv", rc);

                    // Unlike ReceiveAsync, a closed peer here raises an exception instead of
                    // returning 0.
                    if (rc == 0)
                    {
                        Close();
                        throw new HostDisconnectException();
                    }

                    m_DataStreamLogger.TraceDebugHex(bytesRecv, bytesRecv.Length, false);
                    return rc;
                }
                catch (ObjectDisposedException)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(cancellationToken);
                    }
                    else
                    {
                        throw new OperationCanceledException();
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (SocketException ex)
                {
                    CheckForDisconnectOnException(ex);
                    if (ex.SocketErrorCode != SocketError.WouldBlock)
                    {
                        m_CommsApiLogger.TraceAPI("recv (LastError)", ex.ErrorCode);
                        throw new HostException(ex.ErrorCode, ex);
                    }
                }
                catch (Exception ex)
                {
                    CheckForDisconnectOnException(ex);
                    string msg = "Error on sending data: " + ex.Message;
                    const int errorCode = 0x3f6;
                    throw new HostException(errorCode, msg, ex);
                }
            }

            // Reached only when a WouldBlock SocketException was swallowed above; -1 marks that no
            // data was read.
            return -1;
        }

        /// <summary>
        /// The ForceSend.
        /// </summary>
        /// <param name="bytesSend">The bytesSend<see cref="byte[]"/>.</param>
        public void ForceSend(byte[] bytesSend)
        {
            // A synchronous write with no cancellation; the payload is hex-dumped first, and
            // unlike SendAsync every exception is wrapped, WouldBlock included.
            CheckIsConnected();

            try
            {
                m_CommsApiLogger.TraceAPI("send", bytesSend.Length);
                m_DataStreamLogger.TraceDebugHex(bytesSend, bytesSend.Length, true);
                m_NetworkStream.Write(bytesSend, 0, bytesSend.Length);
                return;
            }
            catch (Exception ex)
            {
                CheckForDisconnectOnException(ex);
                string msg = "Error on sending data: " + ex.Message;
                const int errorCode = 0x3f6;
                throw new HostException(errorCode, msg, ex);
            }
        }

        /// <summary>
        /// The ForceSendAsync.
        /// </summary>
        /// <param name="bytesSend">The bytesSend<see cref="byte[]"/>.</param>
        /// <param name="cancellationToken">The cancellationToken<see cref="CancellationToken"/>.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task ForceSendAsync(byte[] bytesSend, CancellationToken cancellationToken)
        {
            CheckIsConnected();

            // Uses the same cancel-by-close pattern as SendAsync, but writes the whole array,
            // dumps it, and wraps a SocketException like any other error.
            using (var registration = cancellationToken.Register(() => m_NetworkStream.Close()))
            {
                try
                {
                    m_CommsApiLogger.TraceAPI("send", bytesSend.Length);
                    m_DataStreamLogger.TraceDebugHex(bytesSend, bytesSend.Length, true);
                    await m_NetworkStream.WriteAsync(bytesSend, 0, bytesSend.Length, cancellationToken).ConfigureAwait(false);
                    return;
                }
                catch (ObjectDisposedException)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(cancellationToken);
                    }
                    else
                    {
                        throw new OperationCanceledException();
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    CheckForDisconnectOnException(ex);
                    string msg = "Error on sending data: " + ex.Message;
                    const int errorCode = 0x3f6;
                    throw new HostException(errorCode, msg, ex);
                }
            }
        }

        /// <summary>
        /// The CheckIsConnected.
        /// </summary>
        void CheckIsConnected()
        {
            // Uses TcpClient.Connected, the state after the last I/O; no client also counts as not
            // connected.
            if (!(m_TcpClient?.Connected ?? false))
            {
                throw new HostException(SocketError.NotConnected, "'TelnetTcpClient' not connected.");
            }
        }

        /// <summary>
        /// The CheckForDisconnectOnException.
        /// </summary>
        /// <param name="outerException">The outerException<see cref="Exception"/>.</param>
        void CheckForDisconnectOnException(Exception outerException)
        {
            // Acts only when a client exists and reports disconnected; with no client the
            // comparison is false, nothing happens, and the caller throws its own wrapper.
            if (m_TcpClient?.Connected == false)
            {
                try
                {
                    Close();
                }
                catch (Exception ex)
                {
                    // A failing Close is logged, not thrown, so the disconnect exception below is
                    // still the one raised.
                    m_CommsApiLogger.Error(ex, "Error closing connection: ", ex.Message);
                }

                // The original error becomes the inner exception, so callers can tell a dropped
                // link from other failures.
                throw new HostDisconnectException(outerException);
            }
        }
    }
}
