/*
 * Default request handling for a session. Input is applied to screen fields and the call then
 * waits on the display manager; the display state is a snapshot of the display manager's title and
 * screens; scripts and transactions are forwarded to the runtime's App object. Subclasses override
 * these virtual methods to restrict or redirect them, and StateManager has a protected setter so
 * they can reach it.
 */
using ixrinia.ApplicationContext;


namespace obderio.Web
{
  public abstract class SessionRequestHandlerBase : ISessionRequestHandler
  {
    #region Constructors and Destructors

    protected SessionRequestHandlerBase( ISessionRequestStateManager stateManager, IProcessInputHandler processInputHandler, DisplayManager displayManager, IApplicationRuntimeEnvironment runtimeEnvironment )
    {
      StateManager = stateManager;
      ProcessInputHandler = processInputHandler;
      DisplayManager = displayManager;
      RuntimeEnvironment = runtimeEnvironment;
    }

    #endregion

    #region Public Properties

    public IProcessInputHandler ProcessInputHandler { get; }

    #endregion

    #region Public Methods and Operators

    public virtual DisplayState GetDisplayState()
    {
      return new DisplayState( DisplayManager.Title, DisplayManager.MasterScreen, DisplayManager.ActiveScreen, DisplayManager.BaseScreen );
    }

    public virtual void ProcessInput( ActionConversionResult action )
    {
      // WaitForScreen is called after the fields are processed, so the caller returns only once
      // that wait completes.
      ProcessInputHandler.ProcessFields( action );
      DisplayManager.WaitForScreen();
    }

    public virtual object RunScript( string scriptName, string functionName, object[] arguments )
    {
      return RuntimeEnvironment.Globals.AppObject().RunScript( scriptName, functionName, arguments );
    }

    public virtual string[] PlayTransaction( string transactionName, string[] inArguments )
    {
      return RuntimeEnvironment.Globals.AppObject().PlayTransaction( transactionName, false, inArguments );
    }

    #endregion

    #region Properties

    protected ISessionRequestStateManager StateManager { get; set; }

    protected DisplayManager DisplayManager { get; }

    protected IApplicationRuntimeEnvironment RuntimeEnvironment { get; }

    #endregion
  }
}
