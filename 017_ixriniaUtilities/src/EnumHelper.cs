using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.Generic;

namespace ixrinia.Utilities
{
  public static class EnumHelper<T>
  {
   /// <summary>
   /// If you have a Enum variable, get the corresponding static values
   /// </summary>
   /// <param name="value"></param>
   /// <returns></returns>
   public static IList<T> GetValues(Enum value)
   {
    var enumValues = new List<T>();

    foreach (System.Reflection.FieldInfo field in value.GetType().GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
    {
     // Only the type of value is used, never its value. Names come straight from the enum's public
     // static fields, so the case-sensitive parse always matches.
     enumValues.Add((T)Enum.Parse(value.GetType(), field.Name, //using Reflection field.Name contains the information that I need
      false)); //false = case sensitive
    }

    return enumValues;
   }
   /// <summary>
   /// Tries to parse the provided string into the desired enum type (T)
   /// </summary>
   /// <param name="value"></param>
   /// <returns></returns>
   public static T Parse(string value)
   {
    // Case-insensitive; an unknown name throws.
    return (T)Enum.Parse(typeof(T), value, true);
   }
   /// <summary>
   /// Returns a list of the enum names.
   /// </summary>
   /// <param name="enumType"></param>
   /// <returns></returns>
   public static IList<string> GetNames(Type enumType)
   {
    return enumType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Select(fi => fi.Name).ToList();
   }
   /// <summary>
   /// Returns a list of the display values ( Display[Name="Something With Spaces"] )
   /// </summary>
   /// <returns></returns>
   public static IList<string> GetDisplayValues()
   {
    // Each member name is parsed back to a value, then mapped to its display text.
    return GetNames(typeof(T)).ToList().Select(obj => GetDisplayValue(Parse(obj))).ToList();
   }
   /// <summary>
   /// Returns the display value of the provided entry.
   /// </summary>
   /// <param name="value"></param>
   /// <returns></returns>
   public static string GetDisplayValue(T value)
   {
    // The value must be a single named member. For combined or undefined values, ToString names no
    // field and fieldInfo is null.
    var fieldInfo = value.GetType().GetField(value.ToString());

    var descriptionAttributes = fieldInfo.
     GetCustomAttributes(typeof(DisplayAttribute), false) as DisplayAttribute[];

    if (descriptionAttributes == null) return value.ToString();
    // The first DisplayAttribute's Name wins; without one, the member name is used.
    return (descriptionAttributes.Length > 0) ? descriptionAttributes[0].Name : value.ToString();
   }
  }
}
