/*
 * Exception type carrying an optional CString message; both constructors only pass a message on to
 * the base Exception.
 */
using System;

namespace as400recio
{
    public class UnsupportedEncodingException : Exception
    {
        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public UnsupportedEncodingException()
            : base(new CString(""))
        {
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public UnsupportedEncodingException(CString message)
            : base(message)
        {
        }
    }

}
