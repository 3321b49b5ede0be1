using System;

namespace obderio.Interfaces
{
    /// <summary>
    /// A web server that runs the obderio application inside the process that starts it (the IDE's
    /// preview), on a port of a given range.
    /// </summary>
    public interface IEmbeddedServer
    {
        /// <summary>
        /// Gets the port the server listens on; 0 before it is started.
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Gets whether only this machine may connect.
        /// </summary>
        bool LocalOnly { get; }

        /// <summary>
        /// Gets the address of the application on this machine.
        /// </summary>
        Uri Uri { get; }

        /// <summary>
        /// Gets the address of the application for other machines (a phone scanning its QR code).
        /// </summary>
        Uri RemoteUri { get; }

        void Start();

        void Stop();
    }
}
