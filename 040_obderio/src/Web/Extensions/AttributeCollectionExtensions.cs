using System;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace obderio.Web.Extensions
{
    /// <summary>
    /// Builds the HTML attributes of the view models: CSS classes, states, tool tips, the events the
    /// page script posts back ("data-events") and the input rules of host fields.
    /// </summary>
    public static class AttributeCollectionExtensions
    {
        private const string ClassAttribute = "class";
        private const string DataPrefix = "data-";

        public static void AppendCssClass(this AttributeCollection attributes, string cssClass)
        {
            if (string.IsNullOrWhiteSpace(cssClass))
            {
                return;
            }

            var classes = (attributes[ClassAttribute] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var newClass in cssClass.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!classes.Contains(newClass))
                {
                    classes.Add(newClass);
                }
            }

            attributes[ClassAttribute] = string.Join(" ", classes);
        }

        public static void AppendCssClasses(this AttributeCollection attributes, params string[] cssClasses)
        {
            foreach (var cssClass in cssClasses)
            {
                attributes.AppendCssClass(cssClass);
            }
        }

        /// <summary>
        /// The classes of a field: "look-" and its control type, and its own CSS class.
        /// </summary>
        public static void AppendCssClasses(this AttributeCollection attributes, IField field)
        {
            attributes.AppendCssClass(field.CreateCssClassName());
        }

        public static void RemoveCssClass(this AttributeCollection attributes, string cssClass)
        {
            var classes = (attributes[ClassAttribute] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(existing => existing != cssClass).ToArray();
            attributes[ClassAttribute] = string.Join(" ", classes);
        }

        public static void ReplaceCssClass(this AttributeCollection attributes, string oldCssClass, string newCssClass)
        {
            attributes.RemoveCssClass(oldCssClass);
            attributes.AppendCssClass(newCssClass);
        }

        /// <summary>
        /// The control's name in the object model, for the page script.
        /// </summary>
        public static void SetControlName(this AttributeCollection attributes, IField field)
        {
            if (!string.IsNullOrEmpty(field.Name))
            {
                attributes[DataPrefix + "name"] = field.Name;
            }
        }

        public static void Disabled(this AttributeCollection attributes)
        {
            attributes["disabled"] = "disabled";
        }

        public static void ReadOnly(this AttributeCollection attributes)
        {
            attributes["readonly"] = "readonly";
        }

        public static void Checked(this AttributeCollection attributes)
        {
            attributes["checked"] = "checked";
        }

        public static void IsUpperCase(this AttributeCollection attributes)
        {
            attributes.CssStyle["text-transform"] = "uppercase";
        }

        public static void SetToolTip(this AttributeCollection attributes, string toolTip)
        {
            if (!string.IsNullOrEmpty(toolTip))
            {
                attributes["title"] = toolTip;
            }
        }

        /// <summary>
        /// A length of zero or less means no limit.
        /// </summary>
        public static void SetMaxLength(this AttributeCollection attributes, int maxLength)
        {
            if (maxLength > 0)
            {
                attributes["maxlength"] = maxLength.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Tab order follows the z-order; a field without a tab stop is left out of it.
        /// </summary>
        public static void ApplyTabIndex(this AttributeCollection attributes, IField field)
        {
            attributes["tabindex"] = (field.TabStop ? field.ZOrder + 1 : -1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds an event ("click", "change", ...) that the page script posts back to the session as
        /// an action in parentheses.
        /// </summary>
        public static void AppendEvent(this AttributeCollection attributes, string eventName)
        {
            attributes.AppendDataAttribute("events", eventName);
        }

        /// <summary>
        /// Sets "data-<paramref name="name"/>", or appends the value to it after
        /// <paramref name="separator"/> when it is set already.
        /// </summary>
        public static void AppendDataAttribute(this AttributeCollection attributes, string name, string value, char separator = ' ')
        {
            var key = DataPrefix + name;
            var existing = attributes[key];
            if (string.IsNullOrEmpty(existing))
            {
                attributes[key] = value ?? string.Empty;
            }
            else if (!existing.Split(separator).Contains(value))
            {
                attributes[key] = existing + separator + value;
            }
        }

        public static void ApplyBackStyle(this AttributeCollection attributes, BackStyle backStyle)
        {
            if (backStyle == BackStyle.BackTransparent)
            {
                attributes.AppendCssClass("look-transparent");
            }
        }

        /// <summary>
        /// The attributes of a screen's form for the page script: its name and caption.
        /// </summary>
        public static void SetFormAttributes(this AttributeCollection attributes, IScreen screen)
        {
            if (!string.IsNullOrEmpty(screen.Name))
            {
                attributes[DataPrefix + "name"] = screen.Name;
            }

            if (!string.IsNullOrEmpty(screen.Caption))
            {
                attributes[DataPrefix + "caption"] = screen.Caption;
            }
        }

        /// <summary>
        /// The "data-" attributes alone, for the element that posts the form.
        /// </summary>
        public static AttributeCollection GetFormDataAttributes(this AttributeCollection attributes)
        {
            var dataAttributes = new AttributeCollection(new StateBag());
            foreach (string key in attributes.Keys)
            {
                if (key.StartsWith(DataPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    dataAttributes[key] = attributes[key];
                }
            }

            return dataAttributes;
        }

        /// <summary>
        /// The input rules of a host field: upper case only, numeric input, automatic enter when
        /// the field is full; the whole word goes to "data-ffw".
        /// </summary>
        public static void ApplyFieldFormatWord(this AttributeCollection attributes, FieldFormatWord ffw)
        {
            attributes[DataPrefix + "ffw"] = ffw.ToUInt16().ToString(CultureInfo.InvariantCulture);
            if (ffw.IsMonocase)
            {
                attributes.IsUpperCase();
            }

            if (ffw.IsAutoEnter)
            {
                attributes[DataPrefix + "autoenter"] = "true";
            }

            if (ffw.CodeId == FieldFormatWord.FFW_NUMERIC || ffw.CodeId == FieldFormatWord.FFW_SIGNED)
            {
                attributes["inputmode"] = "numeric";
            }
        }

        /// <summary>
        /// The input format of a field: "data-format", and numeric input for the number formats.
        /// </summary>
        public static void SetFormat(this AttributeCollection attributes, Format format)
        {
            if (format == Format.FormatAlphaShift)
            {
                return;
            }

            attributes[DataPrefix + "format"] = format.ToString();
            if (format == Format.FormatNumOnly || format == Format.FormatDigitsOnly || format == Format.FormatSignedNum)
            {
                attributes["inputmode"] = "numeric";
            }
        }

        /// <summary>
        /// The input format of a field that has a Format property.
        /// </summary>
        public static void SetFormat(this AttributeCollection attributes, IField field)
        {
            if (ObjectMetaInfo.TryGetProperty(field, "Format", out var format) && format is Format fieldFormat)
            {
                attributes.SetFormat(fieldFormat);
            }
        }

        public static void SetBackgroundVerticalGradient(this AttributeCollection attributes, LookColor startColor, LookColor endColor)
        {
            attributes.CssStyle["background-color"] = startColor.ToHtmlColorString();
            attributes.CssStyle["background-image"] = string.Format(CultureInfo.InvariantCulture, "linear-gradient(to bottom, {0}, {1})", startColor.ToHtmlColorString(), endColor.ToHtmlColorString());
        }
    }
}
