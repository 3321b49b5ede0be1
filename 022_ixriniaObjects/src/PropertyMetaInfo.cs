/*
 * Describes coded object properties for the component-model property system. PropertyMetaInfo
 * wraps another PropertyDescriptor and takes its settings (code, type code, default, read-only,
 * browsable and others) from attributes, where an attribute passed in replaces any inherited
 * attribute of the same type. Reads and writes go first to optional delegates. For objects not of
 * the wrapped component type they then go to a public property of the same name. Otherwise they go
 * to the wrapped descriptor, with values converted to the property type on the way.
 * DynamicPropertyDescriptor is an inert read-only descriptor, and AttributeComparer matches
 * attributes by type only.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace ixrinia.Objects
{
    /// <summary>
    /// Holds only a name, a type and attributes: GetValue always returns null and SetValue ignores
    /// the call, so real access comes from PropertyMetaInfo's delegates or its lookup by name.
    /// </summary>
    internal class DynamicPropertyDescriptor : PropertyDescriptor
    {
        public DynamicPropertyDescriptor(string name, Type propertyType, Int32 propertyCode)
            : base(name, new Attribute[1] { new PropertyCodeAttribute(propertyCode) })
        {
            // The component type is the descriptor's own class, so PropertyMetaInfo.GetValue and
            // SetValue on an ordinary object take the lookup-by-name path.
            ComponentType = GetType();
            this.PropertyType = propertyType;
        }

        public DynamicPropertyDescriptor(string name, Type propertyType, Int32 propertyCode, PropertyTypeCode typeCode)
            : base(name, new Attribute[2] { new PropertyCodeAttribute(propertyCode), new PropertyTypeCodeAttribute(typeCode) })
        {
            ComponentType = GetType();
            this.PropertyType = propertyType;
        }

        public DynamicPropertyDescriptor(string name, Type propertyType, Attribute[] attributes)
            : base(name, attributes)
        {
            ComponentType = GetType();
            this.PropertyType = propertyType;
        }

        public override Type ComponentType { get; }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override Type PropertyType { get; }

        public override bool CanResetValue(object _object)
        {
            return false;
        }

        public override object GetValue(object _object)
        {
            return null;
        }

        public override void ResetValue(object _object)
        {
            // Nothing really to reset here
        }

        public override void SetValue(object _object, object value)
        {
        }

        public override bool ShouldSerializeValue(object _object)
        {
            return false;
        }
    }

    /// <summary>
    /// Treats two attributes as the same when they have the same runtime type, whatever their
    /// values, so merges replace attributes by kind; a null never equals anything, not even another
    /// null.
    /// </summary>
    internal class AttributeComparer : IEqualityComparer<Attribute>
    {
        public bool Equals(Attribute a1, Attribute a2)
        {   return (a1 != null && a2 != null && a1.GetType() == a2.GetType());
        }

        public int GetHashCode(Attribute attribute)
        {   return attribute.GetType().GetHashCode();
        }
    }

    [DebuggerDisplay("PropertyMetaInfo(Name: {Name} PropertyCode: {PropertyCode} PropertyType: {PropertyType})")]
    public class PropertyMetaInfo : PropertyDescriptor
    {
        private PropertyDescriptor m_Descriptor;
        private PropertyInfo m_AggregatePropertyInfo;
        private readonly GetValueDelegate m_GetValueDelegate;
        private readonly SetValueDelegate m_SetValueDelegate;
        private bool m_ReadOnly;
        private bool m_Browsable;

        private static IEnumerable<Attribute> MergeAttributeCollections(PropertyDescriptor descriptor, Attribute[] attributeOverrides)
        {
            var attributesPlus = new List<Attribute>(descriptor.Attributes.Cast<Attribute>().Select(a => a));
            var attributeOverridesList = new List<Attribute>(attributeOverrides);
            // Attributes from the descriptor whose type also appears among the overrides are
            // dropped, and the overrides are appended. For example, ReadOnly(true) and
            // Browsable(true) merged with the override ReadOnly(false) give Browsable(true) and
            // ReadOnly(false). The comparer-based Union also keeps only the first of several
            // overrides of one type.
            return attributesPlus.Where(attribute => !attributeOverridesList.Contains(attribute, new AttributeComparer())).Union(attributeOverridesList, new AttributeComparer());
        }

        private void Initialise(PropertyDescriptor descriptor)
        {
            Initialise(descriptor, descriptor.Attributes.Cast<Attribute>().Select(attribute => attribute));
        }

        private void Initialise(PropertyDescriptor descriptor, IEnumerable<Attribute> attributes)
        {
            m_Descriptor = descriptor;
            m_ReadOnly = false;
            // Starts from the base descriptor's browsable state; a Browsable attribute seen by
            // CheckAttributes can then override it.
            m_Browsable = base.IsBrowsable;
            // The default type code derived from the property's type is set before the attributes
            // are read, so a PropertyTypeCode attribute can replace it.
            PropertyTypeCode = PropertyTypeCodeHelper.DefaultPropertyTypeCode(descriptor.PropertyType);
            CheckAttributes(attributes);

            // A browsable property must end up with a nonzero code; a non-browsable one may keep
            // code 0.
            if (IsBrowsable && PropertyCode == 0)
            {
                throw new InvalidOperationException("No [PropertyCode] attribute on " + descriptor.ComponentType.Name + "." + descriptor.Name);
            }
            // Throws when the display name differs from the name but equals the name of the
            // property's type.
            if (DisplayName != Name && DisplayName == PropertyType.Name)
            {
                throw new Exception("We probably have a [DisplayName] attribute on the property's type class.");
            }
        }

        public PropertyMetaInfo(PropertyDescriptor descriptor)
            : base(descriptor)
        {
            Initialise(descriptor);
        }

        public PropertyMetaInfo(PropertyDescriptor descriptor, Attribute[] attributes)
            : base(descriptor, MergeAttributeCollections(descriptor, attributes).ToArray())
        {
            Initialise(descriptor, MergeAttributeCollections(descriptor, attributes));
        }

        /// <summary>
        /// Typed as Object, so ConvertToPropertyType passes every non-null value through unchanged.
        /// </summary>
        public PropertyMetaInfo(string name, Attribute[] attributes)
            : this(new DynamicPropertyDescriptor(name, typeof(Object), attributes))
        {
        }

        public PropertyMetaInfo(string name, Type propertyType, Attribute[] attributes, GetValueDelegate getValueDelegate = null, SetValueDelegate setValueDelegate = null)
            : this(new DynamicPropertyDescriptor(name, propertyType, attributes))
        {
            // The delegates are stored after Initialise has run; from then on they take over
            // GetValue and SetValue.
            m_GetValueDelegate = getValueDelegate;
            m_SetValueDelegate = setValueDelegate;
        }

        public PropertyMetaInfo(PropertyMetaInfo original, params Attribute[] attributes)
            : base(original, MergeAttributeCollections(original, attributes).ToArray())
        {
            // Wrapping the original makes ComponentType and PropertyType follow it. Its settings
            // are copied first, and the CheckAttributes call at the end then lets the extra
            // attributes overwrite them.
            m_Descriptor = original;
            m_AggregatePropertyInfo = original.m_AggregatePropertyInfo;
            m_ReadOnly = original.m_ReadOnly;
            m_Browsable = original.m_Browsable;
            m_GetValueDelegate = original.m_GetValueDelegate;
            m_SetValueDelegate = original.m_SetValueDelegate;

            this.PropertyCode = original.PropertyCode;
            this.PropertyTypeCode = original.PropertyTypeCode;
            this.PropertyEditorTypeName = original.PropertyEditorTypeName;
            this.DefaultValue = original.DefaultValue;
            this.IsAdvanced = original.IsAdvanced;
            this.IsNameParenthesized = original.IsNameParenthesized;
            this.IsRuntimeOnly = original.IsRuntimeOnly;
            this.IsSorted = original.IsSorted;
            this.DontSave = original.DontSave;
            this.RefreshProperties = original.RefreshProperties;

            CheckAttributes(Attributes.Cast<Attribute>().Select(attribute => attribute));
        }

        public override Type ComponentType
        {
            get { return m_Descriptor.ComponentType; }
        }

        public Object DefaultValue { get; private set; }

        public override bool IsBrowsable
        {
            get { return m_Browsable; }
        }

        public bool InspectorVisible
        {
            get
            {
                // Hidden when not browsable, when it carries the obsolete attribute, or when the
                // base descriptor reports it as design-time only.
                if (m_Browsable == false)
                {   return false;
                }
                if (Attributes[typeof(NewlookObsoleteAttribute)] is NewlookObsoleteAttribute)
                {   return false;
                }
                return(!DesignTimeOnly);
            }
        }

        public bool IsAdvanced { get; private set; }

        public bool IsDeprecated
        {
            get { return Attributes[typeof(NewlookDeprecatedAttribute)] is NewlookDeprecatedAttribute; }
        }

        public bool IsObsolete
        {
            get { return Attributes[typeof(NewlookObsoleteAttribute)] is NewlookObsoleteAttribute; }
        }

        public bool IsNameParenthesized { get; private set; }

        public override bool IsReadOnly
        {
            get { return m_ReadOnly; }
        }

        public bool IsRuntimeOnly { get; internal set; }

        public bool IsSorted { get; internal set; }

        public bool DontSave { get; internal set; }

        public bool RefreshProperties { get; internal set; }

        public int PropertyCode { get; private set; }

        public PropertyTypeCode PropertyTypeCode { get; private set; }

        public string PropertyEditorTypeName { get; private set; }

        public override Type PropertyType
        {
            get { return m_Descriptor.PropertyType; }
        }

        public override bool Equals(object obj)
        {
            PropertyMetaInfo that = obj as PropertyMetaInfo;
            // Equality uses the code alone, matching GetHashCode.
            return that != null && (that.PropertyCode == PropertyCode);
        }

        public override int GetHashCode()
        {
            return PropertyCode;
        }

        public override object GetValue(object obj)
        {
            // A get delegate takes precedence over every other route, but its result is still
            // converted.
            if (m_GetValueDelegate != null)
                return ConvertToPropertyType(m_GetValueDelegate(this, obj));
            if (m_Descriptor.ComponentType.IsInstanceOfType(obj) == false)
            {
                // Objects not of the wrapped component type are read through a public property of
                // the same name on their runtime type. The PropertyInfo is cached in a field and
                // looked up again only when an object of a different runtime type comes in.
                if (null == m_AggregatePropertyInfo || m_AggregatePropertyInfo.ReflectedType != obj.GetType())
                {
                    m_AggregatePropertyInfo = obj.GetType().GetProperty(Name);
                }
                if (null != m_AggregatePropertyInfo)
                {   return ConvertToPropertyType(m_AggregatePropertyInfo.GetValue(obj, null));
                }
            }
            // Also reached when the foreign object has no property of that name.
            return ConvertToPropertyType(m_Descriptor.GetValue(obj));
        }

        public override void SetValue(object obj, object value)
        {
            if (m_SetValueDelegate != null)
            {   m_SetValueDelegate(this, obj, value);
                return;
            }
            // Conversion here rethrows failures, so a value that cannot become the property type
            // makes the set fail instead of being written unconverted.
            value = ConvertToPropertyType(value, true);
            if (m_Descriptor.ComponentType.IsInstanceOfType(obj) == false)
            {
                if (null == m_AggregatePropertyInfo || m_AggregatePropertyInfo.ReflectedType != obj.GetType())
                {
                    m_AggregatePropertyInfo = obj.GetType().GetProperty(Name);
                }
                if (null != m_AggregatePropertyInfo)
                {
                    m_AggregatePropertyInfo.SetValue(obj, value, null);
                    return;
                }
            }
            m_Descriptor.SetValue(obj, value);
        }

        private object ConvertToPropertyType(object value, bool throwException = false)
        {
            Type propertyType = m_Descriptor.PropertyType;

            // Tries each route in turn: a value already of the type is returned, null stays null,
            // and empty or "(Null)" strings are kept as they are. Next come this descriptor's
            // converter from the value's type, the value type's converter to the property type or
            // its nullable underlying type, and Convert.ChangeType for IConvertible values. For
            // example, an int property given "42" gets 42 from its converter.
            if (value != null && propertyType.IsInstanceOfType(value))
                return value;

            try
            {
                if (value == null)
                    return null;
                string sValue = value as string;
                if (sValue != null && (string.IsNullOrEmpty(sValue) || string.Compare(sValue, "(Null)", StringComparison.OrdinalIgnoreCase) == 0))
                    return value;
                if (Converter != null && Converter.CanConvertFrom(value.GetType()))
                {
                    return Converter.ConvertFrom(value);
                }
                if (typeof(Object) != propertyType)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());
                    if (converter.CanConvertTo(propertyType))
                    {
                        return converter.ConvertTo(value, propertyType);
                    }
                    // For a Nullable<T> property the value is converted to T; for example, an int?
                    // property accepts a value convertible to int.
                    Type nullableType = Nullable.GetUnderlyingType(propertyType);
                    if (nullableType != null && converter.CanConvertTo(nullableType))
                    {
                        return converter.ConvertTo(value, nullableType);
                    }
                    if (value is IConvertible)
                    {
                        // Properties typed as IDispatch receive the value unconverted.
                        if (m_Descriptor.PropertyType == typeof(Utilities.COM.IDispatch))
                        {
                            return value;
                        }
                        return Convert.ChangeType(value, m_Descriptor.PropertyType);
                    }
                }
            }
            catch
            {   if (throwException)
                {   throw;
                }
            }
            // Also reached when no conversion route applies to the value.
            return value;
        }

        public override bool CanResetValue(object obj)
        {
            // No reset is possible without a default; the current value is read through GetValue,
            // so delegates and conversion apply before the comparison.
            if (this.DefaultValue == null)
            {   return false;
            }
            object value = GetValue(obj);
            if (this.DefaultValue.Equals(value))
            {   return false;
            }
            return true;
        }

        public override void ResetValue(object obj)
        {
            // A reset writes the default through SetValue, so the delegates and the lookup by
            // name apply.
            if (this.DefaultValue != null)
            {   SetValue(obj, this.DefaultValue);
            }
        }

        public override bool ShouldSerializeValue(object obj)
        {
            // For a wrapped DynamicPropertyDescriptor this is always false.
            return m_Descriptor.ShouldSerializeValue(obj);
        }

        private void CheckAttributes(IEnumerable<Attribute> attributes)
        {
            // Attributes are applied in sequence, so a later attribute of the same kind overwrites
            // the setting of an earlier one.
            foreach (Attribute attribute in attributes)
            {
                if (attribute is AdvancedAttribute)
                {
                    IsAdvanced = true;
                    continue;
                }
                else if (attribute is DefaultValueAttribute)
                {
                    DefaultValue = (attribute as DefaultValueAttribute).Value;
                    if (DefaultValue != null)
                    {
                        Type defaultType = DefaultValue.GetType();
                        // A default whose type differs from the property type is converted through
                        // the property's converter when it accepts that type, such as a string
                        // default for a numeric property.
                        if (defaultType != PropertyType && Converter != null && Converter.CanConvertFrom(defaultType))
                        {
                            DefaultValue = Converter.ConvertFrom(DefaultValue);
                        }
                    }
                    continue;
                }
                else if (attribute is DontSaveAttribute)
                {
                    DontSave = true;
                    continue;
                }
                else if (attribute is ParenthesizePropertyNameAttribute)
                {
                    IsNameParenthesized = (attribute as ParenthesizePropertyNameAttribute).NeedParenthesis;
                    continue;
                }
                else if (attribute is PropertyCodeAttribute)
                {
                    PropertyCode = (attribute as PropertyCodeAttribute).Code;
                    continue;
                }
                else if (attribute is PropertyEditorAttribute)
                {
                    PropertyEditorTypeName = (attribute as PropertyEditorAttribute).TypeName;
                    continue;
                }
                else if (attribute is PropertyTypeCodeAttribute)
                {
                    PropertyTypeCode = (attribute as PropertyTypeCodeAttribute).TypeCode;
                    continue;
                }
                else if (attribute is ReadOnlyAttribute)
                {
                    m_ReadOnly = (attribute as ReadOnlyAttribute).IsReadOnly;
                    continue;
                }
                else if (attribute is BrowsableAttribute)
                {
                    m_Browsable = (attribute as BrowsableAttribute).Browsable;
                    continue;
                }
                else if (attribute is RuntimeOnlyAttribute)
                {
                    IsRuntimeOnly = (attribute as RuntimeOnlyAttribute).IsRuntimeOnly;
                    // A runtime-only property is never saved; a false value leaves any earlier
                    // DontSave setting as it was.
                    if (IsRuntimeOnly)
                    {
                        DontSave = true;
                    }
                    continue;
                }
                else if (attribute is SortValuesAttribute)
                {
                    IsSorted = (attribute as SortValuesAttribute).IsSorted;
                    continue;
                }
                else if (attribute is RefreshPropertiesAttribute)
                {
                    // Only RefreshProperties.All counts; Repaint or None give false.
                    RefreshProperties = ((attribute as RefreshPropertiesAttribute).RefreshProperties == System.ComponentModel.RefreshProperties.All);
                }
            }
        }
    }
}
