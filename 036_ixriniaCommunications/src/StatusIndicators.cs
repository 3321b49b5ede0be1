/*
 * Declares the status-change callback and the StatusIndicators flag set it carries.
 */
using System;

namespace ixrinia.Communications
{
    #region IPrinterHostSession interface

    public delegate void StatusChangedHandler(StatusIndicators statusIndicators);
    #endregion

    /// <summary>
    /// Each member is one bit, so members combine with |; for example, SysReady | Locked = 33, and
    /// (status &amp; Locked) != 0 tests a single bit. HostBusy is the same bit as Busy.
    /// </summary>
    [Flags]
    public enum StatusIndicators : short
    {
        None = 0,
        SysReady = 1,
        AppReady = 2,
        KeyShift = 4,
        CapsLock = 8,
        InsertMode = 16,
        Locked = 32,
        Busy = 64,
        MsgWaiting = 128,
        /// <summary>
        /// No screen is loaded (offline screen files).
        /// </summary>
        Unloaded = 256,
        ApplicationBusy = 512,
        NotConnected = 1024,
        HostBusy = Busy
    }
}
