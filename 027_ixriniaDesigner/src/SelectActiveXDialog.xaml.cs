/*
 * Offers a list box of ActiveX controls bound to a SelectActiveXDialogViewModel. Once loaded, it
 * scrolls the view model's SelectedActiveX into view, so a preselected entry is visible. A
 * double-click on an item or the OK button accepts the dialog. Either one sets DialogResult to
 * true, which closes the window when it is shown modally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for SelectActiveXDialog.xaml
    /// </summary>
    public partial class SelectActiveXDialog : Window, IModalWindowView
    {

        #region Constructor
        public SelectActiveXDialog()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }
        #endregion


        #region Event Handlers
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as SelectActiveXDialogViewModel;
            if (model.SelectedActiveX != null)
            {
                lbActiveXControls.ScrollIntoView(model.SelectedActiveX);
            }
        }

        private void OnItemMouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
        }

        private void OnOkClicked(Object sender, RoutedEventArgs args)
        {
            this.DialogResult = true;
        }
        #endregion

    }
}
