/*
 * Code-behind for a modal error dialog window, whose OK button closes it with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities;

namespace ixrinia.IDE.Dialogs
{
    public partial class CommandErrorDialog : Window, IModalWindowView
    {
        public CommandErrorDialog()
        {
            InitializeComponent();
        }
        
        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            // In a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }       
    }
}
