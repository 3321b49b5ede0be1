/*
 * Represents a progress bar control on a screen, backed by a HostField whose Type is Progress.
 * Most properties are typed wrappers over the base Field's string-keyed indexer, so each read
 * casts the stored object to int, string, bool or an enum. Value is linked to the variable named
 * by Variable: its setter pushes changes out through UpdateVariableFromValue. GetVariableValue
 * lets the other side read the position, and UpdateVariableValue sets it back through that same
 * setter. Click runs the OnClick handler unless OnClick opens as a hyperlink, and Clone rebuilds
 * the field on the same Screen.
 */
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using System;
using System.ComponentModel;
using System.Drawing;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.Extended), ControlType(ControlType.ProgressBar, true), SupportedProduct(SupportedProduct.Presentation)]
    public sealed class ProgressBarField : Field, IProgressBarField
    {
        /// <summary>
        /// Creates a fresh HostField on the screen's HostScreen with Type Progress and hands it to
        /// the two-argument constructor; the body runs after that chain, so it sets Class Prompt on
        /// the HostField that is already attached.
        /// </summary>
        public ProgressBarField(Screen screen)
            : this(screen, new HostField(screen.HostScreen) {Type = FieldType.Progress}) 
        {
            this.HostField.Class = FieldClass.Prompt;
        }

        /// <summary>
        /// Wraps an existing HostField without changing its Type or Class.
        /// </summary>
        public ProgressBarField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {
        }

        /// <exclude/>
        [Browsable(false)]
        public override string CssClass
        {
            // Passes straight through to the base; the override only adds Browsable(false), which
            // keeps CssClass out of property browsers.
            get { return base.CssClass; }
            set { base.CssClass = value; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets a maximum range for the progress bar."), DefaultValue(100), PropertyCode(FieldPropertyCodes.Max)]
        public int Max
        {
            // The cast throws if the stored object is not a boxed int; nothing in this class
            // checks that Min stays below Max or that Value lies between them.
            get { return (int)this["Max"]; }
            set { this["Max"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets a minimum range for the progress bar."), DefaultValue(0), PropertyCode(FieldPropertyCodes.Min)]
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

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the Click event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnClick), Advanced]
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

        [PropertyCategory("Misc"), Description("Gets or sets the orientation of the progress bar."), DefaultValue(Orientation.Horizontal), PropertyCode(FieldPropertyCodes.Orientation), TypeConverter(typeof(EnumConverter<Orientation>))]
        public Orientation Orientation
        {
            get { return (Orientation)this["Orientation"]; }
            set { this["Orientation"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets whether the progress bar should be scrolling continously."), DefaultValue(Scrolling.None), PropertyCode(FieldPropertyCodes.Scrolling), TypeConverter(typeof(EnumConverter<Scrolling>))]
        public Scrolling Scrolling
        {
            get { return (Scrolling)this["Scrolling"]; }
            set { this["Scrolling"] = value; }
        }

        [PropertyCategory("Behaviour"), Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control."), DefaultValue(false), PropertyCode(FieldPropertyCodes.TabStop), Advanced]
        public override bool TabStop
        {
            // Unlike the other getters, this read passes TabStopDefault to the indexer along with
            // the key.
            get { return (bool)this["TabStop", TabStopDefault]; }
            set { this["TabStop"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the control's tool-tip text."), DefaultValue(""), PropertyCode(FieldPropertyCodes.ToolTipText)]
        public string ToolTipText
        {
            get { return (string)this["ToolTipText"]; }
            set { this["ToolTipText"] = value; }
        }

        [PropertyCategory("Misc"), Description("Gets the control's type."), DefaultValue(ControlType.ProgressBar), PropertyCode(FieldPropertyCodes.Type), TypeConverter(typeof(EnumConverter<ControlType>)), Advanced]
        public override ControlType Type
        {
            // Fixed to ProgressBar; there is no setter, so the control type cannot be changed.
            get { return ControlType.ProgressBar; }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the current progress value."), DefaultValue(0), PropertyCode(FieldPropertyCodes.Value)]
        public int Value
        {
            get { return (int)this["Value"]; }
            set
            {
                // Writing only on a real change means that assigning the current number, such as
                // one just set back from the variable through UpdateVariableValue, neither
                // rewrites the property nor pushes to the variable again.
                if (Value != value)
                {
                    this["Value"] = value;
                    // Pushes the new number, wrapped in a Value, to the variable named by
                    // Variable.
                    UpdateVariableFromValue(Variable, new Value(value));
                }
            }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the name of the variable that stays synchronized with the contents of the control."), DefaultValue(""), PropertyCode(FieldPropertyCodes.Variable)]
        public string Variable
        {
            get { return base.Variable; }
            set { base.Variable = value; }
        }

        public TriggerResult Click()
        {
            // Starts as Ignored, so when OpenHyperlink handles OnClick no event is triggered and
            // Ignored is what gets bubbled and returned.
            TriggerResult result = TriggerResult.Ignored;
            if (!OpenHyperlink(OnClick))
                result = TriggerEvent("OnClick", OnClick);

            // Bubbles whichever result was reached, on both the hyperlink path and the event path.
            BubbleClickEvent(result);
            return result;
        }

        public Value? GetVariableValue()
        {
            // Always returns a Value built from the current position, never null.
            return new Value(Value);
        }

        public void UpdateVariableValue(Value value)
        {
            // Goes through the Value setter, so the change check and the push to the variable both
            // apply.
            Value = (int)value;
        }

        /// <exclude/>
        public override Field Clone()
        {
            // The one-argument constructor gives the clone its own Progress-typed, Prompt-class
            // HostField before Copy is called with this field as source.
            ProgressBarField clone = new ProgressBarField(Screen);
            clone.Copy(this);
            return clone;
        }

        public override DisplayCategory DisplayCategory
        {
            get { return DisplayCategory.EXTENDED; }
        }

        internal override Size GetDefaultSize()
        {
            // Default size is 120 wide by 18 high, the same whatever Orientation is set.
            return new Size(120, 18);
        }

        string IObjectMetaInfoAccessor.ObjectName
        {
            // DebuggerStepThrough makes the debugger step over this getter, which only forwards to
            // the base ObjectName for the explicit IObjectMetaInfoAccessor implementation.
            [System.Diagnostics.DebuggerStepThrough]
            get { return base.ObjectName; }
        }
    }
}
