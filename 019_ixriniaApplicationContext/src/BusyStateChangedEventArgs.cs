using System;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// BusyStateChanged parameter
    /// </summary>
    public class BusyStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether busy.
        /// </summary>
        /// <value><c>true</c> if busy; otherwise, <c>false</c>.</value>
        public bool Busy { get; set; }
    }
}
