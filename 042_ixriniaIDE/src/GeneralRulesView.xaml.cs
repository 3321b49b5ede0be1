using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for GeneralRulesView.xaml
    /// </summary>
    public partial class GeneralRulesView : UserControl
    {
        public GeneralRulesView()
        {
            InitializeComponent();
        }
    }
}
