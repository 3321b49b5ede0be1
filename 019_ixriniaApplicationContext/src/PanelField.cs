/*
 * Defines a panel field, a container whose settings are mostly stored in and read back from the
 * base Field's string-keyed indexer. The attributes on each property supply its category,
 * description, default value and property code. The child-control collection and the dropped-files
 * collection are each created on first access and then reused. Click first tries to open a
 * hyperlink from the OnClick value, runs the OnClick event only if no hyperlink opened, and then
 * passes the result up through BubbleClickEvent. Clone builds a new panel on the same screen and
 * copies this panel's values into it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Autofac;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.Container)]
    [ControlType(ControlType.Panel, dynamic:true)]
    [ControlContainer(true)]
    [ControlSizing(ControlSizingMode.AlwaysResizeable)]
    public class PanelField : Field, IPanelField
    {
        /// <summary>
        /// Stays null until the DroppedFiles getter creates it or the setter assigns it.
        /// </summary>
        private Collection m_DroppedFiles;
        /// <summary>
        /// Created on the first read of Children and bound to this panel's screen and to this
        /// panel.
        /// </summary>
        private ChildControlCollection m_ChildControlCollection;

        /// <summary>
        /// Builds a new HostField over the screen's HostScreen, sets its type to Panel, and chains
        /// to the two-argument constructor. Each panel made this way therefore gets its own host
        /// field.
        /// </summary>
        public PanelField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = FieldType.Panel }) { }
        public PanelField(Screen screen, HostField hostField) : base(screen, hostField) { }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which allows drag/drop support.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.AllowDrop)]
        [Advanced]
        public bool AllowDrop
        {
            get => (bool)this["AllowDrop"];
            set => this["AllowDrop"] = value;
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of the control.")]
        [DefaultValue(16777215)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.BackColor)]
        public override LookColor BackColor
        {
            // Passes straight through to the base property. The override only carries the
            // attributes shown above it.
            get => base.BackColor;
            set => base.BackColor = value;
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets a style which determines if the control's background is transparent or opaque.")]
        [PropertyCode(FieldPropertyCodes.BackTransparent)]
        [TypeConverter(typeof(EnumConverter<BackStyle>))]
        [Advanced]
        public override BackStyle BackStyle
        {
            get => base.BackStyle;
            set => base.BackStyle = value;
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the control's border color.")]
        [DefaultValue(0)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.BorderColor)]
        public LookColor BorderColor
        {
            // Unlike the other properties here, this one reads through the indexer form that also
            // takes BorderColorDefault.
            get => (LookColor)this["BorderColor", BorderColorDefault];
            set => this["BorderColor"] = value;
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the control's border style.")]
        [DefaultValue(Fields.BorderStyle.None)]
        [PropertyCode(FieldPropertyCodes.BorderStyle)]
        [TypeConverter(typeof(EnumConverter<BorderStyle>))]
        public BorderStyle BorderStyle
        {
            get => (BorderStyle)this["BorderStyle"];
            set => this["BorderStyle"] = value;
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the width (thickness) of the control's border.")]
        [DefaultValue(1)]
        [PropertyCode(FieldPropertyCodes.BorderWidth)]
        public int BorderWidth
        {
            get => (int)this["BorderWidth"];
            // The stored width is never negative because Math.Abs is applied, so setting -3 stores
            // 3. Setting int.MinValue makes Math.Abs throw OverflowException, and nothing is
            // stored.
            set => this["BorderWidth"] = Math.Abs(value);
        }

        #region Implementation of IControlCanvas

        /// <summary>
        /// The explicit interface member returns the same lazily created instance as the public
        /// Children property. Callers through IControlCanvas and through the class therefore share
        /// one collection.
        /// </summary>
        IChildControlCollection IControlCanvas.Children => Children;

        /// <summary>
        /// The ??= pattern creates the collection once and caches it, so later reads return the
        /// same object.
        /// </summary>
        public ChildControlCollection Children => m_ChildControlCollection ?? (m_ChildControlCollection = new ChildControlCollection(Screen, this));

        #endregion

        [PropertyCode(FieldPropertyCodes.DroppedFiles)]
        [ReadOnly(true)]
        [RuntimeOnly]
        public Collection DroppedFiles
        {
            // The getter never returns null. If the setter has stored null, the next read creates
            // and caches a new empty Collection.
            get => m_DroppedFiles ?? (m_DroppedFiles = new Collection());
            set => SetProperty(ref m_DroppedFiles, value);
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which specfies the start of a group of controls.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.GroupStart)]
        [Advanced]
        [NewlookObsolete(true)]
        public bool GroupStart
        {
            get => (bool)this["GroupStart"];
            set => this["GroupStart"] = value;
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.Click)]
        [SupportedProduct(SupportedProduct.Newlook)]
        public string OnClick
        {
            get => (string)this["OnClick"];
            set => this["OnClick"] = value;
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DblClick)]
        [SupportedProduct(SupportedProduct.Newlook)]
        public string OnDblClick
        {
            get => (string)this["OnDblClick"];
            set => this["OnDblClick"] = value;
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Drop event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.Drop)]
        [Advanced]
        public string OnDrop
        {
            get => (string)this["OnDrop"];
            set => this["OnDrop"] = value;
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the MouseEnter event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.MouseEnter)]
        [Advanced]
        [SupportedProduct(SupportedProduct.Newlook)]
        public string OnMouseEnter
        {
            get => (string)this["OnMouseEnter"];
            set => this["OnMouseEnter"] = value;
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the MouseExit event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.MouseExit)]
        [Advanced]
        [SupportedProduct(SupportedProduct.Newlook)]
        public string OnMouseExit
        {
            get => (string)this["OnMouseExit"];
            set => this["OnMouseExit"] = value;
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the control's tool-tip text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ToolTip)]
        public string ToolTipText
        {
            get => (string)this["ToolTipText"];
            set => this["ToolTipText"] = value;
        }

        [PropertyCategory("Misc")]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.Panel)]
        [PropertyCode(FieldPropertyCodes.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type => ControlType.Panel;

        public TriggerResult Click()
        {
            // This stays NoFunction if a hyperlink opens, because the event is then skipped.
            TriggerResult result = TriggerResult.NoFunction;

            // Only when OpenHyperlink returns false does the OnClick event run.
            if (!OpenHyperlink(OnClick))
            {
                //We only run the control event code if we haven't opened a hyperlink from the control
                result = TriggerEvent("OnClick", OnClick);
            }

            // The result is bubbled in both cases, whether a hyperlink opened or the event ran.
            BubbleClickEvent(result);
            return result;
        }

        public override Field Clone()
        {
            // The single-argument constructor is used, so the clone gets a new HostField instead
            // of sharing this panel's. Copy then transfers this panel's values onto it.
            PanelField field = new PanelField(Screen);
            field.Copy(this);
            return field;
        }

        /// <summary>
        /// A newly placed panel defaults to 120 by 120.
        /// </summary>
        internal override Size GetDefaultSize() => new Size(120, 120);

        public override DisplayCategory DisplayCategory => DisplayCategory.EXTENDED;

        #region Implementation of IObjectMetaInfoAccessor

        /// <summary>
        /// The explicit interface member returns base.ObjectName unchanged.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;

        #endregion
    }
}
