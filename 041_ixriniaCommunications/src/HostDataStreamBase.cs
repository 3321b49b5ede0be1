/*
 * Base for host data stream parsers bound to one telnet client. The constructor subscribes virtual
 * handlers to the client's DataRead and EndOfRow events; derived classes override them to process
 * host records and call SendToClient to reply, and Dispose unsubscribes them. A monitor-based Lock
 * serializes access to shared state. KeyAlarm and the two exception types carry alarms, sense
 * errors and disconnects to callers.
 */
using System;
using System.Net.Sockets;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public class KeyAlarmEventArgs : EventArgs
    {
        public KeyAlarmType AlarmType { get; }

        public KeyAlarmEventArgs(KeyAlarmType alarmType)
        {
            AlarmType = alarmType;
        }
    }

    public abstract class HostDataStreamBase : IDisposable
    {
        public event EventHandler<KeyAlarmEventArgs> KeyAlarm;

        /// <summary>
        /// Enters the monitor on m_LockObject when built and exits it on Dispose, so it belongs in
        /// a using block; Monitor is reentrant, so nesting on one thread does not deadlock, and
        /// each Lock must be disposed exactly once.
        /// </summary>
        protected class Lock : IDisposable
        {
            private readonly HostDataStreamBase m_HostDataStream;

            public Lock(HostDataStreamBase hostDataStream)
            {
                m_HostDataStream = hostDataStream;
                System.Threading.Monitor.Enter(m_HostDataStream.m_LockObject);
            }

            public void Dispose()
            {
                System.Threading.Monitor.Exit(m_HostDataStream.m_LockObject);
                GC.SuppressFinalize(this);
            }
        }

        protected object m_LockObject = new object();

        /// <summary>
        /// The telnet client the stream reads from and sends to; its DataRead and EndOfRow
        /// events reach OnTelnetClientDataRead and OnTelnetClientEndOfRow until Dispose.
        /// </summary>
        protected readonly ITelnetClient m_Client;
        protected readonly ILogger m_DatastreamLogger;

        /// <summary>
        /// Handlers are attached before any derived constructor body runs, so an override can be
        /// called on a partly built object if the client raises an event meanwhile.
        /// </summary>
        protected HostDataStreamBase(ITelnetClient client, ILoggerFactory loggerFactory)
        {
            m_Client = client ?? throw new ArgumentNullException(nameof(client));
            m_DatastreamLogger = loggerFactory.CreateLogger(LogCategory.DataStream);
            m_Client.DataRead += OnTelnetClientDataRead;
            m_Client.EndOfRow += OnTelnetClientEndOfRow;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~HostDataStreamBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the disposing path touches m_Client; the finalizer path leaves it alone because it
        /// may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Client.DataRead -= OnTelnetClientDataRead;
                m_Client.EndOfRow -= OnTelnetClientEndOfRow;
            }
        }

        /// <summary>
        /// A block of host data; complete is true when an end of record follows it.
        /// </summary>
        protected virtual void OnTelnetClientDataRead(byte[] buffer, bool complete) { }
        protected virtual void OnTelnetClientEndOfRow() { }

        /// <summary>
        /// Sends the first length bytes through the client, which doubles any IAC byte.
        /// </summary>
        protected void SendToClient(byte[] data, int length)
        {
            m_Client.Send(length == data.Length ? data : data.SubArray(0, length));
        }

        /// <summary>
        /// With no subscribers the null-conditional call does nothing; otherwise this instance is
        /// the sender.
        /// </summary>
        protected virtual void OnKeyAlarm(KeyAlarmType alarmType)
        {
            KeyAlarm?.Invoke(this, new KeyAlarmEventArgs(alarmType));
        }
    }

    /// <summary>
    /// Reports a data stream error: the base receives SocketError.InvalidArgument as its code, and
    /// SenseCode keeps the protocol sense value.
    /// </summary>
    public class HostDataStreamException : HostException
    {
        public SenseErrorCode SenseCode { get; }

        public HostDataStreamException(SenseErrorCode senseCode)
            : base((int)SocketError.InvalidArgument)
        {
            SenseCode = senseCode;
        }
    }

    /// <summary>
    /// Each constructor reports SocketError.NotConnected; the parameterless one uses the message
    /// "Disconnected".
    /// </summary>
    public class HostDisconnectException : HostException
    {
        public HostDisconnectException()
            : base(SocketError.NotConnected, "Disconnected")
        {
        }

        public HostDisconnectException(Exception exception) : base((int)SocketError.NotConnected, exception)
        {
        }

        public HostDisconnectException(string message) : base(SocketError.NotConnected, message)
        {
        }
    }
}
