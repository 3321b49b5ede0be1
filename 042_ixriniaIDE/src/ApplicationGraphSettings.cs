/*
 * Holds the application graph's user options and stores them as an AppGraph section of the user
 * settings. The constructor sets defaults and then calls Load, which overwrites only the values
 * present in the section. Save writes every value back as a new section and saves the settings
 * store, and without a store both methods do nothing and the defaults stay.
 */
using System;
using System.Xml.Linq;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    public class ApplicationGraphSettings
    {
        private IUserSettings UserSettings { get; }
        public string LastLoadedFile { get; set; }
        public double ScaleFactor { get; set; }
        public int SidePanelWidth { get; set; }
        public bool UseFontSizes { get; set; }
        public bool UseHeatMap { get; set; }
        public bool UseOpacity { get; set; }
        public bool UsePenThickness { get; set; }

        public ApplicationGraphSettings(IUserSettings userSettings)
        {
            UserSettings = userSettings;
            LastLoadedFile = string.Empty;
            ScaleFactor = 1.0;
            SidePanelWidth = 300;
            UseFontSizes = false;
            UseHeatMap = false;
            UseOpacity = false;
            UsePenThickness = false;

            Load();
        }

        public void Load()
        {
            if (UserSettings == null)
            {
                return;
            }
            XAttribute attr;
            var root = UserSettings.GetSection("AppGraph");
            if (root == null) return;
            // Explicit XAttribute casts read XML formats such as true or 1.5 independent of
            // culture and throw FormatException on malformed text.
            if ((attr = root.Attribute("mru")) != null)
            {
                LastLoadedFile = (string)attr;
            }
            var options = root.Element("Options");
            if (options != null)
            {
                if ((attr = options.Attribute("scale")) != null)
                {
                    ScaleFactor = (double)attr;
                }
                if ((attr = options.Attribute("useFontSizes")) != null)
                {
                    UseFontSizes = (bool)attr;
                }
                if ((attr = options.Attribute("useHeatMap")) != null)
                {
                    UseHeatMap = (bool)attr;
                }
                if ((attr = options.Attribute("useOpacity")) != null)
                {
                    UseOpacity = (bool)attr;
                }
                if ((attr = options.Attribute("usePenThickness")) != null)
                {
                    UsePenThickness = (bool)attr;
                }
            }
            var sidePanel = root.Element("SidePanel");
            if (sidePanel != null)
            {
                if ((attr = sidePanel.Attribute("width")) != null)
                {
                    SidePanelWidth = (int)attr;
                }
            }
        }

        public void Save()
        {
            if (UserSettings == null)
            {
                return;
            }
            // XAttribute writes doubles and booleans in XML format, so they read back the same
            // under any culture.
            var options = new XElement("Options", new[]
            {
                new XAttribute("scale", ScaleFactor),
                new XAttribute("useFontSizes", UseFontSizes),
                new XAttribute("useHeatMap", UseHeatMap),
                new XAttribute("useOpacity", UseOpacity),
                new XAttribute("usePenThickness", UsePenThickness)
            });
            var sidePanel = new XElement("SidePanel", new XAttribute("width", SidePanelWidth));
            var root = new XElement("AppGraph", new[]
            {
                options, sidePanel
            });
            // An empty file name is left out, so Load keeps the empty default.
            if (!string.IsNullOrEmpty(LastLoadedFile))
            {
                root.Add(new XAttribute("mru", LastLoadedFile));
            }
            // The section is replaced as a whole, so any element not written here is dropped.
            UserSettings.SetSection("AppGraph", root);
            UserSettings.Save();
        }
    }
}
