/*
 * Models a navigation control whose children are groups, with most settings read and written
 * through the base field's string-keyed indexer. The group list is created lazily by
 * GetGroupCollection, which also wraps it in an observable collection that reports property
 * changes on individual groups. When a group's Visible changes, a change for ActiveGroupIndex is
 * raised, because that getter recomputes the active index by stepping back to the nearest visible
 * group. SmartNavGroupCollection adapts the indexed field collection to the group interfaces by
 * casting between the interface and the concrete group type.
 */
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Utilities.Observables;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ixrinia.ApplicationContext
{
	[ObjectClass(ObjectClass.Navigation)]
	[ControlType((object)ControlType.SmartNav, haveChildren: true)]
	[ControlSizing(ControlSizingMode.None)]
	[ControlDesigner("SmartNavControlDesigner")]
	public class SmartNavField : Field, ISmartNavField, IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IControlContainerField, IFontFacet
	{
		/// <summary>
		/// Stays null until Groups or a helper first needs it, and is reset to null on dispose.
		/// </summary>
		private SmartNavGroupCollection m_GroupCollection;

		/// <summary>
		/// Created in the same step as m_GroupCollection, so the two are either both null or both
		/// set.
		/// </summary>
		private ObservableItemPropertyChangedCollection<ISmartNavGroupField> m_ObservableItemCollection;

		[PropertyCategory("Misc")]
		[Description("Gets or sets the active group index.")]
		[DefaultValue(0)]
		[PropertyCode(SmartNavPropertyCodes.ActiveGroupIndex)]
		public int ActiveGroupIndex
		{
			get
			{
				// The stored value is not returned as is; it is clamped to the list and moved back
				// to a visible group. For example, with 3 groups, a stored 5 and group 2 hidden,
				// the value is clamped to 2 and then returned as 1.
				int index = (int)this["ActiveGroupIndex"];
				return ValidateNavGroupIndex(index);
			}
			set
			{
				// Clamps to the range 0 to Count - 1. With 3 groups, 7 becomes 2 and -5 becomes 0.
				// With no groups, Min gives -1 and Max raises it to 0. Visibility is not checked
				// here; the getter applies it on each read.
				value = Math.Min(value, Groups.Count - 1);
				value = Math.Max(value, 0);
				this["ActiveGroupIndex"] = value;
			}
		}

		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which allows drag/drop support.")]
		[DefaultValue(false)]
		[PropertyCode(FieldPropertyCodes.AllowDragDrop)]
		[Advanced]
		[NewlookObsolete(false)]
		public bool AllowDrop
		{
			get
			{
				return (bool)this["AllowDrop"];
			}
			set
			{
				this["AllowDrop"] = value;
			}
		}

		[PropertyCategory("Appearance")]
		[Description("Gets or sets the border color of the control.")]
		[DefaultValue(11251123)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.BorderColor)]
		[SupportedSkin(Skins.Classic)]
		public LookColor BorderColor
		{
			get
			{
				return (LookColor)this["BorderColor"];
			}
			set
			{
				this["BorderColor"] = value;
			}
		}

		[PropertyCategory("Font")]
		[Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
		[PropertyCode(FieldPropertyCodes.CCSID)]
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

		[PropertyCategory("Font")]
		[Description("Gets or sets a value which determines if text should be shown in a bold font.")]
		[DefaultValue(false)]
		[PropertyCode(FieldPropertyCodes.FontBold)]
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

		[PropertyCategory("Font")]
		[Description("Gets or sets a value which determines if text should be shown with an italic style.")]
		[DefaultValue(false)]
		[PropertyCode(FieldPropertyCodes.FontItalic)]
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

		[PropertyCategory("Font")]
		[Description("Gets or sets the name of the font family used to display text.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.FontName)]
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

		[PropertyCategory("Font")]
		[Description("Gets or sets the font point size used to display text.")]
		[DefaultValue(11)]
		[PropertyCode(FieldPropertyCodes.FontSize)]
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

		[PropertyCategory("Font")]
		[Description("Gets or sets a value which determines if text should be shown underlined.")]
		[DefaultValue(false)]
		[PropertyCode(FieldPropertyCodes.FontUnderline)]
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

		public LookColor ForeColor
		{
			get
			{
				// Unlike the other stored properties, the read passes ForeColorDefault to the
				// indexer along with the key.
				return (LookColor)this["ForeColor", ForeColorDefault];
			}
			set
			{
				this["ForeColor"] = value;
			}
		}

		[PropertyCategory("Misc")]
		[Description("Gets the collection of groups.")]
		[DefaultValue(null)]
		[PropertyCode(SmartNavPropertyCodes.Groups)]
		[PropertyEditor("SmartNavGroupCollectionPropertyEditor")]
		public ISmartNavGroupCollection Groups
		{
			get
			{
				// Reading Groups has a side effect: on first access it builds the collection and
				// subscribes to property changes on its items.
				return GetGroupCollection();
			}
		}

		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which specfies the start of a group of controls.")]
		[DefaultValue(false)]
		[PropertyCode(FieldPropertyCodes.GroupStart)]
		[Advanced]
		[NewlookObsolete(true)]
		public bool GroupStart
		{
			get
			{
				return (bool)this["GroupStart"];
			}
			set
			{
				this["GroupStart"] = value;
			}
		}

		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnClick)]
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

		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnDblClick)]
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

		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Drop event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnDrop)]
		[Advanced]
		[NewlookObsolete(false)]
		public string OnDrop
		{
			get
			{
				return (string)this["OnDrop"];
			}
			set
			{
				this["OnDrop"] = value;
			}
		}

		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnGotFocus)]
		[Advanced]
		[SupportedProduct(SupportedProduct.OSK)]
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

		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnLostFocus)]
		[Advanced]
		[SupportedProduct(SupportedProduct.OSK)]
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

		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the MouseEnter event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnMouseEnter)]
		[Advanced]
		[SupportedProduct(SupportedProduct.OSK)]
		public string OnMouseEnter
		{
			get
			{
				return (string)this["OnMouseEnter"];
			}
			set
			{
				this["OnMouseEnter"] = value;
			}
		}

		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the MouseExit event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnMouseExit)]
		[Advanced]
		[SupportedProduct(SupportedProduct.OSK)]
		public string OnMouseExit
		{
			get
			{
				return (string)this["OnMouseExit"];
			}
			set
			{
				this["OnMouseExit"] = value;
			}
		}

		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the SelChanged event occurs.")]
		[DefaultValue("")]
		[PropertyCode(SmartNavPropertyCodes.OnSelChanged)]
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

		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the SelChanging event occurs.")]
		[DefaultValue("")]
		[PropertyCode(SmartNavPropertyCodes.OnSelChanging)]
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

		[PropertyCategory("Misc")]
		[Description("Gets or sets the control's tool-tip text.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.ToolTipText)]
		public string ToolTipText
		{
			get
			{
				return (string)this["ToolTipText"];
			}
			set
			{
				this["ToolTipText"] = value;
			}
		}

		[PropertyCategory("Misc")]
		[Description("Gets the control's type.")]
		[DefaultValue(ControlType.SmartNav)]
		[PropertyCode(FieldPropertyCodes.Type)]
		[TypeConverter(typeof(EnumConverter<ControlType>))]
		[Advanced]
		public override ControlType Type
		{
			get
			{
				// Always reports SmartNav, whatever value might be stored under the Type key.
				return ControlType.SmartNav;
			}
		}

		/// <summary>
		/// Creates its own host field on the screen's host screen, typed as a SmartNav field, and
		/// hands it to the main constructor.
		/// </summary>
		public SmartNavField(Screen screen)
			: this(screen, new HostField(screen.HostScreen)
			{
				Type = FieldType.SmartNav
			})
		{
		}

		public SmartNavField(Screen screen, HostField hostField)
			: base(screen, hostField)
		{
		}

		protected override void Dispose(bool dispose)
		{
			// Base disposal runs first. After that, the group collection and its observable
			// wrapper are released, and the fields are set to null so a later access would build
			// new ones.
			base.Dispose(dispose);
			// Only m_GroupCollection is checked, because both fields are assigned together in
			// GetGroupCollection.
			if (m_GroupCollection != null)
			{
				m_GroupCollection.Dispose();
				m_GroupCollection = null;
				m_ObservableItemCollection.Dispose();
				m_ObservableItemCollection = null;
			}
		}

		/// <summary>
		/// Only groups can be children, so any other type throws. The name and text are kept, but
		/// the position and size arguments are ignored and the group is added with no id.
		/// </summary>
		public IField AddChild(string name, ControlType type, string text, int left, int top, int width, int height)
		{
			if (type != ControlType.SmartNavGroup)
			{
				throw new ArgumentException($"Type '{type}' is invalid for field of type '{Type}'.");
			}
			return Groups.Add(name, text, null);
		}

		/// <summary>
		/// The clone gets a new host field through the single-argument constructor, and Copy then
		/// transfers this field's state onto it.
		/// </summary>
		public override Field Clone()
		{
			SmartNavField smartNavField = new SmartNavField(Screen);
			smartNavField.Copy(this);
			return smartNavField;
		}

		public override DisplayCategory DisplayCategory
		{
			get
			{
				return DisplayCategory.EXTENDED;
			}
		}

		public override bool TabStop
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// When OpenHyperlink handles the OnClick value, no script is run and the result stays
		/// NotTriggered. The result is passed on through BubbleClickEvent in either case.
		/// </summary>
		public TriggerResult Click()
		{
			TriggerResult triggerResult = TriggerResult.NotTriggered;
			if (!OpenHyperlink(OnClick))
			{
				triggerResult = TriggerEvent("OnClick", OnClick, null);
			}
			BubbleClickEvent(triggerResult);
			return triggerResult;
		}

		/// <summary>
		/// Returns the highest index no greater than iIndex (after clamping to Count - 1) whose
		/// group exists and is visible. It returns -1 when no group qualifies or the list is empty,
		/// because with Count 0 the start is -1 and the loop never runs.
		/// </summary>
		protected int ValidateNavGroupIndex(int iIndex)
		{
			SmartNavGroupCollection groupCollection = GetGroupCollection();
			if (iIndex >= groupCollection.Count)
			{
				iIndex = groupCollection.Count - 1;
			}
			int i;
			// Walks backward so that a hidden active group passes to the nearest visible group
			// before it, never to one after it.
			for (i = iIndex; i >= 0; i--)
			{
				ISmartNavGroupField iSmartNavGroupField = NavGroup(i);
				if (iSmartNavGroupField != null && iSmartNavGroupField.Visible)
				{
					break;
				}
			}
			// After a full loop with no match, i has been decremented to -1, which is the "none"
			// result.
			return i;
		}

		/// <summary>
		/// Returns null for an index at or past Count. Negative indexes are not checked here;
		/// ValidateNavGroupIndex only passes values of 0 or more.
		/// </summary>
		protected ISmartNavGroupField NavGroup(int iIndex)
		{
			SmartNavGroupCollection groupCollection = GetGroupCollection();
			if (iIndex >= groupCollection.Count)
			{
				return null;
			}
			return groupCollection[iIndex];
		}

		private void OnChildItemPropertyChanged(object sender, CollectionItemPropertyChangedEventArgs<ISmartNavGroupField> args)
		{
			// A Visible change on any group can change the computed ActiveGroupIndex without its
			// stored value changing, so listeners are told to read it again.
			if (args.PropertyName == "Visible")
			{
				OnPropertyChanged("ActiveGroupIndex");
			}
		}

		private SmartNavGroupCollection GetGroupCollection()
		{
			if (m_GroupCollection == null)
			{
				m_GroupCollection = new SmartNavGroupCollection(Screen, this);
				// The wrapper is built over the group collection so that changes to properties of
				// individual items surface as one event.
				m_ObservableItemCollection = new ObservableItemPropertyChangedCollection<ISmartNavGroupField>((IEnumerable)m_GroupCollection);
				// The handler goes through WeakEventHandler.Wrap together with a callback that
				// detaches the handler it is given from CollectionItemPropertyChanged.
				m_ObservableItemCollection.CollectionItemPropertyChanged += WeakEventHandler.Wrap(new EventHandler<CollectionItemPropertyChangedEventArgs<ISmartNavGroupField>>(OnChildItemPropertyChanged), delegate(EventHandler<CollectionItemPropertyChangedEventArgs<ISmartNavGroupField>> eventHandler)
				{
					m_ObservableItemCollection.CollectionItemPropertyChanged -= eventHandler;
				});
			}
			return m_GroupCollection;
		}

		string IObjectMetaInfoAccessor.ObjectName
		{
			get
			{
				// The explicit interface member returns the base field's ObjectName.
				return base.ObjectName;
			}
		}
	}
    /// <summary>
    /// Exposes the group list through ISmartNavGroupField-typed members over an
    /// IndexedFieldCollection of SmartNavGroupField, which is bound to the owning field and the
    /// SmartNavGroup field type.
    /// </summary>
    public sealed class SmartNavGroupCollection : IndexedFieldCollection<SmartNavGroupField>, ISmartNavGroupCollection, IReadOnlyList<ISmartNavGroupField>, IReadOnlyCollection<ISmartNavGroupField>, IEnumerable<ISmartNavGroupField>, IEnumerable, IMove
    {
        internal SmartNavGroupCollection(Screen screen, Field field)
            : base(screen, field, FieldType.SmartNavGroup)
        {
        }

        ISmartNavGroupField ISmartNavGroupCollection.Add(string name, string text, int? id)
        {
            // Forwards to the base Add and returns the concrete group as the interface.
            return Add(name, text, id);
        }

        public void Reorder(ISmartNavGroupField field, int newIndex)
        {
            // The cast throws InvalidCastException when the argument is an ISmartNavGroupField
            // that is not a SmartNavGroupField.
            base.Reorder((SmartNavGroupField)field, newIndex);
        }

        IEnumerator<ISmartNavGroupField> IEnumerable<ISmartNavGroupField>.GetEnumerator()
        {
            // Enumerates the base Items, casting each element to the interface type.
            return base.Items.Cast<ISmartNavGroupField>().GetEnumerator();
        }

        public void Remove(ISmartNavGroupField field)
        {
            // The same cast rule as in Reorder applies before the base Remove is called.
            base.Remove((SmartNavGroupField)field);
        }

        /// <summary>
        /// The read-only indexer forwards to the base indexer, so out-of-range handling is whatever
        /// that indexer does.
        /// </summary>
        ISmartNavGroupField IReadOnlyList<ISmartNavGroupField>.this[int index] => this[index];
    }
}
