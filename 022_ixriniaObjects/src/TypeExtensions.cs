/*
 * Resolves a property's default or converted value by reflection: GetDefaultValue reads the
 * property's DefaultValueAttribute and passes its value through GetConvertedValue, which first
 * tries the property's TypeConverter and then falls back to Converter.TryConvert.
 */
using System;
using System.ComponentModel;
using ixrinia.Utilities;
using System.Reflection;

namespace ixrinia.Objects
{
	/// <summary>
	/// Описывает класс расширения типизирования
	/// </summary>
	public static class TypeExtensions
	{
		/// <summary>
		/// Получает значение по-умолчанию объекта
		/// </summary>
		/// <param name="reflectionType">Тип</param>
		/// <param name="propertyName">Имя свойства</param>
		/// <returns>Значение по-умолчанию</returns>
		public static object GetDefaultValue(this Type reflectionType, string propertyName)
		{
			PropertyInfo propertyInfo = reflectionType.GetProperty(propertyName);
			if (propertyInfo == null)
			{
				throw new InvalidOperationException($"Property undefined: {propertyName}");
			}
			var value = propertyInfo.GetCustomAttributes(typeof(DefaultValueAttribute), true);
			if (value.Length > 0)
			{
				DefaultValueAttribute defaultValueAttribute = value[0] as DefaultValueAttribute;
				// The attribute value may be of another type, e.g. [DefaultValue("5")] on an int
				// property, so it goes through the same conversion as an assigned value.
				return reflectionType.GetConvertedValue(propertyName, defaultValueAttribute.Value);
			}
			return DefaultValue.GetDefaultValue(propertyInfo.PropertyType);
		}

		/// <summary>
		/// Получает приведенное к типу значение
		/// </summary>
		/// <param name="reflectionType">Тип</param>
		/// <param name="propertyName">Имя свойства</param>
		/// <param name="value">Значение</param>
		public static object GetConvertedValue(this Type reflectionType, string propertyName, object value)
		{
			// Null returns before the property lookup, so a null value never raises the
			// undefined-property error.
			if (value == null)
			{
				return value;
			}

			PropertyInfo propertyInfo = reflectionType.GetProperty(propertyName);
			if (propertyInfo == null)
			{
				throw new InvalidOperationException($"Property undefined: {propertyName}");
			}

			// A value of the property type or a subtype needs no conversion.
			if (propertyInfo.PropertyType.IsInstanceOfType(value))
			{
				return value;
			}

			var converters = propertyInfo.GetCustomAttributes(typeof(TypeConverterAttribute), true);
			if (converters.Length > 0)
			{
				// The converter is created from its type name on every call and is used only if it
				// accepts the value's runtime type.
				TypeConverter typeConverter = (TypeConverter)Activator.CreateInstance(Type.GetType((converters[0] as TypeConverterAttribute).ConverterTypeName));
				if (typeConverter != null && typeConverter.CanConvertFrom(value.GetType()))
				{
					return typeConverter.ConvertFrom(value);
				}
			}
			object result = null;
			// The return value of TryConvert is ignored, so the result is whatever it leaves in
			// the out parameter.
			Converter.TryConvert(value, propertyInfo.PropertyType, out result);
			return result;
		}
	}
}
