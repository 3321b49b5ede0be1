using System;
using System.Threading;

namespace obderio.Web
{
    /// <summary>
    /// Coordinates session requests between threads. Disposing it releases whatever it holds.
    /// </summary>
    public interface ISessionRequestStateManager : IDisposable
    {
        bool WaitForResult { get; set; }
        ISessionRequestHandler ActiveHandler { get; set; }
        RequestClient RequestClient { get; set; }
        /// <summary>
        /// Gets whether the current session is ready to read or process input.
        /// </summary>
        bool WaitForInputAllowed { get; }

        void StartThreadAndWait(ParameterizedThreadStart threadStart, object state);
        /// <summary>
        /// Only meaningful while WaitForInputAllowed is true.
        /// </summary>
        SessionInput WaitForInput();
        void SyncInput(SessionInput input);
    }
}
