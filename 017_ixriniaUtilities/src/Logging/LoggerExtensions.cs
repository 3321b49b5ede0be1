using System;

namespace ixrinia.Utilities.Logging
{
	/// <summary>
	/// Extension methods for the <see cref="ILogger"/> interface.
	/// </summary>
	public static class LoggerExtensions
	{
		#region Debug methods

		/// <summary>
		/// Writes a message at the given level.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="level">The log level.</param>
		/// <param name="message">A message to log.</param>
		private static void Log(this ILogger logger,
			LogLevel level,
			NonFormattableString message)
		{
			// The plain text is the only argument of a "{0}" format, so braces in the text are
			// never read as placeholders.
			logger.Log(level, null, System.Runtime.CompilerServices.FormattableStringFactory.Create("{0}", message.Value));
		}

		/// <summary>
		/// Writes a message at the given level.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="level">The log level.</param>
		/// <param name="exception">The exception related to the message.</param>
		/// <param name="message">A message to log.</param>
		private static void Log(this ILogger logger,
			LogLevel level,
			Exception exception,
			NonFormattableString message)
		{
			// Same wrapping as the overload without an exception; the exception is passed through
			// unchanged and may be null.
			logger.Log(level, exception, System.Runtime.CompilerServices.FormattableStringFactory.Create("{0}", message.Value));
		}

		/// <summary>
		/// Writes a message at the given level.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="level">The log level.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		private static void Log(this ILogger logger,
			LogLevel level,
			FormattableString formattableString)
		{
			// Forwards with a null exception so every path reaches the single three-argument
			// ILogger.Log.
			logger.Log(level, null, formattableString);
		}

		/// <summary>
		/// Writes a message at the given level.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="level">The log level.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		private static void Log(this ILogger logger,
			LogLevel level,
			NonFormattableString format,
			params object[] args)
		{
			// Here the text is a composite format, so its placeholders must match args; a
			// placeholder such as {2} with only two arguments fails only when the string is
			// formatted.
			logger.Log(level, null, System.Runtime.CompilerServices.FormattableStringFactory.Create(format.Value, args));
		}

		/// <summary>
		/// Writes a message at the given level.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="level">The log level.</param>
		/// <param name="exception">The exception related to the message.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		private static void Log(this ILogger logger,
			LogLevel level,
			Exception exception,
			NonFormattableString format,
			params object[] args)
		{
			// The format and args are combined lazily, so a formatting error appears wherever the
			// subscriber first calls ToString, not at this call.
			logger.Log(level, exception, System.Runtime.CompilerServices.FormattableStringFactory.Create(format.Value, args));
		}

		/// <summary>
		/// Writes a debug message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		public static void Debug(this ILogger logger, Exception exception)
		{
			// An empty message is passed rather than null, so subscribers get a FormattableString
			// whose text is empty.
			Log(logger, LogLevel.Debug, exception, (NonFormattableString)string.Empty);
		}

		/// <summary>
		/// Writes a debug message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="message">A message to log.</param>
		public static void Debug(this ILogger logger, NonFormattableString message)
		{
			// The cast picks the exception overload; without it, null would be ambiguous between
			// the private overloads.
			Log(logger, LogLevel.Debug, (Exception)null, message);
		}

		/// <summary>
		/// Writes a debug message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="message">A message to log.</param>
		public static void Debug(this ILogger logger, Exception exception, NonFormattableString message)
		{
			Log(logger, LogLevel.Debug, exception, message);
		}

		/// <summary>
		/// Writes a debug message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Debug(this ILogger logger, FormattableString formattableString)
		{
			// This resolves to the private FormattableString overload, which adds a null
			// exception.
			logger.Log(LogLevel.Debug, formattableString);
		}

		/// <summary>
		/// Writes a debug message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Debug(this ILogger logger, Exception exception, FormattableString formattableString)
		{
			logger.Log(LogLevel.Debug, exception, formattableString);
		}

		/// <summary>
		/// Writes a debug message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Debug(this ILogger logger,
			NonFormattableString format,
			params object[] args)
		{
			// Without the exception, this overload only formats the message; args may be empty.
			Log(logger, LogLevel.Debug, format, args);
		}

		/// <summary>
		/// Writes a debug message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Debug(this ILogger logger,
			Exception exception,
			NonFormattableString format,
			params object[] args)
		{
			Log(logger, LogLevel.Debug, exception, format, args);
		}

		#endregion

		#region Error methods

		/// <summary>
		/// Writes a error message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		public static void Error(this ILogger logger, Exception exception)
		{
			// Unlike Debug(exception), the message here is a null FormattableString, so
			// subscribers must handle a null value.
			logger.Log(LogLevel.Error, exception, (FormattableString)null);
		}

		/// <summary>
		/// Writes a error message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Error(this ILogger logger, FormattableString formattableString)
		{
			// Error maps to LogLevel.Error.
			logger.Log(LogLevel.Error, formattableString);
		}

		/// <summary>
		/// Writes a error message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Error(this ILogger logger, Exception exception, FormattableString formattableString)
		{
			logger.Log(LogLevel.Error, exception, formattableString);
		}

		/// <summary>
		/// Writes a error message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="message">A message to log.</param>
		public static void Error(this ILogger logger, NonFormattableString message)
		{
			// The cast keeps the call on the exception overload.
			Log(logger, LogLevel.Error, (Exception)null, message);
		}

		/// <summary>
		/// Writes a error message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="message">A message to log.</param>
		public static void Error(this ILogger logger, Exception exception, NonFormattableString message)
		{
			Log(logger, LogLevel.Error, exception, message);
		}

		/// <summary>
		/// Writes a error message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Error(this ILogger logger,
			NonFormattableString format,
			params object[] args)
		{
			Log(logger, LogLevel.Error, format, args);
		}

		/// <summary>
		/// Writes a error message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Error(this ILogger logger, Exception exception, NonFormattableString format, params object[] args)
		{
			// The exception and formatted message are sent together at Error level.
			Log(logger, LogLevel.Error, exception, format, args);
		}

		#endregion

		#region Fatal methods

		/// <summary>
		/// Writes a fatal message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		public static void Fatal(this ILogger logger, Exception exception)
		{
			// Fatal maps to LogLevel.Critical; the message is null, as in Error(exception).
			logger.Log(LogLevel.Critical, exception, null);
		}

		/// <summary>
		/// Writes a fatal message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Fatal(this ILogger logger, FormattableString formattableString)
		{
			// All Fatal overloads log at LogLevel.Critical.
			logger.Log(LogLevel.Critical, formattableString);
		}

		/// <summary>
		/// Writes a fatal message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Fatal(this ILogger logger, Exception exception, FormattableString formattableString)
		{
			logger.Log(LogLevel.Critical, exception, formattableString);
		}

		/// <summary>
		/// Writes a fatal message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="message">A message to log.</param>
		public static void Fatal(this ILogger logger, NonFormattableString message)
		{
			// The cast keeps the call on the exception overload.
			Log(logger, LogLevel.Critical, (Exception)null, message);
		}

		/// <summary>
		/// Writes a fatal message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="message">A message to log.</param>
		public static void Fatal(this ILogger logger, Exception exception, NonFormattableString message)
		{
			Log(logger, LogLevel.Critical, exception, message);
		}

		/// <summary>
		/// Writes a fatal message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Fatal(this ILogger logger,
			NonFormattableString format,
			params object[] args)
		{
			// A formatted fatal message is logged at Critical level.
			Log(logger, LogLevel.Critical, format, args);
		}

		/// <summary>
		/// Writes a fatal message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Fatal(this ILogger logger,
			Exception exception,
			NonFormattableString format,
			params object[] args)
		{
			Log(logger, LogLevel.Critical, exception, format, args);
		}

		#endregion

		#region Info methods

		/// <summary>
		/// Writes a info message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		public static void Info(this ILogger logger, Exception exception)
		{
			// Info maps to LogLevel.Information; the message is null.
			logger.Log(LogLevel.Information, exception, null);
		}

		/// <summary>
		/// Writes a info message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Info(this ILogger logger, FormattableString formattableString)
		{
			// All Info overloads log at LogLevel.Information.
			logger.Log(LogLevel.Information, formattableString);
		}

		/// <summary>
		/// Writes a info message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Info(this ILogger logger, Exception exception, FormattableString formattableString)
		{
			logger.Log(LogLevel.Information, exception, formattableString);
		}

		/// <summary>
		/// Writes a info message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="message">A message to log.</param>
		public static void Info(this ILogger logger, NonFormattableString message)
		{
			// The cast keeps the call on the exception overload.
			Log(logger, LogLevel.Information, (Exception)null, message);
		}

		/// <summary>
		/// Writes a info message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="message">A message to log.</param>
		public static void Info(this ILogger logger, Exception exception, NonFormattableString message)
		{
			Log(logger, LogLevel.Information, exception, message);
		}

		/// <summary>
		/// Writes a info message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Info(this ILogger logger,
			NonFormattableString format,
			params object[] args)
		{
			// A formatted info message is logged at Information level.
			Log(logger, LogLevel.Information, format, args);
		}

		/// <summary>
		/// Writes a info message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Info(this ILogger logger,
			Exception exception,
			NonFormattableString format,
			params object[] args)
		{
			Log(logger, LogLevel.Information, exception, format, args);
		}

		#endregion

		#region Trace methods

		/// <summary>
		/// Writes a trace message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		public static void Trace(this ILogger logger, Exception exception)
		{
			// Trace maps to LogLevel.Trace; the message is null.
			logger.Log(LogLevel.Trace, exception, null);
		}

		/// <summary>
		/// Writes a trace message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Trace(this ILogger logger, FormattableString formattableString)
		{
			// All Trace overloads log at LogLevel.Trace.
			logger.Log(LogLevel.Trace, formattableString);
		}

		/// <summary>
		/// Writes a trace message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="formattableString">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Trace(this ILogger logger, Exception exception, FormattableString formattableString)
		{
			logger.Log(LogLevel.Trace, exception, formattableString);
		}

		/// <summary>
		/// Writes a trace message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="message">A message to log.</param>
		public static void Trace(this ILogger logger, NonFormattableString message)
		{
			// The cast keeps the call on the exception overload.
			Log(logger, LogLevel.Trace, (Exception)null, message);
		}

		/// <summary>
		/// Writes a trace message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="message">A message to log.</param>
		public static void Trace(this ILogger logger, Exception exception, NonFormattableString message)
		{
			Log(logger, LogLevel.Trace, exception, message);
		}

		/// <summary>
		/// Writes a trace message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Trace(this ILogger logger,
			NonFormattableString format,
			params object[] args)
		{
			// A formatted trace message is logged at Trace level.
			Log(logger, LogLevel.Trace, format, args);
		}

		/// <summary>
		/// Writes a trace message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Trace(this ILogger logger,
			Exception exception,
			NonFormattableString format,
			params object[] args)
		{
			Log(logger, LogLevel.Trace, exception, format, args);
		}

		#endregion

		#region Warn methods

		/// <summary>
		/// Writes a warning message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		public static void Warn(this ILogger logger, Exception exception)
		{
			// A warning carrying only an exception sends a null message.
			logger.Log(LogLevel.Warning, exception, (FormattableString)null);
		}

		/// <summary>
		/// Writes a warning message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="format">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Warn(this ILogger logger, FormattableString format)
		{
			// Warn maps to LogLevel.Warning.
			logger.Log(LogLevel.Warning, format);
		}

		/// <summary>
		/// Writes a warning message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="format">A <see cref="FormattableString"/> that has the
		/// format and all the parameters.</param>
		public static void Warn(this ILogger logger, Exception exception, FormattableString format)
		{
			logger.Log(LogLevel.Warning, exception, format);
		}

		/// <summary>
		/// Writes a warning message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="message">A message to log.</param>
		public static void Warn(this ILogger logger, NonFormattableString message)
		{
			// Unlike the other levels, this resolves to the overload without an exception, which
			// also passes null.
			Log(logger, LogLevel.Warning, message);
		}

		/// <summary>
		/// Writes a warning message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="message">A message to log.</param>
		public static void Warn(this ILogger logger, Exception exception, NonFormattableString message)
		{
			Log(logger, LogLevel.Warning, exception, message);
		}

		/// <summary>
		/// Writes a warning message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Warn(this ILogger logger,
			NonFormattableString format,
			params object[] args)
		{
			// A formatted warning is logged at Warning level.
			Log(logger, LogLevel.Warning, format, args);
		}

		/// <summary>
		/// Writes a warning message.
		/// </summary>
		/// <param name="logger">A logger object.</param>
		/// <param name="exception">The exception related to this message.</param>
		/// <param name="format">A message to log.</param>
		/// <param name="args">params to format the message.</param>
		public static void Warn(this ILogger logger,
			Exception exception, NonFormattableString format, params object[] args)
		{
			// The exception and formatted message are sent together at Warning level.
			Log(logger, LogLevel.Warning, exception, format, args);
		}

		#endregion
	}
}
