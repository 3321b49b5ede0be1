/*
 * Models a track-bar control on a screen, keeping most settings in the base Field's string-keyed
 * property store and exposing each through a typed property whose attributes feed the property
 * editor. Value is clamped between Min and Max on every read, and a changed write is pushed to the
 * bound variable through UpdateVariableFromValue, while GetVariableValue and UpdateVariableValue
 * carry values the other way. Click first tries OnClick as a hyperlink, otherwise fires the named
 * event, and always bubbles the outcome. Clone builds a fresh field on the same screen and then
 * copies this one's state into it.
 */
using System;
using System.ComponentModel;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using System.Drawing;
using ixrinia.Utilities;
using INotifyPropertyChanged = System.ComponentModel.INotifyPropertyChanged;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.Field)]
    [ControlType(ControlType.TrackBar, true)]
    [SupportedProduct(SupportedProduct.Windows)]
    public sealed class TrackBarField : Field, ITrackBarField, INotifyPropertyChanged
    {
        /// <summary>
        /// Dereferences screen.HostScreen, so screen must not be null; it creates a new HostField
        /// typed as TrackBarField and chains to the two-argument constructor.
        /// </summary>
        public TrackBarField(Screen screen)
			: this(screen, new HostField(screen.HostScreen) { Type = FieldType.TrackBarField })
        { }

        /// <summary>
        /// Wraps an already existing host field instead of creating one.
        /// </summary>
        public TrackBarField(Screen screen, HostField hostField)
            : base(screen, hostField)
        { }

        /// <summary>
        /// Overridden only to attach Browsable(false), which hides CssClass from the property
        /// editor; reading and writing still go straight to the base.
        /// </summary>
        [Browsable(false)]
        public override string CssClass
        {
            get { return base.CssClass; }
            set { base.CssClass = value; }
        }

        [PropertyCategory(PropertyCategory.Behaviour)]
        [Description("Gets or sets the large change amount to vary the current position.")]
        [DefaultValue(5)]
        [PropertyCode(FieldPropertyCodes.LargeChange)]
        public int LargeChange
        {
            // The cast assumes the store holds an int under this key; the literal key has the same
            // text that nameof would produce.
            get { return (int)this["LargeChange"]; }
            set { this["LargeChange"] = value; }
        }

        [PropertyCategory(PropertyCategory.Misc)]
        [Description("Gets or sets a maximum range for the track bar.")]
        [DefaultValue(10)]
        [PropertyCode(FieldPropertyCodes.Max)]
        public int Max
        {
            get { return (int)this[nameof(Max)]; }
            set { this[nameof(Max)] = value; }
        }

        [PropertyCategory(PropertyCategory.Misc)]
        [Description("Gets or sets a minimum range for the track bar.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.Min)]
        public int Min
        {
            get { return (int)this[nameof(Min)]; }
            set { this[nameof(Min)] = value; }
        }

        #region Events

        [PropertyCategory(PropertyCategory.Events)]
        [Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnChange)]
        public string OnChange
        {
            get { return (string)this["OnChange"]; }
            set { this["OnChange"] = value; }
        }

        [PropertyCategory(PropertyCategory.Events)]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnClick)]
        public string OnClick
        {
            get { return (string)this["OnClick"]; }
            set { this["OnClick"] = value; }
        }

        [PropertyCategory(PropertyCategory.Events)]
        [Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnDblClick)]
        [Advanced]
        public string OnDblClick
        {
            get { return (string)this[nameof(OnDblClick)]; }
            set { this[nameof(OnDblClick)] = value; }
        }

        [PropertyCategory(PropertyCategory.Events)]
        [Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnGotFocus)]
        [Advanced]
        [SupportedProduct(SupportedProduct.Windows)]
        public string OnGotFocus
        {
            get { return (string)this[nameof(OnGotFocus)]; }
            set { this[nameof(OnGotFocus)] = value; }
        }

        [PropertyCategory(PropertyCategory.Events)]
        [Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnLostFocus)]
        [Advanced]
        [SupportedProduct(SupportedProduct.Windows)]
        public string OnLostFocus
        {
            get { return (string)this[nameof(OnLostFocus)]; }
            set { this[nameof(OnLostFocus)] = value; }
        }

        #endregion

        [PropertyCategory(PropertyCategory.Misc)]
        [Description("Gets or sets the orientation of the track bar.")]
        [DefaultValue(Orientation.Horizontal)]
        [PropertyCode(FieldPropertyCodes.Orientation)]
        [TypeConverter(typeof(EnumConverter<Orientation>))]
        public Orientation Orientation
        {
            get { return (Orientation)this[nameof(Orientation)]; }
            set { this[nameof(Orientation)] = value; }
        }

        [PropertyCategory(PropertyCategory.Behaviour)]
        [Description("Gets or sets a value which determines if a range should be enabled for the track bar.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.SelectRange)]
        public bool SelectRange
        {
            get { return (bool)this[nameof(SelectRange)]; }
            set { this[nameof(SelectRange)] = value; }
        }

        [PropertyCategory(PropertyCategory.Behaviour)]
        [Description("Gets or sets the length of the selection range.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.SelLength)]
        public int SelLength
        {
            get { return (int)this[nameof(SelLength)]; }
            set
            {
                // Writes and notifies only when the length actually changes; the notice is raised
                // under the name SelEnd rather than SelLength, so listeners watching SelEnd
                // refresh whenever the length moves.
                if (value != SelLength)
                {
                    this[nameof(SelLength)] = value;
                    OnPropertyChanged("SelEnd");
                }
            }
        }

        [PropertyCategory(PropertyCategory.Behaviour)]
        [Description("Gets or sets the start of the selection range.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.SelStart)]
        public int SelStart
        {
            get { return (int)this[nameof(SelStart)]; }
            set { this[nameof(SelStart)] = value; }
        }

        [PropertyCategory(PropertyCategory.Behaviour)]
        [Description("Gets or sets the small change amount to vary the current position.")]
        [DefaultValue(1)]
        [PropertyCode(FieldPropertyCodes.SmallChange)]
        public int SmallChange
        {
            get { return (int)this[nameof(SmallChange)]; }
            set { this[nameof(SmallChange)] = value; }
        }

        [PropertyCategory(PropertyCategory.Behaviour)]
        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.TabStop)]
        [Advanced]
        public override bool TabStop
        {
            // Uses the indexer overload that takes TabStopDefault as a fallback, unlike the other
            // properties, which use the single-key indexer.
            get { return (bool)this[nameof(TabStop), TabStopDefault]; }
            set { this[nameof(TabStop)] = value; }
        }

        [PropertyCategory(PropertyCategory.Behaviour)]
        [Description("Gets or sets the interval between ticks.")]
        [DefaultValue(1)]
        [PropertyCode(FieldPropertyCodes.TickFrequency)]
        public int TickFrequency
        {
            get { return (int)this[nameof(TickFrequency)]; }
            set { this[nameof(TickFrequency)] = value; }
        }

        [PropertyCategory(PropertyCategory.Appearance)]
        [Description("Gets or sets the placement of tick marks on the track bar.")]
        [DefaultValue(TickStyle.BottomRight)]
        [PropertyCode(FieldPropertyCodes.TickStyle)]
        [TypeConverter(typeof(EnumConverter<TickStyle>))]
        public TickStyle TickStyle
        {
            get { return (TickStyle)this[nameof(TickStyle)]; }
            set { this[nameof(TickStyle)] = value; }
        }

        [PropertyCategory(PropertyCategory.Misc)]
        [Description("Gets or sets the control's tool-tip text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ToolTipText)]
        public string ToolTipText
        {
            get { return (string)this[nameof(ToolTipText)]; }
            set { this[nameof(ToolTipText)] = value; }
        }

        /// <summary>
        /// Type is fixed to ControlType.TrackBar and is never read from the store.
        /// </summary>
        [PropertyCategory(PropertyCategory.Misc)]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.TrackBar)]
        [PropertyCode(FieldPropertyCodes.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type => ControlType.TrackBar;

        [PropertyCategory(PropertyCategory.Misc)]
        [Description("Gets or sets the current Track value.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.Value)]
        public int Value
        {
            get
            {
                // Clamps to Max first and then to Min, so with Min 0 and Max 10 a stored 15 reads
                // as 10 and a stored -3 reads as 0; if Min exceeds Max, Min wins (Min 5, Max 2,
                // stored 3 gives 5). The stored number itself is left unchanged.
                return Math.Max(Math.Min((int)this["Value"], Max), Min);
            }
            set
            {
                // Compares against the clamped reading, so with Max 10 and 15 stored, writing 10
                // counts as no change and nothing is written; values outside the range are stored
                // raw and clamped only when read.
                if (Value != value)
                {
                    this["Value"] = value;
                    // Only a changed write reaches the variable named by Variable, so repeating
                    // the current value does not touch the variable.
                    UpdateVariableFromValue(Variable, new Value(value));
                }
            }
        }

        /// <summary>
        /// Re-declared with new so the property-editor attributes can be attached; both accessors
        /// simply delegate to the base property.
        /// </summary>
        [PropertyCategory(PropertyCategory.Misc)]
        [Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.Variable)]
        public new string Variable
        {
            get { return base.Variable; }
            set { base.Variable = value; }
        }

        public TriggerResult Click()
        {

            // Stays None when OnClick is handled as a hyperlink, because no event is triggered in
            // that case.
            var result = TriggerResult.None;

            // OpenHyperlink returning true means the OnClick text was consumed as a link;
            // otherwise it is treated as the macro or script name for the OnClick event.
            if (!OpenHyperlink(OnClick))
                result = TriggerEvent("OnClick", OnClick, null);

            // Runs whether or not the event fired, passing on the result so that containing
            // objects see the click.
            BubbleClickEvent(result);

            return result;
        }

        public Value? GetVariableValue()
        {
            // Wraps the clamped Value, so the result never falls outside Min..Max and is never
            // null despite the nullable return type.
            return new Value(Value);
        }

        public void UpdateVariableValue(Value value)
        {
            // Goes through the Value setter rather than the store, so the change check against the
            // clamped value applies and a changed number is also written back to the variable.
            Value = (int)value;
        }

        public override Field Clone()
        {
            // The one-argument constructor gives the clone its own new HostField; Copy must run
            // afterwards to carry over this field's properties.
            var clone = new TrackBarField(Screen);
            clone.Copy(this);
            return clone;
        }

        internal override Size GetDefaultSize()
        {
            // Size used when no size has been set, 88 wide by 25 high.
            return new Size(88, 25);
        }

        /// <summary>
        /// Places the track bar in the EXTENDED display category.
        /// </summary>
        public override DisplayCategory DisplayCategory => DisplayCategory.EXTENDED;

        /// <summary>
        /// Explicit interface implementation that returns the base class's ObjectName unchanged.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;
    }
}
