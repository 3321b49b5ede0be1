/*
 * Locks ASP.NET application state when constructed and unlocks it in Dispose, so a using block
 * marks out a span of exclusive access.
 */
using System;
using System.Web;

namespace obderio.Web.Extensions
{
    public class ApplicationLock : IDisposable
    {
        private HttpApplicationStateBase ApplicationState { get; set; }

        /// <summary>
        /// Wraps the concrete state object so that both constructors share one lock path.
        /// </summary>
        public ApplicationLock(HttpApplicationState applicationState)
            : this(new HttpApplicationStateWrapper(applicationState))
        {
        }

        public ApplicationLock(HttpApplicationStateBase applicationState)
        {
            ApplicationState = applicationState;
            ApplicationState.Lock();
        }

        /// <summary>
        /// Does not unlock, so only Dispose releases the lock.
        /// </summary>
        ~ApplicationLock()
        {
        }

        public void Dispose()
        {
            ApplicationState.UnLock();
            ApplicationState = null;
            GC.SuppressFinalize(this);
        }
    }
}
