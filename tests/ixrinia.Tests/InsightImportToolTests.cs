/*
 * Converts a session log from the test output's Data folder into an InsightRecording and checks
 * its text. That covers the connected, received, used, sent and disconnected entries and the hex
 * cell dump of the received screen. A second test shows that where the log's ccsid line sits does
 * not change the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Insight_Import_Tool;
using Xunit;

namespace ixrinia.Tests
{
    public class InsightImportToolTests
    {
        [Fact]
        public void SessionLogBecomesRecording()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "session.log");
            string text = new InsightRecording(log).ToString();
            string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // Splitting on the newline with RemoveEmptyEntries drops a trailing blank line, so the
            // count covers entries only.
            Assert.Equal(5, lines.Length);
            Assert.Equal("[2021-03-04 10:15:30.100] <connected ccsid=\"37\"/>", lines[0]);
            Match received = Regex.Match(lines[1], "<received rows=\"24\" columns=\"80\" ccsid=\"37\" cursor=\"90\" homeCursor=\"90\" screenId=\"12_3\">([0-9A-F]*)</received>");
            Assert.True(received.Success, lines[1]);
            string cells = received.Groups[1].Value;
            // Each cell is eight hex digits, the first four an attribute word and the last four
            // the character, so 24 × 80 cells give 15360 digits.
            Assert.Equal(24 * 80 * 8, cells.Length);
            // "S" of "Sign On" in the second cell: ASCII 0x53 under the green attribute, protected.
            Assert.Equal("00620053", cells.Substring(8, 8));
            // the input field (row 2, column 12) is unprotected and null-filled; the label before it is protected
            int field = Convert.ToInt32(cells.Substring((80 + 11) * 8, 4), 16);
            // A cell's offset is (row × 80 + column) × 8 with zero-based row and column, so (80 +
            // 11) × 8 = 728 is row 1, column 11, the place the used entry names. Only the first
            // four digits, the attribute, are read.
            int label = Convert.ToInt32(cells.Substring((80 + 2) * 8, 4), 16);
            // Masking with 0x4040 keeps two bits: the field must have 0x4000 set and 0x0040 clear,
            // and the label the reverse.
            Assert.Equal(0x4000, field & 0x4040);
            Assert.Equal(0x0040, label & 0x4040);
            Assert.Equal("[2021-03-04 10:15:31.410] <used row=\"1\" column=\"11\"/>", lines[2]);
            Assert.Equal("[2021-03-04 10:15:31.400] <sent cursor=\"94\" aidkey=\"Enter\"/>", lines[3]);
            Assert.Equal("[2021-03-04 10:15:32.000] <disconnected/>", lines[4]);
        }

        [Fact]
        public void ALogWithItsCcsidBeforeTheScreensConvertsAlike()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "session.log");
            string[] lines = File.ReadAllLines(log);
            string early = Path.GetTempFileName();
            try
            {
                // The ccsid line moves from the end to just after the first line.
                File.WriteAllLines(early, new[] { lines[0], lines[lines.Length - 1] }.Concat(lines.Skip(1).Take(lines.Length - 2)));

                Assert.Equal(new InsightRecording(log).ToString(), new InsightRecording(early).ToString());
            }
            finally
            {
                File.Delete(early);
            }
        }
    }
}
