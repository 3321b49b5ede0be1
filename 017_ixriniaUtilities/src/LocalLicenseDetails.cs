/*
 * Logs each value under the License subkey of RegistryKeys.RegistryPath in the user section of the
 * registry, name and data, at Info level, after a header giving the value count. The one-argument
 * WriteTo uses a new Registry; the two-argument form takes any IRegistry, so a test can supply its
 * own.
 */
using System;
using ixrinia.Utilities.Logging;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Writes the locally stored licence settings to a log, when the LocalLicenseDetails feature
    /// is on. It only reads them; nothing is checked or changed.
    /// </summary>
    public static class LocalLicenseDetails
    {
        public const string LicenseKey = RegistryKeys.RegistryPath + @"\License";

        public static void WriteTo(ILogger logger)
        {
            WriteTo(logger, new Registry());
        }

        public static void WriteTo(ILogger logger, IRegistry registry)
        {
            if (logger == null || !Features.LocalLicenseDetails.IsEnabled)
            {
                return;
            }

            RegistryValue[] values;
            try
            {
                // Only security and access-denied failures are caught: they log a warning and end
                // the call, and any other exception reaches the caller.
                values = registry.EnumerateValues(RegistrySection.User, LicenseKey);
            }
            catch (Exception exception) when (exception is System.Security.SecurityException || exception is UnauthorizedAccessException)
            {
                logger.Warn(exception, new NonFormattableString($"Local license details cannot be read from '{LicenseKey}'."));
                return;
            }

            logger.Info(new NonFormattableString($"Local license details ({values.Length} values in '{LicenseKey}'):"));
            foreach (var value in values)
            {
                var data = registry.GetValue(RegistrySection.User, LicenseKey, value.Name, value.Type);
                // Binary data becomes dash-separated hex pairs, e.g. bytes 0x01, 0xAB give
                // "01-AB".
                var text = data is byte[] bytes ? BitConverter.ToString(bytes) : Convert.ToString(data);
                logger.Info(new NonFormattableString($"    {value.Name} = {text}"));
            }
        }
    }
}
