/*
 * Translates a field's optional look properties into CSS declarations, writing nothing for a
 * property the field lacks. Font settings are read through the IFontFacet interface, while
 * colours, border, text style and alignment are looked up by property name through ObjectMetaInfo.
 * Colours are read only when HasPropertyValue reports them set. The picture methods take the
 * browser capabilities so that opacity can add the older alpha filter beside the standard one.
 * SetPictureOpacity and SetPictureColor both write "filter", and both can write "opacity", so
 * whichever runs later wins for those keys.
 */
using System.Globalization;
using System.Web;
using System.Web.UI;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace obderio.Web.Extensions
{
    /// <summary>
    /// Writes the look of a field into a style: font, colours, border, text style, alignment and
    /// picture effects. Colours are written only where the field sets them; otherwise the display
    /// attribute classes of the dynamic stylesheet apply.
    /// </summary>
    public static class CssStyleCollectionExtensions
    {
        public static void ApplyFont(this CssStyleCollection style, IField field)
        {
            // A field that has no font facet leaves the style as it is.
            if (!(field is IFontFacet font))
            {
                return;
            }

            if (!string.IsNullOrEmpty(font.FontName))
            {
                // Font names containing a space are quoted, so "Courier New" becomes 'Courier New'
                // while Arial stays bare.
                style["font-family"] = font.FontName.Contains(" ") ? "'" + font.FontName + "'" : font.FontName;
            }

            if (font.FontSize > 0)
            {
                // The size is written in points with the invariant culture, so the decimal
                // separator is always a dot. A size of zero or less writes nothing, leaving the
                // inherited size.
                style["font-size"] = font.FontSize.ToString(CultureInfo.InvariantCulture) + "pt";
            }

            if (font.FontBold)
            {
                style["font-weight"] = "bold";
            }

            if (font.FontItalic)
            {
                style["font-style"] = "italic";
            }

            if (font.FontUnderline)
            {
                style["text-decoration"] = "underline";
            }
        }

        public static void ApplyForegroundColor(this CssStyleCollection style, IField field)
        {
            if (TryGetColor(field, "ForeColor", out var color))
            {
                style["color"] = color.ToHtmlColorString();
            }
        }

        public static void ApplyBackgroundColor(this CssStyleCollection style, IField field)
        {
            if (TryGetColor(field, "BackColor", out var color))
            {
                style["background-color"] = color.ToHtmlColorString();
            }
        }

        public static void ApplyColors(this CssStyleCollection style, IField field)
        {
            // Each colour is skipped on its own when the field does not set it.
            style.ApplyForegroundColor(field);
            style.ApplyBackgroundColor(field);
        }

        /// <summary>
        /// A simple border is a solid line of the field's border colour and width, a raised one an
        /// outset edge; none removes the border.
        /// </summary>
        public static void SetBorder(this CssStyleCollection style, IField field)
        {
            // A field with none of the three border properties set keeps its stylesheet border.
            if (!field.HasPropertyValue("BorderStyle") && !field.HasPropertyValue("BorderColor") && !field.HasPropertyValue("BorderWidth"))
            {
                return;
            }

            var borderStyle = field.GetBorderStyle();
            // Width falls back to 1 when BorderWidth is missing, not an int, or zero or less. With
            // BorderWidth 2, the default case gives solid 2px, and Raised gives "3px outset".
            var width = ObjectMetaInfo.TryGetProperty(field, "BorderWidth", out var widthValue) && widthValue is int borderWidth && borderWidth > 0 ? borderWidth : 1;
            switch (borderStyle)
            {
                case BorderStyle.None:
                    style["border-style"] = "none";
                    break;
                case BorderStyle.Raised:
                    style["border"] = string.Format(CultureInfo.InvariantCulture, "{0}px outset", width + 1);
                    break;
                default:
                    style["border-style"] = "solid";
                    style["border-width"] = width.ToString(CultureInfo.InvariantCulture) + "px";
                    break;
            }

            // The border colour is written after the switch whatever style was chosen, even for
            // none.
            if (TryGetColor(field, "BorderColor", out var color))
            {
                style["border-color"] = color.ToHtmlColorString();
            }
        }

        public static void SetTextStyle(this CssStyleCollection style, IField field)
        {
            if (!ObjectMetaInfo.TryGetProperty(field, "TextStyle", out var value) || !(value is TextStyle textStyle))
            {
                return;
            }

            // Any other TextStyle value writes no text-shadow.
            switch (textStyle)
            {
                case TextStyle.TextEngrave:
                    style["text-shadow"] = "-1px -1px 0 #ffffff";
                    break;
                case TextStyle.TextEmboss:
                    style["text-shadow"] = "1px 1px 0 #ffffff";
                    break;
                case TextStyle.TextShadow:
                    style["text-shadow"] = "2px 2px 2px #808080";
                    break;
            }
        }

        public static void SetAlignment(this CssStyleCollection style, IField field)
        {
            if (!ObjectMetaInfo.TryGetProperty(field, "Alignment", out var value))
            {
                return;
            }

            // Any value Convert.ToInt16 accepts, such as a boxed enum or number, is compared as an
            // int. Right is matched through SimpleAlignment and center through Alignment, and
            // every other value gives left.
            switch ((int)System.Convert.ToInt16(value, CultureInfo.InvariantCulture))
            {
                case (int)SimpleAlignment.AlignRight:
                    style["text-align"] = "right";
                    break;
                case (int)Alignment.AlignCenter:
                    style["text-align"] = "center";
                    break;
                default:
                    style["text-align"] = "left";
                    break;
            }
        }

        /// <summary>
        /// An opacity below 100 percent makes the picture see-through.
        /// </summary>
        public static void SetPictureOpacity(this CssStyleCollection style, HttpBrowserCapabilitiesBase browserCapabilities, int opacity)
        {
            // Negative values and values of 100 or more write nothing. For example, 40 gives
            // opacity "0.4".
            if (opacity < 0 || opacity >= 100)
            {
                return;
            }

            var fraction = (opacity / 100.0).ToString(CultureInfo.InvariantCulture);
            if (browserCapabilities != null && browserCapabilities.SupportsCssFilter())
            {
                // The alpha filter takes the percentage itself, so 40 writes alpha(opacity=40)
                // next to opacity 0.4.
                style["filter"] = "alpha(opacity=" + opacity.ToString(CultureInfo.InvariantCulture) + ")";
            }

            style["opacity"] = fraction;
        }

        public static void SetPictureColor(this CssStyleCollection style, HttpBrowserCapabilitiesBase browserCapabilities, PictureColor pictureColor)
        {
            // Each matched picture colour sets "filter", replacing an alpha filter written before.
            // Watermark also sets opacity to 0.3, and any other value writes nothing.
            switch (pictureColor)
            {
                case PictureColor.PicColorGrayscale:
                    style["filter"] = "grayscale(100%)";
                    break;
                case PictureColor.PicColorWatermark:
                    style["filter"] = "grayscale(100%) brightness(150%)";
                    style["opacity"] = "0.3";
                    break;
                case PictureColor.PicColorBlackAndWhite:
                    style["filter"] = "grayscale(100%) contrast(1000%)";
                    break;
            }
        }

        private static bool TryGetColor(IField field, string propertyName, out LookColor color)
        {
            // Color stays null in every false case: property not set, not readable, or not a
            // LookColor.
            color = null;
            if (!field.HasPropertyValue(propertyName) || !ObjectMetaInfo.TryGetProperty(field, propertyName, out var value))
            {
                return false;
            }

            color = value as LookColor;
            return color != null;
        }
    }
}
