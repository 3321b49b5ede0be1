/*
 * Modal dialog shown for an expired password; the OK button closes it with a true result.
 */
using ixrinia.Utilities;
using System.Windows;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for PasswordExpiredDialog.xaml
    /// </summary>
    public partial class PasswordExpiredDialog : Window, IModalWindowView, IView
    {
        public PasswordExpiredDialog()
        {
            InitializeComponent();
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            // Under ShowDialog, assigning this closes the window and ShowDialog returns true.
            DialogResult = true;
        }
    }
}
