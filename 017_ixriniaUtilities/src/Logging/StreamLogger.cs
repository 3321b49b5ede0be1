/*
 * Writes log entries to a shared StreamWriter, each prefixed with a category label and followed by
 * any exception's type, message and tab-indented stack trace lines; every level counts as enabled
 * and scopes are ignored.
 */
using System;
using System.IO;

namespace ixrinia.Utilities.Logging
{
  public class StreamLogger : ILogger
  {
    #region properties

    private StreamWriter StreamWriter { get; }
    private string Prefix { get; }

    #endregion
    #region construction and destruction

    public StreamLogger(StreamWriter streamWriter, string prefix)
    {
      StreamWriter = streamWriter;
      // For prefix "Orders" each line starts with "Orders: "; a null prefix yields just ": ".
      Prefix = prefix + ": ";
    }
    #endregion

    #region method implementations of base classes

    public bool IsEnabled(LogLevel logLevel)
    {
      return true;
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
      // A null message still writes the prefix alone; the writer is neither flushed nor disposed
      // here.
      StreamWriter.WriteLine(Prefix + value?.ToString());
      if (exception != null)
      {
        StreamWriter.WriteLine("\tException(" + exception.GetType().FullName + "): " + exception.Message);
        exception.StackTrace?.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ForEach(line => StreamWriter.WriteLine("\t" + line));
      }
    }
    #endregion
  }
}
