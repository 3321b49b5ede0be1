/*
 * Edits a collection in a list box backed by a CollectionEditorDialogViewModel, taken from
 * DataContext. On load the window takes its last position from the shared designer settings, and
 * on closing it writes that position back. Items dragged inside the list box are reordered through
 * the view model. OK sets DialogResult to true, which closes the window when it is shown modally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ixrinia.Controls;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for CollectionEditorDialog.xaml
    /// </summary>
    public partial class CollectionEditorDialog : Window, IModalWindowView
    {

        #region Properties

        private DesignerSettings DesignerSettings
        {
            get
            {
                return DesignerSettings.Current;
            }
        }

        public CollectionEditorDialogViewModel ViewModel
        {
            get
            {
                return DataContext as CollectionEditorDialogViewModel;
            }
        }

        #endregion


        #region Constructor

        public CollectionEditorDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        #endregion


        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadWindowPosition();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            SaveWindowPosition();
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// The drop index counts positions while the dragged item is still in the list. When the
        /// item comes from above the drop point, its removal shifts the target up by one. For
        /// example, item 1 dropped before item 4 is passed as 3. A negative drop index means there
        /// is no valid target, so nothing moves.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            object droppedData = e.Data.GetData("DragDropItemsControl");
            if (droppedData != null)
            {
                int newIndex = ItemsListBox.Items.IndexOf(droppedData);
                int dropIndex = (int)ItemsListBox.GetValue(DragDropHelper.DropIndexProperty);
                if (dropIndex >= 0)
                {
                    if (newIndex < dropIndex)
                    {
                        dropIndex--;
                    }
                    ViewModel.ReorderItem(droppedData, dropIndex);
                }
            }
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        #endregion


        #region Private Methods

        private void LoadWindowPosition()
        {
            // A zero-sized rect is ignored, and the window keeps its default placement.
            var rect = DesignerSettings.CollectionEditorPosition;
            if (rect.Width > 0 && rect.Height > 0)
            {
                VisualHelper.PositionWindow(this, rect);
            }
        }

        private void SaveWindowPosition()
        {
            var rect = new Rect(Left, Top, Width, Height);
            // Settings are written only when the bounds differ from the stored ones.
            if (rect != DesignerSettings.CollectionEditorPosition)
            {
                DesignerSettings.CollectionEditorPosition = rect;
                DesignerSettings.Save();
            }
        }

        #endregion

    }
}
