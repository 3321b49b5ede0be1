/*
 * Implements the RPCDeclare action, which declares a procedure on an existing RPC connection. The
 * library, procedure and alias names are evaluated as text. The optional Returns description is
 * mapped to an RPC data type, and the Arguments text is passed on unevaluated. The declaration is
 * made only after the licence check, the connection lookup and the return-type conversion have all
 * succeeded.
 */
using System;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;


namespace ixrinia.Actions
{
  [NewlookAction]
  public class RPCDeclareActionInfo: ActionInfo
  {
    public RPCDeclareActionInfo() : base("RPCDeclare",
      0,
      new ActionParameterInfo("Connection", ParameterUsage.Input, 0, 0),
      new ActionParameterInfo("Library", ParameterUsage.Input, 0, 0),
      new ActionParameterInfo("Procedure", ParameterUsage.Input, 0, 0),
      new ActionParameterInfo("Alias", ParameterUsage.Input, 0,
        0x0008),
      new ActionParameterInfo("Returns", ParameterUsage.Input, 0, 0x0218,
        "@RPC Data Types"),
      new ActionParameterInfo("Arguments", ParameterUsage.Input, 0,
        0x0008))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      action.Parameters[1].Value = "";
      action.Parameters[2].Value = "";
      action.Parameters[3].Value = "";
      action.Parameters[4].Value = "";
      action.Parameters[5].Value = "";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsRPCSupportAllowed);
      var rpcConnection = RpcHelper.ResolveRpcObjectFromCommand(runtime, macro, action);
      // A blank Returns parameter leaves the return type as a null Value.
      Value returnType = Value.MakeNull();

      var libraryName = runtime.CalculateText(action.Parameters[1].Value, 1);
      var procedureName = runtime.CalculateText(action.Parameters[2].Value, 2);
      var aliasName = runtime.CalculateText(action.Parameters[3].Value, 3);

      if (!string.IsNullOrWhiteSpace(action.Parameters[4].Value))
      {
        ixrinia.Objects.ValueType vt;
        // The Returns text is matched against the RPC data type descriptions, the same list the
        // editor shows as "@RPC Data Types".
        if (DataType.TryConvertFromDescription(
            DataType.RPCDataTypes,
            action.Parameters[4].Value,
            out vt))
        {
          // The return type is stored as the integer value of the ValueType enum.
          returnType = Value.From((int)vt);
        }
        else
        {
          // The error reports 5, the 1-based position of the Returns parameter.
          throw new ActionException(RuntimeErrors.INVALID_PARAMETER, Convert.ToString(5));
        }
      }

      // The argument declaration is passed through as written, without evaluation.
      var arguments = action.Parameters[5].Value;

      rpcConnection.Declare(libraryName, procedureName, aliasName, returnType, arguments);
    }
  }
}
