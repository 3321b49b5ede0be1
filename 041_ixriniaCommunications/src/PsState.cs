/*
 * Two-value int state: Changed is 0 and NotChanged is 1, so default(PsState) is Changed.
 */
using System.Net.Sockets;

namespace ixrinia.Communications
{
    public enum PsState : int
    {
        Changed = 0,
        NotChanged = 1
    };
}
