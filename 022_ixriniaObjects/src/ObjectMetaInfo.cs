/*
 * Describes reflected types for a scripting and designer layer. Each ObjectMetaInfo records a
 * type's class-level attributes, its properties carrying PropertyCodeAttribute, its public
 * instance methods carrying NewlookMethodAttribute, and an optional default property.
 * ObjectMetaInfoRegistry stores these descriptions by type, by object name and by control type,
 * and its static lookups read whichever registry Current points to. The static helpers on
 * ObjectMetaInfo first resolve an instance to its description through the registry. They then get
 * or set property values by name, numeric code or index, locate child objects and methods, and
 * cache invoke helpers per name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Objects
{
	/// <summary>
	/// One constructor builds the description from a type alone, reading its properties through
	/// TypeDescriptor; the other takes the type plus a ready-made property list. Both read class
	/// attributes and methods first and pick the default property last, because that lookup needs
	/// Properties to be filled already.
	/// </summary>
	[DebuggerDisplay("ObjectMetaInfo({DisplayName})")]
	public sealed class ObjectMetaInfo
	{
		/// <summary>
		/// Wraps a freshly constructed ObjectMetaInfo so callers can override the display name and
		/// append properties or methods before taking the result. The constructor has already
		/// collected the attributed members, so anything added here comes on top of them.
		/// </summary>
		public class Builder
		{
			ObjectMetaInfo ObjectMetaInfo { get; set; }

			public Builder(Type type)
			{
				ObjectMetaInfo = new ObjectMetaInfo(type);
			}

			public string DisplayName
			{
				get { return ObjectMetaInfo.DisplayName; }
				set { ObjectMetaInfo.DisplayName = value; }
			}

			public void AddProperty(PropertyMetaInfo property)
			{
				ObjectMetaInfo.Properties.Add(property);
			}

			public void AddMethod(MethodMetaInfo methodInfo)
			{
				ObjectMetaInfo.Methods.Add(methodInfo);
			}

			/// <summary>
			/// Hands the object over and clears the reference, so the builder holds null afterwards
			/// and a second Build returns null.
			/// </summary>
			public ObjectMetaInfo Build()
			{
				var result = ObjectMetaInfo;
				ObjectMetaInfo = null;
				return result;
			}
		}

		//IMPLEMENTATION

		public ObjectMetaInfo(Type type)
		{
			ObjectType = type ?? throw new ArgumentNullException("type");

			CheckAttributes(type);

			CreatePropertyMetaInfo(type);

			CreateMethodMetaInfo(type);

			// Runs last because it looks the attribute's name up in Properties, which must already
			// be populated.
			EstablishDefaultProperty(type);
		}

		/// <summary>
		/// Takes its properties from the caller instead of TypeDescriptor, adding each one to a new
		/// collection sized to the input count. A null type or a null property list throws
		/// ArgumentNullException.
		/// </summary>
		public ObjectMetaInfo(Type type, IReadOnlyCollection<PropertyMetaInfo> properties)
		{
			if (properties == null) throw new ArgumentNullException("properties");

			ObjectType = type ?? throw new ArgumentNullException("type");

			CheckAttributes(type);

			CreateMethodMetaInfo(type);

			Properties = new PropertyMetaInfoCollection(properties.Count);
			foreach (var property in properties)
			{
				Properties.Add(property);
			}

			EstablishDefaultProperty(type);
		}

		public string ControlDesignerTypeName { get; private set; }
		public ControlType ControlType { get; private set; }
		public ControlType ControlParentType { get; private set; }
		public ObjectClass ObjectClass { get; private set; }
		public string ObjectName { get; private set; }
		public bool IsControlContainer { get; private set; }
		public bool NoCreate { get; private set; }
		public bool CannotDelete { get; private set; }
		public bool IsSystemObject { get; private set; }
		public List<MethodMetaInfo> Methods { get; private set; }
		public Type ObjectType { get; }
		public PropertyMetaInfoCollection Properties { get; private set; }
		public PropertyMetaInfo DefaultProperty { get; private set; }
		/// <summary>
		/// Stays MoveAndSize unless CheckAttributes finds a ControlSizingAttribute.
		/// </summary>
		public ControlSizingMode ControlSizing { get; private set; } = ControlSizingMode.MoveAndSize;

		public bool IsBrowsable { get; private set; } = true;

		/// <summary>
		/// Falls back in this order: an explicit DisplayNameAttribute or builder value, then
		/// ObjectName, then the ControlType enum member name when it isn't None, and finally the
		/// CLR type name. For example, a type with only a ControlTypeAttribute shows the enum
		/// member's name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (!string.IsNullOrEmpty(m_DisplayName)) return m_DisplayName;
				if (!string.IsNullOrEmpty(ObjectName)) return ObjectName;
				if (ControlType != ControlType.None) return ControlType.ToString();
				return ObjectType.Name;
			}

			private set { m_DisplayName = value; }
		}

		private string m_DisplayName;

		/// <summary>
		/// Matches case-insensitively and returns the first hit, or null. Overloads are grouped by
		/// exact name, so names that differ only in case form separate entries, and the one listed
		/// first wins.
		/// </summary>
		public MethodMetaInfo FindMethodInfo(string name)
				=> Methods.Where(m => string.Compare(m.Name, name, StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();

		/// <summary>
		/// Throws ArgumentException when the instance has no registered description or no such
		/// property, and InvalidOperationException when the property is read-only.
		/// </summary>
		public static void SetProperty(object instance, string name, object value)
		{
			var pmi = GetPropertyMetaInfo(instance, name);
			if (pmi.IsReadOnly) throw new InvalidOperationException("Property '" + name + "' is read-only.");
			pmi.SetValue(instance, value);
		}

		/// <summary>
		/// An empty index means a plain property set. Otherwise an IObjectIndexedPropertyAccessor
		/// handles the call itself. Failing that, the property is read as a collection, and only a
		/// single-element index into an IList assigns that slot. A failed property read returns
		/// without doing anything.
		/// </summary>
		public static void SetProperty(object instance, string name, int[] index, object value)
		{
			if (index.Length == 0)
			{
				SetProperty(instance, name, value);
				return;
			}

			var indexedAccessor = instance as IObjectIndexedPropertyAccessor;
			if (indexedAccessor != null)
			{
				indexedAccessor.SetPropertyValue(name, index, value);
				return;
			}

			var propMetaInfo = GetPropertyMetaInfo(instance, name);
			object collection;
			if (!TryGetProperty(instance, propMetaInfo, out collection)) return;

			var list = collection as System.Collections.IList;
			if (list != null && index.Length == 1) list[index[0]] = value;

			// Else if is something else, I don't know what to do, so ignore it.
		}

		public static object GetProperty(object instance, string name)
		{
			var pmi = GetPropertyMetaInfo(instance, name);
			return pmi.GetValue(instance);
		}

		/// <summary>
		/// Indexed reads require IObjectIndexedPropertyAccessor, and any other instance throws
		/// ArgumentException. Unlike the Try variants, there is no IList fallback here.
		/// </summary>
		public static object GetProperty(object instance, string name, int[] index)
		{
			var indexedAccessor = instance as IObjectIndexedPropertyAccessor;
			if (indexedAccessor == null) throw new ArgumentException("instance");
			return indexedAccessor.GetPropertyValue(name, index);
		}

		public static bool TryGetProperty(object instance, string name, out object value)
		{
			value = null;
			PropertyMetaInfo propMetaInfo;
			if (!TryGetPropertyMetaInfo(instance, name, out propMetaInfo)) return false;
			return TryGetProperty(instance, propMetaInfo, out value);
		}

		/// <summary>
		/// A null or empty index reads the whole property value instead of an element.
		/// </summary>
		public static bool TryGetProperty(object instance, string name, int[] index, out object value)
		{
			value = null;
			PropertyMetaInfo propMetaInfo;
			if (!TryGetPropertyMetaInfo(instance, name, out propMetaInfo)) return false;
			if (index == null || index.Length == 0) return TryGetProperty(instance, propMetaInfo, out value);
			return TryGetProperty(instance, propMetaInfo, index, out value);
		}

		public static bool TryGetProperty(object instance, ushort propertyCode, int[] index, out object value)
		{
			value = null;
			PropertyMetaInfo propMetaInfo;
			if (!TryGetPropertyMetaInfo(instance, propertyCode, out propMetaInfo)) return false;
			if (index == null || index.Length == 0) return TryGetProperty(instance, propMetaInfo, out value);
			return TryGetProperty(instance, propMetaInfo, index, out value);
		}

		/// <summary>
		/// The code is converted with Convert.ToUInt16, so an enum of property codes can be passed
		/// directly. Values outside 0 to 65535 throw OverflowException rather than returning false.
		/// </summary>
		public static bool TryGetProperty<T>(object instance, T propertyCode, int[] index, out object value) where T : struct, IConvertible
		{
			return TryGetProperty(instance, Convert.ToUInt16(propertyCode), index, out value);
		}

		public static bool TryGetProperty(object instance, ushort propertyCode, out object value)
		{
			value = null;
			PropertyMetaInfo propMetaInfo;
			if (!TryGetPropertyMetaInfo(instance, propertyCode, out propMetaInfo)) return false;
			return TryGetProperty(instance, propMetaInfo, out value);
		}

		public static bool TryGetProperty<T>(object instance, T propertyCode, out object value) where T : struct, IConvertible
		{
			return TryGetProperty(instance, Convert.ToUInt16(propertyCode), out value);
		}

		/// <summary>
		/// An indexed accessor, when present, decides on its own. Otherwise the result is false
		/// unless the index has exactly one element that is non-negative and below the list's
		/// Count; for example, index [3] on a three-item list returns false.
		/// </summary>
		private static bool TryGetProperty(object instance, PropertyMetaInfo propMetaInfo, int[] index, out object value)
		{
			var indexedAccessor = instance as IObjectIndexedPropertyAccessor;
			if (indexedAccessor != null) return indexedAccessor.TryGetPropertyValue(propMetaInfo.Name, index, out value);

			value = null;

			object collection;
			if (!TryGetProperty(instance, propMetaInfo, out collection)) return false;

			var list = collection as System.Collections.IList;
			if (list != null && index.Length == 1 && index[0] >= 0)
			{
				var i = index[0];
				if (i >= list.Count) return false;
				value = list[i];
				return true;
			}

			return false;
		}

		/// <summary>
		/// A null value is replaced by the property's DefaultValue. Any exception from the getter
		/// is written to Trace and turned into false with a null value, so callers never see it.
		/// </summary>
		public static bool TryGetProperty(object instance, PropertyMetaInfo propMetaInfo, out object value)
		{
			try
			{
				value = propMetaInfo.GetValue(instance) ?? propMetaInfo.DefaultValue;
				return true;
			}
			catch (Exception exc)
			{
				Trace.WriteLine("ObjectMetaInfo::TryGetProperty: Property not found: Property Name = " + propMetaInfo.Name);
				Trace.WriteLine(exc.ToString());
				value = null;
				return false;
			}
		}

		/// <summary>
		/// An unregistered instance throws ArgumentException instead of returning false.
		/// </summary>
		public static bool HasProperty(object instance, string name)
		{
			var omi = ObjectMetaInfoRegistry.Get(instance);
			if (omi == null) throw new ArgumentException("instance");

			return omi.Properties.Find(name) != null;
		}

		public static bool HasMethod(object instance, string name)
		{
			var omi = ObjectMetaInfoRegistry.Get(instance);
			if (omi == null) throw new ArgumentException("instance");

			return omi.FindMethodInfo(name) != null;
		}

		public static bool IsReadOnly(object instance, string name)
		{
			var pmi = GetPropertyMetaInfo(instance, name);
			return pmi.IsReadOnly;
		}

		public static string GetName(object instance)
		{
			// Null and value-type instances give an empty string without a registry lookup.
			if (instance == null || !instance.GetType().IsClass) return string.Empty;
			var omi = ObjectMetaInfoRegistry.Get(instance);
			return GetName(instance, omi);
		}

		private static string GetName(object instance, ObjectMetaInfo objectMetaInfo)
		{
			if (objectMetaInfo == null) return string.Empty;

			// If the name is defined in the meta-info then this is the name and nothing else.
			if (!string.IsNullOrEmpty(objectMetaInfo.ObjectName)) return objectMetaInfo.ObjectName;

			// OK, let's check the properties.
			var pmi = objectMetaInfo.Properties.Find("Name");
			// A Name property of any type other than string is ignored, and the lookup falls
			// through to the accessor.
			if (pmi != null && typeof(string) == pmi.PropertyType) return (string)pmi.GetValue(instance);

			// Lastly return the value of the 'ObjectName' property.
			var objectNameProvider = instance as IObjectMetaInfoAccessor;
			if (objectNameProvider != null) return objectNameProvider.ObjectName;
			return string.Empty;
		}

		/// <summary>
		/// An unregistered instance throws ArgumentException. An IObjectAccessor gets to resolve
		/// the name itself only when the property route yields nothing.
		/// </summary>
		public static object FindMemberObject(object instance, string name)
		{
			var omi = ObjectMetaInfoRegistry.Get(instance);
			if (omi == null) throw new ArgumentException("instance");
			var value = omi.FindMemberObjectInternal(instance, name);
			if (value == null)
			{
				// Check to see, if this object implement IObjectAccessor, if so we try using it's own FindMemberObject implementation.
				var objectAccessor = instance as IObjectAccessor;
				if (objectAccessor != null) return objectAccessor.FindMemberObject(name);
			}
			return value;
		}

		/// <summary>
		/// The property value is returned only when it is a registered reference-type object and
		/// either its own name or the property's name matches the requested name. When an index was
		/// given and the value is an IList, the element at that index is returned instead.
		/// </summary>
		private object FindMemberObjectInternal(object instance, string name)
		{
			object value = null;

			// -1 means no index was given; only a non-negative index later selects a list element.
			var index = -1;
			var openBraceIndex = name.IndexOf('(');
			if (openBraceIndex >= 0)
			{
				var closeBraceIndex = name.IndexOf(')', openBraceIndex + 1);
				var end = closeBraceIndex > openBraceIndex ? closeBraceIndex : name.Length;
				// For 'Items(2)', openBraceIndex is 5 and closeBraceIndex is 7, so Substring(6, 1)
				// gives "2" and name becomes "Items". With no closing parenthesis the index text
				// runs to the end of the string, and text that doesn't parse, as in 'Items()',
				// leaves index at 0 because int.TryParse writes 0 on failure.
				int.TryParse(name.Substring(openBraceIndex + 1, end - openBraceIndex - 1), out index);
				name = name.Substring(0, openBraceIndex);
			}

			if (!TryGetProperty(instance, name, out object propertyValue)) return null;

			if (propertyValue != null)
			{
				// we are interested only in reference types
				var type = propertyValue.GetType();
				if (type.IsClass)
				{
					// Also, we want to make sure that the property value is registered as meta-enabled object, otherwise 
					// we cannot participate in the property grid display.
					var valueInstanceMetaInfo = ObjectMetaInfoRegistry.Get(propertyValue);
					if (valueInstanceMetaInfo != null)
					{
						var valueInstance = propertyValue;
						var objectName = GetName(valueInstance, valueInstanceMetaInfo);
						if (!string.IsNullOrWhiteSpace(objectName) && string.Compare(objectName, name, StringComparison.OrdinalIgnoreCase) == 0)
						{
							value = valueInstance;
						}
						else
						{
							var propMetaInfo = Properties.Find(name);
							if (string.Compare(propMetaInfo.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
							{
								value = valueInstance;
							}
						}

						if (value != null)
						{
							//check if index was provided for the collection
							if (index >= 0)
							{
								var collection = value as System.Collections.IList;
								if (collection != null)
								{
									// An index past the end gives null rather than throwing, and a
									// value that isn't an IList ignores the index.
									if (index >= collection.Count) return null;
									value = collection[index];
								}
							}
							return value;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// With throwExceptions false, both an unregistered instance and an unknown name return
		/// null instead of throwing ArgumentException.
		/// </summary>
		private static PropertyMetaInfo GetPropertyMetaInfo(object instance, string name, bool throwExceptions = true)
		{
			var omi = ObjectMetaInfoRegistry.Get(instance);
			if (omi == null)
			{
				if (throwExceptions) throw new ArgumentException("instance");
				return null;
			}
			var pmi = omi.Properties.Find(name);
			if (throwExceptions && pmi == null) throw new ArgumentException("instance");
			return pmi;
		}

		/// <summary>
		/// Looks the property up by its numeric code rather than by name, and returns false for
		/// unregistered instances.
		/// </summary>
		public static bool TryGetPropertyMetaInfo(object instance, ushort propertyCode, out PropertyMetaInfo propMetaInfo)
		{
			propMetaInfo = null;
			var omi = ObjectMetaInfoRegistry.Get(instance);
			if (omi == null) return false;
			propMetaInfo = omi.Properties.Find(propertyCode);
			if (propMetaInfo == null) return false;
			return true;
		}

		public static bool TryGetPropertyMetaInfo(object instance, string propertyName, out PropertyMetaInfo propMetaInfo)
		{
			propMetaInfo = GetPropertyMetaInfo(instance, propertyName, false);
			return propMetaInfo != null;
		}

		private static MethodMetaInfo GetMethodMetaInfo(object instance, string name, bool throwExceptions = true)
		{
			var omi = ObjectMetaInfoRegistry.Get(instance);
			if (omi == null)
			{
				if (throwExceptions) throw new ArgumentException("instance");
				return null;
			}
			// Uses the same case-insensitive comparison as FindMethodInfo.
			var pmi = omi.Methods.Find(method => string.Compare(method.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
			if (throwExceptions && pmi == null) throw new ArgumentException("instance");
			return pmi;
		}

		public static bool TryGetMethodMetaInfo(object instance, string methodName, out MethodMetaInfo methodMetaInfo)
		{
			methodMetaInfo = GetMethodMetaInfo(instance, methodName, false);
			return methodMetaInfo != null;
		}

		private static bool HasPropertyCodeAttribute(PropertyDescriptor descriptor)
		{
			foreach (var attribute in descriptor.Attributes)
			{
				if (attribute is PropertyCodeAttribute) return true;
			}
			return false;
		}

		private static bool HasNewlookMethodAttribute(System.Reflection.MethodInfo method)
		=> Attribute.GetCustomAttribute(method, typeof(NewlookMethodAttribute)) != null;

		/// <summary>
		/// Results are cached under Lock, so concurrent callers share one helper per name. The
		/// cache key is the name exactly as passed, compared case-sensitively by the default
		/// dictionary comparer. Properties are checked before methods, so a name matching both
		/// resolves to the property. Misses are not cached and are searched again on every call.
		/// </summary>
		public bool TryResolveInvokeHelper(string name, out InvokeHelperBase invokeHelper)
		{
			lock (Lock)
			{
				if (InvokeHelperCache.TryGetValue(name, out InvokeHelperBase resolvedInvokeHelper))
				{
					invokeHelper = resolvedInvokeHelper;
					return true;
				}

				var property = Properties.Find(name);
				if (property != null)
				{
					invokeHelper = new InvokePropertyHelper(property);
					InvokeHelperCache[name] = invokeHelper;
					return true;
				}

				var method = FindMethodInfo(name);
				if (method != null)
				{
					invokeHelper = new InvokeMethodHelper(method);
					InvokeHelperCache[name] = invokeHelper;
					return true;
				}

				invokeHelper = null;
				return false;
			}
		}

		private void CreatePropertyMetaInfo(Type type)
		{
			// The collection is sized to all descriptors, even though only some of them are added.
			var descriptors = TypeDescriptor.GetProperties(type);
			Properties = new PropertyMetaInfoCollection(descriptors.Count);
			foreach (PropertyDescriptor descriptor in descriptors)
			{
				if (!HasPropertyCodeAttribute(descriptor)) continue;//only properties that have PropertyCodeAttribute are exposed
				var metaInfo = new PropertyMetaInfo(descriptor);
				Properties.Add(metaInfo);
			}
		}

		private void CreateMethodMetaInfo(Type type)
		{
			var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance);
			// Sorting by ordinal name puts overloads next to each other so the inner loop can
			// gather each group. For example, Close, Open(int) and Open(string) yield two entries,
			// with Open holding two overloads.
			Array.Sort(methods, (m1, m2) => string.CompareOrdinal(m1.Name, m2.Name));

			Methods = new List<MethodMetaInfo>(methods.Length);
			for (var i = 0; i < methods.Length;)
			{
				string name;
				var overloads = new List<MethodInfo>();
				do
				{
					var method = methods[i];
					name = method.Name;

					// A rejected method still advances i, and continue jumps to the while test, so
					// the scan of the current name group carries on.
					if (!IsValidMethod(method)) { i++; continue; }

					overloads.Add(method);
					++i;
				} while (i < methods.Length && string.CompareOrdinal(name, methods[i].Name) == 0);
				// A name whose overloads were all rejected gets no entry.
				if (overloads.Count > 0)
				{
					Methods.Add(new MethodMetaInfo(overloads.ToArray()));
				}
			}
		}

		private bool IsValidMethod(MethodInfo method)
		{
			// IsSpecialName excludes property and event accessors and operator methods, even when
			// they carry the attribute.
			return !method.IsSpecialName && HasNewlookMethodAttribute(method);
		}

		private readonly Dictionary<string, InvokeHelperBase> InvokeHelperCache = new Dictionary<string, InvokeHelperBase>();
		private readonly object Lock = new object();


		/// <summary>
		/// Inherited attributes count as well. Each recognised kind sets one member, and when a
		/// kind appears more than once, the one enumerated last wins.
		/// </summary>
		private void CheckAttributes(Type type)
		{
			foreach (Attribute attribute in type.GetCustomAttributes(true))
			{
				if (attribute is BrowsableAttribute browsable) IsBrowsable = browsable.Browsable;
				else if (attribute is ControlContainerAttribute container) IsControlContainer = container.IsContainer;
				else if (attribute is ControlDesignerAttribute designer) ControlDesignerTypeName = designer.TypeName;
				else if (attribute is ControlSizingAttribute sizing) ControlSizing = sizing.Mode;
				else if (attribute is ControlTypeAttribute type2) ControlType = type2.TypeCode;
				else if (attribute is ControlParentTypeAttribute parent) ControlParentType = parent.ParentType;
				else if (attribute is DisplayNameAttribute name) DisplayName = name.DisplayName;
				else if (attribute is ObjectClassAttribute clazz) ObjectClass = clazz.ObjectClass;
				else if (attribute is ObjectNameAttribute oname) ObjectName = oname.Name;
				else if (attribute is NoCreateAttribute) NoCreate = true;
				else if (attribute is CannotDeleteAttribute) CannotDelete = true;
				else if (attribute is IsSystemObjectAttribute) IsSystemObject = true;
			}
		}

		private void EstablishDefaultProperty(Type type)
		{
			// Only the first DefaultPropertyAttribute is used. If it names a property without
			// PropertyCodeAttribute, Find gets no match and DefaultProperty stays null.
			var attributes = type.GetCustomAttributes(typeof(DefaultPropertyAttribute), true);
			if (attributes.Length > 0)
			{
				var attribute = (DefaultPropertyAttribute)attributes[0];
				DefaultProperty = Properties.Find(attribute.Name);
			}
		}
	}

	/// <summary>
	/// The static constructor creates Default and points Current at it. Current can be reassigned,
	/// and every static lookup follows it, while Add, Contains, Count and enumeration act on the
	/// instance they are called on. Enumeration yields the registered types.
	/// </summary>
	public class ObjectMetaInfoRegistry : IEnumerable<Type>
	{
		static ObjectMetaInfoRegistry()
		{
			Default = new  ObjectMetaInfoRegistry();
			Current = Default;
		}

		public static ObjectMetaInfoRegistry Current { get; set; }
		public static ObjectMetaInfoRegistry Default { get; }

		/// <summary>
		/// Registering a type twice does nothing, checked by exact type. An ObjectName already held
		/// by another type, compared case-insensitively, or an already registered control type
		/// makes Dictionary.Add throw ArgumentException after the type entry has been stored.
		/// </summary>
		public void Add(Type type)
		{
			if (TypeDictionary.ContainsKey(type)) return;
			var omi = new ObjectMetaInfo(type);
			TypeDictionary.Add(omi.ObjectType, omi);
			if (!string.IsNullOrEmpty(omi.ObjectName)) NameDictionary.Add(omi.ObjectName, omi);
			if (omi.ControlType != ControlType.None)
			{
				// Reads only attributes declared on the type itself (inherit false). A ControlType
				// taken from a base type therefore sets omi.ControlType but is not registered in
				// ControlTypeDictionary.
				var attributes = (ControlTypeAttribute[])type.GetCustomAttributes(typeof(ControlTypeAttribute), false);
				// Please remember that we cannot check based on the type code and create ControlTypeAttribute out of nowhere.
				if (attributes.Length > 0 && attributes[0].ShouldRegister)
				{
					ControlTypeDictionary.Add(omi.ControlType, omi);
				}
			}
		}

		public bool Contains(Type type) => TypeDictionary.ContainsKey(type);
		public int Count() => TypeDictionary.Count;
		/// <summary>
		/// Walks up the base-type chain until it finds a registered type, so an unregistered
		/// subclass of a registered control resolves to the control's description. It returns null
		/// once the chain runs past object.
		/// </summary>
		public static ObjectMetaInfo Get(Type type)
		{
			ObjectMetaInfo omi = null;
			while (!Current.TypeDictionary.TryGetValue(type, out omi))
			{
				type = type.BaseType;
				if (type == null) break;
			}
			return omi;
		}
		/// <summary>
		/// The name match is case-insensitive because NameDictionary uses OrdinalIgnoreCase.
		/// </summary>
		public static ObjectMetaInfo Get(string name) => Current.NameDictionary.TryGetValue(name, out ObjectMetaInfo omi) ? omi : null;
		public static ObjectMetaInfo Get(ControlType type)
		{
			// Unlike the other lookups, a miss here throws InvalidOperationException instead of
			// returning null.
			if (!Current.ControlTypeDictionary.TryGetValue(type, out ObjectMetaInfo omi)) throw new InvalidOperationException("No metadata registered for control type '" + type + "'.");
			return omi;
		}

		public static ObjectMetaInfo Get(object value)
		{
			// An IObjectMetaInfoAccessor supplies its own description and bypasses the type
			// lookup, which allows metadata per instance.
			if (!(value is IObjectMetaInfoAccessor accessor)) return Get(value.GetType());
			return accessor.ObjectMetaInfo;
		}

		/// <summary>
		/// These read Current rather than an instance, so they list whatever registry is active.
		/// </summary>
		public static IEnumerable<ObjectMetaInfo> Types => Current.TypeDictionary.Values;
		public static IEnumerable<ObjectMetaInfo> Names => Current.NameDictionary.Values;
		public static IEnumerable<ObjectMetaInfo> ControlTypes => Current.ControlTypeDictionary.Values;

		public IEnumerator<Type> GetEnumerator() =>
				TypeDictionary.Select(pair => pair.Key).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		private Dictionary<Type, ObjectMetaInfo> TypeDictionary { get; } = new Dictionary<Type, ObjectMetaInfo>();
		private Dictionary<string, ObjectMetaInfo> NameDictionary { get; } = new Dictionary<string, ObjectMetaInfo>(
				StringComparer.OrdinalIgnoreCase);
		private Dictionary<ControlType, ObjectMetaInfo> ControlTypeDictionary { get; } = new Dictionary<ControlType, ObjectMetaInfo>();
	}
}
