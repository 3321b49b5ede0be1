/*
 * Implements the RPCDisconnect action, which checks the RPC licence, resolves the named RPC
 * connection and disconnects it.
 */
using ixrinia.ApplicationContext;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Runtime;


namespace ixrinia.Actions
{
  [NewlookAction]
  public class RPCDisconnectActionInfo: ActionInfo
  {
    public RPCDisconnectActionInfo()
      : base("RPCDisconnect",
        0,
        new ActionParameterInfo("Connection", ParameterUsage.Input, 0, 0))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      // The resolved RpcObject is cast back to ConnectObject, because Disconnect is called on that
      // type.
      ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsRPCSupportAllowed);
      ((ConnectObject) RpcHelper.ResolveRpcObjectFromCommand(runtime, macro, action)).Disconnect();
    }
  }
}
