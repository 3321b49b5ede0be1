/*
 * Routes log entries to DebugSingleton's default trace file, enabled only while DebugSingleton
 * reports this logger's trace mode as on; the log level plays no part in enabling or writing.
 */
using System;

namespace ixrinia.Utilities.Logging
{
  public class TraceLogger : ILogger
  {
    #region properties
    private TraceMode TraceMode { get; }

    #endregion

    #region property implementations of base classes

    /// <summary>
    /// Evaluated on every call rather than cached at construction.
    /// </summary>
    public bool IsEnabled(LogLevel _) => DebugSingleton.IsTraceModeEnabled(TraceMode);

    #endregion
    #region construction and destruction
    public TraceLogger(TraceMode traceMode)
    {
      TraceMode = traceMode;
    }
    #endregion
    #region method implementations of base classes

    public IDisposable BeginScope<TState>(TState state)
    {
      return NullLogger.NoScopeInstance;
    }
    #endregion
    #region general helper methods

    public void Log(LogLevel logLevel, Exception exception, FormattableString value)
    {
      // The message, the exception header and each stack trace line go to the file as separate
      // TraceToFile calls.
      DebugSingleton.TraceToFile(DebugSingleton.DefaultTraceFilePath, value?.ToString());
      if (exception != null)
      {
        DebugSingleton.TraceToFile(DebugSingleton.DefaultTraceFilePath, "\tException(" + exception.GetType().FullName + "): " + exception.Message);
        exception.StackTrace?.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ForEach(line => DebugSingleton.TraceToFile(DebugSingleton.DefaultTraceFilePath, "\t" + line));
      }
    }
    #endregion
  }
}
