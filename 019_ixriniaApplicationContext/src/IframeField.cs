namespace ixrinia.ApplicationContext
{
    using System;
    using System.ComponentModel;
    using ixrinia.Configuration;
    using ixrinia.Fields;
    using ixrinia.Objects;
    using ixrinia.Recognition;
    using ixrinia.Resources;
    using ixrinia.Utilities;

    /// <summary>
    /// Represents the behavior of a Iframe field type.
    /// </summary>
    [ObjectClass(ObjectClass.FieldType)]
    [ControlType(ControlType.IframeField, exposeWrapProperty: true)]
    [ControlSizing(ControlSizingMode.AutoGrow
                 | ControlSizingMode.AutoSizeWidth
                 | ControlSizingMode.AutoSizeHeight)]
    public class IframeField : Field, IIframeField
    {
        /// <summary>
        /// Explicit interface member that returns the base object name unchanged.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IframeField" /> class.
        /// </summary>
        /// <param name="screen">The screen in which the field is defined.</param>
        public IframeField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = FieldType.IframeField })
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IframeField" /> class.
        /// </summary>
        /// <param name="screen">The screen in which the field is defined.</param>
        /// <param name="hostField">The host field corresponding to this field.</param>
        public IframeField(Screen screen, HostField hostField) : base(screen, hostField)
        { }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the control's type.
        /// </summary>
        /// <value>
        /// The control's type.
        /// </value>
        [PropertyCategory(Categories.Misc)]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.IframeField)]
        [PropertyCode(FieldPropertyCodes.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type => ControlType.IframeField;

        /// <summary>
        /// Gets or sets the IFrame URL (either a local .htm file or web URL).
        /// </summary>
        [PropertyCategory(Categories.Behaviour)]
        [Description("Gets or sets the IFrame URL (either a local .htm file or web URL).")]
        [DefaultValue("")]
        [PropertyCode(IframePropertyCodes.URL)]
        [PropertyEditor(@"WebFilePropertyEditor")]
        public string URL
        {
            // The URL is stored as entered; it is not checked or normalized here.
            get => (string)base[nameof(URL)];
            set => base[nameof(URL)] = value;
        }

        #endregion
        #region Methods

        internal override System.Drawing.Size GetDefaultSize()
        {
            // A new frame starts as an 80 by 80 box, the same as the HTML field.
            const int defaultSize = 80;
            return new System.Drawing.Size(defaultSize, defaultSize);
        }

        #endregion
    }
}
