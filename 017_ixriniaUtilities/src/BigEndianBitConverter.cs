/*
 * Reads big-endian Int32, UInt16, Int16, Single and Double values out of a byte array. Each type
 * has an overload that reads at offset 0 and forwards to the offset overload. That overload copies
 * the type's width of bytes into a scratch array, reverses them and hands them to BitConverter.
 * The reversal gives the big-endian reading on a little-endian host, where BitConverter takes the
 * low byte first.
 */
using System;
using System.Runtime.InteropServices;

namespace ixrinia.Utilities
{
    public static class BigEndianBitConverter
    {
        public static Int32 ToInt32(Byte[] buffer) { return ToInt32(buffer, 0); }

        public static Int32 ToInt32(Byte[] buffer, Int32 offset)
        {
            // Marshal.SizeOf gives 4 here, and Array.Copy throws if fewer than 4 bytes follow
            // offset. Example: bytes 00 00 01 02 become 02 01 00 00 after the reverse and read as
            // 258.
            Byte[] output = new Byte[Marshal.SizeOf(typeof(Int32))];
            Array.Copy(buffer, offset, output, 0, output.Length);
            Array.Reverse(output);
            return System.BitConverter.ToInt32(output, 0);
        }

        #region - Unsigned Integers -

        public static UInt16 ToUInt16(Byte[] buffer) { return ToUInt16(buffer, 0); }

        public static UInt16 ToUInt16(Byte[] buffer, Int32 offset)
        {
            Byte[] output = new Byte[Marshal.SizeOf(typeof(UInt16))];
            Array.Copy(buffer, offset, output, 0, output.Length);
            Array.Reverse(output);
            return BitConverter.ToUInt16(output, 0);
        }

        #endregion

        #region - Integers -

        public static Int16 ToInt16(Byte[] buffer) { return ToInt16(buffer, 0); }

        public static Int16 ToInt16(Byte[] buffer, Int32 offset)
        {
            Byte[] output = new Byte[Marshal.SizeOf(typeof(Int16))];
            Array.Copy(buffer, offset, output, 0, output.Length);
            Array.Reverse(output);
            return BitConverter.ToInt16(output, 0);
        }

        #endregion

        #region - Floating Points -

        public static Single ToSingle(Byte[] buffer) { return ToSingle(buffer, 0); }

        public static Single ToSingle(Byte[] buffer, Int32 offset)
        {
            Byte[] output = new Byte[Marshal.SizeOf(typeof(Single))];
            Array.Copy(buffer, offset, output, 0, output.Length);
            Array.Reverse(output);
            return BitConverter.ToSingle(output, 0);
        }

        public static Double ToDouble(Byte[] buffer) { return ToDouble(buffer, 0); }

        public static Double ToDouble(Byte[] buffer, Int32 offset)
        {
            // All 8 bytes are reversed as a block, so the sign and exponent byte at buffer[offset]
            // ends up last, where BitConverter expects it on a little-endian host.
            Byte[] output = new Byte[Marshal.SizeOf(typeof(Double))];
            Array.Copy(buffer, offset, output, 0, output.Length);
            Array.Reverse(output);
            return BitConverter.ToDouble(output, 0);
        }

        #endregion
    }
}
