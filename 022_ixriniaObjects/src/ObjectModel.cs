/*
 * Turns a Value into plain data. Arrays and collections become lists, and registered objects
 * become dictionaries of their inspector-visible properties sorted by name. Colors become HTML
 * color strings, and other values pass through the converter. Nesting stops at a depth limit, and
 * anything that can't be expanded or read is replaced by a small placeholder object carrying a
 * description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Utilities;

namespace ixrinia.Objects
{
	/// <summary>
	/// The defaults allow ten levels of object nesting and render enums by name.
	/// </summary>
	public class CreateObjectModelOptions
	{
		public int MaxDepth { get; set; } = 10;
		public bool EnumsAsStrings { get; set; } = true;
	}

	public class ObjectModel
	{
		public static object Create(Value value) => Create(value, new CreateObjectModelOptions());

		public static object Create(Value value, CreateObjectModelOptions options)
		{
			// Arrays and collections start at depth 0. An object with no registered description
			// throws NotImplementedException.
			if (value.IsArray) return List((Array)Value.Converter.ToObject(value), 0, options.MaxDepth, options.EnumsAsStrings);
			if (value.IsCollection) return List((Collection)Value.Converter.ToObject(value), 0, options.MaxDepth, options.EnumsAsStrings);
			else if (value.IsObject)
			{
				var instance = value.ToObject();
				if (instance == null) return null;
				var omi = ObjectMetaInfoRegistry.Get(instance);
				if (omi == null) throw new NotImplementedException("The API Request is not available in current release.");
				return EvaluateObjectMetaInfo(omi, instance, 0, options.MaxDepth, options.EnumsAsStrings);
			}
			else if (value.IsColor) return LookColor(Value.Converter.ToObject(value) as LookColor);
			return Value.Converter.ToObject(value);
		}

		/// <summary>
		/// With maxDepth 2, the root object sits at depth 0 and its child at depth 1, so a
		/// grandchild becomes an OutOfReachModel.
		/// </summary>
		public static object EvaluateObjectMetaInfo(ObjectMetaInfo omi, object instance, int currentDepth, int maxDepth = 10,
				bool enumAsStrings = true)
		{
			// Any currentDepth at or above maxDepth stops the recursion.
			if (currentDepth >= maxDepth) return new OutOfReachModel();
			// A list keeps the current depth rather than adding a level.
			if (instance is IList list) return List(list, currentDepth, maxDepth, enumAsStrings);
			return ObjectMetaInfoDictionary(omi, instance, currentDepth, maxDepth, enumAsStrings);
		}

		/// <summary>
		/// Enums are tested before IsValueType because enums are value types too. Registered items
		/// are expanded at the list's own depth, and unregistered ones become UnknownModel.
		/// </summary>
		private static IList<object> List(
			IList collection, int currentDepth, int maxDepth, bool enumsAsStrings)
		{ 
			var list = new List<object>();
			foreach (var item in collection)
			{
				if (item == null) list.Add(null);
				else if (item.GetType().IsEnum)
				{
					list.Add(enumsAsStrings ? item.ToString() : item);
				}
				else if (item.GetType().IsValueType) list.Add(item);
				else if (item is LookColor color)
				{
					list.Add(LookColor(color));
				}
				else if (item is string text)
				{
					list.Add(text);
				}
				else
				{
					var itemMetaInfo = ObjectMetaInfoRegistry.Get(item);
					if (itemMetaInfo != null)
					{
						list.Add(ObjectMetaInfoDictionary(itemMetaInfo, item, currentDepth, maxDepth, enumsAsStrings));
					}
					else
					{
						list.Add(new UnknownModel());
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Branches on the declared property type, not the runtime value's type. A getter that
		/// throws is recorded as a CannotEvaluateModel holding the exception message, so one bad
		/// property doesn't stop the rest.
		/// </summary>
		private static IDictionary<string, object> ObjectMetaInfoDictionary(ObjectMetaInfo omi, object instance, int currentDepth, int maxDepth, bool enumsAsStrings)
		{
			var list = new SortedList<string, object>();
			foreach (var propertyMetaInfo in omi.Properties.Where(p => p.InspectorVisible))
			{
				try
				{
					var value = propertyMetaInfo.GetValue(instance);
					if (value != null)
					{
						if (propertyMetaInfo.PropertyType.IsEnum)
						{
							list.Add(propertyMetaInfo.Name, enumsAsStrings ? value.ToString() : value);
						}
						else if (propertyMetaInfo.PropertyType.IsValueType)
						{
							list.Add(propertyMetaInfo.Name, value);
						}
						else if (propertyMetaInfo.PropertyType == typeof(LookColor))
						{
							list.Add(propertyMetaInfo.Name, LookColor((LookColor)value));
						}
						else if (propertyMetaInfo.PropertyType == typeof(string))
						{
							list.Add(propertyMetaInfo.Name, (string)value);
						}
						else
						{
							var itemMetaInfo = ObjectMetaInfoRegistry.Get(value);
							if (itemMetaInfo != null)
							{
								// Only here does the depth grow by one.
								list.Add(propertyMetaInfo.Name, EvaluateObjectMetaInfo(itemMetaInfo, value, currentDepth + 1, maxDepth, enumsAsStrings));
							}
							else
							{
								list.Add(propertyMetaInfo.Name, new UnknownModel());
							}
						}
					}
					else
					{
						list.Add(propertyMetaInfo.Name, null);
					}
				}
				catch (Exception e)
				{
					list.Add(propertyMetaInfo.Name, new CannotEvaluateModel { Description = e.Message });
				}
			}
			return list;
		}

		/// <summary>
		/// A null color gives null.
		/// </summary>
		private static string LookColor(LookColor color) => color?.ToHtmlColorString();

	}

	public class UnknownModel
	{
		public string Description { get { return "Unable to expand this object"; } }
	}

	public class OutOfReachModel
	{
		public string Description { get { return "Maximum depth has been reached."; } }
	}

	public class CannotEvaluateModel
	{
		public string Error { get { return "Failed to evaluate the object."; } }
		public string Description { get; set; }
	}
}
