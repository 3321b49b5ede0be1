/*
 * Adapts a data-grid field model to WPF bindings: property getters read or write through to
 * `Field`, and `OnFieldPropertyChanged` turns field changes into the view-model notifications the
 * view listens for. Column and row view-model collections are built lazily on first read, or
 * deferred until the screen raises `Loaded`. A shared selection list, an anchor cell and the
 * active cell drive copy, cut, paste, delete, range selection and option application.
 * `AutoFitColumnSizes` spreads the viewport width over the visible columns, updates the padding,
 * and then moves controls on the form that are aligned to a column.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using MenuItem = System.Windows.Controls.MenuItem;
using SeparatorViewModel = ixrinia.Utilities.UI.SeparatorViewModel;
using UserControl = System.Windows.Controls.UserControl;
using ixrinia.ActiveXHost;
using ixrinia.Communications;
using System.Windows.Threading;
using Media = System.Windows.Media;
using Thickness = System.Windows.Thickness;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Commands and event commands are created once in the constructor and never replaced, so
    /// bindings made against them stay valid for the life of the view model.
    /// </summary>
    public class DataGridViewModel : ControlViewModel<IDataGridField>
    {
        #region Commands
        public DelegateCommand ApplyOptionCommand { get; }
        public DelegateCommand AutoEnterCommand { get; }
        public DelegateCommand CopyCommand { get; }
        public DelegateCommand CutCommand { get; }
        public DelegateCommand DeleteCommand { get; }
        public DelegateCommand PageUpCommand { get; }
        public DelegateCommand PageDownCommand { get; }
        public DelegateCommand PasteCommand { get; }
        public DelegateCommand SelectAllCommand { get; }
        public DelegateCommand SelectCellCommand { get; }
        public DelegateCommand SelectColumnCommand { get; }
        public DelegateCommand SelectRangeCommand { get; }
        public DelegateCommand SelectTowardsCommand { get; }
        public DelegateCommand SetActiveCellCommand { get; }
        public DelegateCommand SortColumnCommand { get; }
        public DelegateCommand UpClickCommand { get; }
        public DelegateCommand DownClickCommand { get; }
        public DelegateCommand ShowErrorDetailsCommand { get; }
        #endregion
        /// <summary>
        /// Clipboard access goes through this interface, so copy, cut and paste can work against a
        /// substitute object passed to the constructor.
        /// </summary>
        public IClipboard Clipboard { get; }

        #region Constructors
        /// <summary>
        /// Shared by every instance and returned while the screen is disposed, so no column view
        /// models are built for a screen that is gone.
        /// </summary>
        private static IList<DataGridColumnViewModel> EmptyColumns { get; }
        /// <summary>
        /// Shared empty row list, returned by `Rows` once the screen is disposed.
        /// </summary>
        private static IList<DataGridRowViewModel> EmptyRows { get; }
        /// <summary>
        /// Off unless the app settings turn it on; when on, rows are built later on the dispatcher
        /// at background priority instead of inside the `Rows` getter.
        /// </summary>
        private static bool EnableFastDataGrid { get; set; } = false;
        /// <summary>
        /// Runs once per process, before the first instance is used, so every grid sees the same
        /// `EnableFastDataGrid` value.
        /// </summary>
        static DataGridViewModel()
        {
            EmptyColumns = new List<DataGridColumnViewModel>();
            EmptyRows = new List<DataGridRowViewModel>();

            if (null != Assembly.GetEntryAssembly())
            {
                ConfigurationManager.OpenExeConfiguration(
                    Assembly.GetEntryAssembly().Location);
            }
            // The flag is read from the application's `AppSettings` section.
            LoadFromAppConfig(ConfigurationManager.AppSettings);
        }

        /// <summary>
        /// Initializes all static objects/values, called once per process.
        /// </summary>
        private static void LoadFromAppConfig(System.Collections.Specialized.NameValueCollection nameValueCollection)
        {
            bool enabled;
            // The flag is overwritten only when the helper reports a boolean value; a missing or
            // unparsable entry leaves the default of false.
            if (nameValueCollection.TryGetBoolean("EnableFastDataGrid", out enabled))
            {
                EnableFastDataGrid = enabled;
            }
        }

        /// <summary>
        /// `form` and `field` go to the base class, which exposes them as `Form` and `Field`; a
        /// null `clipboard` falls back to the system clipboard wrapper.
        /// </summary>
        public DataGridViewModel(FormViewModel form, IDataGridField field, IClipboard clipboard = null) : base(form, field)
        {
            this.Clipboard = clipboard ?? new ixrinia.Utilities.UI.WindowsClipboard();
            // The selection list must exist before any command can run, since `CanCopy`,
            // `IsSelectingCells` and the selection methods read it without a null check.
            m_SelectedCells = new List<DataGridCellViewModel>();

#pragma warning disable format
            // Each command casts its parameter directly to the type its handler expects, so the
            // view must pass a value of that exact type.
            ApplyOptionCommand = new DelegateCommand(p => DoApplyOption((ValueDescription) p), p => CanApplyOption());
            AutoEnterCommand = new DelegateCommand(p => DoAutoEnter(), p => CanAutoEnter());
            // Copy, cut and delete share one enablement rule: they are available only while at
            // least one cell is selected.
            CopyCommand = new DelegateCommand(p => DoCopy(), p => CanCopy);
            CutCommand = new DelegateCommand(p => DoCut(), p => CanCopy);
            DeleteCommand = new DelegateCommand(p => DoDelete(), p => CanCopy);
            PageUpCommand = new DelegateCommand(DoPageUp);
            PageDownCommand = new DelegateCommand(DoPageDown);
            PasteCommand = new DelegateCommand(p => DoPaste(), p => CanPaste);
            SelectAllCommand = new DelegateCommand(p => DoSelectAll(), CanSelectAll);
            SelectCellCommand = new DelegateCommand(p => DoSelectCell((DataGridCellViewModel) p));
            SelectColumnCommand = new DelegateCommand(DoSelectColumn, CanSelectColumn);
            SelectRangeCommand = new DelegateCommand(p => DoSelectRange((DataGridCellViewModel) p));
            SelectTowardsCommand = new DelegateCommand(p => DoSelectTowards((FocusNavigationDirection) p));
            SetActiveCellCommand = new DelegateCommand(p => DoSetActiveCell((DataGridCellViewModel) p));
            SortColumnCommand = new DelegateCommand(p => DoSortColumn((DataGridColumnViewModel) p), p => CanSortColumn);
            UpClickCommand = new DelegateCommand(p => DoUpClick((DataGridCellViewModel) p));
            DownClickCommand = new DelegateCommand(p => DoDownClick((DataGridCellViewModel) p));
            ShowErrorDetailsCommand = new DelegateCommand(p => DoShowErrorDetails());

            // Each of these event commands forwards the field's handler for that event to
            // `TriggerEvent`, paired with the event's name; click, double-click and drop instead
            // call methods that look at the command parameter.
            OnBeginEdit = new DelegateCommand(() => TriggerEvent("OnBeginEdit", Field.OnBeginEdit));
            OnBOF = new DelegateCommand(() => TriggerEvent("OnBOF", Field.OnBOF));
            OnChange = new DelegateCommand(() => TriggerEvent("OnChange", Field.OnChange));
            OnClick = new DelegateCommand(FireOnClick);
            OnColumnResize = new DelegateCommand(() => TriggerEvent("OnColumnResize", Field.OnColumnResize));
            OnDblClick = new DelegateCommand(FireOnDblClick);
            OnDrop = new DelegateCommand(FireOnDrop);
            OnEndEdit = new DelegateCommand(() => TriggerEvent("OnEndEdit", Field.OnEndEdit));
            OnEOF = new DelegateCommand(() => TriggerEvent("OnEOF", Field.OnEOF));
            OnGotFocus = new DelegateCommand(() => TriggerEvent("OnGotFocus", Field.OnGotFocus));
            OnLostFocus = new DelegateCommand(() => TriggerEvent("OnLostFocus", Field.OnLostFocus));
            OnOption = new DelegateCommand(() => TriggerEvent("OnOption", Field.OnOption));
            OnScroll = new DelegateCommand(() => TriggerEvent("OnScroll", Field.OnScroll));
            OnShowOptions = new DelegateCommand(() => TriggerEvent("OnShowOptions", Field.OnShowOptions));
            OnSort = new DelegateCommand(() => TriggerEvent("OnSort", Field.OnSort));
#pragma warning restore format
        }
        #endregion
        #region Properties

        /// <summary>
        /// Reads return null while data binding is disabled on the screen, so the view does not
        /// bind to a cell that may not be valid yet.
        /// </summary>
        public IDataGridCell ActiveCell
        {
            get
            {
                if (!Field.Screen.IsDataBindingEnabled)
                {
                    return null;
                }

                return Field.ActiveCell;
            }

            set
            {
                Field.ActiveCell = value;
                // Setting a cell also makes this grid the screen's active control, so keyboard
                // input follows the cell that was chosen.
                Field.Screen.ActiveControl = Field;
            }
        }

        /// <summary>
        /// Determines whether external data can be dropped into the control.
        /// </summary>
        public bool AllowDrop => Field.AllowDrop;

        public bool AutoFitColumns
        {
            get { return Field.AutoFitColumns; }
            set { Field.AutoFitColumns = value; }
        }

        /// <summary>
        /// Returns true while resizing columns to prevent infinite looping.
        /// </summary>
        public bool AdjustingColumnSizes { get; set; }

        /// <summary>
        /// When both data colours are set, the brush is a left-to-right gradient from the alternate
        /// colour to the data colour; otherwise the themed brush is looked up in application
        /// resources, and `FindResource` throws if that key is missing.
        /// </summary>
        public Media.Brush Background
        {
            get
            {
                var altColor = Field.DataAltBackColor;
                var dataColor = Field.DataBackColor;

                if (altColor != null && dataColor != null)
                {
                    return new Media.LinearGradientBrush()
                    {
                        StartPoint = new Point(0, 0), // Starting point of the gradient
                        EndPoint = new Point(1, 0), // Ending point of the gradient (one to the right of the start point to create a horizontal gradient)
                        GradientStops =
                        {
                            new Media.GradientStop(altColor.ToMediaColor(), 0), 
                            new Media.GradientStop(dataColor.ToMediaColor(), 1)
                        }
                    };
                }
                
                return (Media.Brush)Application.Current.FindResource("lookSubfileBackgroundBrush");
            }
        }

        /// <summary>
        /// A fixed one-unit border; `ViewportWidth` subtracts it on both sides.
        /// </summary>
        public double BorderWidth
        {
            get { return 1; }
        }

        public Media.Brush CaptionBackColor
        {
            get
            {
                return Field.CaptionBackColor?.ToHorizontalGradientBrush();
            }
        }

        public Media.Brush CaptionForeColor
        {
            get
            {
                return Field.CaptionForeColor?.ToSolidColorBrush();
            }
        }

        public string CaptionText
        {
            get { return Field.CaptionText; }
        }

        /// <summary>
        /// Read by the cell template; only the `ColumnPadding` setter changes it.
        /// </summary>
        private Thickness m_CellPadding = new Thickness(0);
        public Thickness CellPadding
        {
            get { return m_CellPadding; }
            private set
            {
                // `PropertyChanged` is raised only on a real change, so repeated refits with the
                // same padding cause no relayout.
                if (!m_CellPadding.Equals(value))
                {
                    m_CellPadding = value;
                    OnPropertyChanged("CellPadding");
                }
            }
        }

        /// <summary>
        /// The divider is one and a half times the scaled font size, for example 18 for a 12-point
        /// font.
        /// </summary>
        public double ColumnDividerHeight
        {
            get { return FontSize * 1.5; }
        }

        private Thickness m_ColumnPadding = new Thickness(0);
        /// <summary>
        /// `AutoFitColumnSizes` assigns this after every refit.
        /// </summary>
        public Thickness ColumnPadding
        {
            get { return m_ColumnPadding; } 
            set { 
                if (!m_ColumnPadding.Equals(value))
                {
                    m_ColumnPadding = value;
                    OnPropertyChanged("ColumnPadding");
                }
                // The cell padding is rebuilt on every set, even when the column padding did not
                // change, because the vertical part depends on the skin and scroll mode rather
                // than on the value.
                double topBottomPadding = 0.0;
                // Only a Material skin on a scrollable grid gets vertical padding, 4 units scaled
                // by the form; with `ScaleY` 1.25 that is 5 above and 5 below.
                if (SkinHelper.IsMaterial && IsScrollable)
                {
                    topBottomPadding = 4 * Form.ScaleY;
                }
                
                // Cells keep the column's left and right padding, so cell text lines up with its
                // header.
                CellPadding = new Thickness(value.Left, topBottomPadding, value.Right, topBottomPadding);
            }
        }

        /// <summary>
        /// Null until the first read of `Columns`, then holds either the placeholder list or the
        /// live observable wrapper.
        /// </summary>
        private IList<DataGridColumnViewModel> m_Columns;
        /// <summary>
        /// Lazily builds the column view models, returning a temporary empty list while the screen
        /// is not loaded yet.
        /// </summary>
        public IList<DataGridColumnViewModel> Columns
        {
            get
            {
                // Wraps `Field.Columns` in an observable collection that creates one column view
                // model per model column, then hooks change notifications, attaches aligned
                // controls and fits the column widths.
                void LoadColumns()
                {
                    m_Columns = new MvvmObservableCollection<IDataGridColumn, DataGridColumnViewModel>(Field.Columns,
                        ((model) =>
                        {
                            return new DataGridColumnViewModel(this, model);
                        }));

                    ((INotifyCollectionChanged)m_Columns).CollectionChanged += OnColumnsCollectionChanged;
                    // This has to follow the wrapper's creation, because association looks
                    // controls up by column name in `Columns`, and the fit walks the same columns.
                    AssociateAlignedControlsWithColumns();
                    AutoFitColumnSizes();
                }

                // Runs after the screen loads: it replaces the placeholder, announces both
                // `Columns` and `Rows`, and reveals the grid through `LoadedVisibility`.
                void DelayLoadColumns()
                {
                    LoadColumns();

                    OnPropertyChanged("Columns");
                    OnPropertyChanged("Rows");

                    LoadedVisibility = Visibility.Visible;
                    OnPropertyChanged("LoadedVisibility");
                }

                // The handler removes itself first, so the columns are built only once even if the
                // screen raises `Loaded` again.
                void ScreenOnLoaded(object sender, LoadedEventArgs e)
                {
                    ((IScreen)sender).Loaded -= ScreenOnLoaded;
                    DelayLoadColumns();
                }

                // A disposed screen always gets the shared empty list, before any lazy building
                // starts.
                if (Form.Screen.Disposed)
                {
                    return EmptyColumns;
                }

                if (m_Columns == null)
                {
                    // Before the screen is loaded, an empty placeholder is stored, so later reads
                    // do not subscribe again and the view sees no columns until `DelayLoadColumns`
                    // runs.
                    if (!Form.Screen.IsLoaded)
                    {
                        m_Columns = new List<DataGridColumnViewModel>();
                        // The unsubscribe before subscribing keeps the handler attached at most
                        // once; both refer to the same local function on the same instance, so the
                        // delegates compare equal.
                        Form.Screen.Loaded -= ScreenOnLoaded;
                        Form.Screen.Loaded += ScreenOnLoaded;
                    }
                    else
                    {
                        LoadColumns();
                    }
                }
                return m_Columns;
            }
        }
        
        /// <summary>
        /// Data rows are the subfile height minus its heading rows, for example 20 − 2 = 18.
        /// </summary>
        public int DataRows
        {
            get { return Field.SubfileHeight - Field.HeadRows; }
        }

        /// <summary>
        /// Star sizing pairs with `HeaderRowsHeight`; with `SubfileHeight` 20 and `HeadRows` 2 the
        /// grid splits the height 2* to 18*, so headings take one tenth.
        /// </summary>
        public GridLength DataRowsHeight 
        { 
            get { return new GridLength(Field.SubfileHeight - Field.HeadRows, GridUnitType.Star); } 
        }

        /// <summary>
        /// When nothing has been assigned, column repositioning and the view fall back to
        /// `Columns`.
        /// </summary>
        private IEnumerable<DataGridColumnViewModel> m_DisplayColumns;
        public IEnumerable<DataGridColumnViewModel> DisplayColumns
        {
            get { return m_DisplayColumns ?? Columns; }
            set { m_DisplayColumns = value; }
        }

        /// <summary>
        /// The setter keeps only cell view models and stores their model; any other value leaves
        /// the field unchanged.
        /// </summary>
        public object DroppedFilesCell
        {
            get
            {
                return Field.DroppedFilesCell;
            }
            set
            {
                DataGridCellViewModel cell = value as DataGridCellViewModel;
                if (cell != null)
                {
                    Field.DroppedFilesCell = cell.Model;
                }
            }
        }

        public bool Enabled
        {
            get { return Field.Enabled; }
        }

        public string ErrorMessage
        {
            get { return Field.ErrorMessage; }
        }

        /// <summary>
        /// Visible only while the field has a non-empty error message; `OnFieldPropertyChanged`
        /// raises this when `ErrorMessage` changes.
        /// </summary>
        public Visibility ErrorVisibility
        {
            get {  
                if (!string.IsNullOrEmpty(ErrorMessage)) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;                
            }
        }

        /// <summary>
        /// Toggled by `DoShowErrorDetails`; the designer always shows the details area regardless
        /// of this value.
        /// </summary>
        private Visibility m_ErrorDetailsVisibility = Visibility.Collapsed;
        public Visibility ErrorDetailsVisibility
        {
            get
            {
                if (IsDesigner)
                {
                    return Visibility.Visible;
                }
                return m_ErrorDetailsVisibility;
            }
            set
            {
                m_ErrorDetailsVisibility = value;
            }
        }

        /// <summary>
        /// The designer gets no link text, and at run time the text offers the opposite of the
        /// current state, hide while shown and show while collapsed.
        /// </summary>
        public string ErrorDetailsLinkText
        {
            get 
            {
                if (IsDesigner)
                {
                    return null;
                }
                if (ErrorDetailsVisibility != Visibility.Collapsed)
                {
                    return UIStrings.HideDetails;
                }
                return UIStrings.ShowDetails; 
            }
        }

        public IDataGridCell FirstVisibleCell
        {
            get { return Field.FirstVisibleCell; }
            set { Field.FirstVisibleCell = value; }
        }

        public int FoldCount
        {
            get { return Field.FoldCount; }
        }

        public FontWeight FontBold
        {
            get
            {
                return (Field.FontBold) ? FontWeights.Bold : FontWeights.Normal;
            }
        }

        public FontStyle FontItalic
        {
            get
            {
                return (Field.FontItalic) ? FontStyles.Italic : FontStyles.Normal;
            }
        }

        public Media.FontFamily FontName
        {
            get
            {
                return GetFontFamily();
            }
        }

        /// <summary>
        /// The font size comes from the base class and is then scaled, and several sizes derive
        /// from it: `ColumnDividerHeight`, `RowHeight`, `SortArrowHeight` and `MenuFontSize`.
        /// </summary>
        public double FontSize
        {
            get
            {
                return ScaleFontSize(GetFontSize());
            }
        }

        /// <summary>
        /// Menu text follows the grid font but is capped at 18, so a 24-point grid still gets an
        /// 18-point context menu.
        /// </summary>
        public double MenuFontSize
        {
            get
            {
                return Math.Min(FontSize, 18);
            }
        }

        public TextDecorationCollection FontUnderline
        {
            get
            {
                if (Field.FontUnderline)
                {
                    return TextDecorations.Underline;
                }
                return null;
            }
        }

        public int GridRowCount
        {
            get { return Field.Rows.Count; }
        }

        public int HeaderRows
        {
            get { return Field.HeaderRowCount; }
        }

        /// <summary>
        /// Hidden headings get zero height; otherwise the star value is `HeadRows`, weighted
        /// against `DataRowsHeight`.
        /// </summary>
        public GridLength HeaderRowsHeight
        { 
            get
            {
                if (!Field.ShowColumnHeaders)
                {
                    return new GridLength(0);
                }
                return new GridLength(Field.HeadRows, GridUnitType.Star); 
            }
        }

        /// <summary>
        /// No brush is returned when host colours are in use or no colour is set, so the view
        /// supplies its own heading colours.
        /// </summary>
        public Media.Brush HeadingBackColor
        {
            get
            {
                if (!Field.UseHostColors)
                {
                    LookColor backColor = Field.HeadingBackColor;
                    if (backColor != null)
                    {
                        return backColor.ToSolidColorBrush();
                    }
                }
                return null;
            }
        }

        public Media.Brush HeadingForeColor
        {
            get
            {
                if (!Field.UseHostColors)
                {
                    LookColor foreColor = Field.HeadingForeColor;
                    if (foreColor != null)
                    {
                        return foreColor.ToSolidColorBrush();
                    }
                }
                return null;
            }
        }

        public bool HideDataGridThumb
        {
            get { return Field.HideDataGridThumb; }
        }

        /// <summary>
        /// The number of pixels the view is offset from the left side. (Horizontal)
        /// 
        /// This is populated from the View scroll event.
        /// 
        /// </summary>
        private double m_HorizontalScrollOffset = 0;
        /// <summary>
        /// Set from the view's scroll event; aligned controls are moved only when the offset
        /// actually changes, because they must track the columns as they scroll.
        /// </summary>
        public double HorizontalScrollOffset
        {
            get
            {
                return m_HorizontalScrollOffset;
            }
            set
            {
                if (value != m_HorizontalScrollOffset)
                {
                    m_HorizontalScrollOffset = value;
                    RepositionAlignedControls();
                }
            }
        }

        /// <summary>
        /// Resolves the image list by the name stored on the field, using a direct cast, so the
        /// named field must implement `IImageListField`; a blank name yields null.
        /// </summary>
        public IImageListField ImageList
        {
            get
            {
                string imageList = Field.ImageList;
                if (string.IsNullOrWhiteSpace(imageList))
                {
                    return null;
                }
                // Returns null if no field on the screen has that name, assuming the screen's name
                // lookup returns null when nothing matches.
                return (IImageListField)Field.Screen.FindFieldByName(imageList);
            }
        }

        public DataGridInitialRow InitialRow => Field.InitialRow;

        /// <summary>
        /// True as soon as one cell is in the selection list; `SelectCell` and `ClearSelections`
        /// raise the change when the count crosses zero.
        /// </summary>
        public bool IsSelectingCells
        {
            get { return m_SelectedCells.Count > 0; }
        }

        public bool IsScrollable => Field.IsScrollable;

        /// <summary>
        /// The field stores the last scroll action as an int; this property converts it to and from
        /// the enum.
        /// </summary>
        public Fields.LastScrollAction LastScroll
        {
            get
            {
                return (LastScrollAction)Field.LastScroll;
            }
            set
            {
                Field.LastScroll = (int)value;
            }
        }

        public int LoadedPercent
        {
            get { return Field.LoadedPercent; }
        }

        /// <summary>
        /// Starts hidden and becomes visible only when a deferred column or row load finishes, so a
        /// half-built grid is never shown.
        /// </summary>
        public Visibility LoadedVisibility { get; private set; } = Visibility.Hidden;

        public DelegateCommand OnBeginEdit { get; }
        public DelegateCommand OnBOF { get; }
        public DelegateCommand OnChange { get; }
        public DelegateCommand OnClick { get; }
        public DelegateCommand OnColumnResize { get; }
        public DelegateCommand OnDblClick { get; }
        public DelegateCommand OnDrop { get; }
        public DelegateCommand OnEndEdit { get; }
        public DelegateCommand OnEOF { get; }
        public DelegateCommand OnGotFocus { get; }
        public DelegateCommand OnLostFocus { get; }
        public DelegateCommand OnOption { get; }
        public DelegateCommand OnScroll { get; }
        public DelegateCommand OnShowOptions { get; }
        public DelegateCommand OnSort { get; }
        private ValueDescriptionCollection m_Options;
        /// <summary>
        /// Each read clears the same collection instance and refills it from `Field.Options`, so
        /// holders of an earlier result see the current list.
        /// </summary>
        public ValueDescriptionCollection Options
        {
            get
            {
                if (m_Options == null)
                {
                    m_Options = new ValueDescriptionCollection();
                }
                m_Options.Clear();
                m_Options.AddList(Field.Options);
                return m_Options;
            }
        }

        /// <summary>
        /// Built once on first read by `BuildContextMenu`; later reads return the same list, even
        /// if the options change afterwards.
        /// </summary>
        private List<MenuItemViewModel> m_OptionMenuItems;
        public List<MenuItemViewModel> OptionMenuItems
        {
            get
            {
                return m_OptionMenuItems ?? (m_OptionMenuItems = BuildContextMenu());
            }
        }

        /// <summary>
        /// Maps the field's option column to its view model by index, and returns null when there
        /// is no option column or the index lies outside the loaded columns.
        /// </summary>
        public DataGridColumnViewModel OptionColumn
        {
            get
            {
                if (Field.OptionColumnObject != null)
                {
                    int col = Field.OptionColumnObject.Index;
                    if (col >= 0 && col < m_Columns.Count)
                    {
                        return m_Columns[col];
                    }
                }
                return null;
            }
        }

        public bool ReadOnly => Field.ReadOnly;

        /// <summary>
        /// Zero when there are no rows or only the dummy row, so no fixed height is imposed;
        /// scrollable grids use 1.5 times the font size, for example 18 for 12-point text.
        /// </summary>
        public double RowHeight
        {
            get
            {
                if (Rows.Count == 0 || Rows[0] is DataGridDummyRowViewModel)
                {
                    return 0;
                }
                if (IsScrollable)
                {
                    return FontSize * 1.5;
                }
                return 0;
            }
        }

        /// <summary>
        /// Null until first read and again after `ResetRowsCollection`; the next read of `Rows`
        /// rebuilds it from `Field.Rows`.
        /// </summary>
        private IList<DataGridRowViewModel> m_Rows;
        /// <summary>
        /// Lazily builds the row view models, either immediately, after the screen loads, or later
        /// on the dispatcher when fast loading is on.
        /// </summary>
        public IList<DataGridRowViewModel> Rows
        {
            get
            {
                void LoadRows()
                {
                    // Wraps `Field.Rows` so each model row gets its own view model, and keeps the
                    // wrapper in step with the model through the auto-update argument; removal
                    // from the view side is ignored.
                    m_Rows = new MvvmObservableCollection<IDataGridRow, DataGridRowViewModel>(Field.Rows,
                        (model) =>
                        {
                            // A null slot is replaced by a placeholder: a dummy row when columns
                            // are shown and the model has no rows, a loading row when columns are
                            // shown and rows exist, and a null row in non-column mode.
                            if (model == null)
                            {
                                return (ShowColumns)
                                           ? (Field.Rows.Count == 0)
                                                 ? (DataGridRowViewModel)new DataGridDummyRowViewModel(this)
                                                 : new DataGridLoadingRowViewModel(this)
                                           : new DataGridNullRowViewModel(this);
                            }
                            return new DataGridRowViewModel(this, model);
                        },
                        (viewModel) => { /* not supported */ },
                        true // auto update
                    );

                    ((INotifyCollectionChanged)m_Rows).CollectionChanged += OnRowsCollectionChanged;
                }

                // Runs once rows can be built: it fills the rows, announces `Rows` and
                // `RowHeight`, because the height depends on the first row, and reveals the grid.
                void DelayLoadRows()
                {
                    LoadRows();

                    OnPropertyChanged("Rows");
                    OnPropertyChanged("RowHeight");

                    LoadedVisibility = Visibility.Visible;
                    OnPropertyChanged("LoadedVisibility");
                }

                // Like the columns handler it detaches itself first; with fast loading it queues
                // the load at background priority, so it runs after higher-priority dispatcher
                // work such as rendering.
                void ScreenOnLoaded(object sender, LoadedEventArgs e)
                {
                    ((IScreen)sender).Loaded -= ScreenOnLoaded;
                    if (EnableFastDataGrid)
                    {
                        this.Dispatcher.BeginInvoke(new Action(DelayLoadRows), DispatcherPriority.Background);
                        return;
                    }
                    DelayLoadRows();
                }

                // A disposed screen always gets the shared empty list.
                if (Form.Screen.Disposed)
                {
                    return EmptyRows;
                }

                if (m_Rows == null)
                {
                    // The empty placeholder is an `ObservableCollection` so the view can bind to
                    // it until the real rows replace it and `Rows` is raised.
                    if (!Form.Screen.IsLoaded)
                    {
                        m_Rows = new ObservableCollection<DataGridRowViewModel>();
                        Form.Screen.Loaded -= ScreenOnLoaded;
                        Form.Screen.Loaded += ScreenOnLoaded;
                    }
                    else if (EnableFastDataGrid)
                    {
                        // Fast mode on a loaded screen also starts with an empty placeholder and
                        // defers the real build to the dispatcher, so this getter returns quickly.
                        m_Rows = new ObservableCollection<DataGridRowViewModel>();
                        this.Dispatcher.BeginInvoke(new Action(DelayLoadRows), DispatcherPriority.Background);
                    }
                    else
                    {
                        // Otherwise the rows are built synchronously on this first read.
                        LoadRows();
                    }
                }

                // In column mode an empty row set is shown as a single dummy row, so column
                // headers still have a row beneath them.
                if (ShowColumns)
                {
                    if (m_Rows?.Count == 0)
                    { 
                        // A new one-item collection is made on each such read and is not stored,
                        // so `m_Rows` stays the real, empty source that selection and paste code
                        // iterate.
                        return new ObservableCollection<DataGridRowViewModel>() {                             
                            new DataGridDummyRowViewModel(this) 
                        };
                    }
                }

                return m_Rows;
            }
        }

        /// <summary>
        /// Rows bind asynchronously exactly when data binding is enabled on the screen.
        /// </summary>
        public bool RowsBindAsync => Field.Screen.IsDataBindingEnabled;

        /// <summary>
        /// This collection tracks cells that are selected (either via Left-Click or Keyboard Selection.)
        /// </summary>
        private readonly List<DataGridCellViewModel> m_SelectedCells;
        /// <summary>
        /// Exposes the live list, not a copy; selection changes should go through `SelectCell` and
        /// `ClearSelections` so `IsSelected` flags and notifications stay in step.
        /// </summary>
        public List<DataGridCellViewModel> SelectedCells
        {
            get
            {
                return m_SelectedCells;
            }
        }

        /// <summary>
        /// Reference point for any range-based operations. 
        /// The anchor represents the starting cell when making a selection by 
        /// holding down the SHIFT key, or as a default via [ALT] + [Click].
        /// </summary>
        internal IDataGridCell SelectionAnchor { get; set; }

        /// <summary>
        /// Set only by `DoSelectCell` for a non-null cell; `DoSelectColumn` uses its column.
        /// </summary>
        private DataGridCellViewModel LastSelectedCell { get; set; }

        public Visibility ShowCaption
        {
            get
            {
                if (!Field.ShowCaption)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible; 
            }
        }

        /// <summary>
        /// Column headers appear only when the grid is in column mode and the field shows headers;
        /// in every other case the grid shows none.
        /// </summary>
        public DataGridHeadersVisibility ShowColumnHeaders 
        { 
            get 
            {
                if (!Field.ShowColumns || !Field.ShowColumnHeaders)
                {
                    return DataGridHeadersVisibility.None;
                }
                return DataGridHeadersVisibility.Column; 
            } 
        }

        public Visibility ShowNonColumnModeHeaders
        {
            get
            {
                if (!Field.ShowColumnHeaders)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible; 
            }    
        }

        public bool ShowColumns => Field.ShowColumns;

        /// <summary>
        /// Unknown or default scroll settings map to `Auto`; only the explicit always and never
        /// settings force the bar on or off.
        /// </summary>
        public ScrollBarVisibility ShowHorzScrollBar
        {
            get
            {
                switch(Field.ShowHorzScrollBar)
                {
                    case ShowScroll.SHOW_ALWAYS:
                        return ScrollBarVisibility.Visible;
                    case ShowScroll.SHOW_NEVER:
                        return ScrollBarVisibility.Hidden;
                    default:
                        return ScrollBarVisibility.Auto;
                }
            }
        }

        public Visibility ShowProgressBar
        {
            get
            {
                if (LoadedPercent >= 100)
                {
                    return Visibility.Collapsed;
                }

                if (!Field.ShowProgressBar)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public ScrollBarVisibility ShowVertScrollBar
        {
            get
            {
                // Starts at `Auto`, is forced to `Visible` while `Field.IsAdded` is false, and an
                // explicit field setting then overrides both.
                ScrollBarVisibility result = ScrollBarVisibility.Auto;
                if (!Field.IsAdded)
                {
                    result = ScrollBarVisibility.Visible;
                }

                switch(Field.ShowVertScrollBar)
                {
                    case ShowScroll.SHOW_ALWAYS:
                        result = ScrollBarVisibility.Visible;
                        break;
                    case ShowScroll.SHOW_NEVER:
                        result = ScrollBarVisibility.Hidden;
                        break;
                }

                return result;
            }
        }

        public Visibility FakeScrollBarVisibility
        {
            get
            {
                //this scroll bar is to make it appear as though unscrollable controls still have a functioning scroll bar
                //but only IF the vert scroll bar visibility does not collapse the scroll bar for scrollable data grids...
                Visibility visibility = Visibility.Visible;
                if (IsScrollable || Field.ShowVertScrollBar == ShowScroll.SHOW_NEVER)
                {
                    visibility =Visibility.Collapsed;
                }
                return visibility;
            }
        }

        /// <summary>
        /// Scrollable grids let WPF decide; non-scrollable grids hide the real bar and rely on
        /// `FakeScrollBarVisibility`.
        /// </summary>
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get
            {
                ScrollBarVisibility visibility = ScrollBarVisibility.Hidden;
                if (IsScrollable)
                {
                    visibility = ScrollBarVisibility.Auto;
                }
                return visibility;
            }
        }

        public double SortArrowHeight
        {
            get { return (FontSize * 2) / 3; }
        }

        public int SubfileHeight
        {
            get { return Field.SubfileHeight; }
        }

        public int SubfileWidth
        {
            get { return Field.SubfileWidth; }
        }

        public KeyboardNavigationMode TabNavigation
        {
            get
            {
                if (!Field.TabStop)
                {
                    return KeyboardNavigationMode.None;
                }
                return KeyboardNavigationMode.Local;
            }
        }

        /// <summary>
        /// Simple implementation to return the vertical scroll bar width via SystemParameters.
        /// 
        /// </summary>
        private double? m_VerticalScrollBarWidth = null;
        /// <summary>
        /// The system width is read once and cached unscaled; each read multiplies by the form's
        /// horizontal scale, so 17 at `ScaleX` 1.5 gives 25.5.
        /// </summary>
        public double VerticalScrollBarWidth
        {
            get
            {
                if (!m_VerticalScrollBarWidth.HasValue)
                {
                    m_VerticalScrollBarWidth = SystemParameters.VerticalScrollBarWidth;
                }
                return m_VerticalScrollBarWidth.Value * Form.ScaleX;
            }
            // An assigned value replaces the cached system width and is still scaled on every
            // read.
            set
            {
                m_VerticalScrollBarWidth = value;
            }
        }

        public double VerticalScrollBarButtonHeight
        {
            get
            {
                return SystemParameters.VerticalScrollBarButtonHeight * Form.ScaleY;
            }
        }

        /// <summary>
        /// Width left for columns after the border and, unless the vertical bar is hidden, the
        /// scroll bar; with `Width` 400, a border of 1 and a 17-wide bar that is 400 − 2 − 17 =
        /// 381.
        /// </summary>
        public double ViewportWidth
        {
            get {
                var viewportWidth = Width - (BorderWidth * 2);
                if (ShowVertScrollBar != ScrollBarVisibility.Hidden)
                {
                   viewportWidth -= VerticalScrollBarWidth;
                }
                // Clamped at zero, which `AutoFitColumnSizes` treats as "not laid out yet" and
                // skips.
                return Math.Max(0, viewportWidth);
            }
        }

        /// <summary>
        /// Any real width change refits the columns, since `ViewportWidth` depends on it.
        /// </summary>
        public override double Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                if (value != Width)
                {
                    base.Width = value;
                    AutoFitColumnSizes();
                }
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Translates field property names into the view-model properties that derive from them,
        /// and resets or refits the rows and columns where a change affects their contents or
        /// widths.
        /// </summary>
        protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.OnFieldPropertyChanged(sender, e);
            if (e.PropertyName == "ErrorMessage") {
                OnPropertyChanged("ErrorVisibility");
            }
            if (e.PropertyName == "UseHostColors") {
                OnPropertyChanged("HeadingForeColor");
                OnPropertyChanged("HeadingBackColor");
            }
            if (e.PropertyName == "ShowColumns") {
                OnPropertyChanged("ShowColumnHeaders");
                OnPropertyChanged("FakeScrollBarVisibility");
            }
            if (e.PropertyName == "ShowColumnHeaders") {
                OnPropertyChanged("ShowColumnHeaders");
                OnPropertyChanged("ShowNonColumnModeHeaders");
                OnPropertyChanged("HeaderRowsHeight");
            }
            // These changes alter how rows are built or rendered, so the row wrapper is thrown
            // away and rebuilt on the next read of `Rows`.
            if (e.PropertyName == "FontUnderline" || e.PropertyName == "ShowColumns" || e.PropertyName == "UseHostColors" || e.PropertyName == "XmlData") {
                ResetRowsCollection();
                OnPropertyChanged("Rows");
            }
            // Scroll bar and column-mode changes alter `ViewportWidth` or whether fitting applies,
            // so the widths are computed again.
            if (e.PropertyName == "AutoFitColumns" || e.PropertyName == "ShowColumns" || e.PropertyName == "ShowVertScrollBar") {
                AutoFitColumnSizes();
                OnPropertyChanged("Columns");
            }
            if (e.PropertyName == "ShowVertScrollBar") {
                OnPropertyChanged("FakeScrollBarVisibility");
            }
            // Only the change that reaches 100 percent is forwarded, which is the point where
            // `ShowProgressBar` becomes collapsed.
            if (e.PropertyName == "LoadedPercent" && LoadedPercent >= 100) {
                OnPropertyChanged("ShowProgressBar");
            }
        }

        /// <summary>
        /// After the base rescales, every size derived from `Form.ScaleX`, `Form.ScaleY` or the
        /// scaled font is announced again, and the columns are refit for the new pixel widths.
        /// </summary>
        public override void ScaleControl()
        {
            base.ScaleControl();
            OnPropertyChanged("FontSize");
            OnPropertyChanged("MenuFontSize");
            OnPropertyChanged("RowHeight");
            OnPropertyChanged("SortArrowHeight");
            OnPropertyChanged("VerticalScrollBarWidth");
            OnPropertyChanged("VerticalScrollBarButtonHeight");
            AutoFitColumnSizes();
        }

        #region Events

        #region Events - Copy
        public bool CanCopy
        {
            get { return m_SelectedCells.Count > 0; }
        }

        /// <summary>
        /// Copies the contents of this row to the clipboard.
        /// </summary>
        public void DoCopy()
        {
            // Sorting first puts the selection in row order, then column order, whatever order the
            // cells were clicked in.
            SortSelectedCells();

            var builder = new StringBuilder();
            // Tracks the previous cell's row, compared by reference, to choose between a tab and a
            // newline separator.
            DataGridRowViewModel lastRow = null;
            foreach (DataGridCellViewModel cellViewModel in m_SelectedCells)
            {
                if (lastRow != null)
                {
                    // For cells A and B in row 0 and C in row 1 the clipboard text becomes
                    // "A\tB\nC", with no trailing separator.
                    builder.Append((lastRow != cellViewModel.Row) ? "\n" : "\t");
                }
                builder.Append(cellViewModel.Text);
                lastRow = cellViewModel.Row;
            }

            Clipboard.SetText(builder.ToString());
        }

        /// <summary>
        /// Copies before clearing, so the clipboard receives the original texts.
        /// </summary>
        public void DoCut()
        {
            DoCopy();
            DoDelete();
        }

        /// <summary>
        /// Deletes the contents of the listed in the selected range. Honors ReadOnly setting.
        /// </summary>
        public void DoDelete()
        {
            // Read-only cells keep their text; every other selected cell is set to an empty
            // string.
            foreach (DataGridCellViewModel cell in m_SelectedCells)
            {
                if (cell != null && !cell.ReadOnly)
                {
                    cell.Text = string.Empty;
                }
            }
        }
        #endregion

        #region Events - Paste
        /// <summary>
        /// Pasting needs an active cell and readable clipboard text; text without a tab or newline,
        /// that is a single value, is allowed only while cells are selected.
        /// </summary>
        public bool CanPaste
        {
            get
            {
                if (ActiveCell == null)
                {
                    return false;
                }

                string clipboard;
                if (!Clipboard.TryGetText(out clipboard))
                {
                    return false;
                }

                if (clipboard.IndexOfAny("\n\t".ToCharArray()) < 0)
                {
                    if (!IsSelectingCells)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Pastes the clipboard contents into the cell range. Honors ReadOnly.
        /// </summary>
        public void DoPaste()
        {
            //Ensures that we paste starting at the beginning of the selected range.
            if (m_SelectedCells.Count > 0)
            {
                // Sorting makes the first list entry the top-left selected cell.
                SortSelectedCells();
                ActiveCell = m_SelectedCells[0].Model;
            }

            // In column mode the active cell must belong to a column, since the starting column
            // comes from its column index.
            if (ShowColumns)
            {
                if (ActiveCell?.ColumnPtr == null)
                {
                    return;
                }
            }

            int row = ActiveCell.RowIndex;
            // Column mode starts from the column index; otherwise from the cell's position within
            // its row.
            int startCol = (ShowColumns ? ActiveCell.ColumnPtr.Index : ActiveCell.CellIndex);
            int col = startCol;

            string text = Clipboard.GetText();
            // Walks the text one value at a time, moving right on a tab and down on a line break;
            // for example "1\t2\r\n3" pasted at row 5, column 2 writes "1" to (5,2), "2" to (5,3)
            // and "3" to (6,2).
            for (int i = 0; i < text.Length;)
            {
                // The value runs up to the next tab, carriage return or line feed, or to the end
                // of the text.
                int next = text.IndexOfAny("\t\r\n".ToCharArray(), i);
                if (next < 0)
                {
                    next = text.Length;
                }
                string cell = text.Substring(i, next - i);

                // Values that fall outside the existing rows or cells are dropped, but parsing
                // continues, so later values still land where they fit.
                if (row < Rows.Count)
                {
                    DataGridRowViewModel rowViewModel = Rows[row];
                    if (col < rowViewModel?.Cells.Count)
                    {
                        DataGridCellViewModel cellViewModel = rowViewModel.Cells[col];
                        if (cellViewModel != null && !cellViewModel.ReadOnly)
                        {
                            try
                            {
                                // Values longer than the cell are cut to its length, for example
                                // "ABCDEF" into a 4-character cell becomes "ABCD".
                                if (cell.Length > cellViewModel.Length)
                                {
                                    cell = cell.Substring(0, cellViewModel.Length);
                                }
                                cellViewModel.Text = cell;
                            }
                            catch (Exception exception) when (exception.GetType().FullName == "ixrinia.ApplicationContext.FieldTextInvalidException") // 019's type, named as 038 builds before 019
                            {
                                //prevent app crashing - Incoming Clipboard data maybe larger than the max field size
                            }
                        }
                    }
                }

                // The last value has been handled, so nothing remains to parse.
                if (next >= text.Length)
                {
                    break;
                }
                if (text[next] == '\t')
                {
                    col++;
                }
                else
                {
                    // A "\r\n" pair counts as one line break, so Windows line endings do not skip
                    // a row.
                    if (next < text.Length - 1 && text[next] == '\r' && text[next + 1] == '\n')
                    {
                        next++;
                    }

                    // Each line break starts the next row back at the starting column.
                    row++;
                    col = startCol;
                }

                // With a trailing newline, as in "1\n", this moves `i` to the end of the text and
                // the loop stops without writing an empty value.
                i = next + 1;
            }
        }
        #endregion

        #region Events - Select
        /// <summary>
        /// Select-all is always enabled.
        /// </summary>
        public bool CanSelectAll()
        {
            return true;
        }

        /// <summary>
        /// Adds every cell of every loaded row to the selection; null rows are skipped.
        /// </summary>
        public void DoSelectAll()
        {
            foreach (DataGridRowViewModel row in m_Rows)
            {
                if (row == null) continue;
                foreach (DataGridCellViewModel cell in row.Cells)
                {
                    SelectCell(cell);
                }
            }
        }

        /// <summary>
        /// A null cell with nothing selected does nothing; a null cell with a selection clears it
        /// through `SelectCell`.
        /// </summary>
        public void DoSelectCell(DataGridCellViewModel cell)
        {
            if (cell == null && SelectedCells.Count == 0)
            {
                return;
            }

            SelectCell(cell);

            // A real cell is added to the existing selection, not swapped in for it, remembered
            // for column selection, and made the active cell.
            if (cell != null)
            {
                LastSelectedCell = cell;
                SetActiveCellCommand?.Execute(cell);
            }
        }

        /// <summary>
        /// Selects the rectangle between the selection anchor and the given cell, adding to
        /// whatever is already selected.
        /// </summary>
        public void DoSelectRange(DataGridCellViewModel cell)
        {
            if (cell == null) return;
            // Without an anchor the active cell becomes the anchor; with neither, nothing is
            // selected.
            if (SelectionAnchor == null)
            {
                if (ActiveCell != null)
                {
                    SelectionAnchor = ActiveCell;
                }
                else
                {
                    return;
                }
            }

            // Calculate starting and ending rows.
            int minRow = Math.Min(cell.Row.GridRow, SelectionAnchor.RowIndex);
            // For an anchor at (row 2, column 1) and a cell at (row 4, column 3) the rectangle
            // spans rows 2–4 and columns 1–3, nine cells.
            int maxRow = Math.Max(cell.Row.GridRow, SelectionAnchor.RowIndex);
            // An anchor with no column narrows the range to the target cell's column alone.
            int minCol = (SelectionAnchor.ColumnPtr != null) ? Math.Min(cell.GridColumn, SelectionAnchor.ColumnPtr.Index) : cell.GridColumn;
            int maxCol = (SelectionAnchor.ColumnPtr != null) ? Math.Max(cell.GridColumn, SelectionAnchor.ColumnPtr.Index) : cell.GridColumn;
            // The loop stops at the first row index outside the loaded rows.
            for (int idx = minRow; (idx <= maxRow) && (idx >= 0) && (idx < m_Rows.Count); idx++)
            {
                DataGridRowViewModel row = m_Rows[idx];
                if (row == null) continue;
                // Calculate starting and ending columns on the selected rows.
                foreach (DataGridCellViewModel rowCell in row.Cells.Where(c => null != c))
                {
                    int colIndex = rowCell.GridColumn;
                    if (colIndex >= minCol && colIndex <= maxCol)
                    {
                        SelectCell(rowCell);
                    }
                }
            }
            // Only the active cell moves; the anchor stays, so the next shift-click or shift-arrow
            // still measures from the same corner.
            ActiveCell = cell.Model;
        }

        /// <summary>
        /// Extends the selection by one visible cell in the given direction, from the active cell
        /// back to the unchanged anchor.
        /// </summary>
        public void DoSelectTowards(FocusNavigationDirection direction)
        {
            if (!ShowColumns)
            {
                return;
            }

            if (ActiveCell == null)
            {
                return;
            }

            // The step starts from the active cell, which `DoSelectRange` moved on the previous
            // call, so repeated steps keep advancing.
            int rowIdx = ActiveCell.RowIndex;
            int colIdx = ActiveCell.ColumnPtr.Index;
            DataGridRowViewModel rowModel;
            DataGridCellViewModel cell;
            // Hidden cells are stepped over; reaching the grid edge or a null row or cell ends the
            // call without changing the selection.
            do
            {
                switch(direction) {
                    case FocusNavigationDirection.Left:
                        colIdx -= 1;
                        break;

                    case FocusNavigationDirection.Right:
                        colIdx += 1;
                        break;

                    case FocusNavigationDirection.Up:
                        rowIdx -= 1;
                        break;

                    case FocusNavigationDirection.Down:
                        rowIdx += 1;
                        break;
                }

                if (rowIdx < 0 || rowIdx >= Rows.Count)
                {
                    return;
                }

                rowModel = Rows[rowIdx];
                if (rowModel == null)
                {
                    return;
                }

                if (colIdx < 0 || colIdx >= rowModel.Cells.Count)
                {
                    return;
                }

                cell = rowModel.Cells[colIdx];
                if (cell == null)
                {
                    return;
                }
            } while (cell.Visible != Visibility.Visible);

            // The old selection is cleared and the rectangle from the anchor to the new cell is
            // selected again, so the selection can shrink as well as grow.
            ClearSelections();
            DoSelectRange(Rows[rowIdx]?.Cells[colIdx]);
        }

        /// <summary>
        /// Column selection is offered only in column mode.
        /// </summary>
        public bool CanSelectColumn ()  {
            return ShowColumns;
        }
        
        /// <summary>
        /// Selects every cell in the same grid column as the most recently clicked cell; nothing
        /// happens if no cell has been clicked yet.
        /// </summary>
        public void DoSelectColumn()
        {
            if (LastSelectedCell != null)
            {
                foreach (DataGridRowViewModel row in m_Rows)
                {
                    if (row == null) continue;
                    foreach (DataGridCellViewModel cell in row.Cells.Where(c => null != c))
                    {
                        if (cell.GridColumn == LastSelectedCell.GridColumn)
                        {
                            SelectCell(cell);
                        }
                    }
                }
            }
        }
        #endregion

        #region Events - SetActiveCell
        /// <summary>
        /// A null cell clears the active cell on the field.
        /// </summary>
        public void DoSetActiveCell(DataGridCellViewModel cell)
        {
            ActiveCell = cell?.Model;
        }
        #endregion

        #region Events - SortColumn
        /// <summary>
        /// Sorting is available only while the grid is enabled.
        /// </summary>
        public bool CanSortColumn {
            get {
                return Enabled;
            }
        }
        /// <summary>
        /// Columns that do not allow sorting, and grids outside column mode, ignore sort requests.
        /// </summary>
        public void DoSortColumn(DataGridColumnViewModel column)
        {
            if (column == null || !column.AllowSort || !ShowColumns)
            {
                return;
            }

            // The wait cursor is shown for the whole sort and rebuild.
            using(new ixrinia.Utilities.UI.WaitCursor())
            {
                Field.SortColumn(column.Index, -1);
                // The field has reordered its rows, so the row wrapper is discarded and rebuilt
                // from the new order on the next read.
                ResetRowsCollection();
                OnPropertyChanged("Columns");
                OnPropertyChanged("Rows");
                // The sort event fires only after the new order has been announced.
                OnSort.Execute(column);
            }
        }
        #endregion

        #region Events - ApplyOption
        public bool CanApplyOption() {
            return Enabled;
        }
        /// <summary>
        /// Sends the chosen option to the field, then writes it into the grid's cells unless the
        /// field rejected it.
        /// </summary>
        public void DoApplyOption(ValueDescription parameter)
        {
            // No parameter, or a parameter with an empty value, falls back to the field's default
            // option, which is the case for the default menu item.
            string option = parameter?.Value;
            if (string.IsNullOrEmpty(option))
            {
                option = Field.DefaultOption;
            }
            var result = Field.SelectOption(option);

            // A reject, or a request to re-enable auto enter, stops here before any cell is
            // changed.
            if (TriggerResult.Reject == result || TriggerResult.ReenableAutoEnter == result)
            {
                return;
            }

            // Selected cells are tried first; whenever that returns false, whether nothing matched
            // or a cell reported an error, the first-editable-cell pass runs, and submission
            // happens only if either pass succeeds.
            if (!ApplyOptionToAllSelectedCells(option) && !ApplyOptionToFirstEditableCells(option))
            {
                return;
            }

            Field.OnOptionSubmit();
        }
        #endregion

        #region Events - AutoEnter
        public bool CanAutoEnter()
        {
            return Enabled;
        }

        /// <summary>
        /// Submits the screen as if the submit key were pressed, without naming this field.
        /// </summary>
        public void DoAutoEnter()
        {
            Field.Screen.SubmitEvent(HostKey.SubmitKey);
        }
        #endregion

        /// <summary>
        /// Paging is delegated to the screen as a page-up key event tied to this field.
        /// </summary>
        public void DoPageUp()
        {
            Form.Screen.SubmitEvent(Field, HostKey.PageUpKey);
        }

        public void DoPageDown()
        {
            Form.Screen.SubmitEvent(Field, HostKey.PageDownKey);
        }

        /// <summary>
        /// Down buttons subtract one and up buttons add one through the same helper.
        /// </summary>
        public void DoDownClick(DataGridCellViewModel cell)
        {
            IncrementDecrementCell(cell, -1);
        }

        public void DoUpClick(DataGridCellViewModel cell)
        {
            IncrementDecrementCell(cell, 1);
        }

        private void IncrementDecrementCell(DataGridCellViewModel cell, int delta)
        {
            int value;
            // Read-only cells and text that is not an integer are left untouched.
            if (cell.ReadOnly || !int.TryParse(cell.Text, out value))
            {
                return;
            }

            value += delta;
            // Values never go below zero: "0" decremented stays "0", and "7" incremented becomes
            // "8".
            value = Math.Max(0, value);
            cell.Text = String.Format("{0}", value);
        }

        /// <summary>
        /// Toggles the details between visible and collapsed and raises both properties that depend
        /// on it.
        /// </summary>
        public void DoShowErrorDetails()
        {
            ErrorDetailsVisibility = (ErrorDetailsVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
            OnPropertyChanged("ErrorDetailsVisibility");
            OnPropertyChanged("ErrorDetailsLinkText");
        }
        #endregion
        #region Option Selection

        /// <summary>
        /// Applies a given option string to all cells selected within the grid.
        /// </summary>
        public bool ApplyOptionToAllSelectedCells(string option)
        {
            
            // True only if at least one cell received the option; the first cell that reports an
            // error ends the pass with false, and changes to earlier cells stay.
            var success = false;
            if (Rows == null)
            {
                return false;
            }

            // do selected rows or option column (independent of cell selection.)
            foreach (DataGridRowViewModel row in Rows)
            {
                // ignore deleted/null rows
                if (row?.Cells == null) continue;

                // With an option column, the option goes into that column for each row that holds
                // a selected cell or the active cell, regardless of which column was selected.
                if (Field?.OptionColumnObject != null)
                {
                    // do selected rows only (*the mode that 'ENTER'ED rows are selected/marked)
                    if (row.Cells.Count(c => c?.IsSelected == true || c?.Model == ActiveCell) == 0)
                    {
                        // prefer selected rows, but revert to active row/cell if none selected by search (ENTER'ED rows are 'selected')
                        continue;
                    }
                    // find option column cell
                    var optionCell = row.Cells.FirstOrDefault(c => c?.Model?.ColumnPtr == Field.OptionColumnObject);
                    // If the row has no cell for the option column, the row falls through to the
                    // selected-cell loop below.
                    if (optionCell?.Model != null)
                    {
                        // A read-only option cell skips the row entirely, without trying its
                        // selected cells.
                        if (optionCell.ReadOnly)
                        {
                            continue; // ignore for now
                        }
                        // override the single option
                        if (!ApplyOption(optionCell, option))
                        {
                            return false;
                        }
                        success = true;
                        continue;
                    }
                }

                // fall through to any 'selected' cell
                foreach (DataGridCellViewModel cell in row.Cells)
                {
                    // Only selected cells that are visible, editable and backed by a model receive
                    // the option.
                    if (cell?.Model == null || cell.ReadOnly || cell.Visible != Visibility.Visible || !cell.IsSelected)
                    {
                        continue;
                    }
                    if (!ApplyOption(cell, option))
                    {
                        return false;
                    }
                    success = true;
                }
            }
            
            return success;
        }

        /// <summary>
        /// Applies an option to the first editable (non-readonly) cell of each row
        /// within the range of rows spanned by the selected cells. Without selected
        /// cells the row of the active cell is used, or all rows if there is no
        /// active cell.
        /// Returns true if the option was applied successfully to any cell, or if
        /// no editable cells were found in those rows.
        /// </summary>
        public bool ApplyOptionToFirstEditableCells(string option)
        {
            // `int.MinValue` marks "no row found yet"; it is replaced by the smallest and largest
            // grid rows among the selected cells, for example 3 and 7 for cells in rows 3, 7 and
            // 5.
            var firstRowWithEditableCell = int.MinValue;
            var lastRowWithEditableCell = int.MinValue;
            // Without a selection, the active cell's row alone is used.
            if (m_SelectedCells.Count == 0)
            {
                if (ActiveCell != null)
                {
                    // NB not required, but avoids all rows being scanned
                    firstRowWithEditableCell = lastRowWithEditableCell = ActiveCell.RowIndex;
                }
            }
            foreach (var selectedCell in m_SelectedCells)
            {
                if (firstRowWithEditableCell == int.MinValue)
                {
                    firstRowWithEditableCell = selectedCell.Row.GridRow;
                    lastRowWithEditableCell = selectedCell.Row.GridRow;
                }
                else
                {
                    if (firstRowWithEditableCell > selectedCell.Row.GridRow)
                    {
                        firstRowWithEditableCell = selectedCell.Row.GridRow;
                    }

                    if (lastRowWithEditableCell < selectedCell.Row.GridRow)
                    {
                        lastRowWithEditableCell = selectedCell.Row.GridRow;
                    }
                }
            }
            // Any bound still unset widens to the whole grid, from row 0 to the last loaded row.
            if (firstRowWithEditableCell == int.MinValue)
            {
                firstRowWithEditableCell = 0;
            }
            if (lastRowWithEditableCell == int.MinValue)
            {
                lastRowWithEditableCell = m_Rows.Count - 1;
            }
            
            var success = false;
            var editedACell = false;
            // Both ends are clamped to the loaded rows, so a stale index cannot go out of range.
            for (var idx = Math.Max(firstRowWithEditableCell, 0);
                idx <= Math.Min(lastRowWithEditableCell, m_Rows.Count - 1); 
                idx++)
            {
                // The first cell that is not read-only receives the option; null rows and null
                // cells are passed over.
                var cell = m_Rows[idx]?.Cells
                    .FirstOrDefault(x => x?.ReadOnly == false);
                if (cell == null)
                {
                    // no editable cell in this row
                    continue;
                }
                editedACell = true;
                if (ApplyOption(cell, option))
                {
                    success = true;
                }
            }
            // A range with no editable cell counts as success, so `DoApplyOption` still submits.
            if (!editedACell)
            {
                //if no editable cells existed within selected range, return True.
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Writes the option as the cell text and deselects the cell; success means the cell
        /// reports no error after the write.
        /// </summary>
        public bool ApplyOption(DataGridCellViewModel cell, string option)
        {
            cell.Text = option;
            cell.IsSelected = false;
            return String.IsNullOrEmpty(cell.Error);
        }
        #endregion

        #region Column utilities

        /// <summary>
        /// Linear search comparing each column's model with `Equals`; returns null when no column
        /// matches.
        /// </summary>
        public DataGridColumnViewModel Find(IDataGridColumn column)
        {
            foreach (DataGridColumnViewModel vm in Columns)
            {
                if (vm.Model.Equals(column))
                {
                    return vm;
                }
            }

            return null;
        }
        #endregion

        #region Event Firing

        /// <summary>
        /// The begin-edit event fires only if the field has a handler for it.
        /// </summary>
        public void FireOnBeginEdit()
        {
            if (!string.IsNullOrEmpty(Field.OnBeginEdit))
            {
               TriggerEvent("OnBeginEdit", Field.OnBeginEdit);
            }
        }

        /// <summary>
        /// Clicking makes this grid the form's active control, then reports the click to the field
        /// as a column header, a row, or neither, depending on the parameter's type.
        /// </summary>
        public void FireOnClick(object parameter)
        {
            Form.ActiveControl = this;

            DataGridColumnViewModel column = parameter as DataGridColumnViewModel;
            if (column != null)
            {
                Field.Click(column.Model);
                return;
            }

            DataGridRowViewModel row = parameter as DataGridRowViewModel;
            if (row != null)
            {
                Field.Click(row.Model);
                return;
            }

            Field.Click(null);
        }

        /// <summary>
        /// Nothing runs unless a double-click handler is set; the field's row and column indexes
        /// are changed only for the duration of the handler.
        /// </summary>
        public void FireOnDblClick(object parameter)
        {
            if (!string.IsNullOrEmpty(Field.OnDblClick))
            {
                // The current position is saved so the handler sees header coordinates while the
                // grid's real position is restored afterwards.
                int savedRow = Field.RowIndex;
                int savedCol = Field.ColIndex;
            
                DataGridColumnViewModel column = parameter as DataGridColumnViewModel;
                if (column != null)
                {
                    // A header double-click reports an out-of-range row together with the header's
                    // column index.
                    Field.RowIndex = -999; // deliberately out of range (host engine's don't care)
                    Field.ColIndex = column.Index;
                }
                
                TriggerEvent("OnDblClick", Field.OnDblClick);
           
                // restore original row/col 
                Field.RowIndex = savedRow;
                Field.ColIndex = savedCol;
            }
        }

        /// <summary>
        /// Stores the dropped file names on the field before the drop event fires, so the handler
        /// can read them.
        /// </summary>
        void FireOnDrop(object parameter)
        {
            // Dropped data from outside the app
            string[] fileNames = parameter as string[];
            // Any parameter other than a string array empties the existing dropped-file list, so
            // stale names from an earlier drop are not seen.
            if (fileNames != null)
            {
                Field.DroppedFiles = new ixrinia.Objects.Collection(fileNames);
            }
            else
            {
                Field.DroppedFiles.Clear();
            }
            TriggerEvent("OnDrop", Field.OnDrop);
        }
        #endregion
        #region Build Menu

        /// <summary>
        /// Builds the context menu: option entries first, then a separator, the clipboard commands,
        /// another separator, and the selection commands.
        /// </summary>
        private List<MenuItemViewModel> BuildContextMenu()
        {
            // Cut, copy, paste and delete use the WPF routed application commands, while the
            // selection entries use this view model's own commands.
            var viewmodels = new List<MenuItemViewModel>
            {
                new SeparatorViewModel(), 
                new MenuItemViewModel
                {
                    Name = "miCut", Text = UIStrings.MenuCut,
                    Command = System.Windows.Input.ApplicationCommands.Cut, // ApplicationCommands work!
                    IconSource = "{lookCutImage}"
                }, 
                new MenuItemViewModel
                {
                    Name = "miCopy", Text = UIStrings.MenuCopy,
                    Command = System.Windows.Input.ApplicationCommands.Copy, // ApplicationCommands work!
                    IconSource = "{lookCopyImage}"
                },
                new MenuItemViewModel
                {
                    Name = "miPaste", Text = UIStrings.MenuPaste,
                    Command = System.Windows.Input.ApplicationCommands.Paste, // ApplicationCommands work!
                    IconSource = "{lookPasteImage}"
                },
                new MenuItemViewModel
                {
                    Name = "miDelete", Text = UIStrings.MenuDelete,
                    Command = System.Windows.Input.ApplicationCommands.Delete, // ApplicationCommands work!
                    IconSource = "{lookDeleteImage}"
                },
                new SeparatorViewModel(), 
                new MenuItemViewModel
                {
                    Name = "miSelectColumn", Text = UIStrings.MenuSelectColumn,
                    Command = SelectColumnCommand, IconSource = "{lookSelectColumnImage}"
                },
                new MenuItemViewModel
                {
                    Name = "miSelectAll", Text = UIStrings.MenuSelectAll,
                    Command = SelectAllCommand, IconSource = "{lookSelectAllImage}"
                }
            };

            // With no options on the field, one entry for the default option goes to the top with
            // a null parameter, which `DoApplyOption` treats as "use the default option".
            if (Options.Count == 0)
            {
                var item = new MenuItemViewModel
                {
                    Text = Field.DefaultOption,
                    InputGestureText = Field.DefaultOptionDescription,
                    Command = ApplyOptionCommand,
                    CommandParameter = null
                };
                viewmodels.Insert(0, item);
            }
            else
            {
                // The running index inserts the options in their original order ahead of the fixed
                // items.
                int index = 0;
                foreach (var option in Options)
                {
                    var item = new MenuItemViewModel
                    {
                        Text = option.Description,
                        InputGestureText = option.Value,
                        Command = ApplyOptionCommand,
                        CommandParameter = option
                    };
                    viewmodels.Insert(index++, item);
                }
            }

            return viewmodels;
        }
        #endregion
        #region Selection

        /// <summary>
        /// A null cell clears the selection and the anchor, and makes the first previously selected
        /// cell the active one.
        /// </summary>
        public void SelectCell(DataGridCellViewModel cell)
        {
            if (cell == null)
            {
                DataGridCellViewModel activeCell = m_SelectedCells.FirstOrDefault();
                ClearSelections();
                SelectionAnchor = null;
                if (activeCell != null)
                {
                    ActiveCell = activeCell.Model;
                }
                return;
            }

            // The flag is set even if the cell is already in the list, while the list itself never
            // holds duplicates.
            cell.IsSelected = true;
            if (!m_SelectedCells.Contains(cell))
            {
                m_SelectedCells.Add(cell);

                // `IsSelectingCells` changes only when the count goes from zero to one, so only
                // that addition raises it.
                if (m_SelectedCells.Count == 1)
                {
                    OnPropertyChanged("IsSelectingCells");
                }
            }
        }

        /// <summary>
        /// Clears each cell's flag, empties the list and raises `IsSelectingCells` once; an empty
        /// selection raises nothing, and the anchor is kept.
        /// </summary>
        public void ClearSelections()
        {
            if (m_SelectedCells.Count > 0)
            {
                foreach (DataGridCellViewModel cell in m_SelectedCells)
                {
                    cell.IsSelected = false;
                }
                m_SelectedCells.Clear();
                OnPropertyChanged("IsSelectingCells");
            }
        }
        #endregion
        #region ScrollToEOF

        /// <summary>
        /// Only paged, scrollable grids pass requests for more rows on to the field; other grids
        /// ignore them.
        /// </summary>
        public void RequestMoreData(int rowIndex)
        {
            if (!Field.IsPaged || !Field.IsScrollable)
            {
                return;
            }

            Field.RequestMoreData(rowIndex);
        }

        #endregion
        #region Rows and Columns utilities

        /// <summary>
        /// Sets every visible column's pixel width from its character width, stretching the columns
        /// to fill the viewport when auto fit is on, then sets the padding and moves aligned
        /// controls.
        /// </summary>
        private void AutoFitColumnSizes()
        {
            // Nothing is done while a caller has marked the columns as being adjusted.
            if (AdjustingColumnSizes || Columns == null)
            {
                return;
            }

            if (ViewportWidth == 0)
            {
                // Workaround: Contrary to how DataGrids manage layout, I don't know a way to
                // distribute the column sizes without an absolute, 1:1 ViewportWidth set AND a
                // big problem is that determining the extra space available to distribute is
                // circular -- (may be a different definition of "viewport" with loading columns.)
                // Can move the column spacing distribution out of an update cycle. YMMV
                return;
            }

            // Character widths can only be converted with a classic layout, whose average
            // character width `WidthCharsToWidth` needs.
            var layout = Field.Layout as IClassicFieldLayout;
            if (layout == null)
            {
                // Not needed because extended layouts and/or columns use a 1:1 translation of
                // cell positioning from the host form. If this ever changes, this will need to
                // be accounted for explicitly.
                return;
            }

            // Sums the natural pixel widths of the visible columns and remembers the last one,
            // which later takes the leftover space.
            int numVisibleColumns = 0;
            var totalCharsWidth = 0.0;
            DataGridColumnViewModel lastColumnViewModel = null;
            foreach (DataGridColumnViewModel column in Columns)
            {
                if (column.Model.Visible)
                {
                    ++numVisibleColumns;
                    totalCharsWidth += WidthCharsToWidth(column.Model.WidthChars);
                    lastColumnViewModel = column;
                }
            }

            double scale = 1;
            double paddingPerColumn = 0.0;

            // Stretching and padding apply only in column mode with auto fit on and at least one
            // visible column; otherwise the scale stays 1 and the padding 0.
            if (numVisibleColumns > 0 && ShowColumns && AutoFitColumns)
            {
                // The scale is never below 1, so columns wider than the viewport keep their
                // natural width and scroll instead of shrinking.
                scale = Math.Max(1.0, (ViewportWidth) / totalCharsWidth);

                double extraWidthToSpday = Math.Max(0.0, (ViewportWidth) - totalCharsWidth);
                // Padding is half the spare width per column, capped at 5; with 131 spare pixels
                // over 2 columns that is min(5, 32.75) = 5.
                paddingPerColumn = Math.Min(5.0, extraWidthToSpday / numVisibleColumns / 2.0);
            }

            // With a 381-wide viewport and natural widths of 100 and 150, the scale is 1.524: the
            // first column gets floor(152.4) = 152 and the last gets the remaining 229.
            var remainingWidth = (ViewportWidth);
            foreach (DataGridColumnViewModel column in Columns)
            {
                if (column.Model.Visible)
                {
                    double calculatedWidth = WidthCharsToWidth(column.Model.WidthChars);

                    // Flooring keeps widths whole, and the last column absorbs the rounding loss.
                    column.Width = Math.Floor(calculatedWidth * scale);

                    // honor last column for remainder to eliminate unused horizontal space.
                    if (scale > 1.0)
                    {
                        // When stretching, the last visible column takes whatever width is left,
                        // so the columns fill the viewport exactly.
                        if (column == lastColumnViewModel)
                        {
                            column.Width = remainingWidth;
                        }
                        else
                        {
                            remainingWidth -= column.Width;
                        }
                    }
                    // Padding may not exceed half of the extra width any column received, so it
                    // never eats into a column's natural width.
                    double excessAllocatedSpace = column.Width - calculatedWidth;
                    paddingPerColumn = Math.Min(paddingPerColumn, excessAllocatedSpace / 2.0);
                }
            }

            // Negative padding, which flooring at a scale of 1 can produce, is clamped to zero.
            paddingPerColumn = Math.Max(0, paddingPerColumn);
            // Setting `ColumnPadding` also updates `CellPadding`, and aligned controls are moved
            // last, once the final widths are known.
            ColumnPadding = new Thickness(paddingPerColumn, 0, paddingPerColumn, 0);
            RepositionAlignedControls();
        }

        /// <summary>
        /// Sorts the selection in place by grid row, then by grid column.
        /// </summary>
        void SortSelectedCells()
        {
            // Put the cells in order.
            m_SelectedCells.Sort((cell1, cell2) =>
            {
                int cell1RowIndex = cell1.Row.GridRow;
                int cell2RowIndex = cell2.Row.GridRow;
                if (cell1RowIndex == cell2RowIndex)
                {
                    if (cell1.GridColumn >= cell2.GridColumn)
                    {
                        return 1;
                    }
                    return -1;
                }
                if (cell1RowIndex >= cell2RowIndex)
                {
                    return 1;
                }
                return -1;
            });
        }

        /// <summary>
        /// Detaches the change handler from the old row collection and drops it, so the next read
        /// of `Rows` rebuilds from the field's current rows.
        /// </summary>
        void ResetRowsCollection()
        {
            var observableCollection = m_Rows as INotifyCollectionChanged;
            if (observableCollection != null)
            {
                observableCollection.CollectionChanged -= OnRowsCollectionChanged;
            }
            m_Rows = null;
        }

        /// <summary>
        /// Converts a width in characters to pixels as (characters × average character width + 6) ×
        /// `ScaleX`; 10 characters at width 7 and scale 1.5 give (70 + 6) × 1.5 = 114.
        /// </summary>
        internal double WidthCharsToWidth(double widthChars)
        {
            // apply unscaled pixels + scaled pixels (to compensate inter-cell pad contribution)
            var layout = Field.Layout as IClassicFieldLayout;
            if (layout == null)
            {
                throw new Exception("Not classic layout");
            }
            return ((widthChars * layout.FontCharAvgWidth) + 6) * Form.ScaleX;
        }

        /// <summary>
        /// Reverses `WidthCharsToWidth`: 114 at scale 1.5 is 76 unscaled, and (76 − 6) / 7 = 10
        /// characters; it throws outside a classic layout.
        /// </summary>
        internal double WidthToWidthChars(double width)
        {
            var layout = Field.Layout as IClassicFieldLayout;
            if (layout == null)
            {
                throw new Exception("Not classic layout");
            }
            width /= Form.ScaleX; // Take out scaling compensation
            return (width - 6) / layout.FontCharAvgWidth;
        }
        #endregion

        #region Column Alignment utilities

        /// <summary>
        /// Attaches each control on the form whose align-to-column property names a column of this
        /// grid to that column, so it can be moved with it.
        /// </summary>
        public void AssociateAlignedControlsWithColumns()
        {
            if (!ShowColumns)
            {
                return;
            }
            foreach (ControlViewModel controlViewModel in Form.ControlViewModels)
            {
                var field = controlViewModel.Field;
                object property = null;
                // Controls without a field, or without the property, are passed over.
                if (field != null &&
                    ixrinia.Objects.ObjectMetaInfo.TryGetProperty(field, FieldPropertyCodes.FLD_ALIGN_TO_COLUMN, out property))
                {
                    string alignToColumn = property as string;
                    if (alignToColumn != null && !string.IsNullOrWhiteSpace(alignToColumn))
                    {
                        // Names are matched exactly; a name with no matching column is ignored.
                        DataGridColumnViewModel columnViewModel = Columns.FirstOrDefault(c => c.Name == alignToColumn);
                        if (columnViewModel != null)
                        {
                            columnViewModel.AddAlignedControl(controlViewModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places each control aligned to a visible column inside that column's horizontal span,
        /// taking the scroll offset into account, and clips it to the grid's width.
        /// </summary>
        public void RepositionAlignedControls()
        {
            if (!ShowColumns)
            {
                return;
            }

            // A one-pixel margin at the form's scale keeps each control inside the column's edges.
            double margin = 1 * Form.ScaleX;

            // Running left edge of the current column, measured from the grid's left side.
            double left = 0;
            double width;
            double controlWidthSoFar;
            foreach (DataGridColumnViewModel columnModel in DisplayColumns)
            {
                if (columnModel.Visible == Visibility.Visible)
                {
                    if (columnModel.AlignedControls != null)
                    {
                        controlWidthSoFar = 0;
                        foreach (ControlViewModel alignedControl in columnModel.AlignedControls)
                        {
                            // Grid left + column offset − scroll offset + 1 for the border +
                            // margin + the width of earlier controls on the same host row; with a
                            // grid left of 10, offset 100, scroll 30 and margin 1 that is 82.
                            double controlLeft = Left + left - HorizontalScrollOffset + 1 + margin + controlWidthSoFar;
                            // The widest a control can be is the column width less a margin on
                            // each side, for example 78 for an 80-wide column.
                            width = columnModel.Width - margin * 2;

                            bool lastControlOnSameHostRow = IsLastControlOnSameHostRow(alignedControl, columnModel.AlignedControls);

                            // The width is reduced by what controls placed earlier on the same
                            // host row already use.
                            width = Math.Min(width, columnModel.Width - controlWidthSoFar - margin * 2);
                            alignedControl.Left = controlLeft;
                            // Only the last control on a host row is stretched to fill the rest of
                            // the column; earlier controls keep their own width.
                            if (lastControlOnSameHostRow)
                            {   // only adjust the width of the last control for the row of the host engine...
                                alignedControl.Width = Math.Max(0, width);
                            }

                            // The next control on this host row starts after this one plus a
                            // margin.
                            controlWidthSoFar += alignedControl.Width + margin;

                            // adjust region (clip) to include only visible portion of the control---that would be
                            // underneath the DataGrid....
                            Rect limits = new Rect(new Point(Left, 0), new Point(Left + Width, alignedControl.Height));
                            // The clip rectangle spans the grid's width and is shifted into the
                            // control's own coordinates; with a grid at 10 that is 400 wide and a
                            // control at 82, it runs from −72 to 328.
                            limits.Offset(-alignedControl.Left, 0);
                            alignedControl.Clip = new Media.RectangleGeometry(limits);

                            // The next host row starts again at the column's left edge.
                            if (lastControlOnSameHostRow)
                            {
                                controlWidthSoFar = 0;
                            }
                        }
                    }

                    // Hidden columns add no width, so following columns move left to fill the gap.
                    left += columnModel.Width;
                }
            }
        }

        /// <summary>
        /// A control is last on its host row when it is last in the list or when the next control
        /// lies on a different host row.
        /// </summary>
        private bool IsLastControlOnSameHostRow(ControlViewModel controlViewModel,
            IReadOnlyList<ControlViewModel> alignedControls)
        {
            // The lookup of the next control needs list indexing, so it is done only when the
            // collection implements `IList`.
            var lastControlOnSameHostRow =
                controlViewModel == alignedControls.Last()
                ||
                (alignedControls is IList<ControlViewModel>
                 && controlViewModel.Field.HostRow != (
                     (IList<ControlViewModel>) alignedControls)[
                     ((IList<ControlViewModel>) alignedControls).IndexOf(controlViewModel) + 1].Field.HostRow);
            return lastControlOnSameHostRow;
        }

        #endregion

        #region Events

        /// <summary>
        /// A change to the columns refits the widths and rebuilds the rows, since row view models
        /// are laid out against the columns.
        /// </summary>
        void OnColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Form.Screen.Disposed)
            {
                return;
            }

            AutoFitColumnSizes();
            OnPropertyChanged("Columns");

            // Rows are dropped so they are rebuilt to match the new columns.
            ResetRowsCollection();
            OnPropertyChanged("Rows");
        }

        /// <summary>
        /// Lets a column view model ask for a refit after its width changes.
        /// </summary>
        internal void OnColumnWidthChanged()
        {
            AutoFitColumnSizes();
        }

        /// <summary>
        /// Row additions or removals may change the first row, so both `Rows` and `RowHeight` are
        /// raised; nothing happens once the screen is disposed.
        /// </summary>
        void OnRowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Form.Screen.Disposed)
            {
                return;
            }

            OnPropertyChanged("Rows");
            OnPropertyChanged("RowHeight");
        }
        #endregion
        #endregion
    }
}
