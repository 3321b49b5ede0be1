using System;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Screen event related arguments
    /// </summary>
    public class ScreenEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the screen.
        /// </summary>
        /// <value>The screen.</value>
        public IScreen Screen { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenEventArgs"/> class.
        /// </summary>
        /// <param name="screen">The screen.</param>
        public ScreenEventArgs(IScreen screen)
        {
            // The screen is stored as given; nothing here checks it for null.
            Screen = screen;
        }
    }
}
