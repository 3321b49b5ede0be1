using System;
using System.Net.Sockets;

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
        /// Enters the stream's monitor in the constructor and leaves it in Dispose. Use it in a
        /// using block on one thread and dispose it exactly once, because Monitor.Exit throws if
        /// the thread does not hold the lock.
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

        /// <summary>
        /// All Lock instances on one stream share this object. Monitor is re-entrant, so the same
        /// thread may nest Locks.
        /// </summary>
        protected object m_LockObject = new object();

        public abstract FieldFormatTable FieldFormatTable { get; }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~HostDataStreamBase()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing) { }

        public abstract int LastReadCommand { get; set; }
        public abstract void ProcessKey(int iIdx);
        public abstract uint[] getPS();
        public abstract ushort[] getScreen();
        public abstract bool isBusy();
        public abstract bool isSysErr();
        public abstract bool isKeyFailed();
        public abstract int getLastReadCommand();
        public abstract bool isOIAUpdated();
        public abstract void setOIAUpdated(bool bUpdated);
        public abstract bool isPSUpdated();
        public abstract void clearPSUpdated();
        public abstract int getCursor();
        public abstract int getErrorLine();
        public abstract bool isMsgWaitting();
        public abstract int getMasterICaddr();
        public abstract string getTerminalType();
        public abstract void sendKey(char skey, int idx);
        public abstract bool newCursor(int pos);

        protected virtual void OnKeyAlarm(KeyAlarmType alarmType)
        {
            // Runs handlers on the calling thread. It does nothing when there are no subscribers.
            KeyAlarm?.Invoke(this, new KeyAlarmEventArgs(alarmType));
        }
    }

    public class HostDataStreamException : HostException
    {
        public SenseErrorCode SenseCode { get; }

        /// <summary>
        /// The base code is always InvalidArgument. The specific data-stream error is carried in
        /// SenseCode.
        /// </summary>
        public HostDataStreamException(SenseErrorCode senseCode)
            : base((int)SocketError.InvalidArgument)
        {
            SenseCode = senseCode;
        }
    }

    public class HostDisconnectException : HostException
    {
        public HostDisconnectException()
            : base(SocketError.NotConnected, "Disconnected")
        {
        }

        public HostDisconnectException(Exception exception) : base((int)SocketError.NotConnected, exception)
        {
        }
    }
}
