/*
 * Closes the feedback window when its view model reports a new DialogResult, by subscribing to
 * PropertyChanged on each DataContext that implements INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for FeedbackDialog.xaml
    /// </summary>
    public partial class FeedbackDialog : Window, IModalWindowView
    {
        public FeedbackDialog()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is INotifyPropertyChanged viewModel)
                {
                    viewModel.PropertyChanged += OnViewModelPropertyChanged;
                }
            };
        }

        /// <summary>
        /// The view model ends the dialog by setting its DialogResult.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FeedbackDialogViewModel.DialogResult) && IsVisible)
            {
                // On a window opened with ShowDialog, setting DialogResult closes it and returns
                // the value to the caller; the IsVisible check skips a window that is not on
                // screen.
                DialogResult = ((FeedbackDialogViewModel)sender).DialogResult;
            }
        }
    }
}
