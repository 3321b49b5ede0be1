using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Facts about the machine the program runs on, as the macro System object reports them.
    /// </summary>
    public static class SystemEnvironment
    {
        private const int BITSPIXEL = 12;
        private const int PLANES = 14;

        public static string ComputerName => Environment.MachineName;

        public static string UserName => Environment.UserName;

        /// <summary>
        /// Bits per pixel of the screen.
        /// </summary>
        public static int ColorDepth
        {
            get
            {
                var hdc = Win32Pinvoke.GetDC(IntPtr.Zero);
                try
                {
                    return Win32Pinvoke.GetDeviceCaps(hdc, BITSPIXEL) * Win32Pinvoke.GetDeviceCaps(hdc, PLANES);
                }
                finally
                {
                    Win32Pinvoke.ReleaseDC(IntPtr.Zero, hdc);
                }
            }
        }

        public static int HorizontalResolution => Win32Pinvoke.GetSystemMetrics(Win32Pinvoke.SystemMetric.SM_CXSCREEN);

        public static int VeriticalResolution => Win32Pinvoke.GetSystemMetrics(Win32Pinvoke.SystemMetric.SM_CYSCREEN);

        /// <summary>
        /// The processor as a CPU constant of the macro language: 0 286, 1 386, 2 486, 5 Pentium,
        /// 6 Pentium Pro or later, 7 unknown, 9 Pentium 4, 11 Itanium.
        /// </summary>
        public static int CPU
        {
            get
            {
                if (string.Equals(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE"), "IA64", StringComparison.OrdinalIgnoreCase))
                {
                    return 11;
                }

                var identifier = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? string.Empty;
                var words = identifier.Split(' ');
                var index = Array.FindIndex(words, word => string.Equals(word, "Family", StringComparison.OrdinalIgnoreCase));
                if (index >= 0 && index + 1 < words.Length && int.TryParse(words[index + 1], out var family))
                {
                    switch (family)
                    {
                        case 3: return 1;
                        case 4: return 2;
                        case 5: return 5;
                        case 6: return 6;
                        case 15: return 9;
                    }

                    return family > 6 ? 6 : 7;
                }

                return 7;
            }
        }

        /// <summary>
        /// The operating system as an OS constant of the macro language: 2 Windows NT (any later
        /// Windows), 3 unknown, 4 Windows 98, 6 Windows 2000, 7 Windows XP, 8 Windows 2003.
        /// </summary>
        public static int OSPlatform
        {
            get
            {
                var os = Environment.OSVersion;
                switch (os.Platform)
                {
                    case PlatformID.Win32NT:
                        if (os.Version.Major == 5)
                        {
                            return os.Version.Minor == 0 ? 6 : os.Version.Minor == 1 ? 7 : 8;
                        }

                        return 2;
                    case PlatformID.Win32Windows:
                        return 4;
                    default:
                        return 3;
                }
            }
        }

        /// <summary>
        /// Major and minor version of the operating system, for example 6.1.
        /// </summary>
        public static double OSVersion
        {
            get
            {
                var version = Environment.OSVersion.Version;
                return version.Major + version.Minor / Math.Pow(10, version.Minor.ToString().Length);
            }
        }

        /// <summary>
        /// True when a process of that program (name with or without path and ".exe") runs, or a
        /// window with that title is open.
        /// </summary>
        public static bool FindApplication(string application)
        {
            if (string.IsNullOrWhiteSpace(application))
            {
                return false;
            }

            var processName = Path.GetFileNameWithoutExtension(application.Trim());
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    if (string.Equals(process.ProcessName, processName, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(process.MainWindowTitle, application, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // The process ended while it was looked at.
                }
                finally
                {
                    process.Dispose();
                }
            }

            return false;
        }
    }
}
