namespace ixrinia.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using ixrinia.Utilities.UI;
    using Microsoft.Win32;

    /// <summary>
    /// Represents an installed browser that can handle <see cref="Uri"/>.
    /// </summary>
    public class InstalledBrowser
    {
        /// <summary>The name to display for this browser (ex. "Google Chrome").</summary>
        public string Name { get; private set; }

        /// <summary>The full path to this browser's icon (ex. "chrome.exe",2).</summary>
        public string Icon { get; private set; }

        /// <summary>Command to execute to start this browser (ex. "C:\Program Files (x86)\Google\Chrome\Application\chrome.exe").</summary>
        public string Command { get; private set; }

        /// <summary>The image source of the browser icon.</summary>
        /// <remarks>It will be set when this <see cref="InstalledBrowser"/> is enumerated.</remarks>
        public ImageSource ImageSource { get; private set; }

        #region Methods

        /// <summary>
        /// Enumerates all browsers installed on the system.
        /// </summary>
        /// <returns>All browsers that can handle <see cref="Uri"/>s that were installed in the system.</returns>
        public static List<InstalledBrowser> Enumerate()
        {
            //Get installed browsers
            List<InstalledBrowser> browsers = new();

            //Two places to check under HKEY_LOCAL_MACHINE
            RegistryKey localMachineKey =
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet") ??
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");

            // The WOW6432Node key wins when present, and the plain key is read only if it is
            // missing. On a machine with both, only the 32-bit view's entries come from the local
            // machine.
            if (localMachineKey != null)
            {
                EnumerateSubKeys(localMachineKey, browsers);
            }

            // one more on current-user
            RegistryKey currentUserKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");
            // Current-user entries are appended after the machine ones. One with the same name and
            // command as an entry already listed is dropped, so the machine entry is kept.
            if (currentUserKey != null)
            {
                EnumerateSubKeys(currentUserKey, browsers);
            }

            // done
            return browsers;
        }

        /// <summary>Executable file name without quotations.</summary>
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToString()", Justification = "Doesn't matter.")]
        private string Executable => Command?.Replace("\"", string.Empty);

        /// <summary>True if this <see cref="InstalledBrowser"/> actually exists on the system.</summary>
        private bool IsExist => !string.IsNullOrEmpty(Name) &&
                                !string.IsNullOrEmpty(Command) &&
                                File.Exists(Executable);

        /// <summary>
        /// A zero return means failure. With SHGFI_ICON the icon handle is written to
        /// SHFILEINFO.hIcon.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath,
                                                  uint dwFileAttributes,
                                                  ref SHFILEINFO psfi,
                                                  uint cbFileInfo,
                                                  uint uFlags);

        private const uint SHGFI_SMALLICON = 0x000000001; // get small icon

        // get icon
        private const uint SHGFI_ICON = 0x000000100;

        /// <summary>
        /// Field order and the fixed 260 and 80 character sizes must match the native struct,
        /// because Marshal.SizeOf of it is passed as cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;

            public uint dwAttributes;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Each subkey of the key is one browser. A value that is missing leaves its property null,
        /// and such entries are then dropped by IsExist.
        /// </summary>
        private static void EnumerateSubKeys(RegistryKey key, List<InstalledBrowser> browsers)
        {
            foreach (var subkeyName in key.GetSubKeyNames())
            {
                if (string.IsNullOrEmpty(subkeyName)) { continue; }

                var subkey = key.OpenSubKey(subkeyName);

                if (subkey == null) { continue; }

                InstalledBrowser browser = new();

                // see what subkeys exist
                var nameKey = subkey.OpenSubKey("Capabilities");

                // When Capabilities exists it alone supplies the name. If it has no
                // ApplicationName, Name stays null and the entry is dropped without falling back
                // to the subkey's default value.
                if (nameKey != null)
                {
                    browser.Name = (string) nameKey.GetValue("ApplicationName");
                }
                else
                {
                    browser.Name = (string) subkey.GetValue(null);
                }

                var iconKey = subkey.OpenSubKey("DefaultIcon");

                if (iconKey != null)
                {
                    browser.Icon = (string) iconKey.GetValue(null);
                }

                var commandKey = subkey.OpenSubKey(@"shell\open\command");

                if (commandKey != null)
                {
                    browser.Command = (string) commandKey.GetValue(null);
                }

                // Get an ImageSource from the browser's icon. The icon's path + 
                // a zero-based index (index of the icon in a .dll or .exe is 
                // possible)
                if (!string.IsNullOrEmpty(browser.Name))
                {
                    // Bundled images are chosen by case-sensitive substring of the name, and the
                    // first match in this order wins. A name matching none leaves ImageSource null
                    // for the registry icon below.
                    if (browser.Name.Contains("Firefox"))
                    {
                        browser.ImageSource = ResourceHelper.LoadImage("lookBrowserFirefoxImage", "lookUnknownImage");
                    }
                    else if (browser.Name.Contains("Google Chrome"))
                    {
                        browser.ImageSource = ResourceHelper.LoadImage("lookBrowserChromeImage", "lookUnknownImage");
                    }
                    else if (browser.Name.Contains("Internet Explorer"))
                    {
                        browser.ImageSource = ResourceHelper.LoadImage("lookBrowserIEImage", "lookUnknownImage");
                    }
                    else if (browser.Name.Contains("Microsoft Edge"))
                    {
                        browser.ImageSource = ResourceHelper.LoadImage("lookBrowserEdgeImage", "lookUnknownImage");
                    }
                    else if (browser.Name.Contains("Opera"))
                    {
                        browser.ImageSource = ResourceHelper.LoadImage("lookBrowserOperaImage", "lookUnknownImage");
                    }
                    else if (browser.Name.Contains("Safari"))
                    {
                        browser.ImageSource = ResourceHelper.LoadImage("lookBrowserSafariImage", "lookUnknownImage");
                    }
                    else if (browser.Name.Contains("Vivaldi"))
                    {
                        browser.ImageSource = ResourceHelper.LoadImage("lookBrowserVivaldiImage", "lookUnknownImage");
                    }
                }

                // if the above failed to create an icon then just only load the icon from disk
                if (browser.ImageSource == null &&
                    !string.IsNullOrEmpty(browser.Icon))
                {
                    // This may still leave ImageSource null when the shell call fails. The browser
                    // is listed anyway.
                    browser.ImageSource = LoadIconAsBitmapSource(browser.Icon);
                }

                // done
                if (browser.IsExist &&
                    !browsers.Any(b => string.Compare(b.Name, browser.Name, StringComparison.OrdinalIgnoreCase) == 0 &&
                                       string.Compare(b.Command, browser.Command, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    // Reached only with a name, a command and an executable on disk. An earlier
                    // entry equal in both name and command, ignoring case, blocks the add.
                    browsers.Add(browser);
                }
            }
        }

        /// <summary>The name used in pre-W10 Windows operating systems for identifying the user's default browser.</summary>
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToLower", Justification = "Doesn't matter.")]
        private static string PreWindows10Default
        {
            get
            {
                RegistryKey regKey = null;

                var result = string.Empty;
                try
                {
                    regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);

                    // get default value from key
                    if (regKey != null)
                    {
                        // The value is lowercased and unquoted, e.g. "c:\b\x.exe" -- "%1" becomes
                        // c:\b\x.exe -- %1.
                        result = regKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                        if (!result.EndsWith("exe", StringComparison.Ordinal))
                        {
                            // This cuts after the last ".exe", e.g. c:\b\x.exe -- %1 gives
                            // c:\b\x.exe; the 4 is the length of ".exe".
                            result = result.Substring(0, result.LastIndexOf(".exe", StringComparison.Ordinal) + 4);
                        }
                    }
                }
                finally
                {
                    // The key is closed even when reading or trimming the value throws.
                    regKey?.Close();
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the systems default browser.
        /// </summary>
        /// <returns>The executable name of the application registered to handle the http protocol.</returns>
        public static string GetSystemDefaultBrowser()
        {
            // The legacy value is read up front and is what every fallback path below returns.
            var result = string.Empty;

            // Pre Windows 10 Computers
            var preWindows10Default = PreWindows10Default;

            var userChoiceKeyName = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

            using (var currentHttpUserChoiceKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(userChoiceKeyName))
            {
                // A missing UserChoice key means there is no per-user choice, so the legacy
                // handler is used.
                if (currentHttpUserChoiceKey == null)
                {
                    return preWindows10Default;
                }

                var tempValue = currentHttpUserChoiceKey.GetValue("Progid");

                if (tempValue == null)
                {
                    return preWindows10Default;
                }

                result = tempValue.ToString();
            }

            // Read in how this file handles its commands.
            // This may work for all browsers and can be the generic path for handling these
            if (string.IsNullOrWhiteSpace(result))
            {
                return preWindows10Default;
            }

            // The Progid names a key under HKEY_CLASSES_ROOT, e.g. Progid X gives
            // X\shell\open\command.
            var userChoiceLatestKeyName = $@"{result}\shell\open\command";

            using (var openBrowserKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(userChoiceLatestKeyName))
            {
                if (openBrowserKey == null)
                {
                    return preWindows10Default;
                }

                // Any exception from a missing value or a malformed path is swallowed, leaving the
                // legacy result.
                try
                {
                    var exe = openBrowserKey.GetValue(null).ToString().ToLower().Replace("\"", "");

                    if (!exe.EndsWith(".exe", StringComparison.Ordinal))
                    {
                        // Arguments after the executable are cut off, e.g. c:\b\x.exe --single %1
                        // gives c:\b\x.exe. FileInfo then returns its absolute path.
                        exe = exe.Substring(0, exe.LastIndexOf(".exe", StringComparison.Ordinal) + ".exe".Length);
                    }
                    preWindows10Default = new FileInfo(exe).FullName;
                }
                catch (Exception)
                {
                    // Probably bad formatting
                }
            }

            return preWindows10Default;
        }

        /// <summary>
        /// Loads an icon from disk and return it as a <see cref="BitmapSource"/>.
        /// </summary>
        /// <param name="iconPath">The path to the .ico file.</param>
        /// <returns>The icon as a <see cref="BitmapSource"/>.</returns>
        private static BitmapSource LoadIconAsBitmapSource(string iconPath)
        {
            // sanitize/parse input
            var parsedPath = iconPath;

            // DefaultIcon values look like "path.exe",2 or path.exe,2. Quotes are stripped only
            // when the value starts with one.
            if (parsedPath.StartsWith("\"", StringComparison.Ordinal)) { parsedPath = parsedPath.Replace("\"", string.Empty); }
            var commaIndex = parsedPath.LastIndexOf(',');
            // The index is 1 when there is no comma. After a comma, text that doesn't parse makes
            // it 0. Example: x.exe,2 gives path x.exe and index 2.
            var iconIndex = 1;

            if (commaIndex >= 0)
            {
                int.TryParse(parsedPath.Substring(commaIndex + 1), out iconIndex);
                parsedPath = parsedPath.Substring(0, commaIndex);
            }

            // get icon
            var fileInfo = new SHFILEINFO {iIcon = iconIndex};

            var cbFileInfo = (uint) Marshal.SizeOf(fileInfo);

            var ret = SHGetFileInfo(parsedPath, 0, ref fileInfo, cbFileInfo, SHGFI_ICON | SHGFI_SMALLICON);

            // Zero signals failure, and the caller then falls back to no image.
            if (ret.ToInt64() <= 0) { return null; }

            // convert to an image source
            return Imaging.CreateBitmapSourceFromHIcon(fileInfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        #endregion Methods
    }
}
