using System;
using ixrinia.Fields;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Provides a method for the runtime to send print requests to the host.
    /// </summary>
    public class RuntimePrintService : IPrintService
    {

        public void Print(PrintFormat format, IScreen screen)
        {
            // With no subscribers, the request is dropped without notice.
            PrintRequested?.Invoke(this, new PrintRequestEventArgs(format, screen));
        }

        public event EventHandler<PrintRequestEventArgs> PrintRequested;
    }

    /// <summary>
    /// Provides data for the print request.
    /// </summary>
    public class PrintRequestEventArgs : EventArgs
    {
        public PrintFormat Format { get; }
        public IScreen Screen { get; }
        /// <summary>
        /// The values are stored as given, with no null check on the screen.
        /// </summary>
        public PrintRequestEventArgs(PrintFormat format, IScreen screen )
        {
            Format = format;
            Screen = screen;
        }

    }
}
