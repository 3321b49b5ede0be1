/*
 * Converts text between host EBCDIC code pages and Unicode, one code at a time or whole byte
 * arrays. EBCDICTranscoders is a singleton front: each static call corrects the CCSID through
 * CodePage, fetches or builds the cached EBCDICTranscoder for it, and throws when that transcoder
 * has no encoding. EBCDICTranscoder builds a 256-entry single-byte table from a .NET Encoding when
 * it is created. Double-byte codes are converted on demand by encoding shift-out, two bytes and
 * shift-in, and the Unicode-to-host results are cached. ToBytes and ToString track the shift state
 * so that runs of double-byte characters are bracketed by shift-out and shift-in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Converts between host EBCDIC CCSIDs and Unicode. One <see cref="EBCDICTranscoder"/> per
    /// CCSID is built on first use; CCSIDs that <see cref="CodePage"/> lists under another number
    /// are corrected first (for example 5035 to 939), and 13488 is UCS-2.
    /// </summary>
    public class EBCDICTranscoders
    {
        public static EBCDICTranscoders Instance { get; } = new EBCDICTranscoders();

        /// <summary>
        /// Keyed by the corrected code page, so CCSIDs that correct to the same number share one
        /// transcoder. Invalid transcoders are cached as well, so a CCSID with no encoding is not
        /// looked up again.
        /// </summary>
        private readonly ConcurrentDictionary<int, EBCDICTranscoder> m_Transcoders = new ConcurrentDictionary<int, EBCDICTranscoder>();

        private EBCDICTranscoders()
        {
        }

        /// <summary>
        /// The transcoder of the CCSID; throws <see cref="ApplicationException"/> when there is
        /// none.
        /// </summary>
        public EBCDICTranscoder Transcoder(short ccsid)
        {
            var transcoder = TryGetTranscoder(ccsid);
            if (transcoder == null)
            {
                // The cast to ushort shows CCSIDs above 32767 as positive numbers instead of
                // negative shorts.
                throw new ApplicationException($"No transcoder for CCSID {(ushort)ccsid}.");
            }

            return transcoder;
        }

        private EBCDICTranscoder TryGetTranscoder(short ccsid)
        {
            // The unchecked cast lets CCSIDs above 32767, which arrive as negative shorts, be
            // corrected as their unsigned value.
            var codePage = CodePage.GetCorrectedECP(unchecked((ushort)ccsid));
            var transcoder = m_Transcoders.GetOrAdd(codePage, EBCDICTranscoder.Create);
            return transcoder.IsValid ? transcoder : null;
        }

        public static bool HasTranscoder(short ccsid)
        {
            return Instance.TryGetTranscoder(ccsid) != null;
        }

        public static byte[] ToBytes(short ccsid, string text)
        {
            return Instance.Transcoder(ccsid).ToBytes(text);
        }

        public static string ToString(short ccsid, byte[] data)
        {
            // A null array gives an empty string instead of throwing.
            return data == null ? string.Empty : ToString(ccsid, data, 0, data.Length);
        }

        public static string ToString(short ccsid, byte[] data, int start, int length)
        {
            return Instance.Transcoder(ccsid).ToString(data, start, length);
        }

        /// <summary>
        /// The invalid flag is dropped; an unmapped code still comes back as UnicodeSubstitute.
        /// </summary>
        public static ushort EtoU(short ccsid, ushort ebcdic)
        {
            var invalid = false;
            return EtoU(ccsid, ebcdic, ref invalid);
        }

        /// <summary>
        /// <paramref name="invalid"/> is set when the code has no Unicode character.
        /// </summary>
        public static ushort EtoU(short ccsid, ushort ebcdic, ref bool invalid)
        {
            return Instance.Transcoder(ccsid).EtoU(ebcdic, ref invalid);
        }

        public static ushort UtoE(short ccsid, ushort unicode)
        {
            var invalid = false;
            return UtoE(ccsid, unicode, ref invalid);
        }

        /// <summary>
        /// <paramref name="invalid"/> is set when the character has no code in the CCSID.
        /// </summary>
        public static ushort UtoE(short ccsid, ushort unicode, ref bool invalid)
        {
            return Instance.Transcoder(ccsid).UtoE(unicode, ref invalid);
        }

        /// <summary>
        /// The flag is cleared first because the ref overload only ever sets it to true.
        /// </summary>
        public static ushort UtoE(short ccsid, char unicode, out bool unsupported)
        {
            unsupported = false;
            return UtoE(ccsid, unicode, ref unsupported);
        }
    }

    /// <summary>
    /// The conversion tables of one EBCDIC CCSID. Codes up to 0xFF are single-byte; a larger
    /// code is a double-byte character (the two bytes between shift-out and shift-in).
    /// </summary>
    public class EBCDICTranscoder
    {
        public const byte ShiftOut = 0x0E;
        public const byte ShiftIn = 0x0F;
        /// <summary>
        /// Returned for a Unicode character that has no host code.
        /// </summary>
        public const ushort Substitute = 0x3F;
        /// <summary>
        /// Returned for a host code that has no Unicode character.
        /// </summary>
        public const ushort UnicodeSubstitute = 0x1A;

        /// <summary>
        /// .NET code page of each CCSID whose number differs.
        /// </summary>
        private static readonly Dictionary<int, int> s_CodePages = new Dictionary<int, int>
        {
            { 273, 20273 }, { 277, 20277 }, { 278, 20278 }, { 280, 20280 }, { 284, 20284 }, { 285, 20285 },
            { 290, 20290 }, { 297, 20297 }, { 420, 20420 }, { 423, 20423 }, { 424, 20424 }, { 838, 20838 },
            { 871, 20871 }, { 880, 20880 }, { 905, 20905 }, { 924, 20924 }, { 1025, 21025 },
            { 930, 50930 }, { 931, 50931 }, { 933, 50933 }, { 935, 50935 }, { 937, 50937 }, { 939, 50939 },
            { 1364, 50933 }, { 1371, 50937 }, { 1388, 50935 }, { 1390, 50930 }, { 1399, 50939 },
        };

        private readonly Encoding m_Encoding;
        private readonly bool m_Unicode;
        private readonly bool m_Dbcs;
        private readonly ushort[] m_EtoU = new ushort[256];
        /// <summary>
        /// Tells a real mapping to U+0000 apart from an unmapped byte, since both leave m_EtoU at
        /// zero.
        /// </summary>
        private readonly bool[] m_Mapped = new bool[256];
        private readonly Dictionary<char, byte> m_UtoE = new Dictionary<char, byte>();
        /// <summary>
        /// Concurrent because the shared transcoder can be called from several threads. A value of
        /// 0 records that the character has no double-byte code.
        /// </summary>
        private readonly ConcurrentDictionary<char, ushort> m_DbcsUtoE = new ConcurrentDictionary<char, ushort>();

        private EBCDICTranscoder(int ccsid, Encoding encoding, bool unicode)
        {
            Ccsid = ccsid;
            m_Encoding = encoding;
            m_Unicode = unicode;
            // This is set even when the encoding is null, so IsDbcs still reflects the CCSID.
            m_Dbcs = CodePage.IsDbcsECP(ccsid);
            if (encoding == null)
            {
                return;
            }

            var single = new byte[1];
            for (int b = 0; b < 256; b++)
            {
                // On a double-byte CCSID, shift-out and shift-in stay unmapped, so EtoU marks them
                // invalid.
                if (m_Dbcs && (b == ShiftOut || b == ShiftIn))
                {
                    continue;
                }

                single[0] = (byte)b;
                var text = encoding.GetString(single);
                // A byte is skipped when the encoding yields several characters, the replacement
                // character, or '?' from any byte but 0x6F. This keeps the encoding's fallback
                // output from being taken as a real mapping.
                if (text.Length != 1 || text[0] == '\uFFFD' || (text[0] == '?' && b != 0x6F))
                {
                    continue;
                }

                m_EtoU[b] = text[0];
                m_Mapped[b] = true;
                // When several bytes decode to the same character, the lowest byte wins the
                // reverse mapping.
                if (!m_UtoE.ContainsKey(text[0]))
                {
                    m_UtoE[text[0]] = (byte)b;
                }
            }
        }

        internal static EBCDICTranscoder Create(int ccsid)
        {
            if (ccsid == CodePage.CP_EUCP)
            {
                // Big-endian UTF-16 is used, and the unicode flag makes EtoU and UtoE pass codes
                // through unchanged.
                return new EBCDICTranscoder(ccsid, Encoding.BigEndianUnicode, true);
            }

            if (!CodePage.IsECP(ccsid))
            {
                // A null encoding makes the transcoder invalid, so TryGetTranscoder returns null
                // for it.
                return new EBCDICTranscoder(ccsid, null, false);
            }

            Encoding encoding;
            try
            {
                // Either the mapped .NET code page or the CCSID number itself is used. If it
                // cannot be loaded, the transcoder is still created but is invalid.
                encoding = Encoding.GetEncoding(s_CodePages.TryGetValue(ccsid, out var codePage) ? codePage : ccsid);
            }
            catch (Exception ex) when (ex is NotSupportedException || ex is ArgumentException)
            {
                encoding = null;
            }

            return new EBCDICTranscoder(ccsid, encoding, false);
        }

        public int Ccsid { get; }

        public bool IsValid => m_Encoding != null;

        public bool IsDbcs => m_Dbcs;

        /// <summary>
        /// The Unicode character of a single-byte code; <paramref name="hadMapping"/> tells
        /// whether the code has one.
        /// </summary>
        public ushort EtoU(byte ebcdic, out bool hadMapping)
        {
            var invalid = false;
            var unicode = EtoU(ebcdic, ref invalid);
            hadMapping = !invalid;
            return unicode;
        }

        /// <summary>
        /// Codes up to 0xFF come from the table. Larger codes are decoded only on a double-byte
        /// CCSID, as the four bytes shift-out, high byte, low byte and shift-in; for example,
        /// 0x4481 is sent as 0x0E 0x44 0x81 0x0F. Everything else sets invalid and returns
        /// UnicodeSubstitute.
        /// </summary>
        public ushort EtoU(ushort ebcdic, ref bool invalid)
        {
            if (m_Unicode)
            {
                return ebcdic;
            }

            if (ebcdic <= 0xFF)
            {
                if (m_Mapped[ebcdic])
                {
                    return m_EtoU[ebcdic];
                }

                invalid = true;
                return UnicodeSubstitute;
            }

            if (m_Dbcs)
            {
                var text = m_Encoding.GetString(new[] { ShiftOut, (byte)(ebcdic >> 8), (byte)ebcdic, ShiftIn });
                if (text.Length == 1 && text[0] != '\uFFFD')
                {
                    return text[0];
                }
            }

            invalid = true;
            return UnicodeSubstitute;
        }

        public ushort UtoE(ushort unicode, ref bool invalid)
        {
            if (m_Unicode)
            {
                return unicode;
            }

            // The single-byte table is checked first, so a character with both a single-byte and a
            // double-byte code always gets the single byte.
            if (m_UtoE.TryGetValue((char)unicode, out var ebcdic))
            {
                return ebcdic;
            }

            if (m_Dbcs)
            {
                var code = m_DbcsUtoE.GetOrAdd((char)unicode, DbcsCode);
                if (code != 0)
                {
                    return code;
                }
            }

            invalid = true;
            return Substitute;
        }

        private ushort DbcsCode(char unicode)
        {
            var bytes = m_Encoding.GetBytes(new[] { unicode });
            // The result counts only when the encoder emits exactly shift-out, two bytes and
            // shift-in. For example, 0x0E 0x44 0x81 0x0F gives 0x4481; any other shape gives 0.
            return bytes.Length == 4 && bytes[0] == ShiftOut && bytes[3] == ShiftIn
                ? (ushort)((bytes[1] << 8) | bytes[2])
                : (ushort)0;
        }

        /// <summary>
        /// The text of the codes, one code per character.
        /// </summary>
        public string ConvertEtoU(ushort[] codes, int length)
        {
            var builder = new StringBuilder(length);
            // The loop stops at whichever is shorter, the length or the array.
            for (int i = 0; i < length && i < codes.Length; i++)
            {
                var invalid = false;
                builder.Append((char)EtoU(codes[i], ref invalid));
            }

            return builder.ToString();
        }

        /// <summary>
        /// The host bytes of the text; double-byte characters are enclosed in shift-out and
        /// shift-in.
        /// </summary>
        public byte[] ToBytes(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new byte[0];
            }

            if (m_Unicode)
            {
                return m_Encoding.GetBytes(text);
            }

            var bytes = new List<byte>(text.Length);
            var shifted = false;
            foreach (var ch in text)
            {
                var invalid = false;
                // An unmappable character becomes Substitute, which is a single byte and so closes
                // any open shift.
                var code = UtoE(ch, ref invalid);
                // For example, with X a double-byte character, "aXb" becomes a, shift-out, X high
                // byte, X low byte, shift-in, b.
                if (code > 0xFF)
                {
                    if (!shifted)
                    {
                        bytes.Add(ShiftOut);
                        shifted = true;
                    }

                    bytes.Add((byte)(code >> 8));
                    bytes.Add((byte)code);
                }
                else
                {
                    if (shifted)
                    {
                        bytes.Add(ShiftIn);
                        shifted = false;
                    }

                    bytes.Add((byte)code);
                }
            }

            // This closes a double-byte run that reaches the end of the text.
            if (shifted)
            {
                bytes.Add(ShiftIn);
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// The text of host bytes; on a double-byte CCSID, shift-out and shift-in switch between
        /// single and double bytes.
        /// </summary>
        public string ToString(byte[] data, int start, int length)
        {
            if (data == null || length <= 0)
            {
                return string.Empty;
            }

            // The end is clamped to the array length; start itself is used as given.
            var end = Math.Min(data.Length, start + length);
            if (m_Unicode)
            {
                return m_Encoding.GetString(data, start, end - start);
            }

            var builder = new StringBuilder(end - start);
            var shifted = false;
            for (int i = start; i < end; i++)
            {
                var b = data[i];
                var invalid = false;
                if (m_Dbcs && b == ShiftOut)
                {
                    shifted = true;
                }
                else if (m_Dbcs && b == ShiftIn)
                {
                    shifted = false;
                }
                else if (shifted && i + 1 < end)
                {
                    builder.Append((char)EtoU((ushort)((b << 8) | data[i + 1]), ref invalid));
                    i++;
                }
                else
                {
                    builder.Append((char)EtoU(b, ref invalid));
                }
            }

            return builder.ToString();
        }

        public override string ToString()
        {
            return $"CCSID {Ccsid}";
        }
    }
}
