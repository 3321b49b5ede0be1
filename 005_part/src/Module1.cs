using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using ixrinia.Utilities;

internal unsafe partial class Module1
{
    /// <summary>
    /// Each FixedAddressValueType static keeps a single storage location at a fixed address, so
    /// native code can hold a pointer to it; the Progress fields here are set back to NotStarted by
    /// the matching Reset methods further down.
    /// </summary>
    [FixedAddressValueType]
    internal static g.Progress initializedVtables;

    /// <summary>
    /// Set to 1 by the first DomainUnload call that swaps it in; the Interlocked.Exchange there
    /// makes teardown run at most once while this stays 1, and ResetUninitialized clears it again.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitialized;

    [FixedAddressValueType]
    internal static g.Progress initializedNative;

    /// <summary>
    /// DomainUnload tears down only while this is non-zero; ResetInitialized sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int initialized;

    [FixedAddressValueType]
    internal static g.Progress initializedPerProcess;

    [FixedAddressValueType]
    internal static bool isDefaultDomain;

    [FixedAddressValueType]
    internal static g.Progress initializedPerAppDomain;

    /// <summary>
    /// End pointer of the per-domain exit list, stored in encoded form through EncodePointer like
    /// its begin pointer; _initatexit_app_domain starts both at the same value, meaning an empty
    /// list.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Pointer form of a GCHandle; GetLockHandle turns it back into a handle, and SetLockObject
    /// sets it to null before passing the new lock object to dds.
    /// </summary>
    [FixedAddressValueType]
    internal static void* lockHandle;

    /// <summary>
    /// Number of InitializeLock calls not yet matched by ReleaseLock; when RemoveLockReference
    /// brings it to zero, ddu is called.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Capacity of the per-domain exit list counted in 4-byte entries, starting at 32 for the
    /// 128-byte block allocated by _initatexit_app_domain.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Paired with EncodePointer so the exit-list begin and end pointers are held encoded;
    /// _atexit_helper decodes both before any pointer arithmetic and encodes them again before
    /// storing.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* EncodePointer(void* _Ptr);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    /// <summary>
    /// Allocator for the AString, TString and WString buffers; those callers pass a byte count,
    /// then write the converted text and its terminator into the returned block.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* deg(uint p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxDetectRethrow(void* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern char* wcschr(char* p0, [MarshalAs(UnmanagedType.U2)] char p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0, uint p1);

    /// <summary>
    /// Unsized overload; DeallocateArray hands every block to this one, after undoing any alignment
    /// header.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void deh(sbyte* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void dei(sbyte* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void dej();

    /// <summary>
    /// Raw allocator behind AllocateArray and the object factories; AllocateArray treats a null
    /// result as failure, while the factories store null as their result.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(uint p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* p0, void* p1, uint p2);

    /// <summary>
    /// Receives the string buffers owned by AString, TString and WString, the entries and table
    /// released by FreeStringArray, and the cached certificate fields cleared by
    /// FreeCertificateInfo.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void dek(void* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void dek(void* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* _itoa(int p0, sbyte* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* _ltoa(int p0, sbyte* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _wcsicmp(char* p0, char* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern double wcstod(char* p0, char** p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern double _wtof(char* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _wtoi(char* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* _gcvt(double p0, int p1, sbyte* p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern char* _wcsupr(char* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int closesocket(uint p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int send(uint p0, sbyte* p1, int p2, int p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int recv(uint p0, sbyte* p1, int p2, int p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int ioctlsocket(uint p0, int p1, uint* p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int WSAGetLastError();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern hostent* gethostbyname(sbyte* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int WSAStartup(ushort p0, WSAData* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint socket(int p0, int p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* inet_ntoa(in_addr p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int setsockopt(uint p0, int p1, int p2, sbyte* p3, int p4);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* _fcvt(double p0, int p1, int* p2, int* p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern char* _ltow(int p0, char* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int InitializeCriticalSectionAndSpinCount(_RTL_CRITICAL_SECTION* p0, uint p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GetLocaleInfoW(uint p0, uint p1, char* p2, int p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetThreadLocale();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern char* wcsncpy(char* p0, char* p1, uint p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int connect(uint p0, sockaddr* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ushort htons(ushort p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern char* _itow(int p0, char* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int wcsncmp(char* p0, char* p1, uint p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern char* wcsstr(char* p0, char* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int strncmp(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int wcsnicmp(char* p0, char* p1, uint p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern char* wcsupr(char* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int i2d_X509(x509_st* p0, byte** p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ERR_remove_state(uint p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SSL_get_error(ssl_st* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* OBJ_nid2sn(int p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern evp_pkey_st* X509_get_pubkey(x509_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GetDateFormatW(uint p0, uint p1, _SYSTEMTIME* p2, char* p3, char* p4, int p5);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ssl_cipher_st* SSL_get_current_cipher(ssl_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SSL_shutdown(ssl_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* strstr(sbyte* p0, sbyte* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FreeLibrary(HINSTANCE__* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SystemTimeToFileTime(_SYSTEMTIME* p0, _FILETIME* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* SSL_CIPHER_get_name(ssl_cipher_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GetTimeFormatW(uint p0, uint p1, _SYSTEMTIME* p2, char* p3, char* p4, int p5);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long _time64(long* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern X509_name_st* X509_get_issuer_name(x509_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int OBJ_obj2nid(asn1_object_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* SSL_CIPHER_get_version(ssl_cipher_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ERR_free_strings();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SSL_read(ssl_st* p0, void* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FileTimeToLocalFileTime(_FILETIME* p0, _FILETIME* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void CRYPTO_mem_leaks(bio_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern X509_name_st* X509_get_subject_name(x509_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void RAND_seed(void* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SSL_CIPHER_get_bits(ssl_cipher_st* p0, int* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FileTimeToSystemTime(_FILETIME* p0, _SYSTEMTIME* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int ASN1_INTEGER_get(asn1_string_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void RAND_cleanup();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SSL_write(ssl_st* p0, void* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* SSL_CIPHER_description(ssl_cipher_st* p0, sbyte* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ssl_ctx_st* SSL_CTX_new(ssl_method_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int LocalFileTimeToFileTime(_FILETIME* p0, _FILETIME* p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SSL_set_fd(ssl_st* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void EVP_cleanup();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void EVP_PKEY_free(evp_pkey_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SSL_load_error_strings();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SSL_library_init();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SSL_CTX_free(ssl_ctx_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ssl_method_st* SSLv3_client_method();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ssl_st* SSL_new(ssl_ctx_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int EVP_PKEY_bits(evp_pkey_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern x509_st* SSL_get_peer_certificate(ssl_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern asn1_string_st* X509_get_serialNumber(x509_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int CRYPTO_mem_ctrl(int p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SSL_free(ssl_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void X509_free(x509_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* X509_NAME_oneline(X509_name_st* p0, sbyte* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int X509_check_purpose(x509_st* p0, int p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SSL_connect(ssl_st* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SSL_peek(ssl_st* p0, void* p1, int p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int select(int p0, fd_set* p1, fd_set* p2, fd_set* p3, timeval* p4);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int shutdown(uint p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool _Init_thread_wait(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_notify();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_unlock();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_lock();

    /// <summary>
    /// Allocates _Count elements of _Sz bytes each. A zero count returns null without allocating,
    /// and a product that would pass uint.MaxValue goes to dej. When _Try_aligned_allocation is set
    /// and the block is 4096 bytes or more, the request is padded by 35 bytes and the result is
    /// aligned to 32, with the raw address stored in the 4 bytes just below the returned pointer;
    /// DeallocateArray depends on that header for blocks of the same size.
    /// </summary>
    internal static void* AllocateArray(uint _Count, uint _Sz, [MarshalAs(UnmanagedType.U1)] bool _Try_aligned_allocation)
    {
        if (_Count == 0u)
        {
            return null;
        }

        // Dividing instead of multiplying detects overflow before it happens: with _Sz 8 and
        // _Count 600000000, uint.MaxValue / 8 is 536870911, which is below the count, so the
        // request is refused.
        if (uint.MaxValue / _Sz < _Count)
        {
            dej();
        }

        void* result;
        uint size = _Count * _Sz;
        if (_Try_aligned_allocation && 4096u <= size)
        {
            // 35 is 31 bytes of alignment slack plus 4 bytes for the stored raw pointer; the
            // following test catches the addition wrapping past uint.MaxValue, which would make
            // paddedSize smaller than size.
            uint paddedSize = size + 35u;
            if (paddedSize <= size)
            {
                dej();
            }

            uint raw = (uint)@new(paddedSize);
            if (raw == 0u)
            {
                _invalid_parameter_noinfo_noreturn();
            }

            // Adding 35 and clearing the low five bits gives the first 32-byte boundary at least 4
            // bytes above raw. For raw 0x1000, 0x1023 masked becomes 0x1020, and the raw address
            // is written at 0x101C.
            result = (void*)((raw + 35u) & 4294967264u);
            *(int*)((nint)result - 4) = (int)raw;
        }
        else
        {
            result = @new(size);
            if (result == null)
            {
                _invalid_parameter_noinfo_noreturn();
            }
        }

        return result;
    }

    /// <summary>
    /// Releases a block from AllocateArray, given the same count and element size. For 4096 bytes
    /// or more it expects the aligned header, so such a block must have been allocated with
    /// _Try_aligned_allocation true. The pointer must be 32-byte aligned, the stored raw address
    /// must lie below it, and the gap must be between 4 and 35 bytes, or the call goes to
    /// _invalid_parameter_noinfo_noreturn. The raw address, not the aligned one, is then passed to
    /// delete.
    /// </summary>
    internal static void DeallocateArray(void* _Ptr, uint _Count, uint _Sz)
    {
        if (_Count > uint.MaxValue / _Sz)
        {
            _invalid_parameter_noinfo_noreturn();
        }

        if (4096u <= _Count * _Sz)
        {
            if (((nint)_Ptr & 31) != 0)
            {
                _invalid_parameter_noinfo_noreturn();
            }

            uint raw = (uint)(*(int*)((nint)_Ptr - 4));
            if (!(raw < (nuint)(nint)_Ptr))
            {
                _invalid_parameter_noinfo_noreturn();
            }

            // Distance from the stored raw address up to the aligned pointer: aligned 0x1020 with
            // stored raw 0x1000 gives 32, inside the accepted 4 to 35 range.
            uint offset = (uint)(int)((nint)_Ptr - (int)raw);
            if (4u > offset)
            {
                _invalid_parameter_noinfo_noreturn();
            }

            if (offset > 35u)
            {
                _invalid_parameter_noinfo_noreturn();
            }

            _Ptr = (void*)raw;
        }

        delete(_Ptr);
    }

    /// <summary>
    /// Hands each non-null entry of a table of iFields string pointers to dek, then the table
    /// itself. Returns 1 when it did so, and 0 without touching anything when Key is null or
    /// iFields is zero or negative.
    /// </summary>
    internal static int FreeStringArray(char** Key, int iFields)
    {
        if (Key != null && iFields > 0)
        {
            int i = 0;
            if (0 < iFields)
            {
                do
                {
                    var item = Key[i];

                    if (item != null)
                    {
                        dek((void*)item);
                    }

                    ++i;
                }
                while (i < iFields);
            }

            dek(Key);

            return 1;
        }

        return 0;
    }

    internal static void DestroyAllocator(std.ak* allocator)
    {
    }

    internal static void DestroyBuffer(std.al._Bxty* buffer)
    {
    }

    /// <summary>
    /// Small-buffer string layout used throughout: size at offset 16, capacity at 20, characters
    /// stored inline from offset 0 while capacity is below 8, otherwise reached through the pointer
    /// at offset 0. A heap buffer of capacity + 1 two-byte characters is released, then the string
    /// is reset to empty with capacity 7 and a zero first character; capacity 15, for example,
    /// releases 16 characters, 32 bytes.
    /// </summary>
    internal static void TidyString(std.aj* str)
    {
        uint capacity = (uint)(*(int*)((nint)str + 20));
        if (8u <= capacity)
        {
            DeallocateArray((void*)*(int*)str, capacity + 1u, 2u);
        }

        *(int*)((nint)str + 16) = 0;
        *(int*)((nint)str + 20) = 7;
        *(short*)str = 0;
    }

    /// <summary>
    /// Same reset as TidyString without the release step, so a heap buffer is not passed to
    /// DeallocateArray here.
    /// </summary>
    internal static void ResetString(std.aj* str)
    {
        *(int*)((nint)str + 16) = 0;
        *(int*)((nint)str + 20) = 7;
        *(short*)str = 0;
    }

    /// <summary>
    /// True when _Ptr lies in the half-open range from the first character to the character at the
    /// current size. With size 5 and data at 0x2000, 0x2008 is inside and 0x200A is not.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringContainsPointer(std.aj* str, char* _Ptr)
    {
        char* data = 8u > (uint)(*(int*)((nint)str + 20)) ? (char*)str : (char*)*(int*)str;
        return (nuint)(nint)data <= (nuint)(nint)_Ptr && (nuint)(nint)_Ptr < (nuint)(*(int*)((nint)str + 16) * 2 + (nint)data);
    }

    /// <summary>
    /// Stores the new size and writes a zero character at that index, so the buffer must already
    /// have room for _Newsize + 1 characters.
    /// </summary>
    internal static void SetStringSize(std.aj* str, uint _Newsize)
    {
        *(int*)((nint)str + 16) = (int)_Newsize;
        char* data = 8u > (uint)(*(int*)((nint)str + 20)) ? (char*)str : (char*)*(int*)str;
        *(short*)((int)(_Newsize * 2u) + (nint)data) = 0;
    }

    /// <summary>
    /// An offset past the size goes to bov. When everything from _Off to the end is covered by
    /// _Count, the string is cut at _Off; otherwise the tail is moved down over the erased
    /// characters. Example: size 10, _Off 3, _Count 4 leaves size 6 after moving the characters at
    /// 7 to 9 down to 3 to 5. A zero _Count leaves the string as it was.
    /// </summary>
    internal static std.aj* EraseString(std.aj* str, uint _Off, uint _Count)
    {
        uint size = (uint)(*(int*)((nint)str + 16));
        if (size < _Off)
        {
            bov();
        }

        if (size - _Off <= _Count)
        {
            SetStringSize(str, _Off);
        }
        else if (_Count != 0u)
        {
            char* data = 8u > (uint)(*(int*)((nint)str + 20)) ? (char*)str : (char*)*(int*)str;
            char* erasePoint = (char*)((int)(_Off * 2u) + (nint)data);
            uint newSize = size - _Count;
            // The byte count is the number of characters after the gap, newSize - _Off, shifted
            // left once to bytes: 3 characters become 6 bytes in the example above.
            memmove((void*)erasePoint, (void*)((int)(_Count * 2u) + (nint)erasePoint), newSize - _Off << 1);
            SetStringSize(str, newSize);
        }

        return str;
    }

    internal static int GetObjectValue(as400recio.Object* obj)
    {
        return *(int*)((nint)obj + 4);
    }

    internal static int GetStringLength(as400recio.CString* str)
    {
        return *(int*)((nint)str + 20);
    }

    internal static void DestroyDataType(AS400DataType* dataType)
    {
        ctu((as400recio.Object*)dataType);
    }

    internal static void DestroyStringArray(as400recio.CStringArray* array)
    {
        bqv((as400recio.CStringArrayBase*)array);
    }

    /// <summary>
    /// Clears the help context and, when a buffer with room is supplied, writes a zero character so
    /// the caller gets an empty message; the result is 0 in every case.
    /// </summary>
    internal static int GetErrorMessage(as400recio.CException* exception, char* lpszError, uint nMaxError, uint* pnHelpContext)
    {
        if (pnHelpContext != null)
        {
            *(int*)pnHelpContext = 0;
        }

        if (nMaxError != 0u && lpszError != null)
        {
            *(short*)lpszError = 0;
        }

        return 0;
    }

    internal static int ReportError(as400recio.CException* exception, uint nType, uint nMessageID)
    {
        return -1;
    }

    internal static int GetExceptionReturnCode(as400recio.Exception* exception)
    {
        return *(int*)((nint)exception + 48);
    }

    internal static void DestroyNumber(Number* number)
    {
        ctu((as400recio.Object*)number);
    }

    internal static int GetIntegerValue(Integer* integer)
    {
        return *(int*)((nint)integer + 12);
    }

    internal static void DestroyInteger(Integer* integer)
    {
        ctu((as400recio.Object*)integer);
    }

    internal static int GetIllegalArgumentReturnCode(ExtendedIllegalArgumentException* exception)
    {
        return *(int*)((nint)exception + 4);
    }

    internal static int GetIllegalStateReturnCode(ExtendedIllegalStateException* exception)
    {
        return *(int*)((nint)exception + 4);
    }

    internal static void DestroyWString(std.cz* str)
    {
        bqy(str);
    }

    /// <summary>
    /// Reads the Monitor pointer kept in the lock's first 4 bytes and leaves it through
    /// LeaveMonitor.
    /// </summary>
    internal static void ReleaseNativeLock(Lock* nativeLock)
    {
        LeaveMonitor((Monitor*)*(int*)nativeLock);
    }

    internal static void delete(void* block, void* place)
    {
    }

    /// <summary>
    /// Compares _Count UTF-16 units as unsigned values and returns -1 or 1 at the first difference,
    /// or 0 when all match; a zero count returns 0. For 'b' against 'a' the first unit is larger,
    /// so the -1 is flipped to 1.
    /// </summary>
    internal static int CompareChars(char* _First1, char* _First2, uint _Count)
    {
        uint remaining = _Count;
        char* second = _First2;
        char* first = _First1;
        while (0u < remaining)
        {
            if (*(ushort*)first != *(ushort*)second)
            {
                int result = -1;
                if ((uint)(*(ushort*)first) >= (uint)(*(ushort*)second))
                {
                    result = -result;
                }

                return result;
            }

            first++;
            second++;
            remaining--;
        }

        return 0;
    }

    /// <summary>
    /// Both strings sit at offset 4 of their AS400RecioString; rhs's characters are located by the
    /// same inline-or-heap rule and compared through bto, with a negative result meaning str sorts
    /// first.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLessThan(AS400RecioString* str, AS400RecioString* rhs)
    {
        std.aj* other = (std.aj*)((nint)rhs + 4);
        char* data = 8u > (uint)(*(int*)((nint)other + 20)) ? (char*)other : (char*)*(int*)other;
        return bto((std.aj*)((nint)str + 4), data) < 0;
    }

    internal static void DestroyOutputStream(OutputStream* stream)
    {
        ctu((as400recio.Object*)stream);
    }

    internal static void DestroyObArray(as400recio.CObArray* array)
    {
        bum((as400recio.CObArrayBase*)array);
    }

    internal static int GetInternalErrorReturnCode(InternalErrorException* exception)
    {
        return *(int*)((nint)exception + 4);
    }

    internal static int GetTemplateLength(DataStream* stream)
    {
        return 0;
    }

    internal static int GetReplyType(DataStream* stream)
    {
        return 0;
    }

    internal static as400recio.Object* GetNewDataStream(DataStream* stream)
    {
        return null;
    }

    internal static int GetDataStreamField(DataStream* stream)
    {
        return *(int*)((nint)stream + 4);
    }

    internal static void SetCorrelation(DataStream* stream, int correlation)
    {
        cnp(stream, (ushort)correlation, 4);
    }

    internal static void SetLength(DataStream* stream, int len)
    {
        cnp(stream, (ushort)len, 0);
    }

    internal static void DestroyByteArray(as400recio.CByteArray* array)
    {
        bug((as400recio.CByteArrayBase*)array);
    }

    internal static int GetConnectionDroppedReturnCode(ConnectionDroppedException* exception)
    {
        return *(int*)((nint)exception + 4);
    }

    /// <summary>
    /// Reads offset 8 through cnm only when the byte vector at offset 16 holds more than 6 bytes
    /// (end at +20 minus begin at +16); shorter buffers give 0.
    /// </summary>
    internal static int GetCodePoint(DDMDataStream* stream)
    {
        if (*(int*)((nint)stream + 16 + 4) - *(int*)((nint)stream + 16) > 6)
        {
            return cnm((DataStream*)stream, 8);
        }

        return 0;
    }

    internal static int GetServerValue(AS400* system)
    {
        return *(int*)((nint)system + 228);
    }

    /// <summary>
    /// Releases the 60-byte head node whose pointer is the tree's first field.
    /// </summary>
    internal static void FreeTreeHead(std.gc* tree)
    {
        DeallocateArray((void*)*(int*)tree, 1u, 60u);
    }

    /// <summary>
    /// Zeroes the head pointer and size, then stores whatever bty returns as the head node.
    /// </summary>
    internal static std.gc* ConstructTree(std.gc* tree, std.gd* _Parg)
    {
        *(int*)tree = 0;
        *(int*)((nint)tree + 4) = 0;
        *(int*)tree = (int)bty(tree);
        return tree;
    }

    internal static std.ga* GetTreeHead(std.fz* tree, std.ga* result)
    {
        *(int*)result = *(int*)tree;
        return result;
    }

    internal static void DeallocateTreeNodes(std.gg* allocator, std.ge* _Ptr, uint _Count)
    {
        DeallocateArray((void*)_Ptr, _Count, 60u);
    }

    internal static std.gg* GetTreeAllocator(std.gc* tree)
    {
        return (std.gg*)tree;
    }

    /// <summary>
    /// Frees a subtree. For each node whose flag byte at offset 13 is zero, it recurses into the
    /// child at offset 8, moves on to the child at offset 0, passes the value at offset 16 to bpg
    /// and releases the 60-byte node. Recursion follows one child chain while the loop follows the
    /// other, and the loop stops at the first node whose flag byte is non-zero.
    /// </summary>
    internal static void EraseTree(std.fz* tree, std.ge* _Rootnode)
    {
        std.ge* node = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) == 0)
        {
            do
            {
                EraseTree(tree, (std.ge*)*(int*)((nint)node + 8));
                node = (std.ge*)*(int*)node;
                // The value is taken from _Rootnode, the node being freed, because node already
                // points at the next node to visit.
                std.gb* value = (std.gb*)((nint)_Rootnode + 16);
                bpg((AS400RecioString*)value);
                DeallocateArray((void*)_Rootnode, 1u, 60u);
                _Rootnode = node;
            }
            while (*(sbyte*)((nint)node + 13) == 0);
        }
    }

    internal static std.gh* ConstructTreeIterator(std.gh* iterator, std.ge* _Pnode, std.gf* _Plist)
    {
        *(int*)iterator = (int)_Pnode;
        return iterator;
    }

    internal static std.fu* GetObjectVectorBegin(std.gm* vector, std.fu* result)
    {
        *(int*)result = *(int*)vector;
        return result;
    }

    internal static void DestroyObjectVector(std.gm* vector)
    {
        TidyObjectVector(vector);
    }

    internal static void DestroyByteVector(std.cy* vector)
    {
        TidyByteVector(vector);
    }

    /// <summary>
    /// Vector layout: begin at 0, end at 4, end of storage at 8. The block is released as (storage
    /// end - begin) / 4 pointer elements, the same total it was allocated with, so
    /// DeallocateArray's header checks line up; all three fields are then zeroed. A vector whose
    /// begin is null is left untouched.
    /// </summary>
    internal static void TidyObjectVector(std.gm* vector)
    {
        uint first = (uint)(*(int*)vector);
        if (first != 0u)
        {
            DeallocateArray((void*)first, (uint)((int)((uint)(*(int*)((nint)vector + 8)) - first) >> 2), 4u);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    internal static void DestroyObjectRange(std.gm* vector, as400recio.CObject** _First, as400recio.CObject** _Last)
    {
    }

    /// <summary>
    /// Byte-vector counterpart of TidyObjectVector: storage end minus begin is already the byte
    /// count, passed with element size 1.
    /// </summary>
    internal static void TidyByteVector(std.cy* vector)
    {
        uint first = (uint)(*(int*)vector);
        if (first != 0u)
        {
            DeallocateArray((void*)first, (uint)(*(int*)((nint)vector + 8)) - first, 1u);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    internal static void DeallocateObjects(std.go* allocator, as400recio.CObject** _Ptr, uint _Count)
    {
        DeallocateArray((void*)_Ptr, _Count, 4u);
    }

    internal static std.go* GetObjectAllocator(std.gn* vector)
    {
        return (std.go*)vector;
    }

    internal static void DestroyObjectAllocator(std.gn* vector)
    {
    }

    /// <summary>
    /// memmove copies overlapping ranges correctly, so the range may move within the same vector;
    /// the length is the byte distance from _First to _Last.
    /// </summary>
    internal static void MoveObjectRange(std.gm* vector, as400recio.CObject** _First, as400recio.CObject** _Last, as400recio.CObject** _Dest)
    {
        memmove((void*)_Dest, (void*)_First, (uint)(int)((nint)_Last - (nint)_First));
    }

    internal static void DeallocateBytes(std.da* allocator, byte* _Ptr, uint _Count)
    {
        DeallocateArray((void*)_Ptr, _Count, 1u);
    }

    internal static std.da* GetByteAllocator(std.dc* vector)
    {
        return (std.da*)vector;
    }

    internal static void DestroyByteAllocator(std.dc* vector)
    {
    }

    internal static void DestroyByteRange(std.cy* vector, byte* _First, byte* _Last)
    {
    }

    internal static void MoveByteRange(std.cy* vector, byte* _First, byte* _Last, byte* _Dest)
    {
        memmove((void*)_Dest, (void*)_First, (uint)(int)((nint)_Last - (nint)_First));
    }

    /// <summary>
    /// Copies the pointer range as raw bytes and returns the destination end, dest plus the same
    /// byte count: for three pointers that is dest + 12.
    /// </summary>
    internal static as400recio.CObject** UninitializedMoveObjects(as400recio.CObject** _First, as400recio.CObject** _Last, as400recio.CObject** _Dest, std.go* _Al)
    {
        uint count = (uint)(int)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, count);
        return (as400recio.CObject**)((int)count + (nint)_Dest);
    }

    internal static byte* UninitializedMoveBytes(byte* _First, byte* _Last, byte* _Dest, std.da* _Al)
    {
        uint count = (uint)(int)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, count);
        return (byte*)((int)count + (nint)_Dest);
    }

    internal static std.ft* GetByteVectorBegin(std.cy* vector, std.ft* result)
    {
        *(int*)result = *(int*)vector;
        return result;
    }

    internal static std.gq* ConstructStringIterator(std.gq* iterator, AS400RecioString* str)
    {
        *(int*)iterator = (int)str;
        return iterator;
    }

    internal static byte* CopyBytes(byte* _First, byte* _Last, byte* _Dest)
    {
        uint count = (uint)(int)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, count);
        return (byte*)((int)count + (nint)_Dest);
    }

    internal static void FreeTreeNode(std.gc* tree, std.ge* _Pnode)
    {
        DeallocateArray((void*)_Pnode, 1u, 60u);
    }

    /// <summary>
    /// Destroys the stored value at offset 16 through bpg before releasing the 60-byte node, in the
    /// same order EraseTree uses.
    /// </summary>
    internal static void DestroyTreeNode(std.fz* tree, std.ge* _Newnode)
    {
        std.gb* value = (std.gb*)((nint)_Newnode + 16);
        bpg((AS400RecioString*)value);
        DeallocateArray((void*)_Newnode, 1u, 60u);
    }

    internal static as400recio.CObject* GetAS400ArrayClass(AS400Array* array)
    {
        return (as400recio.CObject*)vy;
    }

    internal static int GetArraySize(as400recio.CArrayBase* array)
    {
        return *(int*)((nint)array + 8);
    }

    /// <summary>
    /// Reads a 16-bit value at offset 12 and sign-extends it, so 0xFFFF comes back as -1.
    /// </summary>
    internal static int GetShortValue(Short* value)
    {
        return *(short*)((nint)value + 12);
    }

    internal static void DestroyShort(Short* value)
    {
        ctu((as400recio.Object*)value);
    }

    internal static void DestroyBin2(AS400Bin2* bin2)
    {
        ctu((as400recio.Object*)bin2);
    }

    internal static void SerializeBin2(AS400Bin2* bin2, as400recio.CArchive* archive)
    {
        SerializeObject((as400recio.CObject*)bin2, archive);
    }

    internal static int GetBin2ByteLength(AS400Bin2* bin2)
    {
        return 2;
    }

    /// <summary>
    /// Each AS400 data type reports a fixed type code and byte length: Bin2 uses 98 and 2 bytes,
    /// Bin4 66 and 4, Float4 102 and 4, while Float8 takes its length from arj.
    /// </summary>
    internal static sbyte GetBin2TypeCode(AS400Bin2* bin2)
    {
        return 98;
    }

    internal static as400recio.CObject* GetBin2Class(AS400Bin2* bin2)
    {
        return (as400recio.CObject*)xa;
    }

    internal static void DestroyBin4(AS400Bin4* bin4)
    {
        ctu((as400recio.Object*)bin4);
    }

    internal static void SerializeBin4(AS400Bin4* bin4, as400recio.CArchive* archive)
    {
        SerializeObject((as400recio.CObject*)bin4, archive);
    }

    internal static int GetBin4ByteLength(AS400Bin4* bin4)
    {
        return 4;
    }

    internal static sbyte GetBin4TypeCode(AS400Bin4* bin4)
    {
        return 66;
    }

    internal static as400recio.CObject* GetBin4Class(AS400Bin4* bin4)
    {
        return (as400recio.CObject*)xm;
    }

    internal static int GetByteArrayLength(AS400ByteArray* byteArray)
    {
        return *(int*)((nint)byteArray + 12);
    }

    internal static sbyte GetByteArrayTypeCode(AS400ByteArray* byteArray)
    {
        return 72;
    }

    internal static as400recio.CObject* GetByteArrayClass(AS400ByteArray* byteArray)
    {
        return (as400recio.CObject*)xv;
    }

    internal static int GetErrorCompletingRequestReturnCode(ErrorCompletingRequestException* exception)
    {
        return *(int*)((nint)exception + 4);
    }

    internal static int GetIllegalPathNameReturnCode(IllegalPathNameException* exception)
    {
        return *(int*)((nint)exception + 4);
    }

    /// <summary>
    /// Element 0 of the message array at offset 60, fetched through bzj.
    /// </summary>
    internal static AS400Message* GetFirstMessage(AS400Exception* exception)
    {
        return bzj((as400recio.CArrayOfAS400Message*)((nint)exception + 60), 0);
    }

    /// <summary>
    /// Self-assignment is skipped. Otherwise dest is resized with bzh to the source count at offset
    /// 8, then that many bytes are copied one at a time from the data pointer at offset 4; an empty
    /// source leaves dest with size 0.
    /// </summary>
    internal static void CopyByteArrayContents(as400recio.CArrayOfByte* dest, as400recio.CArrayOfByte* src)
    {
        if ((nint)dest != (nint)src)
        {
            bzh(dest, *(int*)((nint)src + 8), -1);
            int count = *(int*)((nint)src + 8);
            byte* source = (byte*)*(int*)((nint)src + 4);
            byte* target = (byte*)*(int*)((nint)dest + 4);
            if (count != 0)
            {
                do
                {
                    count--;
                    *target = *source;
                    target++;
                    source++;
                }
                while (count != 0);
            }
        }
    }

    /// <summary>
    /// Same pattern for messages, which are 296-byte elements copied one by one with byr rather
    /// than as raw bytes.
    /// </summary>
    internal static void CopyMessageArray(as400recio.CArrayOfAS400Message* dest, as400recio.CArrayOfAS400Message* src)
    {
        if ((nint)dest != (nint)src)
        {
            bzc(dest, *(int*)((nint)src + 8), -1);
            int count = *(int*)((nint)src + 8);
            AS400Message* source = (AS400Message*)*(int*)((nint)src + 4);
            AS400Message* target = (AS400Message*)*(int*)((nint)dest + 4);
            if (count != 0)
            {
                do
                {
                    count--;
                    AS400Message* current = target;
                    target = (AS400Message*)((nint)target + 296);
                    byr(current, source);
                    source = (AS400Message*)((nint)source + 296);
                }
                while (count != 0);
            }
        }
    }

    /// <summary>
    /// The unsigned comparison sends both indexes at or past the size and negative indexes to bov:
    /// -1 becomes 0xFFFFFFFF, which is never below the size.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U2)]
    internal static char GetCharAt(as400recio.CString* str, int nIndex)
    {
        std.aj* text = (std.aj*)((nint)str + 4);
        if ((uint)(*(int*)((nint)text + 16)) <= (uint)nIndex)
        {
            bov();
        }

        char* data = 8u > (uint)(*(int*)((nint)text + 20)) ? (char*)text : (char*)*(int*)text;
        return (char)(*(ushort*)(nIndex * 2 + (nint)data));
    }

    /// <summary>
    /// cInput is sign-extended when widened, so an sbyte of -1 compares against 0xFFFF; only values
    /// 0 to 127 compare against the code unit with the same number.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CharEquals(CWChar* ch, sbyte cInput)
    {
        return *(ushort*)ch == (ushort)cInput;
    }

    internal static CWChar* CharAt(AS400RecioString* str, CWChar* result, int index)
    {
        *(char*)result = GetCharAt((as400recio.CString*)str, index);
        return result;
    }

    internal static void DestroyStringBuffer(StringBuffer* buffer)
    {
        bpg((AS400RecioString*)buffer);
    }

    internal static int GetTextCodePage(AS400Text* text)
    {
        return GetConverterCodePage((Converter*)*(int*)((nint)text + 20));
    }

    /// <summary>
    /// Reads offset 4 of the data stream through cnm, the same offset that SetDataStreamCorrelation
    /// writes with cnp.
    /// </summary>
    internal static int GetDataStreamCorrelation(DDMDataStream* stream)
    {
        return cnm((DataStream*)stream, 4);
    }

    internal static int GetDataStreamInfo(DDMDataStream* stream)
    {
        return com(stream);
    }

    internal static void SetDataStreamCorrelation(DDMDataStream* stream, int correlation)
    {
        cnp((DataStream*)stream, (ushort)correlation, 4);
    }

    internal static void SetDataStreamLength(DDMDataStream* stream, int length)
    {
        cnp((DataStream*)stream, (ushort)length, 0);
    }

    /// <summary>
    /// The open-feedback getters read fixed offsets of the feedback bytes, through clp for offsets
    /// 41, 71, 73, 90 and 98 and through clj for 45, 49 and 53.
    /// </summary>
    internal static int ReadFeedbackOffset90(DDMS38OpenFeedback* feedback)
    {
        return clp((as400recio.CByteArray*)feedback, 90);
    }

    internal static int ReadFeedbackOffset53(DDMS38OpenFeedback* feedback)
    {
        return clj((as400recio.CByteArray*)feedback, 53);
    }

    internal static int ReadFeedbackOffset73(DDMS38OpenFeedback* feedback)
    {
        return clp((as400recio.CByteArray*)feedback, 73);
    }

    internal static int ReadFeedbackOffset41(DDMS38OpenFeedback* feedback)
    {
        return clp((as400recio.CByteArray*)feedback, 41);
    }

    internal static int GetReplyValue(DDMEndUnitOfWorkReply* reply)
    {
        return *(int*)((nint)reply + 44);
    }

    /// <summary>
    /// Runs bvo on the target first, then copies the byte vector embedded at offset 4 with cfe and
    /// the int at offset 24 directly.
    /// </summary>
    internal static DDMS38IOFB* CopyIofb(DDMS38IOFB* iofb, DDMS38IOFB* source)
    {
        bvo((as400recio.CByteArrayBase*)iofb);
        cfe((std.cy*)((nint)iofb + 4), (std.cy*)((nint)source + 4));
        *(int*)((nint)iofb + 24) = *(int*)((nint)source + 24);
        return iofb;
    }

    internal static void DestroyZonedDecimalField(ZonedDecimalFieldDescription* field)
    {
        bpo((FieldDescription*)field);
    }

    internal static int GetLongValue(Long* value)
    {
        return *(int*)((nint)value + 12);
    }

    internal static void DestroyLong(Long* value)
    {
        ctu((as400recio.Object*)value);
    }

    internal static void PrepareOpen(AS400File* file, int openType, int blockingFactor, int commitLockLevel)
    {
    }

    internal static void DestroyCacheRecords(DDMRecordCache* cache)
    {
        ceu((as400recio.CArrayOfRecordPointer*)((nint)cache + 12));
    }

    internal static void DestroySequentialFile(SequentialFile* file)
    {
        ccw((AS400File*)file);
    }

    /// <summary>
    /// Copies the record pointers that cde builds from the replies into recordsArray.
    /// </summary>
    internal static void GetRecordsFromReplies(AS400File* file, as400recio.CArrayOfReply* replys_, as400recio.CArrayOfRecordPointer* recordsArray)
    {
        CopyRecordArray(recordsArray, cde(file, replys_));
    }

    internal static void DestroyIofb(DDMS38IOFB* iofb)
    {
        bug((as400recio.CByteArrayBase*)iofb);
    }

    /// <summary>
    /// Shallow copy: only the 4-byte Record pointers are duplicated, so both arrays then refer to
    /// the same Record objects.
    /// </summary>
    internal static void CopyRecordArray(as400recio.CArrayOfRecordPointer* dest, as400recio.CArrayOfRecordPointer* src)
    {
        if ((nint)dest != (nint)src)
        {
            ces(dest, *(int*)((nint)src + 8), -1);
            int count = *(int*)((nint)src + 8);
            Record** source = (Record**)*(int*)((nint)src + 4);
            Record** target = (Record**)*(int*)((nint)dest + 4);
            if (count != 0)
            {
                do
                {
                    count--;
                    *(int*)target = *(int*)source;
                    target = (Record**)((nint)target + 4);
                    source = (Record**)((nint)source + 4);
                }
                while (count != 0);
            }
        }
    }

    /// <summary>
    /// Appends by growing the array to count + 1 with bzc, then copying newElement into slot count
    /// with byr; returns that slot index, so the first message added to an empty array returns 0.
    /// </summary>
    internal static int AddMessage(as400recio.CArrayOfAS400Message* messages, AS400Message* newElement)
    {
        int index = *(int*)((nint)messages + 8);
        bzc(messages, index + 1, -1);
        byr((AS400Message*)(index * 296 + *(int*)((nint)messages + 4)), newElement);
        return index;
    }

    /// <summary>
    /// Grows only when nIndex is at or past the current count, to nIndex + 1 elements; an existing
    /// slot is overwritten in place.
    /// </summary>
    internal static void SetMessageAtGrow(as400recio.CArrayOfAS400Message* messages, int nIndex, AS400Message* newElement)
    {
        if (nIndex >= *(int*)((nint)messages + 8))
        {
            bzc(messages, nIndex + 1, -1);
        }

        byr((AS400Message*)(nIndex * 296 + *(int*)((nint)messages + 4)), newElement);
    }

    /// <summary>
    /// Replaces the contents with the bytes from _First to _Last. When the new size exceeds
    /// capacity, the old block is released and a new one allocated and filled. When it fits but is
    /// longer than the current contents, the existing bytes are overwritten and the rest appended.
    /// Otherwise the whole range is moved over the start and end is set to begin + size.
    /// </summary>
    internal static void AssignBytes(std.cy* vector, byte* _First, byte* _Last, std.forward_iterator_tag __unnamed002)
    {
        int length = (int)((nint)_Last - (nint)_First);
        uint newSize = (uint)length;
        uint first = (uint)(*(int*)vector);
        uint oldSize = (uint)(*(int*)((nint)vector + 4)) - first;
        uint capacity = (uint)(*(int*)((nint)vector + 8)) - first;
        if (newSize > capacity)
        {
            if (newSize > uint.MaxValue)
            {
                bvc();
            }

            // Grows by half when that is enough: capacity 10 with new size 12 gives 15, while
            // capacity 10 with new size 20 takes 20 because 15 is too small.
            uint growth = capacity >> 1;
            uint newCapacity;
            if (capacity > uint.MaxValue - growth)
            {
                newCapacity = newSize;
            }
            else
            {
                uint geometric = growth + capacity;
                newCapacity = geometric >= newSize ? geometric : newSize;
            }

            // The old storage is released before the new block is allocated, so _First and _Last
            // must not point into this vector.
            if (first != 0u)
            {
                DeallocateArray((void*)first, capacity, 1u);
            }

            AllocateByteVector(vector, newCapacity);
            byte* buffer = (byte*)*(int*)vector;
            *(int*)((nint)vector + 4) = (int)UninitializedCopyBytes(_First, _Last, buffer, (std.da*)vector);
        }
        else if (newSize > oldSize)
        {
            // middle splits the source at the old size: with 4 old bytes and 6 new, 4 bytes are
            // moved over the existing contents and the last 2 are appended after the old end.
            byte* middle = (byte*)((int)oldSize + (nint)_First);
            memmove((void*)first, (void*)_First, (uint)(int)((nint)middle - (nint)_First));
            byte* end = (byte*)*(int*)((nint)vector + 4);
            *(int*)((nint)vector + 4) = (int)CopyBytes(middle, _Last, end);
        }
        else
        {
            byte* end = (byte*)(first + newSize);
            memmove((void*)first, (void*)_First, (uint)length);
            *(int*)((nint)vector + 4) = (int)end;
        }
    }

    /// <summary>
    /// Clears begin, end and storage end first, then allocates a block of _Newcapacity bytes,
    /// aligned when large, with end equal to begin (an empty vector) and storage end at begin +
    /// capacity. A zero capacity returns false and leaves all three fields null.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AllocateByteVector(std.cy* vector, uint _Newcapacity)
    {
        *(int*)vector = 0;
        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        if (_Newcapacity == 0u)
        {
            return false;
        }

        if (_Newcapacity > uint.MaxValue)
        {
            bvc();
        }

        void* buffer = AllocateArray(_Newcapacity, 1u, true);
        *(int*)vector = (int)buffer;
        *(int*)((nint)vector + 4) = (int)buffer;
        *(int*)((nint)vector + 8) = (int)((nint)buffer + (int)_Newcapacity);
        return true;
    }

    internal static byte* UninitializedCopyBytes(byte* _First, byte* _Last, byte* _Dest, std.da* _Al)
    {
        uint count = (uint)(int)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, count);
        return (byte*)((int)count + (nint)_Dest);
    }

    internal static void DestroyBinaryField(BinaryFieldDescription* field)
    {
        bpo((FieldDescription*)field);
    }

    /// <summary>
    /// Truncates the double at offset 16 toward zero: 2.9 gives 2 and -2.9 gives -2.
    /// </summary>
    internal static int GetDoubleValue(Double* value)
    {
        return (int)(*(double*)((nint)value + 16));
    }

    internal static void DestroyDouble(Double* value)
    {
        ctu((as400recio.Object*)value);
    }

    /// <summary>
    /// Same truncation for the float at offset 12, widened to double first.
    /// </summary>
    internal static int GetFloatValue(Float* value)
    {
        return (int)(double)(*(float*)((nint)value + 12));
    }

    internal static void DestroyFloat(Float* value)
    {
        ctu((as400recio.Object*)value);
    }

    internal static void DestroyFloat4(AS400Float4* float4)
    {
        ctu((as400recio.Object*)float4);
    }

    internal static int GetFloat8ByteLength(AS400Float8* float8)
    {
        return arj;
    }

    internal static sbyte GetFloat8TypeCode(AS400Float8* float8)
    {
        return 70;
    }

    internal static as400recio.CObject* GetFloat8Class(AS400Float8* float8)
    {
        return (as400recio.CObject*)ark;
    }

    internal static void DestroyFloat8(AS400Float8* float8)
    {
        ctu((as400recio.Object*)float8);
    }

    internal static void DestroyPackedDecimalField(PackedDecimalFieldDescription* field)
    {
        bpo((FieldDescription*)field);
    }

    internal static void DestroyTimestampField(TimestampFieldDescription* field)
    {
        bpo((FieldDescription*)field);
    }

    internal static void DestroyAccessPathFormat(QWHFDACPFormat* format)
    {
        cwo((RecordFormat*)format);
    }

    internal static void DestroyFieldFormat(QWHDRFFDFormat* format)
    {
        cwo((RecordFormat*)format);
    }

    /// <summary>
    /// Searches for _Needle in _Haystack from index _Start_at and returns the match index, or
    /// uint.MaxValue when there is none. An empty needle matches at _Start_at as long as the needle
    /// still fits from there. Example: haystack "abcabc", needle "ca", start 0: valid starts are 0
    /// to 4, the scan finds 'c' at 2, CompareChars confirms "ca", and 2 is returned.
    /// </summary>
    internal static uint FindSubstring(char* _Haystack, uint _Hay_size, uint _Start_at, char* _Needle, uint _Needle_size)
    {
        if (_Needle_size <= _Hay_size)
        {
            uint lastStart = _Hay_size - _Needle_size;
            if (_Start_at <= lastStart)
            {
                if (_Needle_size == 0u)
                {
                    return _Start_at;
                }

                // end is one past the last index where the needle can still begin, lastStart + 1
                // characters into the haystack.
                char* end = (char*)((int)(lastStart * 2u) + (nint)_Haystack + 2);
                char* position = (char*)((int)(_Start_at * 2u) + (nint)_Haystack);
                while (true)
                {
                    uint remaining = (uint)(int)((nint)end - (nint)position >> 1);
                    char* match = position;
                    if (0u >= remaining)
                    {
                        break;
                    }

                    ushort firstChar = *(ushort*)_Needle;
                    while (*(ushort*)match != firstChar)
                    {
                        match++;
                        remaining--;
                        if (0u >= remaining)
                        {
                            return uint.MaxValue;
                        }
                    }

                    if (match == null)
                    {
                        break;
                    }

                    if (CompareChars(match, _Needle, _Needle_size) == 0)
                    {
                        return (uint)(int)((nint)match - (nint)_Haystack >> 1);
                    }

                    // Resumes one past the rejected candidate, so overlapping matches are still
                    // found.
                    position = match + 1;
                }

                return uint.MaxValue;
            }
        }

        return uint.MaxValue;
    }

    internal static int GetFloat4ByteLength(AS400Float4* float4)
    {
        return 4;
    }

    internal static sbyte GetFloat4TypeCode(AS400Float4* float4)
    {
        return 102;
    }

    internal static as400recio.CObject* GetFloat4Class(AS400Float4* float4)
    {
        return (as400recio.CObject*)arf;
    }

    internal static as400recio.CObject* GetPackedDecimalClass(AS400PackedDecimal* packedDecimal)
    {
        return (as400recio.CObject*)ars;
    }

    internal static void DestroyPackedDecimal(AS400PackedDecimal* packedDecimal)
    {
        ctu((as400recio.Object*)packedDecimal);
    }

    /// <summary>
    /// Digits at offset 12 give digits / 2 + 1 bytes: 7 digits need 4 bytes and 8 digits need 5.
    /// </summary>
    internal static int GetPackedDecimalByteLength(AS400PackedDecimal* packedDecimal)
    {
        return *(int*)((nint)packedDecimal + 12) / 2 + 1;
    }

    internal static sbyte GetPackedDecimalTypeCode(AS400PackedDecimal* packedDecimal)
    {
        return 80;
    }

    internal static int GetPackedDecimalDigits(AS400PackedDecimal* packedDecimal)
    {
        return *(int*)((nint)packedDecimal + 12);
    }

    internal static int GetPackedDecimalScale(AS400PackedDecimal* packedDecimal)
    {
        return *(int*)((nint)packedDecimal + 16);
    }

    /// <summary>
    /// The counter at offset 188 runs from 1 to 32767. Once it exceeds 32766 it is reset to 0
    /// before the increment, so the id after 32767 is 1.
    /// </summary>
    internal static int NextCorrelationId(AS400Server* server)
    {
        if (*(int*)((nint)server + 188) > 32766)
        {
            *(int*)((nint)server + 188) = 0;
        }

        int next = *(int*)((nint)server + 188) + 1;
        int result = next;
        *(int*)((nint)server + 188) = next;
        return result;
    }

    /// <summary>
    /// Searches the vector at offset 136 for the first entry equal to correlation, bounded by the
    /// count at offset 172. Only that one entry is removed, through buo, and the vector's own count
    /// at offset 36 is lowered by one; a value not found leaves everything unchanged.
    /// </summary>
    internal static void RemoveCorrelation(AS400Server* server, int correlation)
    {
        int index = 0;
        if (0 < *(int*)((nint)server + 172))
        {
            Vector* correlations = (Vector*)((nint)server + 136);
            do
            {
                if ((nint)bro(correlations, index) == correlation)
                {
                    if (index < *(int*)((nint)correlations + 36))
                    {
                        buo((as400recio.CObArrayBase*)((nint)correlations + 12), index, 1);
                        *(int*)((nint)correlations + 36) = *(int*)((nint)correlations + 36) + -1;
                    }

                    return;
                }

                index = index + 1;
            }
            while (index < *(int*)((nint)server + 172));
        }
    }

    internal static void DestroyInputStream(InputStream* stream)
    {
        ctu((as400recio.Object*)stream);
    }

    internal static void DestroyText(AS400Text* text)
    {
        ctu((as400recio.Object*)text);
    }

    /// <summary>
    /// After the base object is handled, the int at offset 16 is written when the archive is
    /// storing and read otherwise; with IsStoring as shown returning 0, the read branch runs.
    /// </summary>
    internal static void SerializeText(AS400Text* text, as400recio.CArchive* archive)
    {
        SerializeObject((as400recio.CObject*)text, archive);
        if (IsStoring(archive) != 0)
        {
            WriteInt(archive, *(int*)((nint)text + 16));
        }
        else
        {
            ReadInt(archive, (int*)((nint)text + 16));
        }
    }

    internal static int GetTextLength(AS400Text* text)
    {
        return *(int*)((nint)text + 16);
    }

    internal static sbyte GetTextType(AS400Text* text)
    {
        return *(sbyte*)((nint)text + 12);
    }

    internal static as400recio.CObject* GetTextClass(AS400Text* text)
    {
        return (as400recio.CObject*)aty;
    }

    internal static std.ft* GetByteVectorEnd(std.cy* vector, std.ft* result)
    {
        *(int*)result = *(int*)((nint)vector + 4);
        return result;
    }

    internal static as400recio.CObject* GetZonedDecimalClass(AS400ZonedDecimal* zonedDecimal)
    {
        return (as400recio.CObject*)aut;
    }

    internal static void DestroyZonedDecimal(AS400ZonedDecimal* zonedDecimal)
    {
        ctu((as400recio.Object*)zonedDecimal);
    }

    /// <summary>
    /// Byte length and digit count come from the same field at offset 12, so a zoned value reports
    /// as many bytes as digits.
    /// </summary>
    internal static int GetZonedDecimalByteLength(AS400ZonedDecimal* zonedDecimal)
    {
        return *(int*)((nint)zonedDecimal + 12);
    }

    internal static sbyte GetZonedDecimalTypeCode(AS400ZonedDecimal* zonedDecimal)
    {
        return 83;
    }

    internal static int GetZonedDecimalDigits(AS400ZonedDecimal* zonedDecimal)
    {
        return *(int*)((nint)zonedDecimal + 12);
    }

    internal static int GetZonedDecimalScale(AS400ZonedDecimal* zonedDecimal)
    {
        return *(int*)((nint)zonedDecimal + 16);
    }

    /// <summary>
    /// Sizes ba to the count at offset 40, then copies that many bytes from the buffer at offset 16
    /// through bxv, starting at index 0 in both.
    /// </summary>
    internal static void CopyToByteArray(ByteArrayOutputStream* stream, as400recio.CByteArray* ba)
    {
        buh((as400recio.CByteArrayBase*)ba, *(int*)((nint)stream + 40), -1);
        bxv((as400recio.CByteArray*)((nint)stream + 16), 0, ba, 0, *(int*)((nint)stream + 40));
    }

    internal static as400recio.CArchive* WriteInt(as400recio.CArchive* archive, int i)
    {
        return archive;
    }

    internal static as400recio.CArchive* ReadInt(as400recio.CArchive* archive, int* i)
    {
        return archive;
    }

    internal static int IsStoring(as400recio.CArchive* archive)
    {
        return 0;
    }

    /// <summary>
    /// Reads only the part of the buffer not yet filled: the byte vector's length minus the offset
    /// held at +40. For a 40-byte buffer with 20 bytes present, 20 bytes are requested into index
    /// 20 through cno.
    /// </summary>
    internal static int ReadRemainingData(DataStream* stream, InputStream* @in)
    {
        int size = *(int*)((nint)stream + 16 + 4) - *(int*)((nint)stream + 16);
        int offset = *(int*)((nint)stream + 40);
        return cno(@in, (as400recio.CByteArray*)((nint)stream + 12), offset, size - offset);
    }

    internal static void SerializeObject(as400recio.CObject* obj, as400recio.CArchive* ar)
    {
    }

    /// <summary>
    /// Maps a small return code to an error number; only 1 to 3 have their own values, and
    /// everything else, including 0 and negatives, maps to 130. The other MapReturnCodeGroup tables
    /// follow the same default.
    /// </summary>
    internal static uint MapReturnCodeGroupA(int returnCode)
    {
        switch (returnCode)
        {
        case 1:
            return 140;
        case 2:
            return 141;
        case 3:
            return 142;
        default:
            return 130;
        }
    }

    internal static void FreeListHeadNode(std.dg* list)
    {
        DeallocateArray((void*)*(int*)list, 1u, 12u);
    }

    internal static void DeallocateListNodes(std.de* allocator, std.ct* _Ptr, uint _Count)
    {
        DeallocateArray((void*)_Ptr, _Count, 12u);
    }

    internal static std.de* GetListAllocator(std.cu* list)
    {
        return (std.de*)list;
    }

    internal static void DestroyListNodePointer(std.de* allocator, std.ct** _Ptr)
    {
    }

    internal static void DestroyRuntimeClassPointer(std.de* allocator, as400recio.CRuntimeClass** _Ptr)
    {
    }

    internal static std.co* GetStringEnd(std.aj* str, std.co* result)
    {
        char* data = 8u > (uint)(*(int*)((nint)str + 20)) ? (char*)str : (char*)*(int*)str;
        *(int*)result = (int)(*(int*)((nint)str + 16) * 2 + (nint)data);
        return result;
    }

    internal static std.co* GetStringBegin(std.aj* str, std.co* result)
    {
        char* data = 8u > (uint)(*(int*)((nint)str + 20)) ? (char*)str : (char*)*(int*)str;
        *(int*)result = (int)data;
        return result;
    }

    internal static CTCSocket* ConstructSocket(CTCSocket* tcpSocket, uint sock, [MarshalAs(UnmanagedType.U1)] bool bIsBlocking)
    {
        *(int*)tcpSocket = (int)sock;
        *(bool*)((nint)tcpSocket + 4) = bIsBlocking;

        InputStream* inputMemory = (InputStream*)@new(16u);
        var inputConstructed = false;
        InputStream* inputStream;
        try
        {
            if (inputMemory != null)
            {
                inputStream = cjp(inputMemory, tcpSocket);
                inputConstructed = true;
            }
            else
            {
                inputStream = null;
                inputConstructed = true;
            }
        }
        finally
        {
            // constructed stays false only when the constructor call throws, so the raw 16 bytes
            // are released before the exception leaves and a successful build never reaches the
            // delete.
            if (!inputConstructed)
            {
                delete((void*)inputMemory, 16u);
            }
        }

        *(int*)((nint)tcpSocket + 8) = (int)inputStream;
        OutputStream* outputMemory = (OutputStream*)@new(16u);
        var outputConstructed = false;
        OutputStream* outputStream;
        try
        {
            if (outputMemory != null)
            {
                outputStream = cvm(outputMemory, tcpSocket);
                outputConstructed = true;
            }
            else
            {
                outputStream = null;
                outputConstructed = true;
            }
        }
        finally
        {
            if (!outputConstructed)
            {
                delete((void*)outputMemory, 16u);
            }
        }

        *(int*)((nint)tcpSocket + 12) = (int)outputStream;
        *(int*)((nint)tcpSocket + 16) = 0;

        return tcpSocket;
    }

    internal static as400recio.CTime* InitializeTime(as400recio.CTime* time)
    {
        *(long*)time = 0L;
        return time;
    }

    internal static as400recio.CTime* ResetTime(as400recio.CTime* time)
    {
        *(long*)time = 0L;
        return time;
    }

    internal static int ReadFeedbackOffset71(DDMS38OpenFeedback* feedback)
    {
        return clp((as400recio.CByteArray*)feedback, 71);
    }

    /// <summary>
    /// Sets the byte at offset 10 to 1, which makes PositionCache refuse, clears the bytes at 8 and
    /// 9, sets the current index at 4 to -1 and the int at 32 to 0, and shrinks the record array at
    /// 12 to zero entries through ces.
    /// </summary>
    internal static void ResetCache(DDMRecordCache* cache)
    {
        *(sbyte*)((nint)cache + 10) = 1;
        *(sbyte*)((nint)cache + 8) = 0;
        *(sbyte*)((nint)cache + 9) = 0;
        *(int*)((nint)cache + 4) = -1;
        *(int*)((nint)cache + 32) = 0;
        ces((as400recio.CArrayOfRecordPointer*)((nint)cache + 12), 0, -1);
    }

    /// <summary>
    /// Fails while the byte at offset 10 is set. Otherwise cpa looks up the record number, and a
    /// non-negative index becomes the current position at offset 4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PositionCache(DDMRecordCache* cache, int recordNumber)
    {
        if (*(byte*)((nint)cache + 10) != 0)
        {
            return false;
        }

        int index = cpa(cache, recordNumber);
        if (index > -1)
        {
            *(int*)((nint)cache + 4) = index;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds a 16-byte request stream with cpk, using the same allocate-then-roll-back pattern as
    /// ConstructSocket. It then writes five fixed 16-bit values at offsets 6 to 14 through cnp, the
    /// call SetLength and SetCorrelation use with offsets 0 and 4. The values at 6 and 10, 10 and
    /// 6, each equal 16 minus their offset.
    /// </summary>
    internal static DDMRequestDataStream* CreateBasicRequest()
    {
        DDMRequestDataStream* memory = (DDMRequestDataStream*)@new(44u);
        var constructed = false;
        DDMRequestDataStream* request;
        try
        {
            if (memory != null)
            {
                request = cpk(memory, 16);
                constructed = true;
            }
            else
            {
                request = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory, 44u);
            }
        }

        cnp((DataStream*)request, 10, 6);
        cnp((DataStream*)request, 4205, 8);
        cnp((DataStream*)request, 6, 10);
        cnp((DataStream*)request, 4514, 12);
        cnp((DataStream*)request, 3, 14);
        return request;
    }

    /// <summary>
    /// 22-byte request: offset 6 gets 16 and offset 10 gets 12, again 22 minus the offset, and the
    /// first 8 bytes of dclName are copied to index 14 of the data array at offset 12.
    /// </summary>
    internal static DDMRequestDataStream* CreateFileRequest(as400recio.CByteArray* dclName)
    {
        DDMRequestDataStream* memory = (DDMRequestDataStream*)@new(44u);
        var constructed = false;
        DDMRequestDataStream* request;
        try
        {
            if (memory != null)
            {
                request = cpk(memory, 22);
                constructed = true;
            }
            else
            {
                request = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory, 44u);
            }
        }

        cnp((DataStream*)request, 16, 6);
        cnp((DataStream*)request, 53255, 8);
        cnp((DataStream*)request, 12, 10);
        cnp((DataStream*)request, 4406, 12);
        bxv(dclName, 0, (as400recio.CByteArray*)((nint)request + 12), 14, 8);

        return request;
    }

    /// <summary>
    /// The buffer is the UFCB length plus 26 bytes: fixed values in bytes 0 to 13, 8 bytes of
    /// dclName at 14, 4 bytes of values at 22, and the UFCB copied from 26. For a 100-byte UFCB the
    /// buffer is 126 bytes, offset 6 gets 120 and offset 22 gets 104, each the byte count from that
    /// offset to the end.
    /// </summary>
    internal static DDMRequestDataStream* CreateOpenRequest(as400recio.CByteArray* ufcb, as400recio.CByteArray* dclName)
    {
        DDMRequestDataStream* memory = (DDMRequestDataStream*)@new(44u);
        var constructed = false;
        DDMRequestDataStream* request;
        try
        {
            if (memory != null)
            {
                // The UFCB length is its byte vector's end minus begin, read from the vector
                // embedded at offset 4 of the CByteArray.
                int ufcbLength = *(int*)((nint)ufcb + 4 + 4) - *(int*)((nint)ufcb + 4);
                request = cpk(memory, ufcbLength + 26);
                constructed = true;
            }
            else
            {
                request = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory, 44u);
            }
        }

        std.cy* ufcbBytes = (std.cy*)((nint)ufcb + 4);
        cnp((DataStream*)request, (ushort)(*(int*)((nint)ufcbBytes + 4) - *(int*)ufcbBytes + 20), 6);
        cnp((DataStream*)request, 53265, 8);
        cnp((DataStream*)request, 12, 10);
        cnp((DataStream*)request, 4406, 12);
        as400recio.CByteArray* requestData = (as400recio.CByteArray*)((nint)request + 12);
        bxv(dclName, 0, requestData, 14, 8);
        cnp((DataStream*)request, (ushort)(*(int*)((nint)ufcbBytes + 4) - *(int*)ufcbBytes + 4), 22);
        cnp((DataStream*)request, 53535, 24);
        bxv(ufcb, 0, requestData, 26, *(int*)((nint)ufcbBytes + 4) - *(int*)ufcbBytes);

        return request;
    }

    /// <summary>
    /// Same layout as CreateFileRequest, except the value at offset 6 is computed from the stream's
    /// own byte vector: end minus begin minus 6, so a 22-byte buffer yields 16.
    /// </summary>
    internal static DDMRequestDataStream* CreateFileRequestWithLength(as400recio.CByteArray* dclName)
    {
        DDMRequestDataStream* memory = (DDMRequestDataStream*)@new(44u);
        var constructed = false;
        DDMRequestDataStream* request;
        try
        {
            if (memory != null)
            {
                request = cpk(memory, 22);
                constructed = true;
            }
            else
            {
                request = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory, 44u);
            }
        }

        cnp((DataStream*)request, (ushort)(*(int*)((nint)request + 16 + 4) - *(int*)((nint)request + 16) - 6), 6);
        cnp((DataStream*)request, 53267, 8);
        cnp((DataStream*)request, 12, 10);
        cnp((DataStream*)request, 4406, 12);
        bxv(dclName, 0, (as400recio.CByteArray*)((nint)request + 12), 14, 8);

        return request;
    }

    internal static int ReadFeedbackOffset98(DDMS38OpenFeedback* feedback)
    {
        return clp((as400recio.CByteArray*)feedback, 98);
    }

    internal static int ReadFeedbackOffset45(DDMS38OpenFeedback* feedback)
    {
        return clj((as400recio.CByteArray*)feedback, 45);
    }

    internal static int ReadFeedbackOffset49(DDMS38OpenFeedback* feedback)
    {
        return clj((as400recio.CByteArray*)feedback, 49);
    }

    internal static int GetDecimalValue(Decimal* value)
    {
        return (int)(*(double*)((nint)value + 16));
    }

    /// <summary>
    /// Scans forward from _Off for _Ch and returns its index, or uint.MaxValue; an offset at or
    /// past the size returns uint.MaxValue without scanning.
    /// </summary>
    internal static uint FindChar(std.aj* str, [MarshalAs(UnmanagedType.U2)] char _Ch, uint _Off)
    {
        char* data = 8u > (uint)(*(int*)((nint)str + 20)) ? (char*)str : (char*)*(int*)str;
        uint size = (uint)(*(int*)((nint)str + 16));
        if (_Off < size)
        {
            uint remaining = size - _Off;
            char* position = (char*)((int)(_Off * 2u) + (nint)data);
            while (0u < remaining)
            {
                if (*(ushort*)position == _Ch)
                {
                    if (position != null)
                    {
                        return (uint)(int)((nint)position - (nint)data >> 1);
                    }

                    break;
                }

                position++;
                remaining--;
            }
        }

        return uint.MaxValue;
    }

    /// <summary>
    /// Codes 10 and 11 share 130 with the default, so after mapping they cannot be told apart from
    /// unknown codes.
    /// </summary>
    internal static uint MapReturnCodeGroupB(int returnCode)
    {
        switch (returnCode)
        {
        case 1:
            return 143;
        case 2:
            return 136;
        case 3:
            return 139;
        case 4:
            return 138;
        case 5:
            return 144;
        case 6:
            return 145;
        case 7:
            return 146;
        case 8:
            return 137;
        case 9:
            return 147;
        case 10:
        case 11:
            return 130;
        case 12:
            return 148;
        case 13:
            return 149;
        default:
            return 130;
        }
    }

    internal static uint MapReturnCodeGroupC(int returnCode)
    {
        switch (returnCode)
        {
        case 1:
            return 147;
        case 2:
            return 150;
        case 3:
            return 151;
        case 4:
            return 152;
        case 5:
            return 153;
        default:
            return 130;
        }
    }

    internal static uint MapReturnCodeGroupD(int returnCode)
    {
        switch (returnCode)
        {
        case 1:
            return 154;
        case 2:
            return 155;
        case 3:
            return 156;
        case 4:
            return 157;
        case 5:
            return 158;
        case 6:
            return 130;
        default:
            return 130;
        }
    }

    /// <summary>
    /// Allocates 292 bytes and constructs them with bpn, releasing the block if that throws; a null
    /// allocation yields null.
    /// </summary>
    internal static as400recio.CObject* CreateFieldDescription()
    {
        FieldDescription* memory = (FieldDescription*)@new(292u);
        var constructed = false;
        FieldDescription* field;
        try
        {
            if (memory != null)
            {
                field = bpn(memory);
                constructed = true;
            }
            else
            {
                field = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory, 292u);
            }
        }

        return (as400recio.CObject*)field;
    }

    internal static int GetAllowNull(FieldDescription* field)
    {
        return *(int*)((nint)field + 52);
    }

    internal static AS400DataType* GetDataType(FieldDescription* field)
    {
        return (AS400DataType*)*(int*)((nint)field + 96);
    }

    internal static as400recio.CObject* GetFieldObject(FieldDescription* field)
    {
        return (as400recio.CObject*)*(int*)((nint)field + 140);
    }

    internal static int GetFieldAttribute(FieldDescription* field)
    {
        return *(int*)((nint)field + 168);
    }

    internal static void SetAllowNull(FieldDescription* field, int allowNull)
    {
        *(int*)((nint)field + 52) = allowNull;
    }

    internal static std.fp* GetTreeHead(std.fz* tree, std.fp* result)
    {
        *(int*)result = *(int*)tree;
        return result;
    }

    internal static uint MapReturnCodeGroupE(int returnCode)
    {
        switch (returnCode)
        {
        case 1:
            return 187;
        case 2:
            return 188;
        case 3:
            return 189;
        case 4:
            return 190;
        case 5:
            return 191;
        case 6:
            return 192;
        case 7:
            return 193;
        case 8:
            return 194;
        case 9:
            return 195;
        default:
            return 130;
        }
    }

    /// <summary>
    /// Passes the socket handle stored at offset 12 to cne together with the buffer, offset and
    /// length.
    /// </summary>
    internal static int ReadInputStream(InputStream* stream, as400recio.CByteArray* b, int offset, int len)
    {
        return cne(*(int*)((nint)stream + 12), b, offset, len);
    }

    internal static uint MapReturnCodeGroupF(int returnCode)
    {
        switch (returnCode)
        {
        case 1:
            return 196;
        case 2:
            return 197;
        case 3:
            return 198;
        case 4:
            return 199;
        case 5:
            return 200;
        case 6:
            return 130;
        case 7:
            return 201;
        case 8:
            return 202;
        case 9:
            return 203;
        default:
            return 130;
        }
    }

    /// <summary>
    /// The Monitor is used directly as a critical section, so it must have been initialized before
    /// EnterMonitor or LeaveMonitor touch it and must not be used after this call.
    /// </summary>
    internal static void DestroyMonitor(Monitor* m)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)m);
    }

    /// <summary>
    /// HandleProcessCorruptedStateExceptions lets the filter see structured exceptions that managed
    /// code otherwise cannot catch. Only the one whose code matches the filter value is swallowed,
    /// and then the caller continues without holding the lock and without an error.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static void EnterMonitor(Monitor* m)
    {
        try
        {
            EnterCriticalSection((_RTL_CRITICAL_SECTION*)m);
        }
        catch when (Marshal.GetExceptionCode() == -1073741819)
        {
        }
    }

    [HandleProcessCorruptedStateExceptions]
    internal static void LeaveMonitor(Monitor* m)
    {
        try
        {
            LeaveCriticalSection((_RTL_CRITICAL_SECTION*)m);
        }
        catch when (Marshal.GetExceptionCode() == -1073741819)
        {
        }
    }

    internal static void DestroyConverter(Converter* converter)
    {
        ctu((as400recio.Object*)converter);
    }

    internal static int GetConverterCodePage(Converter* converter)
    {
        return *(int*)((nint)converter + 16);
    }

    /// <summary>
    /// Returns bbp, or 2 when bbp is zero.
    /// </summary>
    internal static int GetConfiguredValue()
    {
        return bbp != 0 ? bbp : 2;
    }

    internal static void SetPort(TcpRpc* rpc, int nPort)
    {
        *(int*)((nint)rpc + 592) = nPort;
    }

    internal static int GetTcpRpcOption(TcpRpc* rpc)
    {
        return *(int*)((nint)rpc + 596);
    }

    /// <summary>
    /// When the flag byte at offset 576 is set, builds a new 20-byte blocking socket around the
    /// handle at offset 572 and stores it at offset 588, replacing the pointer held there. The
    /// pointer at 588 is returned either way.
    /// </summary>
    internal static CTCSocket* GetSocket(TcpRpc* rpc)
    {
        if (*(byte*)((nint)rpc + 576) != 0)
        {
            var memory = (CTCSocket*)@new(20u);
            var constructed = false;
            CTCSocket* newSocket;
            try
            {
                if (memory != null)
                {
                    newSocket = ConstructSocket(memory, (uint)(*(int*)((nint)rpc + 572)), true);
                    constructed = true;
                }
                else
                {
                    newSocket = null;
                    constructed = true;
                }
            }
            finally
            {
                if (!constructed)
                {
                    delete((void*)memory, 20u);
                }
            }

            *(int*)((nint)rpc + 588) = (int)newSocket;
        }

        return (CTCSocket*)*(int*)((nint)rpc + 588);
    }

    internal static int GetNullPointerReturnCode(NullPointerException* exception)
    {
        return *(int*)((nint)exception + 4);
    }

    /// <summary>
    /// Copies the ints at offsets 8 and 4 and leaves the first 4 bytes of dest unchanged.
    /// </summary>
    internal static as400recio.Object* CopyObject(as400recio.Object* dest, as400recio.Object* src)
    {
        *(int*)((nint)dest + 8) = *(int*)((nint)src + 8);
        *(int*)((nint)dest + 4) = *(int*)((nint)src + 4);
        return dest;
    }

    /// <summary>
    /// Builds an 8-byte tree header, with head and size zeroed and the head then taken from cva,
    /// and publishes it in bcr. A null allocation leaves bcr null, and if construction throws the
    /// block is released.
    /// </summary>
    internal static void CreateGlobalTree()
    {
        std.jb* memory = (std.jb*)@new(8u);
        var constructed = false;
        std.jb* tree;
        try
        {
            if (memory != null)
            {
                *(int*)memory = 0;
                *(int*)((nint)memory + 4) = 0;
                *(int*)memory = (int)cva((std.je*)memory);
                tree = memory;
                constructed = true;
            }
            else
            {
                tree = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory, 8u);
            }
        }

        bcr = tree;
    }

    internal static std.bx* GetContainerHead(std.cm* container, std.bx* result)
    {
        *(int*)result = *(int*)container;
        return result;
    }

    internal static void FreeCallbackHead(std.df* container)
    {
        DeallocateArray((void*)*(int*)container, 1u, 12u);
    }

    internal static void DestroyContainer(std.cm* container)
    {
        cup(container);
    }

    internal static std.cl* GetContainerHead(std.cm* container, std.cl* result)
    {
        *(int*)result = *(int*)container;
        return result;
    }

    internal static std.iy* GetCallbackBegin(std.ja* callbacks, std.iy* result)
    {
        *(int*)result = *(int*)callbacks;
        return result;
    }

    internal static void DeallocateCallbackNodes(std.jg* allocator, std.jd* _Ptr, uint _Count)
    {
        DeallocateArray((void*)_Ptr, _Count, 24u);
    }

    internal static std.jg* GetCallbackAllocator(std.je* callbacks)
    {
        return (std.jg*)callbacks;
    }

    /// <summary>
    /// Same traversal as EraseTree, for 24-byte nodes that hold no value needing destruction.
    /// </summary>
    internal static void EraseCallbackTree(std.ja* callbacks, std.jd* _Rootnode)
    {
        std.jd* node = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) == 0)
        {
            do
            {
                EraseCallbackTree(callbacks, (std.jd*)*(int*)((nint)node + 8));
                node = (std.jd*)*(int*)node;
                DeallocateArray((void*)_Rootnode, 1u, 24u);
                _Rootnode = node;
            }
            while (*(sbyte*)((nint)node + 13) == 0);
        }
    }

    internal static void DeallocateFunctionList(std.dd* allocator, std.cq* _Ptr, uint _Count)
    {
        DeallocateArray((void*)_Ptr, _Count, 12u);
    }

    internal static std.dd* GetFunctionListAllocator(std.cr* list)
    {
        return (std.dd*)list;
    }

    internal static void DestroyFunctionPointer(std.dd* allocator, std.cq** _Ptr)
    {
    }

    internal static void DestroyIntPointer(std.dd* allocator, int* _Ptr)
    {
    }

    /// <summary>
    /// Returns -1 when no socket handle is stored at offset 12; otherwise returns the result of
    /// cnf.
    /// </summary>
    internal static int WriteOutputStream(OutputStream* output, as400recio.CByteArray* data, int offset, int len)
    {
        uint stream = (uint)(*(int*)((nint)output + 12));
        if (stream != 0u)
        {
            return cnf(stream, data, offset, len);
        }

        return -1;
    }

    internal static void Print(PrintWriter* writer, sbyte c)
    {
    }

    internal static void Print(PrintWriter* writer, sbyte* str)
    {
    }

    internal static void PrintLine(PrintWriter* writer, sbyte* str)
    {
    }

    internal static void Print(PrintWriter* writer, AS400RecioString* s)
    {
        bpg(s);
    }

    internal static void PrintLine(PrintWriter* writer, AS400RecioString* s)
    {
        bpg(s);
    }

    /// <summary>
    /// Returns the index of the first haystack character, from _Start_at on, that equals any needle
    /// character, or uint.MaxValue. Example: haystack "hello", needle "lo", start 0 returns 2,
    /// because 'l' at 2 comes before 'o' at 4. An empty needle, or a start at or past the size,
    /// returns uint.MaxValue.
    /// </summary>
    internal static uint FindFirstOf(char* _Haystack, uint _Hay_size, uint _Start_at, char* _Needle, uint _Needle_size)
    {
        if (_Needle_size != 0u && _Start_at < _Hay_size)
        {
            char* end = (char*)((int)(_Hay_size * 2u) + (nint)_Haystack);
            char* position = (char*)((int)(_Start_at * 2u) + (nint)_Haystack);
            while ((nuint)(nint)position < (nuint)(nint)end)
            {
                uint remaining = _Needle_size;
                char* candidate = _Needle;
                ushort current = *(ushort*)position;
                do
                {
                    if (*(ushort*)candidate == current)
                    {
                        return (uint)(int)((nint)position - (nint)_Haystack >> 1);
                    }

                    candidate++;
                    remaining--;
                }
                while (0u < remaining);

                position++;
            }
        }

        return uint.MaxValue;
    }

    /// <summary>
    /// Clearing the flag also zeroes the int at offset 332, so that field is only kept while the
    /// field is marked variable length.
    /// </summary>
    internal static void SetVariableLength(VariableLengthFieldDescription* field, [MarshalAs(UnmanagedType.U1)] bool value)
    {
        *(bool*)((nint)field + 336) = value;
        if (!value)
        {
            *(int*)((nint)field + 332) = 0;
        }
    }

    /// <summary>
    /// cxt returns the index of obj, searching from 0, and a negative index means absent and
    /// returns false. A found index within the count at offset 36 is removed with buo and the count
    /// lowered by one.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RemoveElement(Vector* vector, as400recio.CObject* obj)
    {
        int index = cxt(vector, obj, 0);
        if (index >= 0)
        {
            if (index < *(int*)((nint)vector + 36))
            {
                buo((as400recio.CObArrayBase*)((nint)vector + 12), index, 1);
                *(int*)((nint)vector + 36) = *(int*)((nint)vector + 36) + -1;
            }

            return true;
        }

        return false;
    }

    internal static void DestroyKeyedFile(KeyedFile* file)
    {
        ccw((AS400File*)file);
    }

    /// <summary>
    /// cyr always runs, and the 168-byte block is released only when bit 0 of flags is set; the
    /// pointer is returned either way.
    /// </summary>
    internal static void* DeleteRecordDescription(AS400FileRecordDescription* description, uint flags)
    {
        cyr(description);

        if ((flags & 1u) != 0u)
        {
            delete((void*)description, 168u);
        }

        return (void*)description;
    }

    internal static int DDM_GetLastError()
    {
        return bhw;
    }

    internal static void DoNothing()
    {
    }

    internal static int UserVerifyCertificate(HWND__* hwndParent, _SSLPARAMS* pSSLParams)
    {
        return 0;
    }

    /// <summary>
    /// Creates the SSL object from the context at offset 4, stores it at offset 8, binds it to
    /// socket s and runs the handshake; a handshake result of -1 returns -542. If the crypt32
    /// handle is missing and LoadCrypt32 returns 0, the verify result at offset 84 is set to 40 and
    /// czl runs without a certificate. Otherwise a missing peer certificate returns -203, while a
    /// present one replaces the context at offset 12, is verified, and the OpenSSL copy is freed
    /// before 0 is returned.
    /// </summary>
    internal static int NLSSL_Connect(_SSLPARAMS* pSSL, int s)
    {
        ssl_st* ssl = SSL_new((ssl_ctx_st*)*(int*)((nint)pSSL + 4));
        *(int*)((nint)pSSL + 8) = (int)ssl;
        SSL_set_fd(ssl, s);

        if (SSL_connect((ssl_st*)*(int*)((nint)pSSL + 8)) == -1)
        {
            // Only the return value of SSL_connect decides failure here; the SSL_get_error result
            // is not kept.
            SSL_get_error((ssl_st*)*(int*)((nint)pSSL + 8), -1);
            return -542;
        }

        if (hCryptLib == null && LoadCrypt32() == 0)
        {
            *(int*)((nint)pSSL + 84) = 40;
            czl(pSSL);
        }
        else
        {
            x509_st* peerCertificate = SSL_get_peer_certificate((ssl_st*)*(int*)((nint)pSSL + 8));

            if (peerCertificate == null)
            {
                return -203;
            }

            // Any certificate context left from an earlier connect is destroyed first, so the
            // field holds only the current peer's.
            uint oldCertificate = (uint)(*(int*)((nint)pSSL + 12));

            if (oldCertificate != 0u)
            {
                DestroyCertificate(oldCertificate);
            }

            _CERT_CONTEXT* certificate = CreateCertificate(peerCertificate);
            *(int*)((nint)pSSL + 12) = (int)certificate;
            if (certificate != null)
            {
                VerifyCertificate(certificate);
                czl(pSSL);
            }

            // The OpenSSL certificate is freed after conversion; the converted context at offset
            // 12 stays with pSSL until NLSSL_Free or the next connect destroys it.
            X509_free(peerCertificate);
        }

        return 0;
    }

    /// <summary>
    /// Only when an SSL object is stored does it shut the connection down, free the SSL object and
    /// its context, and run the library-wide OpenSSL cleanup calls. The cached certificate strings
    /// and the certificate context are released whether or not an SSL object was present, and the
    /// context field is zeroed.
    /// </summary>
    internal static void NLSSL_Free(_SSLPARAMS* pSSL)
    {
        uint ssl = (uint)(*(int*)((nint)pSSL + 8));
        if (ssl != 0u)
        {
            SSL_shutdown((ssl_st*)ssl);
            SSL_free((ssl_st*)*(int*)((nint)pSSL + 8));
            uint context = (uint)(*(int*)((nint)pSSL + 4));
            if (context != 0u)
            {
                SSL_CTX_free((ssl_ctx_st*)context);
            }

            ERR_free_strings();
            ERR_remove_state(0u);
            RAND_cleanup();
            EVP_cleanup();
            CRYPTO_mem_leaks(null);
        }

        FreeCertificateInfo(pSSL);
        uint certificate = (uint)(*(int*)((nint)pSSL + 12));
        if (certificate != 0u)
        {
            DestroyCertificate(certificate);
            *(int*)((nint)pSSL + 12) = 0;
        }
    }

    internal static int NLSSL_Read(_SSLPARAMS* pSSL, sbyte* buf, int iBufSize)
    {
        return SSL_read((ssl_st*)*(int*)((nint)pSSL + 8), (void*)buf, iBufSize);
    }

    internal static int NLSSL_Peek(_SSLPARAMS* pSSL, sbyte* buf, int iBufSize)
    {
        return SSL_peek((ssl_st*)*(int*)((nint)pSSL + 8), (void*)buf, iBufSize);
    }

    internal static int NLSSL_Write(_SSLPARAMS* pSSL, sbyte* buf, int iBufSize)
    {
        return SSL_write((ssl_st*)*(int*)((nint)pSSL + 8), (void*)buf, iBufSize);
    }

    internal static int NLSSL_GetError(_SSLPARAMS* pSSL, int iErr)
    {
        return SSL_get_error((ssl_st*)*(int*)((nint)pSSL + 8), iErr);
    }

    /// <summary>
    /// Returns one cached cipher field of _SSLPARAMS as a 32-bit value: name at 60, version 56,
    /// description 52, bits 64, max bits 68, public-key bits 72, protocol 76 and CI_PET_VER at 80.
    /// A null pSSL or an unlisted type gives 0.
    /// </summary>
    internal static uint NLSSL_GetCipherInfo(_SSLPARAMS* pSSL, CipherInfoType infotype)
    {
        if (pSSL == null)
        {
            return 0;
        }

        if (infotype == CipherInfoType.CI_NAME)
        {
            return (uint)(*(int*) ((ulong)pSSL + 60uL));
        }

        if (infotype == CipherInfoType.CI_VERSION)
        {
            return (uint)(*(int*) ((ulong)pSSL + 56uL));
        }

        if (infotype == CipherInfoType.CI_DESCRIPTION)
        {
            return (uint)(*(int*) ((ulong)pSSL + 52uL));
        }

        if (infotype == CipherInfoType.CI_BITS)
        {
            return (uint)(*(int*) ((ulong)pSSL + 64uL));
        }

        if (infotype == CipherInfoType.CI_MAXBITS)
        {
            return (uint)(*(int*) ((ulong)pSSL + 68uL));
        }

        if (infotype == CipherInfoType.CI_PK_BITS)
        {
            return (uint)(*(int*) ((ulong)pSSL + 72uL));
        }

        if (infotype == CipherInfoType.CI_PROTOCOL)
        {
            return (uint)(*(int*) ((ulong)pSSL + 76uL));
        }

        if (infotype == CipherInfoType.CI_PET_VER)
        {
            return (uint)(*(int*) ((ulong)pSSL + 80uL));
        }

        return 0;
    }

    /// <summary>
    /// Same lookup for the certificate fields: subject at 16 through version at 48, four bytes
    /// apart, plus the verify result at 84 and the verify message at 88.
    /// </summary>
    internal static uint NLSSL_GetCertInfo(_SSLPARAMS* pSSL, CertInfoType infotype)
    {
        if (pSSL == null)
        {
            return 0;
        }

        if (infotype == CertInfoType.CERT_SUBJECT)
        {
            return (uint)(*(int*) ((ulong)pSSL + 16uL));
        }

        if (infotype == CertInfoType.CERT_ISSUER)
        {
            return (uint)(*(int*) ((ulong)pSSL + 20uL));
        }

        if (infotype == CertInfoType.CERT_SERIALNUM)
        {
            return (uint)(*(int*) ((ulong)pSSL + 24uL));
        }

        if (infotype == CertInfoType.CERT_NOTBEFORE)
        {
            return (uint)(*(int*) ((ulong)pSSL + 28uL));
        }

        if (infotype == CertInfoType.CERT_NOTAFTER)
        {
            return (uint)(*(int*) ((ulong)pSSL + 32uL));
        }

        if (infotype == CertInfoType.CERT_ALGORITHM)
        {
            return (uint)(*(int*) ((ulong)pSSL + 36uL));
        }

        if (infotype == CertInfoType.CERT_BITS)
        {
            return (uint)(*(int*) ((ulong)pSSL + 40uL));
        }

        if (infotype == CertInfoType.CERT_PURPOSE)
        {
            return (uint)(*(int*) ((ulong)pSSL + 44uL));
        }

        if (infotype == CertInfoType.CERT_VERSION)
        {
            return (uint)(*(int*) ((ulong)pSSL + 48uL));
        }

        if (infotype == CertInfoType.CERT_VERIFY_RES)
        {
            return (uint)(*(int*) ((ulong)pSSL + 84uL));
        }

        if (infotype == CertInfoType.CERT_VERIFY_MSG)
        {
            return (uint)(*(int*) ((ulong)pSSL + 88uL));
        }

        return 0;
    }

    /// <summary>
    /// Returns 0 when no certificate context is stored at offset 12 or when TrustCertificate
    /// refuses it. On success the context is verified again, czl runs, and 1 is returned.
    /// </summary>
    internal static int NLSSL_TrustCert(_SSLPARAMS* pSSL)
    {
        uint certificate = (uint)(*(int*)((nint)pSSL + 12));
        if (certificate == 0u)
        {
            return 0;
        }

        if (TrustCertificate(certificate) != 0)
        {
            VerifyCertificate((_CERT_CONTEXT*)*(int*)((nint)pSSL + 12));
            czl(pSSL);
            return 1;
        }

        return 0;
    }

    internal static int NLSSL_UserVerifyCert(_SSLPARAMS* pSSL, HWND__* hwndParent)
    {
        return UserVerifyCertificate(hwndParent, pSSL);
    }

    /// <summary>
    /// Hands every non-null cached field from offset 16 to 80, and the message at 88, to dek and
    /// zeroes each one, so a second call finds only zeros and changes nothing except offset 84. The
    /// verify result at 84 is not a pointer and is set to 40 instead, the same value NLSSL_Connect
    /// stores when it skips verification.
    /// </summary>
    internal static void FreeCertificateInfo(_SSLPARAMS* pSSL)
    {
        uint subject = (uint)(*(int*) ((ulong)pSSL + 16uL));
        if (subject != 0)
        {
            dek((void*)subject);
            *(int*) ((ulong)pSSL + 16uL) = 0;
        }

        uint issuer = (uint)(*(int*) ((ulong)pSSL + 20uL));
        if (issuer != 0)
        {
            dek((void*)issuer);
            *(int*) ((ulong)pSSL + 20uL) = 0;
        }

        uint serialNumber = (uint)(*(int*) ((ulong)pSSL + 24uL));
        if (serialNumber != 0)
        {
            dek((void*)serialNumber);
            *(int*) ((ulong)pSSL + 24uL) = 0;
        }

        uint notBefore = (uint)(*(int*) ((ulong)pSSL + 28uL));
        if (notBefore != 0)
        {
            dek((void*)notBefore);
            *(int*) ((ulong)pSSL + 28uL) = 0;
        }

        uint notAfter = (uint)(*(int*) ((ulong)pSSL + 32uL));
        if (notAfter != 0)
        {
            dek((void*)notAfter);
            *(int*) ((ulong)pSSL + 32uL) = 0;
        }

        uint algorithm = (uint)(*(int*) ((ulong)pSSL + 36uL));
        if (algorithm != 0)
        {
            dek((void*)algorithm);
            *(int*) ((ulong)pSSL + 36uL) = 0;
        }

        uint bits = (uint)(*(int*) ((ulong)pSSL + 40uL));
        if (bits != 0)
        {
            dek((void*)bits);
            *(int*) ((ulong)pSSL + 40uL) = 0;
        }

        uint purpose = (uint)(*(int*) ((ulong)pSSL + 44uL));
        if (purpose != 0)
        {
            dek((void*)purpose);
            *(int*) ((ulong)pSSL + 44uL) = 0;
        }

        uint version = (uint)(*(int*) ((ulong)pSSL + 48uL));
        if (version != 0)
        {
            dek((void*)version);
            *(int*) ((ulong)pSSL + 48uL) = 0;
        }

        uint cipherDescription = (uint)(*(int*) ((ulong)pSSL + 52uL));
        if (cipherDescription != 0)
        {
            dek((void*)cipherDescription);
            *(int*) ((ulong)pSSL + 52uL) = 0;
        }

        uint cipherVersion = (uint)(*(int*) ((ulong)pSSL + 56uL));
        if (cipherVersion != 0)
        {
            dek((void*)cipherVersion);
            *(int*) ((ulong)pSSL + 56uL) = 0;
        }

        uint cipherName = (uint)(*(int*) ((ulong)pSSL + 60uL));
        if (cipherName != 0)
        {
            dek((void*)cipherName);
            *(int*) ((ulong)pSSL + 60uL) = 0;
        }

        uint cipherBits = (uint)(*(int*) ((ulong)pSSL + 64uL));
        if (cipherBits != 0)
        {
            dek((void*)cipherBits);
            *(int*) ((ulong)pSSL + 64uL) = 0;
        }

        uint maxBits = (uint)(*(int*) ((ulong)pSSL + 68uL));
        if (maxBits != 0)
        {
            dek((void*)maxBits);
            *(int*) ((ulong)pSSL + 68uL) = 0;
        }

        uint publicKeyBits = (uint)(*(int*) ((ulong)pSSL + 72uL));
        if (publicKeyBits != 0)
        {
            dek((void*)publicKeyBits);
            *(int*) ((ulong)pSSL + 72uL) = 0;
        }

        uint protocol = (uint)(*(int*) ((ulong)pSSL + 76uL));
        if (protocol != 0)
        {
            dek((void*)protocol);
            *(int*) ((ulong)pSSL + 76uL) = 0;
        }

        uint petVersion = (uint)(*(int*) ((ulong)pSSL + 80uL));
        if (petVersion != 0)
        {
            dek((void*)petVersion);
            *(int*) ((ulong)pSSL + 80uL) = 0;
        }

        *(int*) ((ulong)pSSL + 84uL) = 40;
        uint verifyMessage = (uint)(*(int*) ((ulong)pSSL + 88uL));
        if (verifyMessage != 0)
        {
            dek((void*)verifyMessage);
            *(int*) ((ulong)pSSL + 88uL) = 0;
        }
    }

    /// <summary>
    /// Returns 1 when the library handle is already loaded, otherwise the result of LoadCrypt32.
    /// </summary>
    internal static int NLSSL_CheckCryptoAPI()
    {
        if (hCryptLib == null)
        {
            return LoadCrypt32();
        }

        return 1;
    }

    internal static AString* ConstructAString(AString* str, sbyte* text)
    {
        czw(str, text, -1, 0u);
        return str;
    }

    internal static AString* ConstructAString(AString* str, char* text)
    {
        AssignAString(str, text, -1, null, null);
        return str;
    }

    internal static sbyte* GetAStringBuffer(AString* str)
    {
        return (sbyte*)*(int*)((nint)str + 4);
    }

    /// <summary>
    /// Copies into dest up to cch bytes of the stored string; a negative cch means its length plus
    /// the terminator, so "abc" copies 4 bytes. Returns null when dest is null or nothing is
    /// stored.
    /// </summary>
    internal static sbyte* CopyAString(AString* str, sbyte* dest, int cch)
    {
        if (dest != null)
        {
            uint buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                if (cch < 0)
                {
                    sbyte* end = (sbyte*)buffer;
                    if (*end != 0)
                    {
                        do
                        {
                            end++;
                        }
                        while (*end != 0);
                    }

                    cch = (int)((nint)end - (nint)buffer + 1);
                }

                strncpy(dest, (sbyte*)buffer, (uint)cch);
                return dest;
            }
        }

        return null;
    }

    /// <summary>
    /// Layout shared with the other string wrappers: owned buffer at offset 4, minimum buffer size
    /// at 8, and, for AString, the code page at 12. A null text releases the buffer through dek and
    /// leaves it null. Otherwise the text is measured, converted with WideCharToMultiByte into a
    /// block from deg, terminated, and swapped in for the old buffer, which is released only after
    /// the new one is filled.
    /// </summary>
    internal static void AssignAString(AString* str, char* text, int cch, sbyte* lpDefaultChar, int* lpUsedDefaultChar)
    {
        uint buffer;
        if (text == null)
        {
            buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                dek((void*)buffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = 0;
        }
        else
        {
            if (cch < 0)
            {
                char* end = text;
                if (*(short*)text != 0)
                {
                    do
                    {
                        end++;
                    }
                    while (*(short*)end != 0);
                }

                // A negative cch means the string up to, but not including, its terminator, so the
                // terminator is written by hand after conversion.
                cch = (int)((nint)end - (nint)text >> 1);
            }

            // The first call passes a null output buffer, which makes WideCharToMultiByte return
            // the number of bytes needed.
            uint length = (uint)WideCharToMultiByte((uint)(*(int*)((nint)str + 12)), 0u, text, cch, null, 0, null, null);
            int required = (int)length + 1;
            int minimum = *(int*)((nint)str + 8);
            int size;
            if (minimum != 0)
            {
                // The block is the larger of the minimum and length + 1: minimum 16 with a 3-byte
                // result gives 16, and minimum 2 with a 3-byte result gives 4.
                size = minimum <= required ? required : minimum;
            }
            else
            {
                size = required;
            }

            sbyte* converted = (sbyte*)deg((uint)size);
            WideCharToMultiByte((uint)(*(int*)((nint)str + 12)), 0u, text, cch, converted, (int)length, lpDefaultChar, lpUsedDefaultChar);
            *(sbyte*)((nint)converted + (int)length) = 0;
            buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                dek((void*)buffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = (int)converted;
        }
    }

    /// <summary>
    /// Chooses the code page to use. 65000 and 65001 pass through unchanged, and 0 becomes the ANSI
    /// code page from CodePage.GetACP. For EBCDIC requests the page is corrected with
    /// GetCorrectedECP and kept if CodePage.IsECP accepts it, otherwise the default EBCDIC page is
    /// used. For other requests a page accepted by IsACP is kept, and anything else becomes GetACP.
    /// </summary>
    internal static int ResolveCodePage(AString* dummy, int cp, [MarshalAs(UnmanagedType.U1)] bool ebcdic)
    {
        if (cp == 65000)
        {
            return 65000;
        }
        else if (cp == 65001)
        {
            return 65001;
        }

        if (cp == 0)
        {
            return (int)CodePage.GetACP();
        }

        if (ebcdic)
        {
            // For cp 2 the && stops before GetCorrectedECP, so 2 goes straight to the default
            // EBCDIC page.
            if ((cp != 2) && CodePage.IsECP(cp = CodePage.GetCorrectedECP(cp)))
            {
                return cp;
            }

            return CodePage.GetDefaultECP();
        }

        if (CodePage.IsACP(cp))
        {
            return cp;
        }

        return (int)CodePage.GetACP();
    }

    internal static int TConvertUtoA(char* pszW, sbyte* pszA, int iSize)
    {
        return TConvertUtoAEx(pszW, -1, pszA, iSize, 0);
    }

    /// <summary>
    /// A -1 wide size counts the terminator too, so "abc" gives 4 and the terminator is converted
    /// along with the text. A -1 output size becomes twice the wide size minus 1, 7 for "abc".
    /// Returns 0 when conversion fails, otherwise the bytes written, adding a terminator when there
    /// is room after them.
    /// </summary>
    internal static int TConvertUtoAEx(char* pszW, int iSizeW, sbyte* pszA, int iSizeA, short sCodePage)
    {
        if (iSizeW == -1)
        {
            char* end = pszW;
            if (*(short*)pszW != 0)
            {
                do
                {
                    end++;
                }
                while (*(short*)end != 0);
            }

            iSizeW = (int)(((nint)end - (nint)pszW >> 1) + 1);
        }

        if (iSizeA == -1)
        {
            iSizeA = iSizeW * 2 - 1;
        }

        int converted = WideCharToMultiByte((uint)sCodePage, 0u, pszW, iSizeW, pszA, iSizeA, null, null);
        if (converted == 0)
        {
            return 0;
        }

        if (converted < iSizeA)
        {
            *(sbyte*)(converted + (nint)pszA) = 0;
        }

        return converted;
    }

    /// <summary>
    /// Turns the transcoder's bool out-flag into 1 or 0 for callers holding an int pointer; a null
    /// pbInvalid drops the flag.
    /// </summary>
    internal static ushort EtoU(short sCP, ushort usEChar, int* pbInvalid)
    {
        bool invalid = false;
        ushort unicodeChar = EBCDICTranscoders.EtoU(sCP, usEChar, ref invalid);
        if (pbInvalid != null)
        {
            *pbInvalid = invalid ? 1 : 0;
        }

        return unicodeChar;
    }

    internal static ushort UtoE(short sCP, ushort usUChar, int* pbInvalid)
    {
        bool invalid = false;
        ushort ebcdicChar = EBCDICTranscoders.UtoE(sCP, usUChar, ref invalid);
        if (pbInvalid != null)
        {
            *pbInvalid = invalid ? 1 : 0;
        }

        return ebcdicChar;
    }

    internal static TString* ConstructTString(TString* str, sbyte* text)
    {
        AssignTString(str, text, -1);
        return str;
    }

    internal static TString* ConstructTString(TString* str, char* text)
    {
        AssignTString(str, text, -1, null, null);
        return str;
    }

    internal static char* GetTStringBuffer(TString* str)
    {
        return (char*)*(int*)((nint)str + 4);
    }

    internal static char* CopyTString(TString* str, char* dest, int cch)
    {
        if (dest != null)
        {
            uint buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                if (cch == -1)
                {
                    char* end = dest;
                    if (*(short*)dest != 0)
                    {
                        do
                        {
                            end++;
                        }
                        while (*(short*)end != 0);
                    }

                    cch = (int)(((nint)end - (nint)dest >> 1) + 1);
                }

                wcsncpy(dest, (char*)buffer, (uint)cch);
                return dest;
            }
        }

        return null;
    }

    /// <summary>
    /// Narrow-to-wide assignment through code page 0. A negative cch is measured up to but not
    /// including the terminator, a sizing call finds the wide length, and a buffer of the larger of
    /// the minimum and length + 1 two-byte characters is filled and terminated before it replaces
    /// the old one.
    /// </summary>
    internal static void AssignTString(TString* str, sbyte* text, int cch)
    {
        uint buffer;
        if (text == null)
        {
            buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                dek((void*)buffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = 0;
        }
        else
        {
            if (cch < 0)
            {
                sbyte* end = text;
                if (*text != 0)
                {
                    do
                    {
                        end++;
                    }
                    while (*end != 0);
                }

                cch = (int)((nint)end - (nint)text);
            }

            int length = MultiByteToWideChar(0u, 0u, text, cch, null, 0);
            int required = length + 1;
            int minimum = *(int*)((nint)str + 8);
            int size;
            if (minimum != 0)
            {
                size = minimum <= required ? required : minimum;
            }
            else
            {
                size = required;
            }

            // Character count to byte count for deg: 5 characters become 10 bytes.
            int byteCount = (uint)size <= 2147483647u ? size << 1 : -1;
            char* converted = (char*)deg((uint)byteCount);
            MultiByteToWideChar(0u, 0u, text, cch, converted, length);
            *(short*)(length * 2 + (nint)converted) = 0;
            buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                dek((void*)buffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = (int)converted;
        }
    }

    /// <summary>
    /// Copies wide text without conversion. Unlike AssignWString, a negative cch here counts the
    /// terminator as well: "abc" gives cch 4 and a 5-character buffer, wcsncpy copies the
    /// terminator, and another zero is written after it.
    /// </summary>
    internal static void AssignTString(TString* str, char* text, int cch, sbyte* lpDefaultChar, int* lpUsedDefaultChar)
    {
        uint buffer;
        if (text == null)
        {
            buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                dek((void*)buffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = 0;
        }
        else
        {
            if (cch < 0)
            {
                char* end = text;
                if (*(short*)text != 0)
                {
                    do
                    {
                        end++;
                    }
                    while (*(short*)end != 0);
                }

                cch = (int)(((nint)end - (nint)text >> 1) + 1);
            }

            int required = cch + 1;
            int minimum = *(int*)((nint)str + 8);
            int size;
            if (minimum != 0)
            {
                size = minimum <= required ? required : minimum;
            }
            else
            {
                size = required;
            }

            int byteCount = (uint)size <= 2147483647u ? size << 1 : -1;
            char* copy = (char*)deg((uint)byteCount);
            wcsncpy(copy, text, (uint)cch);
            *(short*)(cch * 2 + (nint)copy) = 0;
            buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                dek((void*)buffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = (int)copy;
        }
    }

    internal static WString* ConstructWString(WString* str, sbyte* text)
    {
        AssignWString(str, text, -1, 0u);
        return str;
    }

    internal static WString* ConstructWString(WString* str, char* text)
    {
        AssignWString(str, text, -1);
        return str;
    }

    internal static char* GetWStringBuffer(WString* str)
    {
        return (char*)*(int*)((nint)str + 4);
    }

    internal static char* CopyWString(WString* str, char* dest, int cch)
    {
        if (dest != null)
        {
            uint buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                if (cch < 0)
                {
                    char* end = dest;
                    if (*(short*)dest != 0)
                    {
                        do
                        {
                            end++;
                        }
                        while (*(short*)end != 0);
                    }

                    cch = (int)(((nint)end - (nint)dest >> 1) + 1);
                }

                wcsncpy(dest, (char*)buffer, (uint)cch);
                return dest;
            }
        }

        return null;
    }

    /// <summary>
    /// Resolves cp first, then measures a negative cch up to the terminator. Pages 65000 and 65001
    /// and ANSI pages go through MultiByteToWideChar, and EBCDIC pages go through TConvertEtoU. Any
    /// other page leaves converted null, so the string ends up with no buffer. The old buffer is
    /// released only after the new one is built.
    /// </summary>
    internal static void AssignWString(WString* str, sbyte* text, int cch, uint cp)
    {
        uint oldBuffer;
        if (text == null)
        {
            oldBuffer = (uint)(*(int*)((nint)str + 4));
            if (oldBuffer != 0u)
            {
                dek((void*)oldBuffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = 0;
        }
        else
        {
            cp = (uint)ResolveWStringCodePage(str, (int)cp);

            if (cch < 0)
            {
                sbyte* end = text;
                if (*text != 0)
                {
                    do
                    {
                        end++;
                    }
                    while (*end != 0);
                }

                cch = (int)((nint)end - (nint)text);
            }

            char* converted;
            int length;
            int minimum;
            if (cp != 65000u && cp != 65001u && !CodePage.IsACP((int)cp))
            {
                if (CodePage.IsECP((int)cp))
                {
                    short codePage = (short)cp;
                    // Called with a null output to get the wide length, then again with room for
                    // length + 1 characters.
                    length = TConvertEtoU(codePage, (byte*)text, null, cch, 0);
                    int required = length + 1;
                    minimum = *(int*)((nint)str + 8);
                    int size;
                    if (minimum != 0)
                    {
                        size = minimum <= required ? required : minimum;
                    }
                    else
                    {
                        size = required;
                    }

                    int byteCount = (uint)size <= 2147483647u ? size << 1 : -1;
                    converted = (char*)deg((uint)byteCount);
                    TConvertEtoU(codePage, (byte*)text, converted, cch, length + 1);
                    *(short*)(length * 2 + (nint)converted) = 0;
                }
                else
                {
                    converted = null;
                }
            }
            else
            {
                length = MultiByteToWideChar(cp, 0u, text, cch, null, 0);
                int required = length + 1;
                minimum = *(int*)((nint)str + 8);
                int size;
                if (minimum != 0)
                {
                    size = minimum <= required ? required : minimum;
                }
                else
                {
                    size = required;
                }

                int byteCount = (uint)size <= 2147483647u ? size << 1 : -1;
                converted = (char*)deg((uint)byteCount);
                MultiByteToWideChar(cp, 0u, text, cch, converted, length);
                *(short*)(length * 2 + (nint)converted) = 0;
            }

            oldBuffer = (uint)(*(int*)((nint)str + 4));
            if (oldBuffer != 0u)
            {
                dek((void*)oldBuffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = (int)converted;
        }
    }

    /// <summary>
    /// Copies wide text; a negative cch stops before the terminator, so "abc" gives cch 3 and a
    /// 4-character buffer, and the terminator is written after the copy.
    /// </summary>
    internal static void AssignWString(WString* str, char* text, int cch)
    {
        uint buffer;
        if (text == null)
        {
            buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                dek((void*)buffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = 0;
        }
        else
        {
            if (cch < 0)
            {
                char* end = text;
                if (*(short*)text != 0)
                {
                    do
                    {
                        end++;
                    }
                    while (*(short*)end != 0);
                }

                cch = (int)((nint)end - (nint)text >> 1);
            }

            int required = cch + 1;
            int minimum = *(int*)((nint)str + 8);
            int size;
            if (minimum != 0)
            {
                size = minimum <= required ? required : minimum;
            }
            else
            {
                size = required;
            }

            int byteCount = (uint)size <= 2147483647u ? size << 1 : -1;
            char* copy = (char*)deg((uint)byteCount);
            wcsncpy(copy, text, (uint)cch);
            *(short*)(cch * 2 + (nint)copy) = 0;
            buffer = (uint)(*(int*)((nint)str + 4));
            if (buffer != 0u)
            {
                dek((void*)buffer);
                *(int*)((nint)str + 4) = 0;
            }

            *(int*)((nint)str + 4) = (int)copy;
        }
    }

    /// <summary>
    /// Like ResolveCodePage without the correction step: 2 maps to the default EBCDIC page, pages
    /// accepted by IsACP or IsECP pass through, and anything else becomes 0.
    /// </summary>
    internal static int ResolveWStringCodePage(WString* str, int cp)
    {
        if (cp == 65000)
        {
            return 65000;
        }

        if (cp == 65001)
        {
            return 65001;
        }

        if (cp == 0)
        {
            return (int)CodePage.GetACP();
        }

        if (cp == 2)
        {
            return CodePage.GetDefaultECP();
        }

        if (CodePage.IsACP(cp))
        {
            return cp;
        }

        int result;

        if (CodePage.IsECP(cp))
        {
            result = cp;
        }
        else
        {
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// NL_SecureSocket fields used here: callback counts at 48 and 56 as 64-bit values, result code
    /// at 64, socket error at 68, two flags at 76 and 80, protocol at 84, certificate validation at
    /// 88 and its dialog parent window at 96.
    /// </summary>
    internal static void ClearSocketError(NL_SecureSocket* secureSocket)
    {
        *(int*) ((ulong)secureSocket + 68uL) = 0;
    }

    internal static int GetSocketError(NL_SecureSocket* secureSocket)
    {
        return *(int*) ((ulong)secureSocket + 68uL);
    }

    internal static void SetFirstFlag(NL_SecureSocket* secureSocket, int bFlag)
    {
        *(int*) ((ulong)secureSocket + 76uL) = bFlag;
    }

    internal static void SetSecondFlag(NL_SecureSocket* secureSocket, int bFlag)
    {
        *(int*) ((ulong)secureSocket + 80uL) = bFlag;
    }

    internal static int GetFirstFlag(NL_SecureSocket* secureSocket)
    {
        return *(int*) ((ulong)secureSocket + 76uL);
    }

    internal static int GetSecondFlag(NL_SecureSocket* secureSocket)
    {
        return *(int*) ((ulong)secureSocket + 80uL);
    }

    internal static void SetProtocol(NL_SecureSocket* secureSocket, uint dwProtocol)
    {
        *(int*) ((ulong)secureSocket + 84uL) = (int)dwProtocol;
    }

    internal static void SetCertificateValidation(NL_SecureSocket* secureSocket, CertVerifyType Validation, HWND__* hwndDlgParent)
    {
        *(int*) ((ulong)secureSocket + 88uL) = (int)Validation;
        *(int*) ((ulong)secureSocket + 96uL) = (int)hwndDlgParent;
    }

    /// <summary>
    /// Stores Count for socket or receive callbacks and returns 1; any other CallbackType changes
    /// nothing and returns 0.
    /// </summary>
    internal static int SetCallbackCount(NL_SecureSocket* secureSocket, CallbackType Type, ulong Count)
    {
        if (Type == CallbackType.SOCK_CALLBACK)
        {
            *(long*) ((ulong)secureSocket + 48uL) = (long)Count;
            return 1;
        }

        if (Type == CallbackType.RECV_CALLBACK)
        {
            *(long*) ((ulong)secureSocket + 56uL) = (long)Count;
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Clears blo and the twelve other function pointers together, keyed on blo alone, so nothing
    /// is cleared when blo is already null.
    /// </summary>
    internal static void ResetLoadedFunctions()
    {
        if (blo != null)
        {
            blo = null;
            blt = null;
            blh = null;
            bly = null;
            blx = null;
            blv = null;
            blg = null;
            bls = null;
            bll = null;
            blz = null;
            blk = null;
            blr = null;
            blj = null;
        }
    }

    internal static int GetResultCode(NL_SecureSocket* secureSocket)
    {
        return *(int*) ((ulong)secureSocket + 64uL);
    }

    internal static void SetResultCode(NL_SecureSocket* secureSocket, int code)
    {
        *(int*) ((ulong)secureSocket + 64uL) = code;
    }

    /// <summary>
    /// Keeps the first error: the socket error is taken from WSAGetLastError only while none is
    /// stored, and the result code is set to 153 only while it is 0. ClearSocketError and
    /// SetResultCode are what reset them.
    /// </summary>
    internal static void RecordSocketError(NL_SecureSocket* secureSocket)
    {
        if (*(int*) ((ulong)secureSocket + 68uL) == 0)
        {
            *(int*) ((ulong)secureSocket + 68uL) = WSAGetLastError();
        }

        if (*(int*) ((ulong)secureSocket + 64uL) == 0)
        {
            *(int*) ((ulong)secureSocket + 64uL) = 153;
        }
    }

    /// <summary>
    /// Bytes waiting in a circular buffer with capacity at offset 4, read position at 16 and write
    /// position at 20. Equal positions mean empty. When the write position has wrapped behind the
    /// read position, the count runs through the end of the buffer: capacity 100, read 90, write 10
    /// gives 20.
    /// </summary>
    internal static int GetQueueDataSize(CUT_FIFO_Queue* pQ)
    {
        int writePosition;

        var readPosition = *(int*) ((ulong)pQ + 16uL);
        writePosition = *(int*) ((ulong)pQ + 20uL);

        if (readPosition == writePosition)
        {
            return 0;
        }
        else if (readPosition < writePosition)
        {
            return writePosition - readPosition;
        }
        else
        {
            return *(int*) ((ulong)pQ + 4uL) - readPosition + writePosition;
        }
    }

    /// <summary>
    /// Raised when the cleanup after a failed load throws in turn, carrying both the load failure
    /// and the cleanup failure.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
        throw new g.ModuleLoadExceptionHandlerException(
            "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n",
            innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new g.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
    {
        throw new g.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(System.EventHandler handler)
    {
        g.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Builds a Guid from the 16-byte native layout: a 32-bit field, two 16-bit fields and eight
    /// single bytes, read in memory order.
    /// </summary>
    [SecuritySafeCritical]
    internal static System.Guid ToGuid(_GUID* guid)
    {
        System.Guid result = new System.Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6),
            *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10),
            *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13),
            *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));

        return result;
    }

    /// <summary>
    /// True once the value in __scrt_native_dllmain_reason is greater than 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        return __scrt_native_dllmain_reason > 1u;
    }

    /// <summary>
    /// Keeps a boxed value alive and returns 0; it does no other work.
    /// </summary>
    [SecuritySafeCritical]
    internal static int DefaultDomainCallback(void* cookie)
    {
        System.GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when dck holds and bne is clear, or when dcl holds, bnl is clear and the native startup
    /// state is still 0.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        return dck() && !bne || dcl() && !bnl && (int)__scrt_current_native_startup_state == 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetInitializedFlag()
    {
        return bnc;
    }

    internal static void ResetInitialized()
    {
        initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        uninitialized = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
        isDefaultDomain = false;
    }

    internal static void ResetInitializedPerAppDomain()
    {
        initializedPerAppDomain = g.Progress.NotStarted;
    }

    internal static void ResetInitializedPerProcess()
    {
        initializedPerProcess = g.Progress.NotStarted;
    }

    internal static void ResetInitializedVtables()
    {
        initializedVtables = g.Progress.NotStarted;
    }

    internal static void ResetInitializedNative()
    {
        initializedNative = g.Progress.NotStarted;
    }

    /// <summary>
    /// Stores the failure text in the language-support handle before dco runs, so a failure inside
    /// dco is reported with this message.
    /// </summary>
    [SecuritySafeCritical]
    internal static void InitializeDefaultAppDomain(g.LanguageSupport* languageSupport)
    {
        SetHandleString((StringHandleHolder*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        dco();
    }

    /// <summary>
    /// Sets the failure message first, then registers DomainUnload, so the teardown below runs when
    /// the domain unloads.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void InitializeUninitializer(g.LanguageSupport* languageSupport)
    {
        SetHandleString((StringHandleHolder*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new System.EventHandler(DomainUnload));
    }

    [SecurityCritical]
    internal static void UninitializeAppDomain()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callbacks and clears bne. Only when bni is set does it run _cexit, mark native
    /// startup as uninitialized and clear bni. It then clears bnl and returns 0.
    /// </summary>
    [SecurityCritical]
    internal static int UninitializeDefaultDomain(void* cookie)
    {
        _exit_callback();

        bne = false;

        if (bni)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;

            bni = false;
        }

        bnl = false;

        return 0;
    }

    /// <summary>
    /// Tears down at most once: it needs initialized to be non-zero, and Interlocked.Exchange lets
    /// only the caller that changes uninitialized from 0 to 1 go on. It then removes this domain
    /// from appDomainCount, runs the per-domain exit callbacks and, when the count reached 0, calls
    /// ddf.
    /// </summary>
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void DomainUnload(object sender, System.EventArgs e)
    {
        if ((initialized != 0) && (System.Threading.Interlocked.Exchange(ref uninitialized, 1) == 0))
        {
            var lastDomain = System.Threading.Interlocked.Decrement(ref appDomainCount) == 0;

            UninitializeAppDomain();

            if (lastDomain)
            {
                ddf();
            }
        }
    }

    /// <summary>
    /// Undo step for a failed load, doing the same count decrement and teardown as DomainUnload.
    /// Any exception from it is rethrown through ThrowNestedModuleLoadException together with
    /// innerException; the bare catch covers throwables that are not Exception, passing a null
    /// nested exception.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void Cleanup(g.LanguageSupport* languageSupport, System.Exception innerException)
    {
        try
        {
            var lastDomain = System.Threading.Interlocked.Decrement(ref appDomainCount) == 0;

            UninitializeAppDomain();

            if (lastDomain)
            {
                ddf();
            }
        }
        catch (System.Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    [SecurityCritical]
    internal static g.LanguageSupport* ConstructLanguageSupport(g.LanguageSupport* languageSupport)
    {
        AllocateHandle((StringHandleHolder*)languageSupport);
        return languageSupport;
    }

    [SecurityCritical]
    internal static void DestroyLanguageSupport(g.LanguageSupport* languageSupport)
    {
        FreeHandle((StringHandleHolder*)languageSupport);
    }

    /// <summary>
    /// Load path: sets a generic failure message, increments appDomainCount, then runs ddc. On any
    /// failure it undoes the count through Cleanup only if the increment happened, then throws
    /// ModuleLoadException with whatever message the handle holds at that point, so a more specific
    /// message stored by a later step is the one reported.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void InitializeLanguageSupport(g.LanguageSupport* languageSupport)
    {
        var incremented = false;

        RuntimeHelpers.PrepareConstrainedRegions();

        try
        {
            SetHandleString((StringHandleHolder*)languageSupport, "The C++ module failed to load.\n");

            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment sits in the finally of an empty try inside a constrained region, so an
            // asynchronous abort cannot fall between the increment and setting incremented; the
            // flag stays in step with the count.
            try
            {
            }
            finally
            {
                System.Threading.Interlocked.Increment(ref appDomainCount);
                incremented = true;
            }

            ddc(languageSupport);
        }
        catch (System.Exception exception)
        {
            if (incremented)
            {
                Cleanup(languageSupport, exception);
            }

            ThrowModuleLoadException(GetHandleString((StringHandleHolder*)languageSupport), exception);
        }
        catch
        {
            if (incremented)
            {
                Cleanup(languageSupport, null);
            }

            ThrowModuleLoadException(GetHandleString((StringHandleHolder*)languageSupport), (System.Exception)null);
        }
    }

    /// <summary>
    /// The holder's first 4 bytes hold a GCHandle in IntPtr form; the string target is read back
    /// through it.
    /// </summary>
    [SecuritySafeCritical]
    internal static string GetHandleString(StringHandleHolder* handleHolder)
    {
        nint handlePointer = new System.IntPtr(*(int*)handleHolder);
        GCHandle handle = (GCHandle)handlePointer;

        return (string)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static StringHandleHolder* SetHandleString(StringHandleHolder* handleHolder, string t)
    {
        nint handlePointer = new System.IntPtr(*(int*)handleHolder);
        GCHandle handle = (GCHandle)handlePointer;
        handle.Target = t;
        return handleHolder;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeHandle(StringHandleHolder* handleHolder)
    {
        nint handlePointer = new System.IntPtr(*(int*)handleHolder);
        GCHandle handle = (GCHandle)handlePointer;
        handle.Free();
        *(int*)handleHolder = 0;
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its pointer form. SetHandleString
    /// fills it later, and FreeHandle frees it and zeroes the field, after which the holder must
    /// not be read again.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static StringHandleHolder* AllocateHandle(StringHandleHolder* handleHolder)
    {
        System.IntPtr handle = (System.IntPtr)GCHandle.Alloc((object)null);
        *(int*)handleHolder = (int)handle.ToPointer();
        return handleHolder;
    }

    /// <summary>
    /// Returns the boxed GCHandle rebuilt from lockHandle, or null when no handle pointer is
    /// stored.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static System.ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            nint handlePointer = new System.IntPtr(lockHandle);

            return (System.ValueType)GCHandle.FromIntPtr(handlePointer);
        }

        return null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void SetLockObject(object value)
    {
        lockHandle = null;

        dds(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        return ddt() != null;
    }

    /// <summary>
    /// Creates the lock object the first time, when ddt reports none, and starts the count at 0,
    /// then counts this reference, so the first call leaves lockRefCount at 1.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockReference()
    {
        if (!IsLockInitialized())
        {
            SetLockObject(new object());
            lockRefCount = 0;
        }

        lockRefCount = lockRefCount + 1;
    }

    /// <summary>
    /// Each call must match an earlier AddLockReference; the one that brings the count to 0 calls
    /// ddu.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockReference()
    {
        lockRefCount = lockRefCount - 1;

        if (lockRefCount == 0)
        {
            ddu();
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        System.Threading.Monitor.Enter(ddt());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        System.Threading.Monitor.Exit(ddt());
    }

    /// <summary>
    /// Enters the monitor only when a lock object exists and reports whether it did, so
    /// _atexit_helper skips its work when no lock was created.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        var result = false;

        if (IsLockInitialized())
        {
            EnterLock();
            result = true;
        }

        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;

        if (IsLockInitialized())
        {
            ExitLock();
            result = true;
        }

        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockReference();
        return IsLockInitialized();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLock()
    {
        RemoveLockReference();
    }

    /// <summary>
    /// Appends func to an exit list whose begin and end pointers are stored encoded and whose
    /// capacity is counted in 4-byte entries. Returns -1 for a null func, when no lock object
    /// exists, or when growing the list runs out of memory, and returns 0 once func is stored and
    /// both pointers are written back encoded. The lock is held from decoding to re-encoding, so no
    /// other caller sees a half-updated pair.
    /// </summary>
    [SecurityCritical]
    internal static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e,
        delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;

        if (func == null)
        {
            return -1;
        }

        if (TryEnterLock())
        {
            try
            {
                try
                {
                    var begin = (delegate*<void>*)DecodePointer((void*)*(int*)__ponexitbegin_e);
                    var end = (delegate*<void>*)DecodePointer((void*)*(int*)__ponexitend_e);
                    int usedBytes = (int)((nint)end - (nint)begin);

                    // Grows when the list is full, that is when the entries used, usedBytes / 4,
                    // have reached the capacity: with capacity 32 and 32 entries, 31 < 32 triggers
                    // growth.
                    if ((uint)(*(int*)__pexit_list_size - 1) < (uint)usedBytes >> 2)
                    {
                        try
                        {
                            uint currentBytes = (uint)(*(int*)__pexit_list_size * 4);
                            // Grows by the current size in bytes but by at most 2048 bytes,
                            // matching the capacity step of at most 512 entries: capacity 32 goes
                            // from 128 to 256 bytes and becomes 64.
                            uint increment = currentBytes < 2048u ? currentBytes : 2048u;

                            nint newBlock = Marshal.ReAllocHGlobal(new System.IntPtr((void*)begin), new System.IntPtr((int)(currentBytes + increment)));

                            end = (delegate*<void>*)((nint)newBlock.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)newBlock.ToPointer();

                            uint listSize = (uint)(*(int*)__pexit_list_size);
                            uint growth = 512u < listSize ? 512u : listSize;

                            *(int*)__pexit_list_size = (int)(listSize + growth);
                        }
                        catch (System.OutOfMemoryException)
                        {
                            // On OutOfMemoryException a smaller block is requested instead, and
                            // end keeps its distance from begin by being moved onto the new block.
                            nint newBlock = Marshal.ReAllocHGlobal(new System.IntPtr((void*)begin), new System.IntPtr(*(int*)__pexit_list_size * 4 + 8));

                            end = (delegate*<void>*)((nint)newBlock.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)newBlock.ToPointer();

                            *(int*)__pexit_list_size = *(int*)__pexit_list_size + 4;
                        }
                    }

                    *(int*)end = (int)(void*)func;
                    end = (delegate*<void>*)((nint)end + 4);

                    registered = func;

                    *(int*)__ponexitbegin_e = (int)EncodePointer((void*)begin);
                    *(int*)__ponexitend_e = (int)EncodePointer((void*)end);
                }
                catch (System.OutOfMemoryException)
                {
                }
            }
            finally
            {
                TryExitLock();
            }

            if (registered != null)
            {
                return 0;
            }
        }

        return -1;
    }

    /// <summary>
    /// Sets up the process exit list with a 128-byte block, room for 32 entries, storing the same
    /// encoded pointer in bnv and bnz and the capacity 32 in bnw. Returns 1 only when the lock
    /// could be initialized, otherwise 0.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static int _initatexit_m()
    {
        var result = 0;
        if (InitializeLock())
        {
            System.IntPtr block = Marshal.AllocHGlobal(128);

            bnv = (delegate*<void>*)EncodePointer(block.ToPointer());
            bnz = bnv;
            bnw = 32u;

            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Per-domain counterpart of _initatexit_m that fills the three app-domain fields; it returns 1
    /// even when the lock was not initialized and those fields were left as they were.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static int _initatexit_app_domain()
    {
        if (InitializeLock())
        {
            System.IntPtr block = Marshal.AllocHGlobal(128);

            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());

            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }

        return 1;
    }

    [DebuggerStepThrough]
    internal static System.ModuleHandle GetModuleHandle()
    {
        return typeof(g.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the pointer value as a metadata token of this module, resolves it to a method handle
    /// and returns that method's native entry point.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        System.ModuleHandle module = GetModuleHandle();
        System.RuntimeMethodHandle method = module.ResolveMethodHandle((int)(void*)methodToken);
        System.IntPtr pointer = method.GetFunctionPointer();

        return (delegate*<void*>)pointer.ToPointer();
    }
}
