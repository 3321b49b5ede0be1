/*
 * Maps a CLR type to a default PropertyTypeCode, returning None for any type not listed.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.Objects
{
    public class PropertyTypeCodeHelper
    {
        public static PropertyTypeCode DefaultPropertyTypeCode(Type type)
        {
            PropertyTypeCode propertyType = PropertyTypeCode.None;
            // Enums and both int and long map to LONG, so a long gets the same code as a 32-bit
            // int.
            if (type.IsEnum || type == typeof(int) || type == typeof(long))
            {
                propertyType = PropertyTypeCode.LONG;
            }
            else if (type == typeof(short))
            {
                propertyType = PropertyTypeCode.SHORT;
            }
            else if (type == typeof(bool))
            {
                propertyType = PropertyTypeCode.BOOL;
            }
            else if (type == typeof(char))
            {
                propertyType = PropertyTypeCode.CHAR;
            }
            else if (type == typeof(LookColor))
            {
                propertyType = PropertyTypeCode.COLOR;
            }
            else if (type == typeof(string))
            {
                propertyType = PropertyTypeCode.TEXT;
            }
            return propertyType;
        }
    }
}
