/*
 * Tests for the utility helpers: tracing through a static debug singleton and a logger factory,
 * EBCDIC transcoding, colour parsing, name and URL checks, password encoding, undo history,
 * big-endian record marshalling, resource strings, text logging, sorting, byte lists, stored user
 * settings and time parsing. Several tests change static DebugSingleton settings, so each saves
 * the old values first and restores them in a finally block; otherwise later tests would see a
 * changed trace setup. Each test builds its own objects and checks results only through their
 * public members.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using Xunit;

namespace ixrinia.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void DebugSingletonTracesThroughTheLoggerFactoryIntoTheTraceFile()
        {
            // A unique temporary name keeps runs from sharing or clobbering one trace file.
            var file = Path.Combine(Path.GetTempPath(), "ixrinia-trace-" + Guid.NewGuid().ToString("N") + ".log");
            // The factory and the trace path are static and shared by every test, so both are
            // saved here and restored below.
            var oldFactory = DebugSingleton.LoggerFactory;
            var oldPath = DebugSingleton.DefaultTraceFilePath;
            try
            {
                // The path is set before the subscriber is created and subscribed.
                DebugSingleton.DefaultTraceFilePath = file;
                // As UtilitiesModule registers it: one provider with the trace-file subscriber.
                using (var factory = new LoggerFactoryAndMessageProvider())
                {
                    factory.Subscribe(new NewlookTraceSubscriber { LogCategory = LogCategory.Parser, LogLevel = LogLevel.Information });
                    DebugSingleton.LoggerFactory = factory;

                    DebugSingleton.Trace(LogCategory.Parser, "Parsed {0} tokens", 42);
                    // Telnet has no subscriber here, so this line must not reach the file.
                    DebugSingleton.Trace(LogCategory.Telnet, "not a traced category");
                    // Called with no arguments, so the braces must be written as they are rather
                    // than read as a format placeholder.
                    DebugSingleton.Trace(LogCategory.Parser, "Text with {braces} kept");
                }

                // The file is read only after the factory's using block has ended; the test
                // expects a closing line that is written by then.
                var text = File.ReadAllText(file);
                Assert.Contains("Parsed 42 tokens", text);
                Assert.Contains("Text with {braces} kept", text);
                Assert.DoesNotContain("not a traced category", text);
                Assert.Contains("Closing Newlook log file", text);
            }
            finally
            {
                DebugSingleton.LoggerFactory = oldFactory;
                DebugSingleton.DefaultTraceFilePath = oldPath;
                File.Delete(file);
            }
        }

        [Fact]
        public void EbcdicTranscodingOfCcsid37RoundTrips()
        {
            var bytes = EBCDICTranscoders.ToBytes(37, "Hello, World 123");

            Assert.Equal(new byte[] { 0xC8, 0x85, 0x93, 0x93, 0x96, 0x6B, 0x40, 0xE6, 0x96, 0x99, 0x93, 0x84, 0x40, 0xF1, 0xF2, 0xF3 }, bytes);
            Assert.Equal("Hello, World 123", EBCDICTranscoders.ToString(37, bytes));

            // A character without a code in CCSID 37 is reported and replaced by SUB.
            var invalid = false;
            // U+4E00 has no code in CCSID 37, so the call returns 0x3F and sets the ref flag
            // instead of throwing.
            Assert.Equal(0x3F, EBCDICTranscoders.UtoE(37, (ushort)'\u4E00', ref invalid));
            Assert.True(invalid);
        }

        [Fact]
        public void LookColorParsesAndRoundTripsThroughColorref()
        {
            Assert.True(LookColor.TryParse("#FF8000", out var orange));
            Assert.Equal(255, orange.R);
            Assert.Equal(128, orange.G);
            Assert.Equal(0, orange.B);
            // A COLORREF holds red in the low byte, then green, then blue: R 0xFF, G 0x80, B 0x00
            // gives 0x000080FF.
            Assert.Equal(0x000080FFu, orange.ToCOLORREF());
            Assert.Equal(orange, LookColor.FromCOLORREF(orange.ToCOLORREF()));
            Assert.Equal("#FF8000", orange.ToString());

            // A system colour stays a system colour through its OLE_COLOR form.
            var buttonFace = LookColor.FromCOLORREF(LookColor.FromIndex((int)SystemColors.ButtonFace).ToCOLORREF());
            Assert.True(buttonFace.IsSystemColor);
            Assert.Equal((int)SystemColors.ButtonFace, buttonFace.Index);

            // Five hex digits are not a valid colour.
            Assert.False(LookColor.TryParse("#12345", out _));
        }

        [Fact]
        public void ValidateAcceptsNamesAndHostUrls()
        {
            Assert.True(Validate.IsValidName("Customer_Name2"));
            // A leading digit and, below, an embedded space both make a name invalid.
            Assert.False(Validate.IsValidName("2Customer"));
            Assert.False(Validate.IsValidName("Customer Name"));
            Assert.True(Validate.IsValidCss("header main-panel"));

            // A custom scheme with a host and port counts as a URL.
            Assert.True(Validate.IsUrl("tn5250://host.example:23"));
            Assert.True(Validate.IsUrl("https://example.com/index.html"));
            Assert.False(Validate.IsUrl("not a url"));
        }

        [Fact]
        public void CryptPasswordEncodingRoundTrips()
        {
            var password = "s3cret";
            // The string is replaced in place through the ref parameter, so the same variable is
            // decoded below.
            Crypt.EncodePassword(ref password);
            Assert.NotEqual("s3cret", password);

            Crypt.DecodePassword(ref password);
            Assert.Equal("s3cret", password);
        }

        [Fact]
        public void UndoManagerUndoesAndRedoesACommittedStep()
        {
            var value = 0;
            var manager = new UndoManager();
            // The caller makes the change itself; Add only records how to undo and redo it, and
            // Commit groups it into a named step.
            value = 5;
            manager.Add(() => { value = 0; return true; }, () => { value = 5; return true; });
            manager.Commit("Set to 5");

            Assert.True(manager.CanUndo);
            manager.Undo();
            Assert.Equal(0, value);
            Assert.True(manager.CanRedo);

            manager.Redo();
            Assert.Equal(5, value);
            Assert.False(manager.CanRedo);
        }

        /// <summary>
        /// Pack = 1 leaves no padding between the int and the short, so the record is exactly 6
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HostRecord
        {
            [Endian(Endianness.BigEndian)]
            public int Length;

            [Endian(Endianness.BigEndian)]
            public short Code;
        }

        [Fact]
        public void BufferCarriesABigEndianRecordBothWays()
        {
            var record = new HostRecord { Length = 0x01020304, Code = 0x0506 };
            byte[] written;
            using (var writer = new BufferWriter())
            {
                writer.Write(MarshalHelper.RawSerialize(record, true));
                written = writer.Buffer;
            }

            // Length 0x01020304 is written high byte first as 1,2,3,4, then Code 0x0506 as 5,6.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, written);
            Assert.Equal(0x01020304, BigEndianBitConverter.ToInt32(written));

            var reader = new BufferReader(new MemoryStream(written));
            // The whole 6-byte block is read back, so the reader is at its end afterwards.
            var read = MarshalHelper.RawDeserialize<HostRecord>(reader.ReadBlock(written.Length), true);
            Assert.Equal(record.Length, read.Length);
            Assert.Equal(record.Code, read.Code);
            Assert.True(reader.Eof);
        }

        [Fact]
        public void StringResourceLoadsAStringsIdFromTheResourceStrings()
        {
            // The enum member's name, taken with nameof, is the key in the resource table, so both
            // lookups must agree.
            Assert.Equal(ResourceStrings.ResourceManager.GetString(nameof(Strings.FTPSETTINGSTITLE)), StringResource.Load(Strings.FTPSETTINGSTITLE));
            Assert.False(string.IsNullOrEmpty(StringResource.Load(Strings.FTPSETTINGSTITLE)));
            // -1 is not a defined Strings member, so the given fallback is returned.
            Assert.Equal("fallback", StringResource.Load((Strings)(-1), "fallback"));
        }

        [Fact]
        public void TextLoggerWritesBracesAndUnthrownExceptionsAsTheyAre()
        {
            var writer = new StringWriter();
            ILogger logger = new TextLogger(writer, "Test");

            // The exception is passed without being thrown, and NonFormattableString keeps its
            // braces from being read as placeholders.
            logger.Error(new InvalidOperationException("not thrown"), new NonFormattableString("value {x} kept"));

            var text = writer.ToString();
            Assert.Contains("Test: value {x} kept", text);
            Assert.Contains("Exception(System.InvalidOperationException): not thrown", text);
        }

        [Fact]
        public void EbcdicTranscoderRefusesAnUnknownCcsid()
        {
            Assert.False(EBCDICTranscoders.HasTranscoder(12345));
            Assert.Throws<ApplicationException>(() => EBCDICTranscoders.ToBytes(12345, "A"));
        }

        [Fact]
        public void TraceWriterKeepsTheBracesOfAFormattedLine()
        {
            // The trace category is static, so it is saved here and restored in finally.
            var oldCategory = DebugSingleton.LogCategory;
            string traced = null;
            // The handler keeps only the last message. The expected value holds both lines, so the
            // last message handed over must contain them both.
            TraceDelegate handler = (ptr, source, message) => { traced = message; return ptr; };
            try
            {
                DebugSingleton.LogCategory = LogCategory.Parser;
                DebugSingleton.TraceHandler += handler;
                using (var writer = new TraceWriter(LogCategory.Parser))
                {
                    writer.WriteLine("Fields {x}");
                    // The arguments are formatted once; the {y} inside an argument must not be
                    // formatted a second time.
                    writer.WriteLine("{0}|{1}|{2}|{3}", 1, 2, 3, "{y}");
                }

                Assert.Equal("Fields {x}" + Environment.NewLine + "1|2|3|{y}" + Environment.NewLine, traced);
            }
            finally
            {
                DebugSingleton.TraceHandler -= handler;
                DebugSingleton.LogCategory = oldCategory;
            }
        }
    }
}

namespace ixrinia.Tests
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    public class UtilitiesBaseTests
    {
        private class Named
        {
            public string Name;
        }

        [Fact]
        public void QuickSortEndsWhenTwoItemsAreRatedEqual()
        {
            // "a" and "b" each appear twice, so the comparer rates pairs equal, which is the case
            // under test.
            var items = new ObservableCollection<Named>(new[] { "b", "a", "b", "c", "a" }.Select(name => new Named { Name = name }));

            // The sort runs on a pool thread so that a sort that never ends fails the Wait timeout
            // instead of blocking the test.
            var sort = Task.Run(() => items.QuickSort(Comparer<Named>.Create((x, y) => string.CompareOrdinal(x.Name, y.Name))));

            Assert.True(sort.Wait(5000), "The sort did not end.");
            Assert.Equal(new[] { "a", "a", "b", "b", "c" }, items.Select(item => item.Name));
        }

        [Fact]
        public void UndoManagerUndoesEveryStepAfterAnEmptyCommitAndATransaction()
        {
            var value = 0;
            var manager = new UndoManager();
            value = 1;
            manager.Add(() => { value = 0; return true; }, () => { value = 1; return true; });
            manager.Commit("Set to 1");
            // This commit has nothing added since the previous one.
            manager.Commit("Nothing added");

            // Everything inside the transaction, including the inner commit, is meant to become
            // one step named "Set to 3".
            using (manager.CreateTransaction("Set to 3"))
            {
                value = 2;
                manager.Add(() => { value = 1; return true; }, () => { value = 2; return true; });
                manager.Commit("Set to 2");
                value = 3;
                manager.Add(() => { value = 2; return true; }, () => { value = 3; return true; });
            }

            // First undo: 3 back to 1 in one step, undoing both recorded actions. Second undo: 1
            // to 0. After that no step is left, so the empty commit added no undo step.
            manager.Undo();
            Assert.Equal(1, value);
            manager.Undo();
            Assert.Equal(0, value);
            Assert.False(manager.CanUndo);
        }

        [Fact]
        public void ByteListReadsBackBoolByteAndCharItems()
        {
            // Each list is serialized and rebuilt from its bytes, and the items must come back
            // unchanged.
            Assert.Equal(new[] { true, false, true }, new ByteList<bool>(new ByteList<bool> { true, false, true }.Serialize()));
            Assert.Equal(new byte[] { 1, 200, 3 }, new ByteList<byte>(new ByteList<byte> { 1, 200, 3 }.Serialize()));
            // These chars need more than one byte each, so this checks that wide chars survive
            // serialization.
            Assert.Equal("A\u00E9\u20AC", new string(new ByteList<char>(new ByteList<char> { 'A', '\u00E9', '\u20AC' }.Serialize()).ToArray()));
        }

        [Fact]
        public void ClearingTheSignOnUserNameKeepsTheStoredPassword()
        {
            // All three configurations share this in-memory registry, so each sees what the
            // earlier ones stored.
            var registry = new RuntimeClientTests.MemoryRegistry();
            new CommonUserConfiguration(registry) { SignonUsername = "bob", SignonPassword = "s3cret" };

            new CommonUserConfiguration(registry).SignonUsername = "";

            Assert.Equal("s3cret", new CommonUserConfiguration(registry).SignonPassword);
        }

        [Fact]
        public void LTimeReadsAndWritesMMinutesAndAnAfternoonMarker()
        {
            var time = new LTime(0x0409);

            // "3:05 PM" with an "tt" marker gives hour 15, minute 5.
            Assert.Equal(TimeResult.Ok, time.StringToTime("3:05 PM", "h:mm tt", out var hour, out var minute, out _, out _, out _));
            Assert.Equal(15, hour);
            Assert.Equal(5, minute);

            // Hour 15, minute 5 and second 0 are expected to print as "15:05:00".
            time.TimeToString(15, 5, 0, 0, "hh:mm:ss", out var text);
            Assert.Equal("15:05:00", text);
        }
    }
}
