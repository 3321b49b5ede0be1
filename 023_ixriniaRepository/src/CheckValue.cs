/*
 * Represents one check-field rule: the text for the checked and unchecked choices, a
 * case-sensitivity switch, a default-for-locale switch and a list of locale IDs. The same data
 * moves through three forms: an XML element read by the XElement constructor and written by
 * ToXElement, a comma-separated UTF-16 text record written by Serialize and read by Deserialize,
 * and a field-by-field copy in CopyFrom. Equals compares all of these, with locales in order, and
 * validation requires only a checked choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class CheckValue : DbItem, ICopyable, ICheckValue, ILocales, IEquatable<CheckValue>
    {
        /// <summary>
        /// Check Value Flags 
        /// </summary>
        private const ulong CVF_CHANGED = (1 << 0);
        private const ulong CVF_DELETED = (1 << 1);
        private const ulong CVF_LOCKED = (1 << 2);

        /// <summary>
        /// Bits 0-15 (0xFFFF) are masked off both when writing and when reading, so only bit 16,
        /// the case-sensitive flag, survives a round trip.
        /// </summary>
        private const ulong CVF_TEMPFLAGS = (1 << 16) - 1;

        private const ulong CVF_CASESENSITIVE = (1 << 16);

        public string CheckedChoice { get; set; } = "";

        public string UncheckedChoice { get; set; } = "";

        public IList<uint> Locales { get; private set; } = new List<uint>();

        public CheckValue()
        {
            // default check values
            Locales.Add(LocalesHelper.MakeLCID());
        }

        public CheckValue(XElement element)
        {
            if (element.Name != "CheckField")
            {
                throw new XmlException("Expecting <CheckField> XML element");
            }

            CheckedChoice = (string) element.Attribute("checked");
            UncheckedChoice = (string) element.Attribute("unchecked");
            // The explicit bool casts throw when the case or default attribute is missing, while
            // the string casts above just yield null.
            CaseSensitive = (bool) element.Attribute("case");
            DefaultForLocale = (bool) element.Attribute("default");

            var locales = element.Element("Locales");
            if (locales != null)
            {
                foreach (var l in locales.Descendants("Locale"))
                {
                    // The attribute is read as int and cut to its low 16 bits, so 1033 stays 1033
                    // and -1 becomes 0xFFFF once cast to ushort.
                    var lcid = (short) (int) l.Attribute("lcid");
                    Locales.Add(LocalesHelper.MakeLCIDFromLanguageID((ushort) lcid));
                }
            }

            // No Locales element, or one with no Locale children, leaves the list empty, so one
            // default locale is added, as the parameterless constructor does.
            if (Locales.Count == 0)
            {
                Locales.Add(LocalesHelper.MakeLCID());
            }
        }

        public bool DefaultForLocale { get; set; }

        public bool CaseSensitive { get; set; }

        void ICopyable.CopyFrom(ICopyable item)
        {
            CopyFrom(item as CheckValue);
        }

        public void CopyFrom(CheckValue item)
        {
            CheckedChoice = item.CheckedChoice;
            UncheckedChoice = item.UncheckedChoice;
            DefaultForLocale = item.DefaultForLocale;
            CaseSensitive = item.CaseSensitive;
            Locales = new List<uint>(item.Locales);
        }

        /// <summary>
        /// Parses the record Serialize produces, in this order: eight hex flag digits, a run of hex
        /// digits that is skipped, two quoted choices, a quoted field that is read and discarded,
        /// one default digit, and semicolon-separated language IDs, each field optionally followed
        /// by a comma. Indexing text[0] throws once the string runs out, so a truncated record ends
        /// in an exception.
        /// </summary>
        public void Deserialize(string definition)
        {
            Deserializing = true;
            int end;
            var text = definition.TrimStart();
            var flags = ulong.Parse(text.Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier);
            // For example, flags 0001FFFF become 00010000 here, so CaseSensitive is true and the
            // low bits are dropped.
            flags &= ~CVF_TEMPFLAGS;
            CaseSensitive = ((flags & CVF_CASESENSITIVE) == CVF_CASESENSITIVE);
            text = text.Substring(8).TrimStart();
            if (text[0] == ',')
            {
                text = text.Substring(1).TrimStart();
            }

            // Any hex letter in the skipped field marks the value invalid, which makes the method
            // throw at the end.
            while (HexEncoding.IsHexDigit(text[0]))
            {
                if (char.IsLetter(text[0]))
                {
                    IsInvalid = true;
                }
                text = text.Substring(1);
            }
            text = text.TrimStart();
            if (text[0] == ',')
            {
                text = text.Substring(1).TrimStart();
            }
            CheckedChoice = text.ParseQuotes(0, out end);
            text = text.Substring(end).TrimStart();
            if (text[0] == ',')
            {
                text = text.Substring(1).TrimStart();
            }
            UncheckedChoice = text.ParseQuotes(0, out end);
            text = text.Substring(end).TrimStart();
            if (text[0] == ',')
            {
                text = text.Substring(1).TrimStart();
            }
            text.ParseQuotes(0, out end);
            text = text.Substring(end).TrimStart();
            if (text[0] == ',')
            {
                text = text.Substring(1).TrimStart();
            }
            // Any character other than '0', not only '1', sets the flag.
            DefaultForLocale = (text[0] != '0');
            text = text.Substring(1).TrimStart();
            if (text[0] == ',')
            {
                text = text.Substring(1).TrimStart();
            }
            Locales.Clear();
            // Trailing semicolons are removed so Split does not yield empty entries at the end.
            text = text.TrimEnd(';');
            var langs = text.Split(';');
            foreach (var l in langs)
            {
                try
                {
                    // The first entry whose parsing throws ends the loop; locales already added
                    // are kept.
                    var lang = (ushort) StringHelper.ParseInt(l, 0);
                    var locale = LocalesHelper.MakeLCIDFromLanguageID(lang);
                    Locales.Add(locale);
                }
                catch (Exception)
                {
                    break;
                }
            }
            Deserializing = false;
            if (IsInvalid)
            {
                throw new Exception("invalid check field");
            }
        }

        protected override void InternalDeserialize(byte[] bytes)
        {
            Deserializing = true;
            // Encoding.Unicode is UTF-16 little-endian, the same encoding Serialize uses.
            var def = Encoding.Unicode.GetString(bytes);
            Deserialize(def);
            Deserializing = false;
        }

        public override byte[] Serialize()
        {
            var result = new StringBuilder();
            ulong flags = 0;
            if (CaseSensitive)
            {
                flags |= CVF_CASESENSITIVE;
            }
            flags &= ~CVF_TEMPFLAGS;

            // X8 writes exactly eight uppercase hex digits, the width Deserialize reads; a
            // case-sensitive value gives 00010000.
            result.Append(flags.ToString("X8"));
            result.Append(",");
            // This field holds only decimal digits, so Deserialize skips it without setting
            // IsInvalid.
            result.Append((1200).ToString());
            result.Append(",");
            result.Append(CheckedChoice.AddQuotes());
            result.Append(",");
            result.Append(UncheckedChoice.AddQuotes());
            result.Append(",");
            // An empty quoted field fills the slot that Deserialize parses and discards.
            result.Append("\"\",");
            result.Append(DefaultForLocale ? '1' : '0');
            result.Append(",");

            for (var i = 0; i < Locales.Count; i++)
            {
                if (i > 0 && i < Locales.Count)
                {
                    result.Append(";");
                }
                // Only the low 16 bits are written, as a signed decimal, with semicolons between
                // entries and none after the last; Deserialize passes that number to
                // MakeLCIDFromLanguageID to get each locale back.
                result.Append(((short) Locales[i]).ToString());
            }
            return Encoding.Unicode.GetBytes(result.ToString());
        }

        /// <summary>
        /// Determines if two check values are equal
        /// </summary>
        public bool Equals(CheckValue other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (CheckedChoice != other.CheckedChoice ||
                UncheckedChoice != other.UncheckedChoice ||
                DefaultForLocale != other.DefaultForLocale ||
                CaseSensitive != other.CaseSensitive)
            {
                return false;
            }
            // SequenceEqual is order-sensitive, so the same locales listed in a different order
            // are not equal.
            if (!Locales.SequenceEqual(other.Locales))
            {
                return false;
            }
            return true;
        }

        public XElement ToXElement()
        {
            var result = new XElement("CheckField",
                                      new XAttribute("checked", CheckedChoice),
                                      new XAttribute("unchecked", UncheckedChoice),
                                      new XAttribute("case", CaseSensitive),
                                      new XAttribute("default", DefaultForLocale));
            if (Locales.Count > 0)
            {
                var l = new XElement("Locales");
                foreach (var locale in Locales)
                {
                    var lcid = (short) locale;
                    // Locales whose low 16 bits read as -1 are left out. If all are, no Locales
                    // element is written, and the XML constructor falls back to the default
                    // locale.
                    if (lcid != -1)
                    {
                        l.Add(new XElement("Locale", new XAttribute("lcid", lcid)));
                    }
                }
                if (l.HasElements)
                {
                    result.Add(l);
                }
            }
            return result;
        }

        public bool SupportsLocale(uint lcid)
        {
            return lcid.SupportsLocale(Locales);
        }

        /// <summary>
        /// Writes each full locale value after a leading comma, with a semicolon after each, then
        /// drops the last character. Locales 1033 and 1031 give ",1033;1031", and an empty list
        /// gives an empty string.
        /// </summary>
        string ILocales.ToString()
        {
            var result = ",";
            foreach (var locale in Locales)
            {
                result += string.Format("{0};", locale);
            }
            return result.Substring(0, result.Length - 1);
        }

        protected override void InnerValidate()
        {
            // Only CheckedChoice is required; Validate in the base class clears Errors before
            // calling this.
            if (string.IsNullOrEmpty(CheckedChoice))
            {
                Errors["CheckedChoice"] = "Checked choice is mandatory.";
            }
        }

        public override string ToString()
        {
            return CheckedChoice;
        }
    }
}
