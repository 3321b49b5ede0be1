using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Objects;
using System.Drawing;
using ControlType = ixrinia.Objects.ControlType;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// A screen list view that serialises its columns and rows as XML in XmlData and caches them in
    /// the collections. It also remembers the last clicked column and row and the first visible
    /// row.
    /// </summary>
    [Objects.ObjectClass(Objects.ObjectClass.Collection | Objects.ObjectClass.Control)]
	[Objects.ControlType(Objects.ControlType.ListView, true)]
	[ControlDesigner("ListViewControlDesigner")]
	[SupportedProduct(SupportedProduct.AnyComponentProduct)]
    public class ListViewField : Field, IListViewField, IObjectMetaInfoAccessor
    {
	    //
	    // The data cached in these collections is serialized via the "XmlData" property.
	    //
	    private ListViewColumnHeaderCollection m_ColumnHeaders;
	    private ListViewItemCollection m_ListItems;

	    private IListViewColumnHeader m_LastClickedColumn;
	    private IListViewItem m_LastClickedItem;
	    private IListViewItem m_FirstVisibleItem;
	    private Collection m_DroppedFiles;

	    public ListViewField(Screen screen)
		    : this(screen, new Recognition.HostField(screen.HostScreen) { Type = FieldType.ListView })
	    {
        }

	    public ListViewField(Screen screen, Recognition.HostField hostField)
		    : base(screen, hostField)
	    {
        }

		// ------------------------------------------------------ PROPERTIES -------------------------------------------------------------

        /// <summary>
        /// Gets or sets whether a user can reorder columns in report view.
        /// </summary>
        [PropertyCategory("Behaviour")]
		[Description("Gets or sets whether a user can reorder columns in report view.")]
		[DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.ALLOWCOLUMNREORDER)]
		public bool AllowColumnReorder
		{
			get { return (bool)this["AllowColumnReorder"]; }
			set { this["AllowColumnReorder"] = value; }
		}

        /// <summary>
        /// Gets or sets a value which allows drag/drop support.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Objects.Advanced]
        [Description("Gets or sets a value which allows drag/drop support.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.ALLOWDROP)]
		public bool AllowDrop
        {
            get { return (bool)this["AllowDrop"]; }
            set { this["AllowDrop"] = value; }
        }

        /// <summary>
        /// Gets or sets how icons are arranged.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets how icons are arranged.")]
        [DefaultValue(Arrange.None)]
		[PropertyCode(ListViewPropertyCodes.ARRANGE)]
		[TypeConverter(typeof(EnumConverter<Arrange>))]
        [NewlookObsolete(true)]
        public Arrange Arrange
		{
			get { return (Arrange)this["Arrange"]; }
			set { this["Arrange"] = value; }
		}

        /// <summary>
        /// Gets or sets the background color of the control.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of the control.")]
        [DefaultValue(0x00ffffff)]
        [TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.BACKCOLOR)]
		public override LookColor BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        /// <summary>
        /// Gets or sets the control's border style.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the control's border style.")]
        [DefaultValue(ListViewBorderStyle.Single)]
		[PropertyCode(ListViewPropertyCodes.BORDERSTYLE)]
		[TypeConverter(typeof(EnumConverter<ListViewBorderStyle>))]
        [DesignOnly(true)]
        public ListViewBorderStyle BorderStyle
		{
			get { return (ListViewBorderStyle)this["BorderStyle"]; }
			set { this["BorderStyle"] = value; }
		}

        /// <summary>
        /// Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.
        /// </summary>
        [PropertyCategory("Font")]
        [PropertyCode(FieldPropertyCodes.CCSID)]
        [PropertyEditor("CCSIDPropertyEditor")]
        [Advanced]
        [Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
        public override int CCSID
        {
            get { return base.CCSID; }
            set { base.CCSID = value; }
        }

        /// <summary>
        /// Gets or sets whether a check box is displayed next to each item.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether a check box is displayed next to each item.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.CHECKBOXES)]
		public bool CheckBoxes
        {
            get { return (bool)this["CheckBoxes"]; }
            set { this["CheckBoxes"] = value; }
        }

        /// <summary>
        /// The interface view returns the same lazily built collection as the public property.
        /// </summary>
        IListViewColumnHeaderCollection IListViewField.ColumnHeaders
	    {
		    get { return ColumnHeaders; }
	    }

	    /// <summary>
        /// Contains a collection of column headers.
        /// </summary>
        [PropertyCategory("Misc")]
		[Description("Contains a collection of column headers.")]
		[ReadOnly(true)]
		[PropertyCode(ListViewPropertyCodes.COLUMNHEADERS)]
		[PropertyEditor("ListViewColumnCollectionPropertyEditor")]
        public ListViewColumnHeaderCollection ColumnHeaders
        {
            get
            {
                // Columns and rows are built together, so the first read of either property fills
                // both from XmlData.
                if (m_ColumnHeaders == null)
                {
                    DeserializeFromXmlData();
                }
                return m_ColumnHeaders;
            }
        }

        /// <summary>
        /// CSS class for the control in a webpage.
        /// </summary>
        [Browsable(false)]
        public override string CssClass
        {
            get { return base.CssClass; }
            set { base.CssClass = value; }
        }

        public override Configuration.DisplayCategory DisplayCategory
        {
            // List views are grouped with the group controls in the designer.
            get { return Configuration.DisplayCategory.EXTENDED; }
        }

        [PropertyCode(FieldPropertyCodes.DROPPEDFILES)]
        [RuntimeOnly]
        [ReadOnly(true)]
        public Collection DroppedFiles {
            get {
                // Created on first read, so this property never returns null unless null is
                // assigned.
                return m_DroppedFiles ?? (m_DroppedFiles = new Collection());
            }
            set { SetProperty(ref m_DroppedFiles, value); }
        }
        /// <summary>
        /// When nothing has been set and the list has rows, the getter reports row 0.
        /// GetFirstVisible still returns -1 in that case, because it reads the backing field
        /// directly.
        /// </summary>
        public IListViewItem FirstVisibleItem {
            get {
                if (m_FirstVisibleItem == null && ListItems.Count > 0) {
                    return (IListViewItem)ListItems[0];
                }

                return m_FirstVisibleItem;
            }
            set {
                // Setting the same item again raises no change notification.
                if (value != m_FirstVisibleItem) {
                    SetProperty(ref m_FirstVisibleItem, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value which determines if text should be shown in a bold font.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown in a bold font.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FONTBOLD)]
		public override bool FontBold
        {
            get { return base.FontBold;}
            set { base.FontBold = value; }
        }

        /// <summary>
        /// Gets or sets a value which determines if text should be shown with an italic style.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown with an italic style.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FONTITALIC)]
        public override bool FontItalic
        {
            get { return base.FontItalic; }
            set { base.FontItalic = value; }
        }

        /// <summary>
        /// Gets or sets the name of the font family used to display text.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets the name of the font family used to display text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.FONTNAME)]
        [PropertyEditor("FontNamePropertyEditor")]
        public override string FontName
        {
            get { return base.FontName; }
            set { base.FontName = value; }
        }

        /// <summary>
        /// Gets or sets the font point size used to display text.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets the font point size used to display text.")]
        [DefaultValue(11)]
        [PropertyCode(FieldPropertyCodes.FONTSIZE)]
        [PropertyEditor("FontSizePropertyEditor")]
        public override int FontSize
        {
            get { return base.FontSize; }
            set { base.FontSize = value; }
        }

        /// <summary>
        /// Gets or sets a value which determines if text should be shown underlined.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown underlined.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FONTUNDERLINE)]
        public override bool FontUnderline
        {
            get { return base.FontUnderline; }
            set { base.FontUnderline = value; }
        }

        /// <summary>
        /// Gets or sets the foreground (text) color of the control.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground (text) color of the control.")]
        [DefaultValue(0x00000000)]
        [TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.FORECOLOR)]
		public LookColor ForeColor
        {
            // Falls back to ForeColorDefault when no colour has been stored.
            get { return (LookColor)this["ForeColor", ForeColorDefault]; }
            set { this["ForeColor"] = value; }
        }

        /// <summary>
        /// Gets or sets whether selecting an item highlights the entire row.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether selecting an item highlights the entire row.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.FULLROWSELECT)]
        [NewlookObsolete(true)]
        public bool FullRowSelect
        {
            get { return (bool)this["FullRowSelect"]; }
            set { this["FullRowSelect"] = value; }
        }

        /// <summary>
        /// Gets or sets whether grid lines are displayed between rows and columns.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets whether grid lines are displayed between rows and columns.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.GRIDLINES)]
        [NewlookObsolete(true)]
        public bool GridLines
        {
            get { return (bool)this["GridLines"]; }
            set { this["GridLines"] = value; }
        }

        /// <summary>
        /// Gets or sets wether the column headers are hidden.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets wether the column headers are hidden.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.HIDECOLUMNHEADERS)]
        [DesignOnly(true)]
        [Advanced]
        public bool HideColumnHeaders
        {
            get { return (bool)this["HideColumnHeaders"]; }
            set { this["HideColumnHeaders"] = value; }
        }

        /// <summary>
        /// Gets or sets wether the selected item remains highlighted when the list view loses focus.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets wether the selected item remains highlighted when the list view loses focus.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.HIDESELECTION)]
        [DesignOnly(true)]
        [Advanced]
        [NewlookObsolete(true)]
        public bool HideSelection
        {
            get { return (bool)this["HideSelection"]; }
            set { this["HideSelection"] = value; }
        }

        /// <summary>
        /// Gets or sets a value which enables mouse hot-tracking on ListView items.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which enables mouse hot-tracking on ListView items.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.HOTTRACKING)]
        [Advanced]
        public bool HotTracking
        {
            get { return (bool)this["HotTracking"]; }
            set { this["HotTracking"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the ImageList control which is associated with this control.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the name of the ImageList control which is associated with this control.")]
        [DefaultValue("")]
		[PropertyCode(ListViewPropertyCodes.ICONS)]
        [Advanced]
        public string Icons
        {
            get { return (string)this["Icons"]; }
            set { this["Icons"] = value; }
        }

        /// <summary>
        /// Gets or sets whether the user can edit label items.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets whether the user can edit label items.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.LABELEDIT)]
        [DesignOnly(true)]
        public bool LabelEdit
        {
            get { return (bool)this["LabelEdit"]; }
            set { this["LabelEdit"] = value; }
        }

        /// <summary>
        /// Gets or sets whether labels are wrapped in icon view.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether labels are wrapped in icon view.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.LABELWRAP)]
        [DesignOnly(true)]
        public bool LabelWrap
        {
            get { return (bool)this["LabelWrap"]; }
            set { this["LabelWrap"] = value; }
        }

        /// <summary>
        /// Returns the last column index that was selected (see 'OnColumnClicked')
        /// </summary>
        [PropertyCategory("Misc")]
		[Description("Returns the last column index that was selected (see 'OnColumnClicked')")]
		[DefaultValue(-1)]
		[PropertyCode(ListViewPropertyCodes.LASTCOLUMNCLICKED)]
		[RuntimeOnly(true), ReadOnly(true)]
        [NewlookDeprecated("Use the LastClickedColumn property instead.", true)]
        public int LastColumnClicked
        {
            get
            {
                // -1 means no column has been clicked. An index of -1 is also returned when the
                // clicked header is not in the current collection.
                if (m_LastClickedColumn == null)
                {
                    return -1;
                }
                else
                {
                    return m_ColumnHeaders.IndexOf(m_LastClickedColumn);
                }
            }
        }

        [PropertyCode(ListViewPropertyCodes.LASTCLICKEDCOLUMN)]
        [RuntimeOnly]
        [ReadOnly(true)]
	    public IListViewColumnHeader LastClickedColumn {
            get {
                return m_LastClickedColumn;
            }
            set {
                // A change also raises a notification for the deprecated index property, so
                // anything bound to LastColumnClicked sees the new value.
                if (value != m_LastClickedColumn) {
                    SetProperty(ref m_LastClickedColumn, value);
                    OnPropertyChanged("LastColumnClicked");
                }
            }
        }

        /// <summary>
        /// Returns the last row index that was selected (see 'OnItemClicked' and 'OnItemDblClicked)
        /// </summary>
        [PropertyCategory("Misc")]
		[Description("Returns the last row index that was selected (see 'OnItemClicked' and 'OnItemDblClicked)")]
		[DefaultValue(-1)]
		[PropertyCode(ListViewPropertyCodes.LASTITEMCLICKED)]
		[RuntimeOnly(true), ReadOnly(true)]
        [NewlookDeprecated("Use the LastClickedItem property instead.", true)]
        public int LastItemClicked
        {
            get
            {
                // -1 means no row has been clicked, or the clicked item is not in the current item
                // collection.
                if (m_LastClickedItem == null)
                {
                    return -1;
                }
                else
                {
                    return m_ListItems.IndexOf(m_LastClickedItem);
                }
            }
        }

        [PropertyCode(ListViewPropertyCodes.LASTCLICKEDITEM)]
        [RuntimeOnly]
        [ReadOnly(true)]
        public IListViewItem LastClickedItem {
            get {
                return m_LastClickedItem;
            }
            set {
                // Mirrors LastClickedColumn: the deprecated index property LastItemClicked is
                // notified along with this one.
                if (value != m_LastClickedItem) {
                    SetProperty(ref m_LastClickedItem, value);
                    OnPropertyChanged("LastItemClicked");
                }
            }
        }

        /// <summary>
        /// The interface view returns the same lazily built collection as the public property.
        /// </summary>
        IListViewItemCollection IListViewField.ListItems
	    {
		    get { return ListItems; }
	    }

	    /// <summary>
        /// Contains a collection of list items.
        /// </summary>
        [PropertyCategory("Misc")]
		[Description("Contains a collection of list items.")]
		[ReadOnly(true)]
		[PropertyCode(ListViewPropertyCodes.LISTITEMS)]
		[PropertyEditor("ListViewItemCollectionPropertyEditor")]
        public ListViewItemCollection ListItems
        {
            get
            {
                // Reading this first also builds ColumnHeaders, because both come from one pass
                // over XmlData.
                if (m_ListItems == null)
                {
                    DeserializeFromXmlData();
                }
                return m_ListItems;
            }
        }
		
        /// <summary>
        /// Gets or sets whether the control supports multiple selection.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether the control supports multiple selection.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.MULTISELECT)]
        [DesignOnly(true)]
        public bool MultiSelect
        {
            get { return (bool)this["MultiSelect"]; }
            set { this["MultiSelect"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the AfterLabelEdit event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the AfterLabelEdit event occurs.")]
        [DefaultValue("")]
        [PropertyCode(ListViewPropertyCodes.ONAFTERLABELEDIT)]
        [Advanced]
        public string OnAfterLabelEdit
        {
            get { return (string)this["OnAfterLabelEdit"]; }
            set { this["OnAfterLabelEdit"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the BeforeLabelEdit event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the BeforeLabelEdit event occurs.")]
        [DefaultValue("")]
        [PropertyCode(ListViewPropertyCodes.ONBEFORELABELEDIT)]
        [Advanced]
        public string OnBeforeLabelEdit
        {
            get { return (string)this["OnBeforeLabelEdit"]; }
            set { this["OnBeforeLabelEdit"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Click event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ONCLICK)]
        public string OnClick
        {
            get { return (string)this["OnClick"]; }
            set { this["OnClick"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the ColumnClick event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the ColumnClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode(ListViewPropertyCodes.ONCOLUMNCLICK)]
        public string OnColumnClick
        {
            get { return (string)this["OnColumnClick"]; }
            set { this["OnColumnClick"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Drop event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Advanced]
        [Description("Gets or sets the name of the macro or script to be run when the Drop event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ONDROP)]
        public string OnDrop
        {
            get { return (string)this["OnDrop"]; }
            set { this["OnDrop"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the GotFocus event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ONGOTFOCUS)]
        [Advanced]
        [SupportedProduct(SupportedProduct.AnyComponentProduct)]
        public string OnGotFocus
        {
            get { return (string)this["OnGotFocus"]; }
            set { this["OnGotFocus"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the LostFocus event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ONLOSTFOCUS)]
        [Advanced]
        [SupportedProduct(SupportedProduct.AnyComponentProduct)]
        public string OnLostFocus
        {
            get { return (string)this["OnLostFocus"]; }
            set { this["OnLostFocus"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the ItemCheck event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the ItemCheck event occurs.")]
        [DefaultValue("")]
        [PropertyCode(ListViewPropertyCodes.ONITEMCHECK)]
        public string OnItemCheck
        {
            get { return (string)this["OnItemCheck"]; }
            set { this["OnItemCheck"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the ItemClick event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the ItemClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode(ListViewPropertyCodes.ONITEMCLICK)]
        public string OnItemClick
        {
            get { return (string)this["OnItemClick"]; }
            set { this["OnItemClick"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the ItemDblClick event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the ItemDblClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode(ListViewPropertyCodes.ONITEMDBLCLICK)]
        public string OnItemDblClick
        {
            get { return (string)this["OnItemDblClick"]; }
            set { this["OnItemDblClick"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the ImageList control which provides images used in list or details view.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the name of the ImageList control which provides images used in list or details view.")]
        [DefaultValue("")]
        [PropertyCode(ListViewPropertyCodes.SMALLICONS)]
        public string SmallIcons
        {
            get { return (string)this["SmallIcons"]; }
            set { this["SmallIcons"] = value; }
        }

        /// <summary>
        /// Gets or sets whether the list items are sorted.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether the list items are sorted.")]
        [DefaultValue(false)]
		[PropertyCode(ListViewPropertyCodes.SORTED)]
        [DesignOnly(true)]
        public bool Sorted
        {
            get { return (bool)this["Sorted"]; }
            set { this["Sorted"] = value; }
        }

        /// <summary>
        /// Gets or sets the index of the column to use for sorting.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the index of the column to use for sorting.")]
        [DefaultValue(0)]
		[PropertyCode(ListViewPropertyCodes.SORTKEY)]
        public int SortKey
        {
            get { return (int)this["SortKey"]; }
            set { this["SortKey"] = value; }
        }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the sort order.")]
        [DefaultValue(SortOrder.None)]
		[PropertyCode(ListViewPropertyCodes.SORTORDER)]
		[TypeConverter(typeof(EnumConverter<SortOrder>))]
        public SortOrder SortOrder
        {
            get { return (SortOrder)this["SortOrder"]; }
            set { this["SortOrder"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the ImageList control which provides images used when the CheckBoxes property is turned on.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the name of the ImageList control which provides images used when the CheckBoxes property is turned on.")]
        [DefaultValue("")]
		[PropertyCode(ListViewPropertyCodes.STATEICONS)]
        [Advanced]
        [NewlookObsolete(true)]
        public string StateIcons
        {
            get { return (string)this["StateIcons"]; }
            set { this["StateIcons"] = value; }
        }

        /// <summary>
        /// Gets or sets a value which determines whether the Tab key can be used to set focus to the control.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(true)]
		[PropertyCode(FieldPropertyCodes.TABSTOP)]
        [Advanced]
        public bool TabStop
        {
            // Falls back to TabStopDefault when no value has been stored.
            get { return (bool)this["TabStop", TabStopDefault]; }
            set { this["TabStop"] = value; }
        }

        /// <summary>
        /// Gets the control's type.
        /// </summary>
        [PropertyCategory("Misc")]
		[Description("Gets the control's type.")]
		[DefaultValue(Objects.ControlType.ListView)]
		[PropertyCode(FieldPropertyCodes.TYPE)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override Objects.ControlType Type
        {
            // Fixed for this class and cannot be set.
            get { return Objects.ControlType.ListView; }
        }
		
        /// <summary>
        /// Gets or sets how items will be displayed within the control.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets how items will be displayed within the control.")]
        [DefaultValue(ListViewView.Report)]
		[PropertyCode(ListViewPropertyCodes.VIEW)]
		[TypeConverter(typeof(EnumConverter<ListViewView>))]
        public ListViewView View
        {
            get { return (ListViewView)this["View"]; }
            set { this["View"] = value; }
        }

        /// <summary>
        /// Provides direct Xml access to the columns and rows in the Grid.
        /// </summary>
        [PropertyCode(ListViewPropertyCodes.XMLDATA)]
        [Browsable(false)]
        public string XmlData
        {
            // Missing data reads as an empty string, which deserializes to no columns and no rows.
            get { return PropertyBag.Get((ushort)ListViewPropertyCodes.XMLDATA, string.Empty); }
            set
            {
                PropertyBag.Set((ushort)ListViewPropertyCodes.XMLDATA, value);
                // The stored string and the cached collections must agree, so any assignment
                // rebuilds the collections straight away and throws away edits that were never
                // persisted.
                DeserializeFromXmlData(); // Immediately deserialize now that the data has changed.
            }
        }

        private void DeserializeFromXmlData()
        {
            // Always builds new collections, so references handed out earlier (and the last
            // clicked or first visible item held in them) are no longer part of the live lists
            // after a reload. The item collection is given the column headers so rows and columns
            // stay paired.
            m_ColumnHeaders = new ListViewColumnHeaderCollection();
            m_ListItems = new ListViewItemCollection(this, m_ColumnHeaders);

            string xmlData = XmlData;
            // Empty or whitespace-only data leaves both collections empty. XDocument.Parse throws
            // on malformed XML, and the exception propagates to whoever set XmlData or first read
            // ColumnHeaders or ListItems.
            if (!string.IsNullOrWhiteSpace(xmlData))
            {
                XDocument xmlDocument = XDocument.Parse(xmlData);
                Deserialize(xmlDocument);
            }
        }

		/// <summary>
		/// Expects both collections to exist already, because it clears them before reading.
		/// DeserializeFromXmlData creates them first. A null document just leaves both collections
		/// empty.
		/// </summary>
		public void Deserialize(XDocument document)
		{
            m_ColumnHeaders.Clear();
            m_ListItems.Clear();
			if (document != null)
			{
				// Columns are read from ListView/Columns/Column elements, in document order, so
				// column indexes follow the XML order.
				var columnHeaders = from column in document.Element("ListView")?.Element("Columns")?.Elements("Column")
									select new ListViewColumnHeader(column);
				foreach (var columnHeader in columnHeaders)
				{
					m_ColumnHeaders.Add(columnHeader);
				}

				// Rows are read from "Column" elements under ListView/Rows. Each row is built with
				// this field as its owner.
				var listItems = from row in document.Element("ListView")?.Element("Rows")?.Elements("Column")
								select new ListViewItem(this, row);
				foreach (var listItem in listItems)
				{
					m_ListItems.Add(listItem);
				}
			}
		}

		/// <summary>
		/// Columns are written before rows, which matches the order Deserialize reads them back in.
		/// </summary>
		public XDocument Serialize()
		{
			var document = new XDocument(
				new XElement("ListView",
					SerializeColumns(),
					SerializeListItems()
				)
            );
			return document;
		}

        private XElement SerializeColumns()
        {
            var columns = new XElement("Columns");
            ColumnHeaders.Cast<ListViewColumnHeader>().ForEach(column => columns.Add(column.Serialize()));
            return columns;
        }

        private XElement SerializeListItems()
        {
            var listItems = new XElement("Rows");
            ListItems.Cast<ListViewItem>().ForEach(item => listItems.Add(item.Serialize()));
            return listItems;
        }

        /// <summary>
        /// Performs action associated with control selection.
        /// </summary>
        public void Click()
        {
            // The OnClick script runs first, and its result is then passed up to the container.
            var result = TriggerEvent(nameof(OnClick), OnClick);
            BubbleClickEvent(result);
        }

        // ------------------------------------------------------ METHODS -------------------------------------------------_----------------

        internal override Size GetDefaultSize()
        {
            // Size used when the control is first placed, 120 by 120.
            return new Size(120, 120);
        }

        protected internal override void PersistProperties(bool isCopying)
        {
            base.PersistProperties(isCopying);

            // Serialise the columns and rows back into the stored Xml data.
            XmlData = Serialize().ToString();
        }

        #region Clone

        [Browsable(false)]
        public override Field Clone()
        {
            // The clone belongs to the same screen. Copy brings over the property values.
            var field = new ListViewField(Screen);
            field.Copy(this);
            return field;
        }
        #endregion

        // ------------------------------------------------------ CONTEXT METHODS ----------------------------------------------------------
		/// <summary>
        /// Ensures that the item specified is scrolled into view. If it's already on screen nothing will happen.
        /// </summary>
        /// <param name="rowIndex">The index of the item, in the ListItems collection, to scroll into view. Ignored for the Reoprt view.</param>
        /// <param name="columnIndex">The column index to scroll into view. Ignored unless the ListViewView is Reoprt.</param>
        [NewlookMethod]
		public void EnsureVisible(int rowIndex, int columnIndex)
        {
            // Only a rowIndex from 0 to ListItems.Count - 1 changes the first visible item. Any
            // other value does nothing. columnIndex does not affect the result.
            if (rowIndex >= 0 && rowIndex < ListItems.Count)
            {
                FirstVisibleItem = (IListViewItem)ListItems[rowIndex];
            }
		}

        /// <summary>
        /// Finds an item on the host screen.
        /// </summary>
        [NewlookMethod]
        public int FindItem(string match, ListViewFind matchType = ListViewFind.Text, object startAt = null, bool matchPartial = false)
        {
            // startAt can be a number, a string or an item. A value that Convert.ToInt32 accepts
            // is used as the index to search from. A non-numeric string is first looked up by
            // text. Any other object is looked up by position in ListItems. A failed lookup gives
            // -1, which is clamped to 0, so the search then starts from the top.
            var startIndex = 0;
            if (startAt != null)
            {
                try
                {
                    startIndex = Convert.ToInt32(startAt);
                }
                catch (Exception)
                {
                    if (startAt is string s)
                    {
                        // The search starts at the matched row itself, not after it. For example,
                        // if "Apple" is text at row 3 and is also the match, FindItem("Apple",
                        // startAt: "Apple") returns 3 again.
                        startIndex = Math.Max(0, FindItem(s));
                    }
                    else
                    {
                        startIndex = Math.Max(0, ListItems.IndexOf(startAt));
                    }
                }
            }

            // Returns the first matching index at or after startIndex, or -1 when nothing matches,
            // including when the list is empty.
            for (int i = startIndex; i < ListItems.Count; i++)
            {
                if (ListItems[i] is ListViewItem item)
                {
                    switch (matchType)
                    {
                        case ListViewFind.Text:
                            if (MatchString(item.Text, match, matchPartial))
                            {
                                return i;
                            }
                            break;
                        // Value mode checks only the sub-items. The item's own text is not
                        // compared here.
                        case ListViewFind.Value:
                            foreach (IListViewSubItem subItem in item.SubItems)
                            {
                                if (MatchString(subItem.Text, match, matchPartial))
                                {
                                    return i;
                                }
                            }
                            break;
                        // Tag mode checks the item's tag first and then each sub-item's tag. The
                        // first hit decides the row.
                        case ListViewFind.Tag:
                            if (MatchString(item.Tag, match, matchPartial))
                            {
                                return i;
                            }
                            foreach (IListViewSubItem subItem in item.SubItems)
                            {
                                if (MatchString(subItem.Tag, match, matchPartial))
                                {
                                    return i;
                                }
                            }
                            break;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Text that is null or empty never matches, even when match is empty too. Comparison is
        /// ordinal and case-sensitive.
        /// </summary>
        private bool MatchString(string text, string match, bool matchPartial)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            if (!matchPartial)
            {
                return string.CompareOrdinal(text, match) == 0;
            }
            else
            {
                // Partial means prefix. For example, text "ABC" matches "AB" but not "BC" or "ab".
                return text.StartsWith(match, StringComparison.Ordinal);
            }
        }

	    [NewlookMethod]
	    public int GetFirstVisible() {
		    // We don't have scrolling data, so we just remember the first visible item.
            return m_FirstVisibleItem == null ? -1 : m_ListItems.IndexOf(m_FirstVisibleItem);
	    }
		
        /// <summary>
        /// Updates the state of the list view. Call this after adding field items dynamically to update the ListView.
        /// </summary>
        [NewlookMethod, NewlookObsolete(true)]
        public bool Refresh()
        {
            // Always reports false and changes nothing.
            return false;

        }

        /// <summary>
        /// Exposes the base object name through the meta-info interface.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;
    }
}
