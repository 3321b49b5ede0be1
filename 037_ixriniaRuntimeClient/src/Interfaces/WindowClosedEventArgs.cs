/*
 * Carries no data; raising the event alone signals the window closed.
 */
using System;

namespace ixrinia.RuntimeClient.Interfaces
{
    public class WindowClosedEventArgs : EventArgs 
    {
        public WindowClosedEventArgs() { }
    }
}
