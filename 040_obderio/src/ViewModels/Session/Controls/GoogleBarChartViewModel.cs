/*
 * Positions a bar chart field on the page: the constructor adds the field's display category as a
 * CSS class and writes its left, top, width and height as pixel styles, so Left 40 becomes "left:
 * 40px".
 */
using System.Web;
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;

namespace obderio.ViewModels.Session.Controls
{
    public class GoogleBarChartViewModel : FieldViewModelBase<IGoogleBarChartField>
    {
        public GoogleBarChartViewModel( HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IGoogleBarChartField field )
            : base( browserCapabilities, httpSettings, field )
        {
            Attributes.AppendCssClass( Field.CssDisplayCategoryName );
            Attributes.CssStyle[ "left" ] = field.Left + "px";
            Attributes.CssStyle[ "top" ] = field.Top + "px";
            Attributes.CssStyle[ "width" ] = field.Width + "px";
            Attributes.CssStyle[ "height" ] = field.Height + "px";
        }

        /// <summary>
        /// Takes browser capabilities from the request and HTTP settings from the session.
        /// </summary>
        public static GoogleBarChartViewModel FromContext( HttpContextBase httpContext, IGoogleBarChartField field )
        {
            return new GoogleBarChartViewModel( httpContext.Request.Browser, httpContext.Session.HttpSettings(), field );
        }
    }
}
