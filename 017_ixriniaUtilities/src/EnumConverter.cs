/*
 * Type converter that turns enum values, names and integral numbers into EnumType. CanConvertFrom
 * accepts every source type, so failures surface only in ConvertFrom.
 */
using System;
using System.ComponentModel;

namespace ixrinia.Utilities
{
public class EnumConverter<EnumType> : TypeConverter where EnumType : struct, IConvertible
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return true;
    }

    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
        // An enum of any type, not only EnumType, is returned unchanged.
        if (value.GetType().IsEnum)
        {
            return value;
        }
        if (typeof(string).IsInstanceOfType(value))
        {
            EnumType convertedValue;
            if (Enum.TryParse(value as string, out convertedValue))
            {
                // TryParse also accepts numeric strings, so IsDefined rejects a value such as "42"
                // that names no member; that case yields null rather than an exception.
                if (Enum.IsDefined(typeof(EnumType), convertedValue))
                {
                    return convertedValue;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        else
        {
            return Enum.ToObject(typeof(EnumType), value);
        }
    }
}
}
