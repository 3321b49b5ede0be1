using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using ixrinia.Utilities.Logging;

namespace ixrinia.Utilities
{
    /// <summary>
    /// The process-wide debug trace: which categories and level are traced, the logger factory
    /// the traces go to (set by the program once its container is built) and the trace file.
    /// </summary>
    public static class DebugSingleton
    {
        private static readonly object s_FileLock = new object();
        private static ILoggerFactory s_LoggerFactory = NullLoggerFactory.Instance;
        private static string s_DefaultTraceFilePath;

        [ThreadStatic]
        private static Stack<LogCategory> t_Scopes;

        #region settings

        /// <summary>
        /// Where the traces are logged; never null (a null value resets it to no logging).
        /// </summary>
        public static ILoggerFactory LoggerFactory
        {
            get => s_LoggerFactory;
            set => s_LoggerFactory = value ?? NullLoggerFactory.Instance;
        }

        /// <summary>
        /// The traced categories (none until the command line or the settings turn some on).
        /// </summary>
        public static LogCategory LogCategory { get; set; } = LogCategory.None;

        /// <summary>
        /// The lowest level that is traced.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Information;

        /// <summary>
        /// The traced categories as the older trace mode flags.
        /// </summary>
        public static TraceMode DebugMode => (TraceMode)(uint)((ulong)LogCategory & uint.MaxValue);

        public static bool DebugLayout => IsTraceModeEnabled(TraceMode.DBG_LAYOUT);

        public static bool DebugKeyboard => IsTraceModeEnabled(TraceMode.DBG_KEYBOARD);

        public static string DefaultTraceFilePath
        {
            get => s_DefaultTraceFilePath ?? (s_DefaultTraceFilePath = Path.Combine(Path.GetTempPath(), "ixrinia.log"));
            set => s_DefaultTraceFilePath = value;
        }

        /// <summary>
        /// Called for every trace that is enabled, with the handle of the trace it continues
        /// (zero for a new one), the category name and the text. The handle it returns ties the
        /// following lines of the same trace to it.
        /// </summary>
        public static event TraceDelegate TraceHandler;

        public static bool IsTraceModeEnabled(TraceMode traceMode)
        {
            return (DebugMode & traceMode) != 0;
        }

        /// <summary>
        /// True when every flag of <paramref name="logCategory"/> is traced at
        /// <paramref name="logLevel"/>.
        /// </summary>
        public static bool IsLogCategoryEnabled(LogCategory logCategory, LogLevel logLevel = LogLevel.Information)
        {
            if (logLevel == LogLevel.None || logLevel < LogLevel)
            {
                return false;
            }

            return (LogCategory & logCategory) == logCategory && (logCategory != LogCategory.None || LogCategory != LogCategory.None);
        }

        /// <summary>
        /// Reads category names (or a number) separated by commas, '|', '+' or blanks.
        /// </summary>
        public static bool TryParse(string text, out LogCategory logCategory)
        {
            logCategory = LogCategory.None;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            foreach (var part in text.Split(new[] { ',', '|', '+', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part.StartsWith("0x", StringComparison.OrdinalIgnoreCase) &&
                    ulong.TryParse(part.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hex))
                {
                    logCategory |= (LogCategory)hex;
                }
                else if (ulong.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                {
                    logCategory |= (LogCategory)number;
                }
                else if (Enum.TryParse(part, true, out LogCategory named))
                {
                    logCategory |= named;
                }
                else
                {
                    logCategory = LogCategory.None;
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region loggers and scopes

        public static ILogger For(LogCategory logCategory)
        {
            return LoggerFactory.CreateLogger(logCategory);
        }

        /// <summary>
        /// Until the result is disposed, traces of this thread without a category go to
        /// <paramref name="logCategory"/>.
        /// </summary>
        public static IDisposable UseScope(LogCategory logCategory)
        {
            var scopes = t_Scopes ?? (t_Scopes = new Stack<LogCategory>());
            scopes.Push(logCategory);
            return new Scope(scopes);
        }

        private static LogCategory CurrentCategory => t_Scopes != null && t_Scopes.Count > 0 ? t_Scopes.Peek() : LogCategory.General;

        private sealed class Scope : IDisposable
        {
            private Stack<LogCategory> m_Scopes;

            public Scope(Stack<LogCategory> scopes)
            {
                m_Scopes = scopes;
            }

            public void Dispose()
            {
                if (m_Scopes != null && m_Scopes.Count > 0)
                {
                    m_Scopes.Pop();
                }

                m_Scopes = null;
            }
        }

        #endregion

        #region tracing

        public static TraceHandle Trace(string format, params object[] args)
        {
            return Write(IntPtr.Zero, CurrentCategory, LogLevel.Information, format, args);
        }

        public static TraceHandle Trace(LogCategory logCategory, string format, params object[] args)
        {
            return Write(IntPtr.Zero, logCategory, LogLevel.Information, format, args);
        }

        public static TraceHandle Trace(LogCategory logCategory, LogLevel logLevel, string format, params object[] args)
        {
            return Write(IntPtr.Zero, logCategory, logLevel, format, args);
        }

        /// <summary>
        /// A trace of any category, written whenever its level is traced.
        /// </summary>
        public static TraceHandle Trace(LogLevel logLevel, string format, params object[] args)
        {
            return Write(IntPtr.Zero, LogCategory.None, logLevel, format, args);
        }

        public static TraceHandle Trace(TraceMode traceMode, string format, params object[] args)
        {
            return Write(IntPtr.Zero, (LogCategory)(uint)traceMode, LogLevel.Information, format, args);
        }

        /// <summary>
        /// A further line of the trace that returned <paramref name="traceHandle"/>.
        /// </summary>
        public static TraceHandle Trace(TraceHandle traceHandle, string format, params object[] args)
        {
            return Write(traceHandle.Handle, traceHandle.LogCategory, traceHandle.LogLevel, format, args);
        }

        public static TraceHandle Trace(TraceHandle traceHandle, TraceMode traceMode, string format, params object[] args)
        {
            return Write(traceHandle.Handle, (LogCategory)(uint)traceMode, LogLevel.Information, format, args);
        }

        private static TraceHandle Write(IntPtr previous, LogCategory logCategory, LogLevel logLevel, string format, object[] args)
        {
            var logger = For(logCategory);
            var handler = TraceHandler;
            var toHandler = handler != null && IsLogCategoryEnabled(logCategory, logLevel);
            var toLogger = logger.IsEnabled(logLevel);
            var handle = previous;
            if (toHandler || toLogger)
            {
                var message = Format(format, args);
                if (toLogger)
                {
                    logger.Log(logLevel, null, FormattableStringFactory.Create("{0}", message));
                }

                if (toHandler)
                {
                    handle = handler(previous, logCategory.ToString(), message);
                }
            }

            return TraceHandle.From(logCategory, logLevel, handle);
        }

        /// <summary>
        /// The text is a composite format ({{ and }} stand for braces); text that is no valid
        /// format, such as a message quoted into it, is written as it is.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }

            try
            {
                return string.Format(format, args ?? new object[0]);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        /// <summary>
        /// A <see cref="TraceHandler"/> that appends the text to <see cref="DefaultTraceFilePath"/>.
        /// </summary>
        public static IntPtr TraceToFileHandler(IntPtr ptr, string source, string message)
        {
            TraceToFile(DefaultTraceFilePath, message);
            return ptr;
        }

        /// <summary>
        /// Appends one line with the time to the file, creating the file and its folder if needed.
        /// </summary>
        public static void TraceToFile(string fileName, string message)
        {
            var dt = System.DateTime.Now;
            var line = $"[{dt:yyyy-MM-dd HH:mm:ss.fff}] {message}";
            lock (s_FileLock)
            {
                var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.AppendAllText(fileName, line + Environment.NewLine);
            }
        }

        /// <summary>
        /// The character itself when it can be shown in a trace dump, otherwise '.'.
        /// </summary>
        public static char GetPrintableCharacter(char ch)
        {
            return char.IsControl(ch) || char.IsSurrogate(ch) || ch == '\uFFFD' || char.GetUnicodeCategory(ch) == UnicodeCategory.OtherNotAssigned
                ? '.'
                : ch;
        }

        #endregion
    }
}
