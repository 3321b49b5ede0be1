/*
 * Caches one TraceLogger per TraceMode in a concurrent dictionary, so repeated requests for a mode
 * return the same instance.
 */
using System;
using System.Collections.Concurrent;

namespace ixrinia.Utilities.Logging
{
  public class TraceLoggerFactory : ILoggerFactory
  {
    #region properties

    private ConcurrentDictionary<TraceMode, ILogger> Loggers { get; } = new ConcurrentDictionary<TraceMode, ILogger>();

    #endregion
    #region method implementations

    /// <summary>
    /// Provides the <see cref="ILogger"/> for the given trace mode.
    /// </summary>
    /// <returns>The <see cref="ILogger"/>.</returns>
    public ILogger CreateLogger(TraceMode traceMode)
    {
      return SelectLogger(traceMode);
    }

    public ILogger CreateLogger<TType>(TType category, params KeyValuePair<string, object>[] properties)
    {
      if (category is TraceMode)
      {
        // Boxing to object first lets the generic category be cast to TraceMode.
        return CreateLogger((TraceMode)(object)category);
      }
      // Any category other than a TraceMode is rejected.
      throw new InvalidOperationException();
    }

    #endregion
    #region helper methods

    private ILogger SelectLogger(TraceMode traceMode)
    {
      // A candidate TraceLogger is built on every call, but only the first one stored for a mode
      // is returned.
      return Loggers.GetOrAdd(traceMode, new TraceLogger(traceMode));
    }

    #endregion
  }
}
