using System;
using System.Globalization;
using System.Text;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    /// <summary>
    /// One colour of an emulator appearance scheme, stored under its name in [Screen Attributes]
    /// as a COLORREF in hexadecimal (0x00BBGGRR).
    /// </summary>
    public class ScreenAttribute : ObservableObject
    {
        private string m_Name;
        private uint m_Color;
        private ushort m_Flags;

        public string Name
        {
            get { return m_Name; }
            set { SetProperty(ref m_Name, value); }
        }

        public uint Color
        {
            get { return m_Color; }
            set { SetProperty(ref m_Color, value); }
        }

        public ushort Flags
        {
            get { return m_Flags; }
            set { SetProperty(ref m_Flags, value); }
        }

        public void Copy(ScreenAttribute attribute)
        {
            Name = attribute.Name;
            Color = attribute.Color;
            Flags = attribute.Flags;
        }

        public string ToFormattedString()
        {
            return "0x" + Color.ToString("X8", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null when the key is missing or its value is not a colour.
        /// </summary>
        public static ScreenAttribute LoadFrom(IIniFile iniFile, string section, string key)
        {
            var value = new StringBuilder(64);
            if (iniFile.GetString(section, key, string.Empty, value) == 0)
            {
                return null;
            }

            if (!TryParseColor(value.ToString(), out uint color))
            {
                return null;
            }

            return new ScreenAttribute { Name = key, Color = color };
        }

        /// <summary>
        /// Reads a COLORREF written as 0x hexadecimal or as a decimal number.
        /// </summary>
        internal static bool TryParseColor(string text, out uint color)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return uint.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out color);
            }

            return uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out color);
        }
    }
}
