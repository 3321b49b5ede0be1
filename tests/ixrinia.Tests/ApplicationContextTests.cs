/*
 * Exercises the runtime core end to end: each test gets a fresh temp folder with a newly created
 * repository file, an Autofac container built from a module that adds the solution, settings and
 * credentials, and the startup session resolved from that container. Host-facing tests start a
 * loopback host that replays 5250 records and queues what the client sends, save recognisable
 * forms into the repository, then wait on display-manager updates before asserting. Other tests
 * drive expressions, scripts, sessions, designer save and paste round trips, key queues and small
 * field types directly. The static license provider is swapped in by the constructor and restored
 * in Dispose, and the collection attribute keeps those swaps from overlapping.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Autofac;
using Moq;
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.Session;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.Platform;
using Xunit;
using DateTime = System.DateTime;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;
using Screen = ixrinia.ApplicationContext.Screen;

namespace ixrinia.Tests
{
    /// <summary>
    /// The runtime core as the client builds it: an Autofac container with ApplicationModule, the
    /// solution's repository and settings, and the startup session it opens.
    /// </summary>
    [Collection("LicenseSingleton")]
    public class ApplicationContextTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every wait in these tests: host updates, screen activation, file
        /// opening, transaction playing and host replies.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Code page 37 both encodes the texts built into host records and decodes the bytes the
        /// client sends back, so assertions compare plain strings.
        /// </summary>
        private static readonly Encoding Ebcdic = Encoding.GetEncoding(37);

        /// <summary>
        /// A new GUID per test instance keeps parallel or leftover runs from sharing a repository
        /// file; Dispose removes the folder.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));
        private readonly Autofac.IContainer m_Container;
        private readonly TestSolution m_Solution;

        /// <summary>
        /// Resolves test data files relative to the test assembly's folder, so the result does not
        /// depend on the working directory.
        /// </summary>
        private static string DataFile(string name) =>
            Path.Combine(Path.GetDirectoryName(typeof(ApplicationContextTests).Assembly.Location), "Data", name);

        /// <summary>
        /// The solution a program loads: a repository file and the settings beside it.
        /// </summary>
        internal sealed class TestSolution : ISolution
        {
            /// <summary>
            /// The repository file is created on disk first and then opened as the shared file, so
            /// each test starts from an empty repository.
            /// </summary>
            public TestSolution(string folder)
            {
                string file = Path.Combine(folder, "app.sid");
                SidRepository.Create(file);
                Repository = new SidRepository(new ActionManager(), NullDispatcher.Instance, null) { SharedFileName = file };
                Settings = new IniSettings(GlobalUserSettings.Instance, new WindowsUserContext());
            }

            /// <summary>
            /// Both events accept and drop handlers, so nothing subscribed to them is ever raised.
            /// </summary>
            public event EventHandler<RepositoryLoadErrorArgs> RepositoryLoadError { add { } remove { } }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public IBreakPointCollection BreakPoints => EmptyBreakPointCollection.Instance;
            public ISettings Settings { get; }
            public IUserSettings UserSettings => GlobalUserSettings.Instance;
            public SidRepository Repository { get; }
            /// <summary>
            /// Reports the repository and solution as loaded from the start, since the constructor
            /// has already created and attached the repository.
            /// </summary>
            public bool IsRepositoryLoaded => true;
            public IRunnableManager RunnableManager => Repository.RunnableManager;
            public IConnectionManager ConnectionManager => Repository.ConnectionManager;
            public string SettingsFileName => string.Empty;
            public bool IsSolutionLoaded => true;
        }

        /// <summary>
        /// What a runtime program adds to ApplicationModule (037 RuntimeApplicationModule): the
        /// solution, its settings and the user's credentials.
        /// </summary>
        internal sealed class TestApplicationModule : ApplicationModule
        {
            private readonly ISolution m_Solution;

            /// <summary>
            /// Fixes the product and client type to the runtime, which is the value App.Client
            /// later returns in expressions.
            /// </summary>
            public TestApplicationModule(ISolution solution) : base(ProductType.RUNTIME, ClientType.Runtime)
            {
                m_Solution = solution;
            }

            protected override void Load(ContainerBuilder builder)
            {
                // The base registrations come first, and the solution-specific ones below are
                // added to them afterwards.
                base.Load(builder);
                builder.RegisterInstance(m_Solution).As<ISolution>();
                // Settings come from the solution and are marked externally owned, so disposing
                // the container leaves them to the solution.
                builder.Register(c => c.Resolve<ISolution>().Settings).As<ISettings>().ExternallyOwned();
                builder.RegisterType<CommonUserConfiguration>().As<ICommonUserConfiguration>().SingleInstance();
                // One credentials provider per lifetime scope, so each session's scope resolves
                // its own instance.
                builder.RegisterType<GlobalCredentialsProvider>().As<ICredentialsProvider>().InstancePerLifetimeScope();
            }
        }

        /// <summary>
        /// The hand-wired start the web front end (040) and the IDE (042) derive from.
        /// </summary>
        private sealed class TestInstance : ApplicationInstance
        {
            private readonly ISolution m_Solution;

            /// <summary>
            /// Wires the same runtime by hand instead of through the container; tests dispose it
            /// with using.
            /// </summary>
            public TestInstance(ISolution solution) : base(ClientType.Runtime)
            {
                m_Solution = solution;
            }

            /// <summary>
            /// No UI thread exists in tests, so every dispatch goes to the null dispatcher.
            /// </summary>
            public override IDispatcher Dispatcher => NullDispatcher.Instance;
            public override SidRepository Repository => m_Solution.Repository;
            protected override ISettings InternalSettings => m_Solution.Settings;
            protected override ICredentialsProvider CreateCredentialsProvider() => new GlobalCredentialsProvider(CommonUserConfiguration);
            /// <summary>
            /// The common user configuration is built over the instance's Registry, and the
            /// credentials provider above is built over that configuration.
            /// </summary>
            protected override ICommonUserConfiguration CreateCommonUserConfiguration() => new CommonUserConfiguration(Registry);
            /// <summary>
            /// An in-memory clipboard keeps designer copy and paste off the system clipboard.
            /// </summary>
            protected override IClipboard CreateClipboard() => new InMemoryClipboard();
        }

        /// <summary>
        /// The 5250 host stand-in: it replays the host records and keeps what the client sends.
        /// </summary>
        private sealed class FakeHost : FakeServerBase
        {
            private readonly List<DataBuffer> m_Replay;

            /// <summary>
            /// The replay list is handed to every session the host creates; tests read Port to
            /// point the connection at this listener.
            /// </summary>
            public FakeHost(params DataBuffer[] replay) : base(IPAddress.Loopback, 0, 0)
            {
                m_Replay = replay.ToList();
                // Started without awaiting, so the constructor returns while the host is already
                // listening.
                StartSessionAsync();
            }

            /// <summary>
            /// A blocking collection lets the test thread wait with a timeout for the next client
            /// record with TryTake.
            /// </summary>
            public BlockingCollection<byte[]> Received { get; } = new BlockingCollection<byte[]>();

            /// <summary>
            /// Every accepted connection gets a recording session, so client data is both replayed
            /// against and captured.
            /// </summary>
            protected override FakeSessionBase CreateSession(NetworkStream tcpStream) => new RecordingSession(this, tcpStream);

            private sealed class RecordingSession : FakeImportedSession
            {
                private readonly FakeHost m_Host;

                public RecordingSession(FakeHost host, NetworkStream tcpStream) : base(tcpStream, host.m_Replay, NullLoggerFactory.Instance)
                {
                    m_Host = host;
                }

                /// <summary>
                /// Strips leading handshake bytes before handing data to the replay, and records
                /// only non-empty client data.
                /// </summary>
                public override async Task<byte[]> ReceiveDataAsync()
                {
                    var data = await base.ReceiveDataAsync();
                    // Negotiation bytes left over from the handshake come before the first record.
                    while (data != null && data.Length > 0 && data[0] == 0xFF)
                    {
                        // Looks for the first offset whose bytes two and three match the two
                        // header bytes Screen5250 writes at the same offsets of its own records;
                        // FirstOrDefault yields 0 when none matches.
                        int record = Enumerable.Range(0, Math.Max(data.Length - 3, 0)).FirstOrDefault(i => data[i + 2] == 0x12 && data[i + 3] == 0xA0);
                        // A match after the start drops the bytes before it; otherwise the whole
                        // chunk is discarded and the next read is tried.
                        data = record > 0 ? data.Skip(record).ToArray() : await base.ReceiveDataAsync();
                    }
                    if (data != null && data.Length > 0)
                    {
                        // Added before returning, so a test waiting on Received sees the record
                        // once the replay has taken it.
                        m_Host.Received.Add(data);
                    }
                    return data;
                }
            }
        }

        /// <summary>
        /// Runs once for the class before any test, so the meta info is registered for every
        /// container the tests build.
        /// </summary>
        static ApplicationContextTests()
        {
            // As the programs start (037 ProgramStaticInitialization): the meta info of the
            // screens, fields and global objects.
            ObjectMetaInfoRegistry.Current.RegisterApplicationObjectMetaInfo();
        }

        /// <summary>
        /// Each test gets its own folder, solution and container; the license provider resolved
        /// from the container replaces the process-wide one.
        /// </summary>
        public ApplicationContextTests()
        {
            Directory.CreateDirectory(m_Folder);
            m_Solution = new TestSolution(m_Folder);
            var builder = new ContainerBuilder();
            builder.RegisterModule(new TestApplicationModule(m_Solution));
            m_Container = builder.Build();
            LicenseSingleton.LicenseProvider = m_Container.Resolve<ILicenseProvider>();
        }

        /// <summary>
        /// The container goes before the repository it reads from, and the default license provider
        /// is put back so later tests start from it.
        /// </summary>
        public void Dispose()
        {
            m_Container.Dispose();
            m_Solution.Repository.Dispose();
            LicenseSingleton.LicenseProvider = new ixrinia.License.LicenseProvider();
            try
            {
                // A delete that fails on files still held open is ignored; the folder stays in the
                // temp path.
                Directory.Delete(m_Folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Resolved anew on each access through the container's session provider.
        /// </summary>
        private ISession StartupSession => m_Container.Resolve<ISessionProvider>().StartupSession;

        /// <summary>
        /// The display manager is resolved from the session's own lifetime scope, so each session
        /// has its own.
        /// </summary>
        private static DisplayManager DisplayManagerOf(ISession session) => session.LifetimeScope.Resolve<DisplayManager>();

        /// <summary>
        /// Fails the test with the expression and the returned result code when evaluation does not
        /// succeed.
        /// </summary>
        private static Value Calculate(ISession session, string expression)
        {
            Assert.True(session.RuntimeEnvironment.TryCalculateExpression(expression, out Value value, out int result), expression + ": " + result);
            return value;
        }

        /// <summary>
        /// A 5250 write-to-display record: clear, the texts and one ten-character input field at
        /// row 6, column 23 (1-based) with its text, then the keyboard is unlocked (read input fields).
        /// </summary>
        private static HostData Screen5250(string name, string title, string text, string fieldText = "")
        {
            // The body bytes are assembled in order: a fixed prefix, the title, the text, the
            // input field's definition and text, then a fixed tail.
            var body = new List<byte> { 0x04, 0x40, 0x04, 0x11, 0x00, 0x08, 0x01, 0x07, 0x00, 0x00, 0x00, 0x18, 0x00, 0x00, 0x00 };
            body.AddRange(new byte[] { 0x11, 0x01, 0x24, 0x22 });
            body.AddRange(Ebcdic.GetBytes(title));
            body.AddRange(new byte[] { 0x20, 0x11, 0x03, 0x03, 0x20 });
            body.AddRange(Ebcdic.GetBytes(text));
            body.AddRange(new byte[] { 0x20, 0x11, 0x06, 0x16, 0x1D, 0x40, 0x00, 0x24, 0x00, 0x0A });
            body.AddRange(Ebcdic.GetBytes(fieldText));
            body.AddRange(new byte[] { 0x13, 0x06, 0x17, 0x04, 0x52, 0x00, 0x00 });
            // The first two bytes are placeholders for the record length, filled in once the body
            // is appended.
            var record = new List<byte> { 0, 0, 0x12, 0xA0, 0, 0, 0x04, 0, 0, 0x03 };
            record.AddRange(body);
            // The length is written big-endian from the count before the trailer is added, so the
            // two trailer bytes are not counted; a 300-byte record gets 0x01 then 0x2C.
            record[0] = (byte)(record.Count >> 8);
            record[1] = (byte)record.Count;
            record.AddRange(new byte[] { 0xFF, 0xEF });
            return new HostData(name, record.ToArray());
        }

        /// <summary>
        /// A captured sign-on screen read from the Data folder, replayed as the host's first
        /// record.
        /// </summary>
        private static HostData SignOnScreen() => new HostData("Sign-on", File.ReadAllBytes(DataFile("signon.5250")));

        private void AddConnection(int port)
        {
            // The connection name TEST is what App.Connect and the transaction's Connection refer
            // to.
            var connection = m_Solution.Repository.ConnectionManager.NewConnection("TEST");
            connection.InternetAddress = "127.0.0.1";
            // The port comes from the running host, so the client dials the loopback listener.
            connection.TelnetPort = (ushort)port;
            connection.DeviceType = ConnectionDevices.Display5250;
            connection.DeviceName = string.Empty;
            connection.ScreenSize = ScreenSizes.Size24x80;
            connection.HostCodePage = 37;
            connection.TimeoutSeconds = 10;
            m_Solution.Repository.ConnectionManager.Save(connection);
        }

        /// <summary>
        /// The static text starts at column 9 and the entry at 21; the tests look them up at
        /// columns 10 and 22, and read titles at column 36 for a title placed at 35.
        /// </summary>
        private static HostScreenData SignOnForm()
        {
            var builder = new HostScreenData.Builder();
            builder.AddTitle(0, 35, "Sign On");
            builder.AddStaticField(5, 9, "User . . :");
            builder.AddEntryField(5, 21, 10, "", DbcsType.Neither);
            return builder.Build();
        }

        /// <summary>
        /// Same entry field position as the sign-on form, so the title and the Ready text are what
        /// distinguish the two for recognition.
        /// </summary>
        private static HostScreenData MainForm()
        {
            var builder = new HostScreenData.Builder();
            builder.AddTitle(0, 35, "Main Menu");
            builder.AddStaticField(2, 2, "Ready");
            builder.AddEntryField(5, 21, 10, "", DbcsType.Neither);
            return builder.Build();
        }

        /// <summary>
        /// Saves a form as the designer does (the best screen ID of the screen, stored with it). The
        /// forms use the canvas layout: the classic layout measures fonts through Win32 GDI, which
        /// only Windows has.
        /// </summary>
        private void SaveForm(string name, HostScreenData data)
        {
            // Builds a host screen from the data, picks the best screen ID, extracts it under the
            // given name and stores both serialized parts.
            var repository = m_Solution.Repository;
            var screen = new HostScreen(new RecognitionConfiguration(), repository, data);
            // The best screen ID has to be applied before extraction so the saved ID matches later
            // host screens with the same content.
            SidFind.ApplyBestScreenID(screen);
            var screenID = new ScreenID { Name = name, Locale = LocalesHelper.LOCALE_ALL };
            Assert.True(screen.ExtractScreenID(screenID));
            // Set before Serialize, so the layout engine is stored in the screen buffer.
            screen.SetShort((ushort)ScreenPropertyCodes.LayoutEngine, (short)LayoutEngine.Canvas);
            var record = repository.CreateEmpty(screenID);
            var serialized = screen.Serialize();
            // Item1 holds the host screen data used for recognition and Item2 the form's own
            // screen buffer.
            record.HostScreenData = serialized.Item1;
            record.ScreenBuffer = serialized.Item2;
            repository.AddOrUpdate(record, null);
        }

        /// <summary>
        /// Saves a form without host screen (one made in the designer), with the canvas layout.
        /// </summary>
        private void SaveAddedForm(string name, bool popup = false)
        {
            // Only the screen buffer is stored and the ID carries HasNoPS, so these forms open by
            // name rather than by recognising a host screen.
            var repository = m_Solution.Repository;
            var screen = new HostScreen(new RecognitionConfiguration(), repository);
            screen.SetShort((ushort)ScreenPropertyCodes.LayoutEngine, (short)LayoutEngine.Canvas);
            if (popup)
                screen.SetBoolean((ushort)ScreenPropertyCodes.Popup, true);
            var record = repository.CreateEmpty(new ScreenID { Name = name, Locale = LocalesHelper.LOCALE_ALL, Flags = ScreenIDOptions.HasNoPS });
            record.ScreenBuffer = screen.Serialize().Item2;
            repository.AddOrUpdate(record, null);
        }

        /// <summary>
        /// Completes when the host session delivers the screen with the given title.
        /// </summary>
        private static Task Expect(ISession session, string title)
        {
            // The task completes on the first update whose title matches; TrySetResult ignores the
            // later updates that match again.
            var arrived = new TaskCompletionSource<bool>();
            // The handler stays subscribed, so callers create the expectation before the action
            // that may produce the screen, or the update could be missed.
            DisplayManagerOf(session).DisplayHostSession.Updated += update =>
            {
                if (update.ScreenData != null && update.ScreenData.ExtractText(0, 36, title.Length) == title)
                    arrived.TrySetResult(true);
            };
            return arrived.Task;
        }

        /// <summary>
        /// Waits, as a script's Wait does, until the display manager has made the delivered screen
        /// the active one. (Waiting before the host answers would show the busy screen, which is
        /// laid out with the classic layout.)
        /// </summary>
        private static Screen WaitForScreen(ISession session, string title, Task arrived)
        {
            // First waits for the host data; only then is the active screen polled, so the busy
            // screen is not what gets checked.
            Assert.True(arrived.Wait(Timeout), title);
            var displayManager = DisplayManagerOf(session);
            var deadline = DateTime.UtcNow + Timeout;
            while (DateTime.UtcNow < deadline)
            {
                var screen = displayManager.ActiveScreen;
                if (screen?.HostScreen.ScreenData != null && screen.HostScreen.ScreenData.ExtractText(0, 36, title.Length) == title)
                {
                    return screen;
                }
                // Each pass blocks in the display manager's wait before checking again, until the
                // matching screen is active or the deadline passes.
                displayManager.WaitForScreen();
            }
            throw new TimeoutException(title);
        }

        [Fact]
        public void AHostScreenBecomesAScreenWhoseFieldIsSetAndSentWithEnter()
        {
            // The host replays the sign-on screen, then a one-byte client entry, then a main menu
            // built with Screen5250.
            using (var host = new FakeHost(SignOnScreen(), new ClientData(new byte[1]), Screen5250("Main", "Main Menu", "Ready")))
            {
                AddConnection(host.Port);
                SaveForm("SignOn", SignOnForm());
                SaveForm("Main", MainForm());
                var session = StartupSession;

                // Expecting before Connect, so the sign-on update cannot arrive before the handler
                // exists.
                var signOn = Expect(session, "Sign On");
                Assert.True(session.RuntimeEnvironment.Globals.AppObject().Connect("TEST"));
                var screen = WaitForScreen(session, "Sign On", signOn);

                // Recognised as the saved form, with the prompt and the input field as objects.
                Assert.Equal("SignOn", screen.ScreenID?.Name);
                Assert.Equal("User . . :", ((Field)screen.FindFieldByRowCol(5, 10)).Text.Trim());
                var field = (Field)screen.FindFieldByRowCol(5, 22);
                Assert.IsType<TextBoxField>(field);
                Assert.Equal(string.Empty, field.Text.Trim());

                // Setting the text fills the field; the expectation for the next screen is
                // registered before the key is sent.
                field.Text = "QSECOFR";
                var mainMenu = Expect(session, "Main Menu");
                DisplayManagerOf(session).SendKey(VirtualKey.Return);

                // The host gets the Enter AID with the field's data.
                Assert.True(host.Received.TryTake(out var reply, Timeout));
                // Byte 12 of the client's record is checked against the Enter AID value, and the
                // field data is read from byte 16 for the seven characters of the user name.
                Assert.Equal(0xF1, reply[12]);
                Assert.Equal("QSECOFR", Ebcdic.GetString(reply, 16, 7));

                var next = WaitForScreen(session, "Main Menu", mainMenu);
                Assert.Equal("Main", next.ScreenID?.Name);
                Assert.Equal("Ready", ((Field)next.FindFieldByRowCol(2, 3)).Text.Trim());
            }
        }

        [Fact]
        public void AnOfflineScreenFileOpensThroughTheDisplayManager()
        {
            // No host and no connection here; the screen comes from a file opened locally, and the
            // saved form still recognises it.
            SaveForm("SignOn", SignOnForm());
            var displayManager = DisplayManagerOf(StartupSession);
            var signOn = Expect(StartupSession, "Sign On");

            Assert.True(displayManager.OpenFileAsync(DataFile("signon.nl")).Wait(Timeout));
            var screen = WaitForScreen(StartupSession, "Sign On", signOn);

            // Marks that the session is served from the file rather than a network host.
            Assert.True(displayManager.DisplayHostSession.IsConnectedLocally);
            Assert.Equal("SignOn", screen.ScreenID?.Name);
            Assert.IsType<TextBoxField>(screen.FindFieldByRowCol(5, 22));
        }

        [Fact]
        public void TheApplicationInstanceWiresTheRuntimeAndTheDisplayManager()
        {
            SaveForm("SignOn", SignOnForm());
            using (var instance = new TestInstance(m_Solution))
            {
                // App.Client is the runtime client type as a number and App.SharedSid the
                // repository file path, so the sum checks both in one expression.
                Assert.True(instance.RuntimeEnvironment.TryCalculateExpression("App.Client + Len(App.SharedSid)", out Value value, out _));
                Assert.Equal((int)ClientType.Runtime + m_Solution.Repository.SharedFileName.Length, (int)value);

                var arrived = new TaskCompletionSource<bool>();
                // Completes on the first update of any kind, with true only when it carried screen
                // data.
                instance.DisplayManager.DisplayHostSession.Updated += update => arrived.TrySetResult(update.ScreenData != null);
                Assert.True(instance.DisplayManager.OpenFileAsync(DataFile("signon.nl")).Wait(Timeout));
                Assert.True(arrived.Task.Wait(Timeout));
                // Here WaitForScreen is asserted to return true, meaning the delivered screen
                // became active.
                Assert.True(instance.DisplayManager.WaitForScreen());
                Assert.Equal("SignOn", instance.DisplayManager.ActiveScreen.ScreenID?.Name);
            }
        }

        [Fact]
        public void BuiltInFunctionsAndGlobalObjectsGiveTheirValuesInExpressions()
        {
            // Expressions are evaluated through the startup session's runtime environment.
            var session = StartupSession;

            Assert.Equal("ABC", (string)Calculate(session, "UCase(\"abc\")"));
            Assert.Equal("bcd", (string)Calculate(session, "Mid(\"abcdef\", 2, 3)"));
            Assert.Equal("x-y", (string)Calculate(session, "Replace(\"x+y\", \"+\", \"-\")"));
            Assert.Equal(4.0, (double)Calculate(session, "Sqr(16)"));
            Assert.Equal(3, (int)Calculate(session, "Abs(-3)"));
            Assert.Equal(7, (int)Calculate(session, "Int(7.9)"));
            // Compared with the local clock, so the check can only differ across a year boundary
            // during the test.
            Assert.Equal(System.DateTime.Now.Year, (int)Calculate(session, "Year(Now())"));
            // DateAdd of three days from Now and DateDiff in days between them gives 3 even though
            // the two Now calls differ slightly.
            Assert.Equal(3, (int)Calculate(session, "DateDiff(\"d\", Now(), DateAdd(\"d\", 3, Now()))"));
            Assert.Equal(43, (int)Calculate(session, "CInt(\"42\") + 1"));
            Assert.Equal("12", (string)Calculate(session, "CStr(12)"));
            // Without an active form the user's locale gives the separators of a picture.
            var numbers = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            // The expected text is built from the current culture: for 1234.5 with #,##0.00 it is
            // 1, the group separator, 234, the decimal separator and 50.
            Assert.Equal("1" + numbers.NumberGroupSeparator + "234" + numbers.NumberDecimalSeparator + "50", (string)Calculate(session, "Format(1234.5, \"#,##0.00\")"));

            Assert.Equal(m_Solution.Repository.SharedFileName, (string)Calculate(session, "App.SharedSid"));
            Assert.Equal((int)ClientType.Runtime, (int)Calculate(session, "App.Client"));
            Assert.Equal(Environment.UserName, (string)Calculate(session, "System.UserName"));
        }

        [Fact]
        public void InStrFromALaterStartGivesThePositionInTheWholeString()
        {
            // Searching from position 3 in abcabc skips the first b and finds the second at 5,
            // counted from the start of the whole string.
            Assert.Equal(5, (int)Calculate(StartupSession, "InStr(3, \"abcabc\", \"b\")"));
        }

        [Fact]
        public void AnRpcProcedureDeclaredAgainWithTheSameSignatureStaysDeclared()
        {
            using (var rpc = new Rpc(() => null))
            {
                for (int i = 0; i < 3; i++)
                {
                    // The same declaration three times in a row; the procedure must still have
                    // exactly its two parameters afterwards.
                    rpc.Declare(StartupSession.RuntimeEnvironment, "QGPL", "GETCUST", "", "", "Input id As Long, Output name As String 20");
                }

                Assert.Equal(2, rpc.GetProc("GETCUST").pParmList.Count);
            }
        }

        [Fact]
        public void ANumericFormatKeepsTheDigitsEntered()
        {
            var text = "123";
            // Validate takes the text by reference, so the test checks both the return value and
            // that the digits come back unchanged.
            Assert.True(new HostInputValidator { Format = Format.Numeric }.Validate(ref text));
            Assert.Equal("123", text);
        }

        [Fact]
        public void RoundKeepsANumberBeyondTheIntegerRange()
        {
            // 3000000000 is above the Int32 maximum of 2147483647, so rounding must keep the value
            // as a double.
            Assert.Equal(3000000000.0, (double)Calculate(StartupSession, "Round(3000000000.4)"));
        }

        [Fact]
        public void ADialogOverAFormSubmitsOnceAfterAViewChangeAndStaysWithItsForm()
        {
            SaveAddedForm("Orders");
            SaveAddedForm("Confirm", popup: true);
            SaveAddedForm("Detail");
            var displayManager = DisplayManagerOf(StartupSession);
            // Orders opens as the base form and Confirm, marked popup, opens over it as a dialog.
            displayManager.OpenForm("Orders", null);
            displayManager.OpenForm("Confirm", null);
            int submits = 0;
            displayManager.Submit += (sender, args) => submits++;

            // Renewing all screens rebuilds the view; the submit that follows must still raise the
            // Submit event once, not once per rebuild.
            displayManager.RenewAllScreens();
            displayManager.ActiveScreen.SubmitEvent(HostKey.Enter);
            Assert.Equal(1, submits);

            // A form opened over the dialog and closed again brings back the form under it.
            displayManager.OpenForm("Detail", null);
            // Closing Detail must return to Orders as the base screen and leave it undisposed.
            displayManager.CloseForm();
            Assert.Equal("Orders", displayManager.BaseScreen.ScreenID?.Name);
            Assert.False(displayManager.BaseScreen.Disposed);
        }

        [Fact]
        public void ARecordedTransactionPlaysAgainstTheHost()
        {
            using (var host = new FakeHost(SignOnScreen(), new ClientData(new byte[1]), Screen5250("Main", "Main Menu", "Ready", "WELCOME")))
            {
                AddConnection(host.Port);
                SaveForm("SignOn", SignOnForm());
                SaveForm("Main", MainForm());
                // DoesConnect makes playing open the TEST connection and start on the SignOn step.
                var transaction = new Transaction { Name = "Logon", Connection = "TEST", DoesConnect = true, StartForm = "SignOn" };
                var signOn = transaction.AddStep();
                signOn.Name = "SignOn";
                signOn.Form = "SignOn";
                var enter = signOn.AddPath();
                enter.AidKey = "Enter";
                enter.NextStep = "Main";
                // The input change at row 5, column 22 takes the first value passed to
                // PlayTransaction.
                var user = enter.AddChange();
                user.Type = TransactionChange.ChangeTypes.InputField;
                user.Name = "User";
                user.Row = 5;
                user.Column = 22;
                var main = transaction.AddStep();
                main.Name = "Main";
                main.Form = "Main";
                // The output change on the main step reads row 5, column 22, where the replayed
                // main screen carries its field text WELCOME.
                var status = main.AddPath().AddChange();
                status.Type = TransactionChange.ChangeTypes.OutputField;
                status.Name = "Status";
                status.Row = 5;
                status.Column = 22;
                m_Solution.Repository.Transactions.Add(transaction);

                var app = StartupSession.RuntimeEnvironment.Globals.AppObject();
                // Played on a pool thread so the test can bound the wait and fail instead of
                // hanging.
                var play = Task.Run(() => app.PlayTransaction("Logon", false, new[] { "QSECOFR" }));

                Assert.True(play.Wait(Timeout));
                Assert.Equal(new[] { "WELCOME" }, play.Result.Select(output => output.Trim()));
                Assert.True(host.Received.TryTake(out var reply, Timeout));
                Assert.Equal("QSECOFR", Ebcdic.GetString(reply, 16, 7));
            }
        }

        [Fact]
        public void ASecondSessionIsAddedWithItsVariablesAndRemoved()
        {
            var provider = m_Container.Resolve<ISessionProvider>();
            var startup = provider.StartupSession;
            // Variables given in the options become named values in the new session's expressions.
            var options = new SessionOptions { Variables = new Dictionary<string, Value> { { "Greeting", Value.From("hello") } } };

            var second = provider.AddChildSession("Session2", options);

            Assert.Equal(2, provider.SessionCount);
            Assert.NotSame(DisplayManagerOf(startup), DisplayManagerOf(second));
            Assert.Equal("hello", (string)Calculate(second, "Greeting"));
            // Sessions.Count from the startup session counts both sessions.
            Assert.Equal(2, (int)Calculate(startup, "Sessions.Count"));
            // The startup session stays; the second one goes with its lifetime scope.
            Assert.False(provider.RemoveChildSession(SessionProvider.StartupSessionName));
            Assert.True(provider.RemoveChildSession("Session2"));
            Assert.Equal(1, provider.SessionCount);
            // Removal disposes the child's lifetime scope, so resolving from it afterwards throws.
            Assert.Throws<ObjectDisposedException>(() => second.LifetimeScope.Resolve<DisplayManager>());
        }

        [Fact]
        public void AScriptConnectsToTheDatabaseAndReadsTheRowsOfAQuery()
        {
            // Needs an ODBC data source named ixrinia_test; the table is dropped and recreated, so
            // each run starts from the same two rows.
            using (var connection = new OdbcConnection("DSN=ixrinia_test;UID=ixrinia;Password=ixrinia;"))
            using (var command = new OdbcCommand("DROP TABLE IF EXISTS ixr_customers; CREATE TABLE ixr_customers (id integer, name varchar(20)); INSERT INTO ixr_customers VALUES (?, ?), (?, ?)", connection))
            {
                // Parameters are positional, so the values are added in the order of the
                // placeholders in the INSERT.
                foreach (var value in new object[] { 1, "Ann", 2, "Bob" })
                {
                    command.Parameters.Add(new OdbcParameter { Value = value });
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
            var script = m_Solution.Repository.RunnableManager.CreateScript("Customers");
            script.Source = "function names() {\n" +
                            "  App.DbConnect(\"Shop\", 1, \"DSN=ixrinia_test;UID=ixrinia;Password=ixrinia;\");\n" +
                            "  var rows = Shop.Open(\"Rows\", \"SELECT id, name FROM ixr_customers ORDER BY id\");\n" +
                            "  var names = [];\n" +
                            "  for (rows.Move(1); !rows.EOF; rows.Move(3)) names.push(rows.name);\n" +
                            "  return names.join(\",\");\n" +
                            "}\n";
            m_Solution.Repository.RunnableManager.Save(script);
            var environment = StartupSession.RuntimeEnvironment;
            var errors = new List<string>();
            // Each error is recorded and answered with fail silently, so the test can assert there
            // were none.
            environment.Error += (context, error) => { errors.Add(error.Description); return ErrorAction.ERROR_ACTION_FAIL_SILENTLY; };

            // Runs the script's names function with no arguments; its return value comes back in
            // the out parameter.
            var result = environment.RuntimeManager.Execute(environment, environment.RunnableManager.Find("Customers"), "names", new object[0], out var names, null, ExecuteOptions.None);

            Assert.Empty(errors);
            Assert.Equal(ExecuteResult.Success, result);
            Assert.Equal("Ann,Bob", names);
        }

        [Fact]
        public void TheSessionsConnectionFactoryConnectsToADdmHost()
        {
            // The factory pools the connection given back; it closes it when its scope ends.
            using (var host = new As400RecioTests.DdmHost())
            using (var scope = StartupSession.LifetimeScope.BeginLifetimeScope())
            using (var connection = scope.Resolve<IDbConnectionFactory>()
                .Create(DBServerType.DDM, $"Network Address=127.0.0.1;User ID=tester;Password=secret;Network Port={host.Port};"))
            {
                connection.Connect();

                Assert.Equal(System.Data.ConnectionState.Open, connection.State);
                // The user ID is given in lower case and the host records it upper-cased.
                Assert.Equal("TESTER", host.UserId);
            }
        }

        [Fact]
        public void WithoutALicenceTheRpcFtpAndDatabaseObjectsRefuse()
        {
            SaveAddedForm("Orders");
            var session = StartupSession;
            var app = session.RuntimeEnvironment.Globals.AppObject();

            // Each licensed feature reports its own error code, and the tests compare those codes
            // exactly.
            var rpc = Assert.Throws<NewlookRuntimeEnumException<RuntimeErrors>>(() => app.RpcConnect("Rpc1", "Network Address=127.0.0.1"));
            Assert.Equal((int)RuntimeErrors.FEATURE_NOT_LICENSED, rpc.ErrorCode);
            var ftp = Assert.Throws<NewlookRuntimeEnumException<RuntimeErrors>>(() => app.FtpConnect("Ftp1", "Network Address=127.0.0.1"));
            Assert.Equal((int)RuntimeErrors.FTP_NOT_PURCHASED, ftp.ErrorCode);

            var form = DisplayManagerOf(session).OpenForm("Orders", null);
            // The grid is added to an opened form; binding it to a data source is the call that
            // needs the license.
            var grid = (DataGridField)form.Controls.AddControl("Grid1", ControlType.DataGrid, null);
            grid.ConnectionString = "DSN=ixrinia_test";
            grid.Source = "customers";
            var database = Assert.Throws<NewlookRuntimeEnumException<RuntimeErrors>>(() => grid.DataBind());
            Assert.Equal((int)RuntimeErrors.LicenseMissing78, database.ErrorCode);
        }

        /// <summary>
        /// A form made in the IDE (AddedFormsSelector.NewItem: a design screen), with the canvas layout.
        /// </summary>
        private static Screen DesignForm(ApplicationInstance instance) =>
            instance.ScreenFactory.CreateScreen(new CreateScreenOptions { IsDesignMode = true, Layout = LayoutEngine.Canvas });

        [Fact]
        public void AFormWithSeveralControlsIsSavedAsAndReopens()
        {
            using (var instance = new TestInstance(m_Solution))
            {
                var form = DesignForm(instance);
                // As DesignerViewModel.AddControl inserts controls (a caption for those that have
                // one); then they are put in the reverse stacking order.
                var types = new[] { ControlType.TextBox, ControlType.Label, ControlType.CommandButton, ControlType.CheckBox };
                // Controls are stacked vertically 30 units apart (y of 10, 40, 70 and 100); a
                // caption is passed only when the type's meta info has a Caption property.
                var controls = types.Select((type, i) => form.Controls.Add(string.Empty, type,
                    ObjectMetaInfoRegistry.Get(type).Properties.Find("Caption") != null ? "Caption" : null, 10, 10 + 30 * i, 100, 20, null)).ToList();
                // The first control gets ZOrder 4 and the last 1, so the reopened ZOrder is the
                // controls' IDs in reverse.
                controls.ForEach(control => control.ZOrder = types.Length - controls.IndexOf(control));

                // As FormDetailsViewModel.SaveForm with Save As: the ID is extracted, then the form saved under it.
                var screenID = new ScreenID { Name = "Orders", AnyClient = true };
                // Extraction must succeed before SaveAs, as the ID it fills in is the one the form
                // is stored under.
                Assert.True(form.ExtractScreenID(screenID));
                form.SaveAs(m_Solution.Repository, screenID);

                // As FormsSelector opens a saved added form: the same controls in the same order.
                var reopened = instance.ScreenFactory.DesignScreen(m_Solution.Repository.ScreenIDs.Single(id => id.Name == "Orders"));
                Assert.Equal(controls.Select(control => control.ID).Reverse(), reopened.ZOrder);
                // Controls are compared by ID and type after sorting, so the check does not depend
                // on the collection's order.
                Assert.Equal(controls.Select(control => control.ID + " " + control.Type), reopened.Controls.Cast<IField>().OrderBy(control => control.ID).Select(control => control.ID + " " + control.Type));
            }
        }

        [Fact]
        public void CopiedControlsPasteWithTheirColours()
        {
            using (var instance = new TestInstance(m_Solution))
            {
                var form = DesignForm(instance);
                var text = (Field)form.Controls.Add(string.Empty, ControlType.TextBox, null, 10, 10, 100, 20, null);
                var button = (Field)form.Controls.Add(string.Empty, ControlType.CommandButton, "Caption", 10, 40, 100, 20, null);
                text.BackColor = LookColor.RGB(0x12, 0x34, 0x56);
                button.BackColor = new LookColor(ixrinia.Utilities.SystemColors.ButtonFace);

                // As DesignerViewModel.DoCopy: the selection as XML of XmlFieldSerializers.
                var copied = new[] { text, button }.Select(field => new XmlFieldSerializer(field, true, true)).ToList();
                var clipboard = new StringWriter();
                using (var writer = new XmlTextWriter(clipboard))
                    new XmlSerializer(copied.GetType()).Serialize(writer, copied);

                // As DoPaste and PasteField: read back, each made a control of the form.
                List<XmlFieldSerializer> read;
                // The reader is created with DTD processing prohibited and no resolver, then the
                // list is read back.
                using (var reader = new XmlTextReader(new StringReader(clipboard.ToString())) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                    read = (List<XmlFieldSerializer>)new XmlSerializer(typeof(List<XmlFieldSerializer>)).Deserialize(reader);
                var pasted = read.Select(serializer => (Field)serializer.ToField(form, null)).ToList();

                Assert.Equal(new[] { text.GetType(), button.GetType() }, pasted.Select(field => field.GetType()));
                Assert.Equal(new[] { text.BackColor, button.BackColor }, pasted.Select(field => field.BackColor));
                // Four distinct IDs mean the two pasted controls were given new IDs instead of
                // reusing the originals'.
                Assert.Equal(4, form.Controls.Cast<IField>().Select(field => field.ID).Distinct().Count());
            }
        }

        [Fact]
        public void AnUnlinkedGridCellSendsTheTextSetOnIt()
        {
            using (var instance = new TestInstance(m_Solution))
            {
                // A runtime screen rather than a design one, with an unprotected ten-character
                // host field that no grid column is linked to.
                var form = instance.ScreenFactory.CreateScreen(new CreateScreenOptions { Layout = LayoutEngine.Canvas });
                var hostField = new HostField(form.HostScreen) { Type = FieldType.ComboBox, Length = 10, OutLength = 10 };
                hostField.HostAttribute.IsProtected = false;

                // Setting the cell's text goes straight to the host field's output text.
                new DataGridCellField(form, hostField).Text = "abc";

                Assert.Equal("abc", hostField.OutputText);
            }
        }

        [Fact]
        public void AFunctionKeyThatDoesNotSendItsKeyIsClickedWithoutSubmitting()
        {
            using (var instance = new TestInstance(m_Solution))
            {
                var form = DesignForm(instance);
                var key = (FunctionKeyField)form.FunctionKeys.Add("Exit", "Exit", (int)AidKey.PF3);
                // With SendKey off, the click must raise no Submit with the PF3 key.
                key.SendKey = false;
                var submitted = new List<HostKey>();
                form.Submit += (sender, args) => submitted.Add(args.AIDKey);

                key.Click();

                Assert.Empty(submitted);
            }
        }

        [Fact]
        public void ShiftMovesOnlyTheKeysF1ToF12UpToF13ToF24()
        {
            var displayManager = new Mock<IDisplayManager>();
            var sent = new List<VirtualKey>();
            // Records every key the issuer sends through the mocked display manager.
            displayManager.Setup(d => d.SendKey(It.IsAny<VirtualKey>(), null, null)).Callback<VirtualKey, IField, IField>((key, focus, autoEnter) => sent.Add(key));
            var issuer = new KeyIssuer(displayManager.Object, new Mock<IRuntimeManager>().Object, NullLoggerFactory.Instance);

            // Shift with F1 is sent as F13, while shift with Enter is sent unchanged as Return.
            issuer.IssueKey(new KeyPlusModifiers("F1", true, false, false));
            issuer.IssueKey(new KeyPlusModifiers("Enter", true, false, false));

            Assert.Equal(new[] { (int)VirtualKey.F13, (int)VirtualKey.Return }, sent.Select(key => (int)key));
        }

        [Fact]
        public void KeysIssuedWithoutWaitingFollowAnAidKeyStillInTheQueue()
        {
            var displayManager = new Mock<IDisplayManager>();
            displayManager.Setup(d => d.ActiveScreen).Returns(new Mock<IScreen>().Object);
            var issuer = new Mock<ApplicationContext.IKeyIssuer>();
            var sent = new List<string>();
            var hostReady = false;
            // The mocked issuer refuses keys while the host is not ready, and records them once it
            // is.
            issuer.Setup(i => i.IssueKey(It.IsAny<KeyPlusModifiers>())).Returns<KeyPlusModifiers>(key =>
            {
                if (hostReady)
                    sent.Add(key.Text);
                return hostReady;
            });
            var queue = new KeyQueue(displayManager.Object, new Mock<IEventQueue>().Object, issuer.Object, NullLoggerFactory.Instance);

            // The host refuses the Enter, so it waits in the queue; the keys typed after it go behind it.
            queue.IssueKeys("{Enter}", 0, false);
            hostReady = true;
            queue.IssueKeys("ab", 0, false);
            // Processing the queue sends in issue order once the host accepts keys.
            queue.ProcessQueuedKeys();

            Assert.Equal(new[] { "{Enter}", "a", "b" }, sent);
        }

        [Fact]
        public void ARemovedTreeNodeTakesItsChildrenWithIt()
        {
            var nodes = new TreeViewNodeCollection();
            var parent = nodes.Add("Orders", null, TreeViewNodeRelationship.Child, "orders");
            // The child is added under the parent node, so removing the parent by key must also
            // remove it.
            nodes.Add("Order 1", parent, TreeViewNodeRelationship.Child, "order1");

            nodes.Remove("orders");

            Assert.Equal(0, nodes.Count);
            Assert.Null(nodes.FindByKey("order1"));
        }
    }
}
