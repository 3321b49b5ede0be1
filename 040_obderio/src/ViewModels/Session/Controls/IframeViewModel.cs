/*
 * Sizes an iframe field twice: the outer element gets the display category class plus left, top,
 * width and height in pixels, and IframeAttributes carries width and height again for the frame
 * itself.
 */
using System.Web;
using System.Web.UI;
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;

namespace obderio.ViewModels.Session.Controls
{
    public class IframeViewModel : FieldViewModelBase<IIframeField>
    {
        public AttributeCollection IframeAttributes { get; private set; }

        public IframeViewModel( HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IIframeField field )
            : base( browserCapabilities, httpSettings, field )
        {
            Attributes.AppendCssClass( Field.CssDisplayCategoryName );
            Attributes.CssStyle[ "left" ] = field.Left + "px";
            Attributes.CssStyle[ "top" ] = field.Top + "px";
            Attributes.CssStyle[ "width" ] = field.Width + "px";
            Attributes.CssStyle[ "height" ] = field.Height + "px";

            // IframeAttributes is backed by its own new StateBag, so its values stay separate from
            // the outer element's Attributes.
            IframeAttributes = new AttributeCollection( new StateBag() );
            IframeAttributes[ "width" ] = field.Width + "px";
            IframeAttributes[ "height" ] = field.Height + "px";
        }

        /// <summary>
        /// Reads browser capabilities from the request and HTTP settings from the session.
        /// </summary>
        public static IframeViewModel FromContext( HttpContextBase httpContext, IIframeField field )
        {
            return new IframeViewModel( httpContext.Request.Browser, httpContext.Session.HttpSettings(), field );
        }
    }
}
