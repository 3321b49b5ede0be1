/*
 * Declares packed structures for fixed binary layouts. Pack = 1 means they marshal with no
 * padding: RowAndColumn is two bytes, OrderHeader is one, and RAParmStruct is three, with
 * LastAddress at offsets 0–1 and RepeatChar at 2.
 */
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
    #region Mainframe to Personal Computer

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RowAndColumn
    {
        public byte Row;
        public byte Col;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OrderHeader
    {
        public byte Order;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RAParmStruct // repeat add mem to pos p/c rep
    {
        public RowAndColumn LastAddress;
        public byte RepeatChar;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SOHParmStruct // SOH p/c rep
    {
        public byte SOHLen;
        /// <summary>
        /// Because Pack = 1 adds no padding, the marshaled size is one byte plus the size of
        /// FTHead.
        /// </summary>
        public FTHead FmtParm;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RollBytesParm // Roll cmd p/c rep
    {
        /// <summary>
        /// ByValArray with SizeConst = 3 embeds the three bytes inline in the structure instead of
        /// marshaling a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] RollBytes;
    }

    #endregion
}
