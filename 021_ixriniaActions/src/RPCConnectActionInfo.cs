/*
 * Implements the RPCConnect action, which opens an RPC connection and registers it under the name
 * given in the Connection parameter. The checks run in order: licence, duplicate connection, blank
 * server, then blank connection string. Each failure throws an ActionException before any
 * connection is attempted.
 */
using ixrinia.ApplicationContext;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;


namespace ixrinia.Actions
{
  [NewlookAction]
  public class RPCConnectActionInfo: ActionInfo
  {
    public RPCConnectActionInfo() : base("RPCConnect",
      0,
      new ActionParameterInfo("Connection", ParameterUsage.Input, 0, 0x0001),
      new ActionParameterInfo("Server", ParameterUsage.Input, 0, 0x0200, "@RPC Servers"),
      new ActionParameterInfo("Connection String", ParameterUsage.Input, 0, 0x1001))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      // The default server is the first choice the editor offers from the "@RPC Servers" list.
      action.Parameters[1].Value = "RPCServerOS400";
      action.Parameters[2].Value = "";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsRPCSupportAllowed);
      //Don't allow connect after the disconnect were mistakenly omitted.
      if (RpcHelper.CheckForExistingConnection(runtime, macro, action))
      {
        throw new ActionException(RuntimeErrors.RPCCONNECT_ALREADY_EXISTS, action.Parameters[0].Value);
      }
      // The server expression is evaluated only so that a blank value can be rejected.
      Value server = runtime.CalculateExpression(action.Parameters[1].Value, 1);
      if (server.IsBlank)
      {
        throw new ActionException(RuntimeErrors.RPC_SERVERNAME_NEEDED);
      }
      var connectionString = runtime.CalculateText(action.Parameters[2].Value, 2);
      if (connectionString.IsBlank)
        throw new ActionException(RuntimeErrors.DBCONNECT_STRING_NEEDED);
      // The raw, unevaluated Connection text is the handle that RpcHelper later uses to look up
      // the connection in Globals.
      runtime.RuntimeEnvironment.Globals.AppObject().RpcConnect(action.Parameters[0].Value, connectionString);
    }
  }
}
