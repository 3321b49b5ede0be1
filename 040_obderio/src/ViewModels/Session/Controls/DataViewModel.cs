/*
 * Builds the view model for a data navigation control with four buttons (first, left, right,
 * last), each with its own attribute collection. The constructor does all the work in one pass. It
 * gives each button its own CSS class plus the field's display category and copies any explicitly
 * set colours onto every button. It then picks a size class from the narrowest of four width
 * slices and writes the absolute position and size onto the inherited Attributes. FromContext
 * takes the browser capabilities and session settings from the HTTP context.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;

namespace obderio.ViewModels.Session.Controls
{
    public class DataViewModel : FieldViewModelBase<IDataField>
    {
        /// <summary>
        /// Each button collection is assigned once in the constructor and cannot be replaced from
        /// outside, since the setter is private.
        /// </summary>
        public AttributeCollection ButtonFirstAttributes { get; private set; }

        public AttributeCollection ButtonLeftAttributes { get; private set; }

        public AttributeCollection ButtonRightAttributes { get; private set; }

        public AttributeCollection ButtonLastAttributes { get; private set; }

        public static DataViewModel FromContext(HttpContextBase httpContext, IDataField field)
        {
            return new DataViewModel(httpContext.Request.Browser, httpContext.Session.HttpSettings(), field);
        }

        public DataViewModel( HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IDataField field)
            : base(browserCapabilities, httpSettings, field)
        {
            ButtonFirstAttributes = new AttributeCollection(new StateBag());
            ButtonFirstAttributes.AppendCssClass("look-datafirst-button");
            ButtonFirstAttributes.AppendCssClass(Field.CssDisplayCategoryName);

            ButtonLeftAttributes = new AttributeCollection(new StateBag());
            ButtonLeftAttributes.AppendCssClass("look-dataleft-button");
            ButtonLeftAttributes.AppendCssClass(Field.CssDisplayCategoryName);

            ButtonRightAttributes = new AttributeCollection(new StateBag());
            ButtonRightAttributes.AppendCssClass("look-dataright-button");
            ButtonRightAttributes.AppendCssClass(Field.CssDisplayCategoryName);

            ButtonLastAttributes = new AttributeCollection(new StateBag());
            ButtonLastAttributes.AppendCssClass("look-datalast-button");
            ButtonLastAttributes.AppendCssClass(Field.CssDisplayCategoryName);

            var foreColor = Field.ForeColor;

            // The foreground colour is sent only as a legacy CSS filter, so it is written only
            // when ForeColor was explicitly set and the browser reports filter support; otherwise
            // the buttons get no foreground styling here.
            if (Field.HasPropertyValue("ForeColor") && BrowserCapabilities.SupportsCssFilter())
            {
                ButtonFirstAttributes.CssStyle["filter"] = "progid:DXImageTransform.Microsoft.DropShadow(color=" + foreColor.ToHtmlColorString() + ", offX=0, offY=10000)";
                ButtonLeftAttributes.CssStyle["filter"] = "progid:DXImageTransform.Microsoft.DropShadow(color=" + foreColor.ToHtmlColorString() + ", offX=0, offY=10000)";
                ButtonRightAttributes.CssStyle["filter"] = "progid:DXImageTransform.Microsoft.DropShadow(color=" + foreColor.ToHtmlColorString() + ", offX=0, offY=10000)";
                ButtonLastAttributes.CssStyle["filter"] = "progid:DXImageTransform.Microsoft.DropShadow(color=" + foreColor.ToHtmlColorString() + ", offX=0, offY=10000)";
            }

            // BackColor is copied only when explicitly set, so an unset field leaves the button
            // classes to supply the background.
            if (Field.HasPropertyValue("BackColor"))
            {
                ButtonFirstAttributes.CssStyle["background-color"] = Field.BackColor.ToHtmlColorString();
                ButtonLeftAttributes.CssStyle["background-color"] = Field.BackColor.ToHtmlColorString();
                ButtonRightAttributes.CssStyle["background-color"] = Field.BackColor.ToHtmlColorString();
                ButtonLastAttributes.CssStyle["background-color"] = Field.BackColor.ToHtmlColorString();
            }

            // Splits the width into four slices by integer halving and keeps the smallest. For
            // Left=0, Width=70: mid=35, quart1=17, quart3=52, so the slices are 17, 18, 17 and 18,
            // and buttonWidth ends as 17.
            var height = Field.Height;
            var lhs = Field.Left;
            var mid = Field.Left + (Field.Width >> 1);
            var quart1 = lhs + ((mid - lhs) >> 1);
            var quart3 = mid + (((Field.Left + Field.Width) - mid) >> 1);
            var buttonWidth = quart1 - lhs;
            buttonWidth = Math.Min(buttonWidth, mid - quart1);
            buttonWidth = Math.Min(buttonWidth, quart3 - mid);
            buttonWidth = Math.Min(buttonWidth, Field.Left + Field.Width - quart3);

            // The size class follows the smaller of buttonWidth and height: below 16 is small, 16
            // to 19 is medium, and 20 or more is large. The width-70 example with a height of 30
            // ends as medium.
            if (buttonWidth < 16 || height < 16)
            {
                Attributes.AppendCssClass("small");
            }
            else if (buttonWidth < 20 || height < 20)
            {
                Attributes.AppendCssClass("medium");
            }
            else
            {
                Attributes.AppendCssClass("large");
            }

            if (!Field.Enabled)
            {
                Attributes.Disabled();
                Attributes["unselectable"] = "on";
            }

            // Position and size are written in pixels straight from the field, so Left=100 becomes
            // left:100px.
            Attributes.CssStyle["left"] = Field.Left + "px";
            Attributes.CssStyle["top"] = Field.Top + "px";
            Attributes.CssStyle["width"] = Field.Width + "px";
            Attributes.CssStyle["height"] = Field.Height + "px";
        }
    }
}
