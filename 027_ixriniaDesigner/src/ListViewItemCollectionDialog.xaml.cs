/*
 * Edits list view items in a data grid that sits beside a property grid. On load it restores the
 * window bounds and the property grid width, then builds one grid column per column header. After
 * that it wires selection, typing and view-model change handlers. The selected grid cell and the
 * view model's SelectedItem and SelectedSubItem follow each other both ways. Typing in the grid is
 * redirected into the property grid's Text editor. Window bounds share the
 * CollectionEditorPosition setting with the generic collection editor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ixrinia.ApplicationContext;
using ixrinia.Controls;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ListViewItem = ixrinia.ApplicationContext.ListViewItem;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for ListViewItemCollectionDialog.xaml
    /// </summary>
    public partial class ListViewItemCollectionDialog : Window, IModalWindowView
    {
        #region Properties

        private DesignerSettings DesignerSettings
        {
            get
            {
                return DesignerSettings.Current;
            }
        }

        /// <summary>
        /// The ViewModel
        /// </summary>
        public ListViewItemCollectionDialogViewModel ViewModel
        { 
            get
            {
                return DataContext as ListViewItemCollectionDialogViewModel;
            }
        }

        #endregion


        #region Constructor

        public ListViewItemCollectionDialog()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            GridSplitter.DragCompleted += OnSplitterDragCompleted;
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// ViewModel is dereferenced here, so DataContext must already be a
        /// ListViewItemCollectionDialogViewModel. Columns are built before the handlers are
        /// attached.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadWindowPosition();
            CreateColumns();
            ItemsDataGrid.SelectedCellsChanged += OnDataGridSelectedCellsChanged;
            ItemsDataGrid.PreviewTextInput += OnDataGridPreviewTextInput;
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            SaveWindowPosition();
        }

        /// <summary>
        /// Only single-cell selections are mirrored. Column 0, or a column not found (-1), selects
        /// the item alone. Column n maps to SubItems[n - 1], so a click in column 2 selects
        /// SubItems[1].
        /// </summary>
        private void OnDataGridSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (e.AddedCells.Count == 1)
            {
                DataGridCellInfo selectedCell = e.AddedCells[0];
                ListViewItem listViewItem = selectedCell.Item as ListViewItem;
                if (listViewItem != null)
                {
                    ViewModel.SelectedItem = listViewItem;
                    int columnIndex = ItemsDataGrid.Columns.IndexOf(selectedCell.Column);
                    if (columnIndex <= 0)
                    {
                        ViewModel.SelectedSubItem = null;
                    }
                    else
                    {
                        ListViewItem.ListViewSubItem subItem = listViewItem.SubItems[columnIndex - 1] as ListViewItem.ListViewSubItem;
                        if (subItem != null)
                        {
                            ViewModel.SelectedSubItem = subItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The keystroke is swallowed here and replayed later in the property grid's Text editor.
        /// At ApplicationIdle priority, after pending input and layout, the Text property is
        /// selected and focus moves into the property grid. Focus then moves one more step, to
        /// reach the editor. If a TextBox ends up focused, its content is selected, so the replayed
        /// character replaces the old value.
        /// </summary>
        private void OnDataGridPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            object propertyGridDataContext = PropertyGrid.DataContext;
            if (propertyGridDataContext is PropertyGridViewModel)
            {
                PropertyGridViewModel propertyGridViewModel = propertyGridDataContext as PropertyGridViewModel;
                PropertyItem textProperty = propertyGridViewModel.PropertyCollection.Properties.FirstOrDefault(p => p.Name == "Text");
                if (textProperty != null)
                {
                    if (Dispatcher != null)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                        {
                            propertyGridViewModel.SelectedProperty = textProperty;
                            PropertyGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            PropertyGrid.GiveFocusToSelectedProperty();
                            (Keyboard.FocusedElement as FrameworkElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            TextBox textBox = Keyboard.FocusedElement as TextBox;
                            if (textBox != null)
                            {
                                textBox.SelectAll();
                                TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, textBox, e.Text));
                            }
                        }));
                    }
                    // Marking the input handled keeps the grid from also receiving the character,
                    // even when no replay was queued.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Reflects a view-model selection back into the grid. Column 0 is used for the item alone.
        /// For a subitem, the column comes from listViewItem.IndexOf. Existing selected cells are
        /// cleared first, so at most one cell stays selected.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedItem":
                case "SelectedSubItem":
                    var listViewItem = (ixrinia.ApplicationContext.ListViewItem)this.ViewModel.SelectedItem;
                    var column = ItemsDataGrid.Columns[0];
                    if (e.PropertyName == "SelectedSubItem" && ViewModel.SelectedSubItem != null)
                    {
                        column = ItemsDataGrid.Columns[listViewItem.IndexOf(ViewModel.SelectedSubItem)];

                    }
                    ItemsDataGrid.SelectedCells.Clear();
                    if (listViewItem != null && column != null)
                    {
                        ItemsDataGrid.SelectedCells.Add(new DataGridCellInfo(listViewItem, column));
                    }
                    break;
            }
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // Same adjustment as in the list editor: a row dragged from index 0 and dropped before
            // row 3 is passed as index 2.
            object droppedData = e.Data.GetData("DragDropItemsControl");
            if (droppedData != null)
            {
                int newIndex = ItemsDataGrid.Items.IndexOf(droppedData);
                int dropIndex = (int)ItemsDataGrid.GetValue(DragDropHelper.DropIndexProperty);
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

        /// <summary>
        /// The new width of RootGrid column 1 is stored after each splitter drag, truncated to an
        /// int.
        /// </summary>
        private void OnSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (sender == GridSplitter)
            {
                this.DesignerSettings.PropertyGridSettings.PropertyGridWidth = (int)RootGrid.ColumnDefinitions[1].Width.Value;
                this.DesignerSettings.Save();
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
            var rect = this.DesignerSettings.CollectionEditorPosition;
            if (rect.Width > 0 && rect.Height > 0)
            {
                VisualHelper.PositionWindow(this, rect);
            }

            // The stored width is applied in pixels on every load.
            RootGrid.ColumnDefinitions[1].Width = new GridLength(this.DesignerSettings.PropertyGridSettings.PropertyGridWidth);
        }

        private void SaveWindowPosition()
        {
            var rect = new Rect(Left, Top, Width, Height);
            // Both collection dialogs use this one setting, so either opens where the last one was
            // closed.
            if (rect != DesignerSettings.CollectionEditorPosition)
            {
                DesignerSettings.CollectionEditorPosition = rect;
                DesignerSettings.Save();
            }
        }

        /// <summary>
        /// Only ListViewColumnHeader entries produce columns. Header 0 binds the item's Text, and
        /// header i binds SubItems[i - 1].Text, so the third header shows SubItems[1].Text. Index i
        /// counts header positions, so a skipped header does not shift the paths of later headers.
        /// </summary>
        private void CreateColumns()
        {
            var listViewModel = this.ViewModel.Model;
            for (int i = 0; i < listViewModel.ColumnHeaders.Count; i++)
            {
                var header = listViewModel.ColumnHeaders[i] as ListViewColumnHeader;
                if (header != null)
                {
                    DataGridTextColumn column = new DataGridTextColumn
                    {
                        Header = header.Text,
                        Binding = (i == 0) ? new Binding("Text") : new Binding(string.Format("SubItems[{0}].Text", (i - 1))),
                    };
                    ItemsDataGrid.Columns.Add(column);
                }
            }

        }

        #endregion
    }
}
