/*
 * Creates a logger for a category value with extra key-value properties attached.
 */
namespace ixrinia.Utilities.Logging;

public interface ILoggerFactory
{
    ILogger CreateLogger<TType>(TType category, params KeyValuePair<string, object>[] properties);
}
