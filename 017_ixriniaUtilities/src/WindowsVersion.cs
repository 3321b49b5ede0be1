/*
 * Reports Windows version details for display: a one-character platform code, the product caption
 * via WMI, and the ReleaseId registry value. Each lookup turns failure into fallback text rather
 * than an exception.
 */
using System;
using System.Linq;
using System.Management;

namespace ixrinia.Utilities
{
	public static class WindowsVersion
    {
		/// <summary>
		/// Returns the version as char, update this method as new 
		/// versions come available.
		/// </summary>
		public static char VersionAsChar( ) 
		{
            switch (Environment.OSVersion.Platform)
            {
                // Win32Windows maps to '4', Win32NT to 'N', and any other platform to '?'.
                case PlatformID.Win32Windows: return '4';
                case PlatformID.Win32NT: return 'N';
                default: return '?';
            }
        }

        public static string GetFriendlyName()
        {
            try
            {
                var searcher = new ManagementObjectSearcher( "SELECT Caption FROM Win32_OperatingSystem" );
                var collection = searcher.Get();

                var firstOrDefault = collection.OfType<ManagementObject>()
                    .Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
                // Returns "Unknown" when the query yields no row or a null Caption. A query
                // exception instead falls back to the Environment.OSVersion text.
                return firstOrDefault?.ToString() ?? "Unknown";
            }
            catch (Exception)
            {
                // Ignored
                return Environment.OSVersion.ToString();
            }
        }

        public static string GetRelease()
        {
            try
            {
                // Registry.GetValue gives null when the value is missing, and calling ToString on
                // null throws. So a missing ReleaseId, like any other error, yields an empty
                // string.
                return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", null).ToString();
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
