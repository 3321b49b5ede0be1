/*
 * Builds a list of installed WPF font families once, on first access. The list also holds extra
 * entries for named upright faces, and it is exposed as a list of names too, beside a set of
 * common sizes. Each FontInfo pairs a display name with its family. It works out lazily whether
 * the font is fixed-width (by measuring text through Windows Forms) and whether it is a symbol
 * font (from its glyph typeface), and it caches each answer in a nullable field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using ixrinia.Utilities.Logging;

namespace ixrinia.Utilities.UI
{
    public static class InstalledFonts
    {
        private static List<FontInfo> s_Fonts;

        /// <summary>
        /// The list is loaded on the first read, and later reads return the same list.
        /// </summary>
        public static IEnumerable<FontInfo> AllFonts => s_Fonts ?? (s_Fonts = LoadInstalledFonts());

        public static IEnumerable<string> Names => AllFonts.Select(x => x.Name);

        private static List<FontInfo> LoadInstalledFonts()
        {
            var list     = new List<FontInfo>();
            // Face names are looked up under en-US first, with the first available name as the
            // fallback.
            var language = XmlLanguage.GetLanguage("en-US");

            // Families are sorted by their string form, and each family's own entry comes before
            // its face entries.
            foreach (var fontFamily in System.Windows.Media.Fonts.SystemFontFamilies.OrderBy(x=>x.ToString()))
            {
                list.Add(new FontInfo(fontFamily.Source,fontFamily));

                foreach (var typeface in fontFamily.GetTypefaces())
                {
                    if (typeface.Style != FontStyles.Normal || typeface.FaceNames.Count <= 0)
                    {
                        continue;
                    }

                    if (!typeface.FaceNames.TryGetValue(language, out var faceName))
                    {
                        faceName = typeface.FaceNames.First().Value;
                    }

                    // Faces whose names contain any of these words are skipped, matched
                    // case-sensitively. For example, family "Sans" with face "Light" is added as
                    // "Sans Light", but the face "Bold" is not added.
                    if (string.IsNullOrEmpty(faceName) ||
                        faceName.Contains("Normal")    ||
                        faceName.Contains("Regular")   ||
                        faceName.Contains("Medium")    ||
                        faceName.Contains("Bold")      ||
                        faceName.Contains("Italic")    ||
                        faceName.Contains("Oblique"))
                    {
                        continue;
                    }

                    list.Add(new FontInfo(fontFamily.Source +" "+faceName, fontFamily));
                }
            }

            return list;
        }

        public struct FontInfo
        {
            public string Name          { get; }
            /// <summary>
            /// For symbol fonts, a text font name is returned in place of the font's own name.
            /// </summary>
            public string ReadableName  => IsSymbol ? "Segoe UI" : Name;
            public FontFamily Family    { get; }

            [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Reviewed. (KT)")]
            private bool? m_IsFixedWidth;
            public bool IsFixedWidth
            {
                get
                {
                    if (!m_IsFixedWidth.HasValue)
                    {
                        try
                        {
                            using (var family = new System.Drawing.FontFamily(Name))
                            {
                                using (var font = new System.Drawing.Font(family, 10, System.Drawing.FontStyle.Regular))
                                {
                                    // A fixed-pitch font draws the mixed letters, digits and
                                    // punctuation at the same width as the run of dots; any
                                    // difference in width marks the font as proportional.
                                    m_IsFixedWidth = System.Windows.Forms.TextRenderer.MeasureText("ABCDEFGHIjklmnopqrstuvWXYZ1234567890!", font).Width == System.Windows.Forms.TextRenderer.MeasureText(".....................................", font).Width;
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            // A font that cannot be built from Name counts as proportional, and
                            // the error is traced. The false result is cached on this instance, so
                            // it is not retried.
                            m_IsFixedWidth = false;

                            DebugSingleton.Trace(LogCategory.Error, "Unable to create font: "+e.Message + " ");
                        }
                    }

                    return m_IsFixedWidth.Value;
                }
            }

            [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Reviewed. (KT)")]
            private bool? m_IsSymbol;
            public bool IsSymbol
            {
                get
                {
                    if (!m_IsSymbol.HasValue)
                    {
                        // The result stays false when the family has no typeface or no glyph
                        // typeface can be obtained; only the first typeface is examined.
                        m_IsSymbol = false;
                        var firstTypeface = Family.GetTypefaces().FirstOrDefault();
                        if (firstTypeface != null && firstTypeface.TryGetGlyphTypeface(out var glyphTypeface))
                        {
                            m_IsSymbol = glyphTypeface.Symbol;
                        }
                    }

                    return m_IsSymbol.Value;
                }
            }

            /// <summary>
            /// Chaining to this() initialises every field, which leaves both caches null until they
            /// are first read.
            /// </summary>
            public FontInfo(string name, FontFamily family) : this()
            {
                Name   = name;
                Family = family;
            }
        }

        public static int[] CommonFontSizes { get; } = {8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28};
    }
}
