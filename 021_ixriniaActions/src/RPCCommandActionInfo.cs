/*
 * Implements the RPCCommand action, which sends an evaluated command string over an existing RPC
 * connection once the RPC licence check passes.
 */
using ixrinia.ApplicationContext;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Runtime;


namespace ixrinia.Actions
{
  [NewlookAction]
  public class RPCCommandActionInfo : ActionInfo
  {
    public RPCCommandActionInfo()
      : base("RPCCommand",
        0,
        new ActionParameterInfo("Connection", ParameterUsage.Input, 0, 0),
        new ActionParameterInfo("Command", ParameterUsage.Input, 0,
          0))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      action.Parameters[1].Value = "";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsRPCSupportAllowed);
      // ResolveRpcObjectFromCommand throws rather than returning null, so the connection can be
      // used without a null check.
      var rpcConnection = RpcHelper.ResolveRpcObjectFromCommand(runtime, macro, action);
      var cmd = runtime.CalculateText(action.Parameters[1].Value, 1);
      rpcConnection.Command(cmd);
    }
  }
}
