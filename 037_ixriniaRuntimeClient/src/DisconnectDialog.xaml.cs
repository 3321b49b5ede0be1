/*
 * Code-behind for a modal disconnect prompt. Confirm sets DialogResult to true and Cancel sets it
 * to false, which also closes a window opened with ShowDialog.
 */
using System.Windows;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient {
    /// <summary>
    /// Interaction logic for DisconnectDialog.xaml
    /// </summary>
    public partial class DisconnectDialog : IModalWindowView {

        public DisconnectDialog() {
            InitializeComponent();
        }

        private void OnConfirmClicked(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }
    }
}
