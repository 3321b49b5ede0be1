using System;
using ixrinia.License;

namespace obderio
{
    /// <summary>
    /// Counts the thin-client sessions of the application (the browser sessions). None runs
    /// without a valid licence, and none once it has expired. A server licence allows its
    /// <see cref="IServerLocalLicense.ThinClientAllowedSessions"/>; any other licence (the
    /// developer's, with which the embedded server runs) one at a time, the one the licence error
    /// page offers to close. A session past the limit throws <see cref="LicenseException"/>.
    /// </summary>
    public class SessionMonitor : ISessionMonitor
    {
        private readonly object m_Lock = new object();

        /// <param name="applicationPath">The physical folder of the application.</param>
        public SessionMonitor(string applicationPath)
        {
            ApplicationPath = applicationPath;
        }

        public string ApplicationPath { get; }

        public int ThinClientTotalSessions { get; private set; }

        /// <summary>
        /// Gets the number of sessions the licence allows at once.
        /// </summary>
        public int ThinClientAllowedSessions
        {
            get
            {
                var license = LicenseSingleton.License;
                if (license == null || !license.IsValid || license.IsExpired)
                {
                    return 0;
                }

                return license is IServerLocalLicense serverLicense ? serverLicense.ThinClientAllowedSessions : 1;
            }
        }

        public int ThinClientCurrentSessions { get; private set; }

        public int ThinClientPeakSessions { get; private set; }

        public void AddThinClientSession()
        {
            lock (m_Lock)
            {
                if (ThinClientCurrentSessions >= ThinClientAllowedSessions)
                {
                    throw new LicenseException();
                }

                ThinClientCurrentSessions++;
                ThinClientTotalSessions++;
                ThinClientPeakSessions = Math.Max(ThinClientPeakSessions, ThinClientCurrentSessions);
            }
        }

        public void RemoveThinClientSession()
        {
            lock (m_Lock)
            {
                if (ThinClientCurrentSessions > 0)
                {
                    ThinClientCurrentSessions--;
                }
            }
        }
    }
}
