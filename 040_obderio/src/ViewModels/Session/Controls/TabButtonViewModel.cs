using System.Web;
using System.Web.UI;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using obderio.Web.Helpers;
using ixrinia.Fields;

namespace obderio.ViewModels.Session.Controls
{
    /// <summary>
    /// The button of a tab page in the strip of its tab control; choosing it posts the page's
    /// "(OnSelChanged)" action.
    /// </summary>
    public class TabButtonViewModel : FieldViewModelBase<ITabPageField>
    {
        public TabButtonViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, ITabPageField field, bool isActive)
            : base(browserCapabilities, httpSettings, field)
        {
            Tag = HtmlTextWriterTag.Button;
            Attributes["type"] = "button";
            Attributes.AppendCssClass("tabbutton");
            Attributes.AppendDataAttribute("action", "(OnSelChanged)");
            Attributes.SetToolTip(Field.ToolTipText);
            if (isActive)
            {
                Attributes.AppendCssClass("active");
            }
        }

        public override HtmlString HtmlText => new HtmlString((Field.Caption ?? string.Empty).BuildHtmlString());

        public override bool RawText => true;
    }
}
