/*
 * A logger that checks level enablement, opens state scopes and writes formattable messages.
 */
namespace ixrinia.Utilities.Logging;

public interface ILogger
{
    bool IsEnabled(LogLevel logLevel);

    IDisposable BeginScope<TState>(TState state);
    void Log(LogLevel logLevel, Exception exception, FormattableString value);
}
