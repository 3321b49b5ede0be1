namespace ixrinia.ApplicationContext
{
    using System;
    using System.ComponentModel;
    using System.Text;
    using ixrinia.Configuration;
    using ixrinia.Fields;
    using ixrinia.Objects;
    using ixrinia.Recognition;
    using ixrinia.Resources;
    using ixrinia.Utilities;

    /// <summary>
    /// Represents the behavior of a Html field type.
    /// </summary>
    [ObjectClass(ObjectClass.FieldType)]
    [ControlType(ControlType.HtmlField, exposeWrapProperty: true)]
    [ControlSizing(ControlSizingMode.AutoGrow
                 | ControlSizingMode.AutoSizeWidth
                 | ControlSizingMode.AutoSizeHeight)]
    public class HtmlField : Field, IHtmlField
    {
        /// <summary>
        /// Explicit interface member that returns the base object name unchanged.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlField" /> class.
        /// </summary>
        /// <param name="screen">The screen in which the field is defined.</param>
        public HtmlField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = FieldType.HtmlField })
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlField" /> class.
        /// </summary>
        /// <param name="screen">The screen in which the field is defined.</param>
        /// <param name="hostField">The host field corresponding to this field.</param>
        public HtmlField(Screen screen, HostField hostField) : base(screen, hostField)
        { }

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the HTML content.
        /// </summary>
        [PropertyCategory(Categories.Behaviour)]
        [DisplayName("HTML")]
        [Description("Gets or sets the HTML content.")]
        [DefaultValue("")]
        [PropertyCode(HtmlPropertyCodes.Html)]
        [PropertyEditor(@"HtmlPropertyEditor")]
        public string Html
        {
            get => (string)base[nameof(Html)];
            set
            {
                base[nameof(Html)] = value;
                // HtmlContent is derived from Html, so a change notification is raised for it as
                // well, so bindings refresh the rendered page.
                OnPropertyChanged("HtmlContent");
            }
        }

        /// <summary>
        /// Gets the HTML content.
        /// </summary>
        public string HtmlContent
        {
            get
            {
                // Template with bracketed placeholders; each is replaced below, and the body
                // overflow comes from the scroll bar settings.
                var strb = new StringBuilder("<!DOCTYPE html>\n<html>\n<head>\n" +
                                             "   <meta charset=\"UTF-8\">\n" +
                                             "   <style>\n" +
                                             "    html, body, #container {\n      margin: 0;" +
                                             "    }\n" +
                                             "    body {\n      overflow-x: [OverflowX];" +
                                             "      overflow-y: [OverflowY];" +
                                             "    }\n" +
                                             "    disabled {\n      color: #ccc" +
                                             "    }\n" +
                                             "   </style>" +
                                             "</head>\n<body>\n<div id=\"container\" [Enabled]>[Content]</div>\n</body>\n</html>\n");

                // The user HTML is inserted as is, without encoding. Content goes in first, so a
                // placeholder written inside the user HTML is also replaced by the steps that
                // follow.
                strb.Replace("[Content]", Html);
                // A disabled field puts a disabled attribute on the container div; an enabled one
                // leaves nothing there.
                strb.Replace("[Enabled]", Enabled ? string.Empty : @"disabled=""disabled""");
                // Vertical scroll maps to overflow-y; for example AsNeeded gives "overflow-y:
                // auto".
                strb.Replace("[OverflowY]", ConvertToOverflow(ShowVertScrollBar));
                strb.Replace("[OverflowX]", ConvertToOverflow(ShowHorzScrollBar));

                return strb.ToString();
            }
        }

        /// <summary>
        /// Gets the control's type.
        /// </summary>
        /// <value>
        /// The control's type.
        /// </value>
        [PropertyCategory(Categories.Misc)]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.HtmlField)]
        [PropertyCode(FieldPropertyCodes.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type => ControlType.HtmlField;

        /// <summary>
        /// Gets or sets, if a vertical scroll bar is displayed.
        /// </summary>
        /// <value>
        /// The vertical scroll bar.
        /// </value>
        [PropertyCategory(Categories.Behaviour)]
        [PropertyCode(HtmlPropertyCodes.ShowVertScrollBar)]
        public ShowScroll ShowVertScrollBar
        {
            // Both scroll settings default to No, which ConvertToOverflow turns into "hidden".
            get => (ShowScroll)base[nameof(ShowVertScrollBar), ShowScroll.No];
            set => base[nameof(ShowVertScrollBar)] = value;
        }

        /// <summary>
        /// Gets or sets, if a horizontal scroll bar is displayed.
        /// </summary>
        /// <value>
        /// The horizontal scroll bar.
        /// </value>
        [PropertyCategory(Categories.Behaviour)]
        [PropertyCode(HtmlPropertyCodes.ShowHorzScrollBar)]
        public ShowScroll ShowHorzScrollBar
        {
            get => (ShowScroll)base[nameof(ShowHorzScrollBar), ShowScroll.No];
            set => base[nameof(ShowHorzScrollBar)] = value;
        }

        #endregion
        #region Methods

        internal override System.Drawing.Size GetDefaultSize()
        {
            // A new HTML field starts as an 80 by 80 box.
            const int defaultSize = 80;
            return new System.Drawing.Size(defaultSize, defaultSize);
        }

        private string ConvertToOverflow(ShowScroll showScroll)
        {
            // Any value other than AsNeeded or Yes, No included, hides the overflow.
            switch (showScroll)
            {
                case ShowScroll.AsNeeded:
                    return "auto";
                case ShowScroll.Yes:
                    return "scroll";
                default:
                    return "hidden";
            }
        }
        #endregion
    }
}
