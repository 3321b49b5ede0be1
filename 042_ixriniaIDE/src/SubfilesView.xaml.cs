using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for SubfilesView.xaml
    /// </summary>
    public partial class SubfilesView : UserControl
    {
        public SubfilesView()
        {
            InitializeComponent();
        }
    }
}
