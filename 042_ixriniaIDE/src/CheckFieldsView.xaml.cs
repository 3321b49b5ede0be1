using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for CheckFieldsView.xaml
    /// </summary>
    public partial class CheckFieldsView : UserControl
    {
        public CheckFieldsView()
        {
            InitializeComponent();
        }
    }
}
