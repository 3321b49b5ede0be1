/*
 * Single-byte parameter struct, packed to one byte for marshaling.
 */
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ClearUnitAltParm
    {
        public byte Parm;
    }
}
