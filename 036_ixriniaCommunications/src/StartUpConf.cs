/*
 * Describes a 60-byte packed record built only from fixed-size byte arrays. Offsets are Length 0,
 * Reserved 2, ResponseCode 4, SystemName 8, Objectname 16, JobName 26 and ErrorCode 52.
 */
using System.Runtime.InteropServices;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct StartUpConf
    {
        /// <summary>
        /// Length is a two-byte array rather than a number, so turning it into a count is left to
        /// the code that reads it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] ResponseCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] SystemName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] Objectname;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 26)]
        public byte[] JobName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] ErrorCode;
    }
}
