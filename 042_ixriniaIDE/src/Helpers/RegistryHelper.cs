/*
 * Saves and restores a window rectangle as a string value named WindowPosition under a per-window
 * subkey of a fixed current-user registry path. The two public methods share BuildPath to join the
 * base path and subkey.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace ixrinia.IDE.Helpers
{
    public static class RegistryHelper
    {
        public const string RegistryPath = @"Software\ixrinia\newlook\10.6";

        /// <summary>
        /// The subKey argument must not be null. A backslash is inserted only when neither side
        /// supplies one. Example: base ending "10.6" and "Main" give "...\10.6\Main".
        /// </summary>
        private static string BuildPath(string registryPath, string subKey)
        {
            if (!registryPath.EndsWith("\\") && !subKey.StartsWith("\\"))
            {
                subKey = "\\" + subKey;
            }

            return registryPath + subKey;
        }

        public static bool LoadWindowPosition(string subKey, out Rect rect)
        {
            // These defaults are what the caller gets back whenever the method returns false.
            rect = new Rect
                {
                    X = 100,
                    Y = 100,
                    Width = 500,
                    Height = 400
                };

            // CreateSubKey opens the key or creates it if missing, so even a first load leaves an
            // empty key behind.
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(BuildPath(RegistryPath, subKey));
            if (registryKey == null)
            {
                return false;
            }

            string str = (string)registryKey.GetValue("WindowPosition", null);

            if (str == null)
                return false;

            try
            {
                if (str.IndexOf(';') > 0)
                {
                    // Semicolon separators are turned into commas before Rect.Parse reads the
                    // value. A semicolon at index 0 is left as is.
                    str = str.Replace(';', ',');
                }

                rect = Rect.Parse(str);

                // Clamping keeps the window on the primary screen. Example: on 1920x1080, a stored
                // "2000,50,800,600" becomes left min(2000, 1920-800)=1120 and top 50, keeping size
                // 800x600.
                var width = Math.Min(Math.Abs(rect.Width), SystemParameters.PrimaryScreenWidth);
                var height = Math.Min(Math.Abs(rect.Height), SystemParameters.PrimaryScreenHeight);
                var left = Math.Min(Math.Abs(rect.Left), SystemParameters.PrimaryScreenWidth - width);
                var top = Math.Min(Math.Abs(rect.Top), SystemParameters.PrimaryScreenHeight - height);

                rect =  new Rect(left, top, width, height);
                return true;
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception)
            {                
            }

            // Any parse failure lands here with rect still holding the defaults, because
            // Rect.Parse threw before assigning.
            return false;
        }

        public static void SaveWindowPosition(string subKey, Rect rect)
        {
            // Rect.ToString writes the text that LoadWindowPosition later parses back.
            var registryKey = Registry.CurrentUser.CreateSubKey(BuildPath(RegistryPath, subKey));
            if (registryKey != null)
                registryKey.SetValue("WindowPosition", rect.ToString());
        }
    }
}
