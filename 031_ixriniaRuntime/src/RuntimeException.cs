/*
 * Wraps a RuntimeError in an exception whose message is the error's Description, keeping the whole
 * error record readable through the RuntimeError property; a second constructor also carries an
 * inner exception.
 */
using ixrinia.Utilities;
using System;

namespace ixrinia.Runtime
{
    public class RuntimeException : NewlookRuntimeException
    {
        public RuntimeException(RuntimeError runtime) : base(runtime.Description)
        {
            m_RuntimeError = runtime;
        }

        public RuntimeException(RuntimeError runtime, Exception innerException) : base(runtime.Description, innerException)
        {
            m_RuntimeError = runtime;
        }

        public RuntimeError RuntimeError
        {
            get
            {
                return m_RuntimeError;
            }
        }

        private RuntimeError m_RuntimeError;
    }
}
