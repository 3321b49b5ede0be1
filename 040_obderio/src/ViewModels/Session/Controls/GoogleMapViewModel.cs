/*
 * Places a map field on the page by adding its display category as a CSS class and writing its
 * left, top, width and height as pixel styles; nothing map-specific is set here.
 */
using System.Web;
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;

namespace obderio.ViewModels.Session.Controls
{
    public class GoogleMapViewModel : FieldViewModelBase<IGoogleMapField>
    {
        public GoogleMapViewModel( HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IGoogleMapField field )
            : base( browserCapabilities, httpSettings, field )
        {
            Attributes.AppendCssClass( Field.CssDisplayCategoryName );
            Attributes.CssStyle[ "left" ] = field.Left + "px";
            Attributes.CssStyle[ "top" ] = field.Top + "px";
            Attributes.CssStyle[ "width" ] = field.Width + "px";
            Attributes.CssStyle[ "height" ] = field.Height + "px";
        }

        /// <summary>
        /// Builds the view model from the request's browser capabilities and the session's HTTP
        /// settings.
        /// </summary>
        public static GoogleMapViewModel FromContext( HttpContextBase httpContext, IGoogleMapField field )
        {
            return new GoogleMapViewModel( httpContext.Request.Browser, httpContext.Session.HttpSettings(), field );
        }
    }
}
