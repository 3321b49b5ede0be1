using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Represents a list box field.
    /// </summary>
    [ObjectClass(ObjectClass.AP_OC_LIST_BOX_FIELD)]
    [ControlType(ControlType.ListBox, true)]
    public class ListBoxField : ListBasedField, IListBoxField, IObjectMetaInfoAccessor
    {
        /// <summary>
        /// Caches the selected item's text. It stays null until Text is first read, and is then
        /// filled from BaseText, so later host updates are not picked up while it holds a value.
        /// </summary>
        string m_Text;
        /// <summary>
        /// Created lazily by DroppedFiles, so a field that never receives a drop never allocates a
        /// collection.
        /// </summary>
        Collection m_DroppedFiles;

        /// <summary>
        /// Constructs a new ListBoxField object.
        /// </summary>
        /// <param name="screen">The parent screen.</param>
        public ListBoxField(Screen screen)
            : this(screen, new HostField(screen.HostScreen) { Type = FieldType.AP_FT_LIST_BOX }) { }

        /// <summary>
        /// Constructs a new ListBoxField object.
        /// </summary>
        /// <param name="screen">The parent screen.</param>
        /// <param name="hostField">The HostField object associated with the list box field.</param>
        public ListBoxField(Screen screen, HostField hostField)
            : base(screen, hostField) { }

        #region Public Properties

        /// <summary>
        /// Gets or sets a value which allows drag/drop support.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which allows drag/drop support.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_ALLOW_DROP)]
        [Advanced]
        public bool AllowDrop
        {
            // Read through the string indexer on the base field. The cast to bool assumes the
            // stored value is already a bool, and it throws if the entry is null or holds another
            // type.
            get { return (bool)base["AllowDrop"]; }
            set { base["AllowDrop"] = value; }
        }

        /// <summary>
        /// Gets or sets the background color of the control.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of the control.")]
        [DefaultValue(16777215)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_BACKCOLOR)]
        public override LookColor BackColor
        {
            // Reads the colour under the list box's own property code and falls back to
            // BackColorDefault. The setter still writes through the base property.
            get { return GetColor(FieldPropertyCodes.AP_LBOXPROPERTY_BACKCOLOR, BackColorDefault); }
            set { base.BackColor = value; }
        }

        /// <summary>
        /// Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_CCSID)]
        [PropertyEditor("CCSIDPropertyEditor")]
        [Advanced]
        public override int CCSID
        {
            get { return base.CCSID; }
            set { base.CCSID = value; }
        }

        /// <summary>
        /// Gets the description of the list box field.
        /// </summary>
        [DefaultValue("")]
        [Browsable(false)]
        public override string Description
        {
            get
            {
                // Splits the selected item's text on '='. For "CODE=Customer name" the description
                // is "Customer name".
                string[] split = Text.Split('=');

                // With no '=' in the text, the field has no description and an empty string is
                // returned. That includes an empty Text, because splitting "" yields a single
                // element.
                if (split.Length == 1)
                    return string.Empty;

                // Only the part between the first and second '=' is returned. For "A=B=C" the
                // result is "B", and anything after the second '=' is dropped.
                return split[1];
            }
        }

        /// <summary>
        /// Gets a collection of dropped files if the control has a real drop.
        /// </summary>
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_DROPPED_FILES)]
        [ReadOnly(true)]
        [RuntimeOnly]
        public Collection DroppedFiles
        {
            // Never returns null. The first read creates and stores an empty collection.
            get { return m_DroppedFiles ?? (m_DroppedFiles = new Collection()); }
            // Goes through SetProperty so that observers hear about the change. Assigning null
            // makes the next read create a fresh empty collection.
            set { SetProperty(ref m_DroppedFiles, value); }
        }

        /// <summary>
        /// Gets or sets a value which determines if text should be shown in a bold font.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown in a bold font.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_FONTBOLD)]
        public override bool FontBold
        {
            get { return base.FontBold; }
            set { base.FontBold = value; }
        }

        /// <summary>
        /// Gets or sets a value which determines if text should be shown with an italic style.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown with an italic style.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_FONTITALIC)]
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
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_FONTNAME)]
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
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_FONTSIZE)]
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
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_FONTUNDERLINE)]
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
        [DefaultValue(0)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_FORECOLOR)]
        public override LookColor ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        /// <summary>
        /// Gets or sets a value which specfies the start of a group of controls.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which specfies the start of a group of controls.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_GROUP_START)]
        [Advanced]
        [NewlookObsolete(true)]
        public bool GroupStart
        {
            // Another untyped entry in the indexer. It is cast to bool, so only a bool may be
            // stored under "GroupStart".
            get { return (bool)base["GroupStart"]; }
            set { base["GroupStart"] = value; }
        }

        /// <summary>
        /// Gets or sets a value which determines if the control's size is adjusted to display a whole item.
        /// </summary>
        [PropertyCategory("List")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_INTEGRAL_HEIGHT)]
        [NewlookObsolete(true)]
        public bool IntegralHeight
        {
            // Cast to bool like the other indexer-backed flags, so "IntegralHeight" must hold a
            // bool.
            get { return (bool)base["IntegralHeight"]; }
            set { base["IntegralHeight"] = value; }
        }

        /// <summary>
        /// Gets or sets the data associated with each item in <see cref="P:List"/>.
        /// </summary>
        [PropertyCategory("List")]
        [Description("Gets or sets the data associated with each item in the List property.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_ITEM_DATA)]
        [Advanced]
        [RuntimeOnly]
        public override object ItemData
        {
            get { return base.ItemData; }
            set { base.ItemData = value; }
        }

        /// <summary>
        /// Gets or sets the data associated with each item in <see cref="P:List"/>.
        /// </summary>
        [PropertyCategory("List")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_DESIGN_ITER_ITEM_DATA)]
        [DisplayName("ItemData")]
        [Advanced]
        [DesignOnly(true)]
        public override string DesignerItemData
        {
            get { return base.DesignerItemData; }
            set { base.DesignerItemData = value; }
        }

        /// <summary>
        /// Gets or sets the list of values to be shown within the list.
        /// </summary>
        [PropertyCategory("List")]
        [Description("Gets or sets the list of values to be shown within the list.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_LIST)]
        [RuntimeOnly]
        public override object List
        {
            get { return base.List; }
            set { base.List = value; m_Text = null; }
        }

        /// <summary>
        /// Gets or sets the list of values to be shown within the list.
        /// </summary>
        [PropertyCategory("List")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_DESIGN_ITER_LIST)]
        [DisplayName("List")]
        [DesignOnly(true)]
        public override string DesignerList
        {
            get { return base.DesignerList; }
            set { base.DesignerList = value; }
        }

        /// <summary>
        /// Gets the current number of items within the list.
        /// </summary>
        [PropertyCategory("Runtime")]
        [Description("Gets the count of items within the list.")]
        [DefaultValue(null)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_LIST_COUNT)]
        [RuntimeOnly]
        public override int ListCount
        {
            // Read-only here; the count follows items added, inserted, removed or cleared through
            // the list methods.
            get { return base.ListCount; }
        }

        /// <summary>
        /// Gets or sets the index of the currently selected item.
        /// </summary>
        [PropertyCategory("Runtime")]
        [Description("Gets or sets the index of the currently selected item.")]
        [DefaultValue(-1)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_LIST_INDEX)]
        [RuntimeOnly]
        public override int ListIndex
        {
            get { return base.ListIndex; }
            set { base.ListIndex = value; }
        }

        /// <summary>
        /// Gets the index of the new item added with AddItem().
        /// </summary>
        [PropertyCategory("Runtime")]
        [Description("Gets the index of a new item that has been added.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_NEW_INDEX)]
        [RuntimeOnly]
        public override int NewIndex
        {
            // Read-only. It reports the position of the item most recently placed by AddItem,
            // which may differ from the index that was passed in.
            get { return base.NewIndex; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Change event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_ONCHANGE)]
        public string OnChange
        {
            // The stored value is cast to string, so the entry must be a string or null. A
            // non-string value throws InvalidCastException.
            get { return (string)base["OnChange"]; }
            set { base["OnChange"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Drop event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Drop event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_ONDROP)]
        [Advanced]
        public string OnDrop
        {
            get { return (string)base["OnDrop"]; }
            set { base["OnDrop"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the DblClick event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_ONDBLCLICK)]
        public string OnDblClick
        {
            get { return (string)base["OnDblClick"]; }
            set { base["OnDblClick"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the GotFocus event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_ONGOTFOCUS)]
        [Advanced]
        [SupportedProduct(SupportedProduct.AP_SYMPHONY)]
        public string OnGotFocus
        {
            get { return (string)base["OnGotFocus"]; }
            set { base["OnGotFocus"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the LostFocus event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_ONLOSTFOCUS)]
        [Advanced]
        [SupportedProduct(SupportedProduct.AP_SYMPHONY)]
        public string OnLostFocus
        {
            get { return (string)base["OnLostFocus"]; }
            set { base["OnLostFocus"] = value; }
        }

        /// <summary>
        /// Gets or sets a value which determines if the items within the list are sorted.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines if the items within the list are sorted.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_SORTED)]
        public override bool Sorted
        {
            get { return base.Sorted; }
            set { base.Sorted = value; }
        }

        /// <summary>
        /// Gets or sets a value which determines whether the Tab key can be used to set focus to the control.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_TABSTOP)]
        [Advanced]
        public override bool TabStop
        {
            // Unlike the other indexer reads, this one passes TabStopDefault as the fallback when
            // "TabStop" has no stored value.
            get { return (bool)base["TabStop", TabStopDefault]; }
            set { base["TabStop"] = value; }
        }

        /// <summary>
        /// Gets the text for the selected item in the list.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets the text for the selected item in the list.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_TEXT)]
        [RuntimeOnly]
        [ReadOnly(true)]
        public override string Text
        {
            get
            {
                // Fills the cache only once. After that, m_Text is never null unless it is
                // explicitly set to null.
                if (m_Text == null)
                {
                    string text = BaseText;

                    // A null BaseText is normalised to an empty string, so Description and
                    // GetVariableValue never see null from the first read.
                    m_Text = (string.IsNullOrEmpty(text)) ? string.Empty : text;
                }

                return m_Text;
            }
            set
            {
                // Compares against the getter rather than m_Text, so the cache is filled first.
                // Setting the same text again raises no change event and does not write to the
                // bound variable.
                if (Text != value)
                {
                    // The cache must be updated before the notification is raised, so that
                    // listeners reading Text see the new value.
                    m_Text = value;

                    OnPropertyChanged("Text");

                    // Pushes the new text into the bound variable. This keeps Variable
                    // synchronised in the direction from the control to the variable.
                    UpdateVariableFromValue(Variable, new Value(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the first visible item in the list.
        /// </summary>
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_TOP_INDEX)]
        [ReadOnly(true)]
        [RuntimeOnly]
        public int TopIndex
        {
            // Cast to int, so a null or missing "TopIndex" entry throws rather than returning 0.
            get { return (int)base["TopIndex"]; }
            set { base["TopIndex"] = value; }
        }

        /// <summary>
        /// Gets or sets the control's tool-tip text.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the control's tool-tip text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_TOOLTIP_TEXT)]
        public string ToolTipText
        {
            get { return (string)base["ToolTipText"]; }
            set { base["ToolTipText"] = value; }
        }

        /// <summary>
        /// Gets the control's type.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.ListBox)]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_TYPE)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type
        {
            // Fixed to ListBox whatever the underlying host field says, which matches the
            // ControlType attribute on the class.
            get { return ControlType.ListBox; }
        }

        /// <summary>
        /// Gets or sets the name of the variable that stays synchronized with the contents of the control.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.AP_LBOXPROPERTY_VARIABLE)]
        public string Variable
        {
            get { return base.Variable; }
            set { base.Variable = value; }
        }

        #endregion

        #region Public Methods

        #region IHostListBasedField Implementation

        /// <summary>
        /// Adds the specified <paramref name="value"/> to the end of the list.
        /// </summary>
        [NewlookMethod]
        public override int AddItem(object value)
        {
            // An index of -1 asks the base list to append the item at the end.
            return AddItem(value, -1);
        }

        /// <summary>
        /// Inserts the specified <paramref name="value"/> into the list.
        /// </summary>
        /// <param name="value">The item to add to the list.</param>
        /// <param name="index">The index for the item.</param>
        [NewlookMethod]
        public override int AddItem(object value, int index)
        {
            return base.AddItem(value, index);
        }

        /// <summary>
        /// Removes the specified item from the control's list.
        /// </summary>
        /// <param name="index">The index of an item to remove.</param>
        [NewlookMethod]
        public override int RemoveItem(int index)
        {
            return base.RemoveItem(index);
        }

        /// <summary>
        /// Clears all items from the list.
        /// </summary>
        [NewlookMethod]
        public override int Clear()
        {
            int result = base.Clear();
            m_Text = null;
            return result;
        }

        #endregion

        /// <summary>
        /// Gets the current value of the variable referenced by <see cref="P:ListBoxField.Variable"/>.
        /// </summary>
        /// <returns>The current value of the variable referenced by <see cref="P:ListBoxField.Variable"/>.</returns>
        public Value? GetVariableValue()
        {
            // Reports the selected item's text as the variable value. The value is never null,
            // because Text never returns null on first read.
            return new Value(Text);
        }

        /// <summary>
        /// Updates the value of the variable referenced by <see cref="P:ListBoxField.Variable"/>.
        /// </summary>
        /// <param name="value">The new value of the variable referenced by <see cref="P:ListBoxField.Variable"/>.</param>
        public void UpdateVariableValue(Value value)
        {
            // Routes through the Text setter, so an equal value is ignored and a changed value is
            // written back to the variable and raises a notification. The explicit cast depends on
            // Value supporting conversion to string.
            Text = (string)value;
        }

        /// <summary>
        /// Creates an exact copy of this field.
        /// </summary>
        /// <returns>
        /// An exact copy of this field.
        /// </returns>
        public override Field Clone()
        {
            // Uses the single-argument constructor, so the clone gets a new HostField of type list
            // box. Copy then brings across the property values.
            ListBoxField clone = new ListBoxField(Screen);

            clone.Copy(this);

            return clone;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Default footprint used when the control is first placed on a screen: 120 by 120.
        /// </summary>
        internal override Size GetDefaultSize()
        {
            return new Size(120, 120);
        }

        #endregion

        /// <summary>
        /// Explicit implementation that exposes the base ObjectName through the interface without
        /// adding a public member.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName { get { return base.ObjectName; } }
    }
}
