/*
 * Joins the messages of an exception and its inner exceptions with blank lines, skipping empty
 * messages and any message already contained in the text collected so far.
 */
using System;
using System.Linq;

namespace ixrinia.Utilities {
    public static class ExceptionHelper {
        public static string Messages( this Exception exception ) {
            string result = exception.Message ?? string.Empty;
            while ((exception = exception.InnerException) != null) {
                if(!string.IsNullOrEmpty(exception.Message) && !result.Contains(exception.Message)) {
                    result += Environment.NewLine + Environment.NewLine + exception.Message;
                }
            }
            return result;
        }
    }

}
