/*
 * Defines two event argument types: one carries an optional runtime error, and the other carries
 * the runnable the event concerns. Each is set once in its constructor.
 */
using System;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
    public class RuntimeErrorEventArgs : EventArgs
    {
        public RuntimeError? RuntimeError
        {
            get;
        }

        /// <summary>
        /// The error defaults to null when the event is raised without one, so handlers must check
        /// HasValue before reading it.
        /// </summary>
        public RuntimeErrorEventArgs(RuntimeError? runtimeError = null)
        {
            RuntimeError = runtimeError;
        }
    }
    public class RunnableEventArgs : EventArgs
    {
        public IRunnable Runnable
        {
            get;
        }
        public RunnableEventArgs(IRunnable runnable)
        {
            Runnable = runnable;
        }
    }
}
