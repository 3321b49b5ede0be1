using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for ComboFieldsView.xaml
    /// </summary>
    public partial class ComboFieldsView : UserControl
    {
        public ComboFieldsView()
        {
            InitializeComponent();
        }
    }
}
