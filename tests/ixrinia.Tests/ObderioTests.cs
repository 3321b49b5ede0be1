/*
 * Tests the obderio web front end three ways. ObderioTests starts one EmbeddedServer for the whole
 * class through the Server fixture. It drives that server over HTTP with clients that keep cookies
 * and never follow redirects, and checks that pages and API calls end at the licence page while
 * the fake host counts no connection. ObderioSessionTests skips the web server and builds an
 * HttpSession over a RecordingHost, so it can read screens, post input and call the API controller
 * in-process. ObderioSessionMonitorTests swaps the global licence for a moment and counts how many
 * thin-client sessions a SessionMonitor admits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Recognition;
using obderio;
using obderio.Web;
using obderio.Web.Configuration;
using Xunit;

namespace ixrinia.Tests
{
    /// <summary>
    /// The web front end (obderio) as the IDE starts it: its EmbeddedServer on 127.0.0.1 serving the
    /// 040_obderio folder, with a repository holding a connection to the 5250 host stand-in and a
    /// display scaling of 125 %. Here the server has no licence (ObdeRioDeveloperLicense over a
    /// local licence that cannot be read), so the session monitor allows no browser session: every
    /// page or API request that needs one answers with the licence error, and the host is never
    /// contacted.
    /// </summary>
    public class ObderioTests : IClassFixture<ObderioTests.Server>
    {
        /// <summary>
        /// The fixture instance xUnit creates once for the class and hands to every test's
        /// constructor, so all tests share one server and one connection counter on its host.
        /// </summary>
        private readonly Server m_Server;

        public ObderioTests(Server server)
        {
            m_Server = server;
        }

        /// <summary>
        /// The stand-in host, the repository and the started application, shared by the tests.
        /// </summary>
        public sealed class Server : IDisposable
        {
            /// <summary>
            /// A folder under the temp path made unique by a GUID in N format (32 hex digits, no
            /// dashes), so separate runs never share a repository file; Dispose deletes it
            /// recursively.
            /// </summary>
            private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "obderio-" + Guid.NewGuid().ToString("N"));

            public Server()
            {
                // The host is created first because the connection record below needs its Port.
                Host = new FakeHost();
                Directory.CreateDirectory(m_Folder);
                string sid = Path.Combine(m_Folder, "web.sid");
                // The repository file has to exist before a SidRepository is opened on it through
                // SharedFileName.
                SidRepository.Create(sid);
                // The repository is disposed right after saving; the server only gets the file's
                // path through StoredRepositoryShared.
                using (var repository = new SidRepository(new ActionManager(), NullDispatcher.Instance, null) { SharedFileName = sid })
                {
                    var connection = repository.ConnectionManager.NewConnection("STANDIN");
                    connection.InternetAddress = "127.0.0.1";
                    // Port is whatever the host bound to; a TCP port always fits the ushort field.
                    connection.TelnetPort = (ushort)Host.Port;
                    connection.DeviceType = ConnectionDevices.Display5250;
                    connection.HostCodePage = 37;
                    repository.ConnectionManager.Save(connection);
                }

                var settings = new HttpSettings();
                settings.General.StoredRepositoryShared = sid;
                // 125 % is what ThePagesLoadTheScalingOfTheSettings expects to find in the
                // stylesheets as scale(1.25,1.25).
                settings.Display.ScalingPercentage = 125;
                // Start runs inside the fixture constructor, so the server is up before the first
                // test of the class runs.
                Application = new EmbeddedServer(settings, null, ApplicationFolder(), 18100, 18199, false, true);
                Application.Start();
            }

            public FakeHost Host { get; }

            public EmbeddedServer Application { get; }

            /// <summary>
            /// Built anew on each read from the port the started server reports; Browser uses it as
            /// BaseAddress for the tests' relative paths.
            /// </summary>
            public Uri Uri => new Uri("http://127.0.0.1:" + Application.Port + "/");

            public void Dispose()
            {
                // The application's domain stays loaded until the test process ends: on Mono,
                // unloading an ASP.NET domain leaves the process's later socket I/O hanging.
                Host.Dispose();
                // Recursive delete removes the repository file together with its folder, after the
                // host has been disposed.
                Directory.Delete(m_Folder, true);
            }

            private static string ApplicationFolder()
            {
                // Walks up from the test assembly's folder until one holds
                // 040_obderio/Global.asax; if no ancestor does, GetDirectoryName ends at null and
                // Path.Combine throws.
                var folder = Path.GetDirectoryName(typeof(ObderioTests).Assembly.Location);
                while (!File.Exists(Path.Combine(folder, "040_obderio", "Global.asax")))
                {
                    folder = Path.GetDirectoryName(folder);
                }

                return Path.Combine(folder, "040_obderio");
            }
        }

        /// <summary>
        /// The 5250 host stand-in: it would send the sign-on screen; it counts the clients that
        /// connect.
        /// </summary>
        public sealed class FakeHost : FakeServerBase
        {
            /// <summary>
            /// Changed with Interlocked because sessions may be created on another thread than the
            /// test that reads Connections.
            /// </summary>
            private int m_Connections;

            public FakeHost() : base(IPAddress.Loopback, 0, 0)
            {
                // Serving starts before the constructor returns, so clients can connect as soon as
                // the host exists.
                StartSessionAsync();
            }

            public int Connections => m_Connections;

            protected override FakeSessionBase CreateSession(NetworkStream tcpStream)
            {
                // Counted before the data file is read, so a client counts as connected even if
                // building the replay fails.
                Interlocked.Increment(ref m_Connections);
                var signOn = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(ObderioTests).Assembly.Location), "Data", "signon.5250"));
                // The replay is the sign-on screen read from Data/signon.5250 as host data,
                // followed by one byte of client data.
                return new FakeImportedSession(tcpStream, new List<DataBuffer> { new HostData("Sign-on", signOn), new ClientData(new byte[1]) }, NullLoggerFactory.Instance);
            }
        }

        /// <summary>
        /// A browser: its own session cookie, redirects not followed.
        /// </summary>
        private HttpClient Browser()
        {
            // A new CookieContainer per client keeps each browser's session cookie apart; with
            // redirects off, the tests can assert the 302 and its Location.
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            return new HttpClient(handler) { BaseAddress = m_Server.Uri, Timeout = TimeSpan.FromSeconds(90) };
        }

        /// <summary>
        /// Blocks on the content read; the tests use .Result throughout rather than async test
        /// methods.
        /// </summary>
        private static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Pairs the arguments as key, value, key, value; the integer division drops an odd last
        /// one, e.g. 5 arguments give Range(0, 2) and two fields. Form() with no arguments gives an
        /// empty body.
        /// </summary>
        private static FormUrlEncodedContent Form(params string[] pairs) =>
            new FormUrlEncodedContent(Enumerable.Range(0, pairs.Length / 2).Select(i => new KeyValuePair<string, string>(pairs[2 * i], pairs[2 * i + 1])));

        [Fact]
        public void TheSessionPageOfAConnectionShowsTheLicenceErrorAndNeverReachesTheHost()
        {
            using (var browser = Browser())
            {
                // Opening a connection by name through the query string, as a user's link would.
                var response = browser.GetAsync("Session/ActiveSession?connection=STANDIN").Result;

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var page = Text(response);
                Assert.Contains("look-license-error", page);
                // No other session holds the licence, so there is none to close.
                Assert.DoesNotContain("name=\"sessionID\"", page);
                // Zero proves the licence gate answered before anything connected to the host.
                Assert.Equal(0, m_Server.Host.Connections);
            }
        }

        [Fact]
        public void InputPostedWithoutASessionGoesToTheClosedPageAsRedirectOrAjaxJson()
        {
            using (var browser = Browser())
            {
                // A plain form post without a session is expected to get 302 Found pointing at
                // /Session/CloseSession.
                var post = browser.PostAsync("Session/ActiveSession", Form("Action", "{Enter}", "TopScreen._nlctl1.Text", "QSECOFR")).Result;
                Assert.Equal(HttpStatusCode.Found, post.StatusCode);
                Assert.Equal("/Session/CloseSession", post.Headers.Location.OriginalString);

                // The same post with X-Requested-With: XMLHttpRequest, the header that marks an
                // AJAX call; instead of a redirect, the body must be JSON naming the same target.
                var ajax = new HttpRequestMessage(HttpMethod.Post, "Session/ActiveSession") { Content = Form("Action", "{Enter}") };
                ajax.Headers.Add("X-Requested-With", "XMLHttpRequest");
                var json = Text(browser.SendAsync(ajax).Result);
                Assert.Equal("{\"redirect\":\"/Session/CloseSession\"}", json);
                Assert.Equal(0, m_Server.Host.Connections);
            }
        }

        [Fact]
        public void CloseShowsTheClosedPageWhileRestartAndKillGoBackToTheLicenceGate()
        {
            using (var browser = Browser())
            {
                // The closed page is served even though the browser has no session.
                Assert.Contains("The session is closed.", Text(browser.GetAsync("Session/CloseSession").Result));

                var restart = browser.PostAsync("Session/RestartSession", Form()).Result;
                Assert.Equal(HttpStatusCode.Found, restart.StatusCode);
                Assert.Equal("/", restart.Headers.Location.OriginalString);

                // An unknown session ID is expected to redirect to the root, just as restart does.
                var kill = browser.PostAsync("Session/KillSession", Form("sessionID", "no-such-session")).Result;
                Assert.Equal(HttpStatusCode.Found, kill.StatusCode);
                Assert.Equal("/", kill.Headers.Location.OriginalString);

                // Following the redirect by hand shows that the root also ends at the licence
                // page.
                Assert.Contains("look-license-error", Text(browser.GetAsync(kill.Headers.Location.OriginalString).Result));
            }
        }

        [Fact]
        public void TheApiMeetsTheLicenceGateOnTheCallersSession()
        {
            using (var browser = Browser())
            {
                // One request for each verb and route tried here; all are sent before any answer
                // is checked.
                var answers = new[]
                {
                    browser.GetAsync("api/v1").Result,
                    browser.GetAsync("api/v1/App.Title").Result,
                    browser.PutAsync("api/v1/App.Title", new StringContent("\"x\"", Encoding.UTF8, "application/json")).Result,
                    browser.PostAsync("api/v1/App.Title", new StringContent("[]", Encoding.UTF8, "application/json")).Result,
                    browser.GetAsync("api/v1/webservices").Result,
                };

                foreach (var answer in answers)
                {
                    // The controller opens the caller's session in its constructor; the session
                    // monitor refuses it, and the answer is the pages' licence page.
                    Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                    Assert.Contains("look-license-error", Text(answer));
                }

                Assert.Equal(0, m_Server.Host.Connections);
            }
        }

        [Fact]
        public void ThePagesLoadTheScalingOfTheSettings()
        {
            using (var browser = Browser())
            {
                var page = Text(browser.GetAsync("Session/ActiveSession").Result);
                // Collects every stylesheet href in the page, fetches each through the same client
                // and joins all the CSS into one string.
                var css = string.Concat(System.Text.RegularExpressions.Regex.Matches(page, "<link rel=\"stylesheet\" type=\"text/css\" href=\"([^\"]+)\"")
                    .Cast<System.Text.RegularExpressions.Match>().Select(link => Text(browser.GetAsync(link.Groups[1].Value.TrimStart('/')).Result)));
                // The selector is searched with Environment.NewLine before the brace, so the match
                // relies on the server writing its CSS with the test process's line ending.
                var start = css.IndexOf(".look-scaled" + Environment.NewLine + "{", StringComparison.Ordinal);
                Assert.True(start >= 0);
                // Only the text from the selector to its first closing brace is checked, so a
                // scale found elsewhere in the CSS does not count.
                Assert.Contains("transform: scale(1.25,1.25);", css.Substring(start, css.IndexOf('}', start) - start));
            }
        }

        [Fact]
        public void TheDisplayAttributeStylesheetIsMadeFromTheDisplayScheme()
        {
            // The background attribute is the one named with the background's resource text.
            var name = StringResource.Load(ixrinia.Resources.Strings.IDS_DSP_BACKGROUND);
            // Single throws unless exactly one attribute of the default display scheme carries
            // that name.
            var background = new HttpSettings().Display.CurrentDisplayScheme.Single(attribute => attribute.Name == name);
            var selector = "." + background.CssName + Environment.NewLine + "{";
            using (var browser = Browser())
            {
                // The same stylesheet is expected from the controller action and from the static
                // content path.
                foreach (var path in new[] { "DynamicDisplayAttributes/GetContent", "Content/Session/Controls/DynamicDisplayAttributes.css" })
                {
                    var response = browser.GetAsync(path).Result;
                    Assert.Equal("text/css", response.Content.Headers.ContentType.MediaType);
                    var css = Text(response);
                    var start = css.IndexOf(selector, StringComparison.Ordinal);
                    Assert.True(start >= 0, selector);
                    // The rule must set the attribute's first background colour, in the form
                    // ToHtmlColorString writes it.
                    Assert.Contains("background-color: " + background.BackgroundColors[0].ToHtmlColorString() + ";", css.Substring(start, css.IndexOf('}', start) - start));
                    Assert.Contains(".host-red.reversed", css);
                }
            }
        }
    }

    /// <summary>
    /// A browser session of 040 as the session controller drives it, without the web server: the
    /// session made from the query string "?connection=STANDIN" connects to the 5250 host
    /// stand-in, shows its screen, and sends the typed input with Enter.
    /// </summary>
    public class ObderioSessionTests
    {
        /// <summary>
        /// Like FakeHost, but it sends the sign-on screen a second time after the client's record
        /// and keeps the client records that pass the filter below.
        /// </summary>
        private sealed class RecordingHost : FakeServerBase
        {
            public RecordingHost() : base(IPAddress.Loopback, 0, 0)
            {
                StartSessionAsync();
            }

            /// <summary>
            /// A BlockingCollection lets the test thread wait with TryTake for a record added on
            /// the session's thread.
            /// </summary>
            public BlockingCollection<byte[]> Received { get; } = new BlockingCollection<byte[]>();

            protected override FakeSessionBase CreateSession(NetworkStream tcpStream)
            {
                var signOn = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(ObderioTests).Assembly.Location), "Data", "signon.5250"));
                // Host data, then one client record, then the sign-on screen once more.
                return new RecordingSession(this, tcpStream, new List<DataBuffer> { new HostData("Sign-on", signOn), new ClientData(new byte[1]), new HostData("Again", signOn) });
            }

            private sealed class RecordingSession : FakeImportedSession
            {
                private readonly RecordingHost m_Host;

                public RecordingSession(RecordingHost host, NetworkStream tcpStream, List<DataBuffer> replay) : base(tcpStream, replay, NullLoggerFactory.Instance)
                {
                    m_Host = host;
                }

                public override async Task<byte[]> ReceiveDataAsync()
                {
                    var data = await base.ReceiveDataAsync();
                    // Keeps only records longer than 12 bytes whose bytes 2 and 3 hold those two
                    // values; the length check keeps the test's read of reply[12] in range.
                    if (data != null && data.Length > 12 && data[2] == 0x12 && data[3] == 0xA0)
                    {
                        m_Host.Received.Add(data);
                    }

                    // Every record is passed on unchanged, kept or not, so the replay goes on.
                    return data;
                }
            }
        }

        /// <summary>
        /// Gives each test a fresh folder, repository, host and session, and tears them down in the
        /// finally block in order: session, then repository, then folder. The using disposes the
        /// host last.
        /// </summary>
        private static void WithSession(Action<RecordingHost, HttpSession> test)
        {
            var folder = Path.Combine(Path.GetTempPath(), "obderio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var host = new RecordingHost())
            {
                var settings = new HttpSettings();
                settings.General.StoredRepositoryShared = Path.Combine(folder, "web.sid");
                // The file must exist before SharedSessionResources opens the repository named in
                // the settings.
                SidRepository.Create(settings.General.StoredRepositoryShared);
                var resources = new SharedSessionResources(settings);
                var connection = resources.Repository.ConnectionManager.NewConnection("STANDIN");
                connection.InternetAddress = "127.0.0.1";
                connection.TelnetPort = (ushort)host.Port;
                connection.DeviceType = ConnectionDevices.Display5250;
                connection.HostCodePage = 37;
                resources.Repository.ConnectionManager.Save(connection);

                // The query is passed as the NameValueCollection that ASP.NET would make from
                // "?connection=STANDIN".
                var session = HttpApplicationInstance.CreateSession(ClientType.Embedded, resources, new NameValueCollection { { "connection", "STANDIN" } }, 1, "browser");
                try
                {
                    // The test body only looks at ActiveScreen after this call.
                    session.SyncDisplayState();
                    test(host, session);
                }
                finally
                {
                    session.Dispose();
                    resources.Repository.Dispose();
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void ASessionOfAConnectionShowsTheHostScreenAndSendsTheInputWithEnter()
        {
            WithSession((host, session) =>
            {
                var screen = (Screen)session.ActiveScreen;
                // On the sign-on screen, row 5 column 10 holds the "User" label and row 5 column
                // 22 the entry field beside it.
                Assert.Equal("User . . :", ((Field)screen.FindFieldByRowCol(5, 10)).Text.Trim());

                // As the model binder sets the posted field, then the posted action.
                ((Field)screen.FindFieldByRowCol(5, 22)).Text = "QSECOFR";
                // Input and focus both go to the active screen; the action is the Enter key
                // written in braces.
                session.ProcessInput(new ActionConversionResult { InputAction = "{Enter}", InputScreen = InputScreenType.ActiveScreen, FocusScreen = InputScreenType.ActiveScreen });

                // Waits up to 30 seconds for a recorded client record and fails the test if none
                // arrives.
                Assert.True(host.Received.TryTake(out var reply, TimeSpan.FromSeconds(30)));
                Assert.Equal(0xF1, reply[12]);
                // Decoding the whole record with code page 37, the connection's host code page,
                // must show the typed text.
                Assert.Contains("QSECOFR", Encoding.GetEncoding(37).GetString(reply));
            });
        }

        [Fact]
        public void EachControlOfTheSessionPageGetsAPartialViewThatTakesItsField()
        {
            WithSession((host, session) =>
            {
                var screen = (Screen)session.ActiveScreen;
                // Besides the sign-on screen's fields, a menu button and a date field, which have partials of their own.
                screen.Controls.Add("Menu", ixrinia.Objects.ControlType.MenuButton, "Menu");
                screen.Controls.Add("Date", ixrinia.Objects.ControlType.DateCombo, null);
                // The same upward search as Server.ApplicationFolder, here to read the view files
                // from disk.
                var folder = Path.GetDirectoryName(typeof(ObderioTests).Assembly.Location);
                while (!File.Exists(Path.Combine(folder, "040_obderio", "Global.asax")))
                {
                    folder = Path.GetDirectoryName(folder);
                }

                // The first argument is passed as null; the model wraps the live session.
                var page = new obderio.ViewModels.Session.SessionViewModel(null, session.Resources.Settings, new obderio.Models.Session.SessionModel(session));
                Assert.Equal("TopScreen", page.ActiveForm.ID);
                // Only top-level visible controls are considered, and those for which
                // ResolveUserControl returns null are dropped.
                var partials = page.ActiveForm.Screen.Controls.Where(field => field.Parent == null && field.Visible)
                    .Select(field => (field, view: obderio.Views.Session.Controls.ControlFactory.ResolveUserControl(field))).Where(control => control.view != null).ToList();
                foreach (var (field, view) in partials)
                {
                    // The view's @model must take the field, or MVC refuses the partial and the page fails.
                    var model = File.ReadLines(Path.Combine(folder, "040_obderio", view.Substring(2))).First().Substring("@model ".Length);
                    // With throwOnError true, GetType fails the test when the model type is not in
                    // the fields assembly.
                    Assert.True(typeof(ixrinia.Fields.IField).Assembly.GetType(model, true).IsInstanceOfType(field), view + " " + field.GetType().Name);
                }

                // The order follows the screen's controls: two labels and the entry field from the
                // sign-on screen, then the two added controls.
                Assert.Equal(new[] { "LabelControl", "LabelControl", "TextBoxControl", "MenuButtonControl", "DateComboBoxControl" }, partials.Select(control => Path.GetFileNameWithoutExtension(control.view)));
                Assert.Contains("User", new obderio.ViewModels.Session.Controls.LabelViewModel(null, session.Resources.Settings, (ixrinia.Fields.ILabelField)screen.FindFieldByRowCol(5, 10)).HtmlText.ToString());
                // Every function key that has details must have its image file on disk.
                Assert.All(page.FunctionKeys.Where(key => key.Details != null), key => Assert.True(File.Exists(Path.Combine(folder, "040_obderio", key.ImagePath.Substring(2))), key.ImagePath));
            });
        }

        [Fact]
        public void ACaptionWithoutAnAccessKeyIsStillHtmlEncoded()
        {
            // Text with no access key is still HTML-encoded, so < becomes &lt;.
            Assert.Equal("Qty &lt; 10", obderio.Web.Helpers.HtmlStringHelper.EncodeTextWithMnumonic("Qty < 10"));
        }

        [Fact]
        public void ABareQueryValueStartsAsAnyTypeAndAnEmptyTypedOneIsDropped()
        {
            // As ASP.NET parses "?STANDIN&connection=": the bare value has no key.
            var options = QueryOption.BuildListFromQueryString(new NameValueCollection { { null, "STANDIN" }, { "connection", "" } });
            // Only one option is kept: the keyless STANDIN, typed Auto, while the empty connection
            // value is dropped.
            Assert.Equal(new[] { "Auto STANDIN" }, options.Select(option => option.Type + " " + option.Value));
        }

        [Fact]
        public void TheApiReadsSetsAndCallsTheObjectModelOfTheSignOnScreen()
        {
            WithSession((host, session) =>
            {
                // Request and Configuration are set by hand because no Web API pipeline runs; the
                // controller is given the session directly.
                var api = new obderio.Controllers.NewlookApiController(session) { Request = new HttpRequestMessage(), Configuration = new System.Web.Http.HttpConfiguration() };
                // Sets the request body, runs the action and its result synchronously, and returns
                // the status code, a space and the body, e.g. "200 \"Sign On\""; a null Content
                // leaves just "200 ".
                string Call(Func<Task<System.Web.Http.IHttpActionResult>> action, string body = "")
                {
                    api.Request.Content = new StringContent(body);
                    var response = action().Result.ExecuteAsync(CancellationToken.None).Result;
                    return (int)response.StatusCode + " " + response.Content?.ReadAsStringAsync().Result;
                }

                Assert.Equal("200 \"Sign On\"", Call(() => api.Get("App/ActiveForm/Title")));
                // The title, the label and the entry field (the function key is no control).
                Assert.Equal("200 3", Call(() => api.Get("App/ActiveForm/Controls/Count")));
                // A put answers 200 with no body, hence the trailing space.
                Assert.Equal("200 ", Call(() => api.Put("App/ActiveForm/ActiveControl/Text"), "\"QSECOFR\""));
                Assert.Equal("200 \"QSECOFR\"", Call(() => api.Get("App/ActiveForm/ActiveControl/Text")));
                Assert.Equal("QSECOFR", ((Field)((Screen)session.ActiveScreen).FindFieldByRowCol(5, 22)).Text);
                // GetPS accepts a region as a named object or as an array; at the entry field it
                // answers true, and the array [24, 80, 2, 1] answers false.
                Assert.Equal("200 true", Call(() => api.Post("App/GetPS"), "{\"row\": 5, \"column\": 22, \"width\": 10, \"height\": 1}"));
                Assert.Equal("200 false", Call(() => api.Post("App/GetPS"), "[24, 80, 2, 1]"));

                // A put on a new top-level name adds it to the root object, as Index then shows.
                Call(() => api.Put("Greeting"), "\"hello\"");
                // Substring(4) strips the "200 " prefix that Call adds, so the rest parses as
                // JSON.
                var root = Newtonsoft.Json.Linq.JObject.Parse(Call(() => Task.FromResult(api.Index())).Substring(4));
                Assert.Equal("hello", (string)root["Greeting"]);
                Assert.Equal(1, (int)root["App"]["Forms"]["Count"]);
                Assert.Equal("200 []", Call(() => api.GetWebServices()));
            });
        }
    }

    /// <summary>
    /// The rule the licence gate of the browser sessions rests on.
    /// </summary>
    [Collection("LicenseSingleton")]
    public class ObderioSessionMonitorTests
    {
        /// <summary>
        /// Makes a mock licence. A serverSessions of 0 or more also mocks IServerLocalLicense and
        /// sets ThinClientAllowedSessions; the default -1 gives a plain ILicense.
        /// </summary>
        private static ILicense Licence(bool valid, bool expired, int serverSessions = -1)
        {
            // As<ILicense> keeps a single mock that implements both interfaces, so all setups
            // below apply to the same object.
            var licence = serverSessions < 0 ? new Moq.Mock<ILicense>() : new Moq.Mock<IServerLocalLicense>().As<ILicense>();
            licence.Setup(l => l.IsValid).Returns(valid);
            licence.Setup(l => l.IsExpired).Returns(expired);
            if (serverSessions >= 0)
            {
                licence.As<IServerLocalLicense>().Setup(l => l.ThinClientAllowedSessions).Returns(serverSessions);
            }

            return licence.Object;
        }

        private static int SessionsStarted(ILicense licence)
        {
            // LicenseSingleton.License is global, so the previous licence is put back in finally;
            // the class sits in the LicenseSingleton collection, which xUnit never runs in
            // parallel with other members of that collection.
            var previous = LicenseSingleton.License;
            try
            {
                LicenseSingleton.License = licence;
                var monitor = new SessionMonitor(".");
                // Tries up to five sessions. On the first refusal it removes one session, adds it
                // back if any had started, and returns the count. With 3 allowed, adds succeed at
                // i = 0..2, fail at 3, the count drops to 2 and returns to 3.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        monitor.AddThinClientSession();
                    }
                    catch (LicenseException)
                    {
                        // The slot of a session that ends is free again.
                        monitor.RemoveThinClientSession();
                        if (i > 0)
                        {
                            monitor.AddThinClientSession();
                        }

                        return monitor.ThinClientCurrentSessions;
                    }
                }

                // Reached only when all five adds succeed.
                return monitor.ThinClientCurrentSessions;
            }
            finally
            {
                LicenseSingleton.License = previous;
            }
        }

        [Fact]
        public void NoBrowserSessionStartsWithoutAValidUnexpiredLicence()
        {
            Assert.Equal(0, SessionsStarted(new NullLicense(ProductType.ObderioDeveloper)));
            // Expired, though it would allow one session.
            Assert.Equal(0, SessionsStarted(new SingleServerLocalLicense(ProductType.ObderioDeveloper)));
            // Valid is false but not expired: still no session.
            Assert.Equal(0, SessionsStarted(Licence(valid: false, expired: false, serverSessions: 3)));
        }

        [Fact]
        public void AServerLicenceAllowsItsSessionCountAndTheDevelopersOneAtATime()
        {
            Assert.Equal(3, SessionsStarted(Licence(valid: true, expired: false, serverSessions: 3)));
            // A valid licence that is not a server licence admits one session: the second add is
            // refused.
            Assert.Equal(1, SessionsStarted(Licence(valid: true, expired: false)));
        }
    }
}
