/*
 * Tests the logic under the runtime client: command-line parsing, the session's key queue, naming
 * of saved screens, breakpoints kept in a registry, the deployment file, the usage and transaction
 * recorders, and events merged across sessions. The constructor points the static
 * DataPathResolver.BasePath at a fresh temporary folder and Dispose restores it. Relative solution
 * names therefore resolve into that folder, and every file a test writes is removed. Most
 * collaborators are Moq mocks, and the tests drive the code under test by raising the mocks'
 * events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.Session;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Deployment;
using ixrinia.RuntimeClient.Helpers;
using ixrinia.RuntimeClient.TransactionRecorder;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using Moq;
using Xunit;

namespace ixrinia.Tests
{
    /// <summary>
    /// The logic under the runtime client's windows (037), as the client's start and its session
    /// view model use it.
    /// </summary>
    public class RuntimeClientTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "ixrinia rt " + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// BasePath is static and shared, so its value is saved here and put back in Dispose so
        /// later tests see it unchanged.
        /// </summary>
        private readonly string m_BasePath = DataPathResolver.BasePath;

        public RuntimeClientTests()
        {
            Directory.CreateDirectory(m_Folder);
            // From here on, names such as "shop.ini" resolve to files in the test folder.
            DataPathResolver.BasePath = m_Folder;
        }

        public void Dispose()
        {
            DataPathResolver.BasePath = m_BasePath;
            Directory.Delete(m_Folder, true);
        }

        // --- start: the command line -------------------------------------------------------------

        [Fact]
        public void TheClientsCommandLineSetsItsStartup()
        {
            var solution = Path.Combine(m_Folder, "shop.ini");
            File.WriteAllText(solution, string.Empty);
            var parameters = new CommandLineParameters();

            // Traced by the asserts: -i"/shop.ini" finds the file in the base folder; -c and -r
            // give the connection and runnable; -t3 is three seconds; -vr is Robotic; 11.1.2 is
            // the version; a bare name becomes the startup file; unknown -zz is reported as
            // invalid.
            parameters.Apply($"-i\"/shop.ini\" -cMAIN -rLogon -t3 -vr 11.1.2 --squirrel-firstrun order.nl -zz");

            Assert.Equal(solution, parameters.StartupSolution);
            Assert.Equal("MAIN", parameters.StartupConnection);
            Assert.Equal("Logon", parameters.StartupRunnable);
            Assert.Equal(TimeSpan.FromSeconds(3), parameters.KeepAliveTimeout);
            Assert.Equal(RecognitionLevel.Robotic, parameters.StartupRecognitionLevel);
            Assert.Equal(new System.Version(11, 1, 2), parameters.Version);
            Assert.Equal(SquirrelState.FirstRun, parameters.SquirrelState);
            Assert.Equal("order.nl", parameters.StartupFile);
            Assert.Equal(new[] { "-zz" }, parameters.InvalidParametersList);
        }

        [Fact]
        public void ASolutionThatIsFoundLaterTurnsEarlierBadSolutionsIntoWarnings()
        {
            var solution = Path.Combine(m_Folder, "shop.ini");
            File.WriteAllText(solution, string.Empty);
            var missing = "-imissing.ini";

            // "missing.ini" does not exist, but a later -i finds "shop.ini", so the bad one ends
            // up among the warnings rather than the invalid options; "-q1" is unknown and invalid.
            var parameters = new CommandLineParameters(missing, "-q1", "-ishop.ini");

            Assert.Equal(solution, parameters.StartupSolution);
            Assert.Equal(new[] { missing }, parameters.WarningParametersList);
            Assert.Equal(new[] { "-q1" }, parameters.InvalidParametersList);
        }

        [Fact]
        public void ViewModeLettersApplyInTurnAndABadLetterIsReportedAlone()
        {
            // The letters are applied one at a time: g, then x, which is reported alone as "-vx",
            // then n, which leaves Noodle as the final level.
            var parameters = new CommandLineParameters("-vgxn");

            Assert.Equal(RecognitionLevel.Noodle, parameters.StartupRecognitionLevel);
            Assert.Equal(new[] { "-vx" }, parameters.InvalidParametersList);
        }

        // --- keys: the session's key queue -------------------------------------------------------

        [Fact]
        public void KeysAScriptSendsWithoutWaitingGoThroughTheKeyboardBuffer()
        {
            var (queue, buffer, issuer) = KeyQueue(new Mock<IScreen>().Object);

            // With wait false, the whole string, aid key included, goes to the buffer as a single
            // entry and the issuer is never called.
            Assert.True(queue.IssueKeys("ab{Enter}", 0, false));

            buffer.Verify(b => b.Add("ab{Enter}"), Times.Once);
            issuer.Verify(i => i.IssueKey(It.IsAny<KeyPlusModifiers>()), Times.Never);
        }

        [Fact]
        public void KeysSentWithWaitGoToTheHostInOrderWhileTheAidKeyJoinsTheBuffer()
        {
            var (queue, buffer, issuer) = KeyQueue(new Mock<IScreen>().Object);
            var sent = new List<string>();
            // The callback records each key's text in the order it is issued; Returns(true)
            // reports every key as accepted.
            issuer.Setup(i => i.IssueKey(It.IsAny<KeyPlusModifiers>())).Callback<KeyPlusModifiers>(k => sent.Add(k.Text)).Returns(true);

            // With wait true, "a" and "b" go to the host in order, while "{Enter}" is added to the
            // buffer instead.
            queue.IssueKeys("a{Enter}b", 0, true);

            Assert.Equal(new[] { "a", "b" }, sent);
            buffer.Verify(b => b.Add("{Enter}"), Times.Once);
        }

        private static (RuntimeKeyQueue, Mock<IKeyboardBuffer>, Mock<ApplicationContext.IKeyIssuer>) KeyQueue(IScreen activeScreen)
        {
            var displayManager = new Mock<IDisplayManager>();
            displayManager.Setup(d => d.ActiveScreen).Returns(activeScreen);
            var buffer = new Mock<IKeyboardBuffer>();
            var issuer = new Mock<ApplicationContext.IKeyIssuer>();
            // The event queue is a bare mock and logging is discarded, so only the buffer and
            // issuer are observed.
            var queue = new RuntimeKeyQueue(displayManager.Object, new Mock<IEventQueue>().Object, issuer.Object, NullLoggerFactory.Instance, buffer.Object);
            return (queue, buffer, issuer);
        }

        // --- save screens ------------------------------------------------------------------------

        [Fact]
        public void SavedScreensTakeTheFirstFreeNumberAmongFilesOfTheirExtension()
        {
            File.WriteAllText(Path.Combine(m_Folder, "Screen0001.nl"), string.Empty);
            File.WriteAllText(Path.Combine(m_Folder, "Screen0003.nl"), string.Empty);
            File.WriteAllText(Path.Combine(m_Folder, "Screen0002.txt"), string.Empty);

            // Only ".nl" files count, so "Screen0002.txt" leaves 2 free; the first gap is taken
            // rather than 4, one past the highest.
            Assert.Equal("Screen0002.nl", SaveScreenHelper.NextFileName(m_Folder, ".nl"));
        }

        // --- breakpoints in the registry ---------------------------------------------------------

        [Fact]
        public void ScriptBreakPointsAreStoredWithoutTemporaryOnesAndReadBackOnce()
        {
            var registry = new MemoryRegistry();
            var store = new RegistryBreakPointStore(registry);

            // Three breakpoints: two identical ones and one built with a trailing true, which the
            // test title treats as temporary.
            store.SaveBreakPointCollection(new[]
            {
                new BreakPoint("Logon", 5, 40, 12),
                new BreakPoint("Logon", 9, 80, 3, true),
                new BreakPoint("Logon", 5, 40, 12)
            }, "Logon", true);

            // The stored value is a byte array of 24 bytes, and loading yields the non-temporary
            // breakpoint just once.
            Assert.Equal(24, ((byte[])registry.Values["Logon"]).Length);
            Assert.Equal(new[] { new BreakPoint("Logon", 5, 40, 12) }, store.LoadRunnableBreakPoints("Logon", true));
        }

        [Fact]
        public void AnEmptyBreakPointListRemovesTheStoredValue()
        {
            var registry = new MemoryRegistry();
            var store = new RegistryBreakPointStore(registry);
            store.SaveBreakPointCollection(new[] { new BreakPoint("Menu", 2) }, "Menu", false);

            // The new list holds only a temporary breakpoint, so nothing is left to store and the
            // existing value is deleted rather than overwritten.
            store.SaveBreakPointCollection(new[] { new BreakPoint("Menu", 2, true) }, "Menu", false);

            Assert.False(registry.Values.ContainsKey("Menu"));
            Assert.Empty(store.LoadRunnableBreakPoints("Menu", false));
        }

        /// <summary>
        /// Keeps values by name only, ignoring section and key. DeleteKey clears every value, and
        /// EnumerateValues throws, so these tests only pass if the store never enumerates.
        /// </summary>
        internal class MemoryRegistry : IRegistry
        {
            public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

            public RegistryValue[] EnumerateValues(RegistrySection section, string key) => throw new NotSupportedException();
            public void SetValue(RegistrySection section, string key, string name, RegistryType type, object value, RegistryOption option = RegistryOption.CreateAlways) => Values[name] = value;
            public object GetValue(RegistrySection section, string key, string name, RegistryType type) => Values.TryGetValue(name, out var value) ? value : null;
            public bool TryGetValue(RegistrySection section, string key, string name, RegistryType type, out object value) => Values.TryGetValue(name, out value);
            public void DeleteValue(RegistrySection section, string key, string name) => Values.Remove(name);
            public void DeleteKey(RegistrySection section, string key) => Values.Clear();
        }

        // --- deployment --------------------------------------------------------------------------

        [Fact]
        public void TheDeploymentFileKeepsItsSettingsAndShortcuts()
        {
            var file = Path.Combine(m_Folder, DeploymentConfiguration.DeploymentConfigurationFileName);
            var configuration = new DeploymentConfiguration { SquirrelUrlOrPath = @"\\server\releases", Name = "shop", Title = "Shop", UpdateMode = DeploymentUpdateMode.Silent };
            // The shortcut names the client executable and sets solution, connection, runnable and
            // a ShowWindow of 7.
            configuration.Add(new DesktopShortcut("Shop", "IXRINIA.CLIENT.EXE") { StartupSolution = "shop.ini", StartupConnection = "MAIN", StartupRunnable = "startup", ShowWindow = 7 });
            configuration.Save(file);

            Assert.True(DeploymentConfiguration.TryLoadFromFile(file, out var loaded));

            Assert.Equal(@"\\server\releases", loaded.SquirrelUrlOrPath);
            Assert.Equal(DeploymentUpdateMode.Silent, loaded.UpdateMode);
            var shortcut = Assert.Single(loaded.Shortcuts);
            // The executable type is derived from the executable name; the expected command line
            // quotes the solution and the connection and has no part for the runnable.
            Assert.Equal(ExecutableType.Smartclient, shortcut.ExecutableType);
            Assert.Equal("-i\"shop.ini\" -c\"MAIN\"", shortcut.CommandLine);
            Assert.Equal(7, shortcut.ShowWindow);
        }

        [Fact]
        public void AnOwnProgramsShortcutStartsWithItsArgumentsOnly()
        {
            // For any other executable, only AdditionalArguments form the command line, and
            // StartupSolution is left out.
            var shortcut = new DesktopShortcut("Tool", @"C:\tools\tool.exe") { StartupSolution = "shop.ini", AdditionalArguments = "/x" };

            Assert.Equal(ExecutableType.Custom, shortcut.ExecutableType);
            Assert.Equal("/x", shortcut.CommandLine);
        }

        [Fact]
        public void AnUnreadableDeploymentFileIsReportedNotThrown()
        {
            var file = Path.Combine(m_Folder, "broken.config");
            // An unclosed element, so reading fails; this overload returns false with a null
            // configuration and hands back the exception.
            File.WriteAllText(file, "<Deployment");

            Assert.False(DeploymentConfiguration.TryLoadFromFile(file, out var loaded, out var exception));
            Assert.Null(loaded);
            Assert.NotNull(exception);
        }

        // --- usage recorder ----------------------------------------------------------------------

        [Fact]
        public void TheUsageRecordingGoesToTheUsersFileBesideTheSolution()
        {
            var session = new Mock<IOpenAccessDisplayHostSession>();
            var displayManager = new Mock<IDisplayManager>();
            displayManager.Setup(d => d.DisplayHostSession).Returns(session.Object);
            var solution = new Mock<IRuntimeSolution>();
            solution.Setup(s => s.SettingsFileName).Returns(Path.Combine(m_Folder, "shop.ini"));
            var recorder = new UsageRecorder(displayManager.Object, solution.Object);

            // Raising Disconnected on the mocked session makes the recorder write its file.
            session.Raise(s => s.Disconnected += null, new Connection(), null);

            // Example: "shop.ini" by user U gives "shop.U.nlrecording" in the same folder.
            var file = Path.Combine(m_Folder, $"shop.{Environment.UserName}.nlrecording");
            Assert.Equal(file, recorder.RecordingFile);
            Assert.EndsWith("<disconnected />", File.ReadAllLines(file).Single());
        }

        // --- sessions of the shell -------------------------------------------------------------

        [Fact]
        public void EachHandlerGetsASessionsExternalEventOnceWithItsValue()
        {
            var session = new Mock<ISession>();
            var sessions = new Mock<ISessionProvider>();
            // Returns takes a lambda, so each enumeration gets a fresh enumerator instead of one
            // that is already used up.
            sessions.Setup(p => p.GetEnumerator()).Returns(() => new List<ISession> { session.Object }.GetEnumerator());
            var events = new MultiSessionEvents(sessions.Object, null);
            var values = new List<object>();
            // Two handlers subscribe, so each event is expected twice in values.
            events.SessionExternalEventTriggered += (sender, e) => values.Add(e.EventValue);
            events.SessionExternalEventTriggered += (sender, e) => values.Add(e.EventValue);

            session.Raise(s => s.SessionExternalEventTriggered += null, new SessionExternalEventArgs("Session1", "Saved", 1));
            events.TriggerCustomEvent("Ready", 2);

            // 1 comes from the session's own event and 2 from TriggerCustomEvent, each passed once
            // to both handlers, in that order.
            Assert.Equal(new object[] { 1, 1, 2, 2 }, values);
        }
        // --- transaction recorder ----------------------------------------------------------------

        [Fact]
        public void TheRecorderMakesAStepOfEachScreenAndReportsTheInputAndKeyOfTheScreenShown()
        {
            // Registers object meta info before the container is built from the test solution's
            // module.
            ObjectMetaInfoRegistry.Current.RegisterApplicationObjectMetaInfo();
            var solution = new ApplicationContextTests.TestSolution(m_Folder);
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ApplicationContextTests.TestApplicationModule(solution));
            using (solution.Repository)
            using (var container = builder.Build())
            {
                // Host screens as the session's display manager makes them.
                var screens = container.Resolve<ISessionProvider>().StartupSession.LifetimeScope.Resolve<IScreenFactory>();
                var signOn = screens.CreateScreen(HostForm(solution.Repository, "Sign On"));
                var menu = screens.CreateScreen(HostForm(solution.Repository, "Main Menu"));
                var host = new Mock<IOpenAccessDisplayHostSession>();
                var displayManager = new Mock<IDisplayManager>();
                displayManager.Setup(d => d.DisplayHostSession).Returns(host.Object);
                var steps = new List<Screen>();
                var inputs = new List<string>();
                var keys = new List<VirtualKey>();
                // As the session view model starts recording.
                using (var recorder = new TransactionRecorder(displayManager.Object, NullDispatcher.Instance))
                {
                    recorder.AddStep += (sender, e) => steps.Add(e.Screen);
                    recorder.FieldChanged += (sender, e) => inputs.Add(((Field)e.Field).Text.Trim());
                    recorder.SendScreen += (sender, e) => keys.Add(e.Key);

                    // Receiving a screen makes the recorder add a step for it.
                    displayManager.Raise(d => d.ReceivedScreen += null, new ScreenEventArgs(signOn));
                    // As the display manager does when it shows the screen.
                    signOn.IsEventsEnabled = true;
                    // The entry field added at row 5 is found here through FindFieldByRowCol(5,
                    // 22).
                    var user = (TextBoxField)signOn.FindFieldByRowCol(5, 22);
                    user.Text = "QSECOFR";
                    // Change reports the typed text, which the handler trims.
                    user.Change();
                    ((Field)signOn.FindFieldByRowCol(5, 10)).TriggerEvent("OnChange", null);
                    // Sending with Enter reports the key, and it must be the only key.
                    displayManager.Raise(d => d.SendScreen += null, new SendScreenEventArgs(signOn, VirtualKey.Enter));
                    displayManager.Raise(d => d.ReceivedScreen += null, new ScreenEventArgs(menu));
                    // A change on the sign-on field after the menu arrived adds no second input.
                    user.Change();
                    host.Setup(h => h.IsHostBusy).Returns(true);
                    // With the host busy, this received screen adds no third step.
                    displayManager.Raise(d => d.ReceivedScreen += null, new ScreenEventArgs(menu));
                }

                Assert.Equal(new[] { signOn, menu }, steps);
                Assert.Equal(new[] { "QSECOFR" }, inputs);
                Assert.Equal(VirtualKey.Enter, Assert.Single(keys));
                // The screens are disposed here, since the block that ends the container does not
                // do it.
                signOn.Dispose();
                menu.Dispose();
            }
        }

        /// <summary>
        /// A host screen whose form is saved in the solution as the designer saves it, with the
        /// canvas layout: the classic layout measures fonts through Win32 GDI, which only Windows has.
        /// </summary>
        private static HostScreenData HostForm(SidRepository repository, string title)
        {
            var builder = new HostScreenData.Builder();
            builder.AddTitle(0, 35, title);
            builder.AddStaticField(5, 9, "User . . :");
            builder.AddEntryField(5, 21, 10, "", DbcsType.Neither);
            var data = builder.Build();
            var form = new HostScreen(new RecognitionConfiguration(), repository, data);
            SidFind.ApplyBestScreenID(form);
            var screenID = new ScreenID { Name = title, Locale = LocalesHelper.LOCALE_ALL };
            Assert.True(form.ExtractScreenID(screenID));
            form.SetShort((ushort)ScreenPropertyCodes.LayoutEngine, (short)LayoutEngine.Canvas);
            // A new record is created directly, since each title is saved only once per solution.
            var record = repository.CreateEmpty(screenID);
            (record.HostScreenData, record.ScreenBuffer) = form.Serialize();
            repository.AddOrUpdate(record, null);
            // Returns the built data rather than the form, so the test's factory builds its own
            // screen from it.
            return data;
        }
    }
}
