/*
 * Tests for the SmartFrame pieces, each run without a browser. A bound object parses the page's
 * client JSON and hands ClientUpdate arrays to IRuntimeClients, and further tests cover the
 * ClientUpdate JSON rules, the page's closing callback and the resource handler. RunFilter feeds
 * pages through the script injection filter in chunks, as CEF does. The LocalStorage tests share
 * one INI section on disk, which Dispose removes after every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CefSharp;
using ixrinia.SmartFrame;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Logging;
using Newtonsoft.Json;
using Xunit;

namespace ixrinia.Tests
{
    public class SmartFrameTests : IDisposable
    {
        // LocalStorage keeps its INI file in the common application data folder; the tests use their own section and drop it after.
        private const string TestSection = "SmartFrameTests";

        /// <summary>
        /// Each call builds a fresh instance over the real FileSystem, so the storage tests read
        /// and write the actual INI file rather than memory.
        /// </summary>
        private static LocalStorage NewLocalStorage() => new LocalStorage(new FileSystem(), NullLoggerFactory.Instance) { SectionName = TestSection };

        public void Dispose()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Newlook", "LocalStorage.ini");
            // xUnit builds and disposes a new class instance for each test, so this runs after
            // every test, including those that never touch storage.
            ixrinia.Configuration.PInvoke.IniHelper.PutIniString(file, TestSection, null, null);
        }

        // The JSON the page sends for its client object tags (Scripts/SmartFrameLoad.js -> BoundObject.NotifyClientsAdded).
        private const string ClientsAddedJson =
            "[{\"id\":\"c1\",\"rect\":{\"left\":10.5,\"top\":20,\"width\":300,\"height\":200},\"visible\":true," +
            "\"params\":[{\"name\":\"Solution\",\"value\":\"app.ini\"},{\"name\":\"hidetoolbars\",\"value\":\"HideMenu\"}]}]";

        private static BoundObject NewBoundObject(IRuntimeClients clients)
        {
            // The dispatcher runs queued work at once, as the UI thread would later.
            var dispatcher = new Moq.Mock<ixrinia.Utilities.IDispatcher>();
            // Because the callback calls the queued delegate right away, the bound object's work
            // is done when NotifyClientsAdded returns, so assertions can follow the call directly.
            dispatcher.Setup(d => d.BeginInvoke(Moq.It.IsAny<Delegate>(), Moq.It.IsAny<object[]>()))
                .Callback<Delegate, object[]>((method, args) => method.DynamicInvoke(args));
            return new BoundObject(dispatcher.Object, new Lazy<IRuntimeClients>(() => clients), null);
        }

        [Fact]
        public void Page_adds_its_clients_through_the_bound_object()
        {
            var clients = new Moq.Mock<IRuntimeClients>();
            ClientUpdate[] added = null;
            // The callback keeps the array passed to Add; if Add is never called, added stays null
            // and Single fails the test.
            clients.Setup(c => c.Add(Moq.It.IsAny<ClientUpdate[]>())).Callback<ClientUpdate[]>(updates => added = updates);

            NewBoundObject(clients.Object).NotifyClientsAdded(ClientsAddedJson);

            ClientUpdate update = added.Single();
            Assert.Equal("c1", update.Id);
            Assert.True(update.IsVisible);
            // The 10.5 shows fractional coordinates are kept; Rect is nullable, so Value also
            // fails if the rect was not read.
            Assert.Equal(10.5, update.Rect.Value.Left);
            Assert.Equal(200, update.Rect.Value.Height);
            // Parameter names are matched without regard to case (BuildCommandLineParameters asks for "hidetoolbars").
            Assert.Equal("app.ini", update.Params["solution"]);
            Assert.Equal("HideMenu", update.Params["HIDETOOLBARS"]);
        }

        [Fact]
        public void Bad_client_json_throws_back_to_the_page_and_changes_nothing()
        {
            // A strict mock throws on any call it was not set up for, so a call to Add or Update
            // would raise a mocking error instead of the expected JsonException.
            var clients = new Moq.Mock<IRuntimeClients>(Moq.MockBehavior.Strict);

            // The JSON is cut off after "id":, so parsing fails; ThrowsAny also accepts subclasses
            // of JsonException.
            Assert.ThrowsAny<JsonException>(() => NewBoundObject(clients.Object).NotifyClientsUpdated("[{\"id\":"));
        }

        [Fact]
        public void ClientUpdate_params_skip_entries_without_name_and_keep_the_last_repeat()
        {
            const string json = "[{\"id\":\"c1\",\"params\":[{\"value\":\"x\"},{\"name\":\"a\",\"value\":\"1\"},{\"name\":\"A\",\"value\":\"2\"},{\"name\":\"b\",\"value\":null}]}]";

            ClientUpdate update = JsonConvert.DeserializeObject<ClientUpdate[]>(json).Single();

            // Worked case: the entry with no name is dropped, "a"=1 is then replaced by "A"=2
            // because keys ignore case, and "b" keeps its null value, leaving two keys.
            Assert.Equal(2, update.Params.Count);
            Assert.Equal("2", update.Params["a"]);
            Assert.Null(update.Params["b"]);
            // No "rect" in the JSON leaves Rect null rather than an empty rectangle.
            Assert.Null(update.Rect);
        }

        [Fact]
        public void ClientUpdate_without_params_has_none()
        {
            // An explicit null params gives a null dictionary, not an empty one.
            ClientUpdate update = JsonConvert.DeserializeObject<ClientUpdate[]>("[{\"id\":\"c1\",\"params\":null,\"visible\":false}]").Single();

            Assert.Null(update.Params);
            Assert.False(update.IsVisible);
        }

        [Fact]
        public void JsonDictionaryConverter_uses_the_given_key_comparer()
        {
            // The converter reads each key from "k" and each value from "v"; with Ordinal, "a" and
            // "A" stay two separate entries, and the numbers 1 and 2 come back as the strings "1"
            // and "2".
            var converter = new JsonDictionaryConverter<string>("k", "v", StringComparer.Ordinal);
            var settings = new JsonSerializerSettings { Converters = { converter } };

            var result = JsonConvert.DeserializeObject<System.Collections.Generic.IDictionary<string, string>>("[{\"k\":\"a\",\"v\":1},{\"k\":\"A\",\"v\":2}]", settings);

            Assert.Equal("1", result["a"]);
            Assert.Equal("2", result["A"]);
        }

        [Fact]
        public void Page_closing_callback_that_answers_false_keeps_the_window_open()
        {
            var callback = new Moq.Mock<IJavascriptCallback>();
            // CanExecute must answer true or the frame would not call the callback at all.
            callback.Setup(c => c.CanExecute).Returns(true);
            callback.Setup(c => c.ExecuteAsync(Moq.It.IsAny<object[]>()))
                .Returns(System.Threading.Tasks.Task.FromResult(new JavascriptResponse { Success = true, Result = false }));
            var frame = new SmartFrameObject(null, new ixrinia.Utilities.NullDispatcher(), null);
            frame.RegisterOnClosingCallback(callback.Object);

            // The window asks InternalOnClosing before it closes.
            var onClosing = typeof(SmartFrameObject).GetMethod("InternalOnClosing", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // The callback's Result of false becomes the method's return value, which is what
            // keeps the window open.
            Assert.False((bool)onClosing.Invoke(frame, null));
        }

        /// <summary>
        /// Every argument is null and there is no inner handler, so the answer has to come from the
        /// handler's own default.
        /// </summary>
        [Fact]
        public void Resource_handler_without_an_inner_handler_lets_each_response_load()
        {
            // True would make CEF retry the request, so the page would never load.
            Assert.False(new ixrinia.SmartFrame.CefHandlers.CefResourceRequestHandler(null).OnResourceResponse(null, null, null, null, null));
        }

        /// <summary>
        /// Mimics CEF's filter loop: each call offers at most chunkSize unread input bytes and an
        /// empty outputSize buffer, appends what was written and moves ahead by what was read.
        /// </summary>
        private static string RunFilter(JavascriptInjectionFilter filter, string html, int outputSize, int chunkSize)
        {
            byte[] input = Encoding.UTF8.GetBytes(html);
            var output = new MemoryStream();
            int position = 0;
            FilterStatus status;
            int calls = 0;
            do
            {
                // Once all input is read, count is 0 and dataIn becomes null, which tells the
                // filter the input has ended so it can flush what it holds.
                int count = Math.Min(chunkSize, input.Length - position);
                var buffer = new byte[outputSize];
                using (var dataIn = count > 0 ? new MemoryStream(input, position, count) : null)
                using (var dataOut = new MemoryStream(buffer))
                {
                    status = filter.Filter(dataIn, out long read, dataOut, out long written);
                    position += (int)read;
                    output.Write(buffer, 0, (int)written);
                }
                // Caps the loop at 1000 calls so a filter that never reports Done fails instead of
                // hanging.
                Assert.True(++calls < 1000, "filter never finished");
            } while (status == FilterStatus.NeedMoreData || position < input.Length);

            Assert.Equal(FilterStatus.Done, status);
            return Encoding.UTF8.GetString(output.ToArray());
        }

        [Fact]
        public void Injection_filter_puts_the_scripts_after_the_head_tag()
        {
            var filter = new JavascriptInjectionFilter(new[] { "var a = 1;", "var b = 2;" });

            string result = RunFilter(filter, "<html><head><title>t</title></head><body></body></html>", 4096, 4096);

            // Each script is wrapped in its own script tag followed by Environment.NewLine, in the
            // order given, directly after "<head>"; head is the location when none is passed.
            Assert.Equal("<html><head><script type=\"text/javascript\">var a = 1;</script>" + Environment.NewLine +
                         "<script type=\"text/javascript\">var b = 2;</script>" + Environment.NewLine +
                         "<title>t</title></head><body></body></html>", result);
        }

        [Fact]
        public void Injection_filter_matches_the_tag_in_any_case_across_calls_and_small_buffers()
        {
            var filter = new JavascriptInjectionFilter(new[] { "x()" }, JavascriptInjectionFilter.Locations.Body);
            const string page = "<HTML><HEAD></HEAD><BODY>text</BODY></HTML>";

            // Three input bytes per call split "<BODY>"; an eight-byte output buffer forces the overflow path.
            string result = RunFilter(filter, page, 8, 3);

            Assert.Equal("<HTML><HEAD></HEAD><BODY><script type=\"text/javascript\">x()</script>" + Environment.NewLine + "text</BODY></HTML>", result);
        }

        [Fact]
        public void Injection_filter_writes_non_ascii_scripts_whole()
        {
            // Each of the two accented letters takes two bytes in UTF-8, so the script's byte
            // length differs from its character count.
            var filter = new JavascriptInjectionFilter(new[] { "t('\u00fc\u00e9')" });

            Assert.Equal("<head><script type=\"text/javascript\">t('\u00fc\u00e9')</script>" + Environment.NewLine + "</head>",
                RunFilter(filter, "<head></head>", 4096, 4096));
        }

        [Fact]
        public void Injection_filter_leaves_a_page_without_the_tag_unchanged()
        {
            var filter = new JavascriptInjectionFilter(new[] { "x()" });

            // With no head tag the output must equal the input byte for byte.
            Assert.Equal("<p>no head</p>", RunFilter(filter, "<p>no head</p>", 4096, 4096));
        }

        [Fact]
        public void LocalStorage_keeps_items_in_its_section()
        {
            var storage = NewLocalStorage();
            try
            {
                storage.SetItem("name", "value");
                storage.SetItem("other", "2");

                Assert.Equal(2, storage.GetLength());
                // Index 0 is the first key set.
                Assert.Equal("name", storage.GetKey(0));
                Assert.Equal("value", storage.GetValue("name"));

                storage.RemoveItem("name");
                // A removed key reads back as an empty string, not null.
                Assert.Equal(string.Empty, storage.GetValue("name"));
                Assert.Equal(1, storage.GetLength());
            }
            finally
            {
                // Clear sits in finally so the section is emptied even when an assertion above
                // fails.
                storage.Clear();
            }

            Assert.Equal(0, storage.GetLength());
        }

        [Fact]
        public void LocalStorage_keeps_a_quoted_value_with_its_quotes()
        {
            var storage = NewLocalStorage();
            // Nothing is cleared here; Dispose drops the section afterwards.
            storage.SetItem("json", "\"quoted\"");

            Assert.Equal("\"quoted\"", storage.GetValue("json"));
        }

    }
}
