using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for CompatibilityReportView.xaml
    /// </summary>
    public partial class CompatibilityReportView : UserControl
    {
        public CompatibilityReportView()
        {
            InitializeComponent();
        }
    }
}
