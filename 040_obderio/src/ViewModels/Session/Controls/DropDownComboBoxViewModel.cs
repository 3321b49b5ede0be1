/*
 * Builds the view model for a combo box rendered as a text input, a button and a drop-down list,
 * with a separate attribute collection for the list. The constructor sets the list's font and
 * configures the input: autocomplete off, input type, max length, uppercase and placeholder. It
 * then handles the disabled state, wires the dropdown event, and applies any model-state error
 * last.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using ixrinia.Fields;
using InputType = ixrinia.Fields.InputType;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using ixrinia.Utilities;


namespace obderio.ViewModels.Session.Controls
{
    public class DropDownComboBoxViewModel : TextBoxButtonViewModelBase<IComboBoxField>
    {
        public AttributeCollection DropDownAttributes { get; private set; }

        public override string Text
        {
            get
            {
                // When only descriptions are shown, the input displays the field's Description
                // instead of the base Text or Caption value.
                if (Field.ShowOnlyDescriptions)
                    return Field.Description;

                return base.Text;
            }
        }

        public bool IsTwoColumnMode { get { return Field.IsTwoColumnMode; } }

        public override bool ReadOnly
        {
            get
            {
                // The input is read-only when the field is, or when the style is anything other
                // than DropDownCombo. ComboBoxReadonly reports the field flag alone, so the two
                // differ for a non-DropDownCombo style on a field that is not read-only.
                return Field.ReadOnly || Field.Style != ComboStyle.DropDownCombo;
            }
        }

        public bool ComboBoxReadonly
        {
            get
            {
                return Field.ReadOnly;
            }
        }

        public static DropDownComboBoxViewModel FromContext(HttpContextBase httpContext, IComboBoxField field, ModelState modelState)
        {
            return new DropDownComboBoxViewModel(httpContext.Request.Browser, httpContext.Session.HttpSettings(), field, modelState);
        }

        public DropDownComboBoxViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IComboBoxField field, ModelState modelState = null)
            : base(browserCapabilities, httpSettings, field)
        {
            DropDownAttributes = new AttributeCollection(new StateBag());

            DropDownAttributes.CssStyle.ApplyFont(Field);
            InputAttributes["autocomplete"] = "off";
            SetInputType();

            if (!Field.Enabled)
            {
                Attributes.Disabled();
                Attributes["unselectable"] = "on";
            }

            InputAttributes.SetMaxLength(Field.MaxLength);

            if (Field.Uppercase)
            {
                InputAttributes.IsUpperCase();
            }

            Attributes.SetToolTip(Field.ToolTipText);

            SetPlaceholderText();

            Field.OnDropDown.CallActionWhenNotEmpty(() =>
            {
                ButtonAttributes.AppendEvent("dropdown");
            });

            // Runs after SetToolTip, so the model-state error's tooltip call is the later of the
            // two.
            ApplyModelState(modelState);
        }

        private void SetInputType()
        {
            // StandardInput leaves the type attribute unset, and Number is written only on mobile
            // devices. Email, Search, Telephone and URL are written for every browser.
            if (Field.InputType == InputType.StandardInput)
                return;

            if (IsInputTypeOnlyForMobile(Field.InputType) && !BrowserCapabilities.IsMobileDevice)
                return;

            InputAttributes["type"] = InputTypeToHtmlString(Field.InputType);
        }

        private void SetPlaceholderText()
        {
            Field.Placeholder.CallActionWhenNotEmpty(() =>
            {
                InputAttributes["placeholder"] = Field.Placeholder;
            });
        }
    }
}
