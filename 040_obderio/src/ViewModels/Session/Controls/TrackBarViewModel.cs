/*
 * Builds the render data for a track bar. Its position and size go into the style, its tooltip
 * goes onto the attributes, and click, change and focus events are hooked with no enabled check.
 */
using System.Web;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using ixrinia.Fields;

namespace obderio.ViewModels.Session.Controls
{
    public class TrackBarViewModel : FieldViewModelBase<ITrackBarField>
    {
        public static TrackBarViewModel FromContext(
            HttpContextBase httpContext,
            ITrackBarField field)
        {
            return new TrackBarViewModel(
                httpContext.Request.Browser,
                httpContext.Session.HttpSettings(),
                field);
        }

        public TrackBarViewModel(
            HttpBrowserCapabilitiesBase browserCapabilities,
            IHttpSettings httpSettings,
            ITrackBarField field) : base(browserCapabilities, httpSettings, field)
        {
            // Position and size are written through Style, while the other controls write them
            // through Attributes.CssStyle.
            Style["left"] = Field.Left + "px";
            Style["top"] = Field.Top + "px";
            Style["width"] = Field.Width + "px";
            Style["height"] = Field.Height + "px";

            Attributes.SetToolTip(Field.ToolTipText);

            SetEvents();
        }

        private void SetEvents()
        {
            SetClickEvent(Attributes);
            SetChangeEvents(Attributes);
            SetFocusEvents(Attributes);
        }
    }
}
