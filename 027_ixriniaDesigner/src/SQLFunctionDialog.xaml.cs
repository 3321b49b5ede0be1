/*
 * A window whose OK and Cancel handlers set DialogResult to true or false, which closes it when
 * shown modally and returns that value.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for SQLFunctionDialog.xaml
    /// </summary>
    public partial class SQLFunctionDialog : Window
    {
        public SQLFunctionDialog()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
