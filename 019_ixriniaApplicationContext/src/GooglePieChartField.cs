namespace ixrinia.ApplicationContext
{
    using System;
    using System.ComponentModel;
    using ixrinia.Configuration;
    using ixrinia.Fields;
    using ixrinia.Objects;
    using ixrinia.Recognition;
    using ixrinia.Utilities;

    /// <summary>
    /// Represents the behavior of a Google PieChartField field type.
    /// </summary>
    [ObjectClass(ObjectClass.FieldType)]
    [ControlType(ControlType.GooglePieChartField, exposeWrapProperty: true)]
    [ControlSizing(ControlSizingMode.AutoGrow | ControlSizingMode.AutoSizeWidth | ControlSizingMode.AutoSizeHeight)]
    public class GooglePieChartField : ChartField, IGooglePieChartField
    {
        /// <summary>
        /// Explicit implementation so callers holding the interface get the same name the base
        /// field reports.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GooglePieChartField" /> class.
        /// </summary>
        /// <param name="screen">The screen in which the field is defined.</param>
        public GooglePieChartField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = FieldType.GooglePieChartField }) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GooglePieChartField" /> class.
        /// </summary>
        /// <param name="screen">The screen in which the field is defined.</param>
        /// <param name="hostField">The host field corresponding to this field.</param>
        public GooglePieChartField(Screen screen, HostField hostField) : base(screen, hostField)
        { }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the fields custom meta information, <see cref="ObjectMetaInfo"/> object.
        /// </summary>
        /// <value>
        /// The meta information object containing information about the field,
        /// its properties and its methods.
        /// </value>
        [Browsable(false)]
        public ObjectMetaInfo CustomMetaInfo
        {
            // When set, this replaces the meta info returned by ObjectMetaInfo; null falls back to
            // the base value.
            get => m_ObjectMetaInfo;
            set => m_ObjectMetaInfo = value;
        }

        /// <inheritdoc />
        public override ObjectMetaInfo ObjectMetaInfo
            => CustomMetaInfo ?? base.ObjectMetaInfo;

        /// <summary>
        /// Gets or sets the control's border color.
        /// </summary>
        /// <value>
        /// The border color.
        /// </value>
        [PropertyCategory(Categories.Appearance)]
        [Description("Gets or sets the control's border color.")]
        [DefaultValue(LookColor.BLACK)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.BorderColor)]
        [Browsable(false)]
        [Advanced]
        public LookColor BorderColor
        {
            // Reads with BorderColorDefault as fallback, so a field that never stored a border
            // color still returns a value.
            get => (LookColor)base[nameof(BorderColor), BorderColorDefault];
            set => base[nameof(BorderColor)] = value;
        }

        /// <summary>
        /// Gets or sets the control's border style.
        /// </summary>
        /// <value>
        /// The border style.
        /// </value>
        [PropertyCategory(Categories.Appearance)]
        [Description("Gets or sets the control's border style.")]
        [DefaultValue(BorderStyle.None)]
        [PropertyCode(FieldPropertyCodes.BorderStyle)]
        [TypeConverter(typeof(EnumConverter<BorderStyle>))]
        [Browsable(false)]
        [Advanced]
        public BorderStyle BorderStyle
        {
            // Unlike BorderColor, no fallback is passed here, so the cast relies on the base store
            // supplying a value for this name.
            get => (BorderStyle)base[nameof(BorderStyle)];
            set => base[nameof(BorderStyle)] = value;
        }

        /// <summary>
        /// Gets or sets the width (thickness) of the control's border.
        /// </summary>
        /// <value>
        /// The border width.
        /// </value>
        [PropertyCategory(Categories.Appearance)]
        [Description("Gets or sets the width (thickness) of the control's border.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.BorderWidth)]
        [Browsable(false)]
        [Advanced]
        public int BorderWidth
        {
            get => (int)base[nameof(BorderWidth)];
            // Negative widths are stored as their magnitude, so setting -3 stores 3; the getter
            // never returns a negative width.
            set => base[nameof(BorderWidth)] = Math.Abs(value);
        }

        /// <summary>
        /// Gets or sets a cascading style sheet (CSS) class.
        /// </summary>
        [Browsable(false)]
        public override string CssClass
        {
            // Overridden only to hide CssClass from the designer grid; get and set pass straight
            // through to the base.
            get => base.CssClass;
            set => base.CssClass = value;
        }

        /// <summary>
        /// Gets or sets 3D chart style.
        /// </summary>
        /// <value>
        ///   <c>true</c> if 3D style; otherwise, <c>false</c>.
        /// </value>
        [PropertyCategory(Categories.Behaviour)]
        [Description("Gets or sets 3D chart style.")]
        [DefaultValue(false)]
        [PropertyCode(GoogleChartPropertyCodes.Is3D)]
        public bool Is3D
        {
            // The stored value is unboxed as bool, so whatever is stored under this name must be a
            // bool or the cast throws.
            get => (bool)base[nameof(Is3D)];
            set => base[nameof(Is3D)] = value;
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Click event occurs.
        /// </summary>
        [Browsable(false)]
        [PropertyCategory(Categories.Events)]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnClick)]
        public string OnClick
        {
            // The click handler name is kept as a plain string; the designer hides it from the
            // grid.
            get => (string)base[nameof(OnClick)];
            set => base[nameof(OnClick)] = value;
        }

        /// <summary>
        /// Gets or sets a value which determines whether the Tab key can be used to set focus to the control.
        /// </summary>
        /// <value>
        /// true if the Tab key can be used to set focus to the control; otherwise, false.
        /// </value>
        [PropertyCategory(Categories.Behaviour)]
        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.TabStop)]
        [Advanced]
        public override bool TabStop
        {
            // Falls back to TabStopDefault when nothing is stored for this name.
            get => (bool)base[nameof(TabStop), TabStopDefault];
            set => base[nameof(TabStop)] = value;
        }

        /// <summary>
        /// Gets or sets chart title.
        /// </summary>
        /// <value>
        ///   <c>string</c> chart title.
        /// </value>
        [PropertyCategory(Categories.Behaviour)]
        [Description("Gets or sets chart title.")]
        [DefaultValue("")]
        [PropertyCode(GoogleChartPropertyCodes.Title)]
        public string Title
        {
            // The title is kept in the same name-keyed store as the other properties, so Copy
            // carries it into clones.
            get => (string)base[nameof(Title)];
            set => base[nameof(Title)] = value;
        }

        /// <summary>
        /// Gets the control's type.
        /// </summary>
        /// <value>
        /// The control's type.
        /// </value>
        [PropertyCategory(Categories.Misc)]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.GooglePieChartField)]
        [PropertyCode(FieldPropertyCodes.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type => ControlType.GooglePieChartField;

        #endregion
        #region Methods

        /// <summary>
        /// Clones the field (deep copy).
        /// </summary>
        /// <returns>
        /// The clone.
        /// </returns>
        public override Field Clone()
        {
            // A fresh field on the same screen gets its own new host field, then Copy brings the
            // property values across.
            var cloneField = new GooglePieChartField(Screen);
            cloneField.Copy(this);
            return cloneField;
        }

        #endregion
    }
}
