/*
 * Converts between integer buffer addresses and two-byte address codes, using a 64-entry table for
 * the 12-bit form and plain binary bytes above 4095.
 */
namespace ixrinia.Communications
{
    public static class IBM3270CodeTable
    {
        private static readonly byte[] CodeTable = new byte[]
        {
                0x40, 0xc1, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7,
                0xc8, 0xc9, 0x4a, 0x4b, 0x4c, 0x4d, 0x4e, 0x4f,
                0x50, 0xd1, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7,
                0xd8, 0xd9, 0x5a, 0x5b, 0x5c, 0x5d, 0x5e, 0x5f,
                0x60, 0x61, 0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7,
                0xe8, 0xe9, 0x6a, 0x6b, 0x6c, 0x6d, 0x6e, 0x6f,
                0xf0, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7,
                0xf8, 0xf9, 0x7a, 0x7b, 0x7c, 0x7d, 0x7e, 0x7f,
        };

        public static int Decode(byte c1, byte c2)
        {
            // The top two bits of the first byte pick the form. Encode's binary form masks the
            // first byte with 0x3f, keeping them clear. Example: Encode(5000) yields 0x13, 0x88,
            // and Decode gives (0x13<<8)|0x88 = 5000.
            if ((c1 & 0xc0) != 0)
                return ((c1 & 0x3f) << 6) | (c2 & 0x3f);
            else
                return ((c1 & 0x3f) << 8) | c2;
        }

        public static byte[] Encode(int addr)
        {
            if (addr > 4095)
                return new byte[] { (byte)((addr >> 8) & 0x3f), (byte)(addr & 0xff) };
            else
                return new byte[] { CodeTable[(addr >> 6) & 0x3f], CodeTable[addr & 0x3f] };
        }
    }
}
