using System;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    /// <summary>
    ///     An <see cref="System.Exception" /> thrown by a user defined action, this behaves exactly like an
    ///     <see cref="ActionException" />. The purpose of this subclass is so that the runtime can raise a user defined
    ///     exception
    ///     rather than using the global exception processing that is used for system exceptions.
    /// </summary>
    public class CustomActionException : ActionException
    {
        /// <summary>
        /// Passes the description and error code through unchanged. All behaviour comes from
        /// ActionException.
        /// </summary>
        public CustomActionException(string strDescription, int iError) : base(strDescription, iError)
        { }
    }
}
