using ixrinia.Communications;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// A host program call together with its argument values, as the host-licence tools build it;
    /// 036's <see cref="Rpc.CallRemoteProcedureAsync"/> takes the procedure and the values apart.
    /// </summary>
    internal sealed class HostProgramCall : RemoteProc
    {
        public new readonly HostProgramArguments pParmList = new HostProgramArguments();
    }

    /// <summary>
    /// The argument values of a <see cref="HostProgramCall"/>, in call order.
    /// </summary>
    internal sealed class HostProgramArguments : RPCParameterList
    {
        public void AddParameter(RPCParameter parameter) => Add(parameter);
    }
}
