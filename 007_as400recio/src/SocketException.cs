/*
 * Exception for socket failures that keeps its own copy of the message and hands out a fresh
 * CString of it from getMessage.
 */
namespace as400recio
{
    public class SocketException : IOException
    {
        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public SocketException(CString message)
            : base(message)
        {
            // The parameterless constructor skips this, so message_ keeps the CString from its
            // initializer.
            message_ = message;
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public SocketException()
            : base(new CString(""))
        {
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public override CString getMessage()
        {
            return new CString(message_);
        }

        // Private data items.
        private CString message_ = new CString();
    }

}
