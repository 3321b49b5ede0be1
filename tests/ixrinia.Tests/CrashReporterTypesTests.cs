/*
 * Builds one crash report with a single exception and checks the text that ToFormattedString
 * produces. Each field should sit on its own padded line ending in CR LF, with the stack trace
 * last and no doubled braces left over from a format template.
 */
using System;
using CrashReporterTypes;
using Xunit;

namespace ixrinia.Tests
{
    public class CrashReporterTypesTests
    {
        [Fact]
        public void FormattedReportFillsFieldsAndRepeatsStackLines()
        {
            CrashReport report = new CrashReport
            {
                UserName = "jsmith",
                MachineName = "HOST1",
                WorkingSet = 1234,
                Is64BitWindows = true,
                StackTrace = "at A.B()" + Environment.NewLine + "at C.D()",
                Exceptions = new[] { new CrashExceptionInfo { Type = "System.ArgumentException", Message = "bad", HResult = -2147024809 } }
            };

            string text = report.ToFormattedString();

            Assert.Contains("   User Name    : jsmith\r\n", text);
            Assert.Contains("   Machine      : HOST1\r\n", text);
            Assert.Contains("   Working Set  : 1234\r\n", text);
            Assert.Contains("   OS 64-Bit    : True\r\n", text);
            Assert.Contains("   Exception    : System.ArgumentException\r\n", text);
            // The negative HResult prints as its 32-bit two's-complement value in eight upper-case
            // hex digits: -2147024809 + 4294967296 = 2147942487 = 0x80070057.
            Assert.Contains("   HResult      : 0x80070057\r\n", text);
            Assert.EndsWith(" STACKTRACE:\r\nat A.B()\r\nat C.D()\r\n", text);
            Assert.DoesNotContain("{{", text);
        }
    }
}
