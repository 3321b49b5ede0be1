/*
 * Extension methods that format TCP traffic for an ILogger: one trace line per call with its
 * return code, and a hex dump of payload bytes. The dump shows each 16-byte row three ways, as
 * hex, as the bytes read directly as characters, and as characters after EBCDIC-to-Unicode
 * transcoding, in fixed columns so that rows line up.
 */
namespace ixrinia.Communications
{
    using System;
    using System.Text;
    using static global::System.Math;

    using ixrinia.Utilities;
    using ixrinia.Utilities.Logging;

    /// <summary>
    /// Defines the <see cref="Trace" />.
    /// </summary>
    public static class Trace
    {
        /// <summary>
        /// The TraceAPI.
        /// </summary>
        /// <param name="logger">The logger<see cref="ILogger"/>.</param>
        /// <param name="name">The name<see cref="string"/>.</param>
        /// <param name="rc">The rc<see cref="int"/>.</param>
        public static void TraceAPI(this ILogger logger, string name, int rc)
        {
            // The code appears in decimal and then in hex, e.g. name 'recv' with rc 255 gives
            // 'TCP/IP recv (rc = 255(0xFF))'.
            logger.Trace("TCP/IP {0} (rc = {1}(0x{1:X}))", name, rc);
        }

        /// <summary>
        /// The TraceDebugHex.
        /// </summary>
        /// <param name="logger">The logger<see cref="ILogger"/>.</param>
        /// <param name="buffer">The buffer<see cref="byte[]"/>.</param>
        /// <param name="length">The length<see cref="int"/>.</param>
        /// <param name="send">The send<see cref="bool"/>.</param>
        public static void TraceDebugHex(this ILogger logger, byte[] buffer, int length, bool send)
        {
            // An empty prefix adds nothing, so the first line starts directly with the SEND or
            // RECV header.
            TraceDebugHex(logger, string.Empty, buffer, length, send);
        }

        /// <summary>
        /// The TraceDebugHex.
        /// </summary>
        /// <param name="logger">The logger<see cref="ILogger"/>.</param>
        /// <param name="prefix">The prefix<see cref="string"/>.</param>
        /// <param name="buffer">The buffer<see cref="byte[]"/>.</param>
        /// <param name="length">The length<see cref="int"/>.</param>
        /// <param name="send">The send<see cref="bool"/>.</param>
        public static void TraceDebugHex(this ILogger logger, string prefix, byte[] buffer, int length, bool send)
        {
            // All formatting is skipped when trace is disabled, since the dump builds several
            // strings for each byte.
            if (!logger.IsEnabled(LogLevel.Trace))
            {
                return;
            }

            // A length past the end of the buffer is clamped, e.g. 100 on a 40-byte buffer dumps
            // 40 bytes; a length of 0 writes nothing.
            length = Min(buffer.Length, length);

            if (length == 0)
            {
                return;
            }

            var outputString = new StringBuilder();

            // Fetched once per dump and used only for the third column.
            var transcoder = EBCDICTranscoders.Instance.Transcoder(37);
            if (!string.IsNullOrEmpty(prefix))
            {
                outputString.Append(prefix + " ");
            }

            // The byte count is padded to four digits, e.g. 20 becomes 'SEND (0020) ==> ', which
            // is 16 characters wide.
            outputString.Append(
                send ? $"SEND ({length:0000}) ==> " : $"RECV ({length:0000}) <== ");

            int count = 0;
            while (count < length)
            {
                const int bytesPerLine = 16;
                var hexChars = new StringBuilder(bytesPerLine + 34);
                var ebcdicChars = new StringBuilder(bytesPerLine);
                var utf16Chars = new StringBuilder(bytesPerLine);
                // Each pass of the outer loop takes up to 16 bytes, and count carries over between
                // passes, so 20 bytes give one row of 16 and one of 4.
                for (int index = 0; count < length && index < bytesPerLine; count++, index++)
                {
                    string hexString = $"{buffer[count]:X2}";
                    hexChars.Append(hexString);
                    hexChars.Append(' ');
                    // An extra space after the eighth byte splits the hex into two groups of
                    // eight, so a full row of hex is 49 characters.
                    if (index == 7)
                    {
                        hexChars.Append(' ');
                    }

                    byte ebcdicChar = buffer[count];
                    // Casting a byte to char maps 0 to 255 onto the same code point, which gives
                    // the second column.
                    char ch = (char)buffer[count];
                    utf16Chars.Append(DebugSingleton.GetPrintableCharacter(ch));
                    // The validity flag is not used; whatever value comes back is shown.
                    ushort unicodeValue = transcoder.EtoU(ebcdicChar, out bool validTranscoding);
                    ebcdicChars.Append(DebugSingleton.GetPrintableCharacter((char)unicodeValue));
                }

                outputString.Append(hexChars);
                // Pads to column 75 so the character columns start at the same place on every row;
                // a long prefix can push the first row past 75, and then no padding is added.
                while (outputString.Length < 75)
                {
                    outputString.Append(' ');
                }

                outputString.Append(utf16Chars);
                // The second column is 16 wide plus a 2-space gap, so the third column starts at
                // 93.
                while (outputString.Length < 75 + 16 + 2)
                {
                    outputString.Append(' ');
                }

                outputString.Append(ebcdicChars);
                logger.Trace("{0}", outputString.ToString());
                // Continuation rows start with 16 spaces, the width of the SEND or RECV header, so
                // their hex lines up with the first row when no prefix is given.
                outputString = new StringBuilder("                ");
            }
        }
    }
}
