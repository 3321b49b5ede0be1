/*
 * Writes each message to a shared TextWriter as a line holding a local time stamp, the prefix and
 * the text. If there is an exception, it is followed by the exception's type and message and its
 * stack trace lines, each indented by a tab. Every level counts as enabled, so nothing is filtered
 * here.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using ixrinia.Resources;

namespace ixrinia.Utilities.Logging
{
	public class TextLogger : ILogger
	{
		private TextWriter TextWriter { get; }

		private string Prefix { get; }

		public TextLogger(TextWriter textWriter, string prefix)
		{
			TextWriter = textWriter;
			// The separator is added once here. With prefix "Net", a line reads "[09:05:07.042]
			// Net: text".
			Prefix = prefix + ": ";
		}

		#region Implementation of ISink

		public bool IsEnabled(LogLevel logLevel)
		{
			return true;
		}

		public IDisposable BeginScope<TState>(TState state)
		{
			return NullLogger.NoScopeInstance;
		}

		#endregion

		#region Implementation of IWriterSink

		public void Log(LogLevel logLevel, Exception exception, FormattableString value)
		{
			var dt = DateTime.Now;
			var dateStr = $"[{dt.Hour:00}:{dt.Minute:00}:{dt.Second:00}.{dt.Millisecond:000}] ";
			// A null message still writes the stamp and prefix, with empty text.
			TextWriter.WriteLine(dateStr + Prefix + (value?.ToString() ?? string.Empty));
			if (!(exception is null))
			{
				TextWriter.WriteLine("\tException(" + exception.GetType().FullName + "): " + exception.Message);
				// StackTrace is null for an exception that was never thrown; then only the message is
				// written.
				exception.StackTrace?.Split(new []{Environment.NewLine}, StringSplitOptions.None)
					.ForEach(line =>
					{
						TextWriter.WriteLine("\t" + line);
					});
			}
		}

		#endregion
	}
}
