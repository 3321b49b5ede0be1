/*
 * Delegate receiving a data block and whether the read is complete.
 */
namespace ixrinia.Communications
{
    public delegate void DataReadHandler(byte[] dataBlock, bool complete);
}
