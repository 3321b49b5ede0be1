/*
 * Builds the render data for a text box. The outer element carries position, size and tooltip. A
 * separate input collection carries the field's styling, state, type, placeholder, length limit,
 * format and event hooks. Model state passed by the caller is applied last, after every other
 * input attribute is set, and TextMode tells the view whether to render a password, multi-line or
 * single-line input.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using InputType = ixrinia.Fields.InputType;
using ixrinia.Utilities;

namespace obderio.ViewModels.Session.Controls
{
    public class TextBoxViewModel : FieldViewModelBase<ITextBoxField>
    {
        public TextBoxMode TextMode
        {
            get
            {
                // Password takes precedence, so a password field also marked multi-line still
                // renders as a password.
                if (Field.IsPassword)
                {
                    return TextBoxMode.Password;
                }

                return Field.MultiLine ? TextBoxMode.MultiLine : TextBoxMode.SingleLine;
            }
        }

        public AttributeCollection InputAttributes { get; private set; }

        /// <summary>
        /// Takes browser data from the request and settings from the session, then passes the model
        /// state through to the constructor.
        /// </summary>
        public static TextBoxViewModel FromContext(
            HttpContextBase httpContext,
            ITextBoxField field,
            ModelState modelState)
        {
            return new TextBoxViewModel(
                httpContext.Request.Browser,
                httpContext.Session.HttpSettings(),
                field,
                modelState);
        }

        public TextBoxViewModel(
            HttpBrowserCapabilitiesBase browserCapabilities,
            IHttpSettings httpSettings,
            ITextBoxField field,
            ModelState modelState = null) : base(browserCapabilities, httpSettings, field)
        {
            Attributes.CssStyle["left"] = Field.Left + "px";
            Attributes.CssStyle["top"] = Field.Top + "px";
            Attributes.CssStyle["width"] = Field.Width + "px";
            Attributes.CssStyle["height"] = Field.Height + "px";

            Attributes.SetToolTip(Field.ToolTipText);

            InputAttributes = new AttributeCollection(new StateBag());
            InputAttributes.AppendCssClass(Field.CssDisplayCategoryName);
            InputAttributes.CssStyle.SetAlignment(Field);

            if (Field.Uppercase)
            {
                InputAttributes.IsUpperCase();
            }

            InputAttributes.ApplyTabIndex(Field);
            InputAttributes.CssStyle.ApplyFont(Field);

            // Disabled takes precedence over the view model's read-only state, and colors are
            // applied only when the input is both enabled and editable.
            if (!Field.Enabled)
            {
                InputAttributes.Disabled();
                InputAttributes["unselectable"] = "on";
            }
            else if (ReadOnly)
            {
                InputAttributes["readonly"] = "readonly";
            }
            else
            {
                InputAttributes.CssStyle.ApplyColors(Field);
            }

            SetInputType();
            SetPlaceholderText();

            InputAttributes.SetMaxLength(Field.MaxLength);
            InputAttributes.SetFormat(Field.Format);

            // The format word is applied only when the field is the concrete Field type; other
            // implementations of the interface skip it.
            var concreteField = Field as Field;

            if (concreteField != null)
            {
                InputAttributes.ApplyFieldFormatWord(concreteField.FFW);
            }

            // Reads the field's own flag, separate from the branch above, so it applies even to a
            // disabled field.
            if (Field.ReadOnly)
            {
                InputAttributes.ReadOnly();
            }

            SetEvents();
            ApplyModelState(modelState);
        }

        private void SetInputType()
        {
            // Password fields always get type "password" and skip the input type mapping.
            if (Field.IsPassword)
            {
                InputAttributes["type"] = "password";

                return;
            }

            // Multi-line fields, plain text, and a mobile-only type on a non-mobile browser leave
            // the type attribute unset.
            if (Field.MultiLine ||

                Field.InputType == InputType.Text ||

                (IsInputTypeOnlyForMobile(Field.InputType) && !BrowserCapabilities.IsMobileDevice))
            {
                return;
            }

            // Reached for any other non-text type, including a mobile-only type on a mobile
            // device; InputTypeToHtmlString gives the attribute value.
            InputAttributes["type"] = InputTypeToHtmlString(Field.InputType);
        }

        private void SetPlaceholderText()
        {
            Field.Placeholder.CallActionWhenNotEmpty(
                () => InputAttributes["placeholder"] = Field.Placeholder);
        }

        private void SetEvents()
        {
            // A disabled view model gets no change, click or focus hooks.
            if (Enabled)
            {
                SetChangeEvents(InputAttributes);
                SetClickEvents(InputAttributes);
                SetFocusEvents(InputAttributes);
            }
        }
    }
}
