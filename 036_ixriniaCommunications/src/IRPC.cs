/*
 * Remote procedure contract: connect with a Connection; create, look up or delete RemoteProc
 * entries by name; call commands or procedures; and disconnect. The calls default wantMessages to
 * true. CallRemoteCommandMessagesAsync instead returns the messages as a string array, and one
 * Disconnect overload takes ignoreExceptions.
 */
using System;
using System.Threading.Tasks;

namespace ixrinia.Communications
{
    public interface IRpc : IDisposable
    {
        RemoteProc CreateProc(string ProcName, string Alias, string LibName);
        Task ConnectAsync(Connection connection);
        Task CallRemoteCommandAsync(string command, bool wantMessages = true);
        Task<string[]> CallRemoteCommandMessagesAsync(string command);
        Task CallRemoteProcedureAsync(RemoteProc pProcedure, RPCParameterList arguments, bool wantMessages = true);
        void DeleteProc(RemoteProc pProcedure);
        void Disconnect();
        void Disconnect(bool ignoreExceptions);
        RemoteProc GetProc(string pszProc);
    }
}
