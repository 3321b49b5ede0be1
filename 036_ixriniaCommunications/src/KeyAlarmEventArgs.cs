/*
 * Event arguments carrying one read-only KeyAlarmType, fixed at construction.
 */
using System;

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
}
