#nullable enable

using System;

namespace ixrinia.License
{
    /// <summary>
    /// Create license error event args
    /// </summary>
    public class CreateLicenseErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Error that occurred
        /// </summary>
        public Exception Exception
        {
            // Set once in the constructor, so every handler sees the same exception.
            get;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="exception"></param>
        public CreateLicenseErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
