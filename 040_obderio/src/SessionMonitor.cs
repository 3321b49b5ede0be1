using System;
using ixrinia.License;

namespace obderio
{
    /// <summary>
    /// Counts the thin-client sessions of the application (sessions opened from a browser query
    /// string). The embedded (developer) server serves one such session at a time, and none once
    /// its licence has expired: a further session throws <see cref="LicenseException"/>, which the
    /// error page shows as the licence error with the session to close.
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
        /// Gets the number of sessions allowed at once: one, none with an expired licence.
        /// </summary>
        public int ThinClientAllowedSessions
        {
            get
            {
                var license = LicenseSingleton.License;
                return license != null && license.IsExpired ? 0 : 1;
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
