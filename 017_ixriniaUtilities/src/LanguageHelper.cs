/*
 * Points the ResourceStrings and UIStrings resource classes at a culture chosen from a friendly
 * language name or a culture name. Only English and Japanese are handled, and any other value
 * leaves both unchanged and returns false.
 */
using System;
using System.Resources;
using ixrinia.Resources;

namespace ixrinia.Utilities // Alias to ixrinia.Utilities
{
    public static class LanguageHelper
    {
        public static void SetDefaultCulture()
        {
            SetCulture(System.Globalization.CultureInfo.InstalledUICulture.Name);
        }

        public static bool SetCulture(string lang)
        {
            string culture = lang;
            // A null lang throws here. Only the words "english" and "japanese", in any case, are
            // translated; any other value passes through as given.
            switch (lang.ToLower())
            {
                case "english":
                    culture = "en-US";
                    break;
                case "japanese":
                    culture = "ja-JP";
                    break;
            }

            // Any value starting with "en", such as "en-GB", resets both cultures to null.
            if (culture.StartsWith("en", StringComparison.OrdinalIgnoreCase))
            {
                ixrinia.Resources.ResourceStrings.Culture = null;
                ixrinia.Resources.UIStrings.Culture = null;

                return true;
            }
            else if (culture == "ja-JP")
            {
                System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo(culture);
                ixrinia.Resources.ResourceStrings.Culture = cultureInfo;
                ixrinia.Resources.UIStrings.Culture = cultureInfo;

                return true;
            }

            return false; 
        }
    }
}
