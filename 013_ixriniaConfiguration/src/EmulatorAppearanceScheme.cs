using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ixrinia.Configuration.PInvoke;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    /// <summary>
    /// Provides the emulator appearance scheme structure and PInvoke interoperability.
    /// </summary>
    /// <remarks>
    /// Maintained for reverse compatibility.
    /// </remarks>
    public class EmulatorAppearanceScheme : ObservableObject, IReadOnlyList<ScreenAttribute>, IDataValidator
    {
        /// <summary>
        /// Default name, colour and flags for one of the sixteen screen attributes; the resource id
        /// passed to the constructor is not kept.
        /// </summary>
        private struct SchemeDefault
        {
            public string Name { get; }
            public uint Color { get; }
            public ushort Flags { get; }

            public SchemeDefault(string name, uint resourceId, uint color, ushort flags)
            {
                Name = name;
                Color = color;
                Flags = flags;
            }
        }

        /// <summary>
        /// Order matters: entries 0 to 7 are backgrounds and 8 to 15 foregrounds, and the index is
        /// the attribute slot used by LoadDefaults, LoadFrom and Save.
        /// </summary>
        private static readonly SchemeDefault[] SchemeDefaults =
        {
            new SchemeDefault("Background Black", 5138u, LookColor.RGB_BLACK, 0),
            new SchemeDefault("Background Blue", 5047u, LookColor.ConvertToCOLORREF(120, 144, 240), 0),
            new SchemeDefault("Background Green", 5045u, LookColor.RGB_GREEN, 0),
            new SchemeDefault("Background Cyan", 5046u, LookColor.RGB_CYAN, 0),
            new SchemeDefault("Background Red", 5044u, LookColor.RGB_RED, 0),
            new SchemeDefault("Background Magenta", 5043u, LookColor.RGB_PINK, 0),
            new SchemeDefault("Background Yellow", 5042u, LookColor.RGB_YELLOW, 0),
            new SchemeDefault("Background White", 5041u, LookColor.RGB_WHITE, 0),
            new SchemeDefault("Foreground Black", 5138u, LookColor.RGB_BLACK, 0),
            new SchemeDefault("Foreground Blue", 5047u, LookColor.ConvertToCOLORREF(120, 144, 240), 0),
            new SchemeDefault("Foreground Green", 5045u, LookColor.RGB_GREEN, 0),
            new SchemeDefault("Foreground Cyan", 5046u, LookColor.RGB_CYAN, 0),
            new SchemeDefault("Foreground Red", 5044u, LookColor.RGB_RED, 0),
            new SchemeDefault("Foreground Magenta", 5043u, LookColor.RGB_PINK, 0),
            new SchemeDefault("Foreground Yellow", 5042u, LookColor.RGB_YELLOW, 0),
            new SchemeDefault("Foreground White", 5041u, LookColor.RGB_WHITE, 0)
        };

        /// <summary>
        /// The font to be used by all the emulator screens.
        /// </summary>
        string m_Font;

        /// <summary>
        /// Indexed view that converts between LookColor and the COLORREF held by each
        /// ScreenAttribute; despite the name, the setter writes the colour back into the shared
        /// attribute.
        /// </summary>
        public class ReadOnlyColors
        {
            private readonly IList<ScreenAttribute> m_ScreenAttributes;

            public ReadOnlyColors(IList<ScreenAttribute> screenAttributes)
            {
                m_ScreenAttributes = screenAttributes;
            }

            public LookColor this[int index]
            {
                // The list holds the same ScreenAttribute objects as the scheme, so reads and
                // writes go straight to the scheme's attributes.
                get { return LookColor.FromCOLORREF(m_ScreenAttributes[index].Color); }
                set { m_ScreenAttributes[index].Color = value.ToCOLORREF(); }
            }
        }

        ReadOnlyColors m_BackgroundColors;
        ReadOnlyColors m_ForegroundColors;

        // Mimic the structure of the emulator appearance data.
        readonly ScreenAttribute[] m_ScreenAttributes;

        /// <summary>
        /// Colours used to colour the background of the emulator screens.
        /// </summary>
        public ReadOnlyColors BackgroundColors
        {
            // Built once on first use from slots 0 to 7; the list copies references, and
            // LoadDefaults resets the entries in place, so it stays tied to the array.
            get { return m_BackgroundColors ??
                         (m_BackgroundColors = new ReadOnlyColors(m_ScreenAttributes.Take(8).ToList())); }
        }

        /// <summary>
        /// Colours used to colour the foreground of the emulator screens.
        /// </summary>
        public ReadOnlyColors ForegroundColors
        {
            // Slots 8 to 15; cached like BackgroundColors.
            get { return m_ForegroundColors ??
                         (m_ForegroundColors = new ReadOnlyColors(m_ScreenAttributes.Skip(8).Take(8).ToList())); }
        }

        /// <summary>
        /// The name identifying the appearance scheme.
        /// </summary>
        string m_SchemeName;

        /// <summary>
        /// The fully qualified file name of the scheme storage.
        /// </summary>
        string m_File;

        /// <summary>
        /// This event will raise the NameValidation event to bubble up the stack
        /// until it is handled and the result accepted.
        /// The default case is returns that the name is a valid name that is not in use.
        /// </summary>
        public event EventHandler<NameValidationArgs> NameValidation;

        /// <summary>
        /// Constructs an EmulatorAppearanceScheme and loads the default values for
        /// the data members.
        /// </summary>
        public EmulatorAppearanceScheme()
        {
            m_File = string.Empty;
            m_Font = ConfigurationConstants.FontDefault;

            // Always sixteen slots; every loop and bounds check in this class assumes that length.
            m_ScreenAttributes = new ScreenAttribute[16];
            LoadDefaults();
        }

        /// <summary>
        /// Loads defaults for the screen attributes used by the scheme.
        /// </summary>
        public void LoadDefaults()
        {
            // Resets existing slots in place, so ReadOnlyColors views cached before this call
            // stay tied to the scheme's attributes.
            for (int index = 0; index < 16; ++index)
            {
                if (m_ScreenAttributes[index] == null)
                    m_ScreenAttributes[index] = GetDefaultAttribute(index);
                else
                    m_ScreenAttributes[index].Copy(GetDefaultAttribute(index));
            }
        }

        /// <summary>
        /// Returns a new attribute each call, so callers can change it without touching
        /// SchemeDefaults; null outside 0 to 15.
        /// </summary>
        public static ScreenAttribute GetDefaultAttribute(int index)
        {
            if (index < 0 || index >= 16)
                return null;

            var attribute = new ScreenAttribute
            {
                Name = SchemeDefaults[index].Name,
                Color = SchemeDefaults[index].Color,
                Flags = SchemeDefaults[index].Flags
            };

            return attribute;
        }

        /// <summary>
        /// Index into configuration settings based on screen appareance attribute definitions.
        /// </summary>
        /// <param name="index">Offset into the colour attributes array.</param>
        /// <returns>Returns the ScreenAttribute at the index, otherwise returns null.</returns>
        public ScreenAttribute this[int index]
        {
            get
            {
                if (index < 0 || index >= 16)
                    return null;

                return m_ScreenAttributes[index];
            }
        }

        public IEnumerator<ScreenAttribute> GetEnumerator()
        {
            return m_ScreenAttributes.Cast<ScreenAttribute>().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => m_ScreenAttributes.Length;

        /// <summary>
        /// Unlike the public indexer, this one throws on an out-of-range index instead of returning
        /// null.
        /// </summary>
        ScreenAttribute IReadOnlyList<ScreenAttribute>.this[int index] => m_ScreenAttributes[index];

        /// <summary>
        /// Returns the name of the scheme.
        /// </summary>
        /// <returns>Returns the Name of the scheme.</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The name identifying the appearance scheme.
        /// </summary>
        public string Name
        {
            get { return m_SchemeName; }
            set { SetProperty(ref m_SchemeName, value); }
        }

        /// <summary>
        /// Provides the name of the appearance scheme file.
        /// </summary>
        public string File
        {
            get { return m_File; }
            set { SetProperty(ref m_File, value); }
        }

        /// <summary>
        /// The font to be used by all the emulator screens.
        /// </summary>
        public string Font
        {
            get { return m_Font; }
            set { SetProperty(ref m_Font, value); }
        }

        /// <summary>
        /// Style is held as suffixes on the font string, e.g. "10.Courier.bold.italic"; Contains
        /// makes a font name holding ".bold" read as bold.
        /// </summary>
        public bool IsFontBold
        {
            get { return m_Font.Contains(".bold"); }
            set
            {
                if (value != IsFontBold)
                {
                    // Appends to the end, so the order of suffixes follows the order they were set
                    // in.
                    m_Font = value ? m_Font + ".bold" : m_Font.Replace(".bold", string.Empty);
                    OnPropertyChanged("IsFontBold");
                }
            }
        }

        public bool IsFontItalic
        {
            get { return m_Font.Contains(".italic"); }
            set
            {
                if (value != IsFontItalic)
                {
                    m_Font = value ? m_Font + ".italic" : m_Font.Replace(".italic", string.Empty);
                    OnPropertyChanged("IsFontItalic");
                }
            }
        }

        public bool IsFontUnderline
        {
            get { return m_Font.Contains(".underline"); }
            set
            {
                if (value != IsFontUnderline)
                {
                    m_Font = value ? m_Font + ".underline" : m_Font.Replace(".underline", string.Empty);
                    OnPropertyChanged("IsFontUnderline");
                }
            }
        }


        /// <summary>
        /// The size is the text before the first dot; with no dot, or a non-numeric prefix, the
        /// size is 0.
        /// </summary>
        public int FontSize
        {
            get
            {
                var index = m_Font.IndexOf(".", StringComparison.Ordinal);
                int.TryParse(m_Font.Substring(0, Math.Max(index, 0)), out var res);
                return res;
            }
            set
            {
                if (value != FontSize)
                {
                    var index = m_Font.IndexOf(".", StringComparison.Ordinal);
                    // Keeps everything from the first dot on, e.g. "10.Courier.bold" set to 12
                    // becomes "12.Courier.bold".
                    var subStr = index < 0 ? "." + m_Font : m_Font.Remove(0, index);
                    m_Font = value + subStr;
                    OnPropertyChanged("FontSize");
                }
            }
        }

        /// <summary>
        /// The name is the text between the first and second dots, e.g. "10.Courier.bold" gives
        /// "Courier"; with no dot the whole string is returned.
        /// </summary>
        public string FontName
        {
            get
            {
                var name = m_Font;
                var index = m_Font.IndexOf(".", StringComparison.Ordinal);
                if (index != -1)
                {
                    // endIndex is measured from after the first dot, so it serves directly as the
                    // Substring length.
                    int endIndex = name.Remove(0, index + 1).IndexOf('.');
                    name = endIndex != -1 ? name.Substring(index + 1, endIndex) : name.Substring(index + 1);
                }

                return name;
            }
            set
            {
                if (value != FontName)
                {
                    // Rebuilds the string in the fixed order size, name, bold, italic, underline.
                    var str = FontSize + "." + value;
                    if (IsFontBold)
                        str += ".bold";
                    if (IsFontItalic)
                        str += ".italic";
                    if (IsFontUnderline)
                        str += ".underline";

                    m_Font = str;
                    OnPropertyChanged("FontName");
                }
            }
        }

        public virtual IDictionary<string, string> Errors
        {
            get
            {
                var errors = new Dictionary<string, string>();
                // Whitespace-only names count as missing.
                if (string.IsNullOrEmpty(Name?.Trim()))
                {
                    errors.Add("Name", "Name is mandatory.\n");
                }
                else
                {
                    // Handlers set Accepted; with no handler, acceptance rests on
                    // NameValidationArgs' own default.
                    var args = new NameValidationArgs(Name);
                    NameValidation?.Invoke(this, args);
                    if (!args.Accepted)
                        errors.Add("Name", "Name is already in use.\n");
                }
                return errors;
            }
        }

        public virtual bool Validate()
        {
            IDictionary<string, string> errors = Errors;
            ValidationOccurred?.Invoke(this, new ValidationArgs(errors));
            return errors == null || errors.Count == 0;
        }

        public virtual event EventHandler<ValidationArgs> ValidationOccurred;

        /// <summary>
        /// Loads Name and Attributes of a scheme.
        /// </summary>
        /// <param name="schemeFileName">Full path for the scheme file that this class wraps.</param>
        public static EmulatorAppearanceScheme LoadFrom(string schemeFileName)
        {
            return LoadFrom(new IniFile{FileName = schemeFileName});
        }

        public static EmulatorAppearanceScheme LoadFrom(IIniFile schemeIniFile)
        {
            var scheme = new EmulatorAppearanceScheme { File = schemeIniFile.FileName };

            // Only .nlh files carry a header section; other files are read for attributes alone.
            if (schemeIniFile.FileName.EndsWith(".nlh", StringComparison.OrdinalIgnoreCase))
            {
                var description = new StringBuilder(256);
                // A .nlh file with no Description is rejected as a whole.
                if (0 == schemeIniFile.GetString("newlook Screen Scheme", "Description", string.Empty, description))
                    return null;

                scheme.Name = description.ToString();

                var stringOut = new StringBuilder(256);

                schemeIniFile.GetString("newlook Screen Scheme", "Version", "3.2", stringOut);
                // Version, Release and FileVersion are read and parsed but the results are
                // discarded.
                Double.TryParse(stringOut.ToString(), out _);

                schemeIniFile.GetString("newlook Screen Scheme", "Release", "0", stringOut);
                Double.TryParse(stringOut.ToString(), out _);

                schemeIniFile.GetString("newlook Screen Scheme", "FileVersion", "0", stringOut);
                Double.TryParse(stringOut.ToString(), out _);
            }

            // The buffer of 65 limits how much of the font string is read.
            var value = new StringBuilder(65);
            schemeIniFile.GetString("Screen Attributes", "Font", ConfigurationConstants.FontDefault, value);
            scheme.Font = value.ToString();

            for (int index = 0; index < 16; ++index)
            {
                var defaultAttr = scheme.m_ScreenAttributes[index];
                // The default attribute's name is the INI key; a missing key keeps the default.
                var attr = ScreenAttribute.LoadFrom(schemeIniFile, "Screen Attributes", defaultAttr.Name);
                if (attr == null)
                    continue;

                // Name and flags always come from the defaults; only the other loaded values are
                // copied in, in place, so cached colour views stay valid.
                attr.Name = defaultAttr.Name;
                attr.Flags = defaultAttr.Flags;
                defaultAttr.Copy(attr);
            }
            return scheme;
        }

        /// <summary>
        /// Writes non-default scheme attribute settings to the scheme file it represents.
        /// </summary>
        public void Save()
        {
            // Header values are always written as fixed constants, not those read on load.
            if (File.EndsWith(".nlh", StringComparison.OrdinalIgnoreCase))
            {
                IniHelper.PutIniString(File, "newlook Screen Scheme", "Description", Name);
                IniHelper.PutIniString(File, "newlook Screen Scheme", "Version", "11.1");
                IniHelper.PutIniString(File, "newlook Screen Scheme", "Release", "1");
                IniHelper.PutIniString(File, "newlook Screen Scheme", "FileVersion", "1");
                IniHelper.PutIniInt(File, "newlook Screen Scheme", "CodePage", 1200);
            }

            // A null key clears the whole section first, so removed overrides do not linger.
            IniHelper.PutIniString(File, "Screen Attributes", null, null);
            if (0 != string.CompareOrdinal(Font, ConfigurationConstants.FontDefault))
                IniHelper.PutIniString(File, "Screen Attributes", "Font", Font);

            for (int index = 0; index < 16; ++index)
            {
                var defaultAttr = GetDefaultAttribute(index);
                var attr = m_ScreenAttributes[index];
                // Only colours that differ from the default are written; a slot whose flags alone
                // differ is not saved.
                if (attr.Color == defaultAttr.Color) continue;
                    IniHelper.PutIniString(File, "Screen Attributes", attr.Name, attr.ToFormattedString());
            }
            // All-null call flushes the INI cache for the file.
            IniHelper.PutIniString(File, null, null, null);
        }
    }
}
