using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for WebServicesView.xaml
    /// </summary>
    public partial class WebServicesView : UserControl
    {
        public WebServicesView()
        {
            InitializeComponent();
        }
    }
}
