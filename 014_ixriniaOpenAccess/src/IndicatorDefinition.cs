/*
 * Describes an indicator's name, number, usage and optional default value, and converts it to and
 * from an ind XML element. FromXElement reads the name, use and value attributes and parses the
 * number out of the name. ToXml writes only what is set, so a missing value or Unknown usage is
 * omitted again. Invalid input is logged rather than thrown, and parsing carries on with fallback
 * values.
 */
using System;
using System.Xml.Linq;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
    public class IndicatorDefinition
    {
        /// <summary>
        /// Used by FromXElement's object initializer, which can assign the private setters from
        /// inside the class.
        /// </summary>
        protected IndicatorDefinition()
        {
        }

        public IndicatorDefinition(string name,int number, Usage usage, bool value)
        {
            Name = name;
            Number = number;
            Usage = usage;
            DefaultValue = value;
        }

        public string Name { get; private set; }
        public int Number { get; private set; }
        public Usage Usage { get; private set; }
        public bool? DefaultValue { get; private set; }

        public static IndicatorDefinition FromXElement(XElement element)
        {
            var name = (string)element.Attribute("name");

            return new IndicatorDefinition
            {
                Name = (string)element.Attribute("name"),
                Number =  ParseNumber(element, name),
                Usage = GetUsage(element),
                DefaultValue = GetDefaultValue(element)
            };
        }

        private static bool? GetDefaultValue(XElement element)
        {
            // A missing value gives null; "1" gives true, and any other text, including "true",
            // gives false.
            return element.Attribute("value") == null ? (bool?)null : (string)element.Attribute("value") == "1";
        }

        private static Usage GetUsage(XElement element)
        {
            // A missing use attribute yields Unknown without logging; an unrecognised letter is
            // logged and also yields Unknown.
            if (element.Attribute("use") == null) return Usage.Unknown;
            var use = (string)element.Attribute("use");
            switch (use)
            {
                case "I":
                    return Usage.Input;
                case "O":
                    return Usage.Output;
                case "B":
                    return Usage.Both;
                default:
                    Error("Invalid indicator usage: " + use);
                    break;
            }
            return Usage.Unknown;
        }

        public static int ParseNumber(XElement element, string name)
        {
            // The "*IN" prefix is optional, so "*IN07" and "07" both give 7.
            if (name.StartsWith("*IN", StringComparison.Ordinal))
            {
                name = name.Remove(0, 3);
            }
            var number = 0;
            // On a parse failure number stays 0, which then also fails the 1 to 99 check, so two
            // errors are logged and 0 is returned.
            if (!int.TryParse(name, out number))
            {
                Error("Invalid indicator: " + name);
            }
            // An out-of-range number is only logged; the parsed value, such as 150, is still
            // returned.
            if (number < 1 || number > 99)
            {
                Error("Invalid indcator: " + (string)element.Attribute("ind"));
            }
            return number;
        }

        public XElement ToXml()
        {
            var element = new XElement("ind");

            // <ind name="*INxx" [value="1|0"] [use="O|B|I"]/>

            element.SetAttributeValue("name", Name);
            // Attributes are written only for values that are set, so FromXElement on the result
            // restores the same DefaultValue and Usage.
            if (DefaultValue.HasValue)
            {
                element.SetAttributeValue("value", DefaultValue.Value ? "1" : "0");
            }
            switch (Usage)
            {
                case Usage.Unknown:
                    break;
                case Usage.Input:
                    element.SetAttributeValue("use", "I");
                    break;
                case Usage.Output:
                    element.SetAttributeValue("use", "O");
                    break;
                case Usage.Both:
                    element.SetAttributeValue("use", "B");
                    break;
                default:
                    Error("Unexpected indicator usage: " + Usage.ToString());
                    break;
            }

            return element;
        }
        private static void Error(string error, params object[] arguments)
        {
            // Formats the message with the arguments, prefixes it and logs it under the OpenAccess
            // category.
            DebugSingleton.For(LogCategory.OpenAccess).Error(new NonFormattableString("OA: Error - " + string.Format(error, arguments)));
        }
    }
}
