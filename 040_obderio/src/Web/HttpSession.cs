/*
 * Holds the state of one web client session: identifiers, settings and shared resources are stored
 * at construction, while the display manager, runtime environment and request state manager are
 * built lazily from factory delegates on first access. Input and display sync go through the state
 * manager's active handler, after which CurrentDisplayState is refreshed and the screen properties
 * read from it, falling back to a dummy screen from the display manager. Script and transaction
 * calls set the state manager's WaitForResult flag for the duration of the call. Disposal releases
 * only those lazily built objects that exist.
 */
using System;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.Runtime;
using ixrinia.Utilities;
using obderio.Web.Configuration;
using ixrinia.Fields.Interfaces;
using ixrinia.Repository;
using ixrinia.Recognition;

namespace obderio.Web
{
    public class HttpSession : IHttpSession
    {
        #region Data Members
        /// <summary>
        /// Set only by Dispose(bool) and exposed through Disposed.
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        /// Cleared at the start of SyncDisplayState and ProcessInput, so it only reflects an
        /// exception assigned since the last such call.
        /// </summary>
        private Exception m_LastPostBackException;

        private DisplayManager m_DisplayManager;
        /// <summary>
        /// Each factory is invoked when its cached field is null; since Dispose nulls the fields,
        /// accessing a property after disposal invokes the factory again.
        /// </summary>
        private readonly Func<DisplayManager> m_CreateDisplayManagerFunc;

        private IApplicationRuntimeEnvironment m_RuntimeEnvironment;
        private readonly Func<IApplicationRuntimeEnvironment> m_CreateRuntimeEnvironmentFunc;

        private ISessionRequestStateManager m_StateManager;
        private readonly Func<ISessionRequestStateManager> m_CreateStateManagerFunc;
        #endregion

        #region Construction

        /// <summary>
        /// Settings and Repository are copied from resources here, so resources must not be null;
        /// the factories are only stored, not called.
        /// </summary>
        public HttpSession(ClientType clientType, ISharedSessionResources resources, int hostID, string sessionID, Func<DisplayManager> createDisplayManagerFunc, Func<IApplicationRuntimeEnvironment> createRuntimeEnvironmentFunc, Func<ISessionRequestStateManager> createStateManagerFunc)
        {
            Resources = resources;
            SessionID = sessionID;
            Action = new ActionConversionResult();
            ClientType = clientType;
            HostID = hostID;
            Settings = resources.Settings;
            Repository = resources.Repository;
            m_CreateDisplayManagerFunc = createDisplayManagerFunc;
            m_CreateRuntimeEnvironmentFunc = createRuntimeEnvironmentFunc;
            m_CreateStateManagerFunc = createStateManagerFunc;
        }
        #endregion
        #region IHttpSession Implementation

        public ClientType ClientType { get; set; }
        public ActionConversionResult Action { get; set; }
        public virtual bool Disposed => m_Disposed;
        public int HostID { get; set; }
        public IHttpSettings Settings { get; }
        public SidRepository Repository { get; }

        public DisplayManager DisplayManager => m_DisplayManager ?? (m_DisplayManager = m_CreateDisplayManagerFunc.Invoke());

        public IApplicationRuntimeEnvironment RuntimeEnvironment => m_RuntimeEnvironment ?? (m_RuntimeEnvironment = m_CreateRuntimeEnvironmentFunc.Invoke());

        public ISessionRequestStateManager StateManager => m_StateManager ?? (m_StateManager = m_CreateStateManagerFunc.Invoke());

        public bool IsLicenseSessionCountConsumer { get; set; }

        public Exception LastPostBackException
        {
            get => m_LastPostBackException;
            set
            {
                // A FieldTextInvalidException is dropped and the previous value kept, while null
                // passes the type test and clears the field.
                if (!(value is FieldTextInvalidException))
                {
                    m_LastPostBackException = value;
                }
            }
        }
        public ISharedSessionResources Resources { get; }
        public string SessionID { get; }
        /// <summary>
        /// Null until SyncDisplayState or ProcessInput runs, and the screen and Title properties
        /// below dereference it, so one of those must be called first.
        /// </summary>
        public DisplayState CurrentDisplayState { get; private set; }

        #endregion

        /// <summary>
        /// Swaps the session's StateRequestClient for the length of a using block and restores the
        /// earlier value on Dispose; reading the earlier value creates the state manager if it does
        /// not exist yet.
        /// </summary>
        public class ScopeActiveRequestClientType : IDisposable
        {
            private RequestClient PreviousRequestClient { get; }
            private IHttpSession Session { get; }

            public ScopeActiveRequestClientType(IHttpSession session, RequestClient requestClient)
            {
                PreviousRequestClient = session.StateRequestClient;
                Session = session;
                session.StateRequestClient = requestClient;
            }

            public void Dispose()
            {
                Session.StateRequestClient = PreviousRequestClient;
            }
        }
        #region IHttpSession Implementation ( elements not yet categorized )
        public string Title => CurrentDisplayState.Title;

        public IScreen MasterScreen => CurrentDisplayState.MasterScreen;

        public IScreen ActiveScreen => CurrentDisplayState.ActiveScreen ?? BlankScreen();

        /// <summary>
        /// Reads ActiveScreen, not a separate top screen, so it always matches ActiveScreen.
        /// </summary>
        public IScreen TopScreen => CurrentDisplayState.ActiveScreen ?? BlankScreen();

        public IScreen BaseScreen => CurrentDisplayState.BaseScreen ?? BlankScreen();

        public IScreen OuterMostScreen => CurrentDisplayState.OuterMostScreen ?? BlankScreen();

        public LookColor BackColor => DisplayManager.BackColor;

        /// <summary>
        /// The display manager's CreateDummyScreen is called again on every access that falls back
        /// here.
        /// </summary>
        public Screen BlankScreen()
        {
            return DisplayManager.CreateDummyScreen();
        }

        public void SyncDisplayState()
        {
            LastPostBackException = null;
            CurrentDisplayState = StateManager.ActiveHandler.GetDisplayState();
        }

        public void ProcessInput(ActionConversionResult action)
        {
            LastPostBackException = null;
            // The action is handled before the display state is read back, so CurrentDisplayState
            // shows the result of this input.
            StateManager.ActiveHandler.ProcessInput(action);
            CurrentDisplayState = StateManager.ActiveHandler.GetDisplayState();
        }

        public object ScriptCall(string psScriptName, string psFunctionName, object[] arguments, bool bWaitForResult)
        {
            try
            {
                StateManager.WaitForResult = bWaitForResult;
                return StateManager.ActiveHandler.RunScript(psScriptName, psFunctionName, arguments);
            }
            finally
            {
                // Reset to false even if RunScript throws; an earlier true value is not restored.
                StateManager.WaitForResult = false;
            }
        }

        public string[] TransactionCall(string transactionName, string[] inArguments)
        {
            try
            {
                // Transactions always wait for their result, unlike ScriptCall, whose caller
                // chooses.
                StateManager.WaitForResult = true;
                return StateManager.ActiveHandler.PlayTransaction(transactionName, inArguments);
            }
            finally
            {
                StateManager.WaitForResult = false;
            }
        }

        public bool CheckForRedirection(out string redirectionUrl)
        {
            redirectionUrl = null;

            // The cast throws InvalidCastException if the global system object is not an
            // HttpSysObject.
            HttpSysObject httpSys = (HttpSysObject)RuntimeEnvironment.Globals.SystemObject();
            if (!string.IsNullOrEmpty(httpSys.RedirectionUrl))
            {
                redirectionUrl = httpSys.RedirectionUrl;
                // Clearing the URL means one redirection is reported once; a second call returns
                // false until a new URL is set.
                httpSys.RedirectionUrl = null;
                return true;
            }
            return false;
        }

        #endregion
        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the state manager, then the display manager, then the runtime environment
        /// whatever the value of disposing, and nulls each, so repeated calls skip what is already
        /// gone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            m_StateManager?.Dispose();
            m_StateManager = null;

            m_DisplayManager?.Dispose();
            m_DisplayManager = null;

            m_RuntimeEnvironment?.Dispose();
            m_RuntimeEnvironment = null;

            m_Disposed = true;
        }
        #endregion

        /// <summary>
        /// Reading or writing this creates the state manager if it has not been created yet.
        /// </summary>
        public RequestClient StateRequestClient
        {
            get => StateManager.RequestClient;
            set => StateManager.RequestClient = value;
        }
    }
}
