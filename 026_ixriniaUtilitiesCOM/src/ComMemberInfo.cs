/*
 * Reads COM type library metadata into a flat list of member descriptions. GetMembers starts from
 * the object's IDispatch type information and resolves that interface again by GUID in its
 * containing type library. It builds one ComMemberInfo per variable descriptor and per function
 * descriptor, then one per function of the coclass's default source interface, marked as events.
 * Function descriptors are decoded by the private constructor, which uses GetDataType to turn
 * TYPEDESC chains into a VarEnum and a System.Type and which fills in parameter details for
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using TYPEATTR = System.Runtime.InteropServices.ComTypes.TYPEATTR;
using TYPEDESC = System.Runtime.InteropServices.ComTypes.TYPEDESC;
using VARDESC = System.Runtime.InteropServices.ComTypes.VARDESC;
using FUNCDESC = System.Runtime.InteropServices.ComTypes.FUNCDESC;
using INVOKEKIND = System.Runtime.InteropServices.ComTypes.INVOKEKIND;
using ELEMDESC = System.Runtime.InteropServices.ComTypes.ELEMDESC;
using PARAMFLAG = System.Runtime.InteropServices.ComTypes.PARAMFLAG;
using FUNCFLAGS = System.Runtime.InteropServices.ComTypes.FUNCFLAGS;
using IMPLTYPEFLAGS = System.Runtime.InteropServices.ComTypes.IMPLTYPEFLAGS;

namespace ixrinia.Utilities.COM
{
    /// <summary>
    /// Represents a property, method, or event member of a COM object
    /// </summary>
    [DebuggerDisplay("ComMemberInfo(Name: {Name}, Type: {Type}, MemberType: {MemberType}), isHidden: {IsHidden}")]
    public class ComMemberInfo
    {
        #region Getter|Setter

        /// <summary>
        /// Gets the identifier of the member
        /// </summary>
        public int DispId { get; }

        /// <summary>
        /// Gets the name of the member
        /// </summary>
        /// <remarks>
        /// The name of the member may not be unique and can conflict with other names of this type
        /// </remarks>
        public string Name { get; }

        /// <summary>
        /// An optional description of the member
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the type of this member
        /// </summary>
        /// <returns>An enum member of type <see cref="ComMember" />, indicating the type of the member, that is, method, property, variable or event.</returns>
        public ComMember MemberType { get; private set; }

        /// <summary>
        /// Gets the return type of the <see cref="ComMemberInfo" />.
        /// </summary>
        /// <returns>
        /// The <see cref="System.Type" /> returned by the method, property, or field.
        /// </returns>
        public System.Type Type { get; }

        /// <summary>
        /// Gets the return type of the <see cref="ComMemberInfo" />.
        /// </summary>
        /// <returns>
        /// An enum member of type <see cref="VarEnum " />, indicating the return type of the method, property, or field.
        /// </returns>
        public VarEnum ComType { get; }

        /// <summary>
        /// Gets or sets a value indivating if the <see cref="ComMemberInfo" /> is hidden
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is hidden; otherwise, <c>false</c>.
        /// </value>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Is the property an indexed property
        /// </summary>
        public bool IsIndexedProperty { get; set; }

        /// <summary>
        /// Is this a Property getter|setter
        /// </summary>
        public bool IsSetter { get; set; }

        /// <summary>
        /// Allocated only when the function descriptor's invoke kind is exactly INVOKE_FUNC, with
        /// one slot per declared parameter. It stays null for variables and properties.
        /// </summary>
        public ComParameterInfo[] ComParameterInfos { get; set; }

        #endregion Getter|Setter

        #region Private

        private readonly ITypeInfo m_TypeInfo;

        /// <summary>
        /// Builds a Variable member from a VARDESC. The type comes straight from the element's vt,
        /// without the VT_PTR unwrapping that GetDataType does, and Name and Description stay null.
        /// </summary>
        private ComMemberInfo(ITypeInfo typeInfo, VARDESC varDesc)
        {
            this.m_TypeInfo = typeInfo;
            this.DispId = varDesc.memid;
            this.MemberType = ComMember.Variable;
            this.ComType = (VarEnum)varDesc.elemdescVar.tdesc.vt;
            this.Type = VariantHelper.ConvertVarEnumToType(this.ComType);
        }

        /// <summary>
        /// Builds a property, method or event from a FUNCDESC. GetNames fills the member name
        /// followed by its parameter names, so slot 0 is the member name and unfilled slots stay
        /// null. The return type starts from the function's own element description. It is then
        /// replaced by a retval parameter, or for property puts by the put parameter.
        /// </summary>
        private ComMemberInfo(ITypeInfo typeInfo, FUNCDESC funcDesc)
        {
            this.DispId = funcDesc.memid;
            typeInfo.GetDocumentation(funcDesc.memid, out string name, out string description, out int helpContext, out string helpFile);
            this.Description = description;
            string[] methodNames = new string[100];
            typeInfo.GetNames(funcDesc.memid, methodNames, methodNames.Length, out helpContext);
            this.Name = methodNames[0];

            switch (funcDesc.invkind)
            {
                case INVOKEKIND.INVOKE_PROPERTYGET:
                    this.MemberType = ComMember.Property;
                    this.IsSetter = false;
                    // Any name after the member name is a parameter, so a getter with parameters
                    // counts as indexed. For example, Item(index) yields the names Item and index,
                    // a count of 2, so it is indexed.
                    this.IsIndexedProperty = methodNames.Count(x => x != null) > 1;
                    break;

                case INVOKEKIND.INVOKE_PROPERTYPUT:
                case INVOKEKIND.INVOKE_PROPERTYPUTREF:
                    this.MemberType = ComMember.Property;
                    this.IsSetter = true;
                    break;

                case INVOKEKIND.INVOKE_FUNC:
                    this.MemberType = ComMember.Method;
                    this.ComParameterInfos = new ComParameterInfo[funcDesc.cParams];
                    break;

                // This combination leaves MemberType at its default and ComParameterInfos null, so
                // no parameter entries are recorded for it.
                case (INVOKEKIND.INVOKE_FUNC | INVOKEKIND.INVOKE_PROPERTYGET):
                    // Observed in an cad .ocx with a method RoundToMm(double xD, double yD, double dPrecision),
                    // the METHOD is reported by Marshal.PtrToStructure as being a PROPGET
                    break;
            }

            this.Type = GetDataType(typeInfo, funcDesc.elemdescFunc.tdesc, out var vtType);
            this.ComType = vtType;

            // The parameter descriptors form a contiguous native ELEMDESC array. The pointer moves
            // forward by the marshalled size of one element on each pass.
            IntPtr pElement = funcDesc.lprgelemdescParam;

            for (int i = 0; i < funcDesc.cParams; i++)
            {
                ELEMDESC structure = (ELEMDESC)Marshal.PtrToStructure(pElement, typeof(ELEMDESC));
                TYPEDESC desc = structure.tdesc;
                VarEnum vtProcessedType;
                var elemplus = GetDataType(typeInfo, desc, out vtProcessedType);
                // A retval parameter supplies the real return type. For example, a retval declared
                // as VT_PTR to VT_BSTR becomes VT_BSTR once GetDataType unwraps the pointer.
                if ((structure.desc.paramdesc.wParamFlags & PARAMFLAG.PARAMFLAG_FRETVAL) == PARAMFLAG.PARAMFLAG_FRETVAL)
                {
                    this.ComType = vtProcessedType;
                    this.Type = elemplus;
                }
                else if (this.MemberType == ComMember.Method && (structure.desc.paramdesc.wParamFlags & PARAMFLAG.PARAMFLAG_FIN) == PARAMFLAG.PARAMFLAG_FIN)
                {
                    if (this.MemberType == ComMember.Method)
                    {
                        // Only [in] parameters of methods are recorded, at their declaration
                        // index. Slots for other parameters, such as the retval, stay null.
                        ComParameterInfo compParam = new ComParameterInfo();
                        compParam.SetParameterType(elemplus);
                        compParam.ComType = vtProcessedType;

                        if ((structure.desc.paramdesc.wParamFlags & PARAMFLAG.PARAMFLAG_FOPT) == PARAMFLAG.PARAMFLAG_FOPT)
                        {
                            compParam.ApplyParameterAttributes(System.Reflection.ParameterAttributes.Optional);
                            if ((structure.desc.paramdesc.wParamFlags & PARAMFLAG.PARAMFLAG_FHASDEFAULT) == PARAMFLAG.PARAMFLAG_FHASDEFAULT)
                            {
                                object defaultValue = null;
                                // lpVarValue points to a PARAMDESCEX block. Skipping its 8-byte
                                // header reaches the VARIANT that holds the default value, which
                                // is converted to a managed object.
                                defaultValue = Marshal.GetObjectForNativeVariant(new IntPtr(structure.desc.paramdesc.lpVarValue.ToInt64() + 8L));

                                compParam.SetDefaultValue(defaultValue);
                            }
                        }
                        this.ComParameterInfos[i] = compParam;
                    }
                }
                else if (funcDesc.invkind == INVOKEKIND.INVOKE_PROPERTYPUT || funcDesc.invkind == INVOKEKIND.INVOKE_PROPERTYPUTREF)
                {
                    // For property puts each parameter without the retval flag overwrites the
                    // type, so the last such parameter decides the property type.
                    this.ComType = vtProcessedType;
                    this.Type = elemplus;
                }

                pElement = new IntPtr(pElement.ToInt64() + Marshal.SizeOf(structure));
            }
            // Restricted, hidden and non-browsable functions are all reported as hidden.
            if (((FUNCFLAGS)funcDesc.wFuncFlags & FUNCFLAGS.FUNCFLAG_FRESTRICTED) != 0 ||
                ((FUNCFLAGS)funcDesc.wFuncFlags & FUNCFLAGS.FUNCFLAG_FHIDDEN) != 0 ||
                ((FUNCFLAGS)funcDesc.wFuncFlags & FUNCFLAGS.FUNCFLAG_FNONBROWSABLE) != 0)
            {
                this.IsHidden = true;
            }
        }

        /// <summary>
        /// Throws System.Exception when the object is not a COM object or does not implement
        /// IDispatch. The result lists variables first, then functions, then events. Events are
        /// added only when a default source interface is found.
        /// </summary>
        public static List<ComMemberInfo> GetMembers(object comObject)
        {
            if (!Marshal.IsComObject(comObject))
                throw new System.Exception("Not a COM object");

            IDispatch iDispatch = comObject as IDispatch;
            if (!(comObject is IDispatch))
                throw new System.Exception("IDispatch not supported");

            iDispatch.GetTypeInfo(0, 0, out ITypeInfo defaultInterfaceInfo);

            defaultInterfaceInfo.GetTypeAttr(out IntPtr pTypeAttr);
            // The attributes are copied into a managed struct before ReleaseTypeAttr frees the
            // native block, so only the copy is used afterwards.
            TYPEATTR typeAttr = (TYPEATTR)Marshal.PtrToStructure(pTypeAttr, typeof(TYPEATTR));
            defaultInterfaceInfo.ReleaseTypeAttr(pTypeAttr);
            defaultInterfaceInfo.GetContainingTypeLib(out ITypeLib typeLib, out int index);
         
            typeLib.GetTypeInfoOfGuid(ref typeAttr.guid, out ITypeInfo defaultTypeInfo);
            defaultTypeInfo.GetTypeAttr(out IntPtr pDefaultTypeAttr);
            TYPEATTR defaultTypeAttr = (TYPEATTR)Marshal.PtrToStructure(pDefaultTypeAttr, typeof(TYPEATTR));
            defaultTypeInfo.ReleaseTypeAttr(pDefaultTypeAttr);

            List<ComMemberInfo> results = new List<ComMemberInfo>();
            // The member enumerators are lazy. AddRange runs each one to its end, which is what
            // lets the release call after each yield run.
            results.AddRange(GetFieldsMetaInfo(defaultTypeAttr, defaultTypeInfo));
            results.AddRange(GetFunctionsMetaInfo(defaultTypeAttr, defaultTypeInfo));

            if (TryGetSourceTypeInfo(comObject, typeLib, out ITypeInfo sourceTypeInfo))
            {
                results.AddRange(GetDispatchMethodsMetaInfo(sourceTypeInfo));
            }
            return results;
        }

        /// <summary>
        /// Looks up the object's coclass through its IPersist class ID in the same type library and
        /// returns the implemented interface whose flags are default plus source. Returns false
        /// when the object lacks IPersist, when no interface has those flags, or when any call
        /// throws, since the empty catch swallows every exception.
        /// </summary>
        static bool TryGetSourceTypeInfo(object comObject, ITypeLib typeLib, out ITypeInfo sourceTypeInfo)
        {
            sourceTypeInfo = null;
            if (comObject is IPersist persist)
            {
                try
                {
                    persist.GetClassID(out Guid classId);

                    typeLib.GetTypeInfoOfGuid(ref classId, out ITypeInfo typeInfo);
                    typeInfo.GetTypeAttr(out IntPtr typeAttrPtr);
                    TYPEATTR typeAttr = (TYPEATTR)Marshal.PtrToStructure(typeAttrPtr, typeof(TYPEATTR));
                    typeInfo.ReleaseTypeAttr(typeAttrPtr);

                    for (int i = 0; i < typeAttr.cImplTypes; i++)
                    {
                        typeInfo.GetImplTypeFlags(i, out IMPLTYPEFLAGS flags);

                        // This is an exact equality test, so an interface that carries further
                        // flags besides default and source does not match.
                        if (flags == (IMPLTYPEFLAGS.IMPLTYPEFLAG_FDEFAULT | IMPLTYPEFLAGS.IMPLTYPEFLAG_FSOURCE))
                        {
                            typeInfo.GetRefTypeOfImplType(i, out int href);
                            typeInfo.GetRefTypeInfo(href, out sourceTypeInfo);

                            return sourceTypeInfo != null;
                        }
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        static IEnumerable<ComMemberInfo> GetFieldsMetaInfo(TYPEATTR defaultTypeAttr, ITypeInfo defaultTypeInfo)
        {
            for (int i = 0; i < defaultTypeAttr.cVars; i++)
            {
                defaultTypeInfo.GetVarDesc(i, out IntPtr pVarDesc);
                VARDESC varDesc = (VARDESC)Marshal.PtrToStructure(pVarDesc, typeof(VARDESC));

                yield return new ComMemberInfo(defaultTypeInfo, varDesc);

                defaultTypeInfo.ReleaseVarDesc(pVarDesc);
            }
        }

        static IEnumerable<ComMemberInfo> GetFunctionsMetaInfo(TYPEATTR defaultTypeAttr, ITypeInfo defaultTypeInfo)
        {

            for (int i = 0; i < defaultTypeAttr.cFuncs; i++)
            {
                defaultTypeInfo.GetFuncDesc(i, out IntPtr pFuncDesc);
                FUNCDESC functionDescription = (FUNCDESC)Marshal.PtrToStructure(pFuncDesc, typeof(FUNCDESC));
                yield return new ComMemberInfo(defaultTypeInfo, functionDescription);
                defaultTypeInfo.ReleaseFuncDesc(pFuncDesc);
            }
        }
        
        static IEnumerable<ComMemberInfo> GetDispatchMethodsMetaInfo(ITypeInfo sourceTypeInfo)
        {
            sourceTypeInfo.GetTypeAttr(out IntPtr ptr);
            TYPEATTR sourceTypeAttr = (TYPEATTR)Marshal.PtrToStructure(ptr, typeof(TYPEATTR));
            sourceTypeInfo.ReleaseTypeAttr(ptr);
            for (int i = 0; i < sourceTypeAttr.cFuncs; i++)
            {
                sourceTypeInfo.GetFuncDesc(i, out IntPtr pFuncDesc);
                FUNCDESC functionDescription = (FUNCDESC)Marshal.PtrToStructure(pFuncDesc, typeof(FUNCDESC));
                // The object initializer runs after the constructor, so Event replaces whatever
                // member type the invoke kind produced.
                yield return new ComMemberInfo(sourceTypeInfo, functionDescription) { MemberType = ComMember.Event };
                sourceTypeInfo.ReleaseFuncDesc(pFuncDesc);
            }
        }

        /// <summary>
        /// Pointer types are followed recursively to the pointee, so VT_PTR to VT_PTR to VT_I4
        /// yields VT_I4. For VT_USERDEFINED the name of the referenced type decides the result:
        /// OLE_COLOR becomes VT_UI4 with LookColor, IFontDisp becomes ComStdFont with the vt left
        /// as VT_USERDEFINED, and any other name becomes object.
        /// </summary>
        private System.Type GetDataType(ITypeInfo typeInfo, TYPEDESC typeDesc, out VarEnum vtType)
        {
            vtType = (VarEnum)typeDesc.vt;
            System.Type type;

            if (vtType == VarEnum.VT_PTR)
            {
                TYPEDESC pointedToDesc = (TYPEDESC)Marshal.PtrToStructure(typeDesc.lpValue, typeof(TYPEDESC));
                return GetDataType(typeInfo, pointedToDesc, out vtType);
            }

            type = VariantHelper.ConvertVarEnumToType(vtType);

            if (vtType == VarEnum.VT_USERDEFINED)
            {
                // For VT_USERDEFINED, lpValue carries a type reference handle rather than a
                // pointer. It is read as an int only when the value shifted right by 32 is zero or
                // negative; for example, 0x10 gives 0 and passes. Otherwise the type from
                // ConvertVarEnumToType is kept.
                bool hrefFitsIn32Bits = (typeDesc.lpValue.ToInt64() >> 32) <= 0L;
                if (hrefFitsIn32Bits)
                {
                    int href = typeDesc.lpValue.ToInt32();
                    typeInfo.GetRefTypeInfo(href, out ITypeInfo rTypeInfo);
                    if (rTypeInfo != null)
                    {
                        rTypeInfo.GetDocumentation(-1, out string name, out _, out _, out _);
                        switch (name)
                        {
                            case "OLE_COLOR":
                                vtType = VarEnum.VT_UI4;
                                type = typeof(LookColor);
                                break;
                            case "IFontDisp":
                                type = typeof(ComStdFont);
                                break;
                            default:
                                type = typeof(object);
                                break;
                        }
                    }
                }
            }

            return type;
        }
        #endregion Private
    }
}
