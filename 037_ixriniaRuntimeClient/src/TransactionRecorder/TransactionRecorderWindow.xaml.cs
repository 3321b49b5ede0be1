/*
 * Code-behind for the recorder window: supplies message box and modal dialog services owned by
 * this window, binds width and height two-way to the view model's options, and keeps the splitter
 * row height in a dependency property. That height is applied to grid row 3 on load and read back
 * from the row after each splitter drag. Tree selection is pushed into the view model by hand.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.TransactionRecorder {
    public partial class TransactionRecorderWindow : Window, IModelessWindowView {
        public IMessageBoxService MessageBoxService {
            get { return (IMessageBoxService)GetValue(MessageBoxServiceProperty); }
            set { SetValue(MessageBoxServiceProperty, value); }
        }
        /// <summary>
        /// Defaults to null; the constructor sets a service owned by this window.
        /// </summary>
        public static readonly DependencyProperty MessageBoxServiceProperty = DependencyProperty.RegisterAttached(nameof(MessageBoxService),
            typeof(IMessageBoxService), typeof(TransactionRecorderWindow), new UIPropertyMetadata(null));

        public IModalDialogService ModalDialogService {
            get { return (IModalDialogService)GetValue(ModalDialogServiceProperty); }
            set { SetValue(ModalDialogServiceProperty, value); }
        }
        public static readonly DependencyProperty ModalDialogServiceProperty = DependencyProperty.RegisterAttached(nameof(ModalDialogService),
            typeof(IModalDialogService), typeof(TransactionRecorderWindow), new UIPropertyMetadata(null));

        public int SplitterPosition {
            get { return (int)GetValue(SplitterPositionProperty); }
            set { SetValue(SplitterPositionProperty, value); }
        }
        /// <summary>
        /// Defaults to 300 and binds two-way by default, so a binding to the options writes drag
        /// results back without naming a mode.
        /// </summary>
        public static readonly DependencyProperty SplitterPositionProperty = DependencyProperty.Register(nameof(SplitterPosition),
            typeof(int), typeof(TransactionRecorderWindow), new FrameworkPropertyMetadata(300, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public TransactionRecorderWindow() {
            InitializeComponent();
            // SetCurrentValue keeps any binding or style on these properties instead of replacing
            // it with a local value.
            SetCurrentValue(MessageBoxServiceProperty, new MessageBoxService { OwnerWindow = this });
            SetCurrentValue(ModalDialogServiceProperty, new ModalDialogService(new ViewInitializationService()) { OwnerWindow = this });
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Splitter.DragCompleted += OnSplitterDragCompleted;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Only the recorder view model is handled; width and height bind two-way to its
            // Options, whose setters save, so each resize is persisted. Position is not bound
            // here.
            if(e.NewValue is TransactionRecorderWindowViewModel dataContext) {
                SetBinding(WidthProperty, new Binding(nameof(dataContext.Options.WindowWidth)) {
                    Source = dataContext.Options,
                    Mode = BindingMode.TwoWay
                });
                SetBinding(HeightProperty, new Binding(nameof(dataContext.Options.WindowHeight)) {
                    Source = dataContext.Options,
                    Mode = BindingMode.TwoWay
                });
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            // Applies the stored value to row 3 of RootGrid, the same row read back after a drag.
            RootGrid.RowDefinitions[3].Height = new GridLength(SplitterPosition);
        }

        protected override void OnClosing(CancelEventArgs cancelEventArgs) {
            base.OnClosing(cancelEventArgs);
            // If a Closing handler cancelled, the owner stays set.
            if(cancelEventArgs.Cancel) return;
            Owner = null; // Detach from owner.
        }

        private void OnSplitterDragCompleted(object sender, DragCompletedEventArgs e) {
            if(ReferenceEquals(sender, Splitter)) {
                // ActualHeight is truncated to int, for example 312.6 becomes 312.
                SetCurrentValue(SplitterPositionProperty, (int)RootGrid.RowDefinitions[3].ActualHeight); // keeps the style binding to the options
            }
        }

        // See xaml <TreeView.ItemContainerStyle>
        private void OnTreeViewSelectedItemChanged(object sender, RoutedEventArgs e) {
            // Raised per TreeViewItem through the container style, so sender is the item, not the
            // TreeView.
            var treeViewItem = sender as TreeViewItem;
            // Deselection raises the event too; only the newly selected item is scrolled into view
            // and copied to the view model.
            if(treeViewItem != null && treeViewItem.IsSelected) {
                treeViewItem.BringIntoView();
                // A click in the tree selects the item in the view model too (TreeView.SelectedItem cannot be bound).
                if(DataContext is TransactionRecorderWindowViewModel viewModel && treeViewItem.DataContext is TransactionItemViewModelBase item) viewModel.SelectedItem = item;
            }
        }
    }
}
