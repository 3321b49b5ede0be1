using System;
using System.Drawing;
using System.ComponentModel;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Configuration;
using Collection = ixrinia.Objects.Collection;


namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// A class representing a SmartNav group field.
	/// </summary>
	/// 
	[ObjectClass(ObjectClass.Field)]
	[ControlType(ControlType.SmartNavGroup, true)]
	[ControlParentType(ControlType.SmartNav)]
	[ControlSizing(ControlSizingMode.OwnerControlled)]
	[ControlContainer(true)]
	[ControlDesigner("SmartNavGroupControlDesigner")]
    [NoCreate]
    public sealed class SmartNavGroupField : Field, ISmartNavGroupField, IIndexedField
	{
		// Add any new private fields here...
		Collection m_DroppedFiles;

		ChildControlCollection m_ChildControlCollection;

		/// <summary>
		/// Constructs a new Field object.
		/// </summary>
		/// <param name="screen">The owner of the field.</param>
		///
		public SmartNavGroupField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = FieldType.SmartNavGroup })
		{
		}

		/// <summary>
		/// Constructs a new Field object.
		/// </summary>
		/// <param name="screen">The owner of the field.</param>
		/// <param name="hostField">A HostField object holding the field information.</param>
		///
		public SmartNavGroupField(Screen screen, HostField hostField) : base(screen, hostField)
		{
		}

		/// <summary>
		/// Gets or sets a value which allows drag/drop support.
		/// </summary>
		/// 
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which allows drag/drop support.")]
		[DefaultValue(false)]
		[PropertyCode((int)FieldPropertyCodes.AllowDrop)]
		[Advanced]
		public Boolean AllowDrop
		{
			get
			{
				// The cast is unboxed straight away, so the stored value must be a Boolean.
				return (Boolean)(this)["AllowDrop"];
			}

			set
			{
				this["AllowDrop"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the background color of the control.
		/// </summary>
		/// 
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the background color of the control.")]
		[DefaultValue(16777215)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.BackColor)]
		public override LookColor BackColor
		{
			get
			{
				// If no colour is stored under the BackColor code, BackColorDefault is returned.
				return GetColor(FieldPropertyCodes.BackColor, BackColorDefault);
			}

			set
			{
				base.BackColor = value;
			}
		}

		/// <summary>
		/// Gets or sets a style which determines if the control's background is transparent or opaque.
		/// </summary>
		/// 
		[PropertyCategory("Appearance")]
		[Description("Gets or sets a style which determines if the control's background is transparent or opaque.")]
		[PropertyCode((int)FieldPropertyCodes.BackStyle)]
		[TypeConverter(typeof(EnumConverter<BackStyle>))]
		[Advanced]
		[NewlookObsolete(true)]
		public override BackStyle BackStyle
		{
			get
			{
				// The getter returns the default back style, not the value passed to the setter.
				// Code that sets BackStyle and reads it back will not see its own value.
				return base.BackStyleDefault;
			}

			set
			{
				// The value still goes to the base property store, so it is kept with the field's
				// other settings.
				base.BackStyle = value;
			}
		}

		/// <summary>
		/// Gets or sets the background color of the SmartNav buttons.
		/// </summary>
		/// 
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the background color of the SmartNav buttons.")]
		[DefaultValue(16250613)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.ButtonBackColor)]
		public LookColor ButtonBackColor
		{
			get
			{
				// The stored value is cast directly to LookColor, so it must be stored as that
				// type under this key.
				return (LookColor)(this)["ButtonBackColor"];
			}

			set
			{
				this["ButtonBackColor"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of the SmartNav buttons.
		/// </summary>
		/// 
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the foreground color of the SmartNav buttons.")]
		[DefaultValue(0)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.ButtonForeColor)]
		public LookColor ButtonForeColor
		{
			get
			{
				return (LookColor)(this)["ButtonForeColor"];
			}

			set
			{
				this["ButtonForeColor"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the background color of the selected SmartNav button.
		/// </summary>
		/// 
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the background color of the selected SmartNav button.")]
		[DefaultValue(16181451)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.ButtonSelectedColor)]
		[Advanced]
		[SupportedSkin(Skins.Newlook)]
		public LookColor ButtonSelectedColor
		{
			get
			{
				return (LookColor)(this)["ButtonSelectedColor"];
			}

			set
			{
				this["ButtonSelectedColor"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the caption (text) of the control.
		/// </summary>
		/// 
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the caption (text) of the control.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.Caption)]
		public override String Caption
		{
			get
			{
				// If no caption has been stored, the field's Name is returned in its place. So an
				// empty caption does not mean an empty display text.
				return (String)(this)["Caption", Name];
			}

			set
			{
				this["Caption"] = value;

				// Summary is re-announced only when Name is empty. That is the only case where the
				// caption, rather than the name, is expected to drive the summary. When a Name is
				// set, changing the caption raises no Summary notification here.
				if (String.IsNullOrEmpty(Name))
				{
					OnPropertyChanged("Summary");
				}
			}
		}

		IChildControlCollection IControlCanvas.Children
		{
			get
			{
				// The interface returns the same lazily created collection as the public Children
				// property.
				return Children;
			}
		}

		/// <summary>
		/// Returns the child controls.
		/// </summary>
		/// 
		/// <returns>The child controls.</returns>
		/// 
		public ChildControlCollection Children
		{
			get
			{
				// The collection is created on first access and bound to the Screen the field
				// holds at that moment. It is never null when read.
				if (m_ChildControlCollection == null)
					m_ChildControlCollection = new ChildControlCollection(Screen, this);
				return m_ChildControlCollection;
			}
		}

		/// <summary>
		/// Gets a collection of dropped files.
		/// </summary>
		/// 
		[PropertyCode((int)FieldPropertyCodes.DroppedFiles)]
		[ReadOnly(true)]
		[RuntimeOnly]
		public Collection DroppedFiles
		{
			get
			{
				// Reads never return null. After the setter is given null, the next read creates a
				// new empty collection.
				if (m_DroppedFiles == null)
					m_DroppedFiles = new Collection();

				return m_DroppedFiles;
			}

			set
			{
				// SetProperty is used, not the indexer, because the value lives in a private field
				// rather than the property store.
				SetProperty(ref m_DroppedFiles, value, "DroppedFiles");
			}
		}

		/// <summary>
		/// Gets the index of the SmartNav group.
		/// </summary>
		/// 
		[PropertyCategory("Misc")]
		[Description("Gets the index of the SmartNav group.")]
		[DefaultValue(-1)]
		[ReadOnly(true)]
		[PropertyCode((int)SmartNavGroupPropertyCodes.Index)]
		public Int32 Index
		{
			get
			{
				// The cast is unboxed straight away, so the stored value must be an Int32.
				return (Int32)(this)["Index"];
			}

			set
			{
				this["Index"] = value;
			}
		}

		/// <summary>
		/// The interface view forwards to the public Index, so both share one stored value. The
		/// default is -1 until an index is assigned.
		/// </summary>
		Int32 IIndexedField.Index
		{
			get
			{
				return Index;
			}

			set
			{
				Index = value;
			}
		}

		/// <summary>
		/// Stops or allows the field from being moved.
		/// </summary>
		/// 
		[Browsable(false)]
		public override Boolean Locked
		{
			get
			{
				return base.Locked;
			}

			set
			{
				base.Locked = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Click event occurs.
		/// </summary>
		/// 
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnClick)]
		public String OnClick
		{
			get
			{
				// An empty string means no script runs on click.
				return (String)(this)["OnClick"];
			}

			set
			{
				this["OnClick"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the DblClick event occurs.
		/// </summary>
		/// 
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnDblClick)]
		public String OnDblClick
		{
			get
			{
				return (String)(this)["OnDblClick"];
			}

			set
			{
				this["OnDblClick"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Drop event occurs.
		/// </summary>
		/// 
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Drop event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnDrop)]
		[Advanced]
		public String OnDrop
		{
			get
			{
				return (String)(this)["OnDrop"];
			}

			set
			{
				this["OnDrop"] = value;
			}
		}

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the MouseEnter event occurs.
        /// </summary>
        /// 
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the MouseEnter event occurs.")]
        [DefaultValue("")]
        [PropertyCode((int)FieldPropertyCodes.OnMouseEnter)]
        [Advanced]
        [SupportedProduct(SupportedProduct.Ixrinia)]
        public String OnMouseEnter
        {
            get
            {
                return (String)this["OnMouseEnter"];
            }

            set
            {
                this["OnMouseEnter"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the MouseExit event occurs.
        /// </summary>
        /// 
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the MouseExit event occurs.")]
        [DefaultValue("")]
        [PropertyCode((int)FieldPropertyCodes.OnMouseExit)]
        [Advanced]
        [SupportedProduct(SupportedProduct.Ixrinia)]
        public String OnMouseExit
        {
            get
            {
                return (String)this["OnMouseExit"];
            }

            set
            {
                this["OnMouseExit"] = value;
            }
        }


        /// <summary>
        /// Gets or sets the control's tool-tip text.
        /// </summary>
        /// 
        [PropertyCategory("Misc")]
		[Description("Gets or sets the control's tool-tip text.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.ToolTip)]
		public String ToolTipText
		{
			get
			{
				return (String)(this)["ToolTipText"];
			}

			set
			{
				this["ToolTipText"] = value;
			}
		}

		/// <summary>
		/// Gets the control's type.
		/// </summary>
		/// 
		[PropertyCategory("Misc")]
		[Description("Gets the control's type.")]
		[DefaultValue(ControlType.SmartNavGroup)]
		[PropertyCode((int)FieldPropertyCodes.FieldType)]
		[TypeConverter(typeof(EnumConverter<ControlType>))]
		[Advanced]
		public override ControlType Type
		{
			get
			{
				// The type is fixed whatever the underlying HostField says, and there is no
				// setter.
				return ControlType.SmartNavGroup;
			}
		}

		/// <summary>
		/// Runs the group's OnClick script, if any.
		/// </summary>
		/// 
		/// <returns>A TriggerResult value to indicate if any overridden behaviour was processed.</returns>
		/// 
		public TriggerResult Click()
		{
			TriggerResult returnValue = TriggerResult.Unused;

			// A hyperlink in OnClick is tried first. The script is run only when no hyperlink was
			// opened, so after a hyperlink the result stays Unused.
			if (!OpenHyperlink(OnClick)) returnValue = TriggerEvent("OnClick", OnClick, null);

			// The click is always passed on to the parent, whether or not a hyperlink or script
			// handled it, and it carries the same result returned here.
			BubbleClickEvent(returnValue);

			return returnValue;
		}

		/// <summary>
		/// Makes a copy of the field.
		/// </summary>
		/// 
		/// <returns>The cloned field.</returns>
		/// 
		public override Field Clone()
		{
			// The one-argument constructor creates a fresh HostField of type SmartNavGroup for the
			// copy. Copy then brings over this field's settings, so the clone does not share the
			// original's HostField.
			SmartNavGroupField smartNavGroupField = new SmartNavGroupField(Screen);

			smartNavGroupField.Copy(this);

			return smartNavGroupField;
		}

		internal override Size GetDefaultSize()
		{
			// The default size is 120 by 120. Sizing is owner controlled, so the owning SmartNav
			// may override it.
			return new Size(120, 120);
		}

		/// <summary>
		/// Gets the DisplayObject's display category.
		/// </summary>
		/// 
		public override DisplayCategory DisplayCategory
		{
			get
			{
				// The group is grouped with dialogs for display purposes.
				return DisplayCategory.EXTENDED;
			}
		}

		string IObjectMetaInfoAccessor.ObjectName
		{
			get
			{
				// This forwards to the base ObjectName, so the interface and the base class report
				// the same name.
				return base.ObjectName;
			}
		}
	}
}
