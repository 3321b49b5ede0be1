/*
 * Reduces arbitrary values to a SimpleAlignment through one shared converter instance. Enum values
 * pass through unchanged, strings and whole numbers go through ConvertFrom, and numbers are read
 * as an Alignment and collapsed to either Right or Left. Strings and any other source types are
 * left to the base EnumConverter.
 */
using System;
using ixrinia.Utilities;
using ixrinia.Fields;

namespace ixrinia.ApplicationContext
{
    public class SimpleAlignmentTypeConverter : EnumConverter<SimpleAlignment>
  {
      /// <summary>
      /// Created once by the static constructor, so every Convert call reuses the same converter.
      /// </summary>
      private static SimpleAlignmentTypeConverter s_Instance;

      static SimpleAlignmentTypeConverter()
      {
          s_Instance = new SimpleAlignmentTypeConverter();
      }

      public static SimpleAlignment Convert(object value)
      {
          if (value is SimpleAlignment)
              return (SimpleAlignment)value;
          
          // The one-argument TypeConverter.ConvertFrom supplies no context and the current culture
          // to the override below.
          if (s_Instance.CanConvertFrom(null, value.GetType ()))
              return (SimpleAlignment)s_Instance.ConvertFrom(value);

          return (SimpleAlignment)value;
      }
      
      /// <summary>
      /// Strings, shorts and ints are accepted here; every other source type is decided by the base
      /// converter.
      /// </summary>
      public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
      {
          if (sourceType == typeof(string)) 
              return true;

          if (sourceType == typeof(short) || sourceType == typeof(int))
              return true;

          return base.CanConvertFrom(context, sourceType);
      }
      
      public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context,
                                System.Globalization.CultureInfo culture, object value)
      {
          if ((value is short) || (value is int))
          {
              try
              {
                  // The number is narrowed to a short and read as an Alignment. For example, an
                  // int holding Alignment.DecimalTabR gives Right, while Alignment.Left or a value
                  // with no named member gives Left.
                  var alignment = (Alignment)System.Convert.ToInt16(value);

                  if ((alignment == Alignment.Justified) || 
                      (alignment == Alignment.Right) ||
                      (alignment == Alignment.CenterRight) ||
                      (alignment == Alignment.DecimalTabL) ||
                      (alignment == Alignment.DecimalTabR))
                      return SimpleAlignment.Right;

                  return SimpleAlignment.Left;
              }
              catch (InvalidCastException)
              {
                  return SimpleAlignment.Left;
              }
          }
          return base.ConvertFrom(context, culture, value);
      }

      public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context,
                                      System.Globalization.CultureInfo culture, object value, Type destinationType)
      {
          // Adds nothing; conversion to other types is handled entirely by the base converter.
          return base.ConvertTo(context, culture, value, destinationType);
      }
  }

    
}
