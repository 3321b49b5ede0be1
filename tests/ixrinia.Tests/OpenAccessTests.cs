/*
 * Checks the Open Access path from job data to a host screen. A job file in the test output's Data
 * folder is replayed through OpenAccessLocalHost, and edited copies of it test NUL characters,
 * validation messages and unknown message ids. An in-process HTTP listener serves the same file so
 * that OpenAccessJob can fetch a screen and post input. AssertCustomerScreen holds the layout
 * every path is compared against. A fake 5250 host sends a marker screen to show that a session
 * resolved from the container switches to Open Access and gets its screen from the web services.
 * Theories cover indicator conditions and edit-code number formatting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Autofac;
using ixrinia.Communications;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using Moq;
using Xunit;

namespace ixrinia.Tests
{
    public class OpenAccessTests
    {
        /// <summary>
        /// Every test that replays or serves a job reads this file, so it must be copied beside the
        /// test assembly.
        /// </summary>
        private static readonly string JobFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "customers.nljob");

        /// <summary>Lays job data onto a new screen of it (the recogniser's screen of an Open Access job).</summary>
        private static HostScreen Apply(JobData jobData)
        {
            // DefaultValue.Mock makes the repository mock return mocks, instead of null, from
            // members whose types Moq can mock.
            var screen = new HostScreen(new RecognitionConfiguration(), new Mock<IRepository> { DefaultValue = DefaultValue.Mock }.Object, jobData);
            jobData.ApplyJobData(screen);
            return screen;
        }

        /// <summary>
        /// Fields outside the subfile have SubfileRow -1. Subfile records are numbered from 1, and
        /// Single fails if a name and row match no field or more than one.
        /// </summary>
        private static HostField Field(HostScreen screen, string name, int subfileRow = -1) =>
            screen.Fields.Single(field => field.OA.Name == name && field.OA.SubfileRow == subfileRow);

        private static void AssertCustomerScreen(HostScreen screen)
        {
            Assert.True(screen.IsOpenAccessScreen);
            Assert.Equal("CUSTCTL", screen.OA.RecordFormat);
            Assert.Contains(screen.Fields, field => field.Text == "Work with Customers" && field.Row == 0 && field.Column == 29);

            var positionTo = Field(screen, "POSTO");
            Assert.Equal("1000", positionTo.Text);
            Assert.False(positionTo.IsProtected);
            Assert.Equal(2, positionTo.Row);

            // The three subfile records go one below the other from the subfile's first row.
            for (int record = 1; record <= 3; record++)
            {
                /// <summary>
                /// Record n sits at row 4 + n: record 1 at row 5 and record 3 at row 7.
                /// </summary>
                Assert.Equal(4 + record, Field(screen, "CUSTNAME", record).Row);
            }
            Assert.Equal("Bolt and Nut", Field(screen, "CUSTNAME", 2).Text);
            Assert.Equal("1003", Field(screen, "CUSTNO", 3).Text);
            Assert.True(Field(screen, "CUSTNO", 1).IsProtected);
            Assert.False(Field(screen, "OPT", 1).IsProtected);

            // SFLEND(*MORE) at the end of the subfile shows the bottom marker text of CPX6AD1.
            Assert.Contains(screen.Fields, field => field.Class == FieldClass.SubfileMarker && field.Text == "Bottom" && field.Row == 9);
            // Exactly one field carries the subfile properties. Its XML must list the subfile
            // columns in display order.
            var properties = screen.Fields.Single(field => field.Class == FieldClass.SubfileProperties);
            Assert.Equal(new[] { "OPT", "CUSTNO", "CUSTNAME" },
                XElement.Parse(properties.OA.SubfileXml).Descendants("Column").Select(column => (string)column.Attribute("name")));
        }

        [Fact]
        public async Task LocalJobFileReplaysIntoScreenWithFieldsAndSubfile()
        {
            using (var host = new OpenAccessLocalHost(JobFile, NullLoggerFactory.Instance))
            {
                await host.ConnectAsync(CancellationToken.None);
                // A local host's screen data must be JobData backed by the local job, with the job
                // number from the file.
                var jobData = Assert.IsType<JobData>(host.ScreenData);
                Assert.IsType<LocalOpenAccessJob>(jobData.OpenAccessJob);
                Assert.Equal("123456", jobData.JobNumber);
                Assert.Single(jobData.Subfiles);

                AssertCustomerScreen(Apply(jobData));
            }
        }

        [Fact]
        public async Task AJobFileWithNulCharactersReplaysWithoutThem()
        {
            // The NULs are appended to one customer name. The shared assertions pass only if they
            // are dropped, because they expect the plain name.
            await ReplayEditedJobAsync(File.ReadAllText(JobFile).Replace("Bolt and Nut", "Bolt and Nut\0\0"),
                jobData => AssertCustomerScreen(Apply(jobData)));
        }

        [Fact]
        public void AFormatWithoutDbcsStaysWithoutItWhenWrittenAndReadAgain()
        {
            // Reads the first format of the job file, then checks that writing it with ToXml and
            // reading it back keeps DBCS off.
            var format = new RecordFormat(XDocument.Load(JobFile).Root.Element("Fmts").Element("fmt"));
            Assert.False(format.UseDBCS);
            Assert.False(new RecordFormat(format.ToXml()).UseDBCS);
        }

        [Fact]
        public async Task AFieldFailingValidationInTheFirstFormatKeepsItsMessage()
        {
            // Replace changes every field written with width 1, giving each a VALUES keyword that
            // allows only blank and 1. A CPF5223 message is added so the failure has text to show.
            await ReplayEditedJobAsync(File.ReadAllText(JobFile)
                .Replace("width=\"1\"/>", "width=\"1\"><fldKwds><fldKwd kwd=\"VALUES\" value=\"' ' '1'\"/></fldKwds></fld>")
                .Replace("<Msgs>", "<Msgs><msg file=\"\" id=\"CPF5223\" text=\"Value not allowed\"/>"), jobData =>
            {
                var screen = Apply(jobData);
                // The subfile row's format is validated before the control format.
                var option = Field(screen, "OPT", 1);
                // "9" is outside the allowed values, and the modified-data tag marks the field as
                // typed, so validation looks at it.
                option.OutputText = "9";
                option.FieldFormatWord.IsModifiedDataTag = true;
                // UpdateJobData returns false on the failed check and leaves the message in
                // ErrorMessages.
                Assert.False(jobData.UpdateJobData(screen, VirtualKey.Enter));
                Assert.Contains(jobData.ErrorMessages, message => message.Text == "Value not allowed");
            });
        }

        [Fact]
        public async Task AMessageIdNotInTheMessageFilesStillShowsTheScreen()
        {
            // Adds SFLMSGID to the subfile control format and ERRMSGID to every width-10 field,
            // both naming ids that the file's messages do not hold. The screen must still build as
            // usual.
            await ReplayEditedJobAsync(File.ReadAllText(JobFile)
                .Replace("<fmtKwd kwd=\"SFLPAG\"", "<fmtKwd kwd=\"SFLMSGID\" value=\"USR0001 USRMSGF\"/><fmtKwd kwd=\"SFLPAG\"")
                .Replace("width=\"10\"/>", "width=\"10\"><fldKwds><fldKwd kwd=\"ERRMSGID\" value=\"USR0002 USRMSGF\"/></fldKwds></fld>"),
                jobData => AssertCustomerScreen(Apply(jobData)));
        }

        /// <summary>
        /// Replays the job file text through a local host from a temporary file and checks its first screen.
        /// </summary>
        private static async Task ReplayEditedJobAsync(string jobText, Action<JobData> check)
        {
            // A unique temp file per call. The finally deletes it even when the check throws.
            string file = Path.Combine(Path.GetTempPath(), "oa-" + Guid.NewGuid().ToString("N") + ".nljob");
            File.WriteAllText(file, jobText);
            try
            {
                using (var host = new OpenAccessLocalHost(file, NullLoggerFactory.Instance))
                {
                    await host.ConnectAsync(CancellationToken.None);
                    check(Assert.IsType<JobData>(host.ScreenData));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A loopback stand-in for the host's Open Access web services: OAGet.php answers the job
        /// of the saved file, the record format URLs and OAGetDDSmsg.php its formats and message
        /// texts, OAPost.php records the posted input.
        /// </summary>
        private sealed class OpenAccessHost : IDisposable
        {
            private readonly HttpListener m_Listener = new HttpListener();
            /// <summary>
            /// The job is loaded once per host, and every request is answered from this document.
            /// </summary>
            private readonly XDocument m_Job = XDocument.Load(JobFile);

            public int Port { get; }
            public TaskCompletionSource<string> PostedInput { get; } = new TaskCompletionSource<string>();

            public OpenAccessHost()
            {
                // Binding to port 0 lets the system choose a free port. The probe is released so
                // the HTTP listener can use it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                m_Listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
                m_Listener.Start();
                // The serving loop runs in the background, one request at a time, until the
                // listener is closed.
                Task.Run(ServeAsync);
            }

            private async Task ServeAsync()
            {
                while (m_Listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await m_Listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        // Closing the listener in Dispose makes GetContextAsync throw, which ends
                        // the loop.
                        return;
                    }

                    string path = context.Request.Url.AbsolutePath;
                    string answer = "";
                    if (path.EndsWith("/webservices/OAGet.php", StringComparison.Ordinal))
                    {
                        answer = m_Job.Root.Element("Job").ToString();
                    }
                    else if (path.Contains("/fmt/"))
                    {
                        string name = Path.GetFileNameWithoutExtension(path);
                        // The format name is the last path segment without its extension. Single
                        // throws if the job has no format of that name.
                        answer = m_Job.Root.Element("Fmts").Elements("fmt").Single(fmt => (string)fmt.Attribute("name") == name).ToString();
                    }
                    else if (path.EndsWith("/webservices/OAGetDDSmsg.php", StringComparison.Ordinal))
                    {
                        string id = context.Request.QueryString["msgid"];
                        // Message text is looked up by the msgid query value. An id not in the job
                        // would make Single throw.
                        answer = (string)m_Job.Root.Element("Msgs").Elements("msg").Single(msg => (string)msg.Attribute("id") == id).Attribute("text");
                    }
                    else if (path.EndsWith("/webservices/OAPost.php", StringComparison.Ordinal))
                    {
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            // The body is form-encoded. Only the input pair is taken, and it is
                            // URL-decoded before being handed to the test.
                            string input = reader.ReadToEnd().Split('&').Single(pair => pair.StartsWith("input=", StringComparison.Ordinal));
                            // TrySetResult keeps the first posted input and ignores any later
                            // post.
                            PostedInput.TrySetResult(WebUtility.UrlDecode(input.Substring("input=".Length)));
                        }
                        answer = "OK";
                    }
                    else
                    {
                        // Unknown paths get a 404 with an empty body.
                        context.Response.StatusCode = 404;
                    }

                    // Every answer, including the empty 404 body, goes out as UTF-8 text/xml, and
                    // closing the response sends it.
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentType = "text/xml";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                m_Listener.Close();
            }
        }

        [Fact]
        public async Task JobGetsScreenFromHostAndPostsInput()
        {
            using (var host = new OpenAccessHost())
            {
                var webServices = new OpenAccessWebServices(new HttpWebRequestHelperFactory(), NullLoggerFactory.Instance);
                var job = new OpenAccessJob(webServices, NullDispatcher.Instance, NullLoggerFactory.Instance, new OpenAccessCache(NullLoggerFactory.Instance))
                {
                    Connection = new Connection { InternetAddress = "127.0.0.1", OpenlookPort = (ushort)host.Port }
                };
                string finished = null;
                // The event carries the host's answer to the post, which the loop below waits for.
                job.PostScreenFinished += message => finished = message;

                var jobData = await job.GetScreenAsync(CancellationToken.None);
                Assert.NotNull(jobData);
                // The fetched job data becomes the job's current data.
                Assert.Same(jobData, job.CurrentJobData);
                Assert.Equal("123456", jobData.JobNumber);
                var screen = Apply(jobData);
                AssertCustomerScreen(screen);

                // The user types a new position and presses Enter.
                var positionTo = Field(screen, "POSTO");
                positionTo.OutputText = "2000";
                positionTo.FieldFormatWord.IsModifiedDataTag = true;
                // The typed POSTO value and the Enter key are sent, and PostScreen reports true.
                Assert.True(job.PostScreen(screen, VirtualKey.Enter));

                // Waits for the listener to receive the post, then parses the posted input as XML.
                var posted = XElement.Parse(await host.PostedInput.Task);
                Assert.Equal("ENTER", (string)posted.Attribute("Fkey"));
                var control = posted.Elements("fmtDta").Single(fmtData => (string)fmtData.Attribute("name") == "CUSTCTL");
                Assert.Equal("2000", (string)control.Descendants("fld").Single(fld => (string)fld.Attribute("name") == "POSTO").Attribute("value"));
                // The three row elements match the three subfile records of the replayed screen.
                Assert.Equal(3, posted.Descendants("row").Count());
                // The finished event can come after the host has read the post, so this polls up
                // to 50 times 20 ms, about one second.
                for (int i = 0; i < 50 && finished == null; i++)
                {
                    await Task.Delay(20);
                }
                // "OK" is the listener's answer to OAPost.php.
                Assert.Equal("OK", finished);
            }
        }

        /// <summary>
        /// A 5250 host stand-in that sends the start screen of the host's Open Access handler (the
        /// marker screen: the namespace at row 4, column 29 and the job number at row 6, column 13)
        /// and then stays connected, taking what the client sends.
        /// </summary>
        private sealed class MarkerHost : FakeServerBase
        {
            /// <summary>
            /// Port 0 lets the system pick the port, which the test reads back from host.Port.
            /// </summary>
            public MarkerHost() : base(IPAddress.Loopback, 0, 0)
            {
                // The session is started and not awaited, so the constructor returns while the
                // host waits for the client.
                StartSessionAsync();
            }

            protected override FakeSessionBase CreateSession(NetworkStream tcpStream) => new MarkerSession(tcpStream);

            private sealed class MarkerSession : FakeSessionBase
            {
                public MarkerSession(NetworkStream tcpStream) : base(tcpStream, NullLoggerFactory.Instance)
                {
                }

                public override Task SendInitialScreenAsync()
                {
                    var record = new List<byte> { 0, 0, 0x12, 0xA0, 0, 0, 0x04, 0, 0, 0x03, 0x04, 0x40, 0x04, 0x11, 0x00, 0x08, 0x01, 0x07, 0x00, 0x00, 0x00, 0x18, 0x00, 0x00, 0x00 };
                    // The two texts are written at rows 5 and 7 and columns 30 and 14, each
                    // preceded by three bytes.
                    foreach (var (row, column, text) in new[] { (5, 30, "http://www.ixrinia.com/openaccess"), (7, 14, "654321") })
                    {
                        record.AddRange(new byte[] { 0x11, (byte)row, (byte)column });
                        // Text is encoded in code page 37, the same host code page the test
                        // connection names.
                        record.AddRange(Encoding.GetEncoding(37).GetBytes(text));
                    }
                    record.AddRange(new byte[] { 0x04, 0x52, 0x00, 0x00 });
                    // The first two bytes get the record length, high byte first, counted before
                    // the two trailing bytes are appended. A record of 300 bytes, for example,
                    // gives 1 and 44.
                    record[0] = (byte)(record.Count >> 8);
                    record[1] = (byte)record.Count;
                    record.AddRange(new byte[] { 0xFF, 0xEF });
                    return SendScreenAsync(new HostData("Marker", record.ToArray()));
                }

                /// <summary>
                /// Every command the client sends is accepted with true, so the host keeps the
                /// session open.
                /// </summary>
                public override Task<bool> ProcessCommandAsync(byte[] data) => Task.FromResult(true);
            }
        }

        [Fact]
        public void AMarkerScreenFromTheHostSwitchesTheSessionToOpenAccess()
        {
            string folder = Path.Combine(Path.GetTempPath(), "oa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The solution lives in its own temp folder, and the container is built from the test
            // application module around it.
            var solution = new ApplicationContextTests.TestSolution(folder);
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ApplicationContextTests.TestApplicationModule(solution));
            try
            {
                using (var container = builder.Build())
                using (var webServices = new OpenAccessHost())
                using (var host = new MarkerHost())
                using (var session = container.Resolve<IOpenAccessDisplayHostSession>())
                {
                    var jobScreen = new TaskCompletionSource<JobData>();
                    // Updates that do not carry JobData, such as the marker screen itself, are
                    // skipped. Only the first JobData completes the task.
                    session.Updated += update =>
                    {
                        if (update.ScreenData is JobData jobData)
                            jobScreen.TrySetResult(jobData);
                    };
                    var connection = new Connection
                    {
                        InternetAddress = "127.0.0.1", TelnetPort = (ushort)host.Port, OpenlookPort = (ushort)webServices.Port,
                        DeviceType = ConnectionDevices.Display5250, DeviceName = string.Empty, ScreenSize = ScreenSizes.Size24x80,
                        HostCodePage = 37, TimeoutSeconds = 10
                    };
                    // The timed Wait makes a stalled connect fail the test instead of hanging it.
                    Assert.True(session.ConnectAsync(connection).Wait(TimeSpan.FromSeconds(20)));

                    // The job of the marker screen is taken, and the screen comes from the Open Access web service.
                    Assert.True(jobScreen.Task.Wait(TimeSpan.FromSeconds(20)));
                    // The session's job number comes from the marker screen (654321), while the
                    // screen is built from the web service's job data.
                    Assert.Equal("654321", session.OpenAccessJob.JobNumber);
                    AssertCustomerScreen(Apply(jobScreen.Task.Result));
                }
            }
            finally
            {
                // The repository is disposed before its folder is deleted along with the solution.
                solution.Repository.Dispose();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// With 03 on and 05 off, "N03 OR 05" is false on both sides and gives false. With 03 off,
        /// N03 is true, so it gives true. Space-separated indicators must all hold: "03 05" is true
        /// with both on, and "03 N05" is false because 05 is on. "*DS4" gives false even with both
        /// on.
        /// </summary>
        [Theory]
        [InlineData("N03 OR 05", true, false, false)]
        [InlineData("N03 OR 05", false, false, true)]
        [InlineData("03 05", true, true, true)]
        [InlineData("03 N05", true, true, false)]
        [InlineData("*DS4", true, true, false)]
        public void ConditionsEvaluateIndicators(string condition, bool indicator03, bool indicator05, bool expected)
        {
            var indicators = new[]
            {
                new Indicator(3, Usage.Input, IndicatorActions.None, indicator03),
                new Indicator(5, Usage.Input, IndicatorActions.None, indicator05)
            };
            // Only indicators 03 and 05 are defined, both for input and with the values from the
            // data row.
            Assert.Equal(expected, JobData.EvaluateCondition(condition, indicators, "80", NullLogger.Instance));
        }

        /// <summary>
        /// Tracing the cases: code 1 inserts commas and gives ".00" for zero, code 3 leaves commas
        /// out, J puts a minus after negatives, A puts CR after them, Z drops leading zeros and
        /// shows zero as blank, and Y turns "010224" into "1/02/24".
        /// </summary>
        [Theory]
        [InlineData("1", "1234567", 7, 2, "12,345.67")]
        [InlineData("1", "0", 7, 2, ".00")]
        [InlineData("3", "1234567", 7, 2, "12345.67")]
        [InlineData("J", "-1234567", 7, 2, "12,345.67-")]
        [InlineData("A", "-1234567", 7, 2, "12,345.67CR")]
        [InlineData("Z", "0012345", 7, 0, "12345")]
        [InlineData("Z", "0", 7, 0, "")]
        [InlineData("Y", "010224", 6, 0, "1/02/24")]
        public void EditCodesFormatNumbers(string editCode, string value, int length, int decimals, string expected)
        {
            var formatter = new TextFormatter(new LocalOpenAccessJob());
            // Trim removes padding, so only the edited digits and signs are compared.
            Assert.Equal(expected, formatter.FormatEditCode(value, length, decimals, Usage.Output, editCode).Trim());
        }
    }
}
