/*
 * Fetches the HTTP settings from a named pipe each time Settings is read, and keeps a statistics
 * object that is created lazily. The pipe returns an XML string, which is parsed and passed to
 * HttpSettings.Deserialize. ConfigurationProviderWrapper forwards to the static property, which
 * gives callers an IConfigurationProvider instance.
 */
using System.IO.Pipes;
using System.Xml;

namespace obderio.Web.Configuration
{
    public class ConfigurationProviderWrapper : IConfigurationProvider
    {
        public HttpSettings Settings => ConfigurationProvider.Settings;
    }

    public static class ConfigurationProvider
    {
        public static HttpSettings Settings
        {
            get
            {
                // The pipe name ends with this process's id, so a pipe server must listen under
                // that exact per-process name.
                using (var pipeClient = new NamedPipeClientStream(".",
                    "EmbeddedServerSettingsPipe_" + System.Diagnostics.Process.GetCurrentProcess().Id,
                    PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    // Connect with no timeout waits until a server accepts.
                    pipeClient.Connect();

                    var settings = EmbeddedServer.StreamString.ReadString(pipeClient);

                    var settingsDoc = new XmlDocument();
                    settingsDoc.LoadXml(settings);

                    return HttpSettings.Deserialize(settingsDoc.DocumentElement);
                }
            }
        }

        private static Stats s_Stats;

        internal static Stats Stats
        {
            get
            {
                // Created on first read and returned on every later read.
                if (s_Stats == null)
                {
                    s_Stats = new Stats();
                }
                return s_Stats;
            }
        }

        internal static void WriteStats()
        {
        }
    }
}
