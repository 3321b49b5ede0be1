/*
 * Fixed 72-byte layout with explicit offsets. Four 2-byte shorts fill bytes 0 to 7, and Filler,
 * marshaled as a fixed array of 64 elements, starts at offset 8.
 */
using System.Runtime.InteropServices;


namespace ixrinia.Repository
{
#pragma warning disable CA1707
    [StructLayout(LayoutKind.Explicit, Size = 72)]
    public struct POLREC
    {
        [FieldOffset(0)]
        public short Size;
        [FieldOffset(2)]
        public short MaxSessions;
        [FieldOffset(4)]
        public short FeaturePolicies;
        [FieldOffset(6)]
        public short SettingsPolicies;
        [FieldOffset(8)]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] Filler;
    }
#pragma warning restore CA1707
}
