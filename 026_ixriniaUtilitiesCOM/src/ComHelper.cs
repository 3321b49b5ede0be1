/*
 * Wraps a few OLE32 calls so callers get plain results instead of HRESULTs. Object creation
 * returns a raw interface pointer or IntPtr.Zero, and the name lookups return a string, or null or
 * String.Empty on failure. The public HRESULT constants and GUID fields are shared with other
 * code; ComRegistryHelper passes the GUID fields by ref straight into CoCreateInstance.
 * GetTypeName starts from a live object rather than a CLSID: it reads the name from the object's
 * IDispatch type information and then releases that type information.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ixrinia.Utilities.COM
{
    public class ComHelper
    {
        /// <summary>
        /// Successful operation
        /// </summary>
        public const uint S_OK = 0x00000000;

        /// <summary>
        /// The interface isn't supported
        /// </summary>
        public const uint E_NOINTERFACE = 0x80004002;

        public const uint E_INVALIDARG = 0x80070057;

        public const uint E_POINTER = 0x80004003;

        public const uint REGDB_E_CLASSNOTREG = 0x80040154;

        public const uint CLASS_E_NOAGGREGATION = 0x80040110;

        /// <summary>
        /// These are static fields rather than constants because the P/Invoke signatures take GUIDs
        /// by ref.
        /// </summary>
        public static Guid CLSID_StdComponentCategoriesMgr = new Guid("{0002E005-0000-0000-C000-000000000046}");

        /// <summary>
        /// Component Category Interface IDs
        /// </summary>
        public static Guid IID_IEnumGUID = new Guid("{0002E000-0000-0000-C000-000000000046}");
        public static Guid IID_IEnumCATEGORYINFO = new Guid("{0002E011-0000-0000-C000-000000000046}");
        public static Guid IID_ICatRegister = new Guid("{0002E012-0000-0000-C000-000000000046}");
        public static Guid IID_ICatInformation = new Guid("{0002E013-0000-0000-C000-000000000046}");

        [DllImport("OLE32.dll", EntryPoint = "CLSIDFromProgID", CallingConvention = CallingConvention.StdCall)]
        public static extern uint CLSIDFromProgID([MarshalAs(UnmanagedType.BStr)]string ProgId, ref Guid ClsId);

        [DllImport("OLE32.dll", EntryPoint = "CoCreateInstance", CallingConvention = CallingConvention.StdCall)]
        public static extern uint CoCreateInstance(ref Guid ClassGuid, IntPtr pUnkOuter, CLSCTX dwClsContext, ref Guid InterfaceGuid, ref IntPtr Result);

        private const uint USERCLASSTYPE_FULL = 1;

        private const uint USERCLASSTYPE_SHORT = 2;

        private const uint USERCLASSTYPE_APPNAME = 3;

        [DllImport("OLE32.dll", EntryPoint = "OleRegGetUserType", CallingConvention = CallingConvention.StdCall)]
        private static extern int OleRegGetUserType( [In] ref Guid clsid, uint dwFormOfType, out IntPtr pszBuff );

        [DllImport("OLE32.dll", EntryPoint = "ProgIDFromCLSID", CallingConvention = CallingConvention.StdCall)]
        public static extern uint ProgIDFromCLSID(ref Guid ClsId, ref IntPtr ProgId);

        /// <summary>
        /// Creates an in-process instance and returns the requested interface pointer. Any result
        /// other than S_OK gives IntPtr.Zero. A non-zero result is an owned COM reference, and the
        /// caller must release it.
        /// </summary>
        public static IntPtr CreateComObject(ref Guid CoClass, ref Guid Interface)
        {
            IntPtr result = IntPtr.Zero;
            if (S_OK == CoCreateInstance(ref CoClass, IntPtr.Zero, CLSCTX.CLSCTX_INPROC_SERVER, ref Interface, ref result))
            {
                return result;
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads the full user type name of the class from the registry. Returns null when the call
        /// reports failure, otherwise the Unicode string that the out pointer refers to.
        /// </summary>
        public static string GetUserType(ref Guid clsid)
        {
            IntPtr pName;
            string result = null;
            if (0 == OleRegGetUserType(ref clsid, USERCLASSTYPE_FULL, out pName))
            {
                result = Marshal.PtrToStringUni(pName);
            }

            return result;
        }

        /// <summary>
        /// This overload takes the GUID by value, so callers need no ref local. It returns
        /// String.Empty instead of null when no ProgID comes back.
        /// </summary>
        public static string ProgIDFromCLSID(Guid ClsId)
        {
            IntPtr pResult = IntPtr.Zero;
            if (S_OK == ProgIDFromCLSID(ref ClsId, ref pResult))
            {
                return Marshal.PtrToStringAuto(pResult);
            }
            return String.Empty;
        }

        public const int GUIDKIND_DEFAULT_SOURCE_DISP_IID = 1;

        /// <summary>
        /// Returns String.Empty for null input, for non-COM objects, for objects without IDispatch,
        /// and for any failure while getting the type info or its documentation.
        /// </summary>
        public static string GetTypeName(object comObject)
        {
            if (comObject == null)
            {
                return String.Empty;
            }
            if (!Marshal.IsComObject(comObject))
            {
                return String.Empty;
            }
            IDispatch dispatch = comObject as IDispatch;
            if (dispatch == null)
            {
                return String.Empty;
            }

            ITypeInfo typeInfo = null;

            try
            {
                try
                {
                    // Index 0 and locale 0 ask for the object's own type information.
                    dispatch.GetTypeInfo(0,0, out typeInfo);
                }
                catch (Exception)
                {
                    return String.Empty;
                }
                string name = "";

                try
                {
                    string ignored1;
                    string ignored2;
                    int ignored3 = -1;
                    // Member id -1 asks for documentation of the type itself rather than of one of
                    // its members. Only the name output is kept.
                    typeInfo.GetDocumentation(-1, out name, out ignored1, out ignored3, out ignored2);
                }
                catch (Exception)
                {
                    return String.Empty;
                }
                return name;
            }
            catch (Exception)
            {
                return String.Empty;
            }
            finally
            {
                // The finally block still runs after the early returns in the inner catch blocks,
                // so any type info that was fetched is released on every path.
                if (typeInfo != null)
                {
                    Marshal.ReleaseComObject(typeInfo);
                }
            }
        }
    }
}
