/*
 * Tests the as400recio code (imported as R) against an in-process DDM host, and tests its data
 * conversions. DdmHost accepts one connection and answers each request frame by the code point of
 * its first object. It keeps a record cursor that key reads, next/previous reads and end-of-file
 * requests move. NewSystem builds an R.AS400 aimed at that port with user tester and CCSID 37. The
 * other tests need no host: they build formats, fields and path names and compare byte images
 * given as hex through Hex, Packed and Of.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Utilities.Logging;
using Xunit;
using R = as400recio;

namespace ixrinia.Tests
{
    public class As400RecioTests
    {
        /// <summary>
        /// Code page 37 is EBCDIC, matching the CCSID NewSystem sets, so host and client texts
        /// encode alike.
        /// </summary>
        private static readonly Encoding Ebcdic = Encoding.GetEncoding(37);

        /// <summary>
        /// Two hex digits per byte. An odd trailing digit is dropped by the integer division.
        /// </summary>
        private static byte[] Hex(string hex) =>
            Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        /// <summary>
        /// 0x40 is the EBCDIC blank, used to pad the NAME field of the host's records.
        /// </summary>
        private static string Blanks(int count) => string.Concat(Enumerable.Repeat("40", count));

        private static R.CByteArray Bytes(int size)
        {
            var bytes = new R.CByteArray();
            bytes.SetSize(size);
            return bytes;
        }

        /// <summary>
        /// Only the first GetSize() bytes of the backing array are taken, so the comparison sees
        /// the logical contents.
        /// </summary>
        private static byte[] Of(R.CByteArray bytes) => bytes.GetData().Take(bytes.GetSize()).ToArray();

        /// <summary>
        /// A DDM host stand-in on a free loopback port serving one keyed file, CUSTOMER, whose
        /// records (zoned CUSTNO key, NAME, packed BALANCE, then the relative record number) are
        /// written out in host bytes. It answers the attribute and security exchange, S38OPEN,
        /// S38GETK (equal, or greater with type 0x0D), S38GET (next, or previous with type 0x04),
        /// S38FEOD and S38CLOSE; a missing key gets CPF5006.
        /// </summary>
        internal sealed class DdmHost : IDisposable
        {
            /// <summary>
            /// 5 zoned key bytes + 20 NAME bytes + 4 packed BALANCE bytes (7 digits, (7+1)/2 = 4) =
            /// 29. This is the format the keyed-file test declares. Each stored record adds 4 bytes
            /// for its relative record number, hence the increment of 33 in the open feedback.
            /// </summary>
            private const int RecordLength = 29;
            private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// The first record is the one read back as key 42, ACME, balance 1234.50 and record
            /// number 7. The second follows it in key order and reads as ZENITH with balance -5.
            /// </summary>
            private readonly List<byte[]> m_Records = new List<byte[]>
            {
                Hex("F0F0F0F4F2" + "C1C3D4C5" + Blanks(16) + "0123450F" + "00000007"),
                Hex("F0F0F0F7F7" + "E9C5D5C9E3C8" + Blanks(14) + "0000500D" + "00000003"),
            };
            private readonly Task m_Session;
            /// <summary>
            /// -1 is before the first record and m_Records.Count after the last. Current turns any
            /// value outside 0..Count-1 into a not-found reply.
            /// </summary>
            private int m_Cursor = -1;

            public DdmHost()
            {
                m_Listener.Start();
                m_Session = Task.Run(Serve);
            }

            public int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            public string UserId { get; private set; }
            public bool Closed { get; private set; }

            public void Dispose()
            {
                m_Listener.Stop();
                // Stopping the listener ends the accept or session, and the wait is bounded to ten
                // seconds.
                m_Session.Wait(TimeSpan.FromSeconds(10));
            }

            private async Task Serve()
            {
                // Only one client is served. The loop ends when the client closes the connection
                // and Read returns null.
                using (var client = await m_Listener.AcceptTcpClientAsync())
                using (var stream = client.GetStream())
                {
                    byte[] request;
                    while ((request = Read(stream)) != null)
                    {
                        // Bytes 4 and 5 hold the correlation id, which every reply frame repeats.
                        byte[] reply = Answer(request, request[4] << 8 | request[5]);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }

            private static byte[] Read(Stream stream)
            {
                var header = new byte[6];
                if (!ReadFully(stream, header, 0, 6))
                {
                    return null;
                }
                // The first two bytes give the frame's full length, header included, so the rest
                // to read is that length minus the 6 bytes already read.
                var dss = new byte[header[0] << 8 | header[1]];
                header.CopyTo(dss, 0);
                return ReadFully(stream, dss, 6, dss.Length - 6) ? dss : null;
            }

            private static bool ReadFully(Stream stream, byte[] buffer, int offset, int count)
            {
                while (count > 0)
                {
                    int read = stream.Read(buffer, offset, count);
                    // A read of 0 means the peer closed the stream; a partial frame is then
                    // dropped.
                    if (read <= 0)
                    {
                        return false;
                    }
                    offset += read;
                    count -= read;
                }
                return true;
            }

            private byte[] Answer(byte[] request, int correlation)
            {
                // Bytes 8 and 9 are the first object's code point, in the layout Object builds: 6
                // header bytes, then a 4-byte length and code point.
                switch (request[8] << 8 | request[9])
                {
                    case 0x1041: // EXCSAT
                        return Object(correlation, false, 0x1443, new byte[0]);
                    case 0x106D: // ACCSEC
                        return Object(correlation, false, 0x14AC, Hex("000611A20003"));
                    case 0x106E: // SECCHK: USRID follows SECMEC
                        // The code expects a 6-byte SECMEC parameter at offset 10, so the USRID
                        // length is at 16 and its text starts at 20, minus the 4-byte header. The
                        // tests expect TESTER here though NewSystem sets tester.
                        int length = (request[16] << 8 | request[17]) - 4;
                        UserId = Ebcdic.GetString(request, 20, length);
                        return Object(correlation, false, 0x1219, Hex("000511A400"));
                    case 0xD011: // S38OPEN: UFCB after DCLNAM, file name first
                        Assert.Equal("CUSTOMER  ", Ebcdic.GetString(request, 26, 10));
                        // Only the low byte of each value is set, enough since 29, 2 and 33 fit in
                        // one byte.
                        var feedback = new byte[90];
                        feedback[32] = RecordLength;             // record length at 41
                        feedback[38] = (byte)m_Records.Count;    // number of records at 45
                        feedback[62] = RecordLength + 4;         // record increment at 71
                        return Concat(Object(correlation, true, 0xD404, feedback), Object(correlation, false, 0xD402, new byte[0]));
                    case 0xD00E: // S38GETK: the zoned key after the control list's format name
                        byte[] key = request.Skip(52).Take(5).ToArray();
                        // Type 0x0D picks the first record whose key text sorts after the given
                        // key; any other type needs an exact byte match. FindIndex gives -1 when
                        // nothing fits, e.g. key 99, and Current then answers CPF5006.
                        m_Cursor = request[26] == 0x0D
                            ? m_Records.FindIndex(r => string.CompareOrdinal(Ebcdic.GetString(r, 0, 5), Ebcdic.GetString(key)) > 0)
                            : m_Records.FindIndex(r => r.Take(5).SequenceEqual(key));
                        return Current(correlation, "CPF5006");
                    case 0xD00C: // S38GET next or previous
                        Assert.Contains(request[26], new byte[] { 0x03, 0x04 });
                        // 0x04 steps back and 0x03 forward. A forward step from the last record
                        // reaches Count and gets CPF5001, as the second readNext expects.
                        m_Cursor += request[26] == 0x04 ? -1 : 1;
                        return Current(correlation, "CPF5001");
                    case 0xD00B: // S38FEOD: the cursor goes after the last record
                        m_Cursor = m_Records.Count;
                        return Object(correlation, false, 0xD402, new byte[0]);
                    case 0xD004: // S38CLOSE
                        Closed = true;
                        return Object(correlation, false, 0xD402, new byte[0]);
                    default:
                        throw new InvalidOperationException($"unexpected request {request[8]:X2}{request[9]:X2}");
                }
            }

            private byte[] Current(int correlation, string messageId)
            {
                if (m_Cursor >= 0 && m_Cursor < m_Records.Count)
                {
                    // A found record is a chained 0xD405 record object followed by a closing
                    // 0xD402 object.
                    return Concat(Object(correlation, true, 0xD405, m_Records[m_Cursor]), Object(correlation, false, 0xD402, new byte[0]));
                }
                // Not found is an empty chained 0xD402 object followed by a 0xD201 message with
                // the message id, a two-byte value and a text.
                byte[] message = Concat(Parameter(0xD112, Ebcdic.GetBytes(messageId)), Parameter(0x1149, Hex("001E")), Parameter(0xD116, Ebcdic.GetBytes("Record not found.")));
                return Concat(Object(correlation, true, 0xD402, new byte[0]), Object(correlation, false, 0xD201, message));
            }

            private static byte[] Object(int correlation, bool chained, int codePoint, byte[] body)
            {
                // The length is patched in after concatenation, so it covers header and parameter.
                // The fourth byte tells whether another object follows (0x53) or not (0x03).
                byte[] dss = Concat(new byte[] { 0, 0, 0xD0, (byte)(chained ? 0x53 : 0x03), (byte)(correlation >> 8), (byte)correlation }, Parameter(codePoint, body));
                dss[0] = (byte)(dss.Length >> 8);
                dss[1] = (byte)dss.Length;
                return dss;
            }

            /// <summary>
            /// The length counts the 4-byte header itself, so an empty body gives length 4.
            /// </summary>
            private static byte[] Parameter(int codePoint, byte[] data) =>
                Concat(new[] { (byte)((data.Length + 4) >> 8), (byte)(data.Length + 4), (byte)(codePoint >> 8), (byte)codePoint }, data);

            private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
        }

        [Fact]
        public void ConnectAndReadKeyedFileFromDdmHost()
        {
            using (var host = new DdmHost())
            {
                var system = NewSystem(host.Port);
                Assert.NotNull(system.connect("as-ddm"));
                // The host takes the user id from the security check, so TESTER shows sign-on
                // reached it.
                Assert.Equal("TESTER", host.UserId);

                var format = new R.RecordFormat("CUSTREC");
                format.addFieldDescription(new R.ZonedDecimalFieldDescription(new R.AS400ZonedDecimal(5, 0), "CUSTNO"));
                format.addFieldDescription(new R.CharacterFieldDescription(new R.AS400Text(20, 37, 'A'), new R.CString("NAME")));
                format.addFieldDescription(new R.PackedDecimalFieldDescription(new R.AS400PackedDecimal(7, 2), "BALANCE"));
                format.addKeyFieldDescription(new R.CString("CUSTNO"));

                using (var file = new R.KeyedFile(system, new R.CString("/QSYS.LIB/SHOP.LIB/CUSTOMER.FILE")))
                {
                    file.setRecordFormat(format);
                    file.open(R.AS400File.READ_ONLY, 1, R.AS400File.COMMIT_LOCK_LEVEL_NONE);
                    // The count comes from the record-count byte of the open feedback.
                    Assert.Equal(2, file.getNumberOfRecords());

                    var key = new R.CArray<R.CObject>();
                    key.Add(new R.Decimal(new R.CString("42")));
                    // 42 goes out as five zoned digits and matches the first record exactly,
                    // putting the host cursor at 0. NAME keeps its trailing blanks, and the record
                    // number comes from the four bytes after the fields.
                    R.Record record = file.read(key);
                    Assert.Equal("ACME" + new string(' ', 16), ((R.CString)record.getField("NAME")).c_str());
                    Assert.Equal(1234.50m, (decimal)(R.Decimal)record.getField("BALANCE"));
                    Assert.Equal(7, record.getRecordNumber());

                    R.Record next = file.readNext();
                    Assert.Equal("ZENITH", ((R.CString)next.getField("NAME")).c_str().TrimEnd());
                    Assert.Equal(-5m, (decimal)(R.Decimal)next.getField("BALANCE"));

                    // The cursor moves from 1 to 2, past the end, so the host's CPF5001 comes back
                    // as an AS400Exception.
                    var end = Assert.Throws<R.AS400Exception>(() => file.readNext());
                    Assert.Equal("CPF5001", end.getAS400Message().getID().c_str());

                    key[0] = new R.Decimal(new R.CString("99"));
                    var missing = Assert.Throws<R.AS400Exception>(() => file.read(key));
                    Assert.Equal("CPF5006", missing.getAS400Message().getID().c_str());
                }
                // Disposing the file at the end of the using block sends S38CLOSE.
                Assert.True(host.Closed);
                system.Dispose();
            }
        }

        internal static R.AS400 NewSystem(int port)
        {
            var system = new R.AS400(() => new TelnetTcpClient(NullLoggerFactory.Instance));
            system.setSystemName(new R.CString("127.0.0.1"));
            system.setUserId(new R.CString("tester"));
            system.setPassword(new R.CString("secret"));
            system.setPort(port);
            system.setCcsid(37);
            return system;
        }

        [Fact]
        public void CopiedSystemConnectsToDdmHost()
        {
            using (var host = new DdmHost())
            {
                var system = NewSystem(host.Port);
                // The copy is made from a system that never connected. The host seeing TESTER
                // shows the user id and address carried over.
                var copy = new R.AS400(system);
                Assert.NotNull(copy.connect("as-ddm"));
                Assert.Equal("TESTER", host.UserId);
                copy.Dispose();
            }
        }

        [Fact]
        public void RecordsWithTheSameKeyValuesHaveEqualKeys()
        {
            var format = new R.RecordFormat("RATEREC");
            format.addFieldDescription(new R.ZonedDecimalFieldDescription(new R.AS400ZonedDecimal(5, 0), "CUSTNO"));
            format.addFieldDescription(new R.FloatFieldDescription(new R.AS400Float8(), new R.CString("RATE")));
            format.addKeyFieldDescription(new R.CString("CUSTNO"));
            format.addKeyFieldDescription(new R.CString("RATE"));
            var file = new R.KeyedFile();
            // The file holds one new record of this format before the comparison.
            file.records_.Add(format.getNewRecord());

            // Each record is 13 bytes: 5 zoned CUSTNO bytes and 8 float RATE bytes. other differs
            // from first only in RATE, so both key fields must take part in the comparison.
            R.Record first = format.getNewRecord(Packed("F0F0F0F4F2" + "3FF8000000000000"));
            R.Record same = format.getNewRecord(Packed("F0F0F0F4F2" + "3FF8000000000000"));
            R.Record other = format.getNewRecord(Packed("F0F0F0F4F2" + "4004000000000000"));
            Assert.True(file.compareKeys(first.getKeyFields(), same.getKeyFields()));
            Assert.False(file.compareKeys(first.getKeyFields(), other.getKeyFields()));
        }

        [Fact]
        public void DependentArrayLengthStaysWithItsRecord()
        {
            var format = new R.RecordFormat("ARRREC");
            format.addFieldDescription(new R.BinaryFieldDescription(new R.AS400Bin2(), new R.CString("N"), new R.CString("N"), 4));
            format.addFieldDescription(new R.ArrayFieldDescription(new R.AS400Array(new R.AS400Bin2(), 4), new R.CString("A")));
            // The length of field 1 (array A) is made to depend on field 0 (N).
            format.setLengthDependency(1, 0);
            // A two-byte N and two two-byte elements, 6 bytes in all.
            R.Record first = format.getNewRecord(Packed("0002" + "00010002"));
            // A later record from the same format with a larger count must leave the first
            // record's contents at their 6 bytes.
            format.getNewRecord(Packed("0003" + "000100020003"));
            Assert.Equal(Hex("0002" + "00010002"), Of(first.getContents()));
        }

        [Fact]
        public void HostNumberTextIsReadWhateverTheLocale()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as decimal separator, so a culture-bound parse of "1.5" would
            // differ. The finally block restores the thread's culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, new R.Double(new R.CString("1.5")).doubleValue());
                Assert.Equal(2.25f, new R.Float(new R.CString("2.25")).floatValue());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ZonedAndPackedDecimalsUseHostDigitsSignAndScale()
        {
            var bytes = Bytes(5);
            // -12.3 at scale 2 fills five zoned digits, the last byte also carrying the sign.
            new R.AS400ZonedDecimal(5, 2).toBytes(new R.Decimal(new R.CString("-12.3")), bytes);
            Assert.Equal(Hex("F0F1F2F3D0"), Of(bytes));
            // 1234 needs four digits and a zoned (3,0) field holds three, so the write is refused.
            Assert.Throws<R.ExtendedIllegalArgumentException>(() => new R.AS400ZonedDecimal(3, 0).toBytes(new R.Decimal(new R.CString("1234")), bytes));

            R.CObject value = null;
            // A packed (5,2) value takes (5+1)/2 = 3 bytes, which read as -12.34 and must be
            // written back unchanged.
            new R.AS400PackedDecimal(5, 2).toObject(ref value, Packed("01234D"));
            Assert.Equal(-12.34m, (decimal)(R.Decimal)value);
            var packed = Bytes(3);
            new R.AS400PackedDecimal(5, 2).toBytes(value, packed);
            Assert.Equal(Hex("01234D"), Of(packed));
        }

        [Fact]
        public void DecimalFromIntKeepsItsValueAndSign()
        {
            Assert.Equal(42, new R.Decimal(42).intValue());
            var value = new R.Decimal(-42);
            // The int constructor keeps the sign: signum gives -1 and the decimal conversion -42.
            Assert.Equal(-1, value.signum());
            Assert.Equal(-42m, (decimal)value);
        }

        private static R.CByteArray Packed(string hex)
        {
            // Builds a CByteArray of hex.Length / 2 bytes holding the given bytes. It is used for
            // zoned, packed, float and binary images alike.
            var bytes = Bytes(hex.Length / 2);
            Hex(hex).CopyTo(bytes.GetData(), 0);
            return bytes;
        }

        [Fact]
        public void TextIsPaddedWithHostBlanksAndCut()
        {
            var text = new R.AS400Text(4, 37, 'A');
            var bytes = Bytes(4);
            // Text shorter than 4 is padded with EBCDIC blanks, and reading back keeps them.
            text.toBytes(new R.CString("Ab"), bytes);
            Assert.Equal(Hex("C1824040"), Of(bytes));
            R.CObject value = null;
            text.toObject(ref value, bytes);
            Assert.Equal("Ab  ", ((R.CString)value).c_str());
            // Longer text is cut to the field's 4 characters.
            text.toBytes(new R.CString("ABCDEF"), bytes);
            Assert.Equal(Hex("C1C2C3C4"), Of(bytes));
        }

        [Fact]
        public void QsysPathsNameLibraryFileAndMember()
        {
            var path = new R.QSYSObjectPathName(new R.CString("/QSYS.LIB/%LIBL%.LIB/Customer.FILE/%FIRST%.MBR"));
            // %LIBL% and %FIRST% come back as *LIBL and *FIRST, and the object name is
            // upper-cased.
            Assert.Equal("*LIBL", path.getLibraryName().c_str());
            Assert.Equal("CUSTOMER", path.getObjectName().c_str());
            Assert.Equal("*FIRST", path.getMemberName().c_str());
            Assert.Equal("MBR", path.getObjectType().c_str());
            // getPath rebuilds the path with the upper-cased name and the special values in %
            // form.
            Assert.Equal("/QSYS.LIB/%LIBL%.LIB/CUSTOMER.FILE/%FIRST%.MBR", path.getPath().c_str());
            // A path outside /QSYS.LIB is rejected.
            Assert.Throws<R.IllegalPathNameException>(() => new R.QSYSObjectPathName(new R.CString("/HOME/CUSTOMER.FILE")));
        }
    }
}
