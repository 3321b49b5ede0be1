/*
 * Adds logging extension methods on ILogger for runtime errors and parser exceptions. A runtime
 * error is formatted into a multi-line text with localized labels before it is logged. A parser
 * exception is logged together with its gathered messages and the exception object itself.
 */
using System.Text;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Runtime
{
    public static class LoggerExtensions
    {
        public static void Warn(this ILogger logger, RuntimeError runtimeError)
        {
            logger.Warn(BuildFormatString(runtimeError));
        }

        public static void Error(this ILogger logger, RuntimeError runtimeError)
        {
            logger.Error(BuildFormatString(runtimeError));
        }

        public static void Warn(this ILogger logger, ParserException parserException)
        {
            // ExceptionHelper collects the exception's messages for the text, while the exception
            // is also passed so the logger receives it as well.
            string exceptionMessages = ExceptionHelper.Messages(parserException);
            logger.Warn(parserException, "[{0}] {1}", UIStrings.ParserError, exceptionMessages);
        }

        public static void Error(this ILogger logger, ParserException parserException)
        {
            string exceptionMessages = ExceptionHelper.Messages(parserException);
            logger.Warn(parserException, "[{0}] {1}", UIStrings.ParserError, exceptionMessages);
        }

        private static string BuildFormatString(RuntimeError runtimeError)
        {
            StringBuilder buffer = new StringBuilder();
            // The first line holds the bracketed runtime-error label and the description; the next
            // holds the source prefix, the source, the runnable name and the line.
            buffer.AppendLine("[" + UIStrings.RuntimeError + "] " + runtimeError.Description);
            buffer.Append(string.Format(
                    "{0}\t{1} {2} ({3} {4})",
                    UIStrings.SourcePrefix,
                    runtimeError.Source,
                    runtimeError.RunnableName,
                    UIStrings.Line,
                    runtimeError.LineNumber + 1));

            // The action line is added only when an action name is set.
            if (!string.IsNullOrEmpty(runtimeError.ActionName))
            {
                buffer.AppendLine();
                buffer.Append(UIStrings.ActionPrefix + "\t" + runtimeError.ActionName);
            }

            // An error code of -1 leaves out the code line; any other value, including 0, is
            // printed.
            if (runtimeError.ErrorCode != -1)
            {
                // Each optional part begins with its own line break, so the finished text has no
                // trailing newline.
                buffer.AppendLine();
                buffer.Append($"{UIStrings.ErrorCode}:\t{runtimeError.ErrorCode}");
            }

            return buffer.ToString();
        }
    }
}
