/*
 * Keeps window position and state, reading them from and writing them to an XML section of the
 * user settings named by Client. The constructor resets to defaults and then loads, so anything
 * absent or unreadable in the stored section leaves the default in place; Save serializes the
 * current values, hands the section to UserSettings and asks it to persist.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
    public class RuntimeSettings : IRuntimeSettings
    {
        public IUserSettings UserSettings { get; }
        public Rect? WindowPosition { get; set; }
        public WindowState WindowState { get; set; }

        public string Client { get; }

        public RuntimeSettings(
            IUserSettings userSettings,
            string client = "Runtime")
        {
            UserSettings = userSettings;
            Client = client;
            // Reset and Deserialize are virtual, so derived overrides run here, before the derived
            // constructor's own body.
            Reset();
            Load();
        }

        public virtual void Reset()
        {
            WindowPosition = null;
            WindowState = WindowState.Normal;
        }

        public void Load()
        {
            var rootElement = UserSettings.GetSection(Client);
            Deserialize(rootElement);
        }

        public void Save()
        {
            var rootElement = Serialize();
            UserSettings.SetSection(Client, rootElement);
            UserSettings.Save();
        }

        protected virtual void Deserialize(XElement rootElement)
        {
            var settingsElement = rootElement?.Element("Window");
            if (settingsElement is null) return;

            var windowPositionAttribute = settingsElement.Attribute("position");
            // A position that Rect.Parse rejects is ignored and the value set by Reset is kept.
            if (windowPositionAttribute is not null)
            {
                try
                {
                    WindowPosition = Rect.Parse((string)windowPositionAttribute);
                }
                catch { }
            }

            // The match is case-sensitive: "Maximized" parses, while "maximized" fails and keeps
            // the previous state.
            if (settingsElement.Attribute("state") is { } windowStateAttribute
                && Enum.TryParse<WindowState>((string)windowStateAttribute, false, out var windowState))
            {
                WindowState = windowState;
            }
        }

        protected virtual XElement Serialize()
        {
            var settingsElement = new XElement("Window", new XAttribute("state", WindowState.ToString()));

            if (WindowPosition.HasValue)
            {
                // Written with the invariant culture, e.g. "10,20,800,600" for a rect at 10,20
                // sized 800 by 600, which Rect.Parse reads back.
                settingsElement.SetAttributeValue("position", WindowPosition.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            var rootElement = new XElement(Client);
            rootElement.Add(settingsElement);
            return rootElement;
        }
    }
}
