// Stand-in for the Microsoft.Toolkit.Uwp.Notifications package, whose net4x dependency
// (Microsoft.Windows.SDK.Contracts) is not served. Only the members ixrinia.Utilities.UI's
// WindowsNotifications calls. There is no Windows toast platform here: a shown toast is kept in an
// in-memory history (keyed by its tag) and written to the trace; OnActivated is raised by Activate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public enum ToastGenericAppLogoCrop
    {
        Default,
        None,
        Circle
    }

    /// <summary>A toast's arguments as "key=value;key=value", with ';', '=' and '%' escaped.</summary>
    internal static class ToastArgumentsFormat
    {
        public static string Join(IEnumerable<KeyValuePair<string, string>> arguments)
            => String.Join(";", arguments.Select(a => a.Value == null ? Escape(a.Key) : Escape(a.Key) + "=" + Escape(a.Value)));

        private static string Escape(string text)
        {
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '%' || c == ';' || c == '=')
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public sealed class ToastButton
    {
        private readonly List<KeyValuePair<string, string>> arguments = new List<KeyValuePair<string, string>>();

        public string Content { get; private set; }

        public string Arguments => ToastArgumentsFormat.Join(arguments);

        public ToastButton SetContent(string content)
        {
            Content = content;
            return this;
        }

        public ToastButton AddArgument(string key, string value)
        {
            arguments.RemoveAll(a => a.Key == key);
            arguments.Add(new KeyValuePair<string, string>(key, value));
            return this;
        }
    }

    /// <summary>A shown toast as the stand-in's history keeps it.</summary>
    public sealed class ToastNotificationCompat
    {
        internal ToastNotificationCompat(string tag, IReadOnlyList<string> texts, string arguments, Uri appLogo, IReadOnlyList<ToastButton> buttons)
        {
            Tag = tag;
            Texts = texts;
            Arguments = arguments;
            AppLogo = appLogo;
            Buttons = buttons;
        }

        public string Tag { get; }
        public IReadOnlyList<string> Texts { get; }
        public string Arguments { get; }
        public Uri AppLogo { get; }
        public IReadOnlyList<ToastButton> Buttons { get; }
    }

    public class ToastContentBuilder
    {
        private readonly List<string> texts = new List<string>();
        private readonly List<KeyValuePair<string, string>> arguments = new List<KeyValuePair<string, string>>();
        private readonly List<ToastButton> buttons = new List<ToastButton>();
        private Uri appLogo;

        public ToastContentBuilder AddText(string text)
        {
            texts.Add(text);
            return this;
        }

        public ToastContentBuilder AddArgument(string key, string value)
        {
            arguments.RemoveAll(a => a.Key == key);
            arguments.Add(new KeyValuePair<string, string>(key, value));
            return this;
        }

        /// <summary>
        /// The crop hint is ignored here and only the address is kept, whereas the real builder
        /// hands hintCrop on to the app-logo image so Windows can crop it, for example to a circle.
        /// </summary>
        public ToastContentBuilder AddAppLogoOverride(Uri uri, ToastGenericAppLogoCrop? hintCrop = null)
        {
            appLogo = uri;
            return this;
        }

        public ToastContentBuilder AddButton(ToastButton button)
        {
            buttons.Add(button);
            return this;
        }

        /// <summary>Shows the toast: here it goes into the history under its "tag" argument and to the trace.</summary>
        public void Show()
        {
            // A toast shown without a "tag" argument gets the empty tag, so every untagged toast
            // replaces the previous untagged one in this history. On Windows, untagged toasts stay
            // side by side in the Action Center.
            string tag = arguments.FirstOrDefault(a => a.Key == "tag").Value ?? String.Empty;
            var toast = new ToastNotificationCompat(tag, texts.ToList(), ToastArgumentsFormat.Join(arguments), appLogo, buttons.ToList());
            ToastNotificationManagerCompat.History.Add(toast);
            Trace.WriteLine("Toast: " + String.Join(" / ", texts));
        }
    }

    public sealed class ToastNotificationHistoryCompat
    {
        private readonly List<ToastNotificationCompat> toasts = new List<ToastNotificationCompat>();

        internal void Add(ToastNotificationCompat toast)
        {
            lock (toasts)
            {
                toasts.RemoveAll(t => t.Tag == toast.Tag);
                toasts.Add(toast);
            }
        }

        public IReadOnlyList<ToastNotificationCompat> GetHistory()
        {
            lock (toasts) return toasts.ToList();
        }

        public void Remove(string tag)
        {
            lock (toasts) toasts.RemoveAll(t => t.Tag == tag);
        }
    }

    public class ToastNotificationActivatedEventArgsCompat
    {
        /// <summary>
        /// Only the activation argument is carried here; the real class also offers UserInput with
        /// the values of the toast's input boxes.
        /// </summary>
        public string Argument { get; internal set; }
    }

    public delegate void OnActivated(ToastNotificationActivatedEventArgsCompat e);

    public static class ToastNotificationManagerCompat
    {
        public static ToastNotificationHistoryCompat History { get; } = new ToastNotificationHistoryCompat();

        public static event OnActivated OnActivated;

        /// <summary>Activates a toast (its body, or a button's arguments when given), as a click would.</summary>
        public static void Activate(ToastNotificationCompat toast, ToastButton button = null)
        {
            OnActivated?.Invoke(new ToastNotificationActivatedEventArgsCompat { Argument = button?.Arguments ?? toast.Arguments });
        }
    }
}
