using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ixrinia.Resources;

namespace ixrinia.Utilities.Logging
{
	/// <summary>
	/// Provides a logger and a message subscription structure to subscribe, unsubscribe and send
	/// log messages to the subscribers.
	/// </summary>
	/// <remarks>
	/// Implements a dual interface.
	/// </remarks>
	public class LoggerFactoryAndMessageProvider : LogMessageProvider, ILoggerFactory
	{
		#region Fields

		/// <summary>
		/// The comparer keys on category plus the properties array reference, so equal contents in
		/// two separate arrays give two loggers.
		/// </summary>
		private ConcurrentDictionary<LoggerKey, ILogger> Loggers { get; } =
			new ConcurrentDictionary<LoggerKey, ILogger>(LoggerKeyComparer.Default);

		#endregion

		/// <summary>
		/// Returns a logger identified by the <paramref name="logCategory"/> and the
		/// optional <paramref name="properties"/> as key/value pair collections.
		/// </summary>
		/// <param name="logCategory">The category for the logger. This value is required</param>
		/// <param name="properties">Optional properties of the log message service
		/// via a key/value pair collection containing name, property pairs.</param>
		/// <returns>An <see cref="ILogger"/> interface.</returns>
		public ILogger CreateLogger(LogCategory logCategory,
			KeyValuePair<string, object>[] properties)
		{
			return SelectLogger(logCategory, properties);
		}

		/// <summary>
		/// Returns a <see cref="LogCategory"/> category and the optional <paramref name="properties"/>
		/// as key/value pair collections.
		/// </summary>
		/// <typeparam name="TType">The type for the <paramref name="category"/> parameter.</typeparam>
		/// <param name="category">The category or context info. The only supported type
		/// is type <see cref="LogCategory"/>.</param>
		/// <param name="properties">Optional properties of the log message service
		/// via a key/value pair collection containing name, property pairs.</param>
		/// <returns>An <see cref="ILogger"/> interface.</returns>
		/// <exception cref="InvalidOperationException"/>
		public ILogger CreateLogger<TType>(TType category,
			params KeyValuePair<string, object>[] properties)
		{
			if (category is LogCategory logCategory)
			{
				// LogCategory and TraceMode categories are supported; any other type throws below.
				return CreateLogger(logCategory, properties);
			}

			if (category is TraceMode traceMode)
			{
				// The migrated categories have the bit values of the trace modes.
				return CreateLogger((LogCategory)(uint)traceMode, properties);
			}

			// The throw carries no message; callers learn only that the category type was wrong.
			throw new InvalidOperationException();
		}

		private ILogger SelectLogger(LogCategory logCategory,
			KeyValuePair<string, object>[] properties)
		{
			// A new InternalLogger is built on every call even when the key exists; GetOrAdd then
			// discards the spare.
			return Loggers.GetOrAdd(new LoggerKey(logCategory, properties),
				new InternalLogger(this, logCategory, properties));
		}

		/// <summary>
		/// Internal logger class serving as a proxy with reduced content.
		/// </summary>
		private class InternalLogger : ILogger
		{
			#region Properties

			private LoggerFactoryAndMessageProvider LoggerMessageProvider { get; }

			private LogCategory LogCategory { get; }

			private KeyValuePair<string, object>[] Properties { get; }

			#endregion

			/// <summary>
			/// Instantiates an instance of this class.
			/// </summary>
			/// <param name="loggerMessageProvider">Provides proxy message services.</param>
			/// <param name="logCategory">The category of the logger.</param>
			/// <param name="properties">Optional context or value properties.</param>
			public InternalLogger(LoggerFactoryAndMessageProvider loggerMessageProvider,
				LogCategory logCategory,
				KeyValuePair<string, object>[] properties)
			{
				LoggerMessageProvider = loggerMessageProvider;
				LogCategory = logCategory;
				Properties = properties;
			}

			/// <summary>
			/// Based upon the current effective <see cref="LogLevel"/> of the
			/// message provider, determines whether a specific
			/// <see cref="LogLevel"/> is enabled.
			/// </summary>
			/// <param name="logLevel">A <see cref="LogLevel"/>.</param>
			/// <returns>True if the level is enabled, False otherwise.</returns>
			public bool IsEnabled(LogLevel logLevel)
			{
				// Levels are compared numerically, so a message passes when it is at or above the
				// lowest level any subscriber asked for.
				return logLevel >= LoggerMessageProvider.EffectiveLogLevel;
			}

			/// <summary>
			/// An empty and unsupported method.
			/// </summary>
			/// <param name="state"/>
			/// <typeparam name="TState"/>
			/// <returns>Returns an empty scope, because this method implementation is not supported.</returns>
			public IDisposable BeginScope<TState>(TState state)
			{
				// Scopes are ignored, and disposing the returned object does nothing.
				return NullLogger.NoScopeInstance; // This method is not supported right now.
			}

			/// <summary>
			/// Passes a <see cref="FormattableString"/> to the message provider.
			/// </summary>
			/// <param name="logLevel">A <see cref="LogLevel"/>.</param>
			/// <param name="exception">The exception related to the message.</param>
			/// <param name="value">A value.</param>
			public void Log(LogLevel logLevel,
				Exception exception,
				FormattableString value)
			{
				// The category and properties fixed when the logger was created go with every
				// message.
				LoggerMessageProvider.InternalLogMessage(LogCategory, logLevel, Properties, exception, value);
			}
		}

		/// <summary>
		/// A struct key with no equality of its own, so the dictionary depends on LoggerKeyComparer
		/// for lookups.
		/// </summary>
		private struct LoggerKey
		{
			public LoggerKey(LogCategory logCategory, KeyValuePair<string, object>[] properties)
			{
				Properties = properties;
				LogCategory = logCategory;
			}

			/// <summary>
			/// Gets the <see cref="LogCategory"/> value from the key.
			/// </summary>
			public LogCategory LogCategory { get; }

			public KeyValuePair<string, object>[] Properties { get; }
		}

		private class LoggerKeyComparer : IEqualityComparer<LoggerKey>
		{
			public static LoggerKeyComparer Default { get; } = new LoggerKeyComparer();

			public bool Equals(LoggerKey x, LoggerKey y)
			{
				// Properties are compared by reference; two null arrays count as equal.
				return x.LogCategory == y.LogCategory && Equals(x.Properties, y.Properties);
			}

			public int GetHashCode(LoggerKey obj)
			{
				unchecked
				{
					// The category is multiplied by 397 and XOR-ed with the array's identity hash;
					// unchecked lets the multiplication wrap instead of throwing.
					return ((int)obj.LogCategory * 397) ^ (obj.Properties != null ? obj.Properties.GetHashCode() : 0);
				}
			}
		}
	}
}
