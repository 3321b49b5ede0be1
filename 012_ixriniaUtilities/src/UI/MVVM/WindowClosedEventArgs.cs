/*
 * Event data with no members; only its type identifies the event.
 */
using System;

namespace ixrinia.Utilities.UI.MVVM
{
    public class WindowClosedEventArgs : EventArgs
    {
        public WindowClosedEventArgs()
        {
        }
    }
}
