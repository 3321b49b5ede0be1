/*
 * Builds the render data for a tab control: its position, size, font and alignment, a "tabs" strip
 * and a "pages" container. The strip's width is the sum of the visible tab buttons' widths. Each
 * visible page gets a view model, and the page at ActivePageIndex is marked active. A disabled
 * control gets disabled and unselectable attributes and no event hooks.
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
    public class TabControlViewModel : FieldViewModelBase<ITabControlField>
    {
        public IEnumerable<TabPageViewModel> TabPages
        {
            get
            {
                // Deferred, so each enumeration builds new page view models, and each one measures
                // its caption text again; hidden pages are left out.
                return Field.TabPages
                    .Select(@field => new { tabPage = @field })
                    .Where(e => e.tabPage.Visible)
                    .Select(e => new TabPageViewModel(BrowserCapabilities, Settings, e.tabPage, e.tabPage.Index == Field.ActivePageIndex));
            }
        }

        public int TotalWidthOfTabButtons
        {
            get
            {
                // Enumerates TabPages anew, so invisible pages add nothing and a control with no
                // visible pages gives 0. Example: buttons of 50 and 38 pixels sum to 88.
                return TabPages.Sum(tabPage => tabPage.TabButtonWidth);
            }
        }

        public AttributeCollection TabsAttributeCollection { get; private set; }

        public AttributeCollection PagesAttributeCollection { get; private set; }

        public static TabControlViewModel FromContext(
            HttpContextBase httpContext,
            ITabControlField field)
        {
            return new TabControlViewModel(
                httpContext.Request.Browser,
                httpContext.Session.HttpSettings(),
                field);
        }

        public TabControlViewModel(
            HttpBrowserCapabilitiesBase browserCapabilities,
            IHttpSettings httpSettings,
            ITabControlField field) : base(browserCapabilities, httpSettings, field)
        {
            Attributes.CssStyle[HtmlTextWriterStyle.Left] = Field.Left + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Top] = Field.Top + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Width] = Field.Width + "px";
            Attributes.CssStyle[HtmlTextWriterStyle.Height] = Field.Height + "px";

            TabsAttributeCollection = new AttributeCollection(new StateBag());
            TabsAttributeCollection.AppendCssClass("tabs");
            // The strip width is computed once here and stored as a string; it does not follow
            // later changes to the pages.
            TabsAttributeCollection.CssStyle[HtmlTextWriterStyle.Width] = TotalWidthOfTabButtons + "px";

            PagesAttributeCollection = new AttributeCollection(new StateBag());
            PagesAttributeCollection.AppendCssClass("pages");

            Attributes.CssStyle.ApplyFont(field);
            // The alignment enum's name is passed to the client in lower case as a data attribute.
            Attributes["data-alignment"] = field.Alignment.ToString().ToLower();

            if (Field.Enabled)
            {
                SetEvents();
            }
            else
            {
                Attributes["unselectable"] = "on";
                Attributes.Disabled();
            }
        }

        private void SetEvents()
        {
            SetClickEvents(Attributes);
            SetMouseEvents(Attributes);

            // The selchanged and selchanging events are appended only when the field has a handler
            // for them, as CallActionWhenNotEmpty judges.
            Field.OnSelChanged.CallActionWhenNotEmpty(
                () => Attributes.AppendEvent("selchanged"));

            Field.OnSelChanging.CallActionWhenNotEmpty(
                () => Attributes.AppendEvent("selchanging"));
        }
    }
}
