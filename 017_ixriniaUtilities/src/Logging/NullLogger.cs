using System;

namespace ixrinia.Utilities.Logging
{
	/// <summary>
	/// The Null Pattern. Provides a non-functioning <see cref="ILogger"/> so <see langword="null"/>
	/// values or shortcircuiting need not be done.
	/// </summary>
	/// <seealso cref="ILogger"/>
	public class NullLogger : ILogger
	{
		public static NullLogger Instance { get; } = new NullLogger();

		#region Implementation of ILogger

		public bool IsEnabled(LogLevel logLevel)
		{
			// Always false, so callers that check IsEnabled skip building messages.
			return false;
		}

		public void Log(string message)
		{
		}

		#endregion

		#region Implementation of ISink

		public IDisposable BeginScope<TState>(TState state)
		{
			return NoScopeInstance;
		}

		#endregion

		#region Implementation of IWriterSink

		#region Implementation of ISink

		public void Log(LogLevel logLevel, Exception exception, FormattableString value)
		{
			// No implementation, since this is the null logger.
		}

		#endregion

		#endregion

		/// <summary>
		/// An instance for passing a no scope value.
		/// </summary>
		internal static readonly IDisposable NoScopeInstance = new NoScope();

		private class NoScope : IDisposable
		{
			public void Dispose()
			{
			}
		}
	}
}
