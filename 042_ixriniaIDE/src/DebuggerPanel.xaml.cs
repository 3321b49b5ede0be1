using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for DebuggerPanel.xaml: shows the DebuggerPanel (DebuggerPanelViewModel)
    /// of the runnable view it sits in; a double click on a frame opens it.
    /// </summary>
    public partial class DebuggerPanel : UserControl
    {
        public DebuggerPanel()
        {
            InitializeComponent();
        }

        private void OnCallStackDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as DebuggerPanelViewModel;
            if (viewModel != null && viewModel.OpenFrameCommand.CanExecute(callStack.SelectedItem))
            {
                viewModel.OpenFrameCommand.Execute(callStack.SelectedItem);
                e.Handled = true;
            }
        }
    }
}
