/*
 * Reads attributes of an XML node in several forms. TryGetAttribute is the base lookup. The
 * AttributeAs methods fall back to a default string and then parse it. The ForAttribute methods
 * run a callback only when the attribute exists and parses, and return whether it ran.
 */
using System;
using System.Xml;

namespace ixrinia.ApplicationContext;

public static class XmlNodeExtentions
{
    public static bool TryGetAttribute(this XmlNode node, string name, out string value)
    {
        value = null;
        // An absent attribute comes back as null here, which leaves value null and returns false.
        XmlAttribute attribute = (XmlAttribute)node.Attributes.GetNamedItem(name);
        if (attribute != null)
        {
            value = attribute.Value;
            return true;
        }

        return false;
    }

    public static string AttributeAsString(this XmlNode node, string name, string defaultValue)
    {
        string strValue = null;
        if (!node.TryGetAttribute(name, out strValue))
        {
            strValue = defaultValue;
        }

        return strValue;
    }

    public static int AttributeAsInt(this XmlNode node, string name, string defaultValue)
    {
        int value = -1;
        // A missing attribute with a non-numeric default, or any non-numeric text, yields 0,
        // because TryParse sets its out value to 0 on failure.
        int.TryParse(node.AttributeAsString(name, defaultValue), out value);
        return value;
    }

    public static bool AttributeAsBool(this XmlNode node, string name, string defaultValue)
        => node.AttributeAsInt(name, defaultValue) != 0;

    public static bool ForAttribute(this XmlNode node, string name, Action<string> action)
    {
        if (node.TryGetAttribute(name, out string value))
        {
            action(value);
            return true;
        }

        return false;
    }

    public static bool ForAttributeAsInt(this XmlNode node, string name, Action<int> action)
    {
        if (node.TryGetAttribute(name, out string value) && int.TryParse(value, out int intValue))
        {
            action(intValue);
            return true;
        }

        return false;
    }

    public static bool ForAttributeAsBool(this XmlNode node, string name, Action<bool> action)
    {
        // This expects "true" or "false" text in any case, so "1" fails to parse and the action is
        // skipped.
        if (node.TryGetAttribute(name, out string value) && bool.TryParse(value, out bool boolValue))
        {
            action(boolValue);
            return true;
        }

        return false;
    }

    public static bool ForAttributeAsDouble(this XmlNode node, string name, Action<double> action)
    {
        // Invariant culture makes "1.5" parse the same regardless of machine locale.
        if (node.TryGetAttribute(name, out string value) && double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double doubleValue))
        {
            action(doubleValue);
            return true;
        }

        return false;
    }
}
