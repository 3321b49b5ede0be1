using System;
using System.Xml.Linq;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    /// <summary>
    /// Options of the installation that hold across solutions: who the user is, the SmartFrame
    /// start page, skin and language of the IDE, its toolbars and the embedded web server ports.
    /// </summary>
    public interface IOptions
    {
        string UserName { get; set; }
        string Company { get; set; }
        string SmartFrameURL { get; set; }
        string SkinName { get; set; }
        string Language { get; set; }

        bool LoadLastIniFile { get; set; }
        bool ShowStartupPage { get; set; }
        bool AnimateSelectorBar { get; set; }
        bool ShowWpfRuntime { get; set; }

        bool ShowDebuggingToolBar { get; set; }
        bool ShowBrowserPreviewToolBar { get; set; }
        bool ShowMacroEditorToolBar { get; set; }
        bool ShowAlignToolBar { get; set; }
        bool ShowSpacingToolBar { get; set; }
        bool ShowOrderToolBar { get; set; }

        int ObderioPortStart { get; set; }
        int ObderioPortEnd { get; set; }
        bool ObderioPortRandom { get; set; }
        bool ObderioAllowRemote { get; set; }

        void Save();
    }

    /// <summary>
    /// The options, kept as the attributes of the Options section of the user settings file; a
    /// missing attribute gives the default.
    /// </summary>
    public class Options : IOptions
    {
        private const string SectionName = "Options";
        private readonly IUserSettings m_UserSettings;

        public Options(IUserSettings userSettings)
        {
            m_UserSettings = userSettings;
            // Loads at once, so a new instance already holds the file's values or the defaults.
            Load();
        }

        /// <summary>
        /// The user name an unset UserName falls back to: the Windows user.
        /// </summary>
        public static string GetDefaultUserName() => Environment.UserName;

        public string UserName { get; set; }
        public string Company { get; set; }
        public string SmartFrameURL { get; set; }
        public string SkinName { get; set; }
        public string Language { get; set; }

        public bool LoadLastIniFile { get; set; }
        public bool ShowStartupPage { get; set; }
        public bool AnimateSelectorBar { get; set; }
        public bool ShowWpfRuntime { get; set; }

        public bool ShowDebuggingToolBar { get; set; }
        public bool ShowBrowserPreviewToolBar { get; set; }
        public bool ShowMacroEditorToolBar { get; set; }
        public bool ShowAlignToolBar { get; set; }
        public bool ShowSpacingToolBar { get; set; }
        public bool ShowOrderToolBar { get; set; }

        public int ObderioPortStart { get; set; }
        public int ObderioPortEnd { get; set; }
        public bool ObderioPortRandom { get; set; }
        public bool ObderioAllowRemote { get; set; }

        public void Load()
        {
            // A missing section reads as an empty one, so every option takes its default.
            XElement section = m_UserSettings.GetSection(SectionName) ?? new XElement(SectionName);

            // Only a missing attribute gives the default. An empty attribute reads as an empty
            // string, and a present but malformed boolean or number throws FormatException.
            string Text(string name, string defaultValue) => (string)section.Attribute(name) ?? defaultValue;
            bool Flag(string name, bool defaultValue) => (bool?)section.Attribute(name) ?? defaultValue;
            int Number(string name, int defaultValue) => (int?)section.Attribute(name) ?? defaultValue;

            // Same fallback as GetDefaultUserName. After a Save with a null UserName the attribute
            // is empty, so later loads give an empty name, not this one.
            UserName = Text(nameof(UserName), Environment.UserName);
            Company = Text(nameof(Company), string.Empty);
            SmartFrameURL = Text(nameof(SmartFrameURL), string.Empty);
            SkinName = Text(nameof(SkinName), DisplaySettings.Classic);
            Language = Text(nameof(Language), string.Empty);

            LoadLastIniFile = Flag(nameof(LoadLastIniFile), true);
            ShowStartupPage = Flag(nameof(ShowStartupPage), true);
            AnimateSelectorBar = Flag(nameof(AnimateSelectorBar), true);
            ShowWpfRuntime = Flag(nameof(ShowWpfRuntime), false);

            ShowDebuggingToolBar = Flag(nameof(ShowDebuggingToolBar), true);
            ShowBrowserPreviewToolBar = Flag(nameof(ShowBrowserPreviewToolBar), true);
            ShowMacroEditorToolBar = Flag(nameof(ShowMacroEditorToolBar), true);
            ShowAlignToolBar = Flag(nameof(ShowAlignToolBar), true);
            ShowSpacingToolBar = Flag(nameof(ShowSpacingToolBar), true);
            ShowOrderToolBar = Flag(nameof(ShowOrderToolBar), true);

            // The port defaults 8080 and 8099 apply only while the attributes are absent.
            ObderioPortStart = Number(nameof(ObderioPortStart), 8080);
            ObderioPortEnd = Number(nameof(ObderioPortEnd), 8099);
            ObderioPortRandom = Flag(nameof(ObderioPortRandom), false);
            ObderioAllowRemote = Flag(nameof(ObderioAllowRemote), false);
        }

        public void Save()
        {
            // Replaces the whole section and writes every attribute, so after one Save no option
            // falls back to its default any more. Null strings are stored as empty strings, and
            // booleans are written as true or false.
            m_UserSettings.SetSection(SectionName, new XElement(SectionName,
                new XAttribute(nameof(UserName), UserName ?? string.Empty),
                new XAttribute(nameof(Company), Company ?? string.Empty),
                new XAttribute(nameof(SmartFrameURL), SmartFrameURL ?? string.Empty),
                new XAttribute(nameof(SkinName), SkinName ?? string.Empty),
                new XAttribute(nameof(Language), Language ?? string.Empty),
                new XAttribute(nameof(LoadLastIniFile), LoadLastIniFile),
                new XAttribute(nameof(ShowStartupPage), ShowStartupPage),
                new XAttribute(nameof(AnimateSelectorBar), AnimateSelectorBar),
                new XAttribute(nameof(ShowWpfRuntime), ShowWpfRuntime),
                new XAttribute(nameof(ShowDebuggingToolBar), ShowDebuggingToolBar),
                new XAttribute(nameof(ShowBrowserPreviewToolBar), ShowBrowserPreviewToolBar),
                new XAttribute(nameof(ShowMacroEditorToolBar), ShowMacroEditorToolBar),
                new XAttribute(nameof(ShowAlignToolBar), ShowAlignToolBar),
                new XAttribute(nameof(ShowSpacingToolBar), ShowSpacingToolBar),
                new XAttribute(nameof(ShowOrderToolBar), ShowOrderToolBar),
                new XAttribute(nameof(ObderioPortStart), ObderioPortStart),
                new XAttribute(nameof(ObderioPortEnd), ObderioPortEnd),
                new XAttribute(nameof(ObderioPortRandom), ObderioPortRandom),
                new XAttribute(nameof(ObderioAllowRemote), ObderioAllowRemote)));
            // Persists only after the section has been replaced above.
            m_UserSettings.Save();
        }
    }

    /// <summary>
    /// The options of this user, read from the user settings file on first use.
    /// </summary>
    public static class OptionsSingleton
    {
        private static Options s_Options;

        /// <summary>
        /// Created and loaded on first access, from GlobalUserSettings.Instance.
        /// </summary>
        public static Options Options => s_Options ?? (s_Options = new Options(GlobalUserSettings.Instance));

        /// <summary>
        /// Reads the options again, for example after another program has changed them.
        /// </summary>
        public static void Reload()
        {
            // Refreshes the same instance, so references to it see the new values. Before first
            // access, the getter loads once and this call loads again.
            Options.Load();
        }
    }
}
