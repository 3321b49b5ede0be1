/*
 * Shared lookups for the RPC actions, which find the connection named by an action's first
 * parameter in the runtime globals. RPCConnect calls CheckForExistingConnection to refuse a
 * duplicate name. ResolveRpcObjectFromCommand gives the other RPC actions a connection that has
 * been checked to be of RPC type.
 */
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
  public class RpcHelper
  {
    /// <summary>
    /// Returns true when any connect object is already stored under the handle, whatever its
    /// connection type.
    /// </summary>
    public static bool CheckForExistingConnection(
      MacroRuntime runtime,
      Macro macro,
      Runtime.Action action)
    {
      var connectionHandle = action.Parameters[0].Value;
      var rpcConnection =
        (ConnectObject) runtime.RuntimeEnvironment.Globals[connectionHandle];
      return rpcConnection != null;
    }

    /// <summary>
    /// The handle is the raw text of parameter 0, not an evaluated expression. A missing entry
    /// raises INVALID_CONNECT_OBJECT, and a non-RPC connection raises NO_RPC_CONNECT_OBJECT.
    /// </summary>
    public static RpcObject ResolveRpcObjectFromCommand(MacroRuntime runtime, Macro macro, Runtime.Action action)
    {
      var connectionHandle = action.Parameters[0].Value;
      var rpcConnection = (ConnectObject) runtime.RuntimeEnvironment.Globals[connectionHandle];
      if (rpcConnection == null)
      {
        throw new ActionException(RuntimeErrors.INVALID_CONNECT_OBJECT, connectionHandle);
      }
      if (rpcConnection.Type != ConnectType.Rpc)
      {
        throw new ActionException(RuntimeErrors.NO_RPC_CONNECT_OBJECT, connectionHandle);
      }
      return (RpcObject) rpcConnection;
    }
  }
}
