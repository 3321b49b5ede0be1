using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for DisplaySettingsView.xaml
    /// </summary>
    public partial class DisplaySettingsView : UserControl
    {
        public DisplaySettingsView()
        {
            InitializeComponent();
        }
    }
}
