/*
 * Bit flags packed into a short, so indicators combine: SysReady | Locked | MsgWaiting is 0x00A1.
 * StatusChangedHandler passes the combined value.
 */
using System;

namespace ixrinia.Communications
{
    [Flags]
    public enum StatusIndicators : short
    {
        None = 0,
        SysReady = 0x0001,
        AppReady = 0x0002,
        KeyShift = 0x0004,
        CapsLock = 0x0008,
        InsertMode = 0x0010,
        Locked = 0x0020,
        Busy = 0x0040,
        MsgWaiting = 0x0080
    }

    public delegate void StatusChangedHandler(StatusIndicators statusIndicators);    
}
