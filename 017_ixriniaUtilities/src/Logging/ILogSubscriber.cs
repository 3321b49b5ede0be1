/*
 * Receives log entries with category, level, properties, exception and a formattable message, and
 * exposes its own filters.
 */
namespace ixrinia.Utilities.Logging;

public interface ILogSubscriber
{
    LogCategory LogCategory { get; }
    LogLevel LogLevel { get; }

    void Log(
        LogCategory logCategory,
        LogLevel logLevel,
        KeyValuePair<string, object>[] properties,
        Exception exception,
        FormattableString formattableString);
}
