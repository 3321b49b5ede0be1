/*
 * Builds the view model for a date combo box, a text input with a drop-down button. Its displayed
 * text and calendar pattern both come from the field's display date format. The constructor sets
 * the tooltip, derives both formats, and applies uppercase and placeholder attributes to the
 * input. It also adds the dropdown event to the button, keyed on the field's OnDropDown value.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using obderio.Web.Helpers;
using DateTime = ixrinia.Utilities.DateTime;
using ixrinia.Utilities;

namespace obderio.ViewModels.Session.Controls
{
    public class DateComboBoxViewModel : TextBoxButtonViewModelBase<IDateComboField>
    {
        public string JQueryUICalendarFormat { get; private set; }
        public string FormattedText { get; private set; }

        public static DateComboBoxViewModel FromContext(HttpContextBase httpContext, IDateComboField field)
        {
            return new DateComboBoxViewModel(httpContext.Request.Browser, httpContext.Session.HttpSettings(), field);
        }

        public DateComboBoxViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IDateComboField field)
            : base(browserCapabilities, httpSettings, field)
        {
            Attributes.SetToolTip(Field.ToolTipText);
            SetDateFormat();

            if (Field.Uppercase)
            {
                InputAttributes.IsUpperCase();
            }

            SetPlaceholderText();

            Field.OnDropDown.CallActionWhenNotEmpty(() =>
            {
                ButtonAttributes.AppendEvent("dropdown");
            });
        }

        private void SetDateFormat()
        {
            // A SelectedDate equal to the system DateTime.MinValue counts as no date and leaves
            // FormattedText null. The global System prefix is needed because DateTime in this file
            // is aliased to the library type.
            var fixedDate = Field.SelectedDate;

            if (fixedDate != global::System.DateTime.MinValue)
                FormattedText = fixedDate.ToString(DateTime.ConvertToDotNetFormatString(Field.DisplayDateFormat), CultureInfo.CurrentUICulture);

            // The same converted .NET pattern is fed to the jQuery UI converter, so the input text
            // and the calendar widget share one format.
            var dotNetDateFormat = DateTime.ConvertToDotNetFormatString(Field.DisplayDateFormat);

            JQueryUICalendarFormat = JQueryUIDateFormatConverter.ConvertDateFormat(dotNetDateFormat);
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
