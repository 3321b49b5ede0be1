/*
 * Handles requests while the session waits for input. Focus is applied directly, but the input
 * itself is packaged and passed to the state manager, and script or transaction calls are refused
 * with InvalidOperationException.
 */
using System;

using ixrinia.ApplicationContext;


namespace obderio.Web
{

  public class SessionRequestWaitingHandler : SessionRequestHandlerBase
  {
    #region Constructors and Destructors

    public SessionRequestWaitingHandler( ISessionRequestStateManager stateManager, IProcessInputHandler processInputHandler, DisplayManager displayManager, IApplicationRuntimeEnvironment runtimeEnvironment )
      : base( stateManager, processInputHandler, displayManager, runtimeEnvironment )
    {
    }

    #endregion

    #region Public Methods and Operators

    public override void ProcessInput( ActionConversionResult action )
    {
      ProcessInputHandler.ApplyFocusToScreen( action );

      // Only the action, field ID and focus ID are copied. They go to StateManager.SyncInput
      // instead of being handed to ProcessFields as the base class does.
      var input = new SessionInput
      {
        Action = action.InputAction,
        FieldID = action.InputFieldID,
        FocusID = action.InputFocusID
      };

      StateManager.SyncInput( input );
    }

    public override object RunScript( string scriptName, string functionName, object[] arguments )
    {
      throw new InvalidOperationException( "A script may not be run when waiting for input." );
    }

    public override string[] PlayTransaction( string transactionName, string[] inArguments )
    {
      throw new InvalidOperationException( "A transaction may not be played when waiting for input." );
    }

    #endregion
  }
}
