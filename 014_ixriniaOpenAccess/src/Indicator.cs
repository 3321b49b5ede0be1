/*
 * Pairs an IndicatorDefinition with a per-instance on/off value and pending action, and writes the
 * current value as an ind element. Clone uses MemberwiseClone, a shallow copy, so clones share the
 * same definition object.
 */
using System;
using System.Xml.Linq;

namespace ixrinia.OpenAccess
{
    public class Indicator
    {
        private readonly IndicatorDefinition m_Definition;

        public bool Value { get; set; }
        public IndicatorActions Action { get; set; }
        public IndicatorDefinition Definition
        {
            get
            {
                return m_Definition;
            }
        }

        public Indicator(IndicatorDefinition definition)
        {
            m_Definition = definition;
            // A definition without a default value starts the indicator off.
            Value = definition.DefaultValue.GetValueOrDefault();
            Action = IndicatorActions.None;
        }

        public Indicator(int number, Usage usage, IndicatorActions action, bool value)
        {
            // The name is "*IN" plus two digits, so number 5 gives "*IN05"; the given value also
            // becomes the definition's default.
            m_Definition = new IndicatorDefinition(string.Format("*IN{0:00}", number), number, usage, value);
            Value = value;
            Action = action;
        }

        public Indicator(XElement element)
        {
            m_Definition = IndicatorDefinition.FromXElement(element);
            Value = m_Definition.DefaultValue.GetValueOrDefault();
            Action = IndicatorActions.None;
        }

        public Indicator Clone()
        {
            return (Indicator)MemberwiseClone();
        }

        public XElement ToXml()
        {
            // Only the name and the current value are written; usage and action are left out.
            return new XElement("ind",
                new XAttribute("name", Definition.Name),
                new XAttribute("value", Value ? "1" : "0"));
        }
    }
}
