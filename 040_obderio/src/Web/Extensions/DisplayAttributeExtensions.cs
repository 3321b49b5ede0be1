/*
 * Turns a scheme of display attributes into CSS text written to a TextWriter. For each attribute
 * it writes one shared rule with the font, cursor and background settings, then one foreground
 * rule and one reversed rule for each of the eight host colors, then a transparent rule. Selectors
 * are built from the attribute's lower-cased CSS name plus a host-color class and an optional
 * reversed class. The font-family list starts with the family the platform really matches for the
 * font, found through CreateFont on Windows and through System.Drawing elsewhere. The background
 * attribute is recognized by comparing its Name to a resource string, and it gets a shorter set of
 * rules.
 */
using System;
using System.IO;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Configuration;

namespace obderio.Web.Extensions
{
    public static class DisplayAttributeExtensions
    {
        /// <summary>
        /// The name the background attribute has in the scheme (its resource text).
        /// </summary>
        private static string BackgroundName => ixrinia.Utilities.StringResource.Load(ixrinia.Resources.Strings.IDS_DSP_BACKGROUND);

        /// <summary>
        /// Writes each attribute's block in the order the scheme enumerates them, so later blocks
        /// win wherever selectors tie in specificity.
        /// </summary>
        public static void WriteCss(this GraphicalAppearanceScheme displayAttributes, TextWriter writer)
        {
            foreach (var displayAttribute in displayAttributes)
                displayAttribute.WriteCss(writer);
        }

        /// <summary>
        /// Builds a two-class selector from the lower-cased CSS name and enum name, e.g. CssName
        /// "Look-Normal" with HostColors.Red gives ".look-normal.host-red".
        /// </summary>
        public static string CssSelector(this DisplayAttribute displayAttribute, HostColors forgroundAttributeColor)
        {
            return string.Concat(".", displayAttribute.CssName.ToLower(),
                ".host-", forgroundAttributeColor.ToString().ToLower());
        }

        /// <summary>
        /// Same as CssSelector plus a third class, e.g. ".look-normal.host-red.reversed", which
        /// gives these rules higher specificity than the plain color rules.
        /// </summary>
        public static string CssSelectorReversed(this DisplayAttribute displayAttribute, HostColors color)
        {
            return string.Concat(".", displayAttribute.CssName.ToLower(),
                ".host-", color.ToString().ToLower(),
                ".reversed");
        }

        /// <summary>
        /// Callers must check HasFont first, because the method throws otherwise.
        /// </summary>
        public static string CssFontFamily(this DisplayAttribute displayAttribute)
        {
            if (!displayAttribute.HasFont)
                throw new InvalidOperationException(nameof(displayAttribute));

            var (systemFontFamilyName, systemGenericFontFamilyCssName) = GetFontFamily(displayAttribute);

            // When the matched family differs from the requested name (case-insensitive), the
            // matched family goes first, e.g. requested Courier matched as Courier New gives
            // "Courier New", Courier, monospace.
            if (string.Compare(systemFontFamilyName, displayAttribute.FontName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return QuoteMultipleWords(systemFontFamilyName) + ", " + QuoteMultipleWords(displayAttribute.FontName) + ", " + 
                    QuoteMultipleWords(systemGenericFontFamilyCssName);
            }

            // When the platform matched the requested face, only the requested name and the
            // generic family are listed.
            return QuoteMultipleWords(displayAttribute.FontName) + ", " + 
                QuoteMultipleWords(systemGenericFontFamilyCssName);
        }

        /// <summary>
        /// Returns the matched family name and its HTML generic family name, which CssFontFamily
        /// places around the requested name.
        /// </summary>
        private static (string, string) GetFontFamily(this DisplayAttribute displayAttribute)
        {
            // GDI is Windows' own: elsewhere the system's font matching is System.Drawing's.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return GetManagedFontFamily(displayAttribute);
            }

            // CreateFont returns a normal and an underlined font, and only the one matching
            // IsFontUnderline is read.
            var (normalFont, underlineFont) = displayAttribute.CreateFont(false);

            var fontInfo = displayAttribute.IsFontUnderline ? underlineFont.Info : normalFont.Info;

            return (fontInfo.FamilyName, fontInfo.HtmlGenericFamilyName);
        }

        /// <summary>
        /// Writes the selector list, then a single rule body, then the per-color rules, and the
        /// order matters because the transparent rule must come after the color rules.
        /// </summary>
        public static void WriteCss(this DisplayAttribute displayAttribute, TextWriter writer)
        {
            // The background attribute's selector uses CssName as it is, not lower-cased like the
            // other selectors.
            if (displayAttribute.Name == BackgroundName)
            {
                writer.WriteLine(".{0}", displayAttribute.CssName);
            }
            else
            {
                // Sixteen selectors, eight plain and then eight reversed, each followed by a comma
                // except the last, so together they form one selector group for the shared body
                // below.
                writer.WriteLine("{0},", displayAttribute.CssSelector(HostColors.Black));
                writer.WriteLine("{0},", displayAttribute.CssSelector(HostColors.Blue));
                writer.WriteLine("{0},", displayAttribute.CssSelector(HostColors.Red));
                writer.WriteLine("{0},", displayAttribute.CssSelector(HostColors.Pink));
                writer.WriteLine("{0},", displayAttribute.CssSelector(HostColors.Green));
                writer.WriteLine("{0},", displayAttribute.CssSelector(HostColors.Turquoise));
                writer.WriteLine("{0},", displayAttribute.CssSelector(HostColors.Yellow));
                writer.WriteLine("{0},", displayAttribute.CssSelector(HostColors.White));
                writer.WriteLine("{0},", displayAttribute.CssSelectorReversed(HostColors.Black));
                writer.WriteLine("{0},", displayAttribute.CssSelectorReversed(HostColors.Blue));
                writer.WriteLine("{0},", displayAttribute.CssSelectorReversed(HostColors.Red));
                writer.WriteLine("{0},", displayAttribute.CssSelectorReversed(HostColors.Pink));
                writer.WriteLine("{0},", displayAttribute.CssSelectorReversed(HostColors.Green));
                writer.WriteLine("{0},", displayAttribute.CssSelectorReversed(HostColors.Turquoise));
                writer.WriteLine("{0},", displayAttribute.CssSelectorReversed(HostColors.Yellow));
                writer.WriteLine("{0}", displayAttribute.CssSelectorReversed(HostColors.White));
            }

            writer.WriteLine("{");

            // Font properties are emitted only when HasFont is set, since CssFontFamily throws
            // otherwise.
            if (displayAttribute.HasFont)
            {
                if (displayAttribute.IsFontBold)
                {
                    writer.WriteLine("font-weight: bold;");
                }

                if (displayAttribute.IsFontItalic)
                {
                    writer.WriteLine("font-style: italic;");
                }

                if (displayAttribute.IsFontUnderline)
                {
                    writer.WriteLine("text-decoration: underline;");
                }

                writer.WriteLine("font-family: {0};", displayAttribute.CssFontFamily());
            }

            // Field attribute
            if (displayAttribute.CssName == "look-functionkey" || displayAttribute.CssName == "look-menuitem")
            {
                // Hand cursor
                writer.WriteLine("cursor: pointer;");
                // A browser drops a declaration whose value it does not accept, so pointer stays
                // in effect where hand is unknown.
                writer.WriteLine("cursor: hand;");
            }

            if (displayAttribute.Name == BackgroundName)
            {
                // The page background uses the background color stored at the Black index.
                var bgcolor = displayAttribute.BackgroundColors[(int)HostColors.Black].ToHtmlColorString();
                writer.WriteLine("background-color: {0};", bgcolor);
            }

            writer.WriteLine("}");
            writer.WriteLine();

            // Non-background attributes get the sixteen color rules and then the transparent rule,
            // while the background attribute gets only the transparent rule.
            if (displayAttribute.Name != BackgroundName)
            {
                displayAttribute.WriteCssColorStyle(HostColors.Black, writer);
                displayAttribute.WriteCssColorStyle(HostColors.Blue, writer);
                displayAttribute.WriteCssColorStyle(HostColors.Red, writer);
                displayAttribute.WriteCssColorStyle(HostColors.Pink, writer);
                displayAttribute.WriteCssColorStyle(HostColors.Green, writer);
                displayAttribute.WriteCssColorStyle(HostColors.Turquoise, writer);
                displayAttribute.WriteCssColorStyle(HostColors.Yellow, writer);
                displayAttribute.WriteCssColorStyle(HostColors.White, writer);
                displayAttribute.WriteCssColorReversedStyle(HostColors.Black, writer);
                displayAttribute.WriteCssColorReversedStyle(HostColors.Blue, writer);
                displayAttribute.WriteCssColorReversedStyle(HostColors.Red, writer);
                displayAttribute.WriteCssColorReversedStyle(HostColors.Pink, writer);
                displayAttribute.WriteCssColorReversedStyle(HostColors.Green, writer);
                displayAttribute.WriteCssColorReversedStyle(HostColors.Turquoise, writer);
                displayAttribute.WriteCssColorReversedStyle(HostColors.Yellow, writer);
                displayAttribute.WriteCssColorReversedStyle(HostColors.White, writer);
                displayAttribute.WriteCssTransparentStyle(writer);
            }
            else
            {
                displayAttribute.WriteCssTransparentStyle(writer);
            }
        }

        /// <summary>
        /// The rule has two classes, e.g. ".look-normal.look-transparent". Written after the
        /// two-class color rules, it wins over them by source order, but the three-class reversed
        /// rules still outrank it.
        /// </summary>
        public static void WriteCssTransparentStyle(this DisplayAttribute displayAttribute, TextWriter writer)
        {
            writer.WriteLine(@".{0}.look-transparent", displayAttribute.CssName.ToLower());
            writer.WriteLine(@"{");
            writer.WriteLine(@"background: transparent;");
            writer.WriteLine(@"}");
            writer.WriteLine();
        }

        /// <summary>
        /// The foreground comes from the color's own index and the background always from index 0,
        /// e.g. Red uses ForegroundColors[(int)Red] and BackgroundColors[0].
        /// </summary>
        public static void WriteCssColorStyle(this DisplayAttribute displayAttribute, HostColors color, TextWriter writer)
        {
            int fgindex = (int)color;
            int bgindex = 0;
            string fgcolor = displayAttribute.ForegroundColors[fgindex].ToHtmlColorString();
            string bgcolor = displayAttribute.BackgroundColors[bgindex].ToHtmlColorString();

            writer.WriteLine(@"{0}", displayAttribute.CssSelector(color));
            writer.WriteLine(@"{");

            // Both colors are looked up in every case, but each declaration is written only when
            // the attribute has that kind of color.
            if (displayAttribute.HasForegroundColor)
                writer.WriteLine("color: {0};", fgcolor);
            if (displayAttribute.HasBackgroundColor)
                writer.WriteLine("background-color: {0};", bgcolor);

            writer.WriteLine(@"}");
            writer.WriteLine();
        }

        /// <summary>
        /// This mirrors WriteCssColorStyle with the indexes swapped, so the foreground is index 0
        /// and the background is the color's index.
        /// </summary>
        public static void WriteCssColorReversedStyle(this DisplayAttribute displayAttribute, HostColors color, TextWriter writer)
        {
            int fgindex = 0;
            int bgindex = (int)color;
            string fgcolor = displayAttribute.ForegroundColors[fgindex].ToHtmlColorString();
            string bgcolor = displayAttribute.BackgroundColors[bgindex].ToHtmlColorString();

            writer.WriteLine(@"{0}", displayAttribute.CssSelectorReversed(color));
            writer.WriteLine(@"{");

            if (displayAttribute.HasForegroundColor)
                writer.WriteLine("color: {0};", fgcolor);
            if (displayAttribute.HasBackgroundColor)
                writer.WriteLine("background-color: {0};", bgcolor);

            writer.WriteLine(@"}");
            writer.WriteLine();
        }

        /// <summary>
        /// The family System.Drawing matches for the attribute's font (the default face as in
        /// CreateFont), and its generic family when it is one of the generic ones.
        /// </summary>
        private static (string, string) GetManagedFontFamily(DisplayAttribute displayAttribute)
        {
            // An empty font name falls back to Courier New, and the size is raised to at least 1
            // because System.Drawing.Font rejects sizes of zero or below.
            var faceName = string.IsNullOrEmpty(displayAttribute.FontName) ? "Courier New" : displayAttribute.FontName;
            using (var font = new System.Drawing.Font(faceName, Math.Max(1, displayAttribute.FontSize)))
            {
                // System.Drawing substitutes another family when the face is not installed, so
                // this name can differ from faceName.
                var familyName = font.FontFamily.Name;
                // Only an exact match with one of the three generic families yields a CSS generic
                // name; any other family gives an empty string.
                var genericName = familyName == System.Drawing.FontFamily.GenericMonospace.Name ? "monospace"
                    : familyName == System.Drawing.FontFamily.GenericSerif.Name ? "serif"
                    : familyName == System.Drawing.FontFamily.GenericSansSerif.Name ? "sans-serif"
                    : string.Empty;
                return (familyName, genericName);
            }
        }

        /// <summary>
        /// CSS needs quotes around family names with spaces, so "Courier New" is quoted and Arial
        /// is returned as it is; a null text throws.
        /// </summary>
        private static string QuoteMultipleWords(string text)
        {
            if (!text.Contains(" "))
                return text;
            return "\"" + text + "\"";
        }
    }
}
