using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;
using System;
using System.ComponentModel;
using System.Drawing;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The UpDown Field...
    /// </summary>
    /// <remarks>
    /// The clicking on the UpDown arrows changes the value of the UpDown control, and optionally changes the value of a the control's buddy control (such as an EditField)
    /// The clicking can also trigger a macro.
    /// </remarks>
    [ObjectClass(ObjectClass.ComHosting)]
    [ControlType(ControlType.UpDown, true)]
    public class UpDownField : Field, IUpDownField, IObjectMetaInfoAccessor, IBuddyFacet, IVariableFacet
    {
        #region Constructors...

        public UpDownField(Screen screen)
            : this(screen, new HostField(screen.HostScreen) { Type = (FieldType)ControlType.UpDown })
        {
        }

        public UpDownField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {
        }

        #endregion

        #region Appearance...

        #region AlignToGridColumn...

        [Browsable(true)]
        public override string AlignToGridColumn
        {
            get { return base.AlignToGridColumn; }
            set { base.AlignToGridColumn = value; }
        }

        #endregion

        #region Orientation...

        /// <summary>
        /// Gets or sets the orientation of the control... (Horizontal or Vertical)
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the orientation of the UpDown control.")]
        [DefaultValue(Orientation.Vertical)]
        [PropertyCode((int)FieldPropertyCodes.UpdownOrientation)]
        [PropertyTypeCode(PropertyTypeCode.Enumeration)]
        [TypeConverter(typeof(EnumConverter<Orientation>))]
        public Orientation Orientation
        {
            get { return (Orientation)(this["Orientation"]); }
            set { this.SetShort((int)(FieldPropertyCodes.UpdownOrientation), (short)value); }
        }

        #endregion

        #region Buddy...

        /// <summary>
        /// Gets or sets the control to be used as the buddy control... 
        /// </summary>
        [PropertyCategory("Buddy")]
        [Description("Gets or sets the control used as the buddy control.")]
        [DefaultValue("")]
        [PropertyCode((int)FieldPropertyCodes.UpdownBuddyControl)]
        [PropertyEditor("BuddyControlPropertyEditor")]
        public override string BuddyControl
        {
            get
            {
                // An explicitly stored buddy name takes precedence; only when it is null or empty
                // does the linked field supply one.
                string value = (string)(this["BuddyControl"]);
                if (!string.IsNullOrEmpty(value))
                    return value;
                else
                {
                    if (this.Link != null)
                    return MakeBuddy();
                    else
                    return string.Empty;
                }
            }
            set {base.BuddyControl = value; }
        }

        string IBuddyFacet.BuddyControl
        {
            get { return this.BuddyControl; }
            set { this.BuddyControl = value; }
        }

        /// <summary>
        /// Gets or sets the property of the buddy control to be modified.
        /// </summary>
        [PropertyCategory("Buddy")]
        [Description("Gets or sets the property of the buddy control that is to be modified.")]
        [DefaultValue("Text")]
        [PropertyCode((int)FieldPropertyCodes.UpdownBuddyProperty)]
        public override string BuddyProperty
        {
            get { return base.BuddyProperty; }
            set { base.BuddyProperty = value; }
        }

        string IBuddyFacet.BuddyProperty
        {
            get { return this.BuddyProperty; }
            set { this.BuddyProperty = value; }
        }

        #endregion

        #endregion

        #region Behaviour...

        #region GroupStart...

        /// <summary>
        /// Gets or sets the property which specfies the start of a group of controls...
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which specfies the start of a group of controls.")]
        [DefaultValue(false)]
        [PropertyCode((int)FieldPropertyCodes.GroupStart)]
        [Advanced]
        [NewlookObsolete(true)]
        public bool GroupStart
        {
            get { return (bool)(this["GroupStart"]); }
            set { this["GroupStart"] = value; }
        }

        #endregion

        #region TabStop...

        /// <summary>
        /// Gets or sets a value which determines whether the Tab key can be used by the user to set focus to the control
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(false)]
        [PropertyCode((int)FieldPropertyCodes.TabStop)]
        [Advanced]
        public override bool TabStop
        {
            get { return (bool)(this["TabStop", TabStopDefault]); }
            set { this["TabStop"] = value; }
        }

        #endregion

        #region Wrap...

        /// <summary>
        /// Gets or sets whether the Value property wraps around the Min/Max properties.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether the Value property wraps around the Min/Max properties.")]
        [DefaultValue(true)]
        [PropertyCode((int)FieldPropertyCodes.Wrap)]
        public bool Wrap
        {
            get { return (bool)this["Wrap"]; }
            set { this["Wrap"] = value; }
        }

        #endregion

        #endregion

        #region Events...

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Change event occurs...
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
        [DefaultValue("")]
        [PropertyCode((int)FieldPropertyCodes.OnChange)]
        public string OnChange
        {
            get { return (string)(this["OnChange"]); }
            set { this["OnChange"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the DownClick event occurs...
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the DownClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode((int)FieldPropertyCodes.OnDownClick)]
        public string OnDownClick
        {
            get { return (string)(this["OnDownClick"]); }
            set { this["OnDownClick"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the UpClick event occurs...
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the UpClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode((int)FieldPropertyCodes.OnUpClick)]
        public string OnUpClick
        {
            get { return (string)(this["OnUpClick"]); }
            set { this["OnUpClick"] = value; }
        }

        #endregion

        #region Ranges...

        /// <summary>
        /// Gets or sets a minimum range for the UpDown control... 
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets a minimum range for the UpDown control.")]
        [DefaultValue(0)]
        [PropertyCode((int)FieldPropertyCodes.Min)]
        public int Min
        {
            get { return (int)(this["Min", MinDefault]); }
            set { this["Min"] = value; }
        }

        private int MinDefault
        {
            // For a field not yet added, the minimum default is taken from the host field's
            // OutColumn, narrowed to short; an added field defaults to 0.
            get { return !HostField.IsAdded ? (short)HostField.OutColumn : 0; }
        }

        /// <summary>
        /// Gets or sets a maximum range for the UpDown control...
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets a maximum range for the UpDown control.")]
        [DefaultValue(32767)]
        [PropertyCode((int)FieldPropertyCodes.Max)]
        public int Max
        {
            get { return (int)(this["Max", MaxDefault]); }
            set { this["Max"] = value; }
        }

        private int MaxDefault
        {
            // For a field not yet added, the maximum default is taken from the host field's
            // OutRow, narrowed to short; an added field defaults to 32767.
            get { return !HostField.IsAdded ? (short)HostField.OutRow : 32767; }
        }

        #endregion

        #region ToolTipText...

        /// <summary>
        /// Gets or sets the control's tool-tip text
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the control's tool-tip text.")]
        [DefaultValue("")]
        [PropertyCode((int)FieldPropertyCodes.ToolTipText)]
        public string ToolTipText
        {
            get { return (string)(this["ToolTipText"]); }
            set { this["ToolTipText"] = value; }
        }

        #endregion

        #region Type...

        /// <summary>
        /// Gets the type of the class (always ControlType.UpDown)
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.UpDown)]
        [PropertyCode((int)FieldPropertyCodes.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type { get { return ControlType.UpDown; } }

        #endregion

        #region Value...

        /// <summary>
        /// Gets or sets the current UpDown control value...
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the current UpDown control value.")]
        [DefaultValue(0)]
        [PropertyCode((int)FieldPropertyCodes.Value)]
        public int Value
        {
            // The stored value, or the buddy-derived default, is clamped into [Min, Max] on every
            // read. With Min 1, Max 10 and a stored 15 this returns 10; if Min exceeds Max, Min
            // wins because it is applied last.
            get { return Math.Max(Math.Min((int)(this["Value", ValueDefault]), this.Max), this.Min); }
            set
            {
                // The comparison uses the clamped getter, so assigning a value equal to the
                // clamped reading neither stores it nor touches the variable.
                if (this.Value != value)
                {
                    this["Value"] = value;
                    // The linked variable is updated only when the value actually changes, so
                    // repeated assignments of the same number do not re-trigger variable updates.
                    this.UpdateVariableFromValue(this.Variable, new Objects.Value(value));
                }
            }
        }

        private int ValueDefault
        {
            get
            {
                object value;
                // With no stored value, the default is read from the buddy control's property; any
                // value that cannot be converted to an int falls back to 0.
                if (GetBuddyValue(out value))
                {
                    try
                    {
                        return Convert.ToInt32(value);
                    }
                    catch
                    {
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the name of the variable to monitor...
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
        [DefaultValue("")]
        [PropertyCode((int)FieldPropertyCodes.Variable)]
        public string Variable
        {
            get { return base.Variable; }
            set { base.Variable = value; }
        }

        #endregion

        #region DisplayCategory...

        public override DisplayCategory DisplayCategory { get { return DisplayCategory.NONDISPLAY; } }

        #endregion

        #region Methods...

        [System.ComponentModel.Browsable(false)]
        public override Field Clone()
        {
            UpDownField field = new UpDownField(this.Screen);
            // The clone starts from a fresh host field and then copies this field's settings.
            field.Copy(this);
            return field;
        }

        #region GetDefaultSize...

        internal override Size GetDefaultSize()
        {
            // Default size in pixels when the control is placed without explicit dimensions.
            return new Size(13, 17);
        }

        #endregion

        #region Value control methods...

        /// <summary>
        /// Triggers the Change event...
        /// </summary>
        public void Change()
        {
            if (!string.IsNullOrEmpty(this.OnChange))
            {
                this.TriggerEvent("OnChange", this.OnChange);
            }
        }

        /// <summary>
        /// Mimics the arrow-down key being pressed...
        /// </summary>
        public void DownClick()
        {
            // The value is stepped, and any Change macro run, before the DownClick macro, so that
            // macro sees the new value.
            this.UpdateValue(BuddyAction.Decrement);

            if (!string.IsNullOrEmpty(this.OnDownClick))
            {
                this.TriggerEvent("OnDownClick", this.OnDownClick);
            }
        }

        /// <summary>
        /// Mimics the arrow-up key being pressed...
        /// </summary>
        public void UpClick()
        {
            // The value is stepped, and any Change macro run, before the UpClick macro, so that
            // macro sees the new value.
            this.UpdateValue(BuddyAction.Increment);

            if (!string.IsNullOrEmpty(this.OnUpClick))
            {
                this.TriggerEvent("OnUpClick", this.OnUpClick);
            }
        }

        #endregion

        #region Interfaces...

        #region IVariableFacet...

        public Value? GetVariableValue()
        {
            return new Value(this.Value);
        }

        public void UpdateVariableValue(Value value)
        {
            // Writing through Value means a variable update only stores a change and feeds it back
            // to the variable when the number differs.
            this.Value = (int)value;
        }

        #endregion

        #region IBuddyFacet...

        /// <summary>
        /// Gets the buddy control from its name...
        /// </summary>
        protected Field FindBuddy()
        {
            // The name is resolved through BuddyControl, so a linked field's generated name or
            // position is found too.
            if (!string.IsNullOrWhiteSpace(BuddyControl))
                return Screen.FindFieldByName(BuddyControl) as Field;

            return null;
        }

        /// <summary>
        /// Gets the value of the buddy control's property...
        /// </summary>
        protected bool GetBuddyValue(out object value)
        {
            IObjectAccessor buddy = FindBuddy();
            value = null;
            
            if (buddy == null)
                return false;

            // Both the property name and its existence on the buddy are checked before reading;
            // any failure leaves value null and returns false.
            return !string.IsNullOrWhiteSpace(BuddyProperty) && ObjectMetaInfo.HasProperty(buddy, BuddyProperty) && ObjectMetaInfo.TryGetProperty(buddy, BuddyProperty, out value);
        }

        private string MakeBuddy()
        {
            var link = this.Link;
            if (link == null) return string.Empty;
            if (!string.IsNullOrWhiteSpace(link.Name)) return link.Name;
            // An unnamed linked field is identified by its 1-based row and column, so a host field
            // at OutRow 4, OutColumn 9 gives "5,10".
            return $@"{link.HostField.OutRow + 1},{link.HostField.OutColumn + 1}";
        }

        void IBuddyFacet.SetBuddyValue()
        {
            this.SetBuddyValue();
        }

        #endregion

        #endregion
        
        #endregion

        #region Implementation...

        private enum BuddyAction
        {
            Increment,
            Decrement
        }

        private void UpdateValue(BuddyAction buddyAction)
        {
            // The starting number is the buddy's property when it parses as an int; otherwise the
            // control's own clamped Value is used.
            int value = this.Value;
            var buddyValueSet = true;
            Field buddy = null;

            if (!string.IsNullOrEmpty(BuddyControl))
            {
                buddy = Screen.FindFieldByName(BuddyControl) as Field;
                if (buddy != null)
                {
                    object bvalue;
                    if (!ObjectMetaInfo.TryGetProperty(buddy, this.BuddyProperty, out bvalue))
                    {
                        // A buddy whose property cannot be read is dropped, so it is never written
                        // back later.
                        buddy = null;
                    }
                    else if (!int.TryParse(string.Format("{0}", bvalue), out value))
                    {
                        // When the buddy's text is not an integer, no step is applied this click;
                        // the buddy is still written back with the control's own value.
                        buddyValueSet = false;
                        value = Value;
                    }
                }
            }

            // The pre-step value is captured so the Change event fires only when the step or the
            // range check altered the number.
            var oldValue = value;

            // Update the value...
            if (buddyValueSet)
            {
                value += buddyAction == BuddyAction.Increment ? 1 : -1;
            }

            // Check the max...
            if (value > this.Max)
            {
                // Stepping past Max wraps to Min when Wrap is on, otherwise it stays at Max; with
                // Min 0, Max 5 and Wrap on, stepping up from 5 gives 0.
                value = this.Wrap ? this.Min : this.Max;
            }

            // Check the min...
            else if (value < this.Min)
            {
                // Stepping below Min wraps to Max when Wrap is on, otherwise it stays at Min.
                value = this.Wrap ? this.Max : this.Min;
            }

            // The control value, and through it the variable, is set before the buddy, so the
            // buddy receives the range-checked number.
            this.Value = value;

            // If we are supposed to, set the buddy's value...
            if (buddy != null)
            {
                    ObjectMetaInfo.SetProperty(buddy, this.BuddyProperty, value);
            }

            // Trigger the Change event?
            if (value != oldValue)
            {
                this.Change();
            }
        }

        string IObjectMetaInfoAccessor.ObjectName { get { return base.ObjectName; } }

        #endregion
    }
}
