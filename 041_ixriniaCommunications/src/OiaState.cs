/*
 * Two-value int state: Changed is 0 and NotChanged is 1, so default(OiaState) is Changed.
 */
using System.Net.Sockets;


namespace ixrinia.Communications
{
    public enum OiaState : int
    {
        Changed = 0,
        NotChanged = 1
    };    
}
