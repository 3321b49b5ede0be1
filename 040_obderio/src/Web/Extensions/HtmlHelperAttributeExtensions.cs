using System.IO;
using System.Web.Mvc;
using System.Web.UI;

namespace obderio.Web.Extensions
{
    /// <summary>
    /// What the views need beyond MVC 3: the full name and id of an input in the current field
    /// prefix (with the prefix "TopScreen._nlctl12", "Text" gives the name "TopScreen._nlctl12.Text"
    /// and the id "TopScreen__nlctl12_Text"), and a view model's attributes written into a tag.
    /// </summary>
    public static class HtmlHelperAttributeExtensions
    {
        public static MvcHtmlString Name(this HtmlHelper helper, string name)
        {
            return MvcHtmlString.Create(helper.ViewData.TemplateInfo.GetFullHtmlFieldName(name));
        }

        public static MvcHtmlString Id(this HtmlHelper helper, string name)
        {
            return MvcHtmlString.Create(helper.ViewData.TemplateInfo.GetFullHtmlFieldId(name));
        }

        /// <summary>
        /// The attributes as HTML (' name="value"' each, encoded), nothing for none.
        /// </summary>
        public static MvcHtmlString Attributes(this HtmlHelper helper, AttributeCollection attributes)
        {
            if (attributes == null)
            {
                return MvcHtmlString.Empty;
            }

            using (var text = new StringWriter())
            using (var writer = new HtmlTextWriter(text))
            {
                attributes.Render(writer);
                writer.Flush();
                return MvcHtmlString.Create(text.ToString());
            }
        }
    }
}
