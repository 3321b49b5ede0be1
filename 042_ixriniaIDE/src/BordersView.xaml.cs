using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for BordersView.xaml
    /// </summary>
    public partial class BordersView : UserControl
    {
        public BordersView()
        {
            InitializeComponent();
        }
    }
}
