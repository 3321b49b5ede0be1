namespace obderio.Web.Configuration
{
    /// <summary>
    /// The statistics of the running application, made once per application by
    /// ConfigurationProvider.Stats; nothing records into them yet (ConfigurationProvider.WriteStats
    /// writes nothing).
    /// </summary>
    internal class Stats
    {
    }
}
