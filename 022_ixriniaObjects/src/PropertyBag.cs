/*
 * Keeps a set of Property objects keyed by their 16-bit code and wraps them in typed Get and Set
 * calls. Get looks up the code and, when a non-null value is present, reads it through the
 * matching typed view of Property; otherwise it returns the caller's default. Set updates an
 * existing property in place through a typed setter, keeping that property's type code, or creates
 * a new one with the type code implied by the overload. Copying between bags copies each Property,
 * and CopyPropertiesFrom can leave out the codes between the two open-access bounds.
 */
using System;
using System.Collections.Generic;
using ixrinia.Utilities;

namespace ixrinia.Objects
{
    public class PropertyBag
    {
        /// <summary>
        /// CopyPropertiesFrom can leave out codes strictly between these bounds, 30001 to 31999;
        /// the bounds themselves are always copied.
        /// </summary>
        private const int FirstOpenAccessPropertyCode = 30000;
        private const int LastOpenAccessPropertyCode = 32000;

        private readonly Dictionary<ushort, Property> m_Properties;

        public PropertyBag()
        {
            m_Properties = new Dictionary<ushort, Property>();
        }

        public PropertyBag(PropertyBag propertyBag)
        {
            // Starts from a copy of the source dictionary, then replaces each entry with a new
            // Property built by the copy constructor, so the two bags share no Property objects.
            m_Properties = new Dictionary<ushort, Property>(propertyBag.m_Properties);
            foreach (KeyValuePair<ushort, Property> item in propertyBag.m_Properties)
            {   m_Properties[item.Key] = new Property(item.Value);
            }
        }

        public Property this[ushort index]
        {
            // Throws KeyNotFoundException for a missing code, whereas Find returns null.
            get { return m_Properties[index]; }
        }

        /// <summary>
        /// Exposes the live dictionary, so changes made through it bypass the Add and Set logic.
        /// </summary>
        public Dictionary<ushort, Property> Properties
        {
            get { return m_Properties; }
        }

        public int Count
        {
            get { return m_Properties.Count; }
        }

        private void Add(Property property)
        {
            // The key is the code cast to ushort; an existing entry with the same code is replaced
            // by the new object.
            ushort propertyCode = (ushort)property.PropertyCode;
            if (m_Properties.ContainsKey(propertyCode))
                m_Properties[propertyCode] = property;
            else
                m_Properties.Add(propertyCode, property);
        }

        public Property Add(ushort code, PropertyTypeCode propertyTypeCode, object value)
        {
            Property property = null;
            // An existing property keeps its own type code and only its value is replaced, so
            // propertyTypeCode is used only when a new property is created.
            if (m_Properties.ContainsKey(code))
            {
                property = m_Properties[code];
            }
            else
            {
                property = new Property(code, propertyTypeCode);
                m_Properties.Add(code, property);
            }
            property.Value = value;

            return property;
        }

        public Property Add(PropertyMetaInfo propertyInfo, object value)
        {
            // Unlike the other Add, this always builds a fresh Property from the meta info and
            // replaces any existing entry, so the name and type code come from the meta info.
            Property p = new Property(propertyInfo);
            p.Value = value;

            if (m_Properties.ContainsKey((ushort)propertyInfo.PropertyCode))
                m_Properties[(ushort)propertyInfo.PropertyCode] = p;
            else
                m_Properties.Add((ushort)propertyInfo.PropertyCode, p);

            return p;
        }

        public void CopyPropertiesFrom(PropertyBag original, bool bIncludeOpenAccess)
        {
            foreach (KeyValuePair<ushort, Property> item in original.m_Properties)
            {
                ushort propertyCode = (ushort)item.Value.PropertyCode;
                // For example, with bIncludeOpenAccess false, codes 30000 and 32000 are copied and
                // 31000 is skipped.
                bool ok = bIncludeOpenAccess || (propertyCode <= FirstOpenAccessPropertyCode) || (propertyCode >= LastOpenAccessPropertyCode);

                if (ok)
                {
                    // Each copied property is a new object, and it overwrites any entry with the
                    // same code already in this bag.
                    Property p = new Property(item.Value);
                    Add(p);
                }
            }
        }

        public Property Find(ushort code)
        {
            if (m_Properties.ContainsKey(code))
                return m_Properties[code];
            return null;
        }

        /// <summary>
        /// True even when the stored value is null, whereas every Get treats a null value as
        /// missing.
        /// </summary>
        public bool IsSet(ushort code)
        {
            Property property = Find(code);
            return property != null;
        }

        public bool Get(ushort code, bool _default)
        {
            Property property = Find(code);
            // A null value falls back to the default; otherwise the typed getter decides, and it
            // returns false rather than the default when the type code does not fit.
            if (property != null && property.Value != null)
                return property.Boolean;

            return _default;
        }

        public Int16 Get(ushort code, Int16 _default)
        {
            Property property = Find(code);
            if (property != null && property.Value != null)
                return property.Short;

            return _default;
        }

        public int Get(ushort code, int _default)
        {
            Property property = Find(code);
            if (property != null && property.Value != null)
                return property.Long;

            return _default;
        }

        public LookColor Get(ushort code, LookColor _default)
        {
            Property property = Find(code);
            if (property != null && property.Value != null)
                return property.Color;

            return _default;
        }

        /// <summary>
        /// A non-null value that is not a byte array, such as a string, yields null rather than the
        /// default.
        /// </summary>
        public byte[] Get(ushort code, byte[] _default)
        {
            Property property = Find(code);
            if (property != null && property.Value != null)
                return property.Value as byte[];

            return _default;
        }

        public string Get(ushort code, string _default)
        {
            Property property = Find(code);
            // Text turns a non-string, non-array value into an empty string, not the default.
            if (property != null && property.Value != null)
                return property.Text;

            return _default;
        }

        public object Get(ushort code, object _default)
        {
            Property property = Find(code);
            if (property != null && property.Value != null)
                return property.Value;

            return _default;
        }

        public bool Remove(ushort code)
        {
            return m_Properties.Remove(code);
        }

        public void RemoveAll()
        {
            m_Properties.Clear();
        }

        public Property Set(ushort code, bool value)
        {
            Property p = Find(code);
            if (p != null)
            {
                // The Boolean setter stores -1 or 0 as a short on the existing property, whatever
                // its type code; a new property stores the bool itself under BOOL, and Boolean
                // reads both back the same way.
                p.Boolean = value;
            }
            else
            {
                p = Add(code, PropertyTypeCode.BOOL, value);
            }
            return p;
        }

        public Property Set(ushort code, Int16 value)
        {
            Property p = Find(code);
            if (p != null)
            {
                // The existing property keeps its type code, so a stored short is read back by
                // Short only if that code is BOOL, SHORT or LONG.
                p.Short = value;
            }
            else
            {
                p = Add(code, PropertyTypeCode.SHORT, value);
            }
            return p;
        }

        public Property Set(ushort code, int value)
        {
            Property p = Find(code);
            if (p != null)
            {
                p.Long = value;
            }
            else
            {
                p = Add(code, PropertyTypeCode.LONG, value);
            }
            return p;
        }

        public Property Set(ushort code, LookColor value)
        {
            Property p = Find(code);
            if (p != null)
            {
                p.Color = value;
            }
            else
            {
                p = Add(code, PropertyTypeCode.COLOR, value);
            }
            return p;
        }

        public Property Set(ushort code, string value)
        {
            Property p = Find(code);
            if (p != null)
            {
                p.Text = value;
            }
            else
            {   p = Add(code, PropertyTypeCode.TEXT, value);
            }
            return p;
        }

        public Property Set(ushort code, PropertyTypeCode propertyTypeCode, object value)
        {
            Property p = Find(code);
            if (p != null)
            {
                // Existing properties keep their type code; propertyTypeCode applies only to new
                // ones, and Property.SetValue is the way to change it.
                p.Value = value;
            }
            else
            {   p = Add(code, propertyTypeCode, value);
            }
            return p;
        }

        public Property Set(ushort code, byte[] value)
        {
            Property p = Find(code);
            if (p != null)
            {
                // SetPointer copies the buffer only when the existing type code is TEXT or PTR and
                // otherwise changes nothing; a new PTR property stores the caller's array itself,
                // not a copy.
                p.SetPointer(value);
            }
            else
            {   p = Add(code, PropertyTypeCode.PTR, value);
            }
            return p;
        }
    }
}
