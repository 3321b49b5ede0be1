using System.Windows.Controls;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for PromptButtonsView.xaml
    /// </summary>
    public partial class PromptButtonsView : UserControl
    {
        public PromptButtonsView()
        {
            InitializeComponent();
        }
    }
}
