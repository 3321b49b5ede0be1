/*
 * Wraps bytes the client sent, marking the buffer as not coming from the host.
 */
namespace ixrinia.Communications
{
    public class ClientData : DataBuffer
    {
        public ClientData(byte[] data) : base(false, data) { }
    }
}
