/*
 * Exception type carrying a message given as string or CString; two constructors also take a
 * numeric code, stored in the inherited HResult property.
 */
using System;

namespace as400recio
{
    public class RuntimeException : Exception
    {
        public RuntimeException(string message)
            : base(message)
        {
        }

        public RuntimeException(CString message)
            : base(message)
        {
        }

        public RuntimeException(string message, int code)
            : base(message)
        {
            // Callers read the code back from HResult.
            HResult = code;
        }

        public RuntimeException(CString message, int code)
            : base(message)
        {
            HResult = code;
        }
    }
}
