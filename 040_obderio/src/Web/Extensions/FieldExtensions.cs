/*
 * Reads field settings by property name through ObjectMetaInfo and builds the CSS class string for
 * a field from its type and its own CSS class.
 */
using System;
using ixrinia.Fields;
using ixrinia.Objects;

namespace obderio.Web.Extensions
{
    public static class FieldExtensions
    {
        public static BorderStyle GetBorderStyle(this IField field)
        {
            // The property value is converted to int and narrowed to short before the cast to
            // BorderStyle.
            return (BorderStyle)(short)Convert.ToInt32(ObjectMetaInfo.GetProperty(field, "BorderStyle"));
        }

        public static bool UseMnemonic(this IField field)
        {
            return Convert.ToBoolean(ObjectMetaInfo.GetProperty(field, "UseMnemonic"));
        }

        public static string CreateCssClassName(this IField field)
        {
            // For example, Type TextBox with CssClass "wide" gives "look-textbox wide".
            string className = "look-" + field.Type.ToString().ToLower();
            if(!string.IsNullOrEmpty(field.CssClass))
            {
                className = string.Join(" ", className, field.CssClass);
            }
            return className;
        }

        public static string CreateCssClassName(this IField field, string extension)
        {
            // The extension is appended with no space, so it changes only the last class, e.g.
            // "look-textbox wide-label".
            return field.CreateCssClassName() + extension;
        }

        /// <summary>
        /// Reads a property of the field by its name; false when the field has no such property or
        /// its getter fails.
        /// </summary>
        public static bool TryGetProperty(this IField field, string propertyName, out object value)
        {
            return ObjectMetaInfo.TryGetProperty(field, propertyName, out value);
        }

    }
}
