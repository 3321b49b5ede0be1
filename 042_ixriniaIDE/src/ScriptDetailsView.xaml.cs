using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for ScriptDetailsView.xaml
    /// </summary>
    public partial class ScriptDetailsView : UserControl
    {
        public ScriptDetailsView()
        {
            InitializeComponent();
        }
    }
}
