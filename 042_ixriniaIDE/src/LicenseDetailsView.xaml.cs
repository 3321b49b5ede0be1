using System.Windows;
using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for LicenseDetailsView.xaml
    /// </summary>
    public partial class LicenseDetailsView : UserControl
    {
        /// <summary>
        /// No code-behind logic; the layout is defined entirely in XAML.
        /// </summary>
        public LicenseDetailsView()
        {
            InitializeComponent();
        }
    }
}
