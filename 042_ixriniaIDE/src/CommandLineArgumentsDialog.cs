/*
 * A WPF window built from its XAML by InitializeComponent; clicking OK simply closes it, returning
 * nothing to the caller.
 */
namespace ixrinia.IDE
{
    using System;
    using System.Windows;

    public partial class CommandLineArgumentsDialog : Window
    {
        public CommandLineArgumentsDialog()
        {
            this.InitializeComponent();
        }

        private void OnOkClicked(object sender, EventArgs args)
        {
            this.Close();
        }
    }
}
