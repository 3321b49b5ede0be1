/*
 * Extension methods that let a client read, write and invoke things in the runtime environment
 * through expression strings. Reads evaluate an expression and return it as a string or as JSON.
 * SetValue evaluates the target as text to get a variable name, then evaluates and assigns the
 * value. Invoke resolves an object reference, finds a method through its metadata and calls it,
 * turning dictionary arguments into records first. Invoke, RunMacro and SendKeys call RestoreFocus
 * on the client before acting.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Repository.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ValueType = ixrinia.Objects.ValueType;

namespace ixrinia.RuntimeClient
{
	public static class RuntimeClientExtensions
	{
		/// <summary>
		/// A null defaultValue means there is no fallback, so a failed evaluation throws; a
		/// successful value is returned converted to string.
		/// </summary>
		public static object GetValue(this IRuntimeClient runtimeClient, string expression, object defaultValue = null)
		{
			if (!runtimeClient.RuntimeEnvironment.TryCalculateExpression(expression, out Value value, out int characterPosition))
			{
				if (defaultValue == null)
				{
					throw new ArgumentException($"'{expression}' does not resolve to a value.", nameof(expression));
				}

				return defaultValue;
			}

			return (string)value;
		}

		public static string GetJSONValue(this IRuntimeClient runtimeClient, string expression, int? maxDepth)
		{
			if (!runtimeClient.RuntimeEnvironment.TryCalculateExpression(expression, out Value value, out int characterPosition))
			{
				throw new ArgumentException($"'{expression}' does not resolve to a value.", nameof(expression));
			}

			// With maxDepth null the object model is built with default options; otherwise its
			// value is passed as MaxDepth.
			return JsonConvert.SerializeObject(maxDepth == null ? ObjectModel.Create(value) : ObjectModel.Create(value, new CreateObjectModelOptions() { MaxDepth = maxDepth.GetValueOrDefault() }));
		}

		public static void SetValue(this IRuntimeClient runtimeClient, string expression, string value)
		{
			// The target expression is evaluated as text to yield the variable name, and a blank
			// result is rejected unless it is a special type.
			if (!runtimeClient.RuntimeEnvironment.TryCalculateText(expression, out Value name, new CalculateTextOptions()) ||
				(name.IsBlank && !name.IsSpecialType))
			{
				throw new ArgumentException($"'{expression}' does not resolve to a value.", nameof(expression));
			}

			// Names starting with "?" are refused before the value expression is evaluated.
			if (((string)name).StartsWith("?"))
			{
				throw new ArgumentException($"The variable specified '{expression}' is located in a private scope and cannot be set by a remote client."+
											$"For managing variables in remote test management see documentation of OpenForm.SetMemValue method if available.");
			}

			if (!runtimeClient.RuntimeEnvironment.TryCalculateExpression(value, out Value expressionValue, out int characterPosition))
			{
				throw new ArgumentException($"'{value}' does not resolve to a value.", nameof(value));
			}

			// Undefined variables are created on assignment rather than failing.
			if (!runtimeClient.RuntimeEnvironment.TryAssign((string)name, expressionValue, new CalculateLValueOptions() { AutoDefineUndefinedVariables = true }))
			{
				throw new ArgumentException($"'{name}' cannot be assigned value '{expressionValue}'.");
			}
		}

		public static object Invoke(this IRuntimeClient runtimeClient, string expression, string methodName, object[] args)
		{
			runtimeClient.RestoreFocus();

			// Default properties are not evaluated, so the object named by the expression is used
			// as it stands.
			if (!runtimeClient.RuntimeEnvironment.TryCalculateLValue(expression, out LValue lValue, new CalculateLValueOptions { EvaluateDefaultProperties = false }))
			{
				throw new ArgumentException($"'{expression}' does not resolve to a value reference.", nameof(expression));
			}

			object target = lValue.Get().ToObject();
			if (target == null)
			{
				throw new ArgumentException($"'Expression '{expression}' resolved to a null reference.", nameof(expression));
			}

			ObjectMetaInfo targetMetaInfo = ObjectMetaInfoRegistry.Get(target);
			if (targetMetaInfo == null)
			{
				throw new ArgumentException($"'Metadata not found for object '{target}'.", nameof(expression));
			}

			MethodMetaInfo methodMetaInfo = targetMetaInfo.FindMethodInfo(methodName);
			if (methodMetaInfo == null)
			{
				throw new ArgumentException($"'{methodName}' could not be found on object '{targetMetaInfo.DisplayName}'.", nameof(methodName));
			}

			// A null args array becomes empty, and each top-level Dictionary<string, object>
			// argument is replaced by a VRecord before the call.
			args = ConvertDictionariesToVRecords(args ?? Array.Empty<object>()).ToArray();
			object returnValue = methodMetaInfo.Invoke(target, args);

			// Only primitive values and strings are returned.
			if (returnValue != null && (returnValue.GetType().IsPrimitive || returnValue is string))
			{
				return returnValue;
			}

			// Null results, objects and other non-primitive results all come back as null, so
			// callers cannot tell them apart.
			return null;
		}

		public static void RunMacro(this IRuntimeClient runtimeClient, string name)
		{
			// The name may carry parameters; only the macro part is looked up, and focus is
			// restored only after the lookup succeeds.
			Runnable.SplitRunnableName(name, out string macroName, out string parameters);
			IRunnable runnable = runtimeClient.RuntimeEnvironment.RunnableManager.Find(macroName);
			if (runnable == null)
			{
				throw new ArgumentException($" The '{macroName}' macro/script could not be found in the loaded solution.", nameof(RunMacro));
			}
			runtimeClient.RestoreFocus();
			runtimeClient.RuntimeEnvironment.Run(runnable, new RunOptions(parameters));
		}

		public static void SendKeys(this IRuntimeClient runtimeClient, string keys, bool wait)
		{
			runtimeClient.RestoreFocus();
			runtimeClient.RuntimeEnvironment.Globals.SystemObject().SendKeys(null, keys, wait);
		}

		/// <summary>
		/// Runs lazily and keeps argument order; arguments that are not string-keyed dictionaries
		/// pass through unchanged.
		/// </summary>
		private static IEnumerable<object> ConvertDictionariesToVRecords(object[] args)
		{
			foreach (var arg in args)
			{
				if (arg is Dictionary<string, object> dictionary)
				{
					var record = new VRecord(ConvertDictionariesToVElements(dictionary).ToArray());
					yield return record;
				}
				else
				{
					yield return arg;
				}
			}
		}

		/// <summary>
		/// Recurses into nested dictionaries, e.g. {"a":1,"b":{"c":"x"}} gives element a plus
		/// element b wrapping a record with element c, as long as each scalar converts to a defined
		/// type.
		/// </summary>
		private static IEnumerable<VElement> ConvertDictionariesToVElements(Dictionary<string, object> dictionary)
		{
			foreach (var kvp in dictionary)
			{
				if (kvp.Value is Dictionary<string, object> nestedDictionary)
				{
					var record = new VRecord(ConvertDictionariesToVElements(nestedDictionary).ToArray());
					var element = new VElement(new VElementDefinition(kvp.Key, false, null, 0, record.Definition))
					{
						Value = new Value(record),
					};
					yield return element;
				}
				else
				{
					var value = Value.Converter.ToValue(kvp.Value);
					// Scalars whose converted type is not a defined ValueType member are dropped
					// without error, so the record lacks that key.
					if (Enum.IsDefined(typeof(ValueType), value.Type))
					{
						var element = new VElement(new VElementDefinition(kvp.Key, (ValueType)value.Type))
						{
							Value = value,
						};
						yield return element;
					}
				}
			}
		}
	}
}
