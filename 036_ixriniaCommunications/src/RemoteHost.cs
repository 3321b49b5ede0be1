/*
 * Base for hosts reached through a telnet client: subclasses supply the data stream, terminal
 * type, environment callback, status and an InternalAsync handler, and this class wires them
 * together. ConnectAsync creates the client through a replaceable factory, attaches callbacks and
 * keep-alive, and builds the data stream. It then connects, negotiates options, reads the status
 * and finally creates the handler from the connected client and stream. Disconnect, also reached
 * from Dispose, drops the handler and disposes and clears the client and stream, so a later
 * ConnectAsync builds fresh ones.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public abstract class RemoteHost : Host, IRemoteHost
    {
        private readonly CreateTelnetClientDelegate m_CreateTelnetClient;
        private readonly Connection m_Connection;
        private ITelnetClient m_Client;
        private HostDataStreamBase m_HostDataStream;

        /// <summary>
        /// The default factory builds a TelnetClient from the captured connection with the options
        /// it is given.
        /// </summary>
        protected RemoteHost(Connection connection, ILoggerFactory loggerFactory) : this(connection, loggerFactory, (hostConnection, initialiseAsyncCallback) => new TelnetClient(connection, loggerFactory, initialiseAsyncCallback))
        {
        }

        protected RemoteHost(Connection connection, ILoggerFactory loggerFactory, CreateTelnetClientDelegate createTelnetClient) : base(loggerFactory)
        {
            m_Connection = connection;

            m_CreateTelnetClient = createTelnetClient;
        }

        protected abstract Task OnNewEnvironmentAsync(ITelnetClient telnetClient, string passwordSeed, CancellationToken cancellationToken);
        protected abstract string GetTerminalType();

        protected abstract StatusIndicators GetDataStreamStatus();
        protected abstract HostDataStreamBase CreateDataStream();

        protected abstract InternalAsync CreateInternalAsyncHandler(ITelnetClient client, HostDataStreamBase dataStream);

        protected InternalAsync InternalAsyncHandler { get; private set; }

        public ITelnetClient Client
        {
            get { return m_Client; }
            protected set { m_Client = value; }
        }

        public virtual HostDataStreamBase DataStream
        {
            get { return m_HostDataStream; }
            protected set { m_HostDataStream = value; }
        }

        public virtual Connection Connection => m_Connection;

        public override short HostPage => m_Connection.RegionInfo.HostCodePage;

        public override async Task<SecurityDetails> ConnectAsync(CancellationToken cancellationToken)
        {
            // CreateTelnetClient must exist.
            Client = CreateClient(new TelnetClientOptions { IntialiseEnvironmentAsyncCallback = OnNewEnvironmentAsync }) ?? throw new HostException(HostErrorCode.ConfigurationError);
            Client.TerminalType += GetTerminalType;
            // The callback reference is copied at this point, so setting
            // RemoteCertificateValidationCallback after ConnectAsync does not reach the current
            // client.
            Client.RemoteCertificateValidationCallback = RemoteCertificateValidationCallback;

            // A null data stream throws ConfigurationError after the client has already been
            // created and assigned; Disconnect then disposes that client.
            DataStream = CreateDataStream() ?? throw new HostException(HostErrorCode.ConfigurationError);
            Client.KeepAlive = KeepAlive;

            // If connecting or option negotiation throws, Client and DataStream stay assigned and
            // Status is not updated; Disconnect or Dispose releases them.
            var securityDetails = await Client.ConnectAsync(cancellationToken).ConfigureAwait(false);

            await Client.SetOptionsAsync(cancellationToken).ConfigureAwait(false);

            Status = GetDataStreamStatus();

            // Created last, so the handler only ever receives a connected client; its constructor
            // rejects nulls, which the checks above already exclude.
            InternalAsyncHandler = CreateInternalAsyncHandler(Client, DataStream);

            return securityDetails;
        }

        public override void Disconnect()
        {
            // The handler is only dropped here, not disposed. The client and stream are disposed
            // before both fields are cleared, so a second call finds nulls and does nothing more.
            if (InternalAsyncHandler != null) InternalAsyncHandler = null;

            m_Client?.Dispose();
            m_HostDataStream?.Dispose();
            m_Client = null;
            m_HostDataStream = null;
        }

        public System.Net.Security.RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

        protected override void Dispose(bool disposing)
        {
            // A call with disposing false releases nothing.
            if (disposing)
                Disconnect();
        }

        protected virtual ITelnetClient CreateClient(TelnetClientOptions options)
        {
            // Passes the Connection property, so a subclass that overrides Connection changes what
            // the factory receives.
            return m_CreateTelnetClient(this.Connection, options);
        }

        protected abstract class InternalAsync
        {
            protected ITelnetClient Client { get; }

            protected HostDataStreamBase DataStream { get; }

            protected InternalAsync(ITelnetClient client, HostDataStreamBase dataStream)
            {
                Client = client ?? throw new ArgumentNullException("client");
                DataStream = dataStream ?? throw new ArgumentNullException("dataStream");
            }
        }
    }
}
