namespace ixrinia.Communications
{
    /// <summary>
    /// Converts between screen buffer addresses and their two-byte encoded form.
    /// </summary>
    public static class IBM3270CodeTable
    {
        /// <summary>
        /// Indexed by a 6-bit value (0-63). Every entry has bit 6 or bit 7 set, which is what makes
        /// Decode take the 6-bit path.
        /// </summary>
        private static readonly byte[] CodeTable =
        {
            0x40, 0xC1, 0xC2, 0xC3, 0xC4, 0xC5, 0xC6, 0xC7,
            0xC8, 0xC9, 0x4A, 0x4B, 0x4C, 0x4D, 0x4E, 0x4F,
            0x50, 0xD1, 0xD2, 0xD3, 0xD4, 0xD5, 0xD6, 0xD7,
            0xD8, 0xD9, 0x5A, 0x5B, 0x5C, 0x5D, 0x5E, 0x5F,
            0x60, 0x61, 0xE2, 0xE3, 0xE4, 0xE5, 0xE6, 0xE7,
            0xE8, 0xE9, 0x6A, 0x6B, 0x6C, 0x6D, 0x6E, 0x6F,
            0xF0, 0xF1, 0xF2, 0xF3, 0xF4, 0xF5, 0xF6, 0xF7,
            0xF8, 0xF9, 0x7A, 0x7B, 0x7C, 0x7D, 0x7E, 0x7F
        };
        // Codes Used in Lower Bytes: X'40', X'5C', X'6C', X'7D', X'50', X'60', X'4D', X'7E', X'4D', X'7A' thru X'7F', X'E2' thru X'E9',
        //                            X'F0' thru, and X'F9', X'C1' thru X'C9', X'4A' thru X'4F', X'D1' thru X'D9', X'5A' thru X'5F', X'61', X'6A' thru X'6F'
        // Codes Used in Upper Bytes: 01, 10, 11

        /// <summary>
        /// Decode a pair of bytes of buffer address into a decoded address and return the address
        /// </summary>
        /// <param name="c1">First Byte</param>
        /// <param name="c2">Second Byte</param>
        /// <returns>Decoded Buffer Address</returns>
        public static int Decode(byte c1, byte c2)
        {
            // When c1 has either top bit set, each byte carries 6 bits: (0xC1,0xE4) gives
            // (1<<6)|36 = 100. Otherwise c1 carries 6 bits and c2 a full 8: (0x13,0x88) gives
            // (19<<8)|136 = 5000.
            return ((c1 & 0xc0) != 0) ? ((c1 & 0x3f) << 6) | (c2 & 0x3f) : ((c1 & 0x3f) << 8) | c2;
        }

        /// <summary>
        /// Encode a 12-bit buffer address into a character pair and return the
        /// character pair
        /// </summary>
        /// <param name="addr">Buffer Address to Encode</param>
        /// <returns>Encoded pair of bytes to return</returns>
        public static byte[] Encode(int addr)
        {
            // Addresses above 4095 do not fit in two 6-bit halves, so they use the raw form: 5000
            // gives 0x13,0x88. Bits above 13 are masked away.
            if (addr > 0xfff)
            {
                return new[] { (byte)((addr >> 8) & 0x3f), (byte)(addr & 0xff) };
            }
            // 100 gives table entries 1 and 36. The masks keep both indices within 0-63.
            return new[] { CodeTable[(addr >> 6) & 0x3f], CodeTable[addr & 0x3f] };
        }
    }
}
