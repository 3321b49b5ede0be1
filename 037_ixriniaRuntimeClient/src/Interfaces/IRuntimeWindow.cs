using System.Windows;

namespace ixrinia.RuntimeClient.Interfaces
{
    /// <summary>
    /// The main window of a runtime program (the client's window, the SmartFrame), as scripts move
    /// and size it through the System object.
    /// </summary>
    public interface IRuntimeWindow
    {
        WindowState WindowState { get; set; }

        int Left { get; set; }

        int Top { get; set; }

        int Width { get; set; }

        int Height { get; set; }

        /// <summary>
        /// Brings the window to the front.
        /// </summary>
        void ActivateWindow();
    }
}
