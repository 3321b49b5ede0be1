/*
 * Evaluates a stored property expression for one object and writes the result into that object's
 * properties. CalculateProperty reads the text held in the PropertyBag for a property code and
 * checks its leading '=' or '+' against the options. It then runs the text through the runtime
 * environment's CalculateText, optionally coerces the result, and hands it to a callback that by
 * default sets the property. Parse errors become CalcPropException and go to the optional error
 * callback; any other failure is reported as is and resets the source property. The extension
 * overloads only map enum property codes to ushort and fill in the options.
 */
using System;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.License;

namespace ixrinia.ApplicationContext
{
	using Value = ixrinia.Objects.Value;

	public static class CalculatePropertyHelperExtensions
	{
		public static bool CalculateProperty<TType>(this CalculatePropertyHelper helper, TType propertyCode,
			CalculatePropertyOptions options) where TType : struct, IConvertible
		{
			// Convert.ToUInt16 throws OverflowException for enum values outside 0 to 65535, before
			// any lookup takes place.
			return helper.CalculateProperty(Convert.ToUInt16(propertyCode), options);
		}

		public static bool CalculateProperty<TType>(this CalculatePropertyHelper helper, TType propertyCode,
			bool allowAppend = false, bool allowLiteral = false) where TType : struct, IConvertible
		{
			return helper.CalculateProperty(Convert.ToUInt16(propertyCode), new CalculatePropertyOptions
			{
				AllowAppend = allowAppend,
				AllowLiteral = allowLiteral
			});
		}

		public static bool CalculateProperty<TType>(this CalculatePropertyHelper helper, TType propertyCode, TType outputPropertyCode,
			bool allowAppend = false, bool allowLiteral = false) where TType : struct, IConvertible
		{
			return helper.CalculateProperty(Convert.ToUInt16(propertyCode), new CalculatePropertyOptions
			{
				AllowAppend = allowAppend,
				AllowLiteral = allowLiteral,
				OutputPropertyCode = Convert.ToUInt16(outputPropertyCode)
			});
		}

		public static bool CalculateProperty<TType>(this CalculatePropertyHelper helper, TType propertyCode, TType outputPropertyCode, CoercePropertyValueCallback coercePropertyValueCallback)
			where TType : struct, IConvertible
		{
			// This overload always accepts literal text and never the '+' append form.
			return helper.CalculateProperty(Convert.ToUInt16(propertyCode), new CalculatePropertyOptions
			{
				AllowAppend = false,
				AllowLiteral = true,
				CoercePropertyValueCallback = coercePropertyValueCallback,
				OutputPropertyCode = Convert.ToUInt16(outputPropertyCode)
			});
		}

		public static bool CalculateProperty<TType>(this CalculatePropertyHelper helper, TType propertyCode, CalculatedPropertyCallback calculatedPropertyCallback, bool allowAppend = false,
			bool allowLiteral = false) where TType : struct, IConvertible
		{
			return helper.CalculateProperty(Convert.ToUInt16(propertyCode), new CalculatePropertyOptions
			{
				AllowAppend = allowAppend,
				AllowLiteral = allowLiteral,
				CalculatedPropertyCallback = calculatedPropertyCallback
			});
		}
	}

	public sealed class CalculatePropertyHelper
	{
		public CalculatePropertyHelper(IRuntimeEnvironment runtimeEnvironment, ILicenseProvider licenseProvider, IObjectAccessor instance, ObjectMetaInfo objectMetaInfo, PropertyBag propertyBag,
			CalculatePropertyErrorCallback errorCallback = null)
		{
			// Both of these dependencies are required; the instance, metadata and bag are stored
			// without checks.
			m_LicenseProvider = licenseProvider ?? throw new ArgumentNullException(nameof(licenseProvider));
			m_RuntimeEnvironment = runtimeEnvironment ?? throw new ArgumentNullException(nameof(runtimeEnvironment));
			m_Instance = instance;
			m_ObjectMetaInfo = objectMetaInfo;
			m_PropertyBag = propertyBag;
			m_ErrorCallback = errorCallback;
		}

		public bool CalculateProperty(ushort propertyCode, CalculatePropertyOptions options = default)
		{
			// With no OutputPropertyCode, the result is written back to the same property whose
			// expression was read.
			ushort outputPropertyCode = options.OutputPropertyCode ?? propertyCode;
			PropertyMetaInfo propertyMetaInfo = m_ObjectMetaInfo.Properties[propertyCode];
			PropertyMetaInfo outputPropertyMetaInfo = outputPropertyCode == propertyCode ? propertyMetaInfo : m_ObjectMetaInfo.Properties[outputPropertyCode];
			if (propertyMetaInfo == null || outputPropertyMetaInfo == null)
			{
				return false;
			}

			// The default writer ignores the append flag and simply sets the value on the
			// instance.
			CalculatedPropertyCallback calculatedPropertyCallback = options.CalculatedPropertyCallback ?? ((appliedPropertyMetaInfo, calculatedValue, appendValue) =>
			{
				appliedPropertyMetaInfo.SetValue(m_Instance, calculatedValue);
			});
			
			object DefaultCoercePropertyValueCallback(object value)
			{
				return value;
			}

			CoercePropertyValueCallback coercePropertyValueCallback = options.CoercePropertyValueCallback ?? (DefaultCoercePropertyValueCallback);
			
			try
			{
				// Order matters here. The expression is resolved, and possibly removed from the
				// bag, before evaluation, so a failed evaluation does not restore it. A parse
				// failure returns false here without resetting the property.
				if (!(ResolvePropertyExpression(propertyMetaInfo, options, out bool appendValue, out string textValue) && TryCalculatePropertyValue(propertyMetaInfo, textValue, out object propertyValue)))
				{
					return false;
				}
				calculatedPropertyCallback(outputPropertyMetaInfo, coercePropertyValueCallback(propertyValue), appendValue);
			}
			catch (Exception exception)
			{
				// Any other exception, including one thrown by a callback or by SetValue, is
				// reported raw and resets the source property, not the output one.
				m_ErrorCallback?.Invoke(m_Instance, propertyMetaInfo, exception);
				m_Instance.ResetPropertyValue((ushort)propertyMetaInfo.PropertyCode);
				return false;
			}
			
			return true;
		}

		private bool ResolvePropertyExpression(PropertyMetaInfo propertyMetaInfo, CalculatePropertyOptions options, out bool append, out string textValue)
		{
			append = false;
			textValue = m_PropertyBag.Get((ushort)propertyMetaInfo.PropertyCode, String.Empty);
			if (textValue == null)
			{
				return false;
			}

			// Only leading spaces are trimmed; tabs and other whitespace stay. So "\t=1" is
			// rejected unless literals are allowed.
			textValue = textValue.TrimStart(' ');
			if (String.IsNullOrEmpty(textValue))
			{
				return false;
			}

			append = false;
			// Example: with AllowAppend, "+Count*2" becomes "=Count*2" and append is true. Without
			// AllowAppend, "+Count*2" is treated like any text not starting with '=' and needs
			// AllowLiteral.
			if (options.AllowAppend && (textValue[0] == '+'))
			{
				append = true;
				textValue = textValue.Remove(0, 1);
				textValue = textValue.Insert(0, "=");
			}
			else if (!options.AllowLiteral && (textValue[0] != '='))
			{
				// When AllowLiteral is set, literal text such as "Hello" passes through unchanged.
				return false;
			}

			// The stored expression is removed only when the result goes back into the same
			// property. With a separate output property it stays in the bag.
			if (!options.OutputPropertyCode.HasValue)
			{
				m_PropertyBag.Remove((ushort)propertyMetaInfo.PropertyCode);
			}
			
			return true;
		}
		
		private bool TryCalculatePropertyValue(PropertyMetaInfo propertyMetaInfo, string textValue, out object value)
		{
			value = null;
			try
			{
				var calculateTextOptions = new CalculateTextOptions
				{
					EvaluationForProperties = true,
					ThrowOnErrorValue = true
				};
				// Undefined variables are auto-defined for every product type except eChrome.
				if (m_LicenseProvider.License.ExecutingProductType != ProductType.eChrome)
				{
					calculateTextOptions.AutoDefineUndefinedVariables = true;
				}
				// A null converted result becomes an empty string, so the coerce callback never
				// receives null from this path.
				value = Value.Converter.ToObject(m_RuntimeEnvironment.CalculateText(textValue, calculateTextOptions)) ?? string.Empty;
				return true;
			}
			catch (ParserException exception)
			{
				HandleCalculatePropertyException(exception, propertyMetaInfo);
				return false;
			}
		}

		private void HandleCalculatePropertyException(ParserException exception, PropertyMetaInfo propertyMetaInfo)
		{
			// The reported name comes from the instance; when it is blank,
			// CalcPropException.Message prints it as unnamed.
			string id = ObjectMetaInfo.GetName(m_Instance);
			var calcPropException = new CalcPropException(exception, id, propertyMetaInfo.Name);

			m_ErrorCallback?.Invoke(m_Instance, propertyMetaInfo, calcPropException);

			DebugSingleton.Trace(LogCategory.IntellXLParser, $"TryCalculatePropertyValue failed: ({exception.ErrorCode}) {exception.ErrorDescription}");
		}

		private readonly IRuntimeEnvironment m_RuntimeEnvironment;
		private readonly ILicenseProvider m_LicenseProvider;
		private readonly IObjectAccessor m_Instance;
		private readonly ObjectMetaInfo m_ObjectMetaInfo;
		private readonly PropertyBag m_PropertyBag;
		private readonly CalculatePropertyErrorCallback m_ErrorCallback;
	}
}
