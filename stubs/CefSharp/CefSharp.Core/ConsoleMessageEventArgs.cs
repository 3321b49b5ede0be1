// Stand-in for CefSharp.ConsoleMessageEventArgs (CefSharp package, not served here): a console
// message written by the page's script.
using System;

namespace CefSharp
{
    /// <summary>
    /// Severity of a console message.
    /// </summary>
    public enum LogSeverity
    {
        Default = 0,
        Verbose = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5,
        Disable = 99,
    }

    /// <summary>
    /// A message the page wrote to the console, with where it came from.
    /// </summary>
    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(LogSeverity level, string message, string source, int line)
        {
            Level = level;
            Message = message;
            Source = source;
            Line = line;
        }

        public LogSeverity Level { get; }

        public string Message { get; }

        public string Source { get; }

        public int Line { get; }
    }
}
