/*
 * Seven one-byte fields packed with no padding, so the struct marshals as exactly seven bytes in
 * declaration order.
 */
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FTHead
    {
        public byte ucFlags;
        public byte ucReserved;
        public byte ucFirstField;
        public byte ucErrorRow;
        public byte ucPFSendData24;
        public byte ucPFSendData16;
        public byte ucPFSendData8;
    }
}
