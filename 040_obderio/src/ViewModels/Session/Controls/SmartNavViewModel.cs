/*
 * Builds the render data for a navigation panel: the container's tooltip, absolute position and
 * size in pixels, an optional border color and the font. It also exposes a view model for each
 * visible group, and the group whose Index equals ActiveGroupIndex is marked active.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace obderio.ViewModels.Session.Controls
{
    public class SmartNavViewModel : FieldViewModelBase<ISmartNavField>
    {
        public IEnumerable<SmartNavGroupViewModel> SmartNavGroups
        {
            get
            {
                // Deferred query, so each enumeration constructs fresh group view models, and
                // state set on one enumeration's items is not kept. Hidden groups are skipped, and
                // if no group's Index matches ActiveGroupIndex, none is active. The initializer
                // runs the IsActive setter after construction, so a matching group gets its active
                // classes and its selected header color.
                return Field.Groups
                    .Select(@field => new { smartNavGroup = @field })
                    .Where(e => e.smartNavGroup.Visible)
                    .Select(e => new SmartNavGroupViewModel(BrowserCapabilities, Settings, e.smartNavGroup)
                    {
                        IsActive = e.smartNavGroup.Index == Field.ActiveGroupIndex
                    }
                );
            }
        }

        public static SmartNavViewModel FromContext(
            HttpContextBase httpContext,
            ISmartNavField field)
        {
            return new SmartNavViewModel(
                httpContext.Request.Browser,
                httpContext.Session.HttpSettings(),
                field);
        }

        public SmartNavViewModel(
            HttpBrowserCapabilitiesBase browserCapabilities,
            IHttpSettings httpSettings,
            ISmartNavField field) : base(browserCapabilities, httpSettings, field)
        {
            Attributes.SetToolTip(Field.ToolTipText);

            Attributes.CssStyle["left"] = Field.Left + "px";
            Attributes.CssStyle["top"] = Field.Top + "px";
            Attributes.CssStyle["width"] = Field.Width + "px";
            Attributes.CssStyle["height"] = Field.Height + "px";

            // Without a border color, no border-color style is written.
            if (field.BorderColor != null)
            {
                Attributes.CssStyle["border-color"] = field.BorderColor.ToHtmlColorString();
            }

            Attributes.CssStyle.ApplyFont(Field);
        }
    }
}
