/*
 * Tracks thin-client sessions through add and remove calls, exposing total, allowed, current and
 * peak counts.
 */
namespace obderio
{
    public interface ISessionMonitor
    {
        void AddThinClientSession();
        void RemoveThinClientSession();

        int ThinClientTotalSessions { get; }
        int ThinClientAllowedSessions { get; }
        int ThinClientCurrentSessions { get; }
        int ThinClientPeakSessions { get; }
    }
}
