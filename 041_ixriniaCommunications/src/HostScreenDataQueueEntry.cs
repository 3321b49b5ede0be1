/*
 * Holds one queued host update: optional screen data together with presentation-space, OIA and
 * session states, all exposed as read-only properties. Both shorter constructors chain to the full
 * one, which either leaves screen data null or fills in NotChanged, NotChanged and NotBusy.
 */
namespace ixrinia.Communications
{
    public struct HostScreenDataQueueEntry
    {
        public HostScreenDataQueueEntry(
            PsState psState,
            OiaState oiaState,
            SessionState sessionState)
            : this(null, psState, oiaState, sessionState)
        {
        }

        public HostScreenDataQueueEntry(HostScreenData hostScreenData)
            : this(hostScreenData, PsState.NotChanged, OiaState.NotChanged, SessionState.NotBusy)
        {
        }

        public HostScreenDataQueueEntry(
            HostScreenData hostScreenData,
            PsState psState,
            OiaState oiaState,
            SessionState sessionState)
        {
            ScreenData = hostScreenData;
            PsState = psState;
            OiaState = oiaState;
            SessionState = sessionState;
        }

        public SessionState SessionState { get; }
        public PsState PsState { get; }
        public OiaState OiaState { get; }
        public HostScreenData ScreenData { get; }

        public override string ToString()
        {
            // Reports only whether screen data is present, never its content.
            string screenData = (ScreenData != null) ? "Yes" : "No";
            return $"{nameof(HostScreenDataQueueEntry)}: {SessionState}, PS({PsState}), OIA({OiaState}), ScreenData({screenData})";
        }
    }
}
