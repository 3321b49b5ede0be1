/*
 * Models named, typed record data at run time. VElementDefinition holds one element's name, type
 * and subtype codes, dimensions, record type, by-reference flag, usage and optional fixed length.
 * VRecordDefinition is a named, ordered list of these, and VElement pairs a definition with a
 * Value built to fit it. VRecord holds one VElement per entry and serves them by position, by name
 * and, through IReflect, by member name. Each class's == compares structurally by calling the ==
 * of the parts below it. The rest declares interfaces and a delegate for invoking members and
 * writing property values by code, plus control sizing and control type enums.
 */
using System;
using System.Linq;

#pragma warning disable 0169 // "The field is never used" - disabled for metadata file

namespace ixrinia.Objects
{
    /// <summary>
    /// Pairs one element definition with its current Value. Every constructor except the copy
    /// constructor and the two taking a Value ends by calling Initialize, so the value starts as an
    /// empty value shaped by the definition's type code.
    /// </summary>
    public class VElement
    {
        /// <summary>
        /// The copy constructor shares this object rather than copying it, so two VElements can
        /// hold the same definition; VElementDefinition exposes only get-only properties.
        /// </summary>
        readonly VElementDefinition m_Definition;
        private Value m_Value;

        public VElementDefinition Definition => m_Definition;

        public VElement(string name, ValueType type)
        {
            m_Definition = new VElementDefinition(name, type);
            Initialize();
        }

        public VElement(string name, ValueType type, bool bByRef, int iUsage)
        {
            m_Definition = new VElementDefinition(name, type, bByRef, iUsage);
            Initialize();
        }

        /// <summary>
        /// Here the type comes last. A null iFixLen leaves the definition without a fixed length,
        /// so IsFixed is false and Length is 0.
        /// </summary>
        public VElement(string name, bool bByRef, int? iFixLen, int iUsage, ValueType type)
        {
            m_Definition = new VElementDefinition(name, bByRef, iFixLen, iUsage, type);
            Initialize();
        }
        /// <summary>
        /// Builds an array element: the definition's TypeInt becomes 12 and subType is stored as
        /// SubTypeInt, which Initialize then uses to shape the VArray.
        /// </summary>
        public VElement(string name, bool bByRef, int? iFixLen, int iUsage, Index dimensions, ValueType subType)
        {
            m_Definition = new VElementDefinition(name, bByRef, iFixLen, iUsage, dimensions, subType);
            Initialize();
        }
        /// <summary>
        /// The definition has an empty name, type code 0 and Usage 0, so Initialize falls to its
        /// default branch and builds a Value of (ValueType)0.
        /// </summary>
        public VElement()
        {
            m_Definition = new VElementDefinition();
            Initialize();
        }

        /// <summary>
        /// The definition is kept by reference and Initialize builds a fresh value from it. This is
        /// how VRecord(VRecordDefinition) gets one defaulted element per definition entry.
        /// </summary>
        public VElement(VElementDefinition definition)
        {
            m_Definition = definition;
            Initialize();
        }

        /// <summary>
        /// Shares a's definition object and takes its value from Value.DeepCopy of a's value;
        /// Initialize is not run.
        /// </summary>
        public VElement(VElement a)
        {
            m_Definition = a.m_Definition;
            m_Value = Value.DeepCopy(a.m_Value);
        }

        /// <summary>
        /// The definition's type comes from value.Type cast to ValueType. A Value whose Type is 12
        /// therefore yields a definition with TypeInt 12 but an empty Index of dimensions and no
        /// subtype.
        /// </summary>
        public VElement(string name, Value value) : this(name, value, (ValueType)value.Type)
        {
        }

        /// <summary>
        /// No Initialize runs, and the given value is stored as passed, not through the cloning
        /// Value setter. Only valueType goes into the definition, which keeps byRef false and Usage
        /// 1.
        /// </summary>
        public VElement(string name, Value value, ValueType valueType)
        {
            m_Definition = new VElementDefinition(name, valueType);
            m_Value = value;
        }

        #region IEquatable Members

        /// <summary>
        /// A shared reference or two nulls gives true, and a single null gives false. Otherwise the
        /// definitions must be equal under VElementDefinition's == and the values equal under
        /// Value's ==. The casts to object keep the null checks from recursing into this operator.
        /// </summary>
        public static bool operator ==(VElement v1, VElement v2)
        {
            if ((object)v1 == (object)v2)
                return true;
            
            if ((object)v1 == null) 
                return false;
            
            if ((object)v2 == null) 
                return false;
            
            if (v1.m_Definition != v2.m_Definition)
                return false;

            return v1.m_Value == v2.m_Value;
        }

        public static bool operator !=(VElement v1, VElement v2)
        {
            return !(v1 == v2);
        }

        #endregion

        public bool IsBlank => m_Value.IsBlank;

        public Value Value
        {
            get { return m_Value; }
            // The setter stores value.Clone() cast back to Value, not the passed object, while the
            // getter returns the stored instance itself. This is why VRecord.Set reads
            // element.Value back after assigning an empty array.
            set { m_Value = (Value)value.Clone(); }
        }

        public override bool Equals(object obj)
        {
            return obj is VElement && this == (VElement)obj;
        }

        public override int GetHashCode()
        {
            return m_Value.GetHashCode() ^ m_Definition.GetHashCode();
        }

        #region Implementation
        /// <summary>
        /// Chooses the starting value from the raw TypeInt, not from Type. A code of 8192 or more
        /// therefore reaches the default branch and is cast to ValueType as it stands rather than
        /// mapped to Custom.
        /// </summary>
        private void Initialize()
        {
            switch(m_Definition.TypeInt)
            {
                // Code 15 builds a VRecord. When UserType is set, that record gets one initialized
                // element per member definition; otherwise it is an empty record with an unnamed,
                // empty definition.
                case 15:
                {
                    m_Value = m_Definition.UserType != null ? new Value(new VRecord(m_Definition.UserType)) : new Value(new VRecord());
                    break;
                }
                case 9:
                {
                    m_Value = new Value(ValueType.String);
                    break;
                }
                case 14:
                {
                    m_Value = new Value(ValueType.WString);
                    break;
                }
                // Code 12 builds a VArray in one of three ways, checked in order. A subtype of 15
                // with a UserType gives an array of records of that definition. Otherwise,
                // non-empty Dimensions give an array of SubTypeInt items, passing Length, which is
                // 0 without a fixed length. Otherwise the result is an empty VArray. Example:
                // dimensions with two entries and subtype 9 take the second branch.
                case 12:
                {
                    if (m_Definition.SubTypeInt == 15
                        && m_Definition.UserType != null)
                    {
                        m_Value = new Value(new VArray(m_Definition.Dimensions.ToArray(), m_Definition.UserType));
                    }
                    else if (m_Definition.Dimensions != null &&
                             m_Definition.Dimensions.Count > 0)
                    {
                        m_Value = new Value(new VArray(m_Definition.Dimensions.ToArray(), m_Definition.SubTypeInt, m_Definition.Length));
                    }
                    else
                    {
                        m_Value = new Value(new VArray());
                    }
                    break;
                }
                default:
                {
                    m_Value = new Value((ValueType)m_Definition.TypeInt);
                    break;
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Describes one element of a record. It derives from FieldInfo so that VRecord can hand its
    /// element definitions to reflection callers through IReflect.GetFields; Name, FieldType and
    /// Attributes are answered from the stored values.
    /// </summary>
    public class VElementDefinition : System.Reflection.FieldInfo
    {
        /// <summary>
        /// Defaults to not by reference and Usage 1, with no fixed length, no subtype and an empty
        /// Index of dimensions.
        /// </summary>
        public VElementDefinition(string name, ValueType type) : this(name, type, false, 1)
        {
        }

        public VElementDefinition(string name, ValueType type, bool bByRef, int iUsage)
        {
            InternalName = name;
            TypeInt = (int)type;
            SubTypeInt = 0;
            UserType = null;
            IsByRef = bByRef;
            Usage = iUsage;
            Dimensions = new Index();
        }

        public VElementDefinition(string name, bool bByRef, int? iFixLen, int iUsage, ValueType type)
        {
            InternalName = name;
            TypeInt = (int) type;
            SubTypeInt = 0;
            UserType = null;
            IsByRef = bByRef;
            FixedLength = iFixLen;
            Usage = iUsage;
            Dimensions = new Index();
        }

        /// <summary>
        /// The chained constructor sets TypeInt from ValueType.Record, and this body then attaches
        /// the record definition. UserType has only a getter, so this assignment is allowed only
        /// inside a constructor.
        /// </summary>
        public VElementDefinition(string name, bool bByRef, int? iFixLen, int iUsage, VRecordDefinition userType)
            : this(name, bByRef, iFixLen, iUsage, ValueType.Record)
        {
            UserType = userType;
        }

        /// <summary>
        /// TypeInt is fixed at 12 whatever subType is. The dimensions are stored as given rather
        /// than replaced by an empty Index.
        /// </summary>
        public VElementDefinition(string name, bool bByRef, int? iFixLen, int iUsage, Index dimensions, ValueType subType)
        {
            InternalName = name;
            TypeInt = 12;
            SubTypeInt = (int)subType;
            UserType = null;
            IsByRef = bByRef;
            FixedLength = iFixLen;
            Usage = iUsage;
            Dimensions = dimensions;
        }

        /// <summary>
        /// Array of records: SubTypeInt comes from ValueType.Record and UserType from subType.
        /// </summary>
        public VElementDefinition(string name, bool bByRef, int? iFixLen, int iUsage, Index dimensions, 
                                  VRecordDefinition subType) 
            : this(name, bByRef, iFixLen, iUsage, dimensions, ValueType.Record)
        {
            UserType = subType;
        }

        /// <summary>
        /// Usage is 0 here, unlike the 1 that the (name, type) constructor supplies, and
        /// FixedLength stays null.
        /// </summary>
        public VElementDefinition()
        {
            InternalName = "";
            TypeInt = 0;
            SubTypeInt = 0;
            UserType = null;
            IsByRef = false;
            Usage = 0;
            Dimensions = new Index();
        }

        /// <summary>
        /// UserType goes through VRecordDefinition's ==, so record types compare by name and
        /// element definitions rather than by reference. Fixed length compares as IsFixed plus
        /// Length: a FixedLength of 0 and no fixed length both give Length 0 but differ in IsFixed,
        /// so the two are unequal.
        /// </summary>
        public static bool operator ==(VElementDefinition v1, VElementDefinition v2)
        {
            if ((object)v1 == (object)v2)
                return true;

            if (((object)v1 == null) || ((object)v2 == null))
                return false;

            return (v1.Name == v2.Name &&
                    v1.TypeInt == v2.TypeInt &&
                    v1.SubTypeInt == v2.SubTypeInt &&
                    v1.Dimensions == v2.Dimensions &&
                    v1.UserType == v2.UserType &&
                    v1.IsByRef == v2.IsByRef &&
                    v1.IsFixed == v2.IsFixed &&
                    v1.Length == v2.Length &&
                    v1.Usage == v2.Usage
                );
        }

        public static bool operator !=(VElementDefinition v1, VElementDefinition v2)
        {
            return !(v1 == v2);
        }

        private string InternalName { get; }

        /// <summary>
        /// Codes below 8192 are cast directly; anything from 8192 up reads as ValueType.Custom
        /// while TypeInt keeps the exact code. For example, TypeInt 8200 gives Type Custom.
        /// Negative codes are below 8192 and are cast as they are.
        /// </summary>
        public ValueType Type => TypeInt < 8192
            ? (ValueType)TypeInt
            : ValueType.Custom;

        public ValueType SubType => SubTypeInt < 8192
            ? (ValueType)SubTypeInt
            : ValueType.Custom;

        /// <summary>
        /// The raw code the constructors store; equality, hashing and VElement.Initialize all use
        /// this rather than Type.
        /// </summary>
        public int TypeInt { get; }

        public int SubTypeInt { get; }

        public Index Dimensions { get; }

        public VRecordDefinition UserType { get; }

        public bool IsByRef { get; }

        public int Usage { get; }

        /// <summary>
        /// Null means no fixed length; outside callers see it only through IsFixed and Length.
        /// </summary>
        private int? FixedLength { get; }

        public bool IsFixed => FixedLength.HasValue;

        /// <summary>
        /// Returns 0 when no fixed length is set, so callers must check IsFixed to tell a length
        /// fixed at 0 from no fixed length.
        /// </summary>
        public int Length => FixedLength.GetValueOrDefault();

        public override bool Equals(object obj)
        {
            return obj is VElementDefinition && this == (VElementDefinition)obj;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() ^
                   IsFixed.GetHashCode() ^
                   Length.GetHashCode() ^
                   Name.GetHashCode() ^
                   TypeInt.GetHashCode() ^
                   SubTypeInt.GetHashCode() ^
                   Dimensions.GetHashCode() ^
                   (UserType?.GetHashCode() ?? 0) ^
                   IsByRef.GetHashCode() ^
                   Usage.GetHashCode();
        }

        #region Overrides

        public override object[] GetCustomAttributes(bool inherit)
        {
            throw new NotImplementedException();
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            throw new NotImplementedException();
        }

        public override object GetValue(object obj)
        {
            throw new NotImplementedException();
        }

        public override void SetValue(object obj, object value, System.Reflection.BindingFlags invokeAttr,
                                      System.Reflection.Binder binder,
                                      System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        public override string Name => InternalName;

        public override Type DeclaringType => throw new NotImplementedException();

        public override Type ReflectedType => throw new NotImplementedException();

        /// <summary>
        /// Maps Type, which is collapsed to Custom for large codes, rather than TypeInt to a CLR
        /// type through Value.Converter.TypeOf.
        /// </summary>
        public override Type FieldType => Value.Converter.TypeOf(Type);

        public override System.Reflection.FieldAttributes Attributes => System.Reflection.FieldAttributes.Public;

        public override RuntimeFieldHandle FieldHandle => throw new NotImplementedException();

        /// <summary>
        /// Returns an empty array for any attribute type, so attribute lookups through this
        /// overload find nothing.
        /// </summary>
        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return Array.Empty<object>();
        }
    }

    /// <summary>
    /// A record value: a definition plus one VElement per entry, readable by position or name and
    /// writable by name through Set. It implements IReflect so reflection-style callers can list
    /// its fields as the element definitions and read element values through InvokeMember.
    /// </summary>
    public class VRecord : System.Collections.Generic.IEnumerable<VElement>, System.Reflection.IReflect
    {
        public string Name => Definition.Name;

        public VRecordDefinition Definition { get; }

        public int Count => m_Elements.Count;

        public VRecord()
        {
            Definition = new VRecordDefinition();
            m_Elements = new System.Collections.Generic.List<VElement>();
        }

        // This only copies the reference to the definition.
        public VRecord(VRecord vRecord)
        {
            Definition = vRecord.Definition;

            // Each element is copied with VElement's copy constructor and null slots stay null.
            // The new record therefore owns its element objects, and assigning an element's Value
            // in one record does not change the other record's element.
            var newElements = new System.Collections.Generic.List<VElement>(vRecord.m_Elements.Count);

            foreach(var vElement in vRecord.m_Elements)
            {
                newElements.Add(vElement == null ? null : new VElement(vElement));
            }

            m_Elements = newElements;
        }

        // This only copies the reference to the definition.
        public VRecord(VRecordDefinition definition)
        {
            Definition = definition;

            // Builds one element per definition entry through VElement(VElementDefinition), so
            // each starts with the empty value that Initialize gives its type; a null entry stays
            // null.
            var newElements = new System.Collections.Generic.List<VElement>(Definition.Count);

            foreach(var definitionElement in Definition)
            {
                newElements.Add(definitionElement == null ? null : new VElement(definitionElement));
            }

            m_Elements = newElements;
        }

        /// <summary>
        /// The definition is built from the elements' own definitions and has an empty name.
        /// Array.AsReadOnly wraps the array rather than copying it, so a caller that keeps the
        /// array and replaces an entry changes this record too.
        /// </summary>
        public VRecord(params VElement[] elements)
        {
            Definition = new VRecordDefinition(string.Empty, elements
                                                                 .Select(element => element.Definition)
                                                                 .ToArray());

            m_Elements = Array.AsReadOnly(elements);
        }

        /// <summary>
        /// Compares only Definition.Name, not the element definitions in Definition. The elements
        /// are then compared in order with VElement's ==, which checks each element's own
        /// definition and value. Two records with differently named definitions are therefore
        /// unequal even when every element matches.
        /// </summary>
        public static bool operator ==(VRecord v1, VRecord v2)
        {
            if ((object)v1 == (object)v2)
                return true;

            if ((object)v1 == null)
                return false;

            if ((object)v2 == null)
                return false;

            if (v1.Definition.Name != v2.Definition.Name)
                return false;

            if (v1.m_Elements.Count != v2.m_Elements.Count)
                return false;

            for (int i = 0; i < v1.m_Elements.Count; i++)
            {
                var element1 = v1[i];
                var element2 = v2[i];

                if (element1 != element2)
                    return false;
            }

            return true;
        }

        public static bool operator !=(VRecord v1, VRecord v2)
        {
            return !(v1 == v2);
        }

        /// <summary>
        /// Out of range, including negative, gives null rather than an exception, because Get uses
        /// ElementAtOrDefault.
        /// </summary>
        public VElement this[int index] => Get(index);

        /// <summary>
        /// Returns the first element whose definition name equals name, or null if there is none.
        /// With duplicate names, later elements are unreachable here and through Set.
        /// </summary>
        public VElement this[string name] => Get(name);

        public System.Collections.Generic.IEnumerator<VElement> GetEnumerator()
        {
            return m_Elements.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VRecord))
                return false;

            VRecord other = (VRecord)obj;

            return this == other;
        }

        /// <summary>
        /// Starts from Definition's hash, which VRecordDefinition computes from Name and Count, and
        /// XORs in each element's hash, with a null element counting as 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = Definition.GetHashCode();

            foreach (var element in m_Elements)
                hash ^= element?.GetHashCode() ?? 0;

            return hash;
        }

        private VElement Get(int iIndex)
        {
            return m_Elements.ElementAtOrDefault(iIndex);
        }

        private VElement Get(string elementName)
        {
            return m_Elements.FirstOrDefault(
                element => elementName == element.Definition.Name);
        }

        public bool Set(string elementName, Value value)
        {
            return Set(elementName, null, value);
        }

        /// <summary>
        /// Returns false only when no element has that name. A null or empty index replaces the
        /// whole value through the cloning setter. Otherwise the index walks nested arrays. For
        /// index [2, 5], the element's value becomes an empty VArray if its Type is not 12, slot 2
        /// of that array becomes an empty VArray if it is not one, and value is written to slot 5
        /// of it. Any non-array value met on the way is replaced.
        /// </summary>
        public bool Set(string elementName, Index pIndex, Value value)
        {
            var element = Get(elementName);

            if (element == null)
            {
                return false;
            }

            if (pIndex == null || pIndex.Count == 0)
            {
                element.Value = value;
                return true;
            }

            var myValue = element.Value;
            if (myValue.Type != 12)
            {
                // The next line reads the array back from element.Value because the setter stores
                // a clone, not this new VArray.
                element.Value = new Value(new VArray());
            }

            var array = (VArray)element.Value;

            for (int i = 0; i < pIndex.Count - 1; i++)
            {
                myValue = array[pIndex[i]];

                if (myValue.Type != 12)
                {
                    array[pIndex[i]] = new Value(new VArray());
                }
                // The slot is read back after any replacement, so array refers to what the VArray
                // indexer now returns for that position before the loop descends.
                array = (VArray)array[pIndex[i]];
            }

            // The last index position receives value through the VArray indexer, so unlike the
            // no-index path the value is not cloned here.
            array[pIndex[pIndex.Count - 1]] = value;

            return true;
        }

        /// <summary>
        /// True only when every element is present and blank; a single null element makes it false.
        /// A record with no elements counts as blank, because All on an empty list is true.
        /// </summary>
        public bool IsBlank => m_Elements.All(element => element != null && element.IsBlank);

        System.Reflection.FieldInfo System.Reflection.IReflect.GetField(string name, System.Reflection.BindingFlags bindingAttr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Filled on the first GetFields call and reused afterwards; bindingAttr is not consulted.
        /// </summary>
        private System.Reflection.FieldInfo[] m_Fields;

        System.Reflection.FieldInfo[] System.Reflection.IReflect.GetFields(System.Reflection.BindingFlags bindingAttr)
        {
            // Element definitions are FieldInfo subclasses, so the definition's entries are
            // returned directly as this record's fields.
            return m_Fields ?? (m_Fields = Definition.Cast<System.Reflection.FieldInfo>().ToArray());
        }

        /// <summary>
        /// A read-only list: elements cannot be added or removed after construction, though each
        /// element's Value can change through Set.
        /// </summary>
        private readonly System.Collections.Generic.IReadOnlyList<VElement> m_Elements;

        System.Reflection.MemberInfo[] System.Reflection.IReflect.GetMember(string name, System.Reflection.BindingFlags bindingAttr)
        {
            throw new NotImplementedException();
        }

        System.Reflection.MemberInfo[] System.Reflection.IReflect.GetMembers(System.Reflection.BindingFlags bindingAttr)
        {
            throw new NotImplementedException();
        }

        System.Reflection.MethodInfo System.Reflection.IReflect.GetMethod(string name, System.Reflection.BindingFlags bindingAttr)
        {
            throw new NotImplementedException();
        }

        System.Reflection.MethodInfo System.Reflection.IReflect.GetMethod(string name, System.Reflection.BindingFlags bindingAttr, System.Reflection.Binder binder, Type[] types,
                                                 System.Reflection.ParameterModifier[] modifiers)
        {
            throw new NotImplementedException();
        }

        System.Reflection.MethodInfo[] System.Reflection.IReflect.GetMethods(System.Reflection.BindingFlags bindingAttr)
        {
            return null;
        }

        System.Reflection.PropertyInfo[] System.Reflection.IReflect.GetProperties(System.Reflection.BindingFlags bindingAttr)
        {
            return null;
        }

        System.Reflection.PropertyInfo System.Reflection.IReflect.GetProperty(string name, System.Reflection.BindingFlags bindingAttr, System.Reflection.Binder binder, Type returnType, Type[] types,
                                                 System.Reflection.ParameterModifier[] modifiers)
        {
            throw new NotImplementedException();
        }

        System.Reflection.PropertyInfo System.Reflection.IReflect.GetProperty(string name, System.Reflection.BindingFlags bindingAttr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only reads values. Without the GetProperty or GetField flag, or when no element has that
        /// name, the result is null rather than an exception. The target and args are not used; the
        /// value always comes from this record.
        /// </summary>
        object System.Reflection.IReflect.InvokeMember(string name, System.Reflection.BindingFlags invokeAttr, System.Reflection.Binder binder, object target, object[] args,
                                                  System.Reflection.ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] namedParameters)
        {
            if (!invokeAttr.HasFlag(System.Reflection.BindingFlags.GetProperty) &&
                !invokeAttr.HasFlag(System.Reflection.BindingFlags.GetField))
            {
                return null;
            }

            var member = this[name];
            if (member == null)
            {
                return null;
            }

            return CustomConverter(member.Value);
        }

        System.Type System.Reflection.IReflect.UnderlyingSystemType => typeof(VRecord);

        /// <summary>
        /// Turns an element Value into a plain object for InvokeMember callers. Signed integer
        /// types come back as int and unsigned ones as uint, through Value's implicit conversions.
        /// Arrays go to Value.Converter.ToArray with this method passed as its converter, and
        /// everything else goes to Value.Converter.ToObject. Example: an Int16 element holding 7 is
        /// returned as a boxed int 7.
        /// </summary>
        private object CustomConverter(Value value)
        {
            switch((ValueType)value.Type)
            {
                case ValueType.Int8:
                {
                    int result = value;
                    return result;
                }
                case ValueType.Int16:
                {
                    int result = value;
                    return result;
                }
                case ValueType.Int32:
                {
                    int result = value;
                    return result;
                }
                case ValueType.Int64:
                {
                    int result = value;
                    return result;
                }
                case ValueType.UInt8:
                {
                    uint result = value;
                    return result;
                }
                case ValueType.UInt16:
                {
                    uint result = value;
                    return result;
                }
                case ValueType.UInt32:
                {
                    uint result = value;
                    return result;
                }
                case ValueType.UInt64:
                {
                    uint result = value;
                    return result;
                }
                case ValueType.Array:
                    return Value.Converter.ToArray((VArray)value, CustomConverter);
                default:
                    return Value.Converter.ToObject(value);
            }
        }
    }

    /// <summary>
    /// A named, ordered, read-only list of element definitions, compared structurally and built
    /// either from an array or through Builder.
    /// </summary>
    public class VRecordDefinition : System.Collections.Generic.IEnumerable<VElementDefinition>
    {
        /// <summary>
        /// Shared by every definition created empty, whether by the parameterless constructor or by
        /// a Builder that had nothing added. Builder only ever adds to its own list, never to this
        /// one.
        /// </summary>
        private static readonly System.Collections.Generic.IReadOnlyList<VElementDefinition> EmptyDefinitionsList = new System.Collections.Generic.List<VElementDefinition>();

        public string Name { get; } = string.Empty;

        public VRecordDefinition()
        {
            m_Elements = EmptyDefinitionsList;
        }

        /// <summary>
        /// Wraps the array rather than copying it, so changes a caller makes to the array show
        /// through m_Elements.
        /// </summary>
        public VRecordDefinition(string name, params VElementDefinition[] definitions)
        {
            Name = name;
            m_Elements = Array.AsReadOnly(definitions);
        }

        /// <summary>
        /// Takes the list as it is, without wrapping; Builder.Build uses it to hand over its own
        /// list.
        /// </summary>
        private VRecordDefinition(string name, System.Collections.Generic.IReadOnlyList<VElementDefinition> definitions)
        {
            Name = name;
            m_Elements = definitions;
        }

        /// <summary>
        /// Compares Name, then count, then each pair of element definitions in order by
        /// VElementDefinition's ==. The same definitions in another order are therefore unequal.
        /// </summary>
        public static bool operator ==(VRecordDefinition v1, VRecordDefinition v2)
        {
            if ((object)v1 == (object)v2)
                return true;

            if ((object)v1 == null || (object)v2 == null)
                return false;

            if (v1.Name != v2.Name)
                return false;

            if (v1.m_Elements.Count != v2.m_Elements.Count)
                return false;

            for (int i = 0; i < v1.m_Elements.Count; i++)
            {
                var element1 = v1[i];
                var element2 = v2[i];

                if (element1 != element2)
                    return false;
            }

            return true;
        }

        public static bool operator !=(VRecordDefinition v1, VRecordDefinition v2)
        {
            return !(v1 == v2);
        }

        /// <summary>
        /// Returns null for any index out of range.
        /// </summary>
        public VElementDefinition this[int index] => m_Elements.ElementAtOrDefault(index);

        public VElementDefinition this[string elementName] => m_Elements.FirstOrDefault(
                element => elementName == element.Name);

        public override bool Equals(object obj)
        {
            return obj is VRecordDefinition && this == (VRecordDefinition)obj;
        }

        public override int GetHashCode()
        {
            // Uses only Name and Count, both of which == requires to match, so equal definitions
            // always hash alike. Definitions that differ only in their elements share a hash.
            return Name.GetHashCode() ^ Count;
        }

        public int Count => m_Elements.Count;

        private readonly System.Collections.Generic.IReadOnlyList<VElementDefinition> m_Elements;

        public System.Collections.Generic.IEnumerator<VElementDefinition> GetEnumerator()
        {
            return m_Elements.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Elements.GetEnumerator();
        }

        /// <summary>
        /// Collects element definitions and then creates a VRecordDefinition that owns the
        /// collected list. Name defaults to empty and stays set across builds.
        /// </summary>
        public class Builder
        {
            public string Name { get; set; } = string.Empty;

            private System.Collections.Generic.List<VElementDefinition> m_ElementDefinitions;

            public void Add(VElementDefinition definition)
            {
                // The list is created on the first Add, so a builder that never adds anything
                // hands Build a null list.
                if (m_ElementDefinitions == null)
                {
                    m_ElementDefinitions = new System.Collections.Generic.List<VElementDefinition>();
                }

                m_ElementDefinitions.Add(definition);
            }

            public VRecordDefinition Build()
            {
                // If nothing was added, the list is null, and the shared empty list is used
                // instead.
                var result = new VRecordDefinition(Name, m_ElementDefinitions ?? EmptyDefinitionsList);

                // Clearing the field gives the built definition sole use of the list: a later Add
                // starts a new list instead of growing a definition already handed out.
                m_ElementDefinitions = null;

                return result;
            }
        }
    }

    /// <summary>
    /// Reads a property value from an instance, given the property's PropertyMetaInfo.
    /// </summary>
    public delegate object GetValueDelegate(PropertyMetaInfo propertyMetaInfo, object instance);

    /// <summary>
    /// Invokes the method described by Method through an IDispatcher. InvokeMethod returns a bool
    /// alongside the out value, and IsByRef answers per argument index.
    /// </summary>
    public interface IInvokeMethodHelper
    {
        MethodMetaInfo Method { get; }
        bool IsByRef(int index);
        bool InvokeMethod(ixrinia.Utilities.IDispatcher dispatcher, object target, object[] args, out object value);
    }

    /// <summary>
    /// Reads and writes the property described by Property on a target through an IDispatcher, with
    /// an int array of indexes; the getter returns a bool alongside the out value.
    /// </summary>
    public interface IInvokePropertyHelper
    {
        PropertyMetaInfo Property { get; }
        bool GetProperty(ixrinia.Utilities.IDispatcher dispatcher, object target, int[] index, out object value);
        void SetProperty(ixrinia.Utilities.IDispatcher dispatcher, object target, int[] index, object value);
    }

    /// <summary>
    /// Gives access to an object's parent and its members by name; each property value can be
    /// checked or reset either by name or by ushort code.
    /// </summary>
    public interface IObjectAccessor
    {
        object Parent { get; }
        object FindMemberObject(string name);
        bool HasPropertyValue(string propertyName);
        bool HasPropertyValue(ushort propertyCode);
        void ResetPropertyValue(string propertyName);
        void ResetPropertyValue(ushort propertyCode);
        InvokeHelperBase ResolveInvokeHelper(string name);
    }

    /// <summary>
    /// Indexed property access by name: a try-get returns a bool with the value as an out
    /// parameter, alongside a plain get and a set.
    /// </summary>
    public interface IObjectIndexedPropertyAccessor
    {
        bool TryGetPropertyValue(string propertyName, int[] index, out object properyValue);
        object GetPropertyValue(string propertyName, int[] index);
        void SetPropertyValue(string propertyName, int[] index, object propertyValue);
    }

    public interface IObjectMetaInfoAccessor
    {
        ObjectMetaInfo ObjectMetaInfo { get; }
        string ObjectName { get; }
    }
    /// <summary>
    /// One write method per kind of value, each keyed by a short code; WriteLong takes a 32-bit int
    /// and WriteFloat a double.
    /// </summary>
    public interface IPropertyWriter
    {
        void WriteInt64(short sCode, long value);
        void WriteUnsignedInt64(short sCode, ulong value);
        void WriteBool(short sCode, bool value);
        void WriteShort(short sCode, short value);
        void WriteLong(short sCode, int value);
        void WriteFloat(short sCode, double value);
        void WriteColor(short sCode, ixrinia.Utilities.LookColor value);
        void WriteText(short sCode, string value);
        void WriteBuffer(short sCode, byte[] value);
    }

    public interface IComObjectWrapper
    {
        object ComObject { get; }
    }

    /// <summary>
    /// Values 0 to 4 fit in the low three bits, and each value from 0x0008 up takes a single bit
    /// above them. Example: AutoSizeWidth | AutoSizeHeight is 0x0018, which matches no named
    /// member.
    /// </summary>
    public enum ControlSizingMode
    {
        None = 0, 
        MoveOnly = 1, 
        SizeOnly = 2, 
        MoveAndSize = 3, 
        MoveAndSizeWithGlyph = 4, 
        // The same modes as the designer names them: Fixed moves only, Horizontal sizes only.
        Fixed = MoveOnly,
        Horizontal = SizeOnly,
        Glyph = MoveAndSizeWithGlyph,
        // Sizing rules of controls that size themselves; they combine as flags.
        AutoSizeWidth = 0x0008,
        AutoSizeHeight = 0x0010,
        AutoGrow = 0x0020,
        TopLeft = 0x0040,
        SizeToFont = 0x0080,
        PreferredSize = 0x0100,
        OwnerControlled = 0x0200,
        Memberwise = 0x0400,
        Anchor = 0x0800,
        AlwaysResizeable = 0x1000,
        MinimumSize = 0x2000,
        /// <summary>
        /// Placed at a fixed position; such controls cannot be locked.
        /// </summary>
        Absolute = 0x4000,
    }

    /// <summary>
    /// Control kinds keyed by numeric code. Many names are aliases that share a code, so converting
    /// a value back to a name may give any of them. Example: TextBox is 0x0A, and Textbox,
    /// MultilineTextBox, lookTextBoxControl, CFumkTextControl and TextField are all 0x0A as well.
    /// </summary>
    public enum ControlType
    {
        Form = -1, 
        Unknown = 0, 
        /// <summary>
        /// The default value of ControlType is 0, which is both Unknown and None.
        /// </summary>
        None = Unknown,
        MenuButton = 3, 
        FunctionKey = 0x00000018, 
        Data = 0x00000019, 
        Label = 0x00000004, 
        /// <summary>
        /// Browsable(false) hides OutputField, FakeField and FakeFieldWithOverrides from property
        /// grids that honour that attribute; the values remain usable in code.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        OutputField = 0x00000005, 
        Frame = 0x00000006, 
        OptionButton = 0x00000007, 
        CheckBox = 0x00000008, 
        CommandButton = 0x00000009, 
        TextBox = 0x0000000A, 
        ComboBox = 0x0000000C, 
        DataGrid = 0x0000000E, 
        UpDown = 0x00000014, 
        DateCombo = 0x00000015, 
        PictureBox = 0x00000016, 
        ListBox = 0x00000017, 
        NumericCombo = 0x0000001A, 
        ListView = 0x0000001B, 
        ImageList = 0x0000001C, 
        ActiveX = 0x0000001D, 
        TreeView = 0x0000001E, 
        ProgressBar = 0x0000001F, 
        ScrollBar = 0x00000020, 
        TrackBar = 0x00000021, 
        TabControl = 0x00000022, 
        TabPage = 0x00000023, 
        Panel = 0x00000024, 
        SmartNav = 0x00000026, 
        SmartNavGroup = 0x00000027, 
        Placeholder = 0x00000028, 
        Html = 0x00000029, 
        GoogleMap = 0x0000002A, 
        IFrame = 0x0000002B, 
        GooglePieChart = 0x0000002C, 
        GoogleBarChart = 0x0000002D, 
        [System.ComponentModel.Browsable(false)]
        FakeField = 100, 
        [System.ComponentModel.Browsable(false)]
        FakeFieldWithOverrides = 101, 

        // Other names of the control types above, as fields, the designer and the web client
        // name them.
        Button = CommandButton,
        Static = Label,
        Text = Label,
        Textbox = TextBox,
        MultilineTextBox = TextBox,
        lookTextBoxControl = TextBox,
        lookCheckBoxControl = CheckBox,
        lookRadioButtonControl = OptionButton,
        RadioButtonGroup = OptionButton,
        DropDown = ComboBox,
        Grid = DataGrid,
        DataGridView = DataGrid,
        FrameField = Frame,
        FunctionKeyField = FunctionKey,
        FunctionKeyBar = FunctionKey,
        GooglePieChartField = GooglePieChart,
        HtmlField = Html,
        IframeField = IFrame,
        Image = ImageList,
        ContentPlaceholder = Placeholder,
        Tab = TabControl,
        HscrollBar = ScrollBar,
        CFumkNone = Unknown,
        CFumkItem = Label,
        /// <summary>
        /// CFumkPanel maps to OutputField (5), while CFumkPanel3D below maps to Panel (0x24).
        /// </summary>
        CFumkPanel = OutputField,
        CFumkFrame = Frame,
        CFumkRadioButton = OptionButton,
        CFumkCheckBox = CheckBox,
        CFumkButton = CommandButton,
        CFumkTextControl = TextBox,
        CFumkComboControl = ComboBox,
        CFumkDataGrid = DataGrid,
        CFumkUpDownButton = UpDown,
        CFumkDateControl = DateCombo,
        CFumkPictureBox = PictureBox,
        CFumkListBox = ListBox,
        CFumkFunctionKey = FunctionKey,
        CFumkDataControl = Data,
        CFumkNumericControl = NumericCombo,
        CFumkProgressBar = ProgressBar,
        CFumkTrackBarControl = TrackBar,
        CFumkStepControl = TabControl,
        CFumkPanel3D = Panel,
        CFumkSmartNav = SmartNav,
        CFumkPicturePlaceHolder = Placeholder,
        CFumkHtml = Html,
        CFumkMap = GoogleMap,
        CFumkIframe = IFrame,
        CFumkPieChart = GooglePieChart,
        CFumkVerticalBarChart = GoogleBarChart,
        CFumkMenuButton = MenuButton,
        // Names of the designer's insert commands (027).
        ActiveXControl = ActiveX,
        DateField = DateCombo,
        GroupBox = Frame,
        MenuItem = MenuButton,
        Navigation = SmartNav,
        Picture = PictureBox,
        TextField = TextBox,
        Updown = UpDown,

        // Kinds of recognised host fields and other controls that have no control of their own
        // here; each has its own code.
        Character = 200,
        /// <summary>
        /// Character is 200, and each member from here on is numbered one above the previous:
        /// Password 201, WebView 202 and so on, up to Ordinary at 244 and AllRegisteredControlTypes
        /// at 245. Inserting a member in this run shifts every later code.
        /// </summary>
        Password,
        WebView,
        Area,
        Box,
        Check,
        Combo,
        Date,
        Option,
        List,
        Help,
        Passive,
        Number,
        Bar,
        Table,
        Window,
        Scroll,
        Chart,
        Function,
        Session,
        Web,
        Protocol,
        Gauge,
        TimeOut,
        Map,
        Dial,
        Radial,
        COM,
        DataViewer,
        TextArea,
        PostcodeAnywhere,
        ToggleButton,
        ScrollControl,
        WebForm,
        QRCode,
        Swipe,
        CustomControl,
        MaleFemaleButton,
        TaskBarEntry,
        Keyboard,
        Editor,
        GoogleSnippet,
        wtViewer,
        WorkbenchViewer,
        /// <summary>
        /// A member added after Ordinary takes 245, and AllRegisteredControlTypes then rises to
        /// 246.
        /// </summary>
        Ordinary,
        /// <summary>
        /// Stands for every registered control type, for example as the source of an event.
        /// </summary>
        AllRegisteredControlTypes,
    }
}
