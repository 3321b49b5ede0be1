/*
 * Places a free HTML field at its pixel position and size, and supplies the field's Html property
 * as the text, with RawText fixed to true.
 */
using System.Web;
using ixrinia.Fields;
using ixrinia.Utilities;
using obderio.Web.Configuration;
using obderio.Web.Extensions;

namespace obderio.ViewModels.Session.Controls
{
    public class HtmlViewModel : FieldViewModelBase<IHtmlField>
    {
        public HtmlViewModel( HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IHtmlField field )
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
        public static HtmlViewModel FromContext( HttpContextBase httpContext, IHtmlField field )
        {
            return new HtmlViewModel( httpContext.Request.Browser, httpContext.Session.HttpSettings(), field );
        }

        /// <summary>
        /// No encoding is applied in this class; the markup from Field.Html is passed out exactly
        /// as stored.
        /// </summary>
        public override bool RawText
        {
            get { return true; }
        }

        public override string Text
        {
            get { return Field.Html; }
        }
    }
}
