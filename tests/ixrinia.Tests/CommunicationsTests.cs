/*
 * Drives display, printer and remote host sessions against a FakeHost that listens on a free
 * loopback port, replays recorded host records and queues in Received each client record it reads.
 * Screen tests subscribe to a session's Updated event before connecting and finish when a screen
 * with expected text arrives. Client output is checked by taking replies from Received and reading
 * them byte by byte. Other tests cover a telnet negotiation read over a raw TcpListener,
 * connection and screen file round trips, a remote command exchange over a mocked TCP client, and
 * an update feed served by HttpListener. Every wait is bounded by Timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using Xunit;

namespace ixrinia.Tests
{
    public class CommunicationsTests
    {
        /// <summary>
        /// Bounds every wait in the class: WithTimeout, and each TryTake from a host's Received
        /// queue.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Code page 37, the same HostCodePage that DisplayConnection sets, so typed text can be
        /// encoded and decoded the way the session sends it.
        /// </summary>
        private static readonly Encoding Ebcdic = Encoding.GetEncoding(37);

        /// <summary>
        /// Data files are read from a Data folder beside the test assembly.
        /// </summary>
        private static string DataFile(string name) =>
            Path.Combine(Path.GetDirectoryName(typeof(CommunicationsTests).Assembly.Location), "Data", name);

        /// <summary>
        /// Races the task against a delay of Timeout; if the delay finishes first it throws
        /// TimeoutException, and otherwise it awaits the task again to return its result or rethrow
        /// its exception. The original task keeps running after a timeout.
        /// </summary>
        private static async Task<T> WithTimeout<T>(Task<T> task)
        {
            if (await Task.WhenAny(task, Task.Delay(Timeout)) != task)
            {
                throw new TimeoutException();
            }
            return await task;
        }

        /// <summary>
        /// Fixed session settings: no intermediate wait, no keep-alive, no timeout retries and an
        /// empty printer search path.
        /// </summary>
        private class Settings : IHostSessionSettings
        {
            public int IntermediateWait => 0;
            public bool SuppressIntermediateScreen => false;
            public TimeSpan? KeepAlive => null;
            public int TimeoutRetryLimit => 0;
            public string PrinterSearchPath => string.Empty;
        }

        private class UserConfiguration : ICommonUserConfiguration
        {
            public string SignonUsername { get; set; }
            public string SignonPassword { get; set; }
            public Credentials Credentials { get; set; }
        }

        /// <summary>
        /// Builds each kind of host with a null logger so that sessions made by NewSession log
        /// nothing.
        /// </summary>
        private class HostFactory : IHostFactory
        {
            public IHost CreateRemoteHost(Connection connection) => new DisplayRemoteHost(connection, NullLoggerFactory.Instance);
            public ILocalHost CreateLocalHost(string filePath) => new LocalHost(filePath, NullLoggerFactory.Instance);
            public ILicenseRemoteHost CreateLicenseRemoteHost(Connection connection) => new NullLicenseRemoteHost(connection, null);
        }

        /// <summary>
        /// The 5250 host stand-in on a free loopback port; it replays the host records and keeps
        /// what the client sends after the telnet handshake.
        /// </summary>
        private class FakeHost : FakeServerBase
        {
            private readonly List<DataBuffer> m_Replay;

            /// <summary>
            /// Port 0 lets the system choose a free port, which the tests read back from Port; the
            /// session starts right away so that it is already accepting when a client connects.
            /// </summary>
            public FakeHost(params DataBuffer[] replay) : base(IPAddress.Loopback, 0, 0)
            {
                m_Replay = replay.ToList();
                Session = StartSessionAsync();
            }

            /// <summary>
            /// Completes when the replay session ends; the disconnect test awaits it to see that
            /// the host saw the close.
            /// </summary>
            public Task Session { get; }

            /// <summary>
            /// Filled on the session's thread and drained by the test thread with TryTake and a
            /// timeout.
            /// </summary>
            public BlockingCollection<byte[]> Received { get; } = new BlockingCollection<byte[]>();

            protected override FakeSessionBase CreateSession(NetworkStream tcpStream) => new RecordingSession(this, tcpStream);

            private class RecordingSession : FakeImportedSession
            {
                private readonly FakeHost m_Host;

                public RecordingSession(FakeHost host, NetworkStream tcpStream)
                    : base(tcpStream, host.m_Replay, NullLoggerFactory.Instance)
                {
                    m_Host = host;
                }

                /// <summary>
                /// Removes leading telnet negotiation bytes from each read so that only 5250
                /// records reach Received.
                /// </summary>
                public override async Task<byte[]> ReceiveDataAsync()
                {
                    var data = await base.ReceiveDataAsync();
                    // The handshake reads client replies by their recorded lengths; negotiation
                    // bytes left over from a longer reply come before the first 5250 record.
                    while (data != null && data.Length > 0 && data[0] == 0xFF)
                    {
                        // Finds the first offset whose next two-but-one and three-but-one bytes
                        // are 12 A0, the record type that follows a record's two length bytes. The
                        // range stops three bytes short of the end so that i + 3 stays inside the
                        // array. FirstOrDefault gives 0 when no record is found, and in that case
                        // the next read is taken instead.
                        int record = Enumerable.Range(0, Math.Max(data.Length - 3, 0)).FirstOrDefault(i => data[i + 2] == 0x12 && data[i + 3] == 0xA0);
                        data = record > 0 ? data.Skip(record).ToArray() : await base.ReceiveDataAsync();
                    }
                    // Empty or null reads are returned as they are but are not queued.
                    if (data != null && data.Length > 0)
                    {
                        m_Host.Received.Add(data);
                    }
                    return data;
                }
            }
        }

        /// <summary>
        /// A 24x80 5250 display on loopback with code page 37; callers that need a different device
        /// type or port change the returned object.
        /// </summary>
        private static Connection DisplayConnection(int port) => new Connection
        {
            Name = "TEST",
            InternetAddress = "127.0.0.1",
            TelnetPort = (ushort)port,
            DeviceType = ConnectionDevices.Display5250,
            DeviceName = string.Empty,
            ScreenSize = ScreenSizes.Size24x80,
            HostCodePage = 37,
            TimeoutSeconds = 10,
        };

        private static DisplayHostSession NewSession() =>
            new DisplayHostSession(new Settings(), new UserConfiguration(), new HostFactory(), NullLoggerFactory.Instance);

        /// <summary>
        /// Connects a display session to a stand-in host that sends the sign-on screen; returns
        /// the first screen with text.
        /// </summary>
        private static async Task<HostScreenData> ConnectToSignOnAsync(DisplayHostSession session, FakeHost host)
        {
            var screen = new TaskCompletionSource<HostScreenData>();
            session.Updated += update =>
            {
                if (update.ScreenData != null && update.ScreenData.ExtractText(0, 36, 7) == "Sign On")
                {
                    screen.TrySetResult(update.ScreenData);
                }
            };
            // ContinueWith turns the plain connect Task into a Task<bool> that WithTimeout
            // accepts, and t.Wait rethrows a failed connect instead of hiding it.
            await WithTimeout(session.ConnectAsync(DisplayConnection(host.Port)).ContinueWith(t => { t.Wait(); return true; }));
            return await WithTimeout(screen.Task);
        }

        /// <summary>
        /// The sign-on screen is replayed from the recorded 5250 data file.
        /// </summary>
        private static HostData SignOnScreen() => new HostData("Sign-on", File.ReadAllBytes(DataFile("signon.5250")));

        [Fact]
        public async Task DisplaySessionNegotiatesTelnetAndReceivesTheSignOnScreen()
        {
            using (var host = new FakeHost(SignOnScreen(), new ClientData(new byte[1])))
            using (var session = NewSession())
            {
                var screen = await ConnectToSignOnAsync(session, host);

                Assert.True(session.IsConnected);
                // Rows and columns in ExtractText and GetFieldInfo start at 0, so row 5 is the
                // sixth row.
                Assert.Equal(24, screen.PS.Rows);
                Assert.Equal("User . . :", screen.ExtractText(5, 10, 10));
                // The input field starts after its attribute at row 6, column 22 and is ten long.
                var field = screen.GetFieldInfo(5, 22);
                Assert.NotNull(field);
                // The field start is a linear offset: 5 * 80 + 22 = 422.
                Assert.Equal(5 * 80 + 22, field.Start);
                Assert.Equal(10, field.Length);
                Assert.False(field.Ffw.IsBypass);
                // Column 12 on that row is inside the static prompt text, so no field is found
                // there.
                Assert.Null(screen.GetFieldInfo(5, 12));
                Assert.Equal(5 * 80 + 22, screen.Cursor);
            }
        }

        [Fact]
        public async Task TypingIntoTheFieldAndEnterSendsTheFieldDataAndTheAid()
        {
            using (var host = new FakeHost(SignOnScreen(), new ClientData(new byte[1])))
            using (var session = NewSession())
            {
                await ConnectToSignOnAsync(session, host);

                session.SendString("QSECOFR", true);
                session.SendKey(VirtualKey.Return);

                // Waits for the client's Enter record to be queued by RecordingSession.
                Assert.True(host.Received.TryTake(out var reply, Timeout));
                // 5250 record header, then cursor row/column and the Enter AID, then the field
                // with its buffer address and the typed text; the record ends with IAC EOR.
                Assert.Equal(new byte[] { 0x12, 0xA0 }, reply.Skip(2).Take(2).ToArray());
                // The big-endian length covers the whole record except the final IAC EOR pair.
                Assert.Equal(reply.Length - 2, reply[0] << 8 | reply[1]);
                // The ten header bytes are skipped. The field starts at zero-based row 5, column
                // 22, which is row 6, column 23 counting from 1; after the seven letters of
                // "QSECOFR" the cursor is at column 23 + 7 = 30.
                Assert.Equal(new byte[] { 6, 30, 0xF1, 0x11, 6, 23 }, reply.Skip(10).Take(6).ToArray());
                // The seven typed characters follow the field address at offset 16 and decode with
                // code page 37.
                Assert.Equal("QSECOFR", Ebcdic.GetString(reply, 16, 7));
                Assert.Equal(new byte[] { 0xFF, 0xEF }, reply.Skip(reply.Length - 2).ToArray());
            }
        }

        [Fact]
        public async Task OneCharacterInTheFirstPositionOfAFieldIsSentWithoutTheNullsAfterIt()
        {
            using (var host = new FakeHost(SignOnScreen(), new ClientData(new byte[1])))
            using (var session = NewSession())
            {
                await ConnectToSignOnAsync(session, host);

                session.SendString("2", true);
                session.SendKey(VirtualKey.Return);

                Assert.True(host.Received.TryTake(out var reply, Timeout));
                // After one character the cursor is at column 23 + 1 = 24, and the record ends
                // right after that one byte with IAC EOR, with no trailing nulls.
                Assert.Equal(new byte[] { 6, 24, 0xF1, 0x11, 6, 23, 0xF2, 0xFF, 0xEF }, reply.Skip(10).ToArray());
            }
        }

        [Fact]
        public async Task WriteThatNullsModifiedFieldsClearsTheTypedField()
        {
            // Write to display with CC1 0xC0 (null the modified input fields, then reset their
            // MDTs), then "Z" at row 1, column 1.
            var nullModified = Record(0x00, 0x00, 0x03, new byte[] { 0x04, 0x11, 0xC0, 0x08, 0x11, 0x01, 0x01, 0xE9 });
            // After the Enter reply the host sends the write that nulls modified fields, so the
            // typed text has to be gone from the next screen.
            using (var host = new FakeHost(SignOnScreen(), new ClientData(new byte[1]), new HostData("Null", nullModified), new ClientData(new byte[1])))
            using (var session = NewSession())
            {
                await ConnectToSignOnAsync(session, host);
                // A second handler waits for the screen that shows "Z" at row 0, column 0, which
                // is the one the write produces.
                var screen = new TaskCompletionSource<HostScreenData>();
                session.Updated += update =>
                {
                    if (update.ScreenData != null && update.ScreenData.ExtractText(0, 0, 1) == "Z")
                    {
                        screen.TrySetResult(update.ScreenData);
                    }
                };

                session.SendString("QSECOFR", true);
                session.SendKey(VirtualKey.Return);

                // The field at row 5, column 22 no longer holds the text that was typed into it.
                Assert.DoesNotContain("QSECOFR", (await WithTimeout(screen.Task)).ExtractText(5, 22, 10));
            }
        }

        [Fact]
        public async Task DisconnectRaisesDisconnectedAndEndsTheSession()
        {
            using (var host = new FakeHost(SignOnScreen(), new ClientData(new byte[1])))
            using (var session = NewSession())
            {
                await ConnectToSignOnAsync(session, host);
                // The handler is attached before Disconnect so that the event cannot be missed.
                var disconnected = new TaskCompletionSource<(Connection, ExceptionDispatchInfo)>();
                session.Disconnected += (connection, error) => disconnected.TrySetResult((connection, error));

                session.Disconnect();

                var (ended, exception) = await WithTimeout(disconnected.Task);
                Assert.Equal("TEST", ended.Name);
                // An ended session with no error passes a null ExceptionDispatchInfo.
                Assert.Null(exception);
                Assert.False(session.IsConnected);
                Assert.Null(session.Host);
                // The host sees the connection close.
                await WithTimeout(host.Session.ContinueWith(t => true));
            }
        }

        [Fact]
        public async Task ConnectingToAClosedPortRaisesHostException()
        {
            // The listener is started only to get a free port and is then stopped, so nothing is
            // listening there when the session connects.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var session = NewSession())
            {
                ExceptionDispatchInfo failed = null;
                session.ConnectFailed += (connection, error) => failed = error;

                // The failure reaches the caller as a HostException and is also passed to
                // ConnectFailed.
                var exception = await Assert.ThrowsAsync<HostException>(() => session.ConnectAsync(DisplayConnection(port)));

                // The test expects the refused loopback connection to be reported with the
                // HostUnreachable socket error code.
                Assert.Equal((int)SocketError.HostUnreachable, exception.ErrorCode);
                // The event gets the same exception object that the caller sees.
                Assert.Same(exception, failed.SourceException);
                Assert.False(session.IsConnected);
            }
        }

        /// <summary>
        /// A remote host built with the two-argument constructor; it keeps the seed that its
        /// environment callback is given.
        /// </summary>
        private class EnvironmentHost : RemoteHost
        {
            public EnvironmentHost(Connection connection) : base(connection, NullLoggerFactory.Instance)
            {
            }

            public string Seed { get; private set; }

            /// <summary>
            /// Stores the seed so that the test can check what negotiation passed in.
            /// </summary>
            protected override Task OnNewEnvironmentAsync(ITelnetClient telnetClient, string passwordSeed, System.Threading.CancellationToken cancellationToken)
            {
                Seed = passwordSeed;
                return Task.CompletedTask;
            }

            protected override string GetTerminalType() => "IBM-3179-2";
            protected override StatusIndicators GetDataStreamStatus() => StatusIndicators.None;
            protected override HostDataStreamBase CreateDataStream() => HostDataStreamFactory.Create(Client, NullLoggerFactory.Instance);
            protected override InternalAsync CreateInternalAsyncHandler(ITelnetClient client, HostDataStreamBase dataStream) => null;
        }

        [Fact]
        public async Task EnvironmentRequestSplitAcrossTwoReadsReachesTheHostsEnvironmentCallback()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var hostSide = Task.Run(async () =>
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    {
                        var stream = client.GetStream();
                        // DO NEW-ENVIRON, then SEND with the seed; its IAC SE comes only after the
                        // client has answered, so in a second read, with TTYPE SEND and a record.
                        var first = new byte[] { 0xFF, 0xFD, 0x27, 0xFF, 0xFA, 0x27, 0x01, 0x03 }.Concat(Encoding.ASCII.GetBytes("IBMRSEED12345678")).ToArray();
                        await stream.WriteAsync(first, 0, first.Length);
                        // Waits for the client's three-byte reply before sending the rest, which
                        // makes sure the request is split.
                        await stream.ReadAsync(new byte[3], 0, 3);
                        // IAC SE closes the environment request, IAC SB TTYPE SEND IAC SE asks for
                        // the terminal type, and 00 0A 12 A0 begins a record.
                        var rest = new byte[] { 0xFF, 0xF0, 0xFF, 0xFA, 0x18, 0x01, 0xFF, 0xF0, 0x00, 0x0A, 0x12, 0xA0 };
                        await stream.WriteAsync(rest, 0, rest.Length);
                        // Reads until the client closes the socket, which happens when the host is
                        // disposed.
                        while (await stream.ReadAsync(new byte[256], 0, 256) > 0)
                        {
                        }
                    }
                });
                var host = new EnvironmentHost(DisplayConnection(((IPEndPoint)listener.LocalEndpoint).Port));
                // Disposing the host after the connect closes its socket, which ends the read loop
                // above so that hostSide can complete.
                using (host)
                {
                    await WithTimeout(host.ConnectAsync(System.Threading.CancellationToken.None));
                }
                // t.Wait rethrows any failure on the listener side.
                await WithTimeout(hostSide.ContinueWith(t => { t.Wait(); return true; }));

                // The callback gets only the characters that follow the IBMRSEED prefix.
                Assert.Equal("12345678", host.Seed);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task ProgramTabIn3270WriteGoesToTheNextUnprotectedField()
        {
            // Erase/write: an unprotected field with its attribute at address 10, then address 0,
            // a program tab and "Z", which lands in the field's first position, 11.
            var write = new byte[] { 0xF5, 0xC3, 0x11, 0x40, 0x4A, 0x1D, 0x40, 0x11, 0x40, 0x40, 0x05, 0xE9, 0xFF, 0xEF };
            // The port is set after the host exists, at which point its port is known.
            var connection = DisplayConnection(0);
            connection.DeviceType = ConnectionDevices.Display3270;
            using (var host = new FakeHost(new HostData("Write", write), new ClientData(new byte[1])))
            using (var session = NewSession())
            {
                var screen = new TaskCompletionSource<HostScreenData>();
                session.Updated += update =>
                {
                    // 3270 writes in this test touch only the first 80 positions, so row 0 is
                    // searched for "Z".
                    if (update.ScreenData != null && update.ScreenData.ExtractText(0, 0, 80).Contains("Z"))
                    {
                        screen.TrySetResult(update.ScreenData);
                    }
                };
                connection.TelnetPort = (ushort)host.Port;
                await WithTimeout(session.ConnectAsync(connection).ContinueWith(t => { t.Wait(); return true; }));

                // The field attribute is at address 10, so the program tab moves to the first data
                // position, 11.
                Assert.Equal(11, (await WithTimeout(screen.Task)).ExtractText(0, 0, 80).IndexOf('Z'));
            }
        }

        /// <summary>
        /// Connects a 3270 display session to a stand-in host that sends the given writes; returns
        /// the first screen whose first row holds "Z".
        /// </summary>
        private static async Task<HostScreenData> Connect3270Async(DisplayHostSession session, FakeHost host)
        {
            var screen = new TaskCompletionSource<HostScreenData>();
            session.Updated += update =>
            {
                if (update.ScreenData != null && update.ScreenData.ExtractText(0, 0, 80).Contains("Z"))
                {
                    screen.TrySetResult(update.ScreenData);
                }
            };
            var connection = DisplayConnection(host.Port);
            connection.DeviceType = ConnectionDevices.Display3270;
            await WithTimeout(session.ConnectAsync(connection).ContinueWith(t => { t.Wait(); return true; }));
            return await WithTimeout(screen.Task);
        }

        // Erase/write: an unprotected field with its attribute at address 10 (FA 0xC1 has the
        // MDT on) and "ABC" in it from address 11.
        private static readonly byte[] FieldWithAbc = { 0xF5, 0xC3, 0x11, 0x40, 0x4A, 0x1D, 0xC1, 0xC1, 0xC2, 0xC3, 0xFF, 0xEF };

        [Fact]
        public async Task EraseUnprotectedToAddressIn3270NullsTheFieldUpToTheStopAddress()
        {
            // Write: address 11, erase unprotected to address 20, then "Z" there.
            var write = new byte[] { 0xF1, 0xC2, 0x11, 0x40, 0x4B, 0x12, 0x40, 0xD4, 0xE9, 0xFF, 0xEF };
            using (var host = new FakeHost(new HostData("Field", FieldWithAbc), new HostData("Erase", write), new ClientData(new byte[1])))
            using (var session = NewSession())
            {
                // Both writes are replayed in order, so the erase works on the field that the
                // first write filled with "ABC".
                var text = (await Connect3270Async(session, host)).ExtractText(0, 0, 80);

                Assert.DoesNotContain("ABC", text);
                // The erase stops at address 20, where "Z" is then written.
                Assert.Equal(20, text.IndexOf('Z'));
            }
        }

        [Fact]
        public async Task ResetMdtIn3270WriteClearsTheModifiedTagOfTheField()
        {
            // Write with WCC 0x03 (restore the keyboard, reset the MDTs), putting "Z" at address
            // 0.
            var write = new byte[] { 0xF1, 0x03, 0x11, 0x40, 0x40, 0xE9, 0xFF, 0xEF };
            using (var host = new FakeHost(new HostData("Field", FieldWithAbc), new HostData("Reset", write), new ClientData(new byte[1])))
            using (var session = NewSession())
            {
                // The field's attribute is at 10, so its data starts at 11, where the lookup is
                // made.
                var field = (await Connect3270Async(session, host)).GetFieldInfo(0, 11);

                Assert.Equal(11, field.Start);
                Assert.False(field.Ffw.IsModifiedDataTag);
            }
        }

        /// <summary>
        /// A 5250 record (header with the given status bytes, header length and opcode) ended by
        /// IAC EOR.
        /// </summary>
        private static byte[] Record(byte misc1, byte misc2, byte opcode, byte[] body)
        {
            var record = new List<byte> { 0, 0, 0x12, 0xA0, misc1, misc2, 0x04, 0, 0, opcode };
            record.AddRange(body);
            record[0] = (byte)(record.Count >> 8);
            record[1] = (byte)record.Count;
            record.AddRange(new byte[] { 0xFF, 0xEF });
            return record.ToArray();
        }

        [Fact]
        public void LaterViewLessEarlierViewOfOneBufferIsTheSpanBetweenThem()
        {
            // Two views of one 8-byte buffer: the second is three positions past the first, and
            // their difference is that count.
            var start = new DS5250(new byte[8]);

            Assert.Equal(3, new DS5250(start.BufferIterator + 3) - start);
        }

        [Fact]
        public async Task PrinterSessionWritesTheScsTextThroughScsTextWriter()
        {
            var output = Path.GetTempFileName();
            // Startup response I902 for device PRT01, then one print record: two lines of SCS text.
            var startup = new List<byte> { 0x00, 0x3C, 0, 0 };
            startup.AddRange(Ebcdic.GetBytes("I902TESTSYS PRT01     "));
            startup.AddRange(new byte[62 - 2 - startup.Count]);
            var scs = new List<byte>();
            scs.AddRange(Ebcdic.GetBytes("HELLO PRINTER"));
            // Each 0x15 ends a line, which the output file shows as CRLF.
            scs.Add(0x15);
            scs.AddRange(Ebcdic.GetBytes("LINE 2"));
            scs.Add(0x15);
            // Both records go in a single HostData, so they are replayed in one send.
            var hostData = Record(0x90, 0x00, 0x00, new byte[] { 0, 0 }.Concat(startup).ToArray())
                .Concat(Record(0x01, 0x01, 0x01, scs.ToArray())).ToArray();

            var connection = DisplayConnection(0);
            connection.DeviceType = ConnectionDevices.Printer5250;
            connection.PrinterName = "Text file";
            connection.UsePrinterHPT = false;
            // Print to file, overwriting it, so that the output can be read back as text.
            connection.PrinterPrintToFile = true;
            connection.PrinterFileType = 1;
            connection.PrinterFileName = output;
            connection.PrinterOverwriteFile = true;

            try
            {
                using (var host = new FakeHost(new HostData("Print", hostData), new ClientData(new byte[1])))
                using (var session = new PrinterSession(new Settings(), new UserConfiguration(), new HostFactory(), NullLoggerFactory.Instance,
                    printerConnection => new SCSPrinterRemoteHost(printerConnection, NullLoggerFactory.Instance,
                        (c, options) => new TelnetClient(c, NullLoggerFactory.Instance, options),
                        (type, c) => type == SCSType.PRINTER_TEXT ? new SCSTextWriter(NullLoggerFactory.Instance, c) : null),
                    printerConnection => null))
                {
                    connection.TelnetPort = (ushort)host.Port;
                    await WithTimeout(session.ConnectAsync(connection).ContinueWith(t => { t.Wait(); return true; }));

                    // The host gets the print-complete response: status bytes 01 02, opcode 1.
                    Assert.True(host.Received.TryTake(out var reply, Timeout));
                    // The reply is only a 10-byte header, with status 01 02 and opcode 1, followed
                    // by IAC EOR.
                    Assert.Equal(new byte[] { 0, 10, 0x12, 0xA0, 0x01, 0x02, 0x04, 0, 0, 0x01, 0xFF, 0xEF }, reply);
                }
                // The file is read after the session has been disposed.
                Assert.Equal("HELLO PRINTER\r\nLINE 2\r\n", File.ReadAllText(output));
            }
            finally
            {
                File.Delete(output);
            }
        }

        [Fact]
        public async Task OfflineScreenFileOpensThroughLocalHost()
        {
            using (var session = NewSession())
            {
                var screen = new TaskCompletionSource<HostScreenData>();
                // Any update completes the wait: opening a file produces one screen.
                session.Updated += update => screen.TrySetResult(update.ScreenData);

                // A screen file is opened through the local host, with no network connection.
                await WithTimeout(session.OpenFileAsync(DataFile("signon.nl")).ContinueWith(t => { t.Wait(); return true; }));
                var data = await WithTimeout(screen.Task);

                Assert.True(session.IsConnectedLocally);
                Assert.Equal(DataFile("signon.nl"), session.ScreenFile);
                Assert.Equal("Sign On", data.ExtractText(0, 36, 7));
                Assert.Equal("User . . :", data.ExtractText(5, 10, 10));
                var field = data.GetFieldInfo(5, 22);
                Assert.Equal(5 * 80 + 22, field.Start);
                Assert.Equal(10, field.Length);
                Assert.False(field.Ffw.IsBypass);
            }
        }

        [Fact]
        public void ConnectionXmlRoundTripKeepsTheSettings()
        {
            var connection = DisplayConnection(2323);
            connection.IsTelnetSecure = true;
            connection.AutoSignon = true;
            connection.Username = "QUSER";
            connection.ScreenSize = ScreenSizes.Size27x132;

            // The connection is written to XML and read back, and the copy is compared both whole
            // and setting by setting.
            var element = connection.ToXElement();
            var copy = new Connection(element);

            Assert.True(copy.Equals(connection));
            Assert.Equal("127.0.0.1", copy.InternetAddress);
            Assert.Equal(2323, copy.TelnetPort);
            Assert.True(copy.IsTelnetSecure);
            Assert.Equal("QUSER", copy.Username);
            Assert.Equal(ScreenSizes.Size27x132, copy.ScreenSize);
            Assert.Equal(37, copy.HostCodePage);
        }

        [Fact]
        public void HostScreenDataSaveAndLoadFromFileRoundTrip()
        {
            // The .nl extension is added so that Save and LoadFromFile handle the file as a screen
            // file.
            var file = Path.GetTempFileName() + ".nl";
            try
            {
                // Each text item starts one column after its given position: the title added at
                // column 35 is read from 36, and the entry field at column 12 from 13.
                var screen = new HostScreenData.Builder()
                    .AddTitle(0, 35, "Main Menu")
                    .AddStaticField(20, 1, "Selection")
                    .AddEntryField(20, 12, 5, "90", DbcsType.Neither)
                    .Build();

                screen.Save(file);
                var loaded = HostScreenData.LoadFromFile(file);

                // Loading gives each cell the attributes of the attribute cell before it.
                Assert.Equal(new PresentationSpace(80, 24, screen.PS.Attributes).Attributes, loaded.PS.Attributes);
                Assert.Equal("Main Menu", loaded.ExtractText(0, 36, 9));
                // The entry field's value "90" is padded with blanks to its length of 5.
                Assert.Equal("90   ", loaded.ExtractText(20, 13, 5));
                Assert.Equal(screen.FieldFormatTable.Count, loaded.FieldFormatTable.Count);
                // 20 * 80 + 13 = 1613, the first data position of the entry field.
                Assert.Equal(20 * 80 + 13, loaded.FieldFormatTable.FieldStart(0));
                Assert.Equal(screen.RegionInfo.HostCodePage, loaded.RegionInfo.HostCodePage);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ScreenFileWithAnAlignmentItemBeforeTheFormatWordLoadsTheField()
        {
            var file = Path.GetTempFileName() + ".nl";
            try
            {
                // An extra item, A1,2, is put in front of the format word of the user field; the
                // field's start and length must still load.
                File.WriteAllText(file, File.ReadAllText(DataFile("signon.nl")).Replace("UN,5,22,10,F0000", "UN,5,22,10,A1,2,F0000"));

                var loaded = HostScreenData.LoadFromFile(file);

                var field = loaded.GetFieldInfo(5, 22);
                Assert.Equal(5 * 80 + 22, field.Start);
                Assert.Equal(10, field.Length);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DummySubfileEndsWithTheMarkerOnTheRowAfterItsCells()
        {
            // Two header rows from row 3 and two data rows: the marker goes on row 7.
            var screen = new HostScreenData.Builder().AddDummySubfile(3, 2, 1).Build();

            // "More..." is seven characters, so starting at column 72 it ends in the last column
            // of an 80-column row.
            Assert.Equal("More...", screen.ExtractText(7, 72, 7));
        }

        /// <summary>
        /// A remote command server reply: the header with the server id and the reply id, then the
        /// given bytes from the return code on.
        /// </summary>
        private static byte[] RpcReply(int size, int replyId, params byte[] rest)
        {
            var reply = new byte[size];
            reply[3] = (byte)size;
            reply[6] = 0xE0;
            reply[7] = 0x08;
            reply[18] = (byte)(replyId >> 8);
            reply[19] = (byte)replyId;
            rest.CopyTo(reply, 20);
            return reply;
        }

        [Fact]
        public async Task RemoteCommandThatSucceedsWithoutMessagesReturnsNoMessages()
        {
            // Start server, exchange attributes (CCSID 37, NLV 2924), then the command: return code 0, no messages.
            var replies = new Queue<byte[]>(new[]
            {
                RpcReply(24, 0xF002),
                RpcReply(36, 0x8001, 0, 0, 0, 0, 0, 37, 0xF2, 0xF9, 0xF2, 0xF4),
                RpcReply(24, 0x8002),
            });
            var tcp = new Moq.Mock<ITcpClient>();
            // Each call copies the next queued reply into the caller's buffer and returns its
            // length; a fourth call would find the queue empty.
            tcp.Setup(c => c.SendReceiveAsync(Moq.It.IsAny<byte[]>(), Moq.It.IsAny<int>(), Moq.It.IsAny<byte[]>(), Moq.It.IsAny<int>(), default))
                .Returns((byte[] send, int sendLength, byte[] reply, int replyLength, System.Threading.CancellationToken token) =>
                {
                    var next = replies.Dequeue();
                    next.CopyTo(reply, 0);
                    return Task.FromResult(next.Length);
                });
            var connection = DisplayConnection(0);
            connection.Username = "QUSER";
            connection.Password = "SECRET";
            // Rpc gets its TCP client from the factory, which here returns the mock.
            using (var rpc = new Rpc(() => tcp.Object))
            {
                await rpc.ConnectAsync(connection);

                // The last reply carries no messages, so the result is empty.
                Assert.Empty(await rpc.CallRemoteCommandMessagesAsync("CHGJOB LOG(4 00 *NOLIST)"));
            }
        }

        /// <summary>
        /// Sends the update feed for every request; the factory points the helper's request at it.
        /// </summary>
        private class FeedFactory : IHttpWebRequestHelperFactory
        {
            public Uri Feed { get; set; }
            public IHttpWebRequestHelper Create(Uri requestUri, HttpWebRequestOptions options) =>
                new HttpWebRequestHelperFactory().Create(Feed, options);
        }

        [Fact]
        public async Task ProductUpdateHelperReadsTheUpdateFeed()
        {
            // The port is reserved and then released so that HttpListener can use it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var feed = new Uri($"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/updates.xml");
            free.Stop();

            const string xml = @"<ProductUpdates xmlns=""http://updates.example/2016/updates"">
  <Product name=""IDE"" version=""11.2.0.100"" buildDate=""2024-03-01"" downloadUrl=""http://example/ide.msi"" releaseNotesUrl=""http://example/notes"">
    <ReleaseNotes title=""11.2""><Note>Faster screens</Note><Note>Fixes</Note></ReleaseNotes>
  </Product>
</ProductUpdates>";
            using (var listener = new HttpListener())
            {
                // The prefix is the feed's scheme, host and port followed by "/", so any path on
                // that port is accepted.
                listener.Prefixes.Add(feed.GetLeftPart(UriPartial.Authority) + "/");
                listener.Start();
                // Serves exactly one request with the XML and returns the path that was asked for.
                var serve = listener.GetContextAsync().ContinueWith(t =>
                {
                    var bytes = Encoding.UTF8.GetBytes(xml);
                    t.Result.Response.ContentType = "text/xml";
                    t.Result.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    t.Result.Response.Close();
                    return t.Result.Request.Url.AbsolutePath;
                });

                var update = await WithTimeout(new ProductUpdateHelper(new FeedFactory { Feed = feed }).CheckForUpdatesAsync("IDE", "11.1.0.5"));

                Assert.Equal("/updates.xml", await WithTimeout(serve));
                Assert.Equal("11.2.0.100", update.LatestVersion);
                Assert.True(update.IsNewer);
                // The buildDate attribute is parsed into LatestBuildDate.
                Assert.Equal(new System.DateTime(2024, 3, 1), update.LatestBuildDate);
                Assert.Equal("http://example/ide.msi", update.DownloadUrl);
                // The one ReleaseNotes element gives its notes in document order.
                Assert.Equal(new[] { "Faster screens", "Fixes" }, update.ReleaseNotes.Single().Notes);
            }
        }
    }
}
