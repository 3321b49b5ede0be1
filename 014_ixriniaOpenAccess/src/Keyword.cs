/*
 * Holds one keyword as a name, a condition and a value, read from the attributes of an XML element
 * or written back to one. The XML constructor trims carriage returns and line feeds from both ends
 * of the value and turns a missing value into an empty string. ToXml writes the value attribute
 * only when it holds non-whitespace text.
 */
using System;
using System.Xml.Linq;
using ixrinia.Recognition;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
    public class Keyword
    {
        public string Name { get; set; }
        public string Condition { get; set; }
        public string Value { get; set; }

        public Keyword(XElement element)
        {
            Name = (string)element.Attribute("kwd");
            Condition = (string)element.Attribute("cond");
            Value = (string)element.Attribute("value");

            if (!string.IsNullOrEmpty(Value))
            {
                Value = Value.Trim("\r\n".ToCharArray());
            }
            if (Value == null)
                Value = "";
        }

        /// <summary>
        /// Leaves Condition null, and SetAttributeValue with a null value writes no attribute, so
        /// ToXml on such a keyword has no cond attribute.
        /// </summary>
        public Keyword(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public XElement ToXml(string keyword)
        {
            var xml = new XElement(keyword);
            xml.SetAttributeValue("kwd", Name);
            xml.SetAttributeValue("cond", Condition);
            if (!string.IsNullOrWhiteSpace(Value))
                xml.SetAttributeValue("value", Value);

            return xml;
        }

    }

}
