/*
 * Tests that solution settings survive a save and a reload through IniSettings. Each test creates
 * a solution ini file in its own temporary folder, opens it through Open with a fixed test user,
 * changes and saves settings, then opens it again and checks what was read back. xUnit constructs
 * the class anew for each test, so every test gets a fresh folder, and Dispose removes it. Other
 * tests cover scheme files written beside the solution, older value formats appended to the file,
 * and failed loads that must leave IniFile null.
 */
using System;
using System.IO;
using System.Linq;
using ixrinia.Configuration;
using ixrinia.Utilities;
using ixrinia.Utilities.Platform;
using Xunit;

namespace ixrinia.Tests
{
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// Gives IniSettings a concrete UserSettings to work with; FileName is overridden as a
        /// plain settable property.
        /// </summary>
        private class SolutionUserSettings : UserSettings
        {
            public SolutionUserSettings() : base("SolutionUserSettings") { }

            public override string FileName { get; set; }
        }

        /// <summary>
        /// The fixed name decides the per-user file's suffix, which the first test expects as
        /// iniFile + ".tester".
        /// </summary>
        private class TestUser : IUserContext
        {
            public string Name => "tester";
        }

        /// <summary>
        /// The Guid in "N" format adds 32 hex digits, so tests running in parallel never share a
        /// folder.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "ixrinia-cfg-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the per-user file and any scheme files the test
            // wrote.
            Directory.Delete(m_Folder, true);
        }

        private string NewSolution()
        {
            var iniFile = Path.Combine(m_Folder, "Orders.ini");
            // The second argument becomes General.RepositoryShared, as the first test checks;
            // Shown.ini is created without one.
            IniSettings.CreateIniFile(iniFile, Path.Combine(m_Folder, "Orders.sid"));
            return iniFile;
        }

        private static IniSettings Open(string iniFile)
        {
            // A new IniSettings on each call means a reload sees only what was written to disk,
            // not state held in memory.
            var settings = new IniSettings(new SolutionUserSettings(), new TestUser());
            settings.Load(iniFile);
            return settings;
        }

        [Fact]
        public void SettingsSavedToANewSolutionFileHoldOnReloadAndTheUserKeepsHisCommands()
        {
            var iniFile = NewSolution();
            var settings = Open(iniFile);
            Assert.Equal(Path.Combine(m_Folder, "Orders.sid"), settings.General.RepositoryShared);

            settings.Display.Skin = DisplaySettings.Material;
            settings.Display.ScalingType = DisplayScalingType.Fixed;
            settings.Display.ScalingPercentage = 125;
            settings.General.LabelDescription = "Order entry";
            // Display and General are saved one by one. Commands get no Save call, so the test
            // expects AddRecent to persist by itself.
            settings.Display.Save();
            settings.General.Save();
            settings.Commands.AddRecent("WRKSPLF");
            settings.Commands.AddRecent("DSPMSG");

            var reloaded = Open(iniFile);

            Assert.Equal(DisplaySettings.Material, reloaded.Display.Skin);
            Assert.True(reloaded.Display.IsScalingFixed);
            Assert.Equal(125, reloaded.Display.ScalingPercentage);
            Assert.Equal("Order entry", reloaded.General.LabelDescription);
            // The newest command comes first: adding WRKSPLF and then DSPMSG reads back as DSPMSG,
            // WRKSPLF.
            Assert.Equal(new[] { "DSPMSG", "WRKSPLF" }, reloaded.Commands.History.ToArray());
            Assert.True(File.Exists(iniFile + ".tester"));
        }

        [Fact]
        public void EmulatorAndKeyboardSchemesAreWrittenBesideTheSolutionAndReadBack()
        {
            var iniFile = NewSolution();
            var settings = Open(iniFile);

            // Scheme files are named after the scheme, with .nlh for appearance and .nlk for keys,
            // in the solution's folder.
            var emulatorScheme = settings.Display.NewEmulatorAppearanceScheme("Green screen");
            emulatorScheme.ForegroundColors[2] = new LookColor(0, 200, 0);
            emulatorScheme.FontName = "Lucida Console";
            var keyScheme = settings.Keyboard.NewKeyScheme("Shop floor");
            keyScheme.AddKeyMap(new KeyMap("{F13}", "[pf1]", "Help key"));
            settings.Display.Save();
            settings.Keyboard.Save();

            Assert.True(File.Exists(Path.Combine(m_Folder, "Green screen.nlh")));
            Assert.True(File.Exists(Path.Combine(m_Folder, "Shop floor.nlk")));

            var reloaded = Open(iniFile);
            var loadedScheme = reloaded.Display.EmulatorAppearanceItems.Single(scheme => scheme.Name == "Green screen");
            Assert.Equal(new LookColor(0, 200, 0), loadedScheme.ForegroundColors[2]);
            // Attribute 11 was never changed, so it must come back as the default and not be lost
            // or zeroed by the save.
            Assert.Equal(EmulatorAppearanceScheme.GetDefaultAttribute(11).Color, loadedScheme[11].Color);
            Assert.Equal("Lucida Console", loadedScheme.FontName);

            var loadedKeys = reloaded.Keyboard.KeySchemes.Single(scheme => scheme.Name == "Shop floor");
            var keyMap = Assert.Single(loadedKeys.KeyMaps);
            Assert.Equal("Help key", keyMap.Description);
            Assert.Equal("{F13}", keyMap.KeyText);
            Assert.Equal("[pf1]", keyMap.NewKeys);
        }

        [Fact]
        public void PreferencesChangedAsTheIdePageDoesAreSavedToTheSolutionAndReadBack()
        {
            var iniFile = NewSolution();
            // As DeveloperFrameViewModel.ShowPreferenceSettings and PreferencesViewModel.InternalSave.
            var preferences = (IIniPreferenceSettings)Open(iniFile).Preferences;
            var other = Open(iniFile);
            preferences.HelpToolbars = false;
            preferences.ConfirmExit = false;
            preferences.IntermediateWait = 250;
            preferences.Save();

            // The solution opened again in settings that had read it before.
            other.Load(iniFile);
            var reloaded = other.Preferences;

            Assert.False(reloaded.HelpToolbars);
            Assert.False(reloaded.ConfirmExit);
            // ConfirmDelete was never set, so it must keep its default of true through the save.
            Assert.True(reloaded.ConfirmDelete);
            Assert.Equal(250, reloaded.IntermediateWait);
        }

        [Fact]
        public void ACommandWithCommasKeepsItsWholeTextInTheSolutionHistory()
        {
            var iniFile = NewSolution();
            var settings = Open(iniFile);
            // Commas inside the parentheses and quotes must not split the history entry into
            // several commands.
            settings.Commands.Add("CALL PGM(ORDERS) PARM('A','B')");
            settings.Commands.Save();

            Assert.Equal(new[] { "CALL PGM(ORDERS) PARM('A','B')" }, Open(iniFile).Commands.History.ToArray());
        }

        [Fact]
        public void TheMenuMaskColourOfAnOlderSolutionFileIsRead()
        {
            var iniFile = NewSolution();
            // The older key MenuTransColor, in its own [Menus] section, must be read as
            // Display.MenuMaskColor.
            File.AppendAllText(iniFile, "\r\n[Menus]\r\nMenuTransColor=0x00FF00FF\r\n");

            Assert.Equal(new LookColor("0x00FF00FF"), Open(iniFile).Display.MenuMaskColor);
        }

        [Fact]
        public void AHiddenConnectionDialogStoredAsAnOlderNumberIsReadTheRightWayRound()
        {
            var hidden = NewSolution();
            // The older numeric form: -1 must read as hidden and 0 as shown, not the other way
            // round.
            File.AppendAllText(hidden, "\r\n[Preferences]\r\nHideConnectionDialog=-1\r\n");
            Assert.True(Open(hidden).Preferences.HideConnectionDialog);

            var shown = Path.Combine(m_Folder, "Shown.ini");
            IniSettings.CreateIniFile(shown);
            File.AppendAllText(shown, "\r\n[Preferences]\r\nHideConnectionDialog=0\r\n");
            Assert.False(Open(shown).Preferences.HideConnectionDialog);
        }

        [Fact]
        public void ACategoryResetToItsDefaultsIsSavedToTheSchemeFile()
        {
            var schemeFile = Path.Combine(m_Folder, "Dark.nlg");
            // The scheme stands alone without IniSettings, and Save writes to the path in File.
            var scheme = new GraphicalAppearanceScheme { Name = "Dark", File = schemeFile };
            scheme[DisplayCategory.FIXEDTEXT].ForegroundColors[0] = new LookColor(0, 200, 0);
            scheme.Save();

            // As GraphicalSchemeViewModel.ResetToDefaults on the scheme read back.
            var loaded = GraphicalAppearanceScheme.LoadFrom(schemeFile);
            // The reset must replace the green foreground set above; comparing with the default
            // attribute after a fresh load shows the reset reached the file.
            loaded.ApplyDefaults(loaded[DisplayCategory.FIXEDTEXT]);
            loaded.Save();

            Assert.True(GraphicalAppearanceScheme.GetDefaultAttribute(DisplayCategory.FIXEDTEXT)
                .Compare(GraphicalAppearanceScheme.LoadFrom(schemeFile)[DisplayCategory.FIXEDTEXT]));
        }

        [Fact]
        public void AnEmulatorFontWithoutSizeReadsAsSizeZeroAndTakesANewSize()
        {
            // A font string with no size prefix; as the assertions show, the stored form is
            // "size.name", such as "12.Courier New".
            var scheme = new EmulatorAppearanceScheme { Font = "Courier New" };

            Assert.Equal(0, scheme.FontSize);
            scheme.FontSize = 12;
            Assert.Equal("12.Courier New", scheme.Font);
            Assert.Equal("Courier New", scheme.FontName);
        }

        [Fact]
        public void AFileThatIsNoSolutionIsRefusedAndNotTakenAsTheSettingsFile()
        {
            var notASolution = Path.Combine(m_Folder, "Notes.ini");
            // A plain ini file not made by CreateIniFile must be rejected even though it has a
            // known section.
            File.WriteAllText(notASolution, "[General]\r\nLabelDescription=Notes\r\n");
            var settings = new IniSettings(new SolutionUserSettings(), new TestUser());

            Assert.ThrowsAny<Exception>(() => settings.Load(notASolution));

            // After a failed load the path must not be kept as the settings file.
            Assert.Null(settings.IniFile);
        }

        [Fact]
        public void TheNextSchemeFileCountsTheNumberUp()
        {
            // With no number the name gets 1 (Dark becomes Dark1); an existing trailing number is
            // raised by one (Dark2 becomes Dark3).
            Assert.Equal(Path.Combine(m_Folder, "Dark1.nlg"), IniSettings.MakeNextFile(Path.Combine(m_Folder, "Dark.nlg")));
            Assert.Equal(Path.Combine(m_Folder, "Dark3.nlg"), IniSettings.MakeNextFile(Path.Combine(m_Folder, "Dark2.nlg")));
        }

        [Fact]
        public void LoadingAMissingSettingsFileThrowsAndLeavesNothingLoaded()
        {
            var settings = new IniSettings(new SolutionUserSettings(), new TestUser());

            // The exception type is exact, and FileName must be the path that was asked for.
            var error = Assert.Throws<FileNotFoundException>(() => settings.Load(Path.Combine(m_Folder, "Missing.ini")));

            Assert.Equal(Path.Combine(m_Folder, "Missing.ini"), error.FileName);
            Assert.Null(settings.IniFile);
        }
    }
}
