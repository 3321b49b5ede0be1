/*
 * Captures one log event at creation: local time stamp, thread id, level, message, optional
 * exception and properties. It then renders the event as text. Properties default to an empty
 * array, and a null FormattableString is rejected by the constructor. FormatMessage evaluates the
 * interpolation only when called, so argument formatting errors surface there rather than when the
 * event is created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace ixrinia.Utilities.Logging
{
	[DebuggerDisplay("{" + nameof(FormattableString) + "}")]
    public struct TraceMessage
    {
	    public TraceMessage(LogLevel logLevel, FormattableString formattableString, Exception exception = null, KeyValuePair<string,object>[] properties = null)
	    {
		    TimeStamp = DateTime.Now;
#pragma warning disable CS0618
		    // Warning CS0618 for this obsolete call is suppressed only around this line.
		    ThreadId = AppDomain.GetCurrentThreadId();
#pragma warning restore CS0618
		    LogLevel = logLevel;
		    FormattableString = formattableString ?? throw new ArgumentNullException(nameof(formattableString));
		    Exception = exception;
		    Properties = properties ?? Array.Empty<KeyValuePair<string, object>>();
	    }

	    public DateTime TimeStamp { get; }
	    public int ThreadId { get; }
	    public LogLevel LogLevel { get; }
	    public FormattableString FormattableString { get; }
	    public Exception Exception { get; }

	    public KeyValuePair<string, object>[] Properties { get; }

	    public static string FormatMessage(TraceMessage message)
	    {
		    // If evaluating the string throws, the error report replaces the whole text.
		    // Properties, exception and stack trace are then left out.
		    if(!TryEvaluateFormttableString(message.FormattableString, out var evaluatedFormattableString))
				return MainThread.FormatMessage(message.TimeStamp, message.ThreadId, evaluatedFormattableString);

			var messageString = LogFormatHelper.CombinePropertiesAndMessage(message.Properties, evaluatedFormattableString);

		    var longMessageForStackTrace = LogFormatHelper.CombineMessageAndException(messageString, message.Exception);
		    var formattedMessage = MainThread.FormatMessage(message.TimeStamp, message.ThreadId, longMessageForStackTrace);

		    var messageStackTrace = message.Exception?.StackTrace;
		    // Stack traces are appended only for levels at or above Warning by numeric enum value,
		    // and only when the exception carries a trace. The newline check avoids an empty line
		    // when the text already ends with one.
		    if((int) message.LogLevel >= (int) LogLevel.Warning && messageStackTrace != null)
			    formattedMessage = formattedMessage.EndsWith(Environment.NewLine, StringComparison.Ordinal)
				    ? formattedMessage + messageStackTrace
				    : formattedMessage + Environment.NewLine + messageStackTrace;

		    return formattedMessage;
	    }

	    private static bool TryEvaluateFormttableString(FormattableString formattableString, out string message)
	    {
	        try
	        {
				// ToString formats the arguments with the current culture. Any exception from
				// formatting an argument is caught below and becomes the message text.
				message = formattableString.ToString();
		        return true;
            }
	        catch (Exception ex)
	        {
	            var messageBuilder = new StringBuilder();
	            messageBuilder.AppendLine("Error evaluating formattable string: " + formattableString.Format);
	            messageBuilder.AppendLine("Exception: " + ex.GetType().AssemblyQualifiedName + " -> " + ex.Message);
		        messageBuilder.Append(ex.StackTrace);
				message = messageBuilder.ToString();
				return false;
            }
        }



	}
}
