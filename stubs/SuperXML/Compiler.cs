// Stand-in for the SuperXML template package, which is not served here. It holds only what
// CrashReporterTypes calls: AddKey and CompileString, filling {{Key}} fields and repeating the body
// of an element that carries sxRepeat="item in Key" once per element of that key's collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SuperXML
{
    public class Compiler
    {
        private static readonly Regex RepeatPattern = new Regex(
            "<(\\w+)\\s+sxRepeat=\"(\\w+)\\s+in\\s+(\\w+)\"\\s*>(.*?)</\\1>", RegexOptions.Singleline);
        private static readonly Regex FieldPattern = new Regex("{{\\s*(\\w+)\\s*}}");

        private readonly Dictionary<string, object> m_keys = new Dictionary<string, object>();

        public Compiler AddKey(string key, object value)
        {
            m_keys[key] = value;
            return this;
        }

        public string CompileString(string template)
        {
            string expanded = RepeatPattern.Replace(template, m =>
            {
                StringBuilder sb = new StringBuilder();
                object items;
                if (m_keys.TryGetValue(m.Groups[3].Value, out items) && items is IEnumerable && !(items is string))
                {
                    foreach (object item in (IEnumerable)items)
                    {
                        sb.Append(Fill(m.Groups[4].Value, m.Groups[2].Value, item));
                    }
                }
                return sb.ToString();
            });
            return Fill(expanded, null, null);
        }

        private string Fill(string text, string itemName, object item)
        {
            return FieldPattern.Replace(text, m =>
            {
                string name = m.Groups[1].Value;
                object value;
                if (itemName != null && name == itemName)
                    value = item;
                else if (!m_keys.TryGetValue(name, out value))
                    return itemName != null ? m.Value : String.Empty;
                return Convert.ToString(value);
            });
        }
    }
}
