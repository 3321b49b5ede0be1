using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Screen event related arguments
    /// </summary>
    public class SendScreenEventArgs : ScreenEventArgs
    {
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public VirtualKey Key { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SendScreenEventArgs"/> class.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="key">key</param>
        public SendScreenEventArgs(IScreen screen, VirtualKey key) : base(screen)
        {
            // The key is stored together with the screen it is sent from.
            Key = key;
        }
    }
}
