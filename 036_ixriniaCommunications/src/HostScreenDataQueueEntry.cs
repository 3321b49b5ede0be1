/*
 * Pairs a host screen snapshot with presentation-space, OIA and status-indicator changes as one
 * immutable value, so a status-only change and a screen update can share one queue.
 */
namespace ixrinia.Communications
{
    public struct HostScreenDataQueueEntry
    {
        /// <summary>
        /// A status-only entry: ScreenData is null, which ToString reports as "No".
        /// </summary>
        public HostScreenDataQueueEntry(PsState psState, OiaState oiaState, StatusIndicators status)
            : this(null, psState, oiaState, status)
        {
        }

        /// <summary>
        /// A screen-only entry: both states are NotChanged and Status is 0, meaning no indicator
        /// flags are set.
        /// </summary>
        public HostScreenDataQueueEntry(HostScreenData hostScreenData)
            : this(hostScreenData, PsState.NotChanged, OiaState.NotChanged, 0)
        {
        }

        public HostScreenDataQueueEntry(HostScreenData hostScreenData, PsState psState, OiaState oiaState, StatusIndicators status)
        {
            ScreenData = hostScreenData;
            PsState = psState;
            OiaState = oiaState;
            Status = status;
        }

        public StatusIndicators Status { get; }

        public PsState PsState { get; }

        public OiaState OiaState { get; }

        public HostScreenData ScreenData { get; }

        public override string ToString()
        {
            var screenData = ScreenData != null ? "Yes" : "No";
            return $"{nameof(HostScreenDataQueueEntry)}: {Status}, PS({PsState}), OIA({OiaState}), ScreenData({screenData})";
        }
    }
}
