using System;
using System.Net.Http;
using System.Xml.Linq;
using ixrinia.License;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    /// <summary>
    /// The feedback dialog: the user's mood and a comment. The mood is kept in the user settings
    /// (section "Feedback") and shown by the frame. Stand-in for the sending: no feedback service
    /// is part of this build, so the feedback is written to the log instead of being posted.
    /// </summary>
    public class FeedbackDialogViewModel : ObservableObject
    {
        private const string SectionName = "Feedback";
        private readonly IUserSettings m_UserSettings;
        private readonly ILicense m_License;
        private readonly ILogger m_Logger;
        private Emotion m_Mood;
        private string m_Comment;
        private bool? m_DialogResult;

        public FeedbackDialogViewModel(IUserSettings userSettings, ILicense license, ILogger logger, HttpMessageHandler httpMessageHandler)
        {
            m_UserSettings = userSettings;
            m_License = license;
            m_Logger = logger;
            m_Mood = LoadMood(userSettings);
            SendCommand = new DelegateCommand(param => Send(), param => Mood != Emotion.NotSet);
        }

        public Emotion Mood
        {
            get => m_Mood;
            set => SetProperty(ref m_Mood, value);
        }

        public string Comment
        {
            get => m_Comment;
            set => SetProperty(ref m_Comment, value);
        }

        /// <summary>
        /// Set when the dialog ends; the view closes on it.
        /// </summary>
        public bool? DialogResult
        {
            get => m_DialogResult;
            set => SetProperty(ref m_DialogResult, value);
        }

        public DelegateCommand SendCommand { get; }

        /// <summary>
        /// The mood saved last, NotSet when none was.
        /// </summary>
        public static Emotion LoadMood(IUserSettings userSettings)
        {
            var mood = userSettings?.GetSection(SectionName)?.Attribute("mood")?.Value;
            return Enum.TryParse(mood, out Emotion emotion) ? emotion : Emotion.NotSet;
        }

        public void Send()
        {
            m_UserSettings.SetSection(SectionName, new XElement(SectionName, new XAttribute("mood", Mood)));
            m_UserSettings.Save();
            m_Logger?.Log(LogLevel.Information, null, $"Feedback ({m_License?.ProductName}): {Mood} {Comment}");
            DialogResult = true;
        }
    }
}
