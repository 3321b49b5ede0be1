/*
 * Holds a byte buffer iterator over the data of an error line.
 */
namespace ixrinia.Communications
{
    public struct ErrorMsg
    {
        public BufferIterator<byte> ErrorLineData;
    }
}
