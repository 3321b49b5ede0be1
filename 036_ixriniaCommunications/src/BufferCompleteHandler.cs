/*
 * Delegate receiving a byte buffer and its length once a buffer completes.
 */
namespace ixrinia.Communications
{
    public delegate void BufferCompleteHandler(byte[] data, int length);
}
