/*
 * Supplies the concrete HttpSettings instance to code that needs configuration values.
 */
namespace obderio.Web.Configuration
{
    public interface IConfigurationProvider
    {
        HttpSettings Settings { get; }
    }
}
