/*
 * Ends the export dialog when its view model says so. The dialog follows its DataContext,
 * subscribing to each new view model's property changes and dropping the old one's. It copies
 * DialogResult over whenever that property changes.
 */
using System.ComponentModel;
using System.Windows;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for RepositoryExportDialog.xaml
    /// </summary>
    public partial class RepositoryExportDialog : Window
    {
        public RepositoryExportDialog()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// The view model ends the dialog by setting its DialogResult.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing keeps a replaced view model from still closing this window.
            if (e.OldValue is INotifyPropertyChanged oldViewModel)
            {
                oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
            if (e.NewValue is INotifyPropertyChanged newViewModel)
            {
                newViewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that arrive while the window is not showing are ignored.
            if (e.PropertyName == nameof(RepositoryExportDialogViewModel.DialogResult) && IsVisible)
            {
                // The sender must be a RepositoryExportDialogViewModel, or the cast throws.
                DialogResult = ((RepositoryExportDialogViewModel)sender).DialogResult;
            }
        }
    }
}
