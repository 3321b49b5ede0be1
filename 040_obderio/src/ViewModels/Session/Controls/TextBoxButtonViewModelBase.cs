/*
 * Base for a text input that sits beside a button inside one "textboxbutton" box. The outer
 * element gets the field's position and size, and the button width is derived from the layout's
 * font size. The input gets the leftover width plus font, alignment, tab order and format, and is
 * made disabled, read-only or colored. The button gets a size class and is kept out of tab order.
 * A field too narrow for the button gets empty input and button collections and no events.
 */
using System;
using System.Web;
using System.Web.UI;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace obderio.ViewModels.Session.Controls
{
    public abstract class TextBoxButtonViewModelBase<TFieldType> : FieldViewModelBase<TFieldType>
        where TFieldType : IField, IFontFacet, IColorsFacet
    {
        public AttributeCollection InputAttributes { get; private set; }

        public AttributeCollection ButtonAttributes { get; private set; }

        protected TextBoxButtonViewModelBase(
            HttpBrowserCapabilitiesBase browserCapabilities,
            IHttpSettings httpSettings,
            TFieldType field)
            : base(browserCapabilities, httpSettings, field)
        { 
            Attributes.AppendCssClass("textboxbutton");
            Attributes.CssStyle[HtmlTextWriterStyle.Width] = Field.Width + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Height] = Field.Height + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Left] = Convert.ToString(Field.Left) + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Top] = Convert.ToString(Field.Top) + "px";

            // Integer arithmetic, so results truncate: font size 8 gives 13, 10 gives 16, 12 gives
            // 19 and 16 gives 26. The layout must be an IClassicFieldLayout or the cast throws.
            var buttonWidth = 13 * ((ixrinia.Fields.Interfaces.IClassicFieldLayout)Field.Layout).FontSize / 8;

            // The early return leaves both collections empty but non-null and skips the event
            // hooks.
            if (Field.Width < buttonWidth)
            {
                ButtonAttributes = new AttributeCollection(new StateBag());
                InputAttributes = new AttributeCollection(new StateBag());

                return;
            }

            ButtonAttributes = CreateButton(buttonWidth);
            InputAttributes = CreateInput(buttonWidth);

            SetEvents();
        }

        private AttributeCollection CreateInput(int buttonWidth)
        {
            var attributes = new AttributeCollection(new StateBag());
            attributes.AppendCssClass(Field.CssDisplayCategoryName);
            attributes.ApplyTabIndex(Field);
            attributes["type"] = "text";
            attributes.CssStyle.ApplyFont(Field);
            // Example: a 100-pixel field with a 16-pixel button leaves 84 pixels for the input.
            attributes.CssStyle[HtmlTextWriterStyle.Width] = Field.Width - buttonWidth + "px";
            attributes.CssStyle.SetAlignment(Field);

            // Disabled takes precedence over read-only, and colors are applied only to an input
            // that is both enabled and editable.
            if (!Field.Enabled)
            {
                attributes.Disabled();
                attributes["unselectable"] = "on";
            }
            else if (ReadOnly)
            {
                attributes["readonly"] = "readonly";
            }
            else
            {
                attributes.CssStyle.ApplyColors(Field);
            }

            attributes.SetFormat(Field);

            if (Field.FFW != null)
            {
                attributes.ApplyFieldFormatWord(Field.FFW);
            }

            return attributes;
        }

        private void SetEvents()
        {
            SetClickEvents(Attributes);
            // Clicks are hooked on the outer box and changes on the input.
            SetChangeEvents(InputAttributes);
        }

        private static AttributeCollection CreateButton(int buttonWidth)
        {
            var attributes = new AttributeCollection(new StateBag());
            attributes["type"] = "button";

            // Against the widths above, 13 is small, 16 and 19 are medium, and 26 is large.
            if (buttonWidth < 16)
                attributes.AppendCssClass("small");
            else if (buttonWidth < 20)
                attributes.AppendCssClass("medium");
            else
                attributes.AppendCssClass("large");

            attributes.CssStyle[HtmlTextWriterStyle.Width] = buttonWidth + "px";
            // A tab index of -1 keeps the button out of keyboard tab order while leaving it
            // clickable.
            attributes["tabindex"] = "-1";

            return attributes;
        }
    }
}
