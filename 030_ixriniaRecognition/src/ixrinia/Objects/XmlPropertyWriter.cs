/*
 * Collects typed property values into an in-memory XML tree rooted at a "Properties" element. Each
 * typed Write method turns its value into a string and passes it to WriteProperty, which appends
 * one Property element carrying code, type and value attributes, so elements appear in call order.
 * WriteOldFormatValue maps a byte type tag onto one of the typed methods. Callers read the
 * XElement property once writing is done.
 */
namespace ixrinia.Objects
{
    using System;
    using System.Xml.Linq;
    using ixrinia.Utilities;

    public class XmlPropertyWriter : IPropertyWriter
    {
        /// <summary>
        /// Root element that every write appends to; only the constructor sets it, so one writer
        /// builds one tree.
        /// </summary>
        public XElement XElement { get; private set; }
        public XmlPropertyWriter()
        {
            XElement = new XElement("Properties");
        }
        public void WriteInt64(short code, long value)
        {
            WriteProperty(code, "Int64", value.ToString());
        }
        public void WriteUnsignedInt64(short code, ulong value)
        {
            WriteProperty(code, "UInt64", value.ToString());
        }
        public void WriteBool(short code, bool value)
        {
            WriteProperty(code, "Bool", value.ToString());
        }
        public void WriteShort(short code, short value)
        {
            WriteProperty(code, "Short", value.ToString());
        }
        public void WriteLong(short code, int value)
        {
            WriteProperty(code, "Long", value.ToString());
        }
        public void WriteFloat(short code, double value)
        {
            WriteProperty(code, "Float", value.ToString());
        }
        public void WriteColor(short code, LookColor value)
        {
            WriteProperty(code, "Color", value.ToString());
        }
        public void WriteText(short code, string value)
        {
            WriteProperty(code, "Text", value.ToString());
        }
        public void WriteBuffer(short code, byte[] value)
        {
            // Byte arrays are stored as Base64 text because an attribute value must be a string; a
            // three-byte array becomes four characters.
            string base64 = Convert.ToBase64String(value);
            WriteProperty(code, "Base64", base64);
        }
        public void WriteOldFormatValue(short code, byte ucType, Value value)
        {
            // The byte is read as a PropertyType, and each case casts the Value to the type that
            // tag names before delegating.
            switch ((PropertyType)ucType)
            {
                case PropertyType.RT_STRING:
                    WriteText(code, (string)value);
                    break;

                case PropertyType.RT_FLOAT:
                    WriteFloat(code, (double)value);
                    break;

                case PropertyType.RT_BOOL:
                    WriteBool(code, (bool)value);
                    break;

                case PropertyType.RT_SHORT:
                    WriteShort(code, (short)value);
                    break;

                case PropertyType.RT_LONG:
                    WriteLong(code, (int)value);
                    break;

                case PropertyType.RT_COLOR:
                    WriteColor(code, (LookColor)value);
                    break;

                // All binary resource kinds share the Base64 path, so the written type is "Base64"
                // whichever of these tags was given.
                case PropertyType.RT_IMAGEDATA:
                case PropertyType.RT_RAWIMAGEDATA:
                case PropertyType.RT_3DRESOURCE:
                case PropertyType.RT_CIMAGEDATA:
                case PropertyType.RT_TAGS:
                case PropertyType.RT_EXCEPTIONS:
                    WriteBuffer(code, (byte[])value);
                    break;

                // Tags not listed here write nothing, leaving the tree unchanged.
                default:
                    break;
            }
        }
            
        /// <summary>
        /// Codes are not checked for duplicates; each call adds a new element after the existing
        /// ones.
        /// </summary>
        private void WriteProperty(short code, string type, string value)
        {
            XElement.Add(new XElement("Property", new XAttribute("code", code),
                                                  new XAttribute("type", type),
                                                  new XAttribute("value", value)));
        }
    }
}
