/*
 * WPF window asking what to do about a new version: Download closes it with true, while Skip and
 * Remind both close it with false. A caller tells Skip from Remind by reading SkipThisVersion.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for NewVersionDialog.xaml
    /// </summary>
    public partial class NewVersionDialog : Window
    {

        public bool SkipThisVersion { get; private set; } = false;
        
        public NewVersionDialog()
        {
            InitializeComponent();
        }

        public void OnDownloadClicked(object sender, EventArgs e)
        {
            DialogResult = true;
        }

        public void OnSkipClicked(object sender, EventArgs e)
        {
            // Set before DialogResult, because assigning DialogResult closes a modal WPF window
            // and the caller reads this flag afterwards.
            SkipThisVersion = true;
            DialogResult = false;
        }

        public void OnRemindClicked(object sender, EventArgs e)
        {
            DialogResult = false;
        }

    }
}
