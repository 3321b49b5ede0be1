/*
 * Base class for hosts reached over a telnet client. ConnectAsync builds the client through a
 * factory delegate, gets a data stream from the subclass, connects, negotiates options and then
 * sets Status from the data stream's flags. Client and DataStream are null until ConnectAsync
 * runs. Disconnect and Dispose release both objects and clear the fields, so a later ConnectAsync
 * starts fresh. Subclasses supply CreateDataStream and, for terminal-type negotiation,
 * GetTerminalType, and they read credentials from the Connection through GetUserID and
 * GetPassword.
 */
using System;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public abstract class RemoteHost : Host, IRemoteHost
    {
        /// <summary>
        /// CreateClient calls this with the Connection and the options. The first constructor's
        /// lambda ignores its first argument and builds a TelnetClient from the captured
        /// connection.
        /// </summary>
        readonly CreateTelnetClientDelegate m_CreateTelnetClient;

        readonly Connection m_Connection;

        /// <summary>
        /// Null until ConnectAsync runs, and null again after Disconnect.
        /// </summary>
        ITelnetClient m_Client;
        HostDataStreamBase m_HostDataStream;

        protected RemoteHost(Connection connection, ILoggerFactory loggerFactory)
            : this(connection, loggerFactory, (type, initialiseAsyncCallback) => new TelnetClient(connection, loggerFactory, initialiseAsyncCallback))
        {
        }

        protected RemoteHost(Connection connection, ILoggerFactory loggerFactory, CreateTelnetClientDelegate createTelnetClient)
            : base(loggerFactory)
        {
            m_Connection = connection;
            m_CreateTelnetClient = createTelnetClient;
        }

        public ITelnetClient Client { get => m_Client; protected set => m_Client = value; }
        public virtual HostDataStreamBase DataStream { get => m_HostDataStream; protected set => m_HostDataStream = value; }
        public virtual Connection Connection => m_Connection;
        public override short HostPage => m_Connection.RegionInfo.HostCodePage;

        protected abstract HostDataStreamBase CreateDataStream();

        public override async Task<SecurityDetails> ConnectAsync(CancellationToken cancellationToken)
        {
            // OnNewEnvironmentAsync is passed to the client as its environment-initialise
            // callback. If the factory returns null, ConnectAsync throws ErrorInitialise before
            // anything else is wired.
            this.Client = CreateClient(new TelnetClientOptions { IntialiseEnvironmentAsyncCallback = OnNewEnvironmentAsync }) ?? throw new HostException(HostExceptionType.ErrorInitialise);
            this.Client.TerminalType += GetTerminalType;
            this.Client.RemoteCertificateValidationCallback = this.RemoteCertificateValidationCallback;
            // The data stream exists before Client.ConnectAsync runs. A null stream throws
            // ErrorInitialise while Client is already assigned, and Disconnect can still release
            // that client.
            this.DataStream = CreateDataStream() ?? throw new HostException(HostExceptionType.ErrorInitialise);
            this.Client.KeepAlive = this.KeepAlive;

            SecurityDetails result = await Client.ConnectAsync(cancellationToken).ConfigureAwait(false);

            // Options are negotiated only after the connection succeeds. Status is read after
            // that, so it reflects the stream state following negotiation.
            await this.Client.SetOptionsAsync(cancellationToken).ConfigureAwait(false);

            this.Status = GetDataStreamStatus();

            return result;
        }

        public override void Disconnect()
        {
            // It's OK to call Dispose multiple times
            m_Client?.Dispose();
            m_HostDataStream?.Dispose();

            m_Client = null;
            m_HostDataStream = null;
        }

        public override Task<WhatsUpdated> UpdatedAsync(CancellationToken cancellationToken)
        {
            // At this level this always reports no change.
            return Task.FromResult(WhatsUpdated.NOCHANGE);
        }

        public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

        protected override void Dispose(bool disposing)
        {
            // Disconnect runs whether or not disposing is true.
            Disconnect();
        }

        protected virtual Task OnNewEnvironmentAsync(ITelnetClient telnetClient, string passwordSeed, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        protected virtual string GetTerminalType()
        {
            // The base version throws ErrorTelnet. A subclass whose client raises TerminalType
            // must override it to return a terminal type.
            throw new HostException(HostExceptionType.ErrorTelnet);
        }

        protected StatusIndicators GetDataStreamStatus()
        {
            StatusIndicators status = StatusIndicators.None;
            if (DataStream.isMsgWaitting())
                status |= StatusIndicators.MsgWaiting;
            // A last read command of 0 also sets Busy. For example, a stream with a message
            // waiting and a last command of 0 yields MsgWaiting|Busy.
            if (DataStream.isBusy() || DataStream.getLastReadCommand() == 0)
                status |= StatusIndicators.Busy;
            if (DataStream.isSysErr() || DataStream.isKeyFailed())
                status |= StatusIndicators.Locked;
            return status;
        }

        protected virtual string GetUserID()
        {
            // A null or empty username gives an empty string; any other is upper-cased, so "user1"
            // becomes "USER1".
            return string.IsNullOrEmpty(this.Connection.Username) ? string.Empty : this.Connection.Username.ToUpper();
        }

        protected virtual string GetPassword()
        {
            // The password is upper-cased unless CaseSensitivePassword is set. A null or empty
            // password gives an empty string.
            if (!string.IsNullOrEmpty(m_Connection.Password))
            {
                return m_Connection.CaseSensitivePassword ? m_Connection.Password : m_Connection.Password.ToUpper();
            }
            return string.Empty;
        }

        protected virtual ITelnetClient CreateClient(TelnetClientOptions options)
        {
            return m_CreateTelnetClient(Connection, options);
        }
    }
}
