using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// The view model base class for ListView.
    /// </summary>
    /// <seealso cref="ixrinia.WpfControls.ControlViewModel&lt;ixrinia.Fields.IListViewField&gt;" />
    /// <seealso cref="ixrinia.WpfControls.IControlViewModelBase" />
    public class ListViewViewModel : ControlViewModel<IListViewField>
    {
        private MvvmObservableCollection<IListViewColumnHeader, ListViewColumnHeaderViewModel> m_ColumnHeaders;

        private MvvmObservableCollection<IListViewItem, ListViewItemViewModel> m_ListItems;

        private IImageListField m_SmallImageList;

        private IImageListField m_LargeImageList;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewViewModel"/> class.
        /// </summary>
        /// <param name="form">The master form.</param>
        /// <param name="field">The field.</param>
        public ListViewViewModel(FormViewModel form, IListViewField field) : base(form, field)
        {
            // Each command routes through TriggerEvent with the command's own name, so the name
            // passed must stay equal to the property name the event is looked up by.
            OnAfterLabelEdit = new DelegateCommand(p => TriggerEvent(nameof(OnAfterLabelEdit), Field.OnAfterLabelEdit));
            OnBeforeLabelEdit = new DelegateCommand(p => TriggerEvent(nameof(OnBeforeLabelEdit), Field.OnBeforeLabelEdit));
            // OnClick is the only command that calls the field directly instead of going through
            // TriggerEvent.
            OnClick = new DelegateCommand(p => Field.Click());
            OnColumnClick = new DelegateCommand(p => TriggerEvent(nameof(OnColumnClick), Field.OnColumnClick));
            OnDrop = new DelegateCommand(FireOnDrop);
            OnGotFocus = new DelegateCommand(p => TriggerEvent(nameof(OnGotFocus), Field.OnGotFocus));
            OnItemCheck = new DelegateCommand(p => TriggerEvent(nameof(OnItemCheck), Field.OnItemCheck));
            OnItemClick = new DelegateCommand(p => TriggerEvent(nameof(OnItemClick), Field.OnItemClick));
            OnItemDblClick = new DelegateCommand(p => TriggerEvent(nameof(OnItemDblClick), Field.OnItemDblClick));
            OnLostFocus = new DelegateCommand(p => TriggerEvent(nameof(OnLostFocus), Field.OnLostFocus));

            // Only a Collection exposes CollectionChanged here; any other column header list gets
            // no subscription, so adding or removing columns will not rebuild the rows.
            if (Field.ColumnHeaders is Collection collection)
            {
                collection.CollectionChanged += OnColumnHeadersCollectionChanged;
            }
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the user can drag column headers to reorder columns in the control.
        /// </summary>
        /// <value> <b>True</b> if column reordering is enabled; otherwise, <b>false</b>. The default is <b>false</b>.</value>
        public bool AllowColumnReorder => Field.AllowColumnReorder;

        /// <summary>
        /// Gets a value indicating whether gets or sets a value indicating whether drag-and-drop and item reordering is enabled.
        /// </summary>
        /// <value><c>true</c> if allow drop; otherwise, <c>false</c>.</value>
        public bool AllowDrop => Field.AllowDrop;

        /// <summary>
        /// Gets a value indicating the Background color.
        /// </summary>
        /// <value>The back color.</value>
        public Brush BackColor => Field.BackColor?.ToSolidColorBrush();

        /// <summary>
        /// Gets a value indicating the border style of the control.
        /// </summary>
        /// <value>The border style.</value>
        public double BorderStyle => Field.BorderStyle == ListViewBorderStyle.None ? 0 : 1;

        /// <summary>
        /// Gets a value indicating whether an item check box is displayed next to each item in the control.
        /// </summary>
        /// <value><c>true</c> if [check boxes]; otherwise, <c>false</c>.</value>
        public Visibility CheckBoxes => Field.CheckBoxes ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Gets the list of collection of column header to display.
        /// </summary>
        /// <value>The column headers.</value>
        public IList<ListViewColumnHeaderViewModel> ColumnHeaders
        {
            get
            {
                // Built lazily and cached; setting the field to null forces a fresh wrapper on the
                // next read. Each header view model is created with the current horizontal scale.
                return m_ColumnHeaders ?? (m_ColumnHeaders
                           = new MvvmObservableCollection<IListViewColumnHeader, ListViewColumnHeaderViewModel>(
                               Field.ColumnHeaders,
                               ConvertListViewColumnHeader,
                               RemoveListViewColumnHeader));
            }
        }

        private ListViewColumnHeaderViewModel ConvertListViewColumnHeader(IListViewColumnHeader header)
        {
            var vm = new ListViewColumnHeaderViewModel(header, Form.ScaleX);
            // The handler is detached again in RemoveListViewColumnHeader so that removed headers
            // do not keep this view model alive or raise stale rebuilds.
            vm.PropertyChanged += this.OnListViewColumnHeaderPropertyChanged;

            return vm;
        }

        private void RemoveListViewColumnHeader(ListViewColumnHeaderViewModel item)
        {
            item.PropertyChanged -= this.OnListViewColumnHeaderPropertyChanged;
        }

        private void OnListViewColumnHeaderPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Any change on a single header discards the whole wrapper, so the binding receives a
            // new list and all headers are rebuilt rather than one being patched.
            this.m_ColumnHeaders = null;
            this.OnPropertyChanged(nameof(this.ColumnHeaders));
        }

        /// <summary>
        /// Gets a value indicating whether input to the control is allowed.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled => Field.Enabled;

        /// <summary>
        /// Gets or sets the first visible item.
        /// </summary>
        /// <value>The first visible item.</value>
        public ListViewItemViewModel FirstVisibleItem
        {
            get
            {
                // Matching is by reference against the model, so a field value that is not an item
                // of ListItems yields null.
                return ListItems.FirstOrDefault(item => ReferenceEquals(item.Model, Field.FirstVisibleItem));
            }
            set
            {
                Field.FirstVisibleItem = value?.Model;
            }
        }

        /// <summary>
        /// Gets a 0 or 1 indicating whether the font is bold.
        /// </summary>
        public FontWeight FontBold => Field.FontBold ? FontWeights.Bold : FontWeights.Normal;

        /// <summary>
        /// Gets a 0 or 1 indicating whether the font is italic.
        /// </summary>
        public FontStyle FontItalic => Field.FontItalic ? FontStyles.Italic : FontStyles.Normal;

        /// <summary>
        /// Get the font name.
        /// </summary>
        /// <value>The name of the font.</value>
        public FontFamily FontName => GetFontFamily();

        /// <summary>
        /// Gets the size of the font in points.
        /// </summary>
        /// <value>The size of the font.</value>
        public double FontSize => ScaleFontSize(GetFontSize());

        /// <summary>
        /// Gets a 0 or 1 indicating whether the font is underline.
        /// </summary>
        public TextDecorationCollection FontUnderline => Field.FontUnderline ? TextDecorations.Underline : null;

        /// <summary>
        /// Gets the foreground color.
        /// </summary>
        /// <value>The fore color.</value>
        public Brush ForeColor => Field.ForeColor?.ToSolidColorBrush();

        /// <summary>
        /// Gets a 0 or 1 indicating whether the column headers are hidden.
        /// </summary>
        public Visibility HideColumnHeaders
        {
            get
            {
                // Headers are only shown in Details view and only when not hidden; every other
                // view collapses them regardless of HideColumnHeaders. A change of View is
                // announced in OnFieldPropertyChanged for this reason.
                return Field.View == ListViewView.Details && !Field.HideColumnHeaders ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether an item automatically takes the appearance of a hot item when the mouse pointer moves over it.
        /// </summary>
        public bool HotTracking => Field.HotTracking;

        /// <summary>
        /// Gets the name for the the larger icon field to use.
        /// </summary>
        /// <value>The name of the icosn image list.</value>
        public IImageListField Icons
        {
            get
            {
                if (m_LargeImageList == null)
                {
                    var fieldName = Field.Icons;
                    // A blank name returns null without caching, so the lookup is retried on every
                    // read until a name is set.
                    if (string.IsNullOrWhiteSpace(fieldName))
                    {
                        return null;
                    }

                    // The named field must be an image list; a field of another type throws an
                    // invalid cast, and a missing one is cached as null and looked up again next
                    // time.
                    m_LargeImageList = (IImageListField)Field.Screen.FindFieldByName(fieldName);
                }

                return m_LargeImageList;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the label of an item can be edited.
        /// </summary>
        public bool LabelEdit => Field.LabelEdit;

        /// <summary>
        /// Gets a value indicating whether the text of an item wraps.
        /// </summary>
        public TextWrapping LabelWrap => Field.LabelWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;

        /// <summary>
        /// Gets or sets the last clicked column.
        /// </summary>
        /// <value>The last clicked column.</value>
        public ListViewColumnHeaderViewModel LastClickedColumn
        {
            // The ListView backpath should be ignored
            get { return null; }
            set
            {
                // Write-only in practice: the getter always returns null so the view never reads a
                // column back, and only the setter forwards the model to the field.
                Field.LastClickedColumn = value?.ColumnHeader;
            }
        }

        /// <summary>
        /// Gets or sets the last clicked item.
        /// </summary>
        /// <value>The last clicked item.</value>
        public ListViewItemViewModel LastClickedItem
        {
            // The ListView backpath should be ignored
            get { return null; }
            set
            {
                // Same as LastClickedColumn: only the item's model is passed to the field, and
                // reading always gives null.
                Field.LastClickedItem = value?.Model;
            }
        }

        /// <summary>
        /// Gets the collection of rows to populate the control.
        /// </summary>
        /// <value>The list items.</value>
        public IList<ListViewItemViewModel> ListItems
        {
            get
            {
                // Cached until a property or column change sets it to null; every rebuild creates
                // new item view models, so per-item state such as EditMode is lost.
                if (m_ListItems != null)
                {
                    return m_ListItems;
                }

                m_ListItems
                    = new MvvmObservableCollection<IListViewItem, ListViewItemViewModel>(
                        Field.ListItems,
                        model => new ListViewItemViewModel(this, model));

                if (Field.Sorted)
                {
                    var sortDirection = Field.SortOrder == SortOrder.Ascending
                        ? ListSortDirection.Ascending
                        : ListSortDirection.Descending;

                    // Sorting is applied to the default collection view of this new collection by
                    // item Text. It is set once at creation, so a change to Sorted or SortOrder
                    // needs a rebuild, which OnFieldPropertyChanged performs.
                    CollectionViewSource.GetDefaultView(m_ListItems)
                        .SortDescriptions.Add(new SortDescription(nameof(ListViewItemViewModel.Text), sortDirection));
                }

                return m_ListItems;
            }
        }

        /// <summary>
        /// Gets a value indicating whether gets the foreColor if one was set in display language.
        /// </summary>
        /// <value>The only if set fore color.</value>
        private LookColor OnlyIfSetForeColor
        {
            get
            {
                // Returns null when the colour was never set explicitly, so the Material brushes
                // fall back to their theme colour instead of a default ForeColor.
                if (!Field.HasPropertyValue((ushort)FieldPropertyCodes.FORECLR))
                    return null;

                return Field.ForeColor;
            }
        }

        /// <summary>
        /// Gets a value indicating whether gets the BackColor if one was set in display language.
        /// </summary>
        /// <value>The only if set back color.</value>
        private LookColor OnlyIfSetBackColor
        {
            get
            {
                if (!Field.HasPropertyValue((ushort)FieldPropertyCodes.BACKCLR))
                    return null;

                return Field.BackColor;
            }
        }

        /// <summary>
        /// Gets a brush used for elements placed on top of Material elements.
        /// </summary>
        /// <value>
        /// The material on brush.
        /// </value>
        public Brush MaterialOnBrush
        {
            get { return Material.CreateBrush(this.OnlyIfSetForeColor, Material.OnSurfaceColor); }
        }

        /// <summary>
        /// Gets the Material brush.
        /// </summary>
        /// <value>The Material brush.</value>
        public Brush MaterialBrush
        {
            get { return Material.CreateBrush(this.OnlyIfSetBackColor, Material.SurfaceColor); }
        }

        /// <summary>
        /// Gets the material hover brush.
        /// </summary>
        /// <value>The material hover brush.</value>
        public Brush MaterialHoverBrush
        {
            // The hover, selected, focused and pressed brushes share the border colour and differ
            // only by the last argument: 0.9, 0.8, 0.7 and 0.5.
            get { return Material.CreateBrush(this.OnlyIfSetBackColor, Material.BorderColor, 0.9); }
        }

        /// <summary>
        /// Gets the material selected brush.
        /// </summary>
        /// <value>The material selected brush.</value>
        public Brush MaterialSelectedBrush
        {
            get { return Material.CreateBrush(this.OnlyIfSetBackColor, Material.BorderColor, 0.8); }
        }

        /// <summary>
        /// Gets the material focused brush.
        /// </summary>
        /// <value>The material focused brush.</value>
        public Brush MaterialFocusedBrush
        {
            get { return Material.CreateBrush(this.OnlyIfSetBackColor, Material.BorderColor, 0.7); }
        }

        /// <summary>
        /// Gets the material pressed brush.
        /// </summary>
        /// <value>The material pressedB rush.</value>
        public Brush MaterialPressedBrush
        {
            get { return Material.CreateBrush(this.OnlyIfSetBackColor, Material.BorderColor, 0.5); }
        }

        /// <summary>
        /// Gets the size of the material check box.
        /// </summary>
        /// <value>The size of the material check box.</value>
        public double MaterialCheckBoxSize
        {
            // One point smaller than the font, turned into pixels and scaled vertically. For
            // example, a 9 pt font gives 8 pt, which is about 10.7 px at 96 DPI, then multiplied
            // by ScaleY.
            get { return ControlViewModelBase.ConvertFontPointsToPixels(this.Field.FontSize - 1) * Form.ScaleY; }
        }

        /// <summary>
        /// Gets the material check box to text spacing.
        /// </summary>
        /// <value>The material check box spacing.</value>
        public Thickness MaterialSpacing
        {
            get
            {
                // ScaleY is applied a second time on top of MaterialCheckBoxSize, which already
                // includes it, so the spacing grows with the square of the scale. For example,
                // size 12 at scale 1.5 gives 12 / 3 * 1.5 = 6.
                var spacing = (MaterialCheckBoxSize / 3) * Form.ScaleY;
                return new Thickness(0, 0, spacing, 0);
            }
        }

        /// <summary>
        /// Gets the selection mode for the list.
        /// </summary>
        /// <value>The multi select.</value>
        public SelectionMode MultiSelect
        {
            get { return Field.MultiSelect ? SelectionMode.Extended : SelectionMode.Single; }
        }

        /// <summary>
        /// Gets the on after label edit.
        /// </summary>
        public DelegateCommand OnAfterLabelEdit { get; }

        /// <summary>
        /// Gets the on before label edit.
        /// </summary>
        public DelegateCommand OnBeforeLabelEdit { get; }

        /// <summary>
        /// Gets the on click.
        /// </summary>
        public DelegateCommand OnClick { get; }

        /// <summary>
        /// Gets the On column click.
        /// </summary>
        public DelegateCommand OnColumnClick { get; }

        /// <summary>
        /// Gets the on drop.
        /// </summary>
        public DelegateCommand OnDrop { get; }

        /// <summary>
        /// Gets the on got focus.
        /// </summary>
        public DelegateCommand OnGotFocus { get; }

        /// <summary>
        /// Gets the On lost focus.
        /// </summary>
        public DelegateCommand OnLostFocus { get; }

        /// <summary>
        /// Gets the On item check.
        /// </summary>
        public DelegateCommand OnItemCheck { get; }

        /// <summary>
        /// Gets the on item clicked.
        /// </summary>
        public DelegateCommand OnItemClick { get; }

        /// <summary>
        /// Gets the on item double click.
        /// </summary>
        public DelegateCommand OnItemDblClick { get; }

        /// <summary>
        /// Gets the smaller icon field to use.
        /// </summary>
        /// <value>The small icons.</value>
        public IImageListField SmallIcons
        {
            get
            {
                if (m_SmallImageList == null)
                {
                    var imageListFieldName = Field.SmallIcons;
                    if (string.IsNullOrWhiteSpace(imageListFieldName))
                    {
                        return null;
                    }

                    m_SmallImageList = (IImageListField)Field.Screen.FindFieldByName(imageListFieldName);
                }

                return m_SmallImageList;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this control can receive focus.
        /// </summary>
        /// <value><b>True</b> if the user can tab to this field; otherwise, <b>false</b>.</value>
        public bool TabStop => Field.TabStop;

        /// <summary>
        /// Gets a value indicating how items are displayed in the control.
        /// </summary>
        public ListViewView View => Field.View;

        #endregion

        #region ControlViewModelBase Members

        /// <summary>
        /// Called when the observed element's property has changed.
        /// </summary>
        /// <param name="sender">Object which has raised the event.</param>
        /// <param name="args">Event args containing the property name.</param>
        protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnFieldPropertyChanged(sender, args);

            switch (args.PropertyName)
            {
                case nameof(ForeColor):
                case nameof(BackColor):
                case nameof(Field.SortOrder):
                case nameof(Field.Sorted):
                    // Colours and sort settings are baked into the item view models and the sort
                    // description, so the item list is thrown away and rebuilt instead of being
                    // notified per item.
                    this.m_ListItems = null;
                    this.OnPropertyChanged(nameof(this.ListItems));
                    // The Material brushes read the explicit colours, so they are renamed only
                    // under the Material skin and only for the colour that changed.
                    if (SkinHelper.IsMaterial)
                    {
                        if (args.PropertyName == nameof(ForeColor))
                        {
                            OnPropertyChanged(nameof(MaterialOnBrush));
                        }
                        if (args.PropertyName == nameof(BackColor))
                        {
                            OnPropertyChanged(nameof(MaterialBrush));
                        }
                    }
                    break;
                case nameof(Field.Icons):
                case nameof(Field.SmallIcons):
                    // Both cached image lists are cleared together because each item chooses
                    // between them; rows are rebuilt so their icons are resolved again.
                    this.m_SmallImageList = null;
                    this.m_LargeImageList = null;
                    this.m_ListItems = null;
                    this.OnPropertyChanged(nameof(this.ListItems));
                    break;
                case nameof(Field.View):
                    this.OnPropertyChanged(nameof(HideColumnHeaders));
                    break;
            }
        }

        private void OnColumnHeadersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A change in the column set rebuilds the rows, which carry one sub-item per column.
            this.m_ListItems = null;
            this.OnPropertyChanged(nameof(this.ListItems));
        }

        /// <summary>
        /// Called to update appropriately to the current DPI and Font Size scaling.
        /// </summary>
        public override void ScaleControl()
        {
            base.ScaleControl();
            // Reading ColumnHeaders may create the wrapper here, in which case new headers are
            // scaled at creation and scaled again in this loop.
            foreach (var item in ColumnHeaders)
            {
                item.ScaleColumn(Form.ScaleX);
            }

            // The ItemModels have scaling in them
            OnPropertyChanged(nameof(FontSize));

            if (SkinHelper.IsMaterial)
            {
                OnPropertyChanged(nameof(MaterialCheckBoxSize));
                OnPropertyChanged(nameof(MaterialSpacing));
            }
        }

        #endregion

        #region Private Methods

        private void FireOnDrop(object parameter)
        {
            // Anything other than a string array, including null, empties the dropped file list so
            // the event never sees files from an earlier drop.
            if (parameter is string[] droppedFiles)
            {
                Field.DroppedFiles = new Collection(droppedFiles);
            }
            else
            {
                Field.DroppedFiles.Clear();
            }

            // The list is updated before the event fires so handlers can read the files that were
            // just dropped.
            TriggerEvent("OnDrop", Field.OnDrop);
        }

        #endregion
    }
}
