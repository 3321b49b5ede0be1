/*
 * Displays a grid of rows and cells and turns user input into commands supplied from outside.
 * OnApplyTemplate picks one of two modes: if the template has PART_DataGrid, a DataGrid is built
 * with one CustomBoundColumn per entry in Columns ("column mode"); otherwise header and row
 * ItemsControls show the same Rows ("non-column mode"). Mouse, keyboard, scrolling, drag-and-drop
 * and clipboard input are translated into the ICommand dependency properties, mostly through
 * EventHelper.TriggerEventCommand. Setting ActiveCell moves keyboard focus to the matching cell in
 * a dispatcher callback at ApplicationIdle, and several changes made before that point collapse
 * into one move. Row heights are recomputed from SubfileHeight, HeaderRowCount and FoldCount once
 * the control is loaded and again when its size changes.
 */
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls.Controls;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Besides the declared parts, OnApplyTemplate also looks up PART_FakeScrollBar,
    /// PART_HeadersScrollViewer and PART_RowsScrollViewer by name. Whether PART_DataGrid is present
    /// decides which of the two layouts every later method works with.
    /// </summary>
    [TemplatePart(Name = "PART_Columns", Type = typeof(ItemsControl))]
    [TemplatePart(Name = "PART_Rows", Type = typeof(ItemsControl))]
    [TemplatePart(Name = "PART_HeaderRows", Type = typeof(ItemsControl))]
    [TemplatePart(Name = "PART_DataGrid", Type = typeof(DataGrid))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    public class LookSubfile : Control
    {
        #region Dependency Properties and Fields

        /// <summary>
        /// Binds two-way by default, so a view model can both read the cell the user is on and set
        /// it. A non-null value moves keyboard focus to that cell unless cells are being selected.
        /// </summary>
        public static readonly DependencyProperty ActiveCellProperty =
            DependencyProperty.Register("ActiveCell", typeof (IDataGridCell), typeof (LookSubfile), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnActiveCellPropertyChanged));

        public static readonly DependencyProperty CellPaddingProperty =
           DependencyProperty.Register("CellPadding", typeof(Thickness), typeof(LookSubfile), new PropertyMetadata(new Thickness(0)));

        public static readonly DependencyProperty ColumnPaddingProperty =
            DependencyProperty.Register("ColumnPadding", typeof(Thickness), typeof(LookSubfile), new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// The change callback subscribes only to collections that raise change notifications. Any
        /// other IEnumerable is read only when CreateColumns runs from OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(IEnumerable), typeof(LookSubfile), new PropertyMetadata(null, OnColumnsPropertyChanged));

        /// <summary>
        /// Set by OnPreviewDrop to the DataContext of the LookSubfileCell under the drop point, or
        /// to null, before DropCommand runs, so the command's handler can tell which cell the files
        /// were dropped on.
        /// </summary>
        public static readonly DependencyProperty DroppedFilesCellProperty =
            DependencyProperty.Register(
                "DroppedFilesCell", typeof(object), typeof(LookSubfile), new FrameworkPropertyMetadata(
                    (PropertyChangedCallback)null));

        /// <summary>
        /// Binds two-way by default. The vertical scroll handler writes it with the top-left
        /// visible cell, and a value set from outside scrolls the DataGrid to that cell.
        /// </summary>
        public static readonly DependencyProperty FirstVisibleCellProperty =
            DependencyProperty.Register("FirstVisibleCell", typeof(IDataGridCell), typeof(LookSubfile), new FrameworkPropertyMetadata
            {
                DefaultValue = null,
                BindsTwoWayByDefault = true,
                PropertyChangedCallback = OnFirstVisibleCellPropertyChanged
            });

        /// <summary>
        /// Default 1. In column mode without scrolling, the lines left after the header rows are
        /// divided by this count to get the rows that must fit the visible height. A value of 0
        /// skips that sizing.
        /// </summary>
        public static readonly DependencyProperty FoldCountProperty =
            DependencyProperty.Register("FoldCount", typeof(int), typeof(LookSubfile), new PropertyMetadata(1, OnFoldCountPropertyChanged));

        /// <summary>
        /// Number of lines in SubfileHeight used by headers. It is subtracted both when sizing rows
        /// and when turning InitialRow.RowIndex into an offset in non-column mode.
        /// </summary>
        public static readonly DependencyProperty HeaderRowCountProperty =
            DependencyProperty.Register("HeaderRowCount", typeof(int), typeof(LookSubfile), new PropertyMetadata(0));

        /// <summary>
        /// Only AdjustNonColumnModeRowHeights reads it: when headers are not Visible, their
        /// HeaderRowCount lines are removed from the rows the height is divided among.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityProperty =
            DependencyProperty.Register(
                "HeaderVisibility", typeof (Visibility), typeof (LookSubfile), new PropertyMetadata(
                    Visibility.Visible, OnHeaderVisibilityPropertyChanged));

        /// <summary>
        /// Holds the content offset of the last horizontal scroll. OnDataGridSorting also writes it
        /// so it can restore the position after sorting rebuilds the rows.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollOffsetProperty =
           DependencyProperty.Register("HorizontalScrollOffset", typeof(double), typeof(LookSubfile), new PropertyMetadata(0.0d));

        /// <summary>
        /// When set, the control scrolls to this row after loading and, if SetCursor is true, puts
        /// the active cell on it once real rows arrive. SetCursorOnInitialRow sets it back to null
        /// after it succeeds.
        /// </summary>
        public static readonly DependencyProperty InitialRowProperty =
            DependencyProperty.Register("InitialRow", typeof(DataGridInitialRow?), typeof(LookSubfile));

        /// <summary>
        /// While true, a new ActiveCell does not move focus, and plain Up/Down or Left/Right keys
        /// clear the selection through SelectCellCommand.
        /// </summary>
        public static readonly DependencyProperty IsSelectingCellsProperty =
          DependencyProperty.Register("IsSelectingCells", typeof(bool), typeof(LookSubfile), new PropertyMetadata(false));

        /// <summary>
        /// Default false. When false, any vertical scroll of the DataGrid is undone back to the
        /// top, local PageUp/PageDown is refused, and column-mode rows are stretched to fill the
        /// height.
        /// </summary>
        public static readonly DependencyProperty IsScrollableProperty =
            DependencyProperty.Register("IsScrollable", typeof(bool), typeof(LookSubfile), new PropertyMetadata(false));

        /// <summary>
        /// Records the direction of the most recent DataGrid scroll: Left or Right for horizontal
        /// changes, Up or Down for vertical ones.
        /// </summary>
        public static readonly DependencyProperty LastScrollProperty =
            DependencyProperty.Register("LastScroll", typeof(LastScrollAction), typeof(LookSubfile), new PropertyMetadata(LastScrollAction.None));

        /// <summary>
        /// Default Hidden. The change callback copies the value onto the DataGrid's Visibility and
        /// recomputes row heights, so the grid can be shown only once its data is ready. It has no
        /// effect in non-column mode.
        /// </summary>
        public static readonly DependencyProperty LoadedVisibilityProperty =
           DependencyProperty.Register("LoadedVisibility", typeof(Visibility), typeof(LookSubfile), new PropertyMetadata(Visibility.Hidden, OnLoadedVisibilityPropertyChangedCallback));

        /// <summary>
        /// The row view models shown by the grid or by both ItemsControls. OnApplyTemplate binds
        /// them to this property rather than to the collection directly, so replacing the
        /// collection later is picked up.
        /// </summary>
        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows", typeof (IEnumerable), typeof (LookSubfile), new PropertyMetadata(null, OnRowsPropertyChanged));

        /// <summary>
        /// Read only when OnApplyTemplate builds the Rows binding, so changing it afterwards does
        /// not rebind.
        /// </summary>
        public static readonly DependencyProperty RowsBindAsyncProperty =
            DependencyProperty.Register("RowsBindAsync", typeof(bool), typeof(LookSubfile));

        /// <summary>
        /// When false, CreateColumns adds no DataGrid columns.
        /// </summary>
        public static readonly DependencyProperty ShowColumnsProperty =
            DependencyProperty.Register("ShowColumns", typeof(bool), typeof(LookSubfile), new PropertyMetadata(true));

        /// <summary>
        /// Total number of lines the subfile shows, headers included. A value of 0 turns off
        /// row-height adjustment and non-column-mode initial scrolling.
        /// </summary>
        public static readonly DependencyProperty SubfileHeightProperty =
            DependencyProperty.Register("SubfileHeight", typeof(int), typeof(LookSubfile), new PropertyMetadata(0));

        /// <summary>
        /// These command properties are set from outside. The control calls them with Execute, or
        /// through EventHelper.TriggerEventCommand for UI events. Wherever the call uses a
        /// null-conditional, an unset command is simply skipped.
        /// </summary>
        public static readonly DependencyProperty ApplyOptionCommandProperty =
            DependencyProperty.Register("ApplyOptionCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty AutoEnterCommandProperty =
            DependencyProperty.Register("AutoEnterCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CopyCommandProperty =
            DependencyProperty.Register("CopyCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CutCommandProperty =
            DependencyProperty.Register("CutCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register("DeleteCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty PageDownCommandProperty =
            DependencyProperty.Register("PageDownCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty PageUpCommandProperty =
            DependencyProperty.Register("PageUpCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty PasteCommandProperty =
            DependencyProperty.Register("PasteCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectAllCommandProperty =
            DependencyProperty.Register("SelectAllCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectCellCommandProperty =
          DependencyProperty.Register("SelectCellCommand", typeof(ICommand), typeof(LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectColumnCommandProperty =
           DependencyProperty.Register("SelectColumnCommand", typeof(ICommand), typeof(LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectRangeCommandProperty =
            DependencyProperty.Register("SelectRangeCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectTowardsCommandProperty =
          DependencyProperty.Register("SelectTowardsCommand", typeof(ICommand), typeof(LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SetActiveCellCommandProperty =
           DependencyProperty.Register("SetActiveCellCommand", typeof(ICommand), typeof(LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SortColumnCommandProperty =
           DependencyProperty.Register("SortColumnCommand", typeof(ICommand), typeof(LookSubfile), new UIPropertyMetadata(null));

        // Native Events

        public static readonly DependencyProperty BeginEditCommandProperty =
            DependencyProperty.Register("BeginEditCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty BOFCommandProperty =
            DependencyProperty.Register("BOFCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ChangeCommandProperty =
            DependencyProperty.Register("ChangeCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.Register("ClickCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ColumnResizeCommandProperty =
           DependencyProperty.Register("ColumnResizeCommand", typeof(ICommand), typeof(LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DblClickCommandProperty =
            DependencyProperty.Register("DblClickCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.Register("DropCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty EndEditCommandProperty =
            DependencyProperty.Register("EndEditCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty EOFCommandProperty =
            DependencyProperty.Register("EOFCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty GotFocusCommandProperty =
            DependencyProperty.Register("GotFocusCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty LostFocusCommandProperty =
            DependencyProperty.Register("LostFocusCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty OptionCommandProperty =
            DependencyProperty.Register("OptionCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ScrollCommandProperty =
            DependencyProperty.Register("ScrollCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ShowOptionsCommandProperty =
            DependencyProperty.Register("ShowOptionsCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SortCommandProperty =
            DependencyProperty.Register("SortCommand", typeof (ICommand), typeof (LookSubfile), new UIPropertyMetadata(null));

        /// <summary>
        /// Null in non-column mode. Most methods check this field to decide which layout they are
        /// working with.
        /// </summary>
        private DataGrid m_DataGrid;
        /// <summary>
        /// Optional template part. When present, it is kept centred so that each click turns into a
        /// page command.
        /// </summary>
        private ScrollBar m_FakeScrollBar;
        /// <summary>
        /// In non-column mode it comes from the template. In column mode HandleLocalPageUpDown
        /// fills it on first use with the DataGrid's inner ScrollViewer.
        /// </summary>
        private ScrollViewer m_RowsScrollViewer;
        private ItemsControl m_RowItemsControl;
        private ScrollViewer m_HeadersScrollViewer;
        private ItemsControl m_HeaderItemsControl;
        /// <summary>
        /// True only while the scroll handler writes FirstVisibleCell, so that
        /// OnFirstVisibleCellPropertyChanged does not scroll the grid back while it is following a
        /// scroll.
        /// </summary>
        private bool m_IsScrolling;
        /// <summary>
        /// Column whose width changed while the left button was down over the column headers.
        /// OnPreviewMouseUp reads it to report a finished manual resize, then clears it.
        /// </summary>
        private DataGridColumn m_ResizedColumn;
        /// <summary>
        /// Cell waiting to receive focus. While it is non-null, a dispatcher callback is already
        /// queued, and later ActiveCell changes only replace the target.
        /// </summary>
        private IDataGridCell m_DelayedActiveCell;
        /// <summary>
        /// Cached after the first successful visual-tree search and never refreshed.
        /// </summary>
        private DataGridColumnHeadersPresenter m_ColumnHeaderPresenter;

        #endregion

        /// <summary>
        /// Checks both Shift keys live, so it reflects the keyboard at the moment a key event is
        /// handled.
        /// </summary>
        private bool IsShiftPressed => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

        /// <summary>
        /// Wires the control's own events, and mouse-up handling relies on this order. The four
        /// clipboard CommandBindings have no handlers of their own; the preview handlers registered
        /// after them decide whether the bound Copy, Cut, Delete and Paste commands run.
        /// </summary>
        public LookSubfile()
        {
            DefaultStyleKey = typeof (LookSubfile);
            Loaded += OnLoaded;
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            MouseDoubleClick += OnMouseDoubleClick;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
            PreviewMouseDown += OnPreviewMouseDown;
            PreviewMouseUp += OnPreviewMouseUp;
            SizeChanged += OnSizeChanged;

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste));
            CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecuted);
            CommandManager.AddPreviewCanExecuteHandler(this, OnPreviewCanExecute);
        }

        #region Properties

        public IDataGridCell ActiveCell
        {
            get { return (IDataGridCell) GetValue(ActiveCellProperty); }
            set { SetValue(ActiveCellProperty, value); }
        }

        /// <summary>
        /// Ignores null cells and changes made while selecting cells. If the hosting screen has not
        /// finished loading, the focus move waits for that screen's Loaded event; otherwise it is
        /// queued straight away through DelaySetFocus.
        /// </summary>
        private static void OnActiveCellPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var subfile = sender as LookSubfile;
            if (subfile == null)
                return;

            if (e.NewValue == null)
                return;

            if (subfile.IsSelectingCells)
                return;

            var dataContext = subfile.DataContext as DataGridViewModel;
            if (dataContext != null && dataContext.Form.Screen.IsLoaded == false)
            {
                EventHandler<LoadedEventArgs> singleHandler = null;

                // The handler removes itself on its first call, so one Loaded event moves focus
                // once for this change.
                singleHandler = (screenLoadedSender, loadedEventArg) =>
                {
                    ((IScreen)screenLoadedSender).Loaded -= singleHandler;
                    subfile.DelaySetFocus(e);
                };

                dataContext.Form.Screen.Loaded -= singleHandler;
                dataContext.Form.Screen.Loaded += singleHandler;
                return;
            }
            subfile.DelaySetFocus(e);
        }

        /// <summary>
        /// Coalesces focus requests: three ActiveCell changes before the dispatcher reaches
        /// ApplicationIdle queue one callback, and that callback focuses the last of the three
        /// cells.
        /// </summary>
        private void DelaySetFocus(DependencyPropertyChangedEventArgs e)
        {
            var newValue = (IDataGridCell)e.NewValue;
            if (newValue == null)
                return;

            if (m_DelayedActiveCell != null)
            {
                // If dalayed set focus is already occurring, don't
                // need to start the process, just update the DONE
                m_DelayedActiveCell = newValue;
                return;
            }

            // The control is passed through a weak reference, so the queued callback does not keep
            // a discarded control alive.
            m_DelayedActiveCell = newValue;

            // Dispatcher will stop storing delegates if call too frequently
            Dispatcher?.BeginInvoke(new Action<System.WeakReference<LookSubfile>>(InnerDelaySetFocus), 
                System.Windows.Threading.DispatcherPriority.ApplicationIdle, 
                new System.WeakReference<LookSubfile>(this));
        }

        /// <summary>
        /// Runs at ApplicationIdle. It looks up the pending cell's row index and column pointer
        /// index in whichever layout is active and focuses that element. m_DelayedActiveCell is
        /// cleared on success and on failure, so the next ActiveCell change schedules a new
        /// callback instead of waiting forever.
        /// </summary>
        private static void InnerDelaySetFocus(System.WeakReference<LookSubfile> weakSubfile)
        {
            try
            {
                if (!weakSubfile.TryGetTarget(out var subfile))
                    return;

                // Column mode resolves a DataGridCell by position; non-column mode searches the
                // row's cells for the matching column index.
                if (subfile.m_DataGrid != null)
                {
                    var dataGridCell = subfile.GetDataGridCell(subfile.m_DelayedActiveCell.RowIndex, 
                        subfile.m_DelayedActiveCell.ColumnPtr.Index);

                    subfile.SetFocusToElement(dataGridCell);
                }
                else
                {
                    var lookSubfileCell = subfile.GetDataGridCellNonColumnMode(subfile.m_DelayedActiveCell.RowIndex, 
                        subfile.m_DelayedActiveCell.ColumnPtr.Index);

                    subfile.SetFocusToElement(lookSubfileCell);
                }
                subfile.m_DelayedActiveCell = null;
            }
            catch (Exception exc)
            {
                // Any failure is only traced. Clearing the pending cell keeps later focus requests
                // working.
                if (weakSubfile.TryGetTarget(out var failedSubfile))
                    failedSubfile.m_DelayedActiveCell = null;
                DebugSingleton.Trace(LogLevel.Error, "Error in 'DelaySetFocus': " + exc.Message);
            }
        }

        public Thickness CellPadding
        {
            get { return (Thickness)GetValue(CellPaddingProperty); }
            set { SetValue(CellPaddingProperty, value); }
        }

        public Thickness ColumnPadding
        {
            get { return (Thickness)GetValue(ColumnPaddingProperty); }
            set { SetValue(ColumnPaddingProperty, value); }
        }

        public IEnumerable Columns
        {
            get { return (IEnumerable)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        /// <summary>
        /// Attaches to the new collection and rebuilds the DataGrid columns from it. If the
        /// template is not applied yet, CreateColumns returns early and OnApplyTemplate builds them
        /// later.
        /// </summary>
        private static void OnColumnsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as LookSubfile;
            if (control == null)
                return;

            var newCollection = e.NewValue as INotifyCollectionChanged;
            if (newCollection == null)
                return;

            newCollection.CollectionChanged += control.OnColumnsCollectionChanged;
            control.CreateColumns();
        }

        /// <summary>
        /// Adds and removes are applied one column at a time, keeping the DataGrid in the same
        /// order as the collection. Every other action, such as Reset, Move or Replace, rebuilds
        /// all columns.
        /// </summary>
        private void OnColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Items are inserted at consecutive positions: adding two view models at
                    // NewStartingIndex 3 inserts them at 3 and 4.
                    var index = e.NewStartingIndex;
                    foreach (DataGridColumnViewModel viewModel in e.NewItems)
                    {
                        InsertColumn(index++, viewModel);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (DataGridColumnViewModel viewModel in e.OldItems)
                    {
                        RemoveColumn(viewModel);
                    }
                    break;
                default:
                    // Too complicated, just do the brute force approach
                    CreateColumns();
                    break;
            }
        }

        public object DroppedFilesCell
        {
            get { return (IDataGridCell) GetValue(DroppedFilesCellProperty); }
            set { SetValue(DroppedFilesCellProperty, value);}
        }

        public IDataGridCell FirstVisibleCell
        {
            get { return (IDataGridCell)GetValue(FirstVisibleCellProperty); }
            set { SetValue(FirstVisibleCellProperty, value); }
        }

        /// <summary>
        /// Scrolls the requested cell into view, unless the value is being written by the scroll
        /// handler itself.
        /// </summary>
        private static void OnFirstVisibleCellPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var subfile = sender as LookSubfile;
            if (subfile == null)
                return;

            var newFirstVisibleCell = (IDataGridCell)e.NewValue;
            if (newFirstVisibleCell == null)
                return;

            if(!subfile.m_IsScrolling)
                subfile.EnsureVisible(newFirstVisibleCell.RowIndex, newFirstVisibleCell.ColumnPtr.Index);
        }

        public int FoldCount
        {
            get { return (int) GetValue(FoldCountProperty); }
            set { SetValue(FoldCountProperty, value); }
        }

        /// <summary>
        /// Changes to FoldCount only matter once loaded; AdjustRowHeights returns early before
        /// that.
        /// </summary>
        private static void OnFoldCountPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as LookSubfile;
            if (control == null)
                return;
            control.AdjustRowHeights();
        }

        public int HeaderRowCount
        {
            get { return (int) GetValue(HeaderRowCountProperty); }
            set { SetValue(HeaderRowCountProperty, value); }
        }

        public Visibility HeaderVisibility
        {
            get { return (Visibility) GetValue(HeaderVisibilityProperty); }
            set { SetValue(HeaderVisibilityProperty, value); }
        }

        private static void OnHeaderVisibilityPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as LookSubfile;
            if (control == null)
                return;
            control.AdjustRowHeights();
        }

        public double HorizontalScrollOffset
        {
            get { return (double)GetValue(HorizontalScrollOffsetProperty); }
            set { SetValue(HorizontalScrollOffsetProperty, value); }
        }

        public DataGridInitialRow? InitialRow
        {
            get { return (DataGridInitialRow?)GetValue(InitialRowProperty); }
            set { SetValue(InitialRowProperty, value); }
        }

        public bool IsSelectingCells
        {
            get { return (bool)GetValue(IsSelectingCellsProperty); }
            set { SetValue(IsSelectingCellsProperty, value); }
        }

        public bool IsScrollable
        {
            get { return (bool)GetValue(IsScrollableProperty); }
            set { SetValue(IsScrollableProperty, value); }
        }

        public LastScrollAction LastScroll
        {
            get { return (LastScrollAction)GetValue(LastScrollProperty); }
            set { SetValue(LastScrollProperty, value); }
        }

        /// <summary>
        /// Only acts in column mode, because non-column mode has no DataGrid whose visibility could
        /// be changed.
        /// </summary>
        private static void OnLoadedVisibilityPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var lookSubfile = d as LookSubfile;
            if (lookSubfile != null && lookSubfile.m_DataGrid != null)
            {
                lookSubfile.m_DataGrid.Visibility = (Visibility)e.NewValue;
                lookSubfile.AdjustRowHeights();
            }
        }

        public Visibility LoadedVisibility
        {
            get { return (Visibility)GetValue(LoadedVisibilityProperty); }
            set { SetValue(LoadedVisibilityProperty, value); }
        }

        public IEnumerable Rows
        {
            get { return (IEnumerable) GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        /// <summary>
        /// Only subscribes to the new collection; the subscription is used to place the cursor on
        /// InitialRow once real rows arrive.
        /// </summary>
        private static void OnRowsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as LookSubfile;
            if (control == null)
                return;

            var newCollection = e.NewValue as INotifyCollectionChanged;
            if (newCollection == null)
                return;

            newCollection.CollectionChanged += control.OnRowsCollectionChanged;
         }

        /// <summary>
        /// Acts only while InitialRow asks for the cursor. An Add whose first item is not a loading
        /// placeholder schedules SetCursorOnInitialRow at idle. That method clears InitialRow once
        /// it succeeds, so later adds stop scheduling it.
        /// </summary>
        private void OnRowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (InitialRow?.SetCursor == true)
            {
                // NB: for real datagrid can't just do 'e.NewStartingIndex == InitialRowIndex'
                // as command row is not in the list, and TE7/ATE6 have an offset of 1 on one vs the other
                // This is why we must wait until loading row has been replaced
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    if(e.NewItems.Count > 0 && !(e.NewItems[0] is DataGridLoadingRowViewModel))
                    {
                        // Only call the following once !!
                        Dispatcher.BeginInvoke(new Action(SetCursorOnInitialRow), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    }
                }
            }
         }

        public bool RowsBindAsync
        {
            get { return (bool) GetValue(RowsBindAsyncProperty); }
            set { SetValue(RowsBindAsyncProperty, value); }
        }

        public bool ShowColumns
        {
            get { return (bool)GetValue(ShowColumnsProperty); }
            set { SetValue(ShowColumnsProperty, value); }
        }

        public int SubfileHeight
        {
            get { return (int) GetValue(SubfileHeightProperty); }
            set { SetValue(SubfileHeightProperty, value); }
        }

        public ICommand ApplyOptionCommand
        {
            get { return (ICommand) GetValue(ApplyOptionCommandProperty); }
            set { SetValue(ApplyOptionCommandProperty, value); }
        }

        public ICommand AutoEnterCommand
        {
            get { return (ICommand) GetValue(AutoEnterCommandProperty); }
            set { SetValue(AutoEnterCommandProperty, value); }
        }

        public ICommand CopyCommand
        {
            get { return (ICommand) GetValue(CopyCommandProperty); }
            set { SetValue(CopyCommandProperty, value); }
        }

        public ICommand CutCommand
        {
            get { return (ICommand) GetValue(CutCommandProperty); }
            set { SetValue(CutCommandProperty, value); }
        }

        public ICommand DeleteCommand
        {
            get { return (ICommand) GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public ICommand PageDownCommand
        {
            get { return (ICommand) GetValue(PageDownCommandProperty); }
            set { SetValue(PageDownCommandProperty, value); }
        }

        public ICommand PageUpCommand
        {
            get { return (ICommand) GetValue(PageUpCommandProperty); }
            set { SetValue(PageUpCommandProperty, value); }
        }

        public ICommand PasteCommand
        {
            get { return (ICommand) GetValue(PasteCommandProperty); }
            set { SetValue(PasteCommandProperty, value); }
        }

        public ICommand SelectAllCommand
        {
            get { return (ICommand) GetValue(SelectAllCommandProperty); }
            set { SetValue(SelectAllCommandProperty, value); }
        }

        public ICommand SelectCellCommand
        {
            get { return (ICommand)GetValue(SelectCellCommandProperty); }
            set { SetValue(SelectCellCommandProperty, value); }
        }

        public ICommand SelectColumnCommand
        {
            get { return (ICommand)GetValue(SelectColumnCommandProperty); }
            set { SetValue(SelectColumnCommandProperty, value); }
        }

        public ICommand SelectRangeCommand
        {
            get { return (ICommand) GetValue(SelectRangeCommandProperty); }
            set { SetValue(SelectRangeCommandProperty, value); }
        }

        public ICommand SelectTowardsCommand
        {
            get { return (ICommand)GetValue(SelectTowardsCommandProperty); }
            set { SetValue(SelectTowardsCommandProperty, value); }
        }

        public ICommand SetActiveCellCommand
        {
            get { return (ICommand)GetValue(SetActiveCellCommandProperty); }
            set { SetValue(SetActiveCellCommandProperty, value); }
        }

        public ICommand SortColumnCommand
        {
            get { return (ICommand)GetValue(SortColumnCommandProperty); }
            set { SetValue(SortColumnCommandProperty, value); }
        }

        public ICommand BeginEditCommand
        {
            get { return (ICommand) GetValue(BeginEditCommandProperty); }
            set { SetValue(BeginEditCommandProperty, value); }
        }

        public ICommand BOFCommand
        {
            get { return (ICommand) GetValue(BOFCommandProperty); }
            set { SetValue(BOFCommandProperty, value); }
        }

        public ICommand ChangeCommand
        {
            get { return (ICommand) GetValue(ChangeCommandProperty); }
            set { SetValue(ChangeCommandProperty, value); }
        }

        public ICommand ClickCommand
        {
            get { return (ICommand) GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public ICommand ColumnResizeCommand
        {
            get { return (ICommand)GetValue(ColumnResizeCommandProperty); }
            set { SetValue(ColumnResizeCommandProperty, value); }
        }

        public ICommand DblClickCommand
        {
            get { return (ICommand) GetValue(DblClickCommandProperty); }
            set { SetValue(DblClickCommandProperty, value); }
        }

        public ICommand DropCommand
        {
            get { return (ICommand) GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }

        public ICommand EndEditCommand
        {
            get { return (ICommand) GetValue(EndEditCommandProperty); }
            set { SetValue(EndEditCommandProperty, value); }
        }

        public ICommand EOFCommand
        {
            get { return (ICommand) GetValue(EOFCommandProperty); }
            set { SetValue(EOFCommandProperty, value); }
        }

        public ICommand GotFocusCommand
        {
            get { return (ICommand) GetValue(GotFocusCommandProperty); }
            set { SetValue(GotFocusCommandProperty, value); }
        }

        public ICommand LostFocusCommand
        {
            get { return (ICommand) GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }

        public ICommand OptionCommand
        {
            get { return (ICommand) GetValue(OptionCommandProperty); }
            set { SetValue(OptionCommandProperty, value); }
        }

        public ICommand ScrollCommand
        {
            get { return (ICommand) GetValue(ScrollCommandProperty); }
            set { SetValue(ScrollCommandProperty, value); }
        }

        public ICommand ShowOptionsCommand
        {
            get { return (ICommand) GetValue(ShowOptionsCommandProperty); }
            set { SetValue(ShowOptionsCommandProperty, value); }
        }

        public ICommand SortCommand
        {
            get { return (ICommand) GetValue(SortCommandProperty); }
            set { SetValue(SortCommandProperty, value); }
        }

        #endregion

        /// <summary>
        /// The presence of PART_DataGrid selects the layout. One Binding to Rows, made async when
        /// RowsBindAsync is set, feeds either the DataGrid or both the header and row
        /// ItemsControls. Non-column mode expects PART_RowsScrollViewer to exist, because it
        /// subscribes to it without a null check.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_DataGrid = (DataGrid)GetTemplateChild("PART_DataGrid");
            m_FakeScrollBar = (ScrollBar)GetTemplateChild("PART_FakeScrollBar");
            m_RowItemsControl = (ItemsControl)GetTemplateChild("PART_Rows");

            var rowsBinding = new Binding
            {
                Source = this,
                Path = new PropertyPath("Rows"),
                IsAsync = RowsBindAsync
            };

            if (m_DataGrid != null)
            {
                CreateColumns();
                m_DataGrid.Sorting += OnDataGridSorting;
                m_DataGrid.PreviewKeyDown += OnDataGridPreviewKeyDown;
                m_DataGrid.ColumnReordered += OnColumnReordered;
                // Registered as a routed handler on the control, so it receives ScrollChanged
                // bubbling from every ScrollViewer inside, including the DataGrid's own.
                AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnDataGridScrollChanged));
                BindingOperations.SetBinding(m_DataGrid, ItemsControl.ItemsSourceProperty, rowsBinding);
            }
            else
            {
                m_HeadersScrollViewer = (ScrollViewer)GetTemplateChild("PART_HeadersScrollViewer");
                m_HeaderItemsControl = (ItemsControl)GetTemplateChild("PART_HeaderRows");

                m_RowsScrollViewer = (ScrollViewer)GetTemplateChild("PART_RowsScrollViewer");
                m_RowsScrollViewer.ScrollChanged += OnNonColumnModeDataGridScrollChanged;

                BindingOperations.SetBinding(m_HeaderItemsControl, ItemsControl.ItemsSourceProperty, rowsBinding);
                BindingOperations.SetBinding(m_RowItemsControl, ItemsControl.ItemsSourceProperty, rowsBinding);
            }

            if (m_FakeScrollBar != null)
            {
                m_FakeScrollBar.Scroll += OnFakeScrollBarScroll;
            }

            // Also runs on load and on size changes, because header height and thumb size depend
            // on layout that is not yet measured here.
            SetupFakeScrollBar();
        }

        /// <summary>
        /// Sends the new on-screen column order, sorted by DisplayIndex, to the view model and asks
        /// it to move its aligned controls to match. Columns whose header is not a column view
        /// model give null entries.
        /// </summary>
        private void OnColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            var viewModel = DataContext as DataGridViewModel;
            if (viewModel != null)
            {
                var columnViewModel = e.Column?.Header as DataGridColumnViewModel;
                if (columnViewModel != null)
                {
                    var displayColumns = m_DataGrid.Columns.OrderBy(col => col.DisplayIndex).Select(col => col.Header as DataGridColumnViewModel);
                    viewModel.DisplayColumns = displayColumns;
                    viewModel.RepositionAlignedControls();
                }
            }
        }

        /// <summary>
        /// Runs after the visual tree exists, so the scroll-bar, row-height and initial-scroll
        /// setup that needs measured elements happens here.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetupFakeScrollBar();
            SetupDatagridInternalScrollBar();
            AdjustRowHeights();
            ScrollToInitialRow();
            var headerPresenter = GetColumnHeadersPresenter();
            if (headerPresenter != null)
            {
                // From now on size recalculation follows the column header presenter instead of
                // the control, so a header that grows or shrinks refits the rows.
                SizeChanged -= OnSizeChanged;
                headerPresenter.SizeChanged += OnSizeChanged;
            }
        }

        /// <summary>
        /// Finds the DataGrid's own vertical scroll bar by template name and sizes it from the view
        /// model, like the fake scroll bar. It does nothing before the grid's template is built or
        /// without a DataGridViewModel.
        /// </summary>
        private void SetupDatagridInternalScrollBar()
        {
            if (m_DataGrid == null)
                return;

            var scrollBarElement = (ScrollBar)VisualHelper.FindVisualChildByName(m_DataGrid, "PART_VerticalScrollBar");
            if (scrollBarElement == null)
                return;

            var dataGridViewModel = this.DataContext as DataGridViewModel;
            if (dataGridViewModel == null)
                return;

            AddScrollBarScaling(scrollBarElement, dataGridViewModel);
        }

        /// <summary>
        /// Binds the bar's width to VerticalScrollBarWidth and the arrow-button heights to
        /// VerticalScrollBarButtonHeight. The first RepeatButton found is taken as the top arrow
        /// and the last as the bottom arrow, and the first and last rows of the bar's Grid get the
        /// same value as MaxHeight so the track keeps the rest.
        /// </summary>
        private void AddScrollBarScaling(ScrollBar scrollBarElement, DataGridViewModel dataGridViewModel)
        {
            var relativeWidthBinding = new Binding("VerticalScrollBarWidth")
            {
                Source = dataGridViewModel
            };

            BindingOperations.SetBinding(scrollBarElement, WidthProperty, relativeWidthBinding);

            var grid = scrollBarElement.FindVisualChild<Grid>();
            var repeatButtons = scrollBarElement.FindVisualChildren<RepeatButton>();
            var relativeHeightBinding = new Binding("VerticalScrollBarButtonHeight")
            {
                Source = dataGridViewModel
            };

            if (grid == null && repeatButtons == null)
                return;

            var topButton = repeatButtons.FirstOrDefault();
            if (topButton != null)
            {
                BindingOperations.SetBinding(topButton, HeightProperty, relativeHeightBinding);
                var topRow = grid.RowDefinitions.FirstOrDefault();
                if (topRow != null)
                {
                    BindingOperations.SetBinding(topRow, RowDefinition.MaxHeightProperty, relativeHeightBinding);
                }
            }
            var bottomButton = repeatButtons.LastOrDefault();
            if (bottomButton != null)
            {
                BindingOperations.SetBinding(bottomButton, HeightProperty, relativeHeightBinding);
                var bottomRow = grid.RowDefinitions.LastOrDefault();
                if (bottomRow != null)
                {
                    BindingOperations.SetBinding(bottomRow, RowDefinition.MaxHeightProperty, relativeHeightBinding);
                }
            }
        }

        /// <summary>
        /// Non-column-mode scroll handler. Horizontal moves keep the headers aligned with the rows,
        /// or snap back to 0 when the horizontal bar is hidden. On a vertical move it finds the
        /// first placeholder DataGridNullRowViewModel that is now on screen and asks the view model
        /// for more data for that row, at most once per event.
        /// </summary>
        private void OnNonColumnModeDataGridScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            HorizontalScrollOffset = e.HorizontalOffset;
            if (!e.HorizontalChange.Equals(0.0d))
            {
                if (m_RowsScrollViewer?.HorizontalScrollBarVisibility == ScrollBarVisibility.Hidden)
                {
                    m_RowsScrollViewer.ScrollToHorizontalOffset(0d);
                    return;
                }

                m_HeadersScrollViewer?.ScrollToHorizontalOffset(e.HorizontalOffset);
            }

            if (e.VerticalChange.Equals(0.0d))
                return;

            var viewModel = DataContext as DataGridViewModel;
            if (viewModel != null)
            {
                var rows = viewModel.Rows?.Where(lookSubfileRow => lookSubfileRow is DataGridNullRowViewModel);
                if (m_RowItemsControl == null || rows == null)
                    return;

                foreach (var lookSubfileRow in rows)
                {
                    // Rows that have no generated container yet, such as virtualized ones, are
                    // skipped.
                    var dependObject = m_RowItemsControl.ItemContainerGenerator.ContainerFromItem(lookSubfileRow) as FrameworkElement;
                    if (dependObject != null && IsVisibleToUser(dependObject, (FrameworkElement)sender))
                    {
                        var row = dependObject.DataContext as DataGridNullRowViewModel;
                        if (row != null)
                        {
                            viewModel.RequestMoreData(row.GridRow);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes both scroll-bar layout and row heights, since each depends on measured sizes.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetupFakeScrollBar();
            AdjustRowHeights();
        }

        /// <summary>
        /// Accepting the drag in the preview phase shows the Move cursor over child elements that
        /// would otherwise refuse it.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (AllowDrop)
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
            else
            {
                base.OnPreviewDragOver(e);
            }
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            if (AllowDrop)
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
            else
            {
                base.OnPreviewDragEnter(e);
            }
        }

        /// <summary>
        /// Finds the cell under the drop point before running DropCommand, and passes the dropped
        /// file paths, or null when the data is not a file drop.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            if (AllowDrop)
            {
                var cell = ((DependencyObject)e.OriginalSource).FindParent<LookSubfileCell>(this);
                DroppedFilesCell = cell?.DataContext;

                string[] dropFiles = null;
                if(e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    dropFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                }

                EventHelper.TriggerEventCommand(this, DropCommand, dropFiles);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Focus moving between the control's own children does not change IsKeyboardFocusWithin,
        /// so the got and lost commands fire only when focus enters or leaves the whole control.
        /// EventHelper.IgnoreFocusEvents can switch them off.
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (EventHelper.IgnoreFocusEvents)
                return;

            // Same as Pivot. Not sure which is better
            if ((bool) e.NewValue)
            {
                EventHelper.TriggerEventCommand(this, GotFocusCommand, null);
            }
            else
            {
                EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
            }
        }

        /// <summary>
        /// Sets the MouseOver state declared by the TemplateVisualState attributes; leaving returns
        /// to Normal.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "Normal", true);
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            EventHelper.HandleMouseDown(e);
        }

        /// <summary>
        /// Handles the end of a column resize first, then a click. A button other than the left
        /// clears any pending resize and runs no click command. For a click on a cell,
        /// SetActiveCellCommand runs before ClickCommand so the click handler already sees the new
        /// active cell; a column or row view model is passed to ClickCommand without changing the
        /// active cell.
        /// </summary>
        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (EventHelper.HandleMouseUp(e))
                return;

            if (e.ChangedButton != MouseButton.Left)
            {
                m_ResizedColumn = null;
                return;
            }

            // A resize is reported only if the button is released with the mouse still over the
            // column headers; the remembered column is cleared either way.
            if (m_ResizedColumn != null)
            {
                var columnHeaderPresenter = GetColumnHeadersPresenter();
                var columnViewModel = m_ResizedColumn.Header as DataGridColumnViewModel;
                if (columnViewModel != null && columnHeaderPresenter?.IsMouseOver == true)
                {
                    columnViewModel.ColumnManuallyResized(m_ResizedColumn.ActualWidth);
                    ColumnResizeCommand?.Execute(null);
                }
                m_ResizedColumn = null;
                return;
            }

            object originalViewModel = null;

            // Set active cell before click command is run
            var source = e.OriginalSource as FrameworkElement;
            if (source != null)
            {
                var dataGridCell = source.DataContext as DataGridCellViewModel;
                if (dataGridCell != null)
                {
                    originalViewModel = dataGridCell;
                    SetActiveCellCommand?.Execute(originalViewModel);
                }
                else
                {
                    var dataGridColumn = source.DataContext as DataGridColumnViewModel;
                    if (dataGridColumn != null)
                    {
                        originalViewModel = dataGridColumn;
                    }
                    else
                    {
                        var dataGridRow = source.DataContext as DataGridRowViewModel;
                        if (dataGridRow != null)
                        {
                            originalViewModel = dataGridRow;
                        }
                    }
                }
            }


            if (e.ChangedButton == MouseButton.Left)
            {
                EventHelper.TriggerEventCommand(this, ClickCommand, originalViewModel);
            }
        }

        /// <summary>
        /// Double clicks on the DataGrid's scroll bars are ignored, so fast clicking on the arrows
        /// does not raise DblClickCommand. The parameter is the cell or column view model under the
        /// pointer, or null.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (m_DataGrid != null && ((DependencyObject)e.OriginalSource).FindParent<ScrollBar>(m_DataGrid) != null)
                return;

            if (e.ChangedButton == MouseButton.Left)
            {
                object originalViewModel = null;

                var source = e.OriginalSource as FrameworkElement;
                if (source != null)
                {
                    var dataGridCell = source.DataContext as DataGridCellViewModel;
                    if (dataGridCell != null)
                    {
                        originalViewModel = dataGridCell;
                    }
                    else
                    {
                        var dataGridColumn = source.DataContext as DataGridColumnViewModel;
                        if (dataGridColumn != null)
                        {
                            originalViewModel = dataGridColumn;
                        }
                    }
                }

                EventHelper.TriggerEventCommand(this, DblClickCommand, originalViewModel);
            }
        }

        /// <summary>
        /// The routed clipboard command is replaced only when the matching bound command can run;
        /// otherwise it keeps routing, for example to a focused TextBox.
        /// </summary>
        private void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy && CopyCommand?.CanExecute(e) == true)
            {
                CopyCommand.Execute(e);
                e.Handled = true;
            }
            else if (e.Command == ApplicationCommands.Cut && CutCommand?.CanExecute(e) == true)
            {
                CutCommand.Execute(e);
                e.Handled = true;
            }
            else if (e.Command == ApplicationCommands.Delete && DeleteCommand?.CanExecute(e) == true)
            {
                DeleteCommand.Execute(e);
                e.Handled = true;
            }
            else if (e.Command == ApplicationCommands.Paste && PasteCommand?.CanExecute(e) == true)
            {
                PasteCommand.Execute(e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// An unset command reports false. When the answer is true, routing stops here so an inner
        /// element's own handling cannot override it.
        /// </summary>
        private void OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy)
            {
                e.CanExecute = CopyCommand?.CanExecute(e) ?? false;
            }
            else if (e.Command == ApplicationCommands.Cut)
            {
                e.CanExecute = CutCommand?.CanExecute(e) ?? false;
            }
            else if (e.Command == ApplicationCommands.Delete)
            {
                e.CanExecute = DeleteCommand?.CanExecute(e) ?? false;
            }
            else if (e.Command == ApplicationCommands.Paste)
            {
                e.CanExecute = PasteCommand?.CanExecute(e) ?? false;
            }

            if (e.CanExecute)
            {
                e.ContinueRouting = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// HandleKeyDown runs before the base call so keys it marks handled are already consumed
        /// when base processing runs.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs keyEventArgs)
        {
            // LKUP active cell not set
            HandleKeyDown(keyEventArgs);
            base.OnPreviewKeyDown(keyEventArgs);
        }

        /// <summary>
        /// Acts only when the element that raised the key event has keyboard focus itself, not just
        /// a parent of it.
        /// </summary>
        private void HandleKeyDown(KeyEventArgs keyEventArgs)
        {
            var originalSource = keyEventArgs.OriginalSource as UIElement;
            if(originalSource == null)
                return;

            if (originalSource.IsKeyboardFocused)
            {
                switch (keyEventArgs.Key)
                {
                    case Key.Return:
                        {
                            // Return is swallowed and raised again as a new KeyDown event from
                            // this control. This needs a parent that is a Visual with a
                            // PresentationSource; without one the key is only swallowed.
                            keyEventArgs.Handled = true;

                            //Raise the keydown event, allowing it to bubble up to the WorkflowPivot
                            //This will trigger the event handler which tells the Workflow Pivot to go to the next item.
                            var routedEvent = keyEventArgs.Key;
                            var visual = Parent as Visual;
                            if (visual != null)
                            {
                                PresentationSource presentationSource = PresentationSource.FromVisual(visual);
                                if (presentationSource != null)
                                {
                                    var parkbenchKeyDownArgs = new KeyEventArgs(Keyboard.PrimaryDevice, presentationSource, 0, routedEvent);
                                    parkbenchKeyDownArgs.RoutedEvent = Keyboard.KeyDownEvent;
                                    RaiseEvent(parkbenchKeyDownArgs);
                                }
                            }
                        }
                        break;
                    case Key.Up:
                        // Shift extends the selection, an active selection is cleared, and
                        // otherwise focus moves to the cell above. A TextBox therefore never sees
                        // Up.
                        if (IsShiftPressed)
                        {
                            SelectTowards(FocusNavigationDirection.Up);
                        }
                        else if (IsSelectingCells)
                        {
                            ClearSelections();
                        }
                        else
                        {
                            MoveToPreviousFocusableElement(originalSource, FocusNavigationDirection.Up);
                        }
                        keyEventArgs.Handled = true;
                        break;
                    case Key.Down:
                        if (IsShiftPressed)
                        {
                            SelectTowards(FocusNavigationDirection.Down);
                        }
                        else if (IsSelectingCells)
                        {
                            ClearSelections();
                        }
                        else
                        {
                            MoveToNextFocusableElement(originalSource, FocusNavigationDirection.Down);
                        }
                        keyEventArgs.Handled = true;
                        break;
                    case Key.Left:
                        // Inside a TextBox, Shift+Left extends the cell selection only when the
                        // text selection already starts at the first character. With text "abc"
                        // and SelectionStart 1 the TextBox selects text as normal.
                        if (IsShiftPressed)
                        {
                            // if not the first character highlighted, treat as normal
                            var textBox = Keyboard.FocusedElement as TextBox;
                            if (textBox != null)
                            {
                                if (textBox.SelectionStart > 0)
                                    break;
                            }

                            SelectTowards(FocusNavigationDirection.Left);
                            keyEventArgs.Handled = true;
                        }
                        else
                        {
                            // Without Shift the key is not marked handled, so the focused element
                            // still moves its caret after any selection is cleared.
                            ClearSelections();
                        }
                        break;
                    case Key.Right:
                        if (IsShiftPressed)
                        {
                            // if not the last character highlighted, treat as normal
                            var textBox = Keyboard.FocusedElement as TextBox;
                            if (textBox != null)
                            {
                                // Extends the cell selection only when the text selection already
                                // reaches the end. With "abc", SelectionStart 1 and
                                // SelectionLength 2 gives 3, so the cell selection grows; with
                                // length 1 the TextBox handles it.
                                if(textBox.SelectionStart + textBox.SelectionLength < textBox.Text.Length)
                                    break;
                            }

                            SelectTowards(FocusNavigationDirection.Right);
                            keyEventArgs.Handled = true;
                        }
                        else
                        {
                            ClearSelections();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Called from outside with a key. It pages the rows' ScrollViewer only for PageUp (Prior)
        /// or PageDown (Next) on a scrollable subfile, and returns true only when it paged.
        /// </summary>
        public bool HandleLocalPageUpDown(Key key)
        {
            if (key != Key.Prior && key != Key.Next)
                return false;

            if (!IsScrollable)
                return false;

            if (m_RowsScrollViewer == null && m_DataGrid != null)
            {
                m_RowsScrollViewer = m_DataGrid.FindVisualChild<ScrollViewer>();
            }

            if (m_RowsScrollViewer == null)
                return false;

            if (key == Key.Prior)
                m_RowsScrollViewer.PageUp();
            else
                m_RowsScrollViewer.PageDown();
            return true;
        }

        /// <summary>
        /// F2 is stopped before the DataGrid starts its own cell editing and is raised again as a
        /// KeyDown from this control, using the original input source.
        /// </summary>
        private void OnDataGridPreviewKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.F2)
            {
                args.Handled = true;

                //Raise the keyEvent, allowing it to bubble up the WorkflowPivot
                //This will trigger the event handler which tells the Workflow Pivot to go to the next item.
                var keyEvent = new KeyEventArgs(Keyboard.PrimaryDevice, args.InputSource, 0, args.Key);
                keyEvent.RoutedEvent = Keyboard.KeyDownEvent;
                RaiseEvent(keyEvent);
            }
        }

        /// <summary>
        /// The DataGrid's own sort never runs, because the event is always marked handled. Sorting
        /// is left to SortColumnCommand: the direction toggles from none or Ascending to
        /// Descending, otherwise to Ascending, then the view model's SortDirection is copied back
        /// to the column.
        /// </summary>
        private void OnDataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridColumnViewModel columnViewModel;
            ScrollViewer scrollViewer;

            if (e.Column.CanUserSort)
            {
                if (e.Column.SortDirection == null || e.Column.SortDirection == ListSortDirection.Ascending)
                    e.Column.SortDirection = ListSortDirection.Descending;
                else
                    e.Column.SortDirection = ListSortDirection.Ascending;

                columnViewModel = e.Column.Header as DataGridColumnViewModel;
                if (columnViewModel != null)
                {
                    scrollViewer = m_DataGrid.FindVisualChild<ScrollViewer>();
                    // Records the horizontal position before sorting replaces the rows, so the
                    // queued idle callback can scroll back to it.
                    HorizontalScrollOffset = scrollViewer?.ContentHorizontalOffset ?? 0.0d;

                    SortColumnCommand?.Execute(columnViewModel);

                    e.Column.SortDirection = columnViewModel.SortDirection;

                    // scroll to last spot
                    Dispatcher?.BeginInvoke(
                        new Action(() =>
                        {
                            scrollViewer?.ScrollToHorizontalOffset(HorizontalScrollOffset);
                        }), 
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Column-mode scroll handler. It records the scroll direction, undoes disallowed scrolls,
        /// and reports the top-left visible cell through FirstVisibleCell before raising
        /// ScrollCommand.
        /// </summary>
        private void OnDataGridScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (m_DataGrid == null)
                return;

            // Ignore scrolling events initiated by the LookSubfile from within its own setter (infinite recursion).
            // Only the DataGrid's internal events are to be handled here.
            if (e.HorizontalChange == 0.0 && e.VerticalChange == 0.0)
                return;

            var apScrollViewer = m_DataGrid.FindVisualChild<ScrollViewer>();
            if (apScrollViewer == null)
                return;

            if (e.HorizontalChange != 0.0)
            {
                // A hidden horizontal bar means horizontal scrolling is not allowed, so the grid
                // is returned to 0 and nothing else is reported.
                LastScroll = e.HorizontalChange < 0.0 ? LastScrollAction.Left : LastScrollAction.Right;
                // On horizontal scroll bar disappearing, move back to the fixed position
                if (apScrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Hidden)
                {
                    apScrollViewer.ScrollToHorizontalOffset(0d);
                    return;
                }
            }

            var currentColumnOffset = apScrollViewer.ContentHorizontalOffset;
            HorizontalScrollOffset = currentColumnOffset;

            // A subfile that may not scroll is forced back to its first row.
            if (!IsScrollable && e.VerticalChange != 0.0)
            {
                apScrollViewer.ScrollToTop();
                return;
            }

            if (e.VerticalChange != 0.0)
            {
                LastScroll = e.VerticalChange < 0.0 ? LastScrollAction.Up : LastScrollAction.Down;
            }

            // Adds up column widths until they pass the horizontal offset. With widths 50, 80, 60
            // and offset 100, the sums are 50 then 130, so column 1 is first visible. An offset
            // beyond all columns leaves 0.
            var firstVisibleColumn = 0;
            double totalColumnWidth = 0;
            foreach (var dataGridColumn in m_DataGrid.Columns)
            {
                totalColumnWidth += dataGridColumn.ActualWidth;
                if (apScrollViewer.ContentHorizontalOffset < totalColumnWidth)
                {
                    firstVisibleColumn = m_DataGrid.Columns.IndexOf(dataGridColumn);
                    break;
                }
            }

            //Why does ColumnHeaderPresenter Scroll Fractionally Up or Down at startup ? Probably added by Microsoft !
            int verticalOffset = (int)apScrollViewer.VerticalOffset;

            // The vertical offset, truncated to int, is used as the row index into Field.Rows. If
            // no row exists, FirstVisibleCell becomes null.
            var viewModel = DataContext as DataGridViewModel;
            if (viewModel != null)
            {
                var row = viewModel.Field.Rows.Get(verticalOffset);

                m_IsScrolling = true;
                 // Top left is surprisingly complicated, and requires workaround
                FirstVisibleCell = row?.FindCellByColumnIndex(firstVisibleColumn);
                m_IsScrolling = false;
            }

            EventHelper.TriggerEventCommand(this, ScrollCommand, null);
        }

        /// <summary>
        /// The bar is put back in the middle before anything else, so it can never reach an end.
        /// Thumb drags and end-of-scroll notifications are ignored. Decrements page up, and every
        /// other scroll type, including increments, pages down.
        /// </summary>
        private void OnFakeScrollBarScroll(object sender, ScrollEventArgs e)
        {
            // Reset the value back to middle
            SetupFakeScrollBar();

            if (e.ScrollEventType == ScrollEventType.ThumbTrack || e.ScrollEventType == ScrollEventType.EndScroll)
                return;

            if (e.ScrollEventType == ScrollEventType.SmallDecrement || e.ScrollEventType == ScrollEventType.LargeDecrement)
            {
                if (PageUpCommand.CanExecute(this))
                    PageUpCommand.Execute(this);
            }
            else
            {
                if (PageDownCommand.CanExecute(this))
                    PageDownCommand.Execute(this);
            }

            EventHelper.TriggerEventCommand(this, ScrollCommand, null);
        }

        /// <summary>
        /// Rebuilds every DataGrid column from scratch in the order of Columns. Each item must be a
        /// DataGridColumnViewModel, or the cast throws.
        /// </summary>
        private void CreateColumns()
        {
            if (m_DataGrid == null || Columns == null)
                return;

            if (!ShowColumns)
                return;

            m_DataGrid.Columns.Clear();

            var index = 0;
            foreach (var column in Columns)
            {
                InsertColumn(index++, (DataGridColumnViewModel)column);
            }
        }

        /// <summary>
        /// Creates a column whose header is the view model. The column's visibility, sortability
        /// and sort direction follow the view model through bindings. The view model's Width is
        /// listened to through a weak event, and the column's actual width is watched to detect
        /// manual resizing.
        /// </summary>
        private void InsertColumn(int index, DataGridColumnViewModel columnViewModel)
        {
            if (m_DataGrid == null)
                return;

            // Widths are floored for the same reason given in OnColumnPropertyChanged. When
            // MathHelper.IsNormal rejects the floored width, the column keeps the DataGrid's
            // default width.
            var width = Math.Floor(columnViewModel.Width);

            var headerStyleName = SkinHelper.IsMaterial
                ? "LookMaterialDataGridColumnHeaderStyle"
                : "LookDataGridColumnHeaderStyle";

            var column = new CustomBoundColumn
            {
                Header = columnViewModel,
                HeaderStyle = ResourceHelper.LoadStyle(headerStyleName) as Style,
                TemplateName = "LookSubfileCellTemplate",
                MinWidth = 0
            };
            if (MathHelper.IsNormal(width))
            {
                column.Width = width;
            }

            m_DataGrid.Columns.Insert(index, column);

            // Binding of hidability
            var hideableBinding = new Binding("Visible")
            {
                Source = columnViewModel
            };
            BindingOperations.SetBinding(column, DataGridColumn.VisibilityProperty, hideableBinding);

            // Sortable Binding of datacontext's AllowSort Property to the DataGridLoadColumn's SortAllowed Property
            var sortableBinding = new Binding("AllowSort")
            {
                Source = columnViewModel
            };
            BindingOperations.SetBinding(column, DataGridColumn.CanUserSortProperty, sortableBinding);

            // Sort Direction Binding of datacontext's SortDirection Property to the DataGridLoadColumn's SortDirection Property
            var sortDirectionBinding = new Binding("SortDirection")
            {
                Source = columnViewModel
            };
            BindingOperations.SetBinding(column, DataGridColumn.SortDirectionProperty, sortDirectionBinding);

            PropertyChangedEventManager.AddHandler(columnViewModel, OnColumnPropertyChanged, "Width");
            column.ActualWidthValueChanged += OnColumnActualWidthPropertyChanged;
       
            // Inserting shifts later columns right, so bindings are renewed from the new index on.
            // Inserting at 1 among three columns rebinds positions 1 to 3 to Cells[1] to Cells[3].
            BindCellsToColumn(index);
        }

        /// <summary>
        /// Detaches both width listeners before removing the column, then renews the bindings of
        /// the columns that moved left. Removing column 0 of three rebinds the remaining two to
        /// Cells[0] and Cells[1].
        /// </summary>
        private void RemoveColumn(DataGridColumnViewModel columnViewModel)
        {
            if (m_DataGrid == null)
                return;

            PropertyChangedEventManager.RemoveHandler(columnViewModel, OnColumnPropertyChanged, "Width");
            var column = m_DataGrid.Columns.FirstOrDefault(c => c.Header == columnViewModel);
            if (column == null)
                return;

            var customColumn = column as CustomBoundColumn;
            if (customColumn != null)
            {
                customColumn.ActualWidthValueChanged -= OnColumnActualWidthPropertyChanged;
            }
            var index = m_DataGrid.Columns.IndexOf(column);
            m_DataGrid.Columns.Remove(column);

            BindCellsToColumn(index);
        }

        /// <summary>
        ///     Bind the columns's cell template binding with the index of the column
        /// </summary>
        /// <param name="startingIndex"></param>
        private void BindCellsToColumn(int startingIndex)
        {
            // Each column shows the cell at its own position in the row's Cells list, so positions
            // and bindings must match after every insert or remove.
            for (var i = startingIndex; i < m_DataGrid.Columns.Count; i++)
            {
                var dataGridColumn = m_DataGrid.Columns[i] as CustomBoundColumn;
                if (dataGridColumn != null)
                {
                    dataGridColumn.Binding = new Binding($"Cells[{i}]");
                }
            }
        }

        private void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Width")
            {
                var columnViewModel = sender as DataGridColumnViewModel;
                if (columnViewModel != null)
                {
                    // The column is found by reference equality of its header with the view model.
                    var column = m_DataGrid?.Columns.FirstOrDefault(c => c.Header == columnViewModel);
                    if (column != null)
                    {
                        // NB: ROUNDUP ABSOLUTELY ESSENTIAL for Non fixed columns size.
                        // repeatedly set & get value otherwise diverges !
                        double width = Math.Floor(columnViewModel.Width);
                        column.Width = new DataGridLength(width);
                    }
                }
            }
        }

        /// <summary>
        /// A width change while the left button is down over the headers is taken as the user
        /// dragging a header edge. The column is remembered, and OnPreviewMouseUp reports it once
        /// the drag ends.
        /// </summary>
        private void OnColumnActualWidthPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var column = sender as DataGridColumn;
            if (column != null)
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    if (GetColumnHeadersPresenter()?.IsMouseOver == true)
                    {
                        m_ResizedColumn = column;
                    }
                }
            }
        }

        /// <summary>
        /// Searches the DataGrid's visual tree only until the presenter is found; after that the
        /// cached instance is returned.
        /// </summary>
        private DataGridColumnHeadersPresenter GetColumnHeadersPresenter()
        {
            if (m_ColumnHeaderPresenter == null)
            {
                m_ColumnHeaderPresenter = m_DataGrid.FindVisualChild<DataGridColumnHeadersPresenter>();
            }
            return m_ColumnHeaderPresenter;
        }

        private void SelectTowards(FocusNavigationDirection direction)
        {
            // Required as away from row then fails - not sure about column & double check about "Home/End"
            // So ensure that at key events, the subfile always has the focus. 
            Keyboard.Focus(this);
            SelectTowardsCommand?.Execute(direction);
        }

        /// <summary>
        /// SelectCellCommand with a null parameter clears the current selection; without an active
        /// selection nothing is called.
        /// </summary>
        private void ClearSelections()
        {
            //Desired cell should be set correctly without using SelectCell.
            // But has to be used to clear the previous selection
            if (IsSelectingCells)
            {
                SelectCellCommand.Execute(null);
            }           
        }

        /// <summary>
        /// If the element predicted in the given direction lies inside this control, focus moves
        /// there. Otherwise focus goes to the first focusable visual descendant of this control,
        /// unless that descendant is the DataGrid itself.
        /// </summary>
        private void MoveToNextFocusableElement(UIElement uiElement, FocusNavigationDirection direction = FocusNavigationDirection.Down)
        {
            var predictFocus = uiElement.PredictFocus(direction);
            if (VisualHelper.IsAncestorOf(this, predictFocus))
            {
                uiElement.MoveFocus(new TraversalRequest(direction));
            }
            else
            {
                //Move to next form element
                UIElement parentElement = this.FindVisualChildren<UIElement>().FirstOrDefault(child => child.Focusable);
                if (parentElement != null && m_DataGrid != parentElement)
                {
                    Keyboard.Focus(parentElement);
                }
            }
        }

        /// <summary>
        /// Mirrors MoveToNextFocusableElement, but when focus would leave the control it takes the
        /// last focusable descendant, searching the visual tree in reverse.
        /// </summary>
        private void MoveToPreviousFocusableElement(UIElement uiElement, FocusNavigationDirection direction = FocusNavigationDirection.Up)
        {
            var predictFocus = uiElement.PredictFocus(direction);
            if (VisualHelper.IsAncestorOf(this, predictFocus))
            {
                uiElement.MoveFocus(new TraversalRequest(direction));
            }
            else
            {
                //Move to next form element
                UIElement parentElement = this.FindVisualChildrenInReverse<UIElement>().FirstOrDefault(child => child.Focusable);
                if (parentElement != null && m_DataGrid != parentElement)
                {
                    Keyboard.Focus(parentElement);
                }
            }
        }

        /// <summary>
        /// There is no virtual scrollbar offered by the DataGrid.
        /// Instead contrived this control - a scroll bar that looks like a 
        /// scroll bar that is always in the middle. If it scrolls it is removed
        /// and the subfile is scrolled instead.
        /// </summary>
        private void SetupFakeScrollBar()
        {
            if (m_FakeScrollBar == null)
                return;

            // In column mode the bar's top margin is set to the measured header height plus one,
            // so it starts level with the first row; otherwise the template's own top margin is
            // kept.
            var margin = m_FakeScrollBar.Margin;
            var adjustTop = margin.Top;
            if (m_DataGrid != null)
            {
                // Look at the internal height of the column header height
                var columnHeaderPresenter = m_DataGrid.FindVisualChild<DataGridColumnHeadersPresenter>();
                if (columnHeaderPresenter != null)
                {
                    adjustTop = (columnHeaderPresenter.ActualHeight + 1);
                }
            }
            m_FakeScrollBar.Margin = new Thickness(
                margin.Left,
                adjustTop,
                margin.Right,
                margin.Bottom);

            // A range of 0 to 2 with value 1 leaves room for one step in each direction, so every
            // arrow or track click raises a Scroll event.
            m_FakeScrollBar.Minimum = 0;
            m_FakeScrollBar.Maximum = 2;
            m_FakeScrollBar.Value = 1;
            // Applying the template first lets the Track be found before layout has created it.
            m_FakeScrollBar.ApplyTemplate();

            var dataGridViewModel = this.DataContext as DataGridViewModel;
            if (dataGridViewModel != null)
            {
                var scrollTrack = m_FakeScrollBar.FindVisualChild<Track>();
                if (scrollTrack != null)
                {
                    if (dataGridViewModel.HideDataGridThumb)
                    {
                        scrollTrack.Opacity = 0;
                        scrollTrack.IsHitTestVisible = false;
                    }
                    else
                    {
                        // The thumb takes a third of the bar. Its position shows which way
                        // scrolling is possible: 0 (top) when only down is possible, 2 (bottom)
                        // when only up is possible, and the middle otherwise.
                        scrollTrack.ViewportSize = double.NaN;
                        scrollTrack.Thumb.Height = m_FakeScrollBar.ActualHeight / 3;
                        if (dataGridViewModel.Field.HasScrollDown && !dataGridViewModel.Field.HasScrollUp)
                        {
                            scrollTrack.Value = 0;
                        }
                        if (dataGridViewModel.Field.HasScrollUp && !dataGridViewModel.Field.HasScrollDown)
                        {
                            scrollTrack.Value = 2;
                        }
                    }
                }
                AddScrollBarScaling(m_FakeScrollBar, dataGridViewModel);
            }
        }

        /// <summary>
        /// Scrolls the DataGrid so the given row and column are visible. Indexes outside the
        /// current items or columns are ignored, and it does nothing in non-column mode.
        /// </summary>
        private void EnsureVisible(int rowIndex, int columnIndex)
        {
            if (m_DataGrid == null)
                return;

            if(rowIndex < 0 || rowIndex >= m_DataGrid.Items.Count)
                return;

            if(columnIndex < 0 || columnIndex >= m_DataGrid.Columns.Count)
                return;

            var itemToScrollTo = m_DataGrid.Items[rowIndex];
            if(itemToScrollTo == null)
                return;

            var columnToScrollTo = m_DataGrid.Columns[columnIndex];
            if(columnToScrollTo == null)
                return;

            m_DataGrid.ScrollIntoView(itemToScrollTo, columnToScrollTo);
        }

        /// <summary>
        /// Row and cell containers may be virtualized. If the row has no container it is scrolled
        /// into view and asked for again. A missing cells presenter forces the row template. A
        /// missing cell is looked up in the cells panel, then scrolled into view horizontally. It
        /// returns null if any step still finds nothing.
        /// </summary>
        public DataGridCell GetDataGridCell(int rowIndex, int columnIndex)
        {
            if (m_DataGrid == null || rowIndex < 0 || rowIndex >= m_DataGrid.Items.Count || columnIndex < 0 || columnIndex >= m_DataGrid.Columns.Count)
                return null;

            var dataGridRow = m_DataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;

            //This is a lot of hoops to jump through, but we need to get the DataGridCell so
            //we can set focus and we can't do it unless we use the generator to resolve the container for the datagridrow
            //and then the container for cell.
            if (dataGridRow == null)
            {
                if (rowIndex >= 0 && rowIndex < m_DataGrid.Items.Count)
                {
                    m_DataGrid.ScrollIntoView(m_DataGrid.Items[rowIndex]);
                    dataGridRow = m_DataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
                }

                if(dataGridRow == null)
                    return null; //If there still isn't a container, it means there probably isn't enough data; there aren't ten rows.
            }
            // ..and find the DataGridCellsPresenter, this needs
            // for us to be able find the generator and DataGridCell.
            var presenter = dataGridRow.FindVisualChild<DataGridCellsPresenter>();
            if (presenter == null)
            {
                dataGridRow.ApplyTemplate();
                presenter = dataGridRow.FindVisualChild<DataGridCellsPresenter>();

                if (presenter == null)
                    return null;
            }

            var cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
            if (cell == null)
            {
                var cellPanel = presenter.FindVisualChild<DataGridCellsPanel>();
                if(columnIndex >= 0 && columnIndex < cellPanel?.Children.Count)
                {
                    cell = cellPanel.Children[columnIndex] as DataGridCell;
                }
            }

            if (cell == null)
            {
                if (columnIndex >= 0 && columnIndex < m_DataGrid.Columns.Count)
                {
                    m_DataGrid.ScrollIntoView(dataGridRow, m_DataGrid.Columns[columnIndex]);
                    cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
                }
            }

            return cell;
        }

        /// <summary>
        /// The column index is matched against each cell model's ColumnPtr.Index, not the cell's
        /// position. With cells for columns 0, 2 and 5, asking for column 5 finds position 2, and
        /// that position selects the cell container in the row's inner ItemsControl. Null is
        /// returned when any container is not generated.
        /// </summary>
        public LookSubfileCell GetDataGridCellNonColumnMode(int rowIndex, int columnIndex)
        {
            if (!(m_RowItemsControl?.ItemContainerGenerator.ContainerFromIndex(rowIndex) is SubfileListViewItem container))
                return null;

            var rowViewModel = container.DataContext as DataGridRowViewModel;
            if (rowViewModel == null)
                return null;

            var cellViewModel = rowViewModel.Cells.FirstOrDefault(x => x?.Model?.ColumnPtr.Index == columnIndex);
            if (cellViewModel == null)
                return null;

            var cellIndex = rowViewModel.Cells.IndexOf(cellViewModel);
            var itemsControl = container.FindVisualChild<ItemsControl>();
            var lookSubfileCell = itemsControl?.ItemContainerGenerator.ContainerFromIndex(cellIndex);
            if (lookSubfileCell == null)
                return null;

            return lookSubfileCell.FindVisualChild<LookSubfileCell>();
        }

        //If columns removed, increase row height proportionately (and vice versa)
        // This flexibility is only available on the non-column mode control.
        // Column mode has fixed scrolling and row heights.
        private void AdjustRowHeights()
        {
    	    // Needs measured elements and a line count, so it waits until the control is loaded
    	    // and SubfileHeight is non-zero.
    	    if (!IsLoaded)
    		    return;

			if (SubfileHeight == 0)
				return;

			if (m_DataGrid != null)
			{
				// In order to calculate the RowHeight for DataGrid, need to take account of how tall each row is.
				AdjustColumnModeRowHeights();
			}
			else
			{
				AdjustNonColumnModeRowHeights();
			}
        }

        /// <summary>
        /// The header height is first released to NaN and the layout updated, so the header takes
        /// its natural height, and that height is then fixed. When rows are stretched, FoldCount
        /// splits the lines below the headers.
        /// </summary>
        private void AdjustColumnModeRowHeights()
        {
            //Datagrid has nice and simple auto scaling, but we have to write in a few
            //things to make sure that scrolling up and down works and to handle when we don't want scrolling.
            var columnHeaderPresenter = m_DataGrid.FindVisualChild<DataGridColumnHeadersPresenter>();
            if (columnHeaderPresenter != null)
                columnHeaderPresenter.Height = double.NaN;

            m_DataGrid.UpdateLayout();

            if (columnHeaderPresenter != null)
                columnHeaderPresenter.Height = columnHeaderPresenter.ActualHeight;

            //One of the default behaviours introduced when this was a generic control.
            if (!IsScrollable && FoldCount != 0)
            {
                //Determining the row height by all the items and then dividing by the fold count.
                var presenter = m_DataGrid.FindVisualChild<DataGridRowsPresenter>();
                if (presenter != null)
                {
                    // Example: a rows presenter 239 high gives 240. With SubfileHeight 12,
                    // HeaderRowCount 2 and FoldCount 1, integer division gives 10 rows, so each
                    // row is 24; with FoldCount 2 it gives 5 rows of 48.
                    var rowHeight = presenter.ActualHeight + 1;

                    //This gets the total height in frame of the rows, and then divides up by the folds.
                    var initialRowHeight = (SubfileHeight - HeaderRowCount) / FoldCount;
                    var avgRowHeight = rowHeight / initialRowHeight;

                    // Layout rounding is turned off so the fractional row height is kept as
                    // computed and the rows add up to the full height.
                    m_DataGrid.UseLayoutRounding = false;
                    m_DataGrid.RowHeight = avgRowHeight;

                    // Leave hole in BRTE6 Proc Where Repeated Lines Merge
                    // This was causing the hole. Can't see why min row height is required to be set.
                    // In Previous datagrid implementations it is not needed
                    m_DataGrid.MinRowHeight = avgRowHeight;
                }
            }
        }

        /// <summary>
        /// Spreads the combined height of headers and rows evenly across the lines. Example: 40
        /// plus 200 with no horizontal bar and SubfileHeight 12 gives 20 per line; with headers
        /// hidden and HeaderRowCount 2 it gives 240 / 10 = 24. Both ItemsControls get the same
        /// height, and nothing happens when no lines remain.
        /// </summary>
        private void AdjustNonColumnModeRowHeights()
        {
            if (m_HeadersScrollViewer == null || m_RowsScrollViewer == null)
                return;

            var totalHeight = m_HeadersScrollViewer.ActualHeight + m_RowsScrollViewer.ActualHeight;
            if (m_RowsScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                // A visible horizontal bar takes height from the rows area, so it is removed
                // before dividing.
                totalHeight -= SystemParameters.HorizontalScrollBarHeight;
            }

            var scrollableRows = SubfileHeight - (HeaderVisibility != Visibility.Visible ? HeaderRowCount : 0);
            if (scrollableRows < 1)
                return;

            var rowHeight = totalHeight / scrollableRows;

            var headerItemsControl = m_HeaderItemsControl as SubfileItemsControl;
            if (headerItemsControl != null)
            {
                headerItemsControl.RowHeight = rowHeight;
            }

            var rowItemsControl = m_RowItemsControl as SubfileItemsControl;
            if (rowItemsControl != null)
            {
                rowItemsControl.RowHeight = rowHeight;
            }
        }

        /// <summary>
        /// An element counts as visible when it is shown and its top-left or bottom-right corner
        /// lies inside the container's bounds, so a row cut off at one edge still counts.
        /// </summary>
        private static bool IsVisibleToUser(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
            {
                return false;
            }

            var bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            var subfileRect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return subfileRect.Contains(bounds.TopLeft) || subfileRect.Contains(bounds.BottomRight);
        }

        /// <summary>
        /// Runs once on load. Rows must be an IList of row view models, and indexes outside the
        /// list are ignored.
        /// </summary>
        private void ScrollToInitialRow()
        {
            if (InitialRow == null)
                return;

            var rows = Rows as IList<DataGridRowViewModel>;
            if (rows != null)
            {
                var initialRowIndex = InitialRow.Value.RowIndex;
                if (initialRowIndex < 0 || initialRowIndex >= rows.Count)
                    return;

                if (m_DataGrid != null)
                {
                    // Scrolling to the last row first puts the initial row above the viewport.
                    // ScrollIntoView then brings it back at the top edge instead of leaving it at
                    // the bottom.
                    if (InitialRow.Value.PositionAtTop)
                    {
                        var lastRow = rows.LastOrDefault();
                        if (lastRow != null)
                        {
                            m_DataGrid.ScrollIntoView(lastRow);
                        }
                    }

                    var initialRow = rows[initialRowIndex];
                    if (initialRow != null)
                    {
                        m_DataGrid.ScrollIntoView(initialRow);
                    }
                }
                else
                {
                    // Non-column mode converts the line index into a pixel offset. With
                    // ActualHeight 240 and SubfileHeight 12 each line is 20; RowIndex 7 with
                    // HeaderRowCount 2 scrolls to 5 × 20 = 100.
                    if (SubfileHeight == 0)
                        return;

                    // The list of rows does not contain the headers.
                    // Since SubfileHeight is the total number of lines fit in a Subfile,
                    // if it has Headers, it has to remove the Headers count to get to the row index.
                    initialRowIndex -= HeaderRowCount;

                    // Each row has the same height in Non-column mode.
                    // Therefore, the actual height of a row has to be the total height of all rows divided by the total row amount.
                    var normalRowHeight = ActualHeight / SubfileHeight;
                    m_RowsScrollViewer?.ScrollToVerticalOffset(initialRowIndex * normalRowHeight);
                }
            }
        }

        /// <summary>
        /// Only acts while InitialRow asks for the cursor and the target row is a real,
        /// non-placeholder row.
        /// </summary>
        private void SetCursorOnInitialRow()
        {
            if (InitialRow == null || !InitialRow.Value.SetCursor)
                return;

            var rows = Rows as IList<DataGridRowViewModel>;
            if (rows != null)
            {
                var initialRowIndex = InitialRow.Value.RowIndex;
                if (initialRowIndex < 0 || initialRowIndex >= rows.Count)
                    return;

                var row = rows[initialRowIndex];
                if (row == null || row is DataGridLoadingRowViewModel)
                    return;

                // Prefers the first editable cell and falls back to the first cell. It waits while
                // that cell is still loading, leaving InitialRow set so a later row notification
                // can try again.
                var firstAvailableCell = row.Cells.FirstOrDefault(cell => cell.ReadOnly != true) ?? row.Cells.FirstOrDefault();
                if (firstAvailableCell != null && firstAvailableCell.IsLoading == false)
                {
                    // InitialRow is cleared before ActiveCell is set, so further row notifications
                    // stop scheduling this method; the ActiveCell change then moves focus through
                    // DelaySetFocus.
                    InitialRow = null;
                    ActiveCell = firstAvailableCell.Model;
                }
            }
        }

        /// <summary>
        /// Takes a cell element found for the active cell. If focus is not already inside it, focus
        /// is moved using the downward-traversal logic with the cell as the starting point.
        /// </summary>
        private void SetFocusToElement(UIElement cellElement)
        {
            if (cellElement == null)
                return;

            //Bring focus to the form element.
            if (!cellElement.IsKeyboardFocusWithin)
            {
                MoveToNextFocusableElement(cellElement);
            }
        }

        /// <summary>
        /// Gives UI Automation a peer that identifies the control by class name instead of as a
        /// generic element.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SubfileAutomationPeer(this);
        }

        /// <summary>
        /// Reports the control as a Custom control type named "LookSubfile". It appears in both the
        /// control and content views of the automation tree.
        /// </summary>
        private class SubfileAutomationPeer : FrameworkElementAutomationPeer
        {
            public SubfileAutomationPeer(LookSubfile owner)
                : base(owner)
            {
            }

            protected override AutomationControlType GetAutomationControlTypeCore()
            {
                return AutomationControlType.Custom;
            }

            protected override string GetClassNameCore()
            {
                return "LookSubfile";
            }

            protected override bool IsControlElementCore()
            {
                return true;
            }

            protected override bool IsContentElementCore()
            {
                return true;
            }
        }
    }
}
