namespace ixrinia.Utilities
{
    /// <summary>
    /// An error reported by the operating system or the platform the program runs on.
    /// </summary>
    public class PlatformException : Exception
    {
        public PlatformException()
        {
        }

        public PlatformException(string description) : base(description)
        {
        }

        public PlatformException(string description, Exception innerException) : base(description, innerException)
        {
        }

        /// <summary>
        /// The message is the system's text for the error code.
        /// </summary>
        public PlatformException(uint errorCode) : base(new System.ComponentModel.Win32Exception((int)errorCode).Message)
        {
            ErrorCode = errorCode;
        }

        public uint ErrorCode { get; }
    }
}
