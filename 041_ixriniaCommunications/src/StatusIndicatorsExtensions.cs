/*
 * Flag tests on StatusIndicators, used by HostSession's busy, locked and message-waiting
 * properties; each is true when its flag is set, regardless of other flags.
 */
namespace ixrinia.Communications
{
    public static class StatusIndicatorsExtensions
    {
        public static bool IsBusy(this StatusIndicators status)
        {
            return status.HasFlag(StatusIndicators.Busy);
        }

        public static bool IsLocked(this StatusIndicators status)
        {
            return status.HasFlag(StatusIndicators.Locked);
        }

        public static bool HasMsgWaiting(this StatusIndicators status)
        {
            return status.HasFlag(StatusIndicators.MsgWaiting);
        }
    }
}
