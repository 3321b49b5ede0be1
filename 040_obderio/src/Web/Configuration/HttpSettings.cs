/*
 * Holds the web application's settings on top of the shared Settings and converts them to and from
 * the HttpConfiguration XML layout. From copies a solution's settings and a user's sign-on into a
 * fresh instance. Deserialize reads an element through the shared serializer: it turns missing
 * strings into empty ones and keeps the built-in defaults where most optional values are absent.
 * Serialize writes the same properties back as text. The display scheme travels as one formatted
 * string per display category, matched to categories by position through s_GraphicalFields, and
 * ParseDisplayAttribute reads the form that DisplayAttribute.ToFormattedString writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using ixrinia.Configuration;
using ixrinia.Utilities;

namespace obderio.Web.Configuration
{
    /// <summary>
    /// The settings of the web application: the solution's display, general, command, keyboard and
    /// preference settings plus the web's own (skin, admins, start-up, sign-on). They travel as the
    /// <see cref="HttpConfiguration"/> XML document ("settings") that the embedded server hands out
    /// through its settings pipe.
    /// </summary>
    public class HttpSettings : Settings, IHttpSettings
    {
        /// <summary>
        /// One serializer for both directions. Deserialize and Serialize use the same
        /// HttpConfiguration root, so each reads what the other writes.
        /// </summary>
        private static readonly XmlSerializer s_Serializer = new XmlSerializer(typeof(HttpConfiguration));

        /// <summary>
        /// The entries of display/appearance/graphical, in <see cref="DisplayCategory"/> order: entry
        /// N holds the display attribute of category N as "font",0xBBGGRR,... (8 background and 8
        /// foreground colours).
        /// </summary>
        private static readonly FieldInfo[] s_GraphicalFields = typeof(HttpConfiguration.GraphicalBits)
            .GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(field => field.MetadataToken).ToArray();

        public string ActiveSkin { get; set; } = string.Empty;

        public string[] AdminsList { get; set; } = new string[0];

        public string ConnectionName { get; set; } = string.Empty;

        public int RedirectionDelay { get; set; }

        public string StartupMacro { get; set; } = string.Empty;

        public string StartupOption { get; set; } = string.Empty;

        public string ShowImages { get; set; } = string.Empty;

        public string ShowFunctionkey { get; set; } = string.Empty;

        /// <summary>
        /// Seconds to wait for the next screen (HttpApplicationInstance turns it into milliseconds).
        /// </summary>
        public int WaitForScreenDelay { get; set; } = 5;

        public string WebServicesNamespace { get; set; } = string.Empty;

        public string SignonUsername { get; set; } = string.Empty;

        public string SignonPassword { get; set; } = string.Empty;

        /// <summary>
        /// Each read builds a new Credentials from the two strings, so changing that object does
        /// not change the settings unless it is assigned back. The setter needs a non-null value.
        /// </summary>
        public Credentials Credentials
        {
            get => new Credentials(SignonUsername, SignonPassword);
            set
            {
                SignonUsername = value.Username;
                SignonPassword = value.Password;
            }
        }

        /// <summary>
        /// Takes the settings of a solution and the common sign-on of the user, as the embedded server
        /// gets them.
        /// </summary>
        public static HttpSettings From(ISettings settings, ICommonUserConfiguration userConfiguration)
        {
            // With null settings, only the defaults and the sign-on are filled in.
            var httpSettings = new HttpSettings();
            if (settings != null)
            {
                httpSettings.General.StoredRepositoryShared = settings.General.RepositoryShared;
                httpSettings.General.StoredRepositoryUser = settings.General.RepositoryUser;
                httpSettings.General.GoogleMapsApiKey = settings.General.GoogleMapsApiKey;

                httpSettings.Display.ScalingPercentage = settings.Display.ScalingPercentage;
                httpSettings.Display.Maintain24x80FontAspectRatio = settings.Display.Maintain24x80FontAspectRatio;
                httpSettings.Display.Maintain27x132FontAspectRatio = settings.Display.Maintain27x132FontAspectRatio;
                httpSettings.Display.LayoutCompatibility = settings.Display.LayoutCompatibility;
                // Builds a new scheme in this instance and copies the attributes into it, instead
                // of holding on to the source scheme.
                httpSettings.CopyDisplayScheme(settings.Display.CurrentDisplayScheme);

                httpSettings.Commands.MaxCommands = settings.Commands.MaxCommands;
                foreach (var command in settings.Commands)
                {
                    httpSettings.Commands.Add(command);
                }

                httpSettings.Preferences.IntermediateWait = settings.Preferences.IntermediateWait;
                httpSettings.Preferences.SuppressBrowseScreen = settings.Preferences.SuppressBrowseScreen;
                httpSettings.Preferences.KeepAlive = settings.Preferences.KeepAlive;
                httpSettings.Preferences.TimeoutRetryLimit = settings.Preferences.TimeoutRetryLimit;
            }

            if (userConfiguration != null)
            {
                // A null sign-on value becomes an empty string, so From never leaves these
                // properties null.
                httpSettings.SignonUsername = userConfiguration.SignonUsername ?? string.Empty;
                httpSettings.SignonPassword = userConfiguration.SignonPassword ?? string.Empty;
            }

            return httpSettings;
        }

        /// <summary>
        /// Reads the settings from a "settings" element in the <see cref="HttpConfiguration"/> layout.
        /// </summary>
        public static HttpSettings Deserialize(XmlElement element)
        {
            // The element must match the HttpConfiguration layout. Otherwise
            // XmlSerializer.Deserialize throws InvalidOperationException.
            var configuration = (HttpConfiguration)s_Serializer.Deserialize(new XmlNodeReader(element));
            var settings = new HttpSettings
            {
                ActiveSkin = configuration.Skins.ActiveSkin ?? string.Empty,
                AdminsList = configuration.RoleManager.Admins ?? new string[0],
                ConnectionName = configuration.Preferences.ConnectionName ?? string.Empty,
                RedirectionDelay = configuration.Preferences.RedirectionDelay,
                StartupMacro = configuration.Preferences.StartupMacro ?? string.Empty,
                StartupOption = configuration.Preferences.StartupOption ?? string.Empty,
                ShowImages = configuration.Preferences.ShowImages ?? string.Empty,
                ShowFunctionkey = configuration.Preferences.ShowFunctionkey ?? string.Empty,
                WebServicesNamespace = configuration.WebServices.Namespace ?? string.Empty,
                SignonUsername = configuration.SignOn.SignonUsername ?? string.Empty,
                SignonPassword = configuration.SignOn.SignonPassword ?? string.Empty,
            };

            // An absent delay keeps the default of 5 seconds.
            if (configuration.Preferences.WaitForScreenDelay != null)
            {
                settings.WaitForScreenDelay = configuration.Preferences.WaitForScreenDelay.Value;
            }

            settings.General.StoredRepositoryShared = configuration.Repository.SharedSidFile ?? string.Empty;
            settings.General.StoredRepositoryUser = configuration.Repository.LocalSidFile ?? string.Empty;
            settings.General.GoogleMapsApiKey = configuration.General.GoogleMapsApiKey ?? string.Empty;

            // A missing scaling factor means 100 percent.
            settings.Display.ScalingPercentage = configuration.Preferences.ScalingFactor ?? 100;
            settings.Display.Maintain24x80FontAspectRatio = configuration.Display.Maintain24x80FontAspectRatio;
            settings.Display.Maintain27x132FontAspectRatio = configuration.Display.Maintain27x132FontAspectRatio;
            // The name is parsed case-insensitively, which matches the ToString text Serialize
            // writes. An empty or unknown name keeps the default mode.
            if (Enum.TryParse(configuration.Display.LayoutCompatibility, true, out LayoutCompatibilityMode layoutCompatibility))
            {
                settings.Display.LayoutCompatibility = layoutCompatibility;
            }

            object graphical = configuration.Display.Appearance.GraphicalBackgroundColours;
            // Deserialize always creates a scheme named "Web" and makes it current. The loop stops
            // at the shorter of the field list and the scheme, so any extra categories on either
            // side are ignored. An empty entry leaves its category at the scheme's defaults.
            var scheme = settings.Display.CreateDspScheme("Web");
            settings.Display.CurrentDspSchemeName = scheme.Name;
            for (var category = 0; category < s_GraphicalFields.Length && category < scheme.Count; category++)
            {
                var text = (string)s_GraphicalFields[category].GetValue(graphical);
                if (!string.IsNullOrEmpty(text))
                {
                    ParseDisplayAttribute(text, scheme[category]);
                }
            }

            // CommandMax is stored as text. A value that is not an invariant integer keeps the
            // current maximum.
            if (int.TryParse(configuration.Commands.CommandMax, NumberStyles.Integer, CultureInfo.InvariantCulture, out var maxCommands))
            {
                settings.Commands.MaxCommands = maxCommands;
            }

            // The history is split on newlines and empty lines are dropped: "a\n\nb" gives the
            // commands "a" and "b". Serialize joins with "\n", so empty commands do not survive a
            // round trip.
            foreach (var command in (configuration.Commands.CommandHistory ?? string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                settings.Commands.Add(command);
            }

            if (configuration.Preferences.IntermediateWait != null)
            {
                settings.Preferences.IntermediateWait = configuration.Preferences.IntermediateWait.Value;
            }

            // A missing value means false here, while the other optional preferences keep their
            // defaults.
            settings.Preferences.SuppressBrowseScreen = configuration.Preferences.SuppressBrowseScreen ?? false;
            settings.Preferences.KeepAlive = configuration.Preferences.KeepAlive;
            if (configuration.Preferences.TimeoutRetryLimit != null)
            {
                settings.Preferences.TimeoutRetryLimit = configuration.Preferences.TimeoutRetryLimit.Value;
            }

            return settings;
        }

        /// <summary>
        /// Writes the settings as a "settings" document in the <see cref="HttpConfiguration"/> layout.
        /// </summary>
        public string Serialize()
        {
            var configuration = new HttpConfiguration();
            configuration.Skins.ActiveSkin = ActiveSkin;
            configuration.RoleManager.Admins = AdminsList;
            configuration.Preferences.ConnectionName = ConnectionName;
            configuration.Preferences.RedirectionDelay = RedirectionDelay;
            configuration.Preferences.StartupMacro = StartupMacro;
            configuration.Preferences.StartupOption = StartupOption;
            configuration.Preferences.ShowImages = ShowImages;
            configuration.Preferences.ShowFunctionkey = ShowFunctionkey;
            configuration.Preferences.WaitForScreenDelay = WaitForScreenDelay;
            configuration.Preferences.ScalingFactor = Display.ScalingPercentage;
            configuration.Preferences.IntermediateWait = Preferences.IntermediateWait;
            configuration.Preferences.SuppressBrowseScreen = Preferences.SuppressBrowseScreen;
            configuration.Preferences.KeepAlive = Preferences.KeepAlive;
            configuration.Preferences.TimeoutRetryLimit = Preferences.TimeoutRetryLimit;
            configuration.WebServices.Namespace = WebServicesNamespace;
            configuration.SignOn.SignonUsername = SignonUsername;
            configuration.SignOn.SignonPassword = SignonPassword;

            configuration.Repository.SharedSidFile = General.RepositoryShared;
            configuration.Repository.LocalSidFile = General.RepositoryUser;
            configuration.General.GoogleMapsApiKey = General.GoogleMapsApiKey;

            configuration.Display.Maintain24x80FontAspectRatio = Display.Maintain24x80FontAspectRatio;
            configuration.Display.Maintain27x132FontAspectRatio = Display.Maintain27x132FontAspectRatio;
            configuration.Display.LayoutCompatibility = Display.LayoutCompatibility.ToString();

            // Held as object so that FieldInfo.SetValue changes the very instance that is cast and
            // stored below. If GraphicalBits is a struct, setting fields on an unboxed local would
            // change only a copy.
            object graphical = new HttpConfiguration.GraphicalBits();
            var scheme = Display.CurrentDisplayScheme;
            for (var category = 0; category < s_GraphicalFields.Length && category < scheme.Count; category++)
            {
                // Each category is written as ToFormattedString, the form ParseDisplayAttribute
                // reads back.
                s_GraphicalFields[category].SetValue(graphical, scheme[category].ToFormattedString());
            }

            configuration.Display.Appearance.GraphicalBackgroundColours = (HttpConfiguration.GraphicalBits)graphical;

            // Written with the invariant culture, so Deserialize's invariant integer parse accepts
            // it.
            configuration.Commands.CommandMax = Commands.MaxCommands.ToString(CultureInfo.InvariantCulture);
            configuration.Commands.CommandHistory = string.Join("\n", Commands);

            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                // The serializer writes to a StringWriter, whose encoding is UTF-16, so the XML
                // declaration names utf-16.
                s_Serializer.Serialize(writer, configuration);
                return writer.ToString();
            }
        }

        private void CopyDisplayScheme(GraphicalAppearanceScheme source)
        {
            // A null or nameless source gives a scheme named "Web", which keeps its defaults when
            // the source is null. Otherwise the scheme takes the source's name.
            var scheme = Display.CreateDspScheme(string.IsNullOrEmpty(source?.Name) ? "Web" : source.Name);
            Display.CurrentDspSchemeName = scheme.Name;
            if (source == null)
            {
                return;
            }

            // Attributes are copied by position, up to the shorter of the two schemes.
            for (var category = 0; category < scheme.Count && category < source.Count; category++)
            {
                scheme[category].Copy(source[category], false);
            }
        }

        /// <summary>
        /// Reads "font",0xCOLORREF x 16 (as DisplayAttribute.ToFormattedString writes it) into the
        /// attribute; text of another form leaves the attribute as it is.
        /// </summary>
        private static void ParseDisplayAttribute(string text, DisplayAttribute attribute)
        {
            var elements = StringHelper.SplitQuoted(text.Trim(), ',');
            // The text needs at least 17 elements: the font, then 16 colours. Extra elements are
            // ignored, and fewer leave the attribute unchanged.
            if (elements.Length < 17)
            {
                return;
            }

            // All colours are parsed into a local array first, so one bad value returns before
            // anything is written and the attribute is never left half-updated.
            var colors = new LookColor[16];
            for (var i = 0; i < 16; i++)
            {
                var element = elements[i + 1].Trim();
                // A "0x" prefix is parsed as hex, anything else as bare decimal digits, with no
                // sign allowed. "0x0000FF" and "255" both give 255.
                var parsed = element.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    ? uint.TryParse(element.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var colorRef)
                    : uint.TryParse(element, NumberStyles.None, CultureInfo.InvariantCulture, out colorRef);
                if (!parsed)
                {
                    return;
                }

                colors[i] = LookColor.FromCOLORREF(colorRef);
            }

            // The font is set only after all 16 colours have parsed.
            attribute.Font = elements[0].Trim();
            // Elements 1 to 8 fill the background colours and 9 to 16 the foreground colours. For
            // example, element 9 becomes ForegroundColors[0].
            for (var i = 0; i < 8; i++)
            {
                attribute.BackgroundColors[i] = colors[i];
                attribute.ForegroundColors[i] = colors[i + 8];
            }
        }
    }
}
