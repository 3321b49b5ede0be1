/*
 * Shares one pair of font handles, normal and overstriked, among all display attributes that have
 * the same bold, italic, underline, size and name. A single lock covers lookup, creation and
 * disposal, so concurrent first requests for the same key create only one pair. Attributes without
 * FontDefined get (null, null) and are never cached. Dispose disposes every cached handle and
 * empties the cache.
 */
using ixrinia.Configuration;
using ixrinia.Utilities;
using System;
using System.Collections.Generic;
namespace ixrinia.ApplicationContext
{
    public class FontHandleCache : IDisposable
    {
        /// <summary>
        /// maintainRatio is not part of the key, so the first request for a key fixes the fonts
        /// that later callers get.
        /// </summary>
        private readonly struct FontKey
        {
            public bool IsFontBold { get; }

            public bool IsFontItalic { get; }

            public bool IsFontUnderline { get; }

            public int FontSize { get; }

            public string FontName { get; }

            public FontKey(DisplayAttribute displayAttribute)
            {
                IsFontBold = displayAttribute.IsFontBold;
                IsFontItalic = displayAttribute.IsFontItalic;
                IsFontUnderline = displayAttribute.IsFontUnderline;
                FontSize = displayAttribute.FontSize;
                FontName = displayAttribute.FontName;
            }
        }

        private readonly object Lock = new object();

        /// <summary>
        /// Cache that will expire at the end of the session.
        /// </summary>
        private Dictionary<FontKey, (FontHandle Font, FontHandle OverstrikedFont)> FontCache { get; } = new Dictionary<FontKey, (FontHandle, FontHandle)>(FontKeyEqualityComparer.Default);

        private class FontKeyEqualityComparer : IEqualityComparer<FontKey>
        {
            public static readonly FontKeyEqualityComparer Default = new FontKeyEqualityComparer();

            public bool Equals(FontKey lhs, FontKey rhs)
                => lhs.IsFontBold == rhs.IsFontBold &&
                   lhs.IsFontItalic == rhs.IsFontItalic &&
                   lhs.IsFontUnderline == rhs.IsFontUnderline &&
                   lhs.FontSize == rhs.FontSize &&
                   lhs.FontName == rhs.FontName;

            public int GetHashCode(FontKey obj)
                => obj.IsFontBold.GetHashCode() ^
                   obj.IsFontItalic.GetHashCode() ^
                   obj.IsFontUnderline.GetHashCode() ^
                   obj.FontSize ^
                   obj.FontName.GetHashCode();
        }

        public (FontHandle Font, FontHandle FontOverstriked) CreateFont(DisplayAttribute displayAttribute, bool maintainRatio)
        {
            lock (Lock)
            {
                if (!displayAttribute.Flags.HasFlag(DisplayAttributeFlag.FontDefined))
                {
                    // FixedFieldLayoutBase.CreateFont treats a null font as a signal to use
                    // FontHandle.GetDefaultFont.
                    return (null, null);
                }

                var key = new FontKey(displayAttribute);

                if (FontCache.TryGetValue(key, out var value))
                {
                    return (value.Font, value.OverstrikedFont);
                }

                // Creation happens inside the lock, so a key is added at most once and Add cannot
                // hit a duplicate.
                var (font, overstrikedFont) = displayAttribute.CreateFont(maintainRatio);

                FontCache.Add(key, (font, overstrikedFont));
                return (font, overstrikedFont);
            }
        }

        public void Dispose()
        {
            DisposeFontHandles();
        }

        private void DisposeFontHandles()
        {
            lock (Lock)
            {
                // Handles already handed out are disposed here too, which is why field layouts
                // keep copies instead of the cached instances.
                foreach (var value in FontCache.Values)
                {
                    var (font, overstrikedFont) = value;
                    font.Dispose();
                    overstrikedFont.Dispose();
                }

                FontCache.Clear();
            }
        }
    }
}
