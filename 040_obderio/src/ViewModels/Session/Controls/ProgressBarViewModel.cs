/*
 * Builds render state for a progress bar field: pixel position and size go into Style, a disabled
 * field gets the disabled attribute and the Disabled marker, and an enabled one gets click and
 * focus events.
 */
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using System.Web;

namespace obderio.ViewModels.Session.Controls
{
    public class ProgressBarViewModel : FieldViewModelBase<IProgressBarField>
    {
        public static ProgressBarViewModel FromContext(HttpContextBase httpContext, IProgressBarField field)
        {
            return new ProgressBarViewModel(httpContext.Request.Browser, httpContext.Session.HttpSettings(), field);
        }

        public ProgressBarViewModel(System.Web.HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IProgressBarField field) : base(browserCapabilities, httpSettings, field)
        {
            Style["left"] = Field.Left + "px";
            Style["top"] = Field.Top + "px";
            Style["width"] = Field.Width + "px";
            Style["height"] = Field.Height + "px";
            if (!Field.Enabled)
            {
                Attributes["disabled"] = "disabled";
                Attributes.Disabled();
            }

            SetEvents();
        }

        /// <summary>
        /// Checks the base Enabled flag, while the constructor checks Field.Enabled; only click and
        /// focus handlers are attached.
        /// </summary>
        private void SetEvents()
        {
            if (Enabled)
            {
                SetClickEvents(Attributes);
                SetFocusEvents(Attributes);
            }
        }
    }
}
