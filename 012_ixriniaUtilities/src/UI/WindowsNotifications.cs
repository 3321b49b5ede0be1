/*
 * Shows and removes Windows toast notifications identified by a tag, and reacts when they are
 * clicked. Show builds a toast whose arguments carry the tag, plus an action named by the text of
 * an optional button. The static constructor subscribes OnToastActivated, which parses those
 * arguments back out. For the show-in-folder action, it opens Explorer with the tagged file
 * selected.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using ixrinia.Resources;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ixrinia.Utilities.UI
{
    public static class WindowsNotifications
    {
        /// <summary>
        /// Any exception from the toast history is swallowed, so removal is best effort.
        /// </summary>
        public static void Remove(string tag)
        {
            try
            {
                ToastNotificationManagerCompat.History?.Remove(tag);
            }
            catch (Exception)
            {
            }           
        }

        public static void Show(string tag, string message, string image = null, string button = null)
        {
            ToastContentBuilder builder = new ToastContentBuilder();
            builder.AddText(message).AddArgument("tag", tag);
            if (!String.IsNullOrEmpty(image))
            {
                // A relative path resolves against the current directory, because the logo needs
                // an absolute file URI.
                string filename = Path.GetFullPath(image);
                builder.AddAppLogoOverride(new Uri(filename), ToastGenericAppLogoCrop.None);
            }
            if (!String.IsNullOrEmpty(button))
            {
                // The action argument equals the button label, so OnToastActivated matches it
                // against the UIStrings.ShowInFolder text.
                builder.AddButton(new ToastButton().SetContent(button).AddArgument("action", button).AddArgument("tag",tag));
            }
            builder.Show();
        }

        static WindowsNotifications()
        {
                ToastNotificationManagerCompat.OnActivated += OnToastActivated;
        }

        private static void OnToastActivated(ToastNotificationActivatedEventArgsCompat e)
        {
            if (String.IsNullOrEmpty(e.Argument )) return;

            // Arguments arrive as key=value pairs joined by ';'. For example,
            // "action=X;tag=C:\f.txt" yields action "X" and tag "C:\f.txt", since Substring(7) and
            // Substring(4) strip "action=" and "tag=".
            string[] parts = e.Argument.Split(';');
            string action = parts.FirstOrDefault(x => x.StartsWith("action=", StringComparison.Ordinal))?.Substring(7);
            string tag = parts.FirstOrDefault(x => x.StartsWith("tag=", StringComparison.Ordinal))?.Substring(4);
            if(action == UIStrings.ShowInFolder && File.Exists(tag))
            {
                // /select makes Explorer highlight the file, and the quotes keep a path with
                // spaces intact.
                var argument = "/select, \"" + tag + "\"";
                Process.Start("explorer.exe", argument);
            }
        }
    }
}
