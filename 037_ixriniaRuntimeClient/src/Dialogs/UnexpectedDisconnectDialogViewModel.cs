/*
 * Builds the text and title for the disconnect dialog. The message names the connection, falling
 * back to a localized unknown label when the name is blank, and appends the exception's messages
 * after a blank line when an exception with any message text is given.
 */
using System;
using ixrinia.Communications;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Dialogs
{
   public class UnexpectedDisconnectDialogViewModel : SupportsTitlePrefix
   {
      public string Message { get; }

      public UnexpectedDisconnectDialogViewModel(Connection connection, Exception exception = null)
      {
         // The connection is dereferenced here, so a connection must be supplied; only the
         // exception is optional.
         string connectionName = !string.IsNullOrWhiteSpace(connection.Name) ? connection.Name : UIStrings.Unknown;
         string message = string.Format(UIStrings.UnexpectedDisconnect, connectionName);
         string exceptionMessages = exception != null ? ExceptionHelper.Messages(exception) : null;
         // Appended only when the exception produced text, so a null exception or empty messages
         // leave the base message unchanged.
         if (!string.IsNullOrEmpty(exceptionMessages)) { message += Environment.NewLine + Environment.NewLine + exceptionMessages; }
         Message = message;
         Title = "Unexpected Disconnect";
      }
   }
}
