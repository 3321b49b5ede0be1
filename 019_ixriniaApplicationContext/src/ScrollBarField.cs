/*
 * Represents a scroll bar control on a screen, backed by a HostField whose Type is ScrollBar. Its
 * properties are typed wrappers over the base Field's string-keyed indexer. The Value getter
 * clamps the stored number into the Min to Max range on each read, while the setter stores the raw
 * number. Click tries OnClick as a hyperlink first and otherwise triggers the OnClick event,
 * bubbling the result either way. Clone always constructs a ScrollBarField on the same Screen and
 * then copies this field into it.
 */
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
    [ObjectClass(ObjectClass.Extended), ControlType(ControlType.ScrollBar, true), SupportedProduct(SupportedProduct.Presentation), NewlookDeprecated(true)]
    public class ScrollBarField : Field, IScrollBarField
    {
        /// <summary>
        /// Creates a fresh HostField on the screen's HostScreen with Type ScrollBar; no Class is
        /// assigned to it here.
        /// </summary>
        public ScrollBarField(Screen screen)
            : this(screen, new HostField(screen.HostScreen) {Type = FieldType.ScrollBar}) {}

        /// <summary>
        /// Wraps an existing HostField as given.
        /// </summary>
        public ScrollBarField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {
        }

        /// <exclude/>
        [Browsable(false)]
        public override string CssClass
        {
            // Passes through to the base; the override only adds Browsable(false) so CssClass
            // stays out of property browsers.
            get { return base.CssClass; }
            set { base.CssClass = value; }
        }

        [PropertyCategory("Behaviour"), Description("Gets or sets the large change amount to vary the current position."), DefaultValue(10), PropertyCode(FieldPropertyCodes.LargeChange)]
        public int LargeChange
        {
            // LargeChange and SmallChange are stored as given; this class neither bounds them nor
            // applies them to Value.
            get { return (int)this["LargeChange"]; }
            set { this["LargeChange"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets a maximum range for the scroll bar."), DefaultValue(100), PropertyCode(FieldPropertyCodes.Max)]
        public int Max
        {
            // Max and Min act only in the Value getter; changing either one changes what Value
            // reports without touching the stored number.
            get { return (int)this["Max"]; }
            set { this["Max"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets a minimum range for the scroll bar."), DefaultValue(0), PropertyCode(FieldPropertyCodes.Min)]
        public int Min
        {
            get { return (int)this["Min"]; }
            set { this["Min"] = value; }
        }
        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the Change event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnChange)]
        public string OnChange
        {
            get { return (string)this["OnChange"]; }
            set { this["OnChange"] = value; }
        }

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the Click event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnClick)]
        public string OnClick
        {
            get { return (string)this["OnClick"]; }
            set { this["OnClick"] = value; }
        }

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnDblClick), Advanced]
        public string OnDblClick
        {
            get { return (string)this["OnDblClick"]; }
            set { this["OnDblClick"] = value; }
        }

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnGotFocus), Advanced, SupportedProduct(SupportedProduct.Presentation)]
        public string OnGotFocus
        {
            get { return (string)this["OnGotFocus"]; }
            set { this["OnGotFocus"] = value; }
        }

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnLostFocus), Advanced, SupportedProduct(SupportedProduct.Presentation)]
        public string OnLostFocus
        {
            get { return (string)this["OnLostFocus"]; }
            set { this["OnLostFocus"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the orientation of the scroll bar."), DefaultValue(Orientation.Horizontal), PropertyCode(FieldPropertyCodes.Orientation), TypeConverter(typeof(EnumConverter<Orientation>))]
        public Orientation Orientation
        {
            get { return (Orientation)this["Orientation"]; }
            set { this["Orientation"] = value; }
        }

        [PropertyCategory("Behaviour"), Description("Gets or sets the small change amount to vary the current position."), DefaultValue(5), PropertyCode(FieldPropertyCodes.SmallChange)]
        public int SmallChange
        {
            get { return (int)this["SmallChange"]; }
            set { this["SmallChange"] = value; }
        }

        [PropertyCategory("Behaviour"), Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control."), DefaultValue(false), PropertyCode(FieldPropertyCodes.TabStop), Advanced]
        public override bool TabStop
        {
            // This read passes TabStopDefault to the indexer along with the key, unlike the other
            // getters.
            get { return (bool)this["TabStop", TabStopDefault]; }
            set { this["TabStop"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the control's tool-tip text."), DefaultValue(""), PropertyCode(FieldPropertyCodes.ToolTipText)]
        public string ToolTipText
        {
            get { return (string)this["ToolTipText"]; }
            set { this["ToolTipText"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets the control's type."), DefaultValue(ControlType.HscrollBar), PropertyCode(FieldPropertyCodes.Type), TypeConverter(typeof(EnumConverter<ControlType>)), Advanced]
        public override ControlType Type
        {
            // Fixed to ScrollBar, with no setter.
            get { return ControlType.ScrollBar; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the current scroll bar position."), DefaultValue(50), PropertyCode(FieldPropertyCodes.Value)]
        public int Value
        {
            // Clamps on every read: with Min 0 and Max 100, a stored 150 gives Math.Min(150, 100)
            // = 100, and a stored -5 gives Math.Max(-5, 0) = 0. Min is applied last, so if Min is
            // 50 and Max is 10, a stored 30 first becomes 10 and then 50.
            get { return Math.Max(Math.Min((int)this["Value"], Max), Min); }
            // Stores the number unclamped, so a stored 150 reads as 100 under Max 100 but as 150
            // once Max is raised to 200. No variable update happens here.
            set { this["Value"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the name of the variable that stays synchronized with the contents of the control."), DefaultValue(""), PropertyCode(FieldPropertyCodes.Variable)]
        public string Variable
        {
            // Reads and writes the base Variable; it is redeclared here so it carries this class's
            // property attributes.
            get { return base.Variable; }
            set { base.Variable = value; }
        }

        public TriggerResult Click()
        {
            // Stays Ignored when OpenHyperlink handles OnClick, and that Ignored value is still
            // bubbled and returned.
            TriggerResult result = TriggerResult.Ignored;
            if (!OpenHyperlink(OnClick))
                result = TriggerEvent("OnClick", OnClick);

            BubbleClickEvent(result);
            return result;
        }

        public override DisplayCategory DisplayCategory
        {
            get { return DisplayCategory.EXTENDED; }
        }

        /// <exclude/>
        public override Field Clone()
        {
            // The one-argument constructor gives the clone its own ScrollBar-typed HostField
            // before Copy is called with this field as source.
            ScrollBarField clone = new ScrollBarField(Screen);
            clone.Copy(this);
            return clone;
        }

        internal override Size GetDefaultSize()
        {
            // Default size is 120 wide by 18 high, whatever Orientation is set.
            return new Size(120, 18);
        }

        string IObjectMetaInfoAccessor.ObjectName
        {
            // DebuggerStepThrough makes the debugger step over this forwarding getter of the
            // explicit IObjectMetaInfoAccessor.ObjectName.
            [System.Diagnostics.DebuggerStepThrough]
            get { return base.ObjectName; }
        }
    }
}
