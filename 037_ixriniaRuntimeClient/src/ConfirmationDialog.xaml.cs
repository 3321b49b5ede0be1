using System;
using System.Windows;
using System.Windows.Documents;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient {
    /// <summary>
    /// Interaction logic for ConfirmationDialog.xaml
    /// </summary>
    public partial class ConfirmationDialog : IModalWindowView {
        /// <summary>
        /// A null or empty value means no help link is built and clicks do nothing.
        /// </summary>
        public static readonly DependencyProperty HelpUrlProperty = DependencyProperty.Register("HelpUrl", typeof(string), typeof(ConfirmationDialog), new UIPropertyMetadata(null));
        public string HelpUrl {
            get => (string)GetValue(HelpUrlProperty);
            set => SetValue(HelpUrlProperty, value);
        }
        /// <summary>
        /// When false, the dialog focuses Cancel on load, so Enter does not confirm by accident.
        /// </summary>
        public static readonly DependencyProperty IsConfirmButtonDefaultProperty = DependencyProperty.Register("IsConfirmButtonDefault", typeof(bool), typeof(ConfirmationDialog), new UIPropertyMetadata(false));
        public bool IsConfirmButtonDefault {
            get => (bool)GetValue(IsConfirmButtonDefaultProperty);
            set => SetValue(IsConfirmButtonDefaultProperty, value);
        }

        public ConfirmationDialog() {
            InitializeComponent();
            Loaded += OnLoaded;            
        }
        /// <summary>
        /// Message.Text is bound, so the help token can only be rewritten after load, once the
        /// binding has filled it.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e) {
            // Create the help link after the control is loaded so that there is a handler
            // when the onclick is made
            if (!string.IsNullOrEmpty(HelpUrl)) {
                CreateHelpHyperlink();
            }

            // Set the focus appropriately
            if (IsConfirmButtonDefault) {
                btnConfirmation.Focus();
            } else {
                btnCancel.Focus();
            }
        }

        private void OnConfirmClicked(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the modal window and returns true from ShowDialog.
            DialogResult = true;
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        /// <summary>
        /// This is public so it can serve as the Hyperlink's Click handler. Without a HelpUrl it
        /// does nothing.
        /// </summary>
        public void OnHelpUrlClicked(object sender, EventArgs args) {
            if (!string.IsNullOrEmpty(HelpUrl)) {
                HelpSingleton.Show(HelpUrl);
            }
        }

        /// <summary>
        /// Create the help URL link by looking for a token in the message with the form [HelpUrl]. If the message contains that pattern
        /// then the token is replaced with the hyperlink    
        /// </summary>
        private void CreateHelpHyperlink() {
            // Only the first [...] pair is turned into a link. For example, "See [help] now"
            // becomes "See ", a link reading "help", and " now".
            string message = Message.Text;
            int openBracketIndex = message.IndexOf('[');
            // With no '[' or no following ']', the message is left as plain text.
            if (openBracketIndex < 0) {
                return;
            }
            int closeBracketIndex = message.IndexOf(']', openBracketIndex);
            if (closeBracketIndex < 0) {
                return;
            }

            string leading = message.Substring(0, openBracketIndex);
            string trailing = message.Substring(closeBracketIndex+1);
            string urlText = message.Substring(openBracketIndex+1, closeBracketIndex-openBracketIndex-1);

            Hyperlink link = new Hyperlink(new Run(urlText));
            link.Click += OnHelpUrlClicked;

            // Replacing the inlines drops the plain text set by binding, so the three runs must
            // cover the whole message.
            Message.Inlines.Clear();
            Message.Inlines.Add(new Run(leading));
            Message.Inlines.Add(link);
            Message.Inlines.Add(new Run(trailing));
        }
    }
}
