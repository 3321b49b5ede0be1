/*
 * Stores an object's property values in a lazily created PropertyBag keyed by ushort property
 * codes, and uses ObjectMetaInfo to map names, codes and enum values to PropertyMetaInfo entries
 * that supply the type, name and default. Reads look up the raw bag value and pass it through
 * ConvertValue, falling back to a default when the bag has no entry. Writes convert the value to
 * the metadata's type code, add or update the bag entry, set its HasChanged flag and raise
 * OnPropertyChanged with the property name. Generic overloads turn an IConvertible code, typically
 * an enum, into a ushort and forward to the ushort versions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using ixrinia.Objects;
using ixrinia.Utilities;
using Convert = System.Convert;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Name-based, code-based and indexed access all resolve through the same metadata lookup, so a
    /// property missing from the object's meta information can't be read from or written to the bag
    /// through these members.
    /// </summary>
    public class ObjectAccessor : ObservableObject, IObjectAccessor, IObjectIndexedPropertyAccessor
    {
        /// <summary>
        /// The property numbering above this constant is reserved for objects based on the ObjectAccessor
        /// class.
        /// </summary>
        public const int FP_USER = 1000;

        /// <summary>
        /// Property type: kind of NLVT_ARRAY
        /// </summary>
        public const int NLVT_ARRAY = 12; // kind of

        /// <summary>
        /// Property type: Collection
        /// </summary>
        public const int NLVT_COLLECTION = 13;

        /// <summary>
        /// Holds the object's property bag.
        /// </summary>
        /// <remarks>
        /// Use the PropertyBag property to retrieve the backing field.
        /// </remarks>
        PropertyBag m_PropertyBag;

        /// <summary>
        /// Holds the object meta information.
        /// </summary>
        ObjectMetaInfo m_CachedObjectMetaInfo;

        /// <summary>
        /// Gets the contents of this instance as a Property Bag.
        /// </summary>
        protected virtual PropertyBag PropertyBag
        {
            // Created on first access, so an instance that never reads or writes a property never
            // allocates a bag; derived classes can override this to supply their own bag.
            get { return m_PropertyBag ?? (m_PropertyBag = new PropertyBag()); }
        }

        /// <summary>
        /// Gets the object meta information for this instance.
        /// </summary>
        /// <value>
        /// The <see cref="ObjectMetaInfo"/> or NULL if the meta information for this instance can't be
        /// found.
        /// </value>
        protected ObjectMetaInfo InternalObjectMetaInfo
        {
            get
            {
                // Only a registry result is cached; a value from IObjectMetaInfoAccessor is
                // fetched again on every call, and a null from the registry is stored as null and
                // so retried next time.
                if (m_CachedObjectMetaInfo != null)
                    return m_CachedObjectMetaInfo;

                // Check to see if we have an overridden version. If not, we just use the registry.

                if (this is IObjectMetaInfoAccessor metaInfoAccessor)
                    return metaInfoAccessor.ObjectMetaInfo;

                return m_CachedObjectMetaInfo = ObjectMetaInfoRegistry.Get(this);
            }
        }

        /// <summary>
        /// Gets the name of the object within the object repository.
        /// </summary>
        /// <remarks>
        /// This become the key (in RODBMS terms) within the object repository.
        /// </remarks>
        public string ObjectName { get; set; } = string.Empty;

        #region IObjectAccessor implementation

        public virtual bool HasPropertyValue(string propertyName)
        {
            // False both when the name has no metadata and when the bag has no entry for its code.
            return IsSet(propertyName);
        }

        public virtual bool HasPropertyValue(ushort propertyCode)
        {
            return IsSet(propertyCode);
        }
        /// <summary>
        /// Unknown names are ignored silently rather than throwing.
        /// </summary>
        public void ResetPropertyValue(string propertyName)
        {
            if (TryGetPropertyMetaInfo(propertyName, out PropertyMetaInfo pa))
                ResetPropertyValue(pa);
        }
        public void ResetPropertyValue(ushort propertyCode)
        {
            if (TryGetPropertyMetaInfo(propertyCode, out PropertyMetaInfo pa))
                ResetPropertyValue(pa);
        }
        /// <summary>
        /// Convert.ToUInt16 throws OverflowException for codes outside 0 to 65535, for example a
        /// negative enum value.
        /// </summary>
        public void ResetPropertyValue<T>(T propertyCode)
            where T : IConvertible
        {
            ResetPropertyValue(Convert.ToUInt16(propertyCode));
        }



        /// <summary>
        /// Explicit interface member that routes to the virtual hook so derived classes can change
        /// resolution.
        /// </summary>
        InvokeHelperBase IObjectAccessor.ResolveInvokeHelper(string name)
        {
            return InternalResolveInvokeHelper(name);
        }

        protected virtual InvokeHelperBase InternalResolveInvokeHelper(string name)
        {
            // Returns null when the metadata has no invoke helper of that name.
            return InternalObjectMetaInfo.TryResolveInvokeHelper(name, out var invoke) ? invoke : null;
        }

        public virtual bool TryGetPropertyValue(string propertyName, int[] index, out object propertyValue)
        {
            // Returns true even when the lookup fails; callers must check propertyValue for null.
            propertyValue = GetPropertyValue(propertyName, index);
            return true;
        }

        public virtual object GetPropertyValue(string propertyName, int[] index)
        {
            // Reads through ObjectMetaInfo.TryGetProperty rather than directly from the bag; a
            // failed lookup yields null.
            if (!ObjectMetaInfo.TryGetProperty(this, propertyName, out object propertyValue)) return null;

            // Each index steps one level deeper into an object[] or Collection. Example: index {2,
            // 0} takes element 2 of an array and then item 0 of the Collection stored there. An
            // empty index returns the property value itself, and a level that is neither type, or
            // an index at or past its length, yields null.
            foreach (int indexItem in index)
                switch (propertyValue)
                {
                    case object[] array when indexItem < array.Length:
                        propertyValue = array[indexItem];
                        break;
                    case Collection collection when collection.Count > indexItem:
                        propertyValue = collection[indexItem];
                        break;
                    default:
                        return null;
                }

            return propertyValue;
        }

        public virtual void SetPropertyValue(string propertyName, int[] indexes, object value)
        {
            // Only properties that already have a bag entry can be set this way; an unknown name
            // or a missing entry returns without any change or notification.
            if (!TryGetPropertyMetaInfo(propertyName, out var propertyMetaInfo)) return;

            var property = PropertyBag.Find((ushort)propertyMetaInfo.PropertyCode);
            if (property == null) return;

            SetProperty(property, value, indexes);

            // Flagged and announced after SetProperty returns, whether or not the indexed path
            // matched an array or collection.
            property.HasChanged = true;

            OnPropertyChanged(propertyName);
        }

        #endregion

        #region Indexer

        protected object this[string propertyName]
        {
            get
            {
                // GetPropertyMetaInfo throws ArgumentException for an unknown name, so unknown
                // keys fail before the null check.
                var propertyMetaInfo = GetPropertyMetaInfo(propertyName);

                if (propertyMetaInfo == null)
                    throw new ArgumentException("key");

                // Falls back to the metadata default, passed through ConvertValue, when the bag
                // has no entry.
                return TryGetPropertyValue(propertyMetaInfo, out object propertyValue)
                    ? propertyValue
                    : GetDefaultValue(propertyMetaInfo);
            }

            set
            {
                var propertyMetaInfo = GetPropertyMetaInfo(propertyName);
                // Goes through the virtual SetPropertyValue overload, so derived classes can
                // intercept indexer writes.
                SetPropertyValue(propertyMetaInfo, value);
            }
        }

        /// <summary>
        /// Unlike the one-argument indexer, a missing value returns the caller's default
        /// unconverted instead of the metadata default.
        /// </summary>
        protected object this[string propertyName, object defaultValue]
        {
            get
            {
                var propertyMetaInfo = GetPropertyMetaInfo(propertyName);

                return TryGetPropertyValue(propertyMetaInfo, out object propertyValue)
                    ? propertyValue
                    : defaultValue;
            }
        }

        protected object this[string propertyName, int[] index]
        {
            // Indexed access delegates to the public path-walking get and set methods.
            get { return GetPropertyValue(propertyName, index); }
            set { SetPropertyValue(propertyName, index, value); }
        }

        #endregion

        #region Implementation of IObjectAccessor

        /// <summary>
        /// Returns null at this level; derived classes override it.
        /// </summary>
        public virtual object Parent => null;

        /// <summary>
        /// Determines if the specified property has a value for this instance of an object.
        /// </summary>
        /// <param name="propertyName">The name of the property under interrogation.</param>
        /// <returns>
        /// <c>true</c> if the property has a value; <c>false</c> otherwise.
        /// </returns>
        public bool IsSet(string propertyName)
        {
            // Resolves the name to its code first, so an unknown name returns false rather than
            // throwing.
            return TryGetPropertyMetaInfo(propertyName, out PropertyMetaInfo propertyMetaInfo) &&
                IsSet((ushort)propertyMetaInfo.PropertyCode);
        }

        public void Remove(string propertyName)
        {
            // Has the same effect as ResetPropertyValue: the bag entry is dropped, so later reads
            // fall back to defaults.
            if (TryGetPropertyMetaInfo(propertyName, out PropertyMetaInfo propertyMetaInfo))
                ResetPropertyValue(propertyMetaInfo);
        }

        public void Remove(ushort propertyCode)
        {
            if (TryGetPropertyMetaInfo(propertyCode, out PropertyMetaInfo propertyMetaInfo))
                ResetPropertyValue(propertyMetaInfo);
        }

        public bool IsSet<T>(T propertyCode)
            where T : IConvertible
        {
            return IsSet(Convert.ToUInt16(propertyCode));
        }

        public void Remove<T>(T propertyCode)
            where T : IConvertible
        {
            Remove(Convert.ToUInt16(propertyCode));
        }

        /// <summary>
        /// Executes a method on this instance.
        /// </summary>
        /// <param name="methodName">Name of the method to execute.</param>
        /// <param name="args">Arguments to the method.</param>
        public object ExecuteMethod(string methodName, params object[] args)
        {
            // Type.GetMethod finds only public methods by name; a missing method returns null
            // through the null-conditional call, and overloaded names make GetMethod throw
            // AmbiguousMatchException.
            return GetType()
                .GetMethod(methodName)
                ?.Invoke(this, args);
        }

        /// <summary>
        /// Returns null here; a derived class overrides it to expose named child objects.
        /// </summary>
        public virtual object FindMemberObject(string name) { return null; }

        #endregion

        protected virtual bool TryGetPropertyValue(string propertyName, out object outValue)
        {
            // VALIDATE: That the requested property is defined for the object type/class.

            if (TryGetPropertyMetaInfo(propertyName, out PropertyMetaInfo pa))
                return TryGetPropertyValue(pa, out outValue);

            // Unknown names report failure with a null value instead of throwing.
            outValue = null;
            return false;
        }

        protected virtual bool TryGetPropertyValue(PropertyMetaInfo propertyMetaInfo, out object outValue)
        {
            // A bag entry counts as present even if its stored value is null; the raw value is
            // then converted to the property's declared type.
            if (TryGetValue((ushort)propertyMetaInfo.PropertyCode, out outValue))
            {
                outValue = ConvertValue(propertyMetaInfo, outValue);
                return true;
            }

            return false;
        }

        protected void SetPropertyValue(string propertyName, object value)
        {
            // An unknown name throws InvalidOperationException here, whereas the indexer getter
            // throws ArgumentException.
            var propertyMetaInfo = ValidateShouldWriteToPropertyBag(propertyName);

            SetPropertyValue(propertyMetaInfo, value);
        }

        /// <summary>
        /// Virtual hook through which every name-based and indexer write passes before reaching
        /// SetValue.
        /// </summary>
        protected virtual void SetPropertyValue(PropertyMetaInfo propertyMetaInfo, object value)
        {
            // Store the 'custom' property value in the bag.

            SetValue(propertyMetaInfo, value);
        }

        /// <summary>
        /// Accepts string names, ushort or int codes and IConvertible enums. Any other type,
        /// including a null string, which fails the string test and is not an enum, throws
        /// ArgumentException. A missing object or property entry is traced and reported as false.
        /// </summary>
        protected bool TryGetPropertyMetaInfo<TPropertyIDType>(TPropertyIDType propertyID, out PropertyMetaInfo propertyMetaInfo)
        {
            propertyMetaInfo = null;

            // VALIDATION: That we actually know something about this object.

            var objectMetaInfo = InternalObjectMetaInfo;
            if (objectMetaInfo == null)
            {
                Trace.WriteLine("ObjectMetaInfo not found: Unknown object type.");
                return false;
            }

            // PropertyID can be: ushort, int, string, or an enum...

            if (propertyID is string)
                propertyMetaInfo = objectMetaInfo.Properties.Find(Convert.ToString(propertyID));

            else if ((propertyID is ushort) || (propertyID is int) ||
                (typeof(TPropertyIDType).IsEnum && typeof(IConvertible).IsAssignableFrom(typeof(TPropertyIDType))))
            {
                // Numeric and enum IDs are widened to int for the lookup; for example, an enum
                // member with value 5 searches for code 5.
                propertyMetaInfo = objectMetaInfo.Properties.Find(Convert.ToInt32(propertyID));
            }

            else
                throw new ArgumentException("The 'propertyID' was an unexpected type '" + typeof(TPropertyIDType).Name + "'.");

            // VALIDATION: That the requested property is defined for the object type/class.

            if (propertyMetaInfo == null)
            {
                // Writes the class, control type and requested ID to the trace output to help
                // diagnose a missing property definition.
                Trace.WriteLine($"Property not found: Object class {objectMetaInfo.ObjectClass}, Control Type {objectMetaInfo.ControlType}, Property Code = {propertyID}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Throwing variant used by the indexers: an ID with no metadata throws ArgumentException
        /// naming the ID and the runtime type.
        /// </summary>
        PropertyMetaInfo GetPropertyMetaInfo<TPropertyIDType>(TPropertyIDType propertyID)
        {
            if (!TryGetPropertyMetaInfo(propertyID, out var propertyMetaInfo))
                throw new ArgumentException(string.Format("Property '{0}' does not exist for object type '{1}'.", propertyID, GetType().Name));

            return propertyMetaInfo;
        }

        /// <summary>
        /// First tries the generic Value converter against the declared property type. If that
        /// fails, a Value wrapper is unwrapped to a plain object and the object type performs a
        /// per-property conversion by name.
        /// </summary>
        protected object ConvertValue(PropertyMetaInfo propertyMetaInfo, object value)
        {
            if (Value.Converter.TryConvert(value, propertyMetaInfo.PropertyType, out var convertedValue))
                return convertedValue;

            var objectMetaInfo = InternalObjectMetaInfo;

            object input;
            if (value is Value nlv)
                input = Value.Converter.ToObject(nlv);
            else
                input = value;
            return objectMetaInfo.ObjectType.GetConvertedValue(propertyMetaInfo.Name, input);
        }

        protected object GetDefaultValue(PropertyMetaInfo propertyMetaInfo)
        {
            // Combines the code-based default lookup with conversion so callers receive the
            // declared type.
            return ConvertValue(propertyMetaInfo, GetDefaultValue((ushort)propertyMetaInfo.PropertyCode));
        }

        /// <summary>
        /// Override point for derived classes: receives the metadata default, or null, and returns
        /// the value to use.
        /// </summary>
        protected virtual object GetDefaultValue(ushort propertyCode, object value)
        {
            return value;
        }

        protected object GetDefaultValue(ushort propertyCode)
        {
            // An unknown code still goes through the hook, with null, so derived classes can
            // supply defaults for codes that have no metadata.
            if (!TryGetPropertyMetaInfo(propertyCode, out var pa))
                return GetDefaultValue(propertyCode, (object)null);

            object val = null;
            if (pa.DefaultValue != null)
                val = pa.DefaultValue;

            return GetDefaultValue(propertyCode, val);
        }

        protected object GetDefaultValue<T>(T propertyCode)
            where T : IConvertible
        {
            return GetDefaultValue(Convert.ToUInt16(propertyCode));
        }

        // Typed accessors

        protected LookColor GetColor(ushort propertyCode, LookColor color)
        {
            // Direct casts like this throw InvalidCastException when the converted value is a
            // different type; the Boolean, Short and Long getters use Convert.ChangeType instead,
            // so numeric differences are absorbed.
            return (LookColor)GetValue(propertyCode, color);
        }

        protected bool GetBoolean(ushort propertyCode, bool bDefault)
        {
            // Convert.ChangeType lets a stored value of another convertible type, such as an int
            // 1, come back as true.
            return (bool)Convert.ChangeType(GetValue(propertyCode, bDefault), typeof(bool));
        }

        protected short GetShort(ushort propertyCode, short sDefault)
        {
            return (short)Convert.ChangeType(GetValue(propertyCode, sDefault), typeof(short));
        }

        protected int GetLong(ushort propertyCode, int lDefault)
        {
            return (int)Convert.ChangeType(GetValue(propertyCode, lDefault), typeof(int));
        }

        protected string GetText(ushort propertyCode, string strDefault)
        {
            return (string)GetValue(propertyCode, strDefault);
        }

        protected byte[] GetPointer(ushort propertyCode, byte[] defaultBytes)
        {
            return (byte[])GetValue(propertyCode, defaultBytes);
        }

        /// <summary>
        /// Returns the caller's default unconverted when the bag has no entry; the metadata default
        /// is not consulted here.
        /// </summary>
        protected object GetValue(ushort propertyCode, object defaultValue)
        {
            // VALIDATE: That this instance of the object has the requested property.

            if (TryGetValue(propertyCode, out object outValue))
            {
                // A bag entry whose code has no metadata is treated as inconsistent state and
                // throws.
                if (!TryGetPropertyMetaInfo(propertyCode, out var pa))
                    throw new InvalidOperationException(string.Format("Object does not defined property with code {0}.", propertyCode));

                return ConvertValue(pa, outValue);
            }

            return defaultValue;
        }

        protected LookColor GetColor<T>(T propertyCode, LookColor defaultValue)
            where T : IConvertible
        {
            return GetColor(Convert.ToUInt16(propertyCode), defaultValue);
        }

        protected bool GetBoolean<T>(T propertyCode, bool defaultValue)
            where T : IConvertible
        {
            return GetBoolean(Convert.ToUInt16(propertyCode), defaultValue);
        }

        protected short GetShort<T>(T propertyCode, short defaultValue)
            where T : IConvertible
        {
            return GetShort(Convert.ToUInt16(propertyCode), defaultValue);
        }

        protected int GetLong<T>(T propertyCode, int defaultValue)
            where T : IConvertible
        {
            return GetLong(Convert.ToUInt16(propertyCode), defaultValue);
        }

        protected string GetText<T>(T propertyCode, string defaultValue)
            where T : IConvertible
        {
            return GetText(Convert.ToUInt16(propertyCode), defaultValue);
        }

        protected byte[] GetPointer<T>(T propertyCode, byte[] defaultValue)
            where T : IConvertible
        {
            return GetPointer(Convert.ToUInt16(propertyCode), defaultValue);
        }

        protected object GetValue<T>(T propertyCode, object defaultValue)
            where T : IConvertible
        {
            return GetValue(Convert.ToUInt16(propertyCode), defaultValue);
        }

        /// <summary>
        /// Presence is judged by whether the bag has an entry, not by whether its value is
        /// non-null.
        /// </summary>
        bool TryGetValue(ushort propertyCode, out object outValue)
        {
            var p = PropertyBag.Find(propertyCode);

            if (p == null)
            {
                outValue = null;
                return false;
            }

            outValue = p.Value;
            return true;
        }

        /// <summary>
        /// Defers to the bag's own notion of being set; derived classes may override it.
        /// </summary>
        protected virtual bool IsSet(ushort propertyCode)
        {
            return PropertyBag.IsSet(propertyCode);
        }

        // Typed mutators (for derived classes to use)

        protected void SetBoolean(ushort propertyCode, bool bValue)
        {
            // The typed setters validate the code against metadata and then share the conversion
            // and change-tracking logic in SetValue.
            SetValue(propertyCode, PropertyTypeCode.Boolean, bValue);
        }

        protected void SetShort(ushort propertyCode, short sValue)
        {
            SetValue(propertyCode, PropertyTypeCode.Short, sValue);
        }

        protected void SetLong(ushort propertyCode, int lValue)
        {
            SetValue(propertyCode, PropertyTypeCode.Long, lValue);
        }

        protected void SetColor(ushort propertyCode, LookColor color)
        {
            SetValue(propertyCode, PropertyTypeCode.Color, color);
        }

        protected void SetText(ushort propertyCode, string sValue)
        {
            SetValue(propertyCode, PropertyTypeCode.Text, sValue);
        }

        protected void SetPointer(ushort propertyCode, byte[] bytes)
        {
            SetValue(propertyCode, PropertyTypeCode.Pointer, bytes);
        }

        /// <summary>
        /// Unknown codes throw InvalidOperationException before anything is stored.
        /// </summary>
        protected void SetValue(ushort propertyCode, PropertyTypeCode propertyTypeCode, object value)
        {
            // VALIDATE: That the requested property is defined for this object type.

            var propertyMetaInfo = ValidateShouldWriteToPropertyBag(propertyCode);

            // Store the 'custom' property value in the bag.

            SetValue(propertyMetaInfo, value);
        }

        /// <summary>
        /// Rejects values that Value.Converter can't convert to the metadata's type code, leaving
        /// the bag unchanged.
        /// </summary>
        protected void SetValue(PropertyMetaInfo propMetaInfo, object value)
        {
            // VALIDATE: That the value can be converted to the property's type.

            if (!Value.Converter.TryConvert(value, propMetaInfo.PropertyTypeCode, out var convertedValue))
                throw new InvalidOperationException("Property '" + propMetaInfo.Name +
                    "' is a different type to that specified and cannot be written to the property bag.");

            // VALIDATE: If the property already exists, that its value is actually different.

            var p = PropertyBag.Find((ushort)propMetaInfo.PropertyCode);
            // A first write adds the entry, flags it as changed and always raises a change
            // notification.
            if (p == null)
            {
                p = PropertyBag.Add(propMetaInfo, convertedValue);
                p.HasChanged = true;

                OnPropertyChanged(propMetaInfo.Name);
                return;
            }

            // The comparison uses the incoming value before conversion against the stored value;
            // only a difference triggers the update, the changed flag and the notification.
            if (!Equals(p.Value, value))
            {
                p.SetValue(propMetaInfo.PropertyTypeCode, convertedValue);
                p.HasChanged = true;

                OnPropertyChanged(propMetaInfo.Name);
            }
        }

        protected void SetColor<T>(T propertyCode, LookColor value)
            where T : IConvertible
        {
            SetColor(Convert.ToUInt16(propertyCode), value);
        }

        protected void SetBoolean<T>(T propertyCode, bool value)
            where T : IConvertible
        {
            SetBoolean(Convert.ToUInt16(propertyCode), value);
        }

        protected void SetShort<T>(T propertyCode, short value)
            where T : IConvertible
        {
            SetShort(Convert.ToUInt16(propertyCode), value);
        }

        protected void SetLong<T>(T propertyCode, int value)
            where T : IConvertible
        {
            SetLong(Convert.ToUInt16(propertyCode), value);
        }

        protected void SetText<T>(T propertyCode, string value)
            where T : IConvertible
        {
            SetText(Convert.ToUInt16(propertyCode), value);
        }

        protected void SetPointer<T>(T propertyCode, byte[] value)
            where T : IConvertible
        {
            SetPointer(Convert.ToUInt16(propertyCode), value);
        }

        protected void SetValue<T>(T propertyCode, PropertyTypeCode propertyTypeCode, object value)
            where T : IConvertible
        {
            SetValue(Convert.ToUInt16(propertyCode), propertyTypeCode, value);
        }

        protected virtual void ResetPropertyValue(PropertyMetaInfo propertyMetaInfo)
        {
            // Notifies only when an entry was actually removed; resetting an unset property is a
            // no-op.
            var s = PropertyBag.Find((ushort)propertyMetaInfo.PropertyCode);
            if (null != s)
            {
                PropertyBag.Remove((ushort)propertyMetaInfo.PropertyCode);
                OnPropertyChanged(propertyMetaInfo.Name);
            }
        }

        void SetProperty(Property pProperty, object obj, int[] pIndex)
        {
            // With no index path, the whole value is replaced using the property's own type code.
            if (pIndex == null || pIndex.Length == 0)
            {
                pProperty.SetValue(pProperty.PropertyTypeCode, obj);
                return;
            }

            // Both the new value and the current value are wrapped as Value instances so their
            // Type can be tested at each level.
            Value myswParam = Value.Converter.ToValue(obj);
            Value mysw = Value.Converter.ToValue(pProperty.Value);
            // Every index except the last descends one level, and the last index writes into the
            // container reached. Example: path {1, 3} on an array selects element 1 and then
            // assigns element 3 inside it. A level that is neither an array nor a collection stops
            // the walk without writing.
            for (int j = 0; j < pIndex.Length; j++)
            {
                if (mysw.Type == NLVT_ARRAY)
                {
                    var va = (VArray)mysw;
                    if (j < pIndex.Length - 1)
                        mysw = va[pIndex[j]];
                    else
                        va[pIndex[j]] = myswParam;
                }
                else if (mysw.Type == NLVT_COLLECTION)
                {
                    var clValue = (Collection)mysw;
                    if (j < pIndex.Length - 1)
                        mysw = Value.Converter.ToValue(clValue[pIndex[j]]);
                    else
                        clValue[pIndex[j]] = Value.Converter.ToObject(myswParam);
                }
                else
                    break;
            }
        }

        /// <summary>
        /// Shared guard for writes: it returns the metadata or throws InvalidOperationException
        /// naming the property ID.
        /// </summary>
        PropertyMetaInfo ValidateShouldWriteToPropertyBag<TPropertyIDType>(TPropertyIDType propertyID)
        {
            // VALIDATE: That the requested property is defined for this object type.

            if (!TryGetPropertyMetaInfo(propertyID, out var propertyMetaInfo))
                throw new InvalidOperationException($"Property '{propertyID}' has no meta-data and cannot be written to the property bag.");

            return propertyMetaInfo;
        }
    }
}
