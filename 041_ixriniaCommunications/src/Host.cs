/*
 * Abstract base for a host session. Derived classes supply connection, disconnection and update
 * polling. This class keeps the status flags, raises StatusChanged when they change and traces
 * them, and offers an empty dispose pattern for subclasses to extend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public delegate bool PackSessionHandler(Host session, PackFlags packFlags);

    public abstract class Host : IHost, IDisposable
    {
        private readonly ILogger m_Logger;
        private StatusIndicators m_Status;


        protected Host(ILoggerFactory loggerFactory)
        {
            m_Logger = loggerFactory.CreateLogger<TraceMode>(TraceMode.HostCoreJobPool);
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

        protected virtual void Dispose(bool disposing) { }

        public abstract Task<WhatsUpdated> UpdatedAsync(CancellationToken cancellationToken);
        public abstract Task<SecurityDetails> ConnectAsync(CancellationToken cancellationToken);
        public abstract void Disconnect();

        public virtual short HostPage => (short)CodePage.GetDefaultECP((int)CodePage.GetACP());

        public virtual event StatusChangedHandler StatusChanged;

        /// <summary>
        /// Yields every enum member whose bits are all present in input, so combined members are
        /// listed too; HasFlag on a zero member is always true, which is why the caller filters
        /// zero out.
        /// </summary>
        private static IEnumerable<Enum> GetFlags(Enum input)
        {
            foreach (Enum value in Enum.GetValues(input.GetType()))
                if (input.HasFlag(value))
                    yield return value;
        }

        public virtual StatusIndicators Status
        {
            get { return m_Status; }
            // StatusChanged fires only when the value differs, but the trace line is written on
            // every assignment: with no flags set it logs "None", and with two flags A and B it
            // logs "A|B".
            protected set
            {
                if (value != m_Status)
                {
                    m_Status = value;
                    StatusChanged?.Invoke(m_Status);
                }

                if (m_Logger.IsEnabled(LogLevel.Trace))
                {
                    var flags = GetFlags(Status).Where(flag => (StatusIndicators)flag != 0);
                    var str = string.Join("|", flags);
                    str = string.IsNullOrEmpty(str) ? "None" : str;
                    m_Logger.Trace("Status: {0}", str);
                }
            }
        }
    }
}
