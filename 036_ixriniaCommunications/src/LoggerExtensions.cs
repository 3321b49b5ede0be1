/*
 * Adds debug and trace helpers to ILogger for return codes and data dumps. DebugHex and
 * TraceCSharpByteArray check the log level first, so data is formatted only when the line will be
 * written. The byte-array DebugHex overloads all forward to the form that takes a prefix and an
 * offset, filling in an empty prefix and offset 0. The lines they produce come from
 * LogFormatHelper.
 */
using System;
using System.Text;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public static class LoggerExtensions
    {
        public static void DebugAPI(this ILogger logger, string name, int rc)
        {
            // The code is shown in decimal and then in hex, for example rc 10 gives "rc =
            // 10(0xA)".
            logger.Debug("TCP/IP {0} (rc = {1}(0x{1:X}))", name, rc);
        }

        public static void DebugHex(this ILogger logger, string text, bool send)
        {
            if (!logger.IsEnabled(LogLevel.Debug))
            {
                return;
            }

            var lines = LogFormatHelper.FormatData(text, send);
            lines.ForEach(line =>
            {
                logger.Debug("{0}", line);
            });
        }

        public static void DebugHex(this ILogger logger, byte[] buffer, int length, bool send)
        {
            DebugHex(logger, string.Empty, buffer, 0, length, send);
        }

        public static void DebugHex(this ILogger logger, byte[] buffer, int offset, int length, bool send)
        {
            DebugHex(logger, string.Empty, buffer, offset, length, send);
        }

        public static void DebugHex(this ILogger logger, string prefix, byte[] buffer, int length, bool send)
        {
            DebugHex(logger, prefix, buffer, 0, length, send);
        }

        /// <summary>
        /// Each line returned by FormatBinary is logged as its own Debug entry through a "{0}"
        /// template, so the line text is not itself read as a format string.
        /// </summary>
        public static void DebugHex(this ILogger logger, string prefix, byte[] buffer, int offset, int length, bool send)
        {
            if (!logger.IsEnabled(LogLevel.Debug))
            {
                return;
            }

            var lines = LogFormatHelper.FormatBinary(buffer, offset, length, send, prefix);

            lines.ForEach(line =>
            {
                logger.Debug("{0}", line);
            });
        }

        /// <summary>
        /// Creates a trace message for binary data.
        /// <code>
        /// SEND (0000) ==> var data = new byte[] { ... }
        /// RECV (0000) &lt;== var data = new byte[] { ... }
        /// </code>
        /// Useful for tracing sessions specifically.
        /// </summary>
        public static void TraceCSharpByteArray(this ILogger logger, string prefix, byte[] buffer, int length, bool send)
        {
            if (!logger.IsEnabled(LogLevel.Trace))
            {
                return;
            }

            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(prefix))
            {
                sb.Append(prefix + " ");
            }
            // The length is padded to four digits, so 5 bytes give "SEND (0005) ==> " or "RECV
            // (0005) <== ".
            sb.Append(send ? $"SEND ({length:0000}) ==> " : $"RECV ({length:0000}) <== ");
            sb.Append(ToCSharpByteArrayDefinition(buffer, length));

            logger.Trace(sb.ToString());
        }

        /// <summary>
        /// Writes 16 bytes per line as "0xAB," items separated by spaces, and the remainder goes on
        /// a final shorter line. For example, length 20 with offset 0 gives one line of 16 bytes
        /// and one of 4. The length counts from the start of the array, so bytes are read from
        /// offset up to length. A length beyond the array throws. With escapeCurlyBrackets, the
        /// default used above, the braces are written doubled, which is the composite-format escape
        /// for a single brace.
        /// </summary>
        private static string ToCSharpByteArrayDefinition(byte[] data, int? dataLength = default(int?), int offset = 0, bool escapeCurlyBrackets = true)
        {
            int length = dataLength ?? data.Length;

            if (length > data.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            var builder = new StringBuilder();
            builder.Append("var data = new byte[]");
            builder.AppendLine(escapeCurlyBrackets ? " {{" : " {");

            Action<StringBuilder, int, int> addByteCodeLine = (innerStringBuilder, index, lineLength) =>
            {
                for (int i = 0; i < lineLength; ++i)
                {
                    if (i > 0)
                    {
                        innerStringBuilder.Append(" ");
                    }
                    innerStringBuilder.Append($"0x{data[index + i]:X2},");
                }
                innerStringBuilder.AppendLine();
            };

            int bytesPerLine;
            int line = 0;
            for (line = 0; line < (length - offset) / 16; ++line)
            {
                const int bytesPerLine16 = 16;
                addByteCodeLine(builder, offset + (line * bytesPerLine16), bytesPerLine16);
            }

            if ((bytesPerLine = (length - offset) % 16) > 0)
            {
                addByteCodeLine(builder, offset + (line * 16), bytesPerLine);
            }

            builder.Append(escapeCurlyBrackets ? "}}" : "}");
            return builder.ToString();
        }
    }
}
