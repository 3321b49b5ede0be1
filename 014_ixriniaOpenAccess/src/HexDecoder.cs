using System;
using System.Text;
using ixrinia.Utilities;

namespace ixrinia.OpenAccess
{
    public static class HexDecoder
    {
        #region Constants

        private const ushort SO = 0x0E;
        private const ushort SI = 0x0F;
        private const string HexSO = "0E";
        private const string HexSI = "0F";
        private const char MARKER = '\uFFFF';
        private const char MARKER_END = '\uFFFE';

        #endregion

        #region Public Methods

        #region HexEncode
        public static string HexEncode(this string value, DbcsType dbcsType, int codePage)
        {
            if (String.IsNullOrEmpty(value))
            {
                return String.Empty;
            }

            var hexEncoding = new StringBuilder();
            // With DbcsType.On the text starts inside a double-byte run, but no leading 0E is
            // written; any other type starts single-byte.
            var state = (dbcsType == DbcsType.On);

            // The unchecked cast means a code page above 32767 wraps to a negative short instead
            // of throwing.
            var ccsid = EBCDICTranscoders.Instance.Transcoder(unchecked((short)codePage));
            var length = value.Length;
            for (var i = 0; i < length; i++)
            {
                var codePoint = Convert.ToUInt16(value[i]);
                if (codePoint == MARKER)
                {
                    state = true;
                    hexEncoding.Append(HexSO);
                    continue;
                }

                if (codePoint == MARKER_END)
                {
                    state = false;
                    hexEncoding.Append(HexSI);
                    continue;
                }

                bool undefined = false;
                var inCodePage = ccsid.UtoE(codePoint, ref undefined);
                // Characters the code page cannot represent are dropped before the shift state is
                // touched, so they never cause a stray 0E or 0F.
                if (undefined)
                {
                    continue;
                }

                if (DBCS.IsDBCSCharacter(codePage, (char)codePoint))
                {
                    if (!state)
                    {
                        hexEncoding.Append(HexSO);
                        state = true;
                    }
                }
                else if (state)
                {
                    hexEncoding.Append(HexSI);
                    state = false;
                }

                // A single-byte result 0xC1 is written as "C1"; a double-byte result 0x4481 after
                // single-byte text gets "0E" from the step above and then "4481" here.
                hexEncoding.Append(state
                    ? String.Format("{0:X4}", inCodePage)
                    : String.Format("{0:X2}", inCodePage));
            }

            return hexEncoding.ToString();
        }
        #endregion

        #region HexDecode
        public static string HexDecode(this string value, DbcsType dbcsType, int codePage)
        {
            if (String.IsNullOrEmpty(value))
            {
                return String.Empty;
            }

            var sb = new StringBuilder();
            var state = (dbcsType == DbcsType.On);

            var ccsid = EBCDICTranscoders.Instance.Transcoder(unchecked((short)codePage));
            var length = value.Length;
            // Two hex digits are read per step; an odd trailing digit is ignored because the loop
            // stops before it.
            for (var i = 0; i < length - 1; i += 2)
            {
                var codePoint = Convert.ToUInt16(value.Substring(i, 2), 16);

                if (codePoint == SO)
                {
                    sb.Append(MARKER);
                    state = true;
                    continue;
                }

                if (codePoint == SI)
                {
                    sb.Append(MARKER_END);
                    state = false;
                    continue;
                }

                // Inside a run the next pair is the trailing byte, so "4481" becomes 0x4481 before
                // lookup. A lead byte with no trailing pair ends decoding. For example "0E44810F"
                // yields the start marker, one character, then the end marker.
                if (state)
                {
                    i += 2;
                    if (i >= length - 1)
                    {
                        break;
                    }

                    var secondaryByteHex = Convert.ToUInt16(value.Substring(i, 2), 16);
                    codePoint = (ushort)((codePoint << 8) | secondaryByteHex);
                }

                bool undefined = false;
                var inCodePage = ccsid.EtoU(codePoint, ref undefined);
                if (undefined)
                {
                    continue;
                }

                sb.Append((char)inCodePage);
            }

            return sb.ToString();
        }
        #endregion

        #endregion
    }
}
