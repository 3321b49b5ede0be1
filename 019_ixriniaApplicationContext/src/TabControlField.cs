using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ixrinia.Utilities;
using ixrinia.Recognition;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Configuration;
using ixrinia.Utilities.Observables;

namespace ixrinia.ApplicationContext
{

	/// <summary>
	/// A class representing a tab control field in the recognition framework (e.g. a 5250/3270/VT screen).
	/// </summary>
	/// <remarks>
	/// This class corresponds directly with the host control type <see cref="ControlType.TabControl"/>.
	/// </remarks>
	[ObjectClass(ObjectClass.Fields)]
	[ControlType(ControlType.TabControl, true)]
	[ControlDesigner("TabControlDesigner")]
	[ControlSizing(ControlSizingMode.TopLeft)]
	public sealed class TabControlField : Field, ITabControlField
	{
	    private TabPageCollection m_TabPageCollection;
        private ObservableItemPropertyChangedCollection<ITabPageField> m_ObservableItemCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabControlField"/> class.
        /// </summary>
        /// <param name="screen">The screen.</param>
        public TabControlField(Screen screen)
			: this(screen, new HostField(screen.HostScreen) { Type = FieldType.TabControl })
		{
		}

        /// <summary>
        /// Used when a host field already exists. The screen-only constructor builds a new
        /// TabControl host field and then calls this one.
        /// </summary>
        public TabControlField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {
        }


        /// <summary>
        /// Clean up any system resources being used.
        /// </summary>
        /// <param name="dispose">true to release managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool dispose)
        {
            // Base cleanup runs first, before the page collection is released.
            base.Dispose(dispose);

            // The tab collection and its observer are only created together, so one null check
            // covers both. The observer is disposed after the collection it wraps.
            if (m_TabPageCollection != null)
            {
                m_TabPageCollection.Dispose();
                m_TabPageCollection = null;
                m_ObservableItemCollection.Dispose();
                m_ObservableItemCollection = null;
            }
        }

		/// <summary>
		/// Gets or sets the active tab page.
		/// </summary>
		/// <value>The active tab page.</value>
		[PropertyCategory("Misc")]
		[Description("Gets or sets the active tab page.")]
		[DefaultValue(0)]
		[PropertyCode((int)TabControlPropertyCodes.ActivePageIndex)]
		public int ActivePageIndex
		{
			// The stored value can point at a page that has since been hidden or removed, so it is
			// checked on every read rather than only when it is set.
			get
			{
                var index = (int)this["ActivePageIndex"];

                return ValidateTabPageIndex(index);
            }
            set
            {
                // Clamping in this order means an empty collection stores 0 (Min gives -1, then
                // Max gives 0). The getter still reports -1 until a visible page exists.
                value = Math.Min(value, TabPages.Count - 1);
                value = Math.Max(value, 0);

                // Visibility is not checked when the value is stored; the getter substitutes a
                // visible page when it is read.
                this["ActivePageIndex"] = value;
            }
        }

		/// <summary>
		/// Gets or sets the TabPage alignment.
		/// </summary>
		/// <value>The alignment.</value>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets the tab page alignment.")]
		[DefaultValue(TabAlignment.Top)]
		[PropertyCode((int)TabControlPropertyCodes.Alignment)]
		[TypeConverter(typeof(EnumConverter<TabAlignment>))]
		[SupportedProduct(SupportedProduct.Extra)]
        [Advanced]
        public TabAlignment Alignment
		{
			get
			{
				return (TabAlignment)this["Alignment"];
			}
			set
			{
				this["Alignment"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the Coded Character Set Identifier (CCSID), which defines the code page/character set in which the text will be displayed.
		/// </summary>
		/// <value>The CCSID.</value>
		[PropertyCategory("Font")]
		[Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
		[PropertyCode((int)FieldPropertyCodes.CCSID)]
		[PropertyEditor("CCSIDPropertyEditor")]
		[Advanced]
		public override int CCSID
		{
			get
			{
				return base.CCSID;
			}
			set
			{
				base.CCSID = value;
			}
		}

		/// <summary>
		/// Gets or sets a value which determines whether text should be displayed with a bold font style.
		/// </summary>
		/// <value><c>true</c> if text should be displayed with a bold font style; otherwise, <c>false</c>.</value>
		[PropertyCategory("Font")]
		[Description("Gets or sets a value which determines if text should be shown in a bold font.")]
		[DefaultValue(false)]
		[PropertyCode((int)FieldPropertyCodes.FontBold)]
		public override bool FontBold
		{
			get
			{
				return base.FontBold;
			}
			set
			{
				base.FontBold = value;
			}
		}

		/// <summary>
		/// Gets or sets a value which determines whether text should be displayed with an italic font style.
		/// </summary>
		/// <value><c>true</c> if text should be displayed with an italic font style; otherwise, <c>false</c>.</value>
		[PropertyCategory("Font")]
		[Description("Gets or sets a value which determines if text should be shown with an italic style.")]
		[DefaultValue(false)]
		[PropertyCode((int)FieldPropertyCodes.FontItalic)]
		public override bool FontItalic
		{
			get
			{
				return base.FontItalic;
			}
			set
			{
				base.FontItalic = value;
			}
		}

		/// <summary>
		/// Gets or sets the font family name used to display text on the screen.
		/// </summary>
		/// <value>The font family name.</value>
		[PropertyCategory("Font")]
		[Description("Gets or sets the name of the font family used to display text.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.FontName)]
		[PropertyEditor("FontNamePropertyEditor")]
		public override string FontName
		{
			get
			{
				return base.FontName;
			}
			set
			{
				base.FontName = value;
			}
		}

		/// <summary>
		/// Gets or sets the font size (in points) used to display text on the screen.
		/// </summary>
		/// <value>The font size (in points).</value>
		[PropertyCategory("Font")]
		[Description("Gets or sets the font point size used to display text.")]
		[DefaultValue(11)]
		[PropertyCode((int)FieldPropertyCodes.FontSize)]
		[PropertyEditor("FontSizePropertyEditor")]
		public override int FontSize
		{
			get
			{
				return base.FontSize;
			}
			set
			{
				base.FontSize = value;
			}
		}

		/// <summary>
		/// Gets or sets a value which determines whether text should be displayed with an underlined font style.
		/// </summary>
		/// <value><c>true</c> if text should be displayed with an underlined font style; otherwise, <c>false</c>.</value>
		[PropertyCategory("Font")]
		[Description("Gets or sets a value which determines if text should be shown underlined.")]
		[DefaultValue(false)]
		[PropertyCode((int)FieldPropertyCodes.FontUnderline)]
		public override bool FontUnderline
		{
			get
			{
				return base.FontUnderline;
			}
			set
			{
				base.FontUnderline = value;
			}
		}

		/// <summary>
		/// Gets or sets a value which, when true, causes tab items to highlight as the mouse pointer passes over them.
		/// </summary>
		/// <value><c>true</c> if mouse rollover tab highlighting is enabled; otherwise, <c>false</c>.</value>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which enables mouse hot-tracking on tab items.")]
		[DefaultValue(true)]
		[PropertyCode((int)TabControlPropertyCodes.HotTrack)]
		[DesignOnly(true)]
		[Advanced]
		[NewlookObsolete(true)]
		public bool HotTrack
		{
			get
			{
				return (bool)this["HotTrack"];
			}
			set
			{
				this["HotTrack"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the associated ImageList control name, which contains the images to show on the tab items.
		/// </summary>
		/// <value>The name of the associated image list.</value>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the name of the ImageList control which is associated with this control.")]
		[DefaultValue("")]
		[PropertyCode((int)TabControlPropertyCodes.ImageList)]
		[Advanced]
		public string ImageList
		{
			get
			{
				return (string)this["ImageList"];
			}
			set
			{
				this["ImageList"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value which determines whether the tab control displays multiple rows of tab items.
		/// </summary>
		/// <value><c>true</c> if multi line; otherwise, <c>false</c>.</value>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which determines whether the tab control can show multiple rows of tab items.")]
		[DefaultValue(false)]
		[PropertyCode((int)TabControlPropertyCodes.MultiLine)]
		[SupportedProduct(SupportedProduct.Extra)]
		[NewlookObsolete(true)]
		public bool MultiLine
		{
			get
			{
				return (bool)this["MultiLine"];
			}
			set
			{
				this["MultiLine"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Click event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the Click event occurs.</value>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnClick)]
		public string OnClick
		{
			get
			{
				return (string)this["OnClick"];
			}
			set
			{
				this["OnClick"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the DblClick event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the DblClick event occurs.</value>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnDblClick)]
		[SupportedProduct(SupportedProduct.Extra)]
		public string OnDblClick
		{
			get
			{
				return (string)this["OnDblClick"];
			}
			set
			{
				this["OnDblClick"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the GotFocus event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the GotFocus event occurs.</value>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnGotFocus)]
		[Advanced]
		[SupportedProduct(SupportedProduct.Extra)]
		public string OnGotFocus
		{
			get
			{
				return (string)this["OnGotFocus"];
			}
			set
			{
				this["OnGotFocus"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the LostFocus event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the LostFocus event occurs.</value>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnLostFocus)]
		[Advanced]
		[SupportedProduct(SupportedProduct.Extra)]
		public string OnLostFocus
		{
			get
			{
				return (string)this["OnLostFocus"];
			}
			set
			{
				this["OnLostFocus"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the TabControl's SelChanged event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the TabControl's SelChanged event occurs.</value>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the SelChanged event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)TabControlPropertyCodes.OnSelChanged)]
		public string OnSelChanged
		{
			get
			{
				return (string)this["OnSelChanged"];
			}
			set
			{
				this["OnSelChanged"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the TabControl's SelChanging event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the TabControl's SelChanging event occurs.</value>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the SelChanging event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)TabControlPropertyCodes.OnSelChanging)]
		public string OnSelChanging
		{
			get
			{
				return (string)this["OnSelChanging"];
			}
			set
			{
				this["OnSelChanging"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value which determines how tab items are sized.
		/// </summary>
		/// <value>The size mode.</value>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets the manner in which the tab items are sized.")]
		[DefaultValue(TabSizeMode.Normal)]
		[PropertyCode((int)TabControlPropertyCodes.SizeMode)]
		[TypeConverter(typeof(EnumConverter<TabSizeMode>))]
		[NewlookObsolete(true)]
		public TabSizeMode SizeMode
		{
			get
			{
				return (TabSizeMode)this["SizeMode"];
			}
			set
			{
				this["SizeMode"] = value;
			}
		}

		/// <summary>
		/// Gets the collection of child TabPageField objects belonging to the TabControlField.
		/// </summary>
		/// <value>The collection of child TabPageField objects.</value>
		[PropertyCategory("Misc")]
		[Description("Gets the collection of tab pages.")]
		[DefaultValue((string)null)]
		[PropertyCode((int)TabControlPropertyCodes.TabPages)]
		[PropertyEditor("TabPageCollectionPropertyEditor")]
		public ITabPageCollection TabPages
		{
			get
			{
				return GetTabPageCollection();
			}
		}

		/// <summary>
		/// Gets or sets a value which determines whether the Tab key can be used to set focus to the control. Note that any location-based tab stops behave as if this value is false.
		/// </summary>
		/// <value><c>true</c> if a Tab key stop is required; otherwise, <c>false</c>.</value>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
		[DefaultValue(true)]
		[PropertyCode((int)FieldPropertyCodes.TabStop)]
		[Advanced]
		public override bool TabStop
		{
			get
			{
				// Reads fall back to TabStopDefault when no value has been stored, not to a fixed
				// constant.
				return (bool)this["TabStop", this.TabStopDefault];
			}
			set
			{
				this["TabStop"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value which determines how tab items appear.
		/// </summary>
		/// <value>The tab appearance.</value>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets how the tab items will appear.")]
		[DefaultValue(TabStyle.Normal)]
		[PropertyCode((int)TabControlPropertyCodes.TabStyle)]
		[TypeConverter(typeof(EnumConverter<TabStyle>))]
		[Advanced]
		public TabStyle TabStyle
		{
			get
			{
				return (TabStyle)this["TabStyle"];
			}
			set
			{
				this["TabStyle"] = value;
			}
		}

		/// <summary>
		/// Specifies whether the control will receive focus when the user clicks on it.
		/// </summary>
		/// <value><c>true</c> if TakeFocusOnClick is set; otherwise, <c>false</c>.</value>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which specifies if the control will receive focus when the user clicks on it.")]
		[DefaultValue(true)]
		[PropertyCode((int)FieldPropertyCodes.TakeFocusOnClick)]
		[Advanced]
		[NewlookObsolete(true)]
		public bool TakeFocusOnClick
		{
			get
			{
				return (bool)this["TakeFocusOnClick"];
			}
			set
			{
				this["TakeFocusOnClick"] = value;
			}
		}

		/// <summary>
		/// Gets the control's type enumeration value.
		/// </summary>
		/// <value>The control type code.</value>
		[PropertyCategory("Misc")]
		[Description("Gets the control's type.")]
		[DefaultValue(ControlType.TabControl)]
		[PropertyCode((int)FieldPropertyCodes.Type)]
		[TypeConverter(typeof(EnumConverter<ControlType>))]
		[Advanced]
		public override ControlType Type
		{
			// Always TabControl, whatever the host field's own type says.
			get
			{
				return ControlType.TabControl;
			}
		}

		/// <summary>
		/// Gets or sets the name of the variable that stays synchronized with the contents of the control.
		/// </summary>
		/// <value>The variable name.</value>
		[PropertyCategory("Misc")]
		[Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.Variable)]
		[NewlookObsolete(true)]
		public new string Variable
		{
			get
			{
				return base.Variable;
			}
			set
			{
				base.Variable = value;
			}
		}


		/// <summary>
		/// Only tab pages can be children. The position and size arguments are not used, because
		/// pages are added by name and text alone and no id is given.
		/// </summary>
		public IField AddChild(string name, ControlType type, string text, int left, int top, int width, int height)
		{
			if (type != ControlType.TabPage)
				throw new ArgumentException(string.Format("Type '{0}' is invalid for field of type '{1}'.", type, this.Type));

			// Adding through TabPages creates the collection if it does not exist yet.
			return this.TabPages.Add(name, text, null);
		}


		public ixrinia.Utilities.TriggerResult Click()
		{
			var result = ixrinia.Utilities.TriggerResult.Default;

			// A hyperlink in OnClick takes the place of the script. When a link is opened, no
			// trigger runs and the result stays at Default.
			if (OpenHyperlink(OnClick) == false)
			{
				result = TriggerEvent("OnClick", OnClick);
			}

			// The click is passed on in both cases, with whatever result was reached.
			BubbleClickEvent(result);

			return result;
		}


		public ixrinia.Utilities.TriggerResult DblClick()
		{
			// Unlike Click, no hyperlink check is made; the name is always handled as a script.
			var result = TriggerEvent("OnDblClick", OnDblClick);

			BubbleDblClickEvent(result);

			return result;
		}


		/// <summary>
		/// The clone gets its own new host field from the screen constructor; Copy then takes the
		/// values from this control.
		/// </summary>
		public override Field Clone()
		{
			var clone = new TabControlField(this.Screen);
			clone.Copy(this);

			return clone;
		}


		public override DisplayCategory DisplayCategory
		{
			get { return DisplayCategory.UNKNOWNUNPROTECTED; }
		}


		/// <summary>
		/// Size used when a new control is placed without explicit dimensions: 240 wide, 120 high.
		/// </summary>
		internal override System.Drawing.Size GetDefaultSize()
		{
			return new System.Drawing.Size(240, 120);
		}

		/// <summary>
		/// Returns the index of a visible page, or -1 when there are no pages or none is visible.
		/// An index past the end is first pulled back to the last page. If the requested page is
		/// hidden, the nearest visible page counting down from the end is used instead of the one
		/// next to the request. Example: with 3 pages and a request of 5, page 2 is tried first; if
		/// page 2 is hidden and page 1 is visible, the result is 1.
		/// </summary>
		private int ValidateTabPageIndex(int tabIndex)
		{
			TabPageCollection collection = GetTabPageCollection();

			if (collection == null)
				return -1;

			// Negative indexes are not raised here; they fail the range check below and fall
			// through to the scan.
			if (tabIndex >= collection.Count)
				tabIndex = collection.Count - 1;

			// Try the requested tab page index first
			if (tabIndex >= 0 && tabIndex < collection.Count && TabPage(tabIndex).Visible)
				return tabIndex;

			// If not found go last to first to find any valid tab index
			for (int i = collection.Count; i >= 0; i--)
			{
				// On the first pass i equals Count, and TabPage returns null for that index, so
				// only real pages from Count-1 down to 0 are tested.
				ITabPageField page = TabPage(i);

				if (page != null && page.Visible)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns null for any index at or past the end instead of throwing, which the fallback
		/// scan in ValidateTabPageIndex depends on.
		/// </summary>
		private ITabPageField TabPage(int iIndex)
		{
			TabPageCollection collection = GetTabPageCollection();

			if (iIndex >= collection.Count)
				return null;
			else
				return collection[iIndex];
		}

		/// <summary>
		/// Hiding or showing a page can change the page the ActivePageIndex getter returns even
		/// though the stored value is the same, so listeners are told to read it again.
		/// </summary>
		private void OnChildItemPropertyChanged(object sender, CollectionItemPropertyChangedEventArgs<ITabPageField> args)
		{
			if (args.PropertyName == "Visible")
			{
				this.OnPropertyChanged("ActivePageIndex");
			}
		}

		/// <summary>
		/// Created on first use, together with its observer, so the two fields are always both null
		/// or both set. The observer only relays page "Visible" changes to
		/// OnChildItemPropertyChanged.
		/// </summary>
		private TabPageCollection GetTabPageCollection()
		{
			if (m_TabPageCollection == null)
			{
				m_TabPageCollection = new TabPageCollection(this.Screen, this);
				m_ObservableItemCollection = new ObservableItemPropertyChangedCollection<ITabPageField>(m_TabPageCollection);
				// The handler is wrapped weakly so the observer's subscription does not by itself
				// keep this control alive. The second delegate lets the wrapper detach itself from
				// the event once the control has been collected.
				m_ObservableItemCollection.CollectionItemPropertyChanged += WeakEventHandler.Wrap<EventHandler<CollectionItemPropertyChangedEventArgs<ITabPageField>>>(
					this.OnChildItemPropertyChanged,
					eventHandler => { m_ObservableItemCollection.CollectionItemPropertyChanged -= eventHandler; });
			}

			return m_TabPageCollection;
		}


		/// <summary>
		/// Explicit implementation that forwards to the base name, so the interface sees the same
		/// object name as the field.
		/// </summary>
		string IObjectMetaInfoAccessor.ObjectName
		{
			get { return base.ObjectName; }
		}
	}


	/// <summary>
	/// Represents a collection of TabPageField objects.
	/// </summary>
	public sealed class TabPageCollection : IndexedFieldCollection<TabPageField>, ITabPageCollection
	{
		/// <summary>
		/// Only the owning field is bound here; the page field type is fixed to TabPage for every
		/// item in this collection.
		/// </summary>
		internal TabPageCollection(Screen screen, Field field)
			: base(screen, field, FieldType.TabPage)
		{
		}


		ITabPageField ITabPageCollection.Add(string name, string text, int? id)
		{
			return this.Add(name, text, id);
		}


		/// <summary>
		/// The cast throws InvalidCastException for an ITabPageField that is not a TabPageField.
		/// </summary>
		public void Reorder(ITabPageField field, int newIndex)
		{
			base.Reorder((TabPageField)field, newIndex);
		}


		/// <summary>
		/// Items are enumerated through the interface type so callers only see ITabPageField.
		/// </summary>
		IEnumerator<ITabPageField> IEnumerable<ITabPageField>.GetEnumerator()
		{
			return this.Items.Cast<ITabPageField>().GetEnumerator();
		}


		/// <summary>
		/// Removes the specified TabPageField from the collection.
		/// </summary>
		/// <param name="field">The TabPageField to remove.</param>
		public void Remove(ITabPageField field)
		{
			// The same cast rule applies here: only TabPageField instances can be removed.
			base.Remove((TabPageField)field);
		}


		ITabPageField IReadOnlyList<ITabPageField>.this[int index]
		{
			get { return this[index]; }
		}


	}
}
