/*
 * Tests single StatusIndicators flags with Enum.HasFlag; HostSession builds IsHostBusy, IsLocked
 * and HasMsgWaiting on them, and each ignores all other set bits.
 */
namespace ixrinia.Communications
{
    /// <summary>
    /// Status indicators extension methods.
    /// </summary>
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
