/*
 * Abstract base for host connections that tracks a set of status flags and logs each change.
 * Subclasses supply ConnectAsync and Disconnect and may override Dispose(bool). Both Dispose and
 * the finalizer call Dispose(bool): Dispose passes true and suppresses finalization, and the
 * finalizer passes false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public abstract class Host : IHost
    {
        protected readonly ILogger m_CommsApiLogger;
        private StatusIndicators m_Status;

        private object LockObject { get; } = new object();

        protected Host(ILoggerFactory loggerFactory)
        {
            m_CommsApiLogger = loggerFactory.CreateLogger(LogCategory.Comms);
        }

        ~Host()
        {
            Dispose(false);
        }

        public TimeSpan? KeepAlive { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public abstract Task<SecurityDetails> ConnectAsync(CancellationToken cancellationToken);

        public abstract void Disconnect();

        /// <summary>
        /// Passes the value of CodePage.GetACP through CodePage.GetDefaultECP and narrows the
        /// result to short.
        /// </summary>
        public virtual short HostPage => (short)CodePage.GetDefaultECP((int)CodePage.GetACP());

        /// <summary>
        /// Yields each defined enum value whose flags input includes; a zero-valued member always
        /// passes HasFlag, which is why Status filters zeros out.
        /// </summary>
        private static IEnumerable<Enum> GetFlags(Enum input)
        {
            foreach (var value in Enum.GetValues(input.GetType()))
                if (input.HasFlag((Enum)value))
                    yield return (Enum)value;
        }
        public virtual StatusIndicators Status
        {
            get { return m_Status; }
            // Compare and store run under the lock, so only a caller that actually changes the
            // value logs; the log is written after the lock is released, and a value with no
            // nonzero flags logs as None.
            protected set
            {
                bool shouldLog = false;
                lock (LockObject)
                {
                    if (value != m_Status)
                    {
                        m_Status = value;
                        shouldLog = true;
                    }
                }

                if (shouldLog && m_CommsApiLogger.IsEnabled(LogLevel.Info))
                {
                    var activeFlags = GetFlags(value).Where(flag => (ushort)(StatusIndicators)flag != 0);
                    string statusString = string.Join("|", activeFlags);
                    statusString = string.IsNullOrEmpty(statusString) ? "None" : statusString;
                    m_CommsApiLogger.Info("Host.Status = {0}", statusString);
                }
            }
        }
    }
}
