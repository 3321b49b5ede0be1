/*
 * HostDatabaseView copies its own visibility into the view model's IsVisible each time
 * IsVisibleChanged fires. It does nothing when the DataContext is not a HostDatabaseViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for HostDatabaseView.xaml
    /// </summary>
    public partial class HostDatabaseView : UserControl
    {
        /// <summary>
        /// Create a new HostDatabaseView
        /// </summary>
        public HostDatabaseView()
        {
            InitializeComponent();
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((DataContext as HostDatabaseViewModel) is HostDatabaseViewModel viewModel)
            {
                viewModel.IsVisible = (bool)e.NewValue;
            }
        }
    }
}
