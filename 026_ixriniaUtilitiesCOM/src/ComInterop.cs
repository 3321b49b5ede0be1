/*
 * Declares what the program needs to call COM directly: CLSCTX context flags for CoCreateInstance,
 * a kind tag for members of a COM object, ComImport declarations of IDispatch, IPersist,
 * IEnumGUID, ICatInformation and IFontDisp, and VariantHelper, which maps a VARIANT type code to a
 * .NET type. The category methods of ICatInformation hand back IEnumGUID enumerators, which are
 * read in batches with Next. VariantHelper maps VT_DISPATCH to the IDispatch declared here, so a
 * dispatch-typed value can be cast to that interface and called through Invoke.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ixrinia.Utilities.COM
{
    /// <summary>
    /// Execution contexts of CoCreateInstance.
    /// </summary>
    [Flags]
    public enum CLSCTX : uint
    {
        /// <summary>
        /// Each value is a single bit, so contexts combine with bitwise OR.
        /// </summary>
        CLSCTX_INPROC_SERVER = 0x1,
        CLSCTX_INPROC_HANDLER = 0x2,
        CLSCTX_LOCAL_SERVER = 0x4,
        CLSCTX_REMOTE_SERVER = 0x10,
        /// <summary>
        /// 0x1 | 0x4 | 0x10 gives 0x15: in-process, local and remote servers, but not the
        /// in-process handler.
        /// </summary>
        CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
        /// <summary>
        /// 0x15 | 0x2 gives 0x17, every context defined here.
        /// </summary>
        CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER,
    }

    /// <summary>
    /// The kind of a member of a COM object.
    /// </summary>
    public enum ComMember
    {
        Method,
        Property,
        Variable,
        Event,
    }

    /// <summary>
    /// Declared as IUnknown-based, so the runtime calls these methods by vtable slot after the
    /// three IUnknown slots; they must stay in this order or every call lands on the wrong method.
    /// The PreserveSig methods return the HRESULT as an int instead of throwing, while GetTypeInfo
    /// throws on a failing HRESULT.
    /// </summary>
    [ComImport]
    [Guid("00020400-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDispatch
    {
        [PreserveSig]
        int GetTypeInfoCount(out int pctinfo);

        void GetTypeInfo(int iTInfo, int lcid, out ITypeInfo ppTInfo);

        [PreserveSig]
        int GetIDsOfNames(ref Guid riid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] rgszNames,
            int cNames, int lcid, [MarshalAs(UnmanagedType.LPArray)] int[] rgDispId);

        /// <summary>
        /// The result, exception info and argument error index are raw pointers, so the caller
        /// allocates and frees the memory behind them.
        /// </summary>
        [PreserveSig]
        int Invoke(int dispIdMember, ref Guid riid, int lcid, short wFlags, ref System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams,
            IntPtr pVarResult, IntPtr pExcepInfo, IntPtr puArgErr);
    }

    [ComImport]
    [Guid("0000010c-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPersist
    {
        void GetClassID(out Guid pClassID);
    }

    /// <summary>
    /// Enumerates GUIDs; Next returns how many were fetched.
    /// </summary>
    [ComImport]
    [Guid("0002E000-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumGUID
    {
        /// <summary>
        /// SizeParamIndex = 0 makes celt the marshalled length of rgelt, so the array needs at
        /// least celt elements. The return value can be smaller than celt when the enumeration runs
        /// out.
        /// </summary>
        uint Next(uint celt, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Guid[] rgelt);

        void Skip(uint celt);

        void Reset();

        IEnumGUID Clone();
    }

    /// <summary>
    /// The component categories manager's view of the registered categories and classes.
    /// </summary>
    [ComImport]
    [Guid("0002E013-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICatInformation
    {
        IntPtr EnumCategories(uint lcid);

        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetCategoryDesc(ref Guid rcatid, uint lcid);

        /// <summary>
        /// cImplemented and cRequired give the lengths of the two arrays that follow them.
        /// </summary>
        IEnumGUID RemoteEnumClassesOfCategories(uint cImplemented, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidImpl,
            uint cRequired, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidReq);

        /// <summary>
        /// The HRESULT is kept, so a success code other than S_OK reaches the caller as a number
        /// instead of being dropped.
        /// </summary>
        [PreserveSig]
        int RemoteIsClassOfCategories(ref Guid rclsid, uint cImplemented, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidImpl,
            uint cRequired, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidReq);

        IEnumGUID RemoteEnumImplCategoriesOfClass(ref Guid rclsid);

        IEnumGUID RemoteEnumReqCategoriesOfClass(ref Guid rclsid);
    }

    /// <summary>
    /// The dispatch interface of an OLE standard font.
    /// </summary>
    [ComImport]
    [Guid("BEF6E003-A874-101A-8BBA-00AA00300CAB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFontDisp
    {
        /// <summary>
        /// Being a dispatch interface, calls are resolved by these DispIds and not by declaration
        /// order, so each DispId must stay as given.
        /// </summary>
        [DispId(0)]
        string Name { get; set; }

        [DispId(2)]
        double Size { get; set; }

        [DispId(3)]
        bool Bold { get; set; }

        [DispId(4)]
        bool Italic { get; set; }

        [DispId(5)]
        bool Underline { get; set; }

        [DispId(6)]
        bool Strikethrough { get; set; }

        [DispId(7)]
        short Weight { get; set; }

        [DispId(8)]
        short Charset { get; set; }
    }

    public static class VariantHelper
    {
        /// <summary>
        /// The .NET type a VARIANT of the given type holds.
        /// </summary>
        public static Type ConvertVarEnumToType(VarEnum varEnum)
        {
            // The BYREF, ARRAY and VECTOR flags are masked off, so the element type decides:
            // VT_ARRAY | VT_I4 gives int, not an array type.
            switch (varEnum & ~(VarEnum.VT_BYREF | VarEnum.VT_ARRAY | VarEnum.VT_VECTOR))
            {
                case VarEnum.VT_EMPTY:
                case VarEnum.VT_NULL:
                case VarEnum.VT_VOID:
                    return typeof(void);
                case VarEnum.VT_I1: return typeof(sbyte);
                case VarEnum.VT_UI1: return typeof(byte);
                case VarEnum.VT_I2: return typeof(short);
                case VarEnum.VT_UI2: return typeof(ushort);
                case VarEnum.VT_I4:
                case VarEnum.VT_INT:
                case VarEnum.VT_HRESULT:
                    return typeof(int);
                case VarEnum.VT_UI4:
                case VarEnum.VT_UINT:
                    return typeof(uint);
                case VarEnum.VT_I8: return typeof(long);
                case VarEnum.VT_UI8: return typeof(ulong);
                case VarEnum.VT_R4: return typeof(float);
                case VarEnum.VT_R8: return typeof(double);
                case VarEnum.VT_CY:
                case VarEnum.VT_DECIMAL:
                    return typeof(decimal);
                case VarEnum.VT_DATE: return typeof(DateTime);
                case VarEnum.VT_BSTR:
                case VarEnum.VT_LPSTR:
                case VarEnum.VT_LPWSTR:
                    return typeof(string);
                case VarEnum.VT_BOOL: return typeof(bool);
                case VarEnum.VT_ERROR: return typeof(int);
                case VarEnum.VT_DISPATCH: return typeof(IDispatch);
                case VarEnum.VT_CLSID: return typeof(Guid);
                // Codes not listed, such as VT_UNKNOWN and VT_VARIANT, fall back to object.
                default:
                    return typeof(object);
            }
        }
    }
}
