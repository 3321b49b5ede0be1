/*
 * Builds render state for a panel field: pixel position and size, background colour, border,
 * tooltip and back style all go on the one attribute set, and a disabled panel is marked disabled
 * and unselectable.
 */
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using System.Web;
using System.Web.UI;

namespace obderio.ViewModels.Session.Controls
{
    public class PanelViewModel : FieldViewModelBase<IPanelField>
    {
        public static PanelViewModel FromContext(HttpContextBase httpContext, IPanelField field)
        {
            return new PanelViewModel(httpContext.Request.Browser, httpContext.Session.HttpSettings(), field);
        }
        public PanelViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IPanelField field) : base(browserCapabilities, httpSettings, field)
        {
            Attributes.AppendCssClass(Field.CssDisplayCategoryName);
            // Uses HtmlTextWriterStyle keys rather than string names; both address the same CSS
            // properties.
            Attributes.CssStyle[HtmlTextWriterStyle.Left] = Field.Left + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Top] = Field.Top + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Width] = Field.Width + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Height] = Field.Height + "px";
            Attributes.CssStyle.ApplyBackgroundColor(Field);
            Attributes.CssStyle.SetBorder(Field);
            Attributes.SetToolTip(Field.ToolTipText);
            Attributes.ApplyBackStyle(Field.BackStyle);

            if (!Field.Enabled)
            {
                Attributes.Disabled();
                Attributes["unselectable"] = "on";
            }
            SetEvents();
        }

        /// <summary>
        /// Click and mouse events are added only when the base Enabled flag is set, so a disabled
        /// panel gets no handlers.
        /// </summary>
        private void SetEvents()
        {
            if (Enabled)
            {
                SetClickEvents(Attributes);
                SetMouseEvents(Attributes);
            }
        }
    }
}
