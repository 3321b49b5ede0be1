/*
 * Defines a bar chart view field whose settings live in the base field's string-keyed property
 * store: each property here reads a value through the indexer and casts it, or writes it back
 * under the same key. The screen-only constructor builds a new host field typed as a bar chart,
 * while the other wraps a host field the caller supplies. Clone builds a fresh instance on the
 * same screen and copies this field's state into it. ObjectMetaInfo returns the custom metadata
 * when one is set and otherwise falls back to the base.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security.Policy;
using Google.DataTable.Net.Wrapper;
using ixrinia.Configuration;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Fonts;
using Newtonsoft.Json;


namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.ViewObject)]
    [ControlType(ControlType.GoogleBarChart, true)]
    [ControlSizing(ControlSizingMode.PreferredSize)]
    public class GoogleBarChartField : ChartField, IGoogleBarChartField
    {
        /// <summary>
        /// Creates a HostField on the screen's host screen with Type set to GoogleBarChart, then
        /// delegates to the two-argument constructor.
        /// </summary>
        public GoogleBarChartField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = FieldType.GoogleBarChart }) { }
        /// <summary>
        /// Does not check hostField's Type, while the Type property below always reports
        /// GoogleBarChart.
        /// </summary>
        public GoogleBarChartField(Screen screen, HostField hostField) : base(screen, hostField) { }

        [DefaultValue(GoogleChartAnimation.None)]
        [Description("Gets or sets the control's animation style.")]
        [PropertyCode(GoogleChartPropertyCodes.Animation)]
        [PropertyCategory("Animation")]
        [TypeConverter(typeof(EnumConverter<GoogleChartAnimation>))]
        public GoogleChartAnimation Animation
        {
            // The explicit cast requires the value stored under "Animation" to convert to
            // GoogleChartAnimation.
            get { return (GoogleChartAnimation)this["Animation"]; }
            set { this["Animation"] = value; }
        }

        [DefaultValue(0)]
        [Description("Gets or sets the control's duration of the animation, in milliseconds.")]
        [PropertyCode(GoogleChartPropertyCodes.AnimationDuration)]
        [PropertyCategory("Animation")]
        public int AnimationDuration
        {
            // No range check is done here, so a negative duration is stored as given, unlike
            // BorderWidth.
            get { return (int)this["AnimationDuration"]; }
            set { this["AnimationDuration"] = value; }
        }

        [Description("Gets or sets the control's border color.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.BorderColor)]
        [PropertyCategory("Appearance")]
        [Advanced, Browsable(false)]
        [TypeConverter(typeof(LookColorConverter))]
        public LookColor BorderColor
        {
            // The custom marshaler converts LookColor values when this property is reached through
            // COM interop.
            [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "ixrinia.Utilities.LookColorMarshaler")]
            get { return (LookColor)this["BorderColor", BorderColorDefault]; }
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "ixrinia.Utilities.LookColorMarshaler")]
            set { this["BorderColor"] = value; }
        }

        [Description("Gets or sets the control's border style.")]
        [DefaultValue(BorderStyle.None)]
        [PropertyCode(FieldPropertyCodes.BorderStyle)]
        [PropertyCategory("Appearance")]
        [TypeConverter(typeof(EnumConverter<BorderStyle>))]
        [Advanced, Browsable(false)]
        public BorderStyle BorderStyle
        {
            [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "ixrinia.Fields.BorderStyleMarshaler")]
            get { return (BorderStyle)this["BorderStyle"]; }
            [param: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "ixrinia.Fields.BorderStyleMarshaler")]
            set { this["BorderStyle"] = value; }
        }

        [Description("Gets or sets the width (thickness) of the control's border.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.BorderWidth)]
        [Advanced, Browsable(false)]
        [PropertyCategory("Appearance")]
        public int BorderWidth
        {
            get
            {
                return (int)this["BorderWidth"];
            }
            set
            {
                // Negative input is stored as its magnitude, so -3 becomes 3;
                // Math.Abs(int.MinValue) throws OverflowException.
                this["BorderWidth"] = Math.Abs(value);
            }
        }

        /// <summary>
        /// Only forwards to the base, so the override's effect is to hide CssClass from the
        /// property browser.
        /// </summary>
        [Browsable(false)]
        public override string CssClass
        {
            get
            {
                return base.CssClass;
            }
            set
            {
                base.CssClass = value;
            }
        }

        [Browsable(false)]
        public ObjectMetaInfo CustomMetaInfo
        {
            // Setting this changes what the ObjectMetaInfo override returns; null restores the
            // base metadata.
            get
            { return this.m_ObjectMetaInfo; }
            set
            { this.m_ObjectMetaInfo = value; }
        }


        [DefaultValue(false)]
        [Description("Gets or sets chart's material design")]
        [PropertyCode(GoogleChartPropertyCodes.Material)]
        [PropertyCategory("Behaviour")]
        public bool MaterialDesign
        {
            get { return (bool)this["MaterialDesign"]; }
            set { this["MaterialDesign"] = value; }
        }

        /// <summary>
        /// Holds the name of the macro or script as a plain string; nothing here checks that it
        /// exists.
        /// </summary>
        [DefaultValue("")]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        [PropertyCode(FieldPropertyCodes.OnClick)]
        [PropertyCategory("Events")]
        [Browsable(false)]
        public string OnClick
        {
            get { return (string)this["OnClick"]; }
            set { this["OnClick"] = value; }
        }

        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.TabStop)]
        [PropertyCategory("Behaviour")]
        [Advanced]
        public override bool TabStop
        {
            // Marshals the bool as a four-byte integer for interop callers; the setter uses the
            // same layout.
            [return: MarshalAs(UnmanagedType.I4)]
            get { return (bool)this["TabStop", TabStopDefault]; }
            [param: MarshalAs(UnmanagedType.I4)]
            set { this["TabStop"] = value; }
        }


        [DefaultValue("")]
        [Description("Gets or sets chart title.")]
        [PropertyCode(GoogleChartPropertyCodes.Title)]
        [PropertyCategory("Behaviour")]
        public string Title
        {
            get { return (string)this["Title"]; }
            set { this["Title"] = value; }
        }

  
		/// <summary>
		/// Gets the control's type.
		/// </summary>
        [DefaultValue(ControlType.GoogleBarChart)]
        [Description("Gets the control's type.")]
        [PropertyCode(FieldPropertyCodes.Type)]
        [PropertyCategory("Misc")]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type
        {
            // A constant result with no setter, so the type cannot change whatever the host field
            // holds.
            [return: MarshalAs(UnmanagedType.I4)]
            get { return ControlType.GoogleBarChart; }
        }

        public override Field Clone()
        {
            // Uses the screen-only constructor, so the clone gets its own new host field before
            // Copy overwrites its state from this one.
            GoogleBarChartField clone = new GoogleBarChartField(this.Screen);
            clone.Copy(this);
            return clone;
        }

        public override ObjectMetaInfo ObjectMetaInfo
        {
            get
            {
                // A non-null custom value takes priority over the inherited metadata.
                if (this.CustomMetaInfo != null)
                {
                    return this.CustomMetaInfo;
                }
                return base.ObjectMetaInfo;

            }
        }
        /// <summary>
        /// An explicit interface member, reachable only through an IObjectMetaInfoAccessor
        /// reference; it returns base.ObjectName directly.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName
        {
            get
            {
                return base.ObjectName;
            }
        }
    }
}
