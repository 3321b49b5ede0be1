/*
 * A log source with settable level and category filters; Subscribe returns a disposable handle.
 */
namespace ixrinia.Utilities.Logging;

public interface ILogMessageProvider
{
    LogLevel EffectiveLogLevel { get; set; }
    LogCategory EffectiveLogCategory { get; set; }

    IDisposable Subscribe(ILogSubscriber subscriber);
}
