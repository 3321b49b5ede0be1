using System;

namespace ixrinia.Repository
{
    /// <summary>
    /// Hexadecimal text as the stored rule records write their flags.
    /// </summary>
    public static class HexEncoding
    {
        /// <summary>
        /// True for 0-9, A-F and a-f.
        /// </summary>
        public static bool IsHexDigit(char c) => Uri.IsHexDigit(c);
    }
}
