using System;

namespace ixrinia.Utilities.Logging
{
  public class ConsoleLogger : ILogger
  {
    public bool IsEnabled(LogLevel logLevel)
    {
      return true;
    }

    public void Log(string message)
    {
      Console.WriteLine(message);
    }

    #region general helper methods
    public IDisposable BeginScope<TState>(TState state)
    {
      return NullLogger.NoScopeInstance;
    }
    /// <summary>
    /// Writes the formatted message, then the exception's type, message and stack trace when one is given.
    /// </summary>
    public void Log(LogLevel logLevel, Exception exception, FormattableString value)
    {
      Console.WriteLine(value);
      if (exception != null)
      {
        Console.WriteLine("\tException(" + exception.GetType().FullName + "): " + exception.Message);
        // The exception's stack trace is printed line by line with a tab indent; an exception never
        // thrown has none.
        exception.StackTrace?.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ForEach(line => Console.WriteLine("\t" + line));
      }
    }
    #endregion
  }
}
