using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using ixrinia.ApplicationContext;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using obderio.Utility;

namespace obderio.Web
{
    /// <summary>
    /// A class that represents the session request state manager for the server using Http.Sys web host.
    /// </summary>
    public class HttpStateManager : ISessionRequestStateManager, IDisposable
    {
        #region Class member fields

        /// <summary>
        /// Field that contains the state handler object used for the current content request.
        /// </summary>
        private ISessionRequestHandler m_StateHandler;

        /// <summary>
        /// Field that contains the runtime environment.
        /// </summary>
        private readonly IRuntimeEnvironment m_RuntimeEnvironment;

        /// <summary>
        /// Field that contains the request handler factory for creating the appropriate context request.
        /// </summary>
        private readonly Func<ISessionRequestStateManager, SessionThreadState, ISessionRequestHandler> m_RequestHandlerFactory;

        /// <summary>
        /// Field that contains an auto-reset event that is signalled when the state of the session thread has changed.
        /// </summary>
        private readonly AutoResetEvent m_ThreadStateChangedEvent;

        /// <summary>
        /// Field that contains an auto-reset event that is signalled when the content manager requests input from the user.
        /// </summary>
        private readonly AutoResetEvent m_ThreadInputEvent;

        /// <summary>
        /// Field that contains the available input to the session thread.
        /// </summary>
        private SessionInput m_WaitInput;

        /// <summary>
        /// Field that contains the last exception that occurred during the execution of the session. If null, no
        /// exception was logged and execution occurred with no problems.
        /// </summary>
        private ExceptionDispatchInfo m_LastException;

        /// <summary>
        /// Field that contains the context request thread for the current user.
        /// </summary>
        private Thread m_Thread;

        /// <summary>
        /// Field that contains the current thread state.
        /// </summary>
        private SessionThreadState m_CurrentThreadState;

        #endregion

        #region Class private methods

        /// <summary>
        /// Method to release all resources used by the context request state manager.
        /// </summary>
        public void Dispose()
        {
            // Suppressed first so that no finalizer runs on a half-disposed instance; this type
            // declares none, so it only matters to subclasses.
            GC.SuppressFinalize(this);
            // The session thread is stopped before the handler is released, so a thread parked in
            // WaitForInput is woken and joined while its handler still exists.
            EndSession();

            if (m_StateHandler is IDisposable disposable)
            {
                disposable.Dispose();
            }

            // After this, ActiveHandler throws InvalidProgramException until a new handler is
            // assigned.
            m_StateHandler = null;
        }

        /// <summary>
        /// Method that sets the last exception that occurred in the session thread.
        /// </summary>
        ///
        /// <param name="exception">
        /// The exception to be processed.
        /// </param>
        private void SetLastException(Exception exception)
        {
            // Captured rather than stored raw so that a rethrow on the request thread keeps the
            // original stack trace of the session thread.
            m_LastException = ExceptionDispatchInfo.Capture(exception);
            var traceId = DebugSingleton.Trace("Exception<{0}>: {1}.", exception.GetType().FullName, exception.Message);

            // The trace id ties the stack trace entry to the message entry above.
            if (string.IsNullOrWhiteSpace(exception.StackTrace) == false)
            {
                DebugSingleton.Trace(traceId, exception.StackTrace);
            }
        }

        /// <summary>
        /// Method that checks for a previous exception in the session thread. If one occurred, it is passed on to the
        /// calling thread.
        /// </summary>
        private void CheckForException()
        {
            if (m_LastException == null)
            {
                return;
            }

            // The exception is cleared before it is thrown, so each failure surfaces to exactly
            // one caller.
            var info = m_LastException;
            m_LastException = null;

            // A closed session is rethrown unchanged so callers can catch SessionClosedException;
            // every other failure is wrapped in SessionStateException.
            if (typeof(SessionClosedException).IsInstanceOfType(info.SourceException))
            {
                info.Throw();
            }

            throw new SessionStateException("Session threw an exception.", info.SourceException);
        }

        /// <summary>
        /// Method that will wait for the thread during the synchronization event.
        /// </summary>
        private void WaitForThread()
        {
            // The handler is rebuilt from the state reached at this sync point, so it always
            // matches whether the session is waiting for input or has exited.
            var state = SyncThread();
            ActiveHandler = m_RequestHandlerFactory(this, state);

            // Only an exited session can have recorded an exception; a session waiting for input
            // has not failed.
            if (state == SessionThreadState.Exited)
            {
                CheckForException();
            }
        }

        /// <summary>
        /// Method that synchronizes the execution of the session thread with the calling thread.
        /// </summary>
        ///
        /// <returns>
        /// The state of the session at the time of the synchronization event.
        /// </returns>
        private SessionThreadState SyncThread()
        {
            // Blocks the request thread until the session thread asks for input, begins exiting,
            // or is aborted; the auto-reset event lets each signal release one wait.
            m_ThreadStateChangedEvent.WaitOne();

            // The thread is joined before the state becomes Exited, so the next StartThreadAndWait
            // never runs alongside a thread that is still finishing.
            if (CurrentThreadState == SessionThreadState.Exiting || CurrentThreadState == SessionThreadState.Aborted)
            {
                m_Thread?.Join();

                m_Thread = null;
                CurrentThreadState = SessionThreadState.Exited;
            }

            return CurrentThreadState;
        }

        /// <summary>
        /// Method that wait for input from the user.
        /// </summary>
        ///
        /// <exception cref="NewlookRuntimeException">
        /// This exception will occur if something went wrong or if the thread is being aborted.
        /// </exception>
        ///
        /// <returns>
        /// The input from the user.
        /// </returns>
        public SessionInput WaitForInput()
        {
            // With WaitForResult set, the caller expects a finished result, and a script that
            // stops for input could never deliver one.
            if (WaitForResult)
            {
                throw new NewlookRuntimeException("A result cannot be returned because the executing script is waiting for user input.");
            }

            // This setter signals the request thread, which is blocked in SyncThread, that a
            // screen is ready.
            CurrentThreadState = SessionThreadState.WaitingForInput;
            m_ThreadInputEvent.WaitOne();
            // EndSession sets Aborted before it releases the input event, so the exception unwinds
            // the session script instead of handing it stale input.
            if (CurrentThreadState == SessionThreadState.Aborted)
            {
                throw new NewlookRuntimeException();
            }

            CurrentThreadState = SessionThreadState.Executing;
            return m_WaitInput;
        }

        /// <summary>
        /// Method that ends the session.
        /// </summary>
        private void EndSession()
        {
            // Only a thread parked in WaitForInput can be released here; in any other state there
            // is nothing to abort.
            if (CurrentThreadState != SessionThreadState.WaitingForInput)
            {
                return;
            }

            // ExitRequired is set both before and after the state change, so the runtime sees the
            // exit request whichever of the two it checks first.
            m_RuntimeEnvironment.RuntimeManager.Terminate();
            CurrentThreadState = SessionThreadState.Aborted;
            m_RuntimeEnvironment.RuntimeManager.Terminate();
            // Wakes the session thread so it observes Aborted and throws. SyncThread then waits
            // for the Aborted signal and joins the thread.
            m_ThreadInputEvent.Set();
            SyncThread();
        }

        /// <summary>
        /// Property to retrieve and set the request client.
        /// </summary>
        public RequestClient RequestClient { get; set; }

        /// <summary>
        /// Property that determines whether or not waiting for input is allowed.
        /// </summary>
        public bool WaitForInputAllowed => RequestClient == RequestClient.Mvc;

        #endregion

        #region Class public methods and properties

        /// <summary>
        /// Method that sends synchronized input to the session thread so that the session thread may continue executing.
        /// </summary>
        ///
        /// <param name="input">
        /// The input from the user.
        /// </param>
        public void SyncInput(SessionInput input)
        {
            // The input is stored before the event is set, so the woken session thread reads this
            // request's input and not the previous one.
            m_WaitInput = input;
            m_ThreadInputEvent.Set();
            WaitForThread();
        }

        /// <summary>
        /// Method that starts the session thread and waits for synchronization with this main thread.
        /// </summary>
        ///
        /// <param name="threadStart">
        /// The thread start method.
        /// </param>
        /// <param name="state">
        /// The argument to be passed to the thread start method.
        /// </param>
        ///
        /// <exception cref="SessionClosedException">
        /// This exception occurs if the session is closed. An exception occurs in the primary session thread and the request thread is
        /// synchronized with the main thread. Then, state manager is closed and the exception is to be passed to the main thread.
        /// </exception>
        /// <exception cref="SessionStateException">
        /// This exception occurs if the session throws an exception. An exception occurs in the primary session thread and the request
        /// thread is synchronized with the main thread. Then, state manager is closed and the exception is to be passed to the main
        /// thread.
        /// </exception>
        public void StartThreadAndWait(ParameterizedThreadStart threadStart, object state)
        {
            // An earlier session thread that is still exiting is joined first, so two session
            // threads never share the events.
            CheckPreviousThreadState();

            var wrapper = new WrappedThreadParameters
            {
                WrappedThreadStart = threadStart,
                WrapppedThreadState = state
            };

            // The backing field is written directly to skip the setter's signalling; the setter
            // only allows WaitingForInput when the previous state is Executing.
            m_CurrentThreadState = SessionThreadState.Executing;
            m_Thread = new Thread(InternalThreadStart);
            m_Thread.Start(wrapper);
            WaitForThread();
        }

        /// <summary>
        /// Method that checks the previous thread state and waits until the thread has exited to set the thread state to none.
        /// </summary>
        private void CheckPreviousThreadState()
        {
            if (m_Thread == null)
            {
                return;
            }

            if (CurrentThreadState == SessionThreadState.Exiting)
            {
                m_Thread.Join();
            }

            m_CurrentThreadState = SessionThreadState.None;
        }

        /// <summary>
        /// Method that executes the wrapped thread start method for the session.
        /// </summary>
        ///
        /// <param name="state">
        /// The state and arguments of the parent thread.
        /// </param>
        private void InternalThreadStart(object state)
        {
            var wrapper = (WrappedThreadParameters)state;

            try
            {
                wrapper.WrappedThreadStart(wrapper.WrapppedThreadState);
            }
            catch (Exception exception)
            {
                // An abort is a requested shutdown; its exception is not recorded, so it does not
                // reach the request thread as a failure.
                if (CurrentThreadState != SessionThreadState.Aborted)
                {
                    SetLastException(exception);
                }
            }

            // Reached on both normal completion and failure. The setter signals the request
            // thread, which then joins this thread.
            CurrentThreadState = SessionThreadState.Exiting;
        }

        /// <summary>
        /// Property to retrieve and set the state of the current thread.
        /// </summary>
        private SessionThreadState CurrentThreadState
        {
            get => m_CurrentThreadState;
            set
            {
                // Setting the same state twice does nothing, so the event is not signalled a
                // second time.
                if (m_CurrentThreadState == value)
                {
                    return;
                }

                var previousState = m_CurrentThreadState;
                m_CurrentThreadState = value;

                switch (m_CurrentThreadState)
                {
                    // WaitingForInput is valid only straight after Executing. Any other previous
                    // state points to a broken hand-off between the two threads.
                    case SessionThreadState.WaitingForInput:

                        if (previousState != SessionThreadState.Executing)
                        {
                            throw new NewlookRuntimeException();
                        }

                        m_ThreadStateChangedEvent.Set();
                        break;
                    // Executing and Exited are set on the thread that is already running, so no
                    // waiter needs to be woken.
                    case SessionThreadState.Executing:
                    case SessionThreadState.Exited:
                        break;
                    default:
                    case SessionThreadState.Aborted:
                    case SessionThreadState.Exiting:
                        m_ThreadStateChangedEvent.Set();
                        break;
                }
            }
        }

        /// <summary>
        /// Holds the caller's delegate and argument together, so both pass as the single object
        /// parameter of ParameterizedThreadStart.
        /// </summary>
        private struct WrappedThreadParameters
        {
            public ParameterizedThreadStart WrappedThreadStart { get; set; }
            public object WrapppedThreadState { get; set; }
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Construct an instance of the class with the specified runtime environment and request handler factory.
        /// </summary>
        ///
        /// <param name="runtimeEnvironment">
        /// The runtime environment.
        /// </param>
        /// <param name="requestHandlerFactory">
        /// The context request handler factory.
        /// </param>
        public HttpStateManager(IRuntimeEnvironment runtimeEnvironment, Func<ISessionRequestStateManager, SessionThreadState, ISessionRequestHandler> requestHandlerFactory)
        {
            m_RuntimeEnvironment = runtimeEnvironment;
            m_RequestHandlerFactory = requestHandlerFactory;
            m_StateHandler = null;
            m_ThreadStateChangedEvent = new AutoResetEvent(false);
            m_ThreadInputEvent = new AutoResetEvent(false);
            m_LastException = null;
            m_Thread = null;
            m_CurrentThreadState = SessionThreadState.None;
            WaitForResult = false;
            RequestClient = RequestClient.Mvc;
            // A handler exists from construction onward, so ActiveHandler does not throw before
            // the first session thread starts.
            ActiveHandler = m_RequestHandlerFactory(this, m_CurrentThreadState);
        }

        /// <summary>
        /// Property that retrieves and sets a flag to determine whether or not the session should immediately wait for
        /// the content to finish before returning a result.
        /// </summary>
        public bool WaitForResult { get; set; }

        /// <summary>
        /// Property that retrieves and sets the active handler object. If null, an exception is thrown.
        /// </summary>
        public ISessionRequestHandler ActiveHandler
        {
            // A null handler means the manager was used after Dispose, so an exception is thrown
            // instead of returning null.
            get => m_StateHandler ?? throw new InvalidProgramException();
            set => m_StateHandler = value;
        }

        #endregion
    }
}
