using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for HtmlEditorDialog.xaml
    /// </summary>
    public partial class HtmlEditorDialog : Window, IModalWindowView
    {
        /// <summary>
        /// All editing happens in the AvalonEdit editor declared in the XAML.
        /// </summary>
        public HtmlEditorDialog()
        {
            InitializeComponent();
        }
    }
}
