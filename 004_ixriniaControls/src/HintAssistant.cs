using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Controls
{
    /// <summary>
    /// How often a keyed hint is shown: every time, or once until the hints are reset.
    /// </summary>
    public enum HintShow
    {
        Always,
        Once
    }

    public enum HintKind
    {
        Hint,
        Note,
        Warning,
        Error
    }

    /// <summary>
    /// A bar that shows hints, notes, warnings and errors, with an optional action link. The last
    /// one made is Current. Keyed hints ("HintDesignerZoom") take their text from UIStrings (the
    /// key itself when there is none) and are shown only while IsHintsEnabled; notes, warnings
    /// and errors always show. IsHintsEnabled and the once-only hints already shown are kept in
    /// the user settings (section "Hints").
    /// </summary>
    public class HintAssistant : Control
    {
        private const string SettingsSection = "Hints";

        /// <summary>
        /// Enabled only once a hint has been shown (see IsHintAvailable).
        /// </summary>
        public static readonly RoutedUICommand ShowLastHintCommand = new RoutedUICommand("Show last hint", "ShowLastHint", typeof(HintAssistant));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(HintAssistant),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register("Kind", typeof(HintKind), typeof(HintAssistant),
            new FrameworkPropertyMetadata(HintKind.Hint));

        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(HintAssistant),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(HintAssistant),
            new FrameworkPropertyMetadata(false, OnIsOpenChanged));

        /// <summary>
        /// Keys compare ordinally, so they must match exactly, case included.
        /// </summary>
        private readonly HashSet<string> m_ShownOnce = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Hints are enabled while no saved setting says otherwise.
        /// </summary>
        private bool m_IsHintsEnabled = true;
        private ButtonBase m_ActionButton;
        private ButtonBase m_CloseButton;
        private Action m_Action;
        private Tuple<HintKind, string, Action> m_LastHint;

        static HintAssistant()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HintAssistant), new FrameworkPropertyMetadata(typeof(HintAssistant)));
            // Hidden until IsOpen becomes true.
            VisibilityProperty.OverrideMetadata(typeof(HintAssistant), new FrameworkPropertyMetadata(Visibility.Collapsed));
        }

        public HintAssistant()
        {
            // Loading here keeps once-only hints shown in earlier sessions from showing again.
            LoadSettings();
            CommandBindings.Add(new CommandBinding(ShowLastHintCommand, (sender, e) => ShowAvailableHint(), (sender, e) => e.CanExecute = IsHintAvailable));
            // The most recently made bar becomes Current; earlier ones stay alive but are no
            // longer reached through it.
            Current = this;
        }

        public static HintAssistant Current { get; private set; }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public HintKind Kind
        {
            get => (HintKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool IsHintsEnabled
        {
            get => m_IsHintsEnabled;
            set
            {
                // Settings are written only on an actual change.
                if (m_IsHintsEnabled == value)
                    return;
                m_IsHintsEnabled = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// True once something has been shown, which ShowAvailableHint shows again.
        /// </summary>
        public bool IsHintAvailable => m_LastHint != null;

        public void Show(string hintKey)
        {
            Show(hintKey, HintShow.Always, null);
        }

        public void Show(string hintKey, HintShow show, Action action)
        {
            // While hints are off a once-only hint is not recorded either, so it still shows once
            // after they are turned back on.
            if (!IsHintsEnabled)
                return;

            if (show == HintShow.Once)
            {
                // Add is false for a key already shown; the key is recorded and saved before the
                // hint is displayed.
                if (!m_ShownOnce.Add(hintKey))
                    return;
                SaveSettings();
            }

            Display(HintKind.Hint, LookUp(hintKey), action);
        }

        public void ShowNote(string message)
        {
            Display(HintKind.Note, LookUp(message), null);
        }

        public void ShowWarning(string message)
        {
            Display(HintKind.Warning, LookUp(message), null);
        }

        public void ShowError(string message)
        {
            ShowError(message, null);
        }

        /// <summary>
        /// Shows an error; with an action, the bar offers a link that runs it.
        /// </summary>
        public void ShowError(string message, Action action)
        {
            Display(HintKind.Error, LookUp(message), action);
        }

        public void ShowAvailableHint()
        {
            // Goes straight to Display, so the last message shows again even when hints are off or
            // it was a once-only hint.
            var last = m_LastHint;
            if (last != null)
                Display(last.Item1, last.Item2, last.Item3);
        }

        /// <summary>
        /// Forgets the once-only hints already shown, so they show again.
        /// </summary>
        public void Reset()
        {
            m_ShownOnce.Clear();
            SaveSettings();
        }

        public override void OnApplyTemplate()
        {
            // The old template's buttons are unhooked before the new ones are found, so they no
            // longer run this bar's handlers.
            if (m_ActionButton != null)
                m_ActionButton.Click -= OnActionClick;
            if (m_CloseButton != null)
                m_CloseButton.Click -= OnCloseClick;

            base.OnApplyTemplate();

            m_ActionButton = GetTemplateChild("PART_ActionButton") as ButtonBase;
            m_CloseButton = GetTemplateChild("PART_CloseButton") as ButtonBase;
            if (m_ActionButton != null)
            {
                m_ActionButton.Click += OnActionClick;
                // An action set before the template was applied still gets its link shown.
                m_ActionButton.Visibility = m_Action != null ? Visibility.Visible : Visibility.Collapsed;
            }
            if (m_CloseButton != null)
                m_CloseButton.Click += OnCloseClick;
        }

        private void Display(HintKind kind, string text, Action action)
        {
            // Errors may be reported from worker threads; the bar changes on its own thread.
            if (!Dispatcher.CheckAccess())
            {
                // Queued, so the call returns before the bar has changed.
                Dispatcher.BeginInvoke(new Action(() => Display(kind, text, action)));
                return;
            }

            // Kept, action included, for ShowAvailableHint.
            m_LastHint = Tuple.Create(kind, text, action);
            m_Action = action;
            Kind = kind;
            Text = text;
            Image = ResourceHelper.LoadImage(ImageKey(kind), "lookUnknownImage");
            if (m_ActionButton != null)
                m_ActionButton.Visibility = action != null ? Visibility.Visible : Visibility.Collapsed;
            IsOpen = true;
            // Lets ShowLastHintCommand become enabled without waiting for user input.
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            var action = m_Action;
            // The bar closes before the action runs, so an action that shows another message
            // leaves the bar open.
            IsOpen = false;
            action?.Invoke();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HintAssistant)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private static string ImageKey(HintKind kind)
        {
            switch (kind)
            {
                case HintKind.Error:
                    return "lookErrorImage";
                case HintKind.Warning:
                    return "lookWarningImage";
                default:
                    return "lookInformationImage";
            }
        }

        /// <summary>
        /// The text of a key in UIStrings; text that is no key is shown as it is.
        /// </summary>
        private static string LookUp(string keyOrText)
        {
            // Text with whitespace, null or empty is a message, not a key: "HintDesignerZoom" is
            // looked up, "File not found" is shown as it is.
            if (String.IsNullOrEmpty(keyOrText) || keyOrText.Any(char.IsWhiteSpace))
                return keyOrText;

            return UIStrings.ResourceManager.GetString(keyOrText, UIStrings.Culture) ?? keyOrText;
        }

        private void LoadSettings()
        {
            XElement section = GlobalUserSettings.Instance.GetSection(SettingsSection);
            if (section == null)
                return;

            // A missing attribute counts as enabled.
            m_IsHintsEnabled = (bool?)section.Attribute("Enabled") ?? true;
            foreach (var shown in section.Elements("Shown"))
                m_ShownOnce.Add(shown.Value);
        }

        private void SaveSettings()
        {
            var section = new XElement(SettingsSection, new XAttribute("Enabled", m_IsHintsEnabled),
                m_ShownOnce.OrderBy(key => key, StringComparer.Ordinal).Select(key => new XElement("Shown", key)));
            GlobalUserSettings.Instance.SetSection(SettingsSection, section);
            // Every change is saved at once.
            GlobalUserSettings.Instance.Save();
        }
    }
}
