using System.Windows;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for ConfirmIDDialog.xaml
    /// </summary>
    public partial class ConfirmIDDialog : Window
    {
        public ConfirmIDDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when the screen is designed with the matched ScreenID, false for a new form.
        /// </summary>
        public bool Confirmed { get; private set; }

        private void OnOpenClicked(object sender, RoutedEventArgs e)
        {
            Confirmed = true;
            DialogResult = true;
        }

        private void OnCreateClicked(object sender, RoutedEventArgs e)
        {
            Confirmed = false;
            DialogResult = true;
        }
    }
}
