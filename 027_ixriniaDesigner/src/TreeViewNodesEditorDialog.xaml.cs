/*
 * Modal dialog for editing tree view nodes that keeps its window bounds in the shared designer
 * settings between openings. On Loaded it restores the stored bounds. On closing it stores the
 * current bounds and saves the settings only when they have changed. OK sets DialogResult to true,
 * and changes to the tree's selected item are passed on to the view model.
 */
using System.Windows;

using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for TreeViewNodesEditorDialog.xaml
    /// </summary>
    public partial class TreeViewNodesEditorDialog : Window, IModalWindowView
    {
        #region Constructors...

        public TreeViewNodesEditorDialog()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        #endregion
        #region Private Properties...

        private DesignerSettings DesignerSettings => DesignerSettings.Current;

        #endregion
        #region Public Properties...

        public TreeViewNodesEditorDialogViewModel ViewModel => DataContext as TreeViewNodesEditorDialogViewModel;

        #endregion
        #region Private Methods...

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadWindowPosition();
        }
                
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SaveWindowPosition();
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// The tree's selection is read-only for bindings, so the view model is told here.
        /// </summary>
        private void OnNodesSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (ViewModel != null)
                ViewModel.SelectedItem = e.NewValue;
        }

        private void LoadWindowPosition()
        {
            var rect = DesignerSettings.CollectionEditorPosition;
            // A stored rect with zero width or height, such as one that was never saved, is
            // skipped, and the window keeps its default placement.
            if (rect.Width > 0 && rect.Height > 0)
            {
                VisualHelper.PositionWindow(this, rect);
            }
        }

        private void SaveWindowPosition()
        {
            var rect = new Rect(Left, Top, Width, Height);
            // The comparison avoids saving the settings when the window bounds have not changed.
            if (rect != DesignerSettings.CollectionEditorPosition)
            {
                DesignerSettings.CollectionEditorPosition = rect;
                DesignerSettings.Save();
            }
        }

        #endregion

    }
}
