/*
 * Builds the view model for a frame control. It has an outer element carrying position, colours,
 * font and tooltip, an inner frame element, a legend showing the caption, and an image element for
 * a background picture. The constructor fills the outer Attributes and creates the three inner
 * collections. SetStyle then uses the frame style to decide which element gets the border and how
 * the picture is styled. The caption is exposed only as encoded HTML, with optional mnemonic
 * support.
 */
using System;
using System.Web;
using System.Web.UI;
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using obderio.Web.Helpers;

namespace obderio.ViewModels.Session.Controls
{
    public class FrameViewModel : FieldViewModelBase<IFrameField>
    {
        public AttributeCollection FrameAttributes { get; private set; }

        public AttributeCollection LegendAttributes { get; private set; }

        public AttributeCollection ImageAttributes { get; private set; }

        public string BackgroundPicture { get { return ExtractImage("Picture"); } }

        /// <summary>
        /// The caption is always HTML-encoded; with mnemonics on, encoding goes through
        /// EncodeTextWithMnumonic with HtmlEncode passed as the encoder.
        /// </summary>
        public override HtmlString HtmlText { get { return new HtmlString(UseMnemonic ? Field.Caption.EncodeTextWithMnumonic(HttpUtility.HtmlEncode) : HttpUtility.HtmlEncode(Field.Caption)); } }

        public override bool RawText { get { return true; } }

        /// <summary>
        /// Reading Text throws InvalidOperationException, so views must read HtmlText; RawText
        /// returns true alongside it.
        /// </summary>
        public override string Text { get { throw new InvalidOperationException("Use the 'HtmlText' property."); } }

        public bool UseMnemonic { get { return Field.UseMnemonic; } }

        public string Mnemonic
        {
            get
            {
                return UseMnemonic ? Field.Caption.GetMnumonic() : string.Empty;
            }
        }

        /// <summary>
        /// Returns the control after the frame in tab order, found by
        /// FindControlWithHighestTabIndex; it is null when mnemonics are off or no control
        /// qualifies.
        /// </summary>
        public IField MnemonicField
        {
            get
            {
                return UseMnemonic ? FindControlWithHighestTabIndex(Field) : null;
            }
        }

        public static FrameViewModel FromContext(HttpContextBase httpContext, IFrameField field)
        {
            return new FrameViewModel(httpContext.Request.Browser, httpContext.Session.HttpSettings(), field);
        }

        public FrameViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IFrameField field)
            : base(browserCapabilities, httpSettings, field)
        {
            Attributes.AppendCssClass(Field.CssDisplayCategoryName);

            Attributes.CssStyle.ApplyForegroundColor(Field);
            Attributes.CssStyle.ApplyBackgroundColor(Field);
            Attributes.ApplyBackStyle(Field.BackStyle);

            Attributes.SetToolTip(Field.ToolTipText);

            // These must exist before SetStyle runs, because it writes to FrameAttributes and
            // ImageAttributes.
            FrameAttributes = new AttributeCollection(new StateBag());
            LegendAttributes = new AttributeCollection(new StateBag());
            ImageAttributes = new AttributeCollection(new StateBag());

            Attributes.CssStyle.ApplyFont(Field);

            SetStyle();

            LegendAttributes.CssStyle.SetTextStyle(Field);

            Attributes.CssStyle[HtmlTextWriterStyle.Left] = Field.Left + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Top] = Field.Top + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Width] = Field.Width + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Height] = Field.Height + "px";

            if (Field.Blink)
            {
                LegendAttributes.AppendCssClass("blink");
            }

            // A disabled frame gets no focus event. The base constructor has already disabled the
            // outer Attributes, and here the legend is also disabled and made unselectable.
            if (Field.Enabled)
            {
                SetFocusEvents(Attributes);
            }
            else
            {
                LegendAttributes["unselectable"] = "on";
                LegendAttributes.Disabled();
            }
        }

        private void SetStyle()
        {
            const string None = "none";

            switch (Field.Style)
            {
                // Frame + Legend (Caption)
                case FrameStyle.FrameAndLabel:
                    // With a legend, the border goes on the inner frame element.
                    FrameAttributes.CssStyle.SetBorder(Field);
                    break;

                // Frame without Legend (Caption)
                case FrameStyle.FrameOnly:
                    // Without a legend, the outer element takes the border and the inner frame's
                    // border style is set to none.
                    Attributes.CssStyle.SetBorder(Field);
                    FrameAttributes.CssStyle[HtmlTextWriterStyle.BorderStyle] = None;

                    if (Field.HasPropertyValue("Picture"))
                    {
                        // Absolute positioning is applied only when both alignment and size are
                        // set. Opacity and colour are applied independently, each passing the
                        // browser capabilities.
                        if (Field.HasPropertyValue("PictureAlignment") && Field.HasPropertyValue("PictureSize"))
                        {
                            ImageAttributes.CssStyle[HtmlTextWriterStyle.Position] = "absolute";
                        }

                        if (Field.HasPropertyValue("PictureOpacity"))
                        {
                            ImageAttributes.CssStyle.SetPictureOpacity(BrowserCapabilities, Field.PictureOpacity);
                        }

                        if (Field.HasPropertyValue("PictureColor"))
                        {
                            ImageAttributes.CssStyle.SetPictureColor(BrowserCapabilities, Field.PictureColor);
                        }
                    }

                    break;
                default:
                    // Any other style only writes a trace line, so neither element gets a border.
                    System.Diagnostics.Trace.WriteLine("FrameControl - Unsupported style type (frame style).");
                    break;
            }
        }
    }
}
