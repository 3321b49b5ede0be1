/*
 * Modal dialog shown when a license limit is reached; its retry button closes the window and
 * reports success to the caller.
 */
using ixrinia.Utilities;
using System.Windows;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for LicenseLimitReachedDialog.xaml
    /// </summary>
    public partial class LicenseLimitReachedDialog : Window, IModalWindowView, IView
    {
        public LicenseLimitReachedDialog()
        {
            InitializeComponent();
        }

        private void OnRetryClicked(object sender, RoutedEventArgs e)
        {
            // With ShowDialog, setting this closes the window, and ShowDialog returns true.
            DialogResult = true;
        }
    }
}
