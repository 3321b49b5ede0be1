using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ixrinia.Objects;

namespace ixrinia.Utilities.COM
{
    /// <summary>
    /// Wraps a live COM object (IDispatch with type information) and describes it as meta info:
    /// the properties, methods and events of the object's type library are added to the meta info
    /// of <see cref="MetaInfoType"/>. Derived classes decide how property and event entries are
    /// named and read or written. Works on Windows only (COM type information).
    /// </summary>
    public abstract class ComObjectWrapper : IComObjectWrapper
    {
        // Codes of dynamic entries, above every fixed property code (the highest is 32000): a
        // property's code comes from its DISPID, an event's from its DISPID in the event range.
        const int PropertyCodeBase = 0x8000;
        const int EventCodeBase = 0xC000;
        const int CodeRange = 0x4000;

        readonly Dictionary<string, string> m_ComNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        ObjectMetaInfo m_ObjectMetaInfo;

        protected ComObjectWrapper(object comObject)
        {
            ComObject = comObject ?? throw new ArgumentNullException(nameof(comObject));
        }

        public object ComObject { get; }

        /// <summary>
        /// The meta info of <see cref="MetaInfoType"/> with the COM object's members, built on
        /// first use (derived constructors have run by then).
        /// </summary>
        public ObjectMetaInfo ObjectMetaInfo
        {
            get
            {
                if (m_ObjectMetaInfo == null)
                {
                    var builder = new ObjectMetaInfo.Builder(MetaInfoType);
                    BuildObjectMetaInfo(ComObject, builder);
                    m_ObjectMetaInfo = builder.Build();
                }
                return m_ObjectMetaInfo;
            }
        }

        /// <summary>
        /// The type whose own meta info the COM members are added to.
        /// </summary>
        protected virtual Type MetaInfoType => GetType();

        protected virtual void BuildObjectMetaInfo(object comObject, ObjectMetaInfo.Builder objectMetaInfoBuilder)
        {
            var typeName = ComHelper.GetTypeName(comObject);
            if (!string.IsNullOrEmpty(typeName))
            {
                objectMetaInfoBuilder.DisplayName = typeName;
            }

            var fixedMetaInfo = new ObjectMetaInfo(MetaInfoType);
            var usedCodes = new HashSet<int>(fixedMetaInfo.Properties.Select(property => property.PropertyCode));
            var usedNames = new HashSet<string>(fixedMetaInfo.Properties.Select(property => property.Name), StringComparer.CurrentCultureIgnoreCase);
            var members = ComMemberInfo.GetMembers(comObject);

            // A property is listed once for its getter and once for its setter: one entry, read-only
            // when there is no setter. Indexed properties are not simple values and are left out.
            foreach (var group in members.Where(member => member.MemberType == ComMember.Property || member.MemberType == ComMember.Variable)
                                         .Where(member => !string.IsNullOrEmpty(member.Name))
                                         .GroupBy(member => member.Name, StringComparer.OrdinalIgnoreCase))
            {
                if (group.Any(member => member.IsIndexedProperty))
                    continue;
                var getter = group.FirstOrDefault(member => !member.IsSetter) ?? group.First();
                var attributes = CreateAttributes(getter, PropertyCodeBase, PropertyCategories.Misc, usedCodes);
                attributes.Add(new COMAttribute(getter.ComType, getter.DispId));
                if (getter.MemberType == ComMember.Property && !group.Any(member => member.IsSetter))
                {
                    attributes.Add(new ReadOnlyAttribute(true));
                }
                AddProperty(objectMetaInfoBuilder, CreatePropertiesPropertyMetaInfo(getter, attributes), getter.Name, usedNames);
            }

            foreach (var member in members.Where(member => member.MemberType == ComMember.Event && !string.IsNullOrEmpty(member.Name)))
            {
                var attributes = CreateAttributes(member, EventCodeBase, PropertyCategories.Events, usedCodes);
                AddProperty(objectMetaInfoBuilder, CreateEventPropertyMetaInfo(member, attributes), member.Name, usedNames);
            }

            foreach (var group in members.Where(member => member.MemberType == ComMember.Method && !string.IsNullOrEmpty(member.Name))
                                         .GroupBy(member => member.Name, StringComparer.OrdinalIgnoreCase))
            {
                if (fixedMetaInfo.Methods.Any(method => string.Compare(method.Name, group.Key, StringComparison.OrdinalIgnoreCase) == 0))
                    continue;
                var methods = group.Select(member => (MethodInfo)new ComObjectMethodInfo(member, comObject)).ToArray();
                objectMetaInfoBuilder.AddMethod(new MethodMetaInfo(methods));
            }
        }

        /// <summary>
        /// The meta info of a COM property; reads and writes should go through
        /// <see cref="GetComPropertyValueBase"/> and <see cref="SetComPropertyValueBase"/>.
        /// </summary>
        protected abstract PropertyMetaInfo CreatePropertiesPropertyMetaInfo(ComMemberInfo member, List<Attribute> attributes);

        /// <summary>
        /// The meta info of a COM event.
        /// </summary>
        protected abstract PropertyMetaInfo CreateEventPropertyMetaInfo(ComMemberInfo member, List<Attribute> attributes);

        /// <summary>
        /// Reads the property named <paramref name="comPropertyName"/> from the COM object; an
        /// OLE_COLOR comes back as <see cref="LookColor"/>, a font as <see cref="ComStdFont"/>.
        /// </summary>
        public object GetComPropertyValueBase(PropertyMetaInfo propertyMetaInfo, string comPropertyName)
        {
            var value = InvokeComMember(comPropertyName, BindingFlags.GetProperty, null);
            if (value == null)
                return null;
            if (propertyMetaInfo.PropertyType == typeof(LookColor) && !(value is LookColor))
                return LookColor.FromCOLORREF(unchecked((uint)Convert.ToInt64(value, CultureInfo.InvariantCulture)));
            if (propertyMetaInfo.PropertyType == typeof(ComStdFont) && value is IFontDisp fontDisp)
                return new ComStdFont(fontDisp);
            return value;
        }

        /// <summary>
        /// Writes the COM property the meta info was made for. A font is edited in place through
        /// <see cref="ComStdFont"/>, so there is nothing to send for it.
        /// </summary>
        public void SetComPropertyValueBase(PropertyMetaInfo propertyMetaInfo, object value)
        {
            if (value == null || value is ComStdFont)
                return;

            var propertyType = propertyMetaInfo.PropertyType;
            if (propertyType == typeof(LookColor))
            {
                var color = value as LookColor;
                if (color == null && !LookColor.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out color))
                    throw new FormatException("'" + value + "' is not a colour.");
                value = unchecked((int)color.ToCOLORREF());
            }
            else if (!propertyType.IsInstanceOfType(value) && value is IConvertible && (propertyType.IsPrimitive || propertyType == typeof(string) || propertyType == typeof(decimal) || propertyType == typeof(DateTime)))
            {
                value = Convert.ChangeType(value, propertyType, CultureInfo.InvariantCulture);
            }

            if (!m_ComNames.TryGetValue(propertyMetaInfo.Name, out var comName))
                comName = propertyMetaInfo.Name;
            InvokeComMember(comName, BindingFlags.SetProperty, new[] { value });
        }

        object InvokeComMember(string name, BindingFlags bindingFlags, object[] arguments)
        {
            try
            {
                return ComObject.GetType().InvokeMember(name, bindingFlags, null, ComObject, arguments, CultureInfo.InvariantCulture);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        void AddProperty(ObjectMetaInfo.Builder builder, PropertyMetaInfo propertyMetaInfo, string comName, HashSet<string> usedNames)
        {
            // A name taken by a fixed member or an earlier entry would break the name index.
            if (propertyMetaInfo == null || !usedNames.Add(propertyMetaInfo.Name))
                return;
            m_ComNames[propertyMetaInfo.Name] = comName;
            builder.AddProperty(propertyMetaInfo);
        }

        static List<Attribute> CreateAttributes(ComMemberInfo member, int codeBase, string category, HashSet<int> usedCodes)
        {
            // The code is kept in the saved property bag, so it must stay the same for the same
            // control: derived from the DISPID, the next free one when two meet.
            var offset = member.DispId & (CodeRange - 1);
            while (!usedCodes.Add(codeBase + offset))
            {
                offset = (offset + 1) & (CodeRange - 1);
            }

            var attributes = new List<Attribute>
            {
                new PropertyCodeAttribute(codeBase + offset),
                new PropertyCategoryAttribute(category),
                new DescriptionAttribute(member.Description ?? string.Empty),
            };
            if (member.IsHidden)
            {
                attributes.Add(new BrowsableAttribute(false));
            }
            return attributes;
        }

        /// <summary>
        /// A COM method as the meta info calls it: invoked on the COM object by name, with the
        /// input parameters of the type library and attributes that can be read.
        /// </summary>
        sealed class ComObjectMethodInfo : ComMethodInfo
        {
            readonly Attribute[] m_Attributes;

            public ComObjectMethodInfo(ComMemberInfo member, object comObject)
                : base(member.Name, member.Type, member.ComType, comObject, null)
            {
                ComParameterInfos = (member.ComParameterInfos ?? new ComParameterInfo[0]).Where(parameter => parameter != null).ToArray();
                var attributes = new List<Attribute> { new DescriptionAttribute(member.Description ?? string.Empty) };
                if (member.IsHidden)
                {
                    attributes.Add(new BrowsableAttribute(false));
                }
                m_Attributes = attributes.ToArray();
            }

            public override object[] GetCustomAttributes(bool inherit) => GetCustomAttributes(typeof(Attribute), inherit);

            public override object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                // An array of the asked type, as reflection gives it (Attribute.GetCustomAttributes casts).
                var found = m_Attributes.Where(attributeType.IsInstanceOfType).ToArray();
                var result = (object[])Array.CreateInstance(attributeType, found.Length);
                Array.Copy(found, result, found.Length);
                return result;
            }

            public override bool IsDefined(Type attributeType, bool inherit) => m_Attributes.Any(attributeType.IsInstanceOfType);

            // MethodInfo.Invoke(obj, args) passes no binding flags; the late-bound call needs InvokeMethod.
            public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture) =>
                base.Invoke(obj, invokeAttr | BindingFlags.InvokeMethod, binder, parameters, culture);
        }
    }
}
